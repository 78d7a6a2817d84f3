using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : Window
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Close the window when the view model asks to.
            ((WorkspaceViewModel)DataContext).RequestClose += (s, e2) => Close();
        }

        /// <summary>
        /// Settings with errors can be kept open for editing; otherwise the view model saves or
        /// drops the changes.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            var vm = (SettingsViewModel)DataContext;
            if (!vm.ValidateOnClose())
            {
                e.Cancel = true;
                return;
            }
            vm.Close();
        }
    }
}
