using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for AddressView.xaml
    /// </summary>
    public partial class AddressView : Window
    {
        public AddressView()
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
            ((AddressViewModel)DataContext).Close();
        }
    }
}
