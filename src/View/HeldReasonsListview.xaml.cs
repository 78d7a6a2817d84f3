using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for HeldReasonsListview.xaml
    /// </summary>
    public partial class HeldReasonsListview : Window
    {
        public HeldReasonsListview()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            WorkspaceViewModel vm = DataContext as WorkspaceViewModel;
            Debug.Assert(vm != null, "vm == null");
            // Close the window if the user requests it (perhaps via the file exit menu item).
            vm.RequestClose += (s, e2) => Close(); ;
        }

        void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            HeldReasonsViewModel vm = DataContext as HeldReasonsViewModel;
            Debug.Assert(vm != null, "vm == null");
            // Ask the user if it is ok to close.
            e.Cancel = vm.Close();
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HeldReasonsViewModel vm = DataContext as HeldReasonsViewModel;
            // Runs on every selection change, so the view model always holds the current
            // selection. Without a HeldReasonsViewModel the change is ignored.
            if (vm == null) return;
            vm.SelectedHeldReasons = HeldReasonsDataGrid.SelectedItems;
        }
    }
}
