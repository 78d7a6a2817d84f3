using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interação lógica para CreditNoteView.xam
    /// </summary>
    public partial class CreditNoteView : Window
    {
        /// <summary>
        /// Row and column of the cell to focus and put into edit once the grid has generated its
        /// rows.
        /// </summary>
        private int _focusRow;
        private int _focusCol;

        public CreditNoteView()
        {
            InitializeComponent();   
        }

        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // The DataContext must be a WorkspaceViewModel here and a CreditNoteViewModel in
            // WindowClosing.
            WorkspaceViewModel vm = DataContext as WorkspaceViewModel;
            Debug.Assert(vm != null, "vm == null");
            // Close the window if the user requests it (perhaps via the file exit menu item).
            vm.RequestClose += (s, e2) => Close();
        }

        void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CreditNoteViewModel vm = DataContext as CreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            // A true result from the view model cancels the close and keeps the window open.
            e.Cancel = vm.Close();
        }
        #region productGrid events
        private void ProductGridCellSelected(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nProductGrid1CellSelected");

            DataGrid grid = (DataGrid)sender;
            // Keeps the collection view's current item and the view model's current item on the
            // clicked cell, then enters edit mode, so selecting a cell starts editing it.
            grid.Items.MoveCurrentTo(grid.CurrentCell.Item);

            CreditNoteViewModel vm = DataContext as CreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            vm.CurrentGridItem = grid.CurrentCell.Item;

            grid.BeginEdit();
        }
        public bool IsValidProductCode
        {
            get
            {
                // False when the DataContext is not a TemplateViewModel or the current row is not
                // a TemplateItemDetailViewModel.
                bool res = false;
                TemplateViewModel vm = DataContext as TemplateViewModel;
                Debug.Assert(vm != null, "vm == null");
                if (vm == null)
                    return false;

                var data = productGrid.CurrentCell.Item as TemplateItemDetailViewModel;
                if (data != null) res = vm.IsValidProductCode(data.ProductCode);
                return res;
            }
        }
        void ProductCodePopupControlGotFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nProductCodePopupControlGotFocus");
            FocusPopupText(sender);
        }
        private void FocusPopupText(object sender)
        {
            PopupControl ppc = (PopupControl)sender;
            if (ppc == null)
                return;
            // While the dropdown is open, focus stays in the dropdown rather than moving back to
            // the text.
            if (ppc.IsDropDownOpen)
                return;
            // PART_EditableTextBox is the popup's inner text box; its whole text is selected so
            // typing replaces the code.
            TextBox tb = ppc.Template.FindName("PART_EditableTextBox", ppc) as TextBox;
            if (tb != null)
            {
                tb.Focus();
                tb.SelectionStart = 0;
                tb.SelectionLength = tb.Text.Length;
            }
        }

        /// <summary>
        /// Checks if productcode is valid then places focus back if it is not 
        /// or focus on dropdown control if the dropdown is still running
        /// NOT USED CURRENTLY
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProductCodePopupControlPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Debug.WriteLine("PopupControl_PreviewLostKeyboardFocus");
            CreditNoteViewModel vm = DataContext as CreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");

            PopupControl ppc = sender as PopupControl;
            // Opening the dropdown and marking the event handled keeps focus on the popup while
            // the code is not valid.
            if (ppc != null && !vm.IsValidProductCode(ppc.Text))
            {
                // for some unknow reason the above condition will sometimes fail so 
                // we have a second check.
                if (ppc.IsDropDownOpen || ppc.DropDownControl.IsFocused ||
                    ppc.DropDownControl.IsKeyboardFocused || ppc.DropDownControl.IsVisible)
                    return;
                ppc.IsDropDownOpen = true;
                e.Handled = true;
                ppc.DropDownControl.Focus();
            }
        }
        /// <summary>
        /// save the product code so is not reset to the previous value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProductCodePopupControlSourceUpdated(object sender, DataTransferEventArgs e)
        {
            Debug.Write("\r\nProductCodePopupControlSourceUpdated");
            CreditNoteViewModel vm = DataContext as CreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");

            // With a cell in edit mode, the first CommitEdit commits the cell and the second
            // commits the row, which raises RowEditEnding; BeginEdit then reopens editing on the
            // current cell.
            productGrid.CommitEdit();
            productGrid.CommitEdit();
            productGrid.BeginEdit();
        }

        void DescriptionTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nDescriptionTextBoxGotFocus");
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;
            // Wired to Loaded, so the text is selected as soon as the editor appears.
            tb.Focus();
            tb.SelectionStart = 0;
            tb.SelectionLength = tb.Text.Length;
        }

        void ProductGridMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Debug.Write("\r\nProductGridMouseDoubleClick");
            // this is necessary as we want to ignore this event when the user double clicks a header
            if (e.OriginalSource is TextBlock) return;

            if (sender != null)
            {
                DataGrid dataGrid = sender as DataGrid;
                if (dataGrid != null)
                {
                    var data = dataGrid.CurrentCell.Item as CreditNoteItemDetailViewModel;
                    if (data != null)
                    {
                        Debug.Write("\r\nProductGrid MouseDoubleClick");
                        // Double clicks on a row whose item is not a CreditNoteItemDetailViewModel
                        // do nothing, and the command runs only if it can execute.
                        if (data.EditCmd.CanExecute(null))
                            data.EditCmd.Execute(null);
                    }
                }
            }
            // Marked handled whether or not the command ran.
            e.Handled = true;
        }

        void ProductGridRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            var data = e.Row.Item as CreditNoteItemDetailViewModel;
            Debug.Write("\r\nProductGrid1RowEditEnding:'"+data.ProductCode+"'");
            CreditNoteViewModel vm = DataContext as CreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            
            // Called for both commit and cancel, since the edit action is not checked.
            vm.RowEditingFinished();
        }

        /// <summary>
        /// Selects all the text in the UpDown box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UpDownFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nQtyUpDownLoaded");
            DecimalUpDown ud = sender as DecimalUpDown;
            if (ud == null)
                return;
            // PART_TextBox is the DecimalUpDown's inner text box; selecting its text lets a typed
            // value replace the old one.
            TextBox tb = ud.Template.FindName("PART_TextBox", ud) as TextBox;
            if (tb != null)
            {
                tb.Focus();
                tb.SelectionStart = 0;
                tb.SelectionLength = tb.Text.Length;
            }
        }

        /// <summary>
        /// Called when a row is "loaded" (made visible, in the case of virtualization)
        /// either by expanding, scrolling  or refreshing
        /// 
        /// Having the method is important for two reasons - it provides a way to tell 
        /// precisely which row has just been loaded, and it also occurs at the point
        /// where we have generated the row, but one which is (probably) not yet done with 
        /// layout. This is vital for our purposes, because moving focus to a brand new row 
        /// relies on the row being generated, and upon the row having been laid out already. 
        /// 
        /// This gives us an exact moment when the row is on scene, and we handle it by 
        /// checking whether the row being loaded has a corresponding item that we want to focus 
        /// on.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProductGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            Debug.Write("\r\nDataGrid1LoadingRow at ");
            Debug.Write("Selected Index:" + productGrid.SelectedIndex); 
            CreditNoteViewModel vm = DataContext as CreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");

            // Only the row holding the view model's current item starts the deferred focus; other
            // rows pass through.
            if ((vm.CurrentGridItem != null) && (e.Row.Item == vm.CurrentGridItem))
            {
                _focusRow = vm.CurrentRowIdx;
                _focusCol = 0;
                // When the generator has already finished, StatusChanged will not fire again, so
                // the handler is called directly.
                if (productGrid.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    // I found in every case the event for the generated status that is occuring from the 
                    // already active generator status - I am not sure why another event does not fired anymore
                    OnItemContainerGeneratorStatusChanged(null, null);
                }
                else
                {
                    // One-shot subscription; the handler removes itself once containers are
                    // generated.
                    productGrid.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
                }
            }
        }

        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Other statuses leave the subscription in place until generation completes. The
            // sender and args are not used, so the direct call with nulls is fine.
            if (productGrid.ItemContainerGenerator.Status ==
                System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                DataGridCell cell = this.GetCell(_focusRow, _focusCol);
                if (cell != null)
                {
                    try
                    {
                        cell.Focus();
                        cell.IsEditing = true;
                    }
                    catch (Exception exception)
                    {
                        // Focus or edit failures are only written to debug output.
                        Debug.WriteLine(exception.Message);
                    }
                }
                // Unsubscribing here keeps later generator changes from moving focus again.
                productGrid.ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
            }
        }

        /// <summary>
        /// Returns null when the row or its cells presenter cannot be realized, even after
        /// scrolling.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            DataGridRow rowContainer = this.GetRow(row);

            if (rowContainer != null)
            {
                System.Windows.Controls.Primitives.DataGridCellsPresenter presenter = GetVisualChild<System.Windows.Controls.Primitives.DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                    return null;

                // try to get the cell but it may possibly be virtualized
                DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    // now try to bring into view and retreive the cell
                    productGrid.ScrollIntoView(rowContainer, productGrid.Columns[column]);
                    // Scrolling may still leave the cell unrealized until layout runs, so this can
                    // return null.
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
                return cell;
            }
            return null;
        }
        public DataGridRow GetRow(int index)
        {
            DataGridRow row = (DataGridRow)productGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // may be virtualized, bring into view and try again
                if (index < productGrid.Items.Count)
                    productGrid.ScrollIntoView(productGrid.Items[index]);
                row = (DataGridRow)productGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        /// <summary>
        /// Depth-first search returning the first descendant of type T, or null if there is none.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// sorts the datagrid descending if already sorted ascending and vice versa
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ProductGridSorting(object sender, DataGridSortingEventArgs e)
        {
            Debug.Write("\r\nProductGridSorting");
            // Handled, so the grid does not sort its own view; the view model orders the items.
            e.Handled = true;

            // No direction or Descending gives Ascending, so the first click sorts ascending and
            // later clicks alternate.
            if (e.Column.SortDirection == null || e.Column.SortDirection == System.ComponentModel.ListSortDirection.Descending)
                e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
            else
                e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;

            CreditNoteViewModel vm = DataContext as CreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            // SortDirection was just set, so Value is never null here.
            vm.SortItems(e.Column.SortMemberPath, e.Column.SortDirection.Value);
        }
        #endregion productGrid events
        /// <summary>
        /// focuses and selects the cell (or its row) on a single click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProductGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;

            // Cells already editing or read-only keep the default click handling. The event is not
            // marked handled, so the click still reaches the cell.
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    // Cell selection modes select the cell; FullRow selects the whole row.
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                            cell.IsSelected = true;
                    }
                    else
                    {
                        DataGridRow row = FindVisualParent<DataGridRow>(cell);
                        if (row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tries to read a date typed without separators (ddMMyyyy) and clears the date if it is invalid
        /// </summary>
        private void DatePickerTextChanged(object sender, TextChangedEventArgs e)
        {
            DateTime input;
            DatePicker picker = sender as DatePicker;
            string strinput = ((TextBox)e.OriginalSource).Text;
            // TryParse uses the current culture; only text it rejects goes through the
            // separator-free path.
            if (!DateTime.TryParse(strinput, out input))
            {
                // Partly typed input is left as it is until eight characters are present.
                if (strinput.Length > 0 && strinput.Length < 8)
                    return;
                try
                {
                    // The first two digits become the day and the next two the month; for example
                    // "25122020" gives m = "25", d = "12", y = "2020", and so 25 December 2020.
                    string d = strinput.Substring(2, 2);
                    string m = strinput.Substring(0, 2);
                    string y = strinput.Substring(4, 4);
                    input = new DateTime(int.Parse(y), int.Parse(d), int.Parse(m));
                    picker.SelectedDate = input;
                }
                catch (Exception)
                {
                    // Empty text, non-digits or an out-of-range day or month all end here and
                    // clear the date.
                    picker.SelectedDate = null;
                }

            }
        }

        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            // The search starts at the element itself, so a matching element is returned as is.
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        private void productGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void textBoxPONo_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
