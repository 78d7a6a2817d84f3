using System.Windows.Controls;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for PriceUpdateListView.xaml
    /// </summary>
    public partial class PriceUpdateListView : UserControl
    {
        public PriceUpdateListView()
        {
            InitializeComponent();
        }
    }
}
