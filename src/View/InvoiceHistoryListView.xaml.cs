/*
 * Code-behind for the posted-invoices grid. The constructor shows or hides some grid columns from
 * two activation statuses, which it reads from a short-lived SettingsViewModel. Grid selection is
 * passed to the InvoiceHistoryListViewModel found in DataContext. Swap inverts the selection while
 * _doingSwap stops the update for each row, then passes the selection on once at the end. A
 * double-click runs the view model's ViewInvoiceCmd, and the two date pickers get wide default
 * values when they load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLVOVIO.Model;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for InvoiceHistoryListView.xaml
    /// </summary>
    public partial class InvoiceHistoryListView : UserControl
    {
        /// <summary>
        /// Set only while Swap toggles rows, so the SelectionChanged handler skips the view-model
        /// update raised by each single add or remove.
        /// </summary>
        private bool _doingSwap;

        public InvoiceHistoryListView()
        {
            InitializeComponent();
            // Used only to read the two activation statuses, and disposed at the end of the
            // constructor.
            var vm = new SettingsViewModel();
            // Columns 6 and 7 follow the PO activation status and column 14 follows the TM status,
            // so these indexes have to match the column order declared in the XAML.
            if (vm.GetPOActivationStatus() == ActivationStatus.NotActivated)
            {
                PostedInvoicesGrid.Columns[6].Visibility = Visibility.Hidden;
                PostedInvoicesGrid.Columns[7].Visibility = Visibility.Hidden;

            }
            else
            {
                PostedInvoicesGrid.Columns[6].Visibility = Visibility.Visible;
                PostedInvoicesGrid.Columns[7].Visibility = Visibility.Visible;
            }
            if (vm.GetTMActivationStatus() == ActivationStatus.NotActivated)
            {
                PostedInvoicesGrid.Columns[14].Visibility = Visibility.Hidden;
            }
            else
            {
                PostedInvoicesGrid.Columns[14].Visibility = Visibility.Visible;
            }
            vm.Dispose();

        }

        private void SelectAll(object sender, RoutedEventArgs e)
        {
            PostedInvoicesGrid.SelectAll();
        }

        private void Swap(object sender, RoutedEventArgs e)
        {
            _doingSwap = true;
            // Inverts each row: a selected row is removed and an unselected row is added, so with
            // rows A, B and C and only B selected, the result is A and C.
            foreach (var item in PostedInvoicesGrid.Items)
            {
                if (PostedInvoicesGrid.SelectedItems.Contains(item))
                {
                    PostedInvoicesGrid.SelectedItems.Remove(item);
                }
                else
                {
                    PostedInvoicesGrid.SelectedItems.Add(item);
                }
            }
            _doingSwap = false;
            // After the flag is cleared, one explicit call with null arguments hands the final
            // selection to the view model.
            PostedInvoicesGridSelectionChanged(null, null);
        }

        private void PostedInvoicesGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_doingSwap) return;
            var vm = DataContext as InvoiceHistoryListViewModel;
            // Without an InvoiceHistoryListViewModel as DataContext, a selection change has no
            // effect.
            if(vm == null) return;

            vm.SelectedPostedInvoices = PostedInvoicesGrid.SelectedItems;
        }

        private void PostedInvoicesGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as InvoiceHistoryListViewModel;
            if(vm == null) return;

            // The view model itself is passed as the command parameter.
            vm.ViewInvoiceCmd.Execute(vm);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void DateFrom_Loaded(object sender, RoutedEventArgs e)
        {
            // DateFrom starts 20 years before now and DateTo 20 years after, so a fresh range
            // spans 40 years around the current time.
            DateFrom.SelectedDate = System.DateTime.Now.AddYears(-20);
        }

        private void DateTo_Loaded(object sender, RoutedEventArgs e)
        {
            DateTo.SelectedDate = System.DateTime.Now.AddYears(20);
           
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_DateClear(object sender, RoutedEventArgs e)
        {
           
        }

        private void Button_Click_DateSearch(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
