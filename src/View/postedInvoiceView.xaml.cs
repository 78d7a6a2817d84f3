using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for postedInvoiceView.xaml
    /// </summary>
    public partial class postedInvoiceView : Window
    {
        public postedInvoiceView()
        {
            InitializeComponent();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Close the window when the view model asks to.
            ((WorkspaceViewModel)DataContext).RequestClose += (s, e2) => Close();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // The view model asks about unsaved changes; true keeps the window open.
            e.Cancel = ((postedInvoiceViewModel)DataContext).Close();
        }
    }
}
