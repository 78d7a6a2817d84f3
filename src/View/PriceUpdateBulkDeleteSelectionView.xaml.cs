using System.Windows;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Asks for the date up to which price updates are deleted.
    /// </summary>
    public partial class PriceUpdateBulkDeleteSelectionView : Window
    {
        public PriceUpdateBulkDeleteSelectionView()
        {
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
