using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for InvoiceItemDetailView.xaml
    /// </summary>
    public partial class InvoiceItemDetailView : Window
    {
        public InvoiceItemDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set once OK or Cancel has been handled, so closing the window does not undo it.
        /// </summary>
        private bool _done;

        private void OkClick(object sender, RoutedEventArgs e)
        {
            _done = true;
            ((InvoiceItemDetailViewModel)DataContext).Close(false);
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Closing without OK restores the line as it was.
            if (!_done)
                ((InvoiceItemDetailViewModel)DataContext).Close(true);
            _done = true;
        }
    }
}
