using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for ResetDeptNomTaxCodeView.xaml
    /// </summary>
    public partial class ResetDeptNomTaxCodeView : Window
    {
        public ResetDeptNomTaxCodeView()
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
