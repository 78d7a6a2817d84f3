using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for AddressListView.xaml
    /// </summary>
    public partial class AddressListView : Window
    {
        public AddressListView()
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
            ((AddressListViewModel)DataContext).Close();
        }

        /// <summary>
        /// Choosing an address ends the dialog with a true result; the caller reads the current
        /// address.
        /// </summary>
        private void SelectClick(object sender, RoutedEventArgs e)
        {
            if (((AddressListViewModel)DataContext).SelectedAddress != null)
                DialogResult = true;
        }
    }
}
