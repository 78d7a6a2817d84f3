/*
 * A user control whose code only loads its markup, so its behavior comes from the XAML and data
 * context.
 */
using System.Windows.Controls;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for PriceUpdatePercentageListView.xaml
    /// </summary>
    public partial class PriceUpdatePercentageListView : UserControl
    {
        public PriceUpdatePercentageListView()
        {
            InitializeComponent();
        }
    }
}
