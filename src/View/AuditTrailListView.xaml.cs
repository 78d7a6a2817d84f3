using System.Windows.Controls;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for AuditTrailListView.xaml
    /// </summary>
    public partial class AuditTrailListView : UserControl
    {
        public AuditTrailListView()
        {
            InitializeComponent();
        }
    }
}
