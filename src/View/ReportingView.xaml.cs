using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for ReportingView.xaml
    /// </summary>
    public partial class ReportingView : Window
    {
        public ReportingView()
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
