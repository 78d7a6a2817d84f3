using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for PriceUpdateSelectView.xaml
    /// </summary>
    public partial class PriceUpdateSelectView : Window
    {
        public PriceUpdateSelectView()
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
            // Closing drops the selections that were not confirmed.
            ((PriceUpdateSelectViewModel)DataContext).Close();
        }
    }
}
