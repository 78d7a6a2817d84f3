using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for ResetAddressView.xaml
    /// </summary>
    public partial class ResetAddressView : Window
    {
        public ResetAddressView()
        {
            InitializeComponent();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Close the window when the view model asks to.
            ((WorkspaceViewModel)DataContext).RequestClose += (s, e2) => Close();
        }
    }
}
