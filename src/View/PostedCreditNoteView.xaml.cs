/*
 * Code-behind for a WPF window that shows a posted credit note as a product grid bound to a view
 * model. Most handlers pass user actions to the view model: a cell selection sets the current item
 * and starts editing, a row edit ending is reported, a sort is delegated, and closing the window
 * is decided by the view model. When the row holding the view model's current item is loaded, its
 * row and column indexes are stored in two fields. Focusing that cell waits until the item
 * container generator has produced the containers. GetRow and GetCell then find the cell,
 * scrolling to realize it if it is virtualized. Other handlers select all text on focus and read
 * typed dates.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    public partial class PostedCreditNoteView
    {
        /// <summary>
        /// Row index of the cell to focus, copied from the view model's CurrentRowIdx in
        /// ProductGridLoadingRow and read when the containers are ready.
        /// </summary>
        private int _focusRow;

        /// <summary>
        /// Column index of the cell to focus; ProductGridLoadingRow sets it to 0, so focus goes to
        /// the first column.
        /// </summary>
        private int _focusCol;

        public PostedCreditNoteView()
        {
            InitializeComponent();
        }
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            WorkspaceViewModel vm = DataContext as WorkspaceViewModel;
            Debug.Assert(vm != null, "vm == null");
            // The anonymous handler closes this window whenever the view model raises
            // RequestClose.
            vm.RequestClose += delegate { Close(); };
        }
        private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PostedCreditNoteViewModel vm = DataContext as PostedCreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            // The window stays open when the view model's Close returns true.
            e.Cancel = vm.Close();
        }
        private void ProductGridCellSelected(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nProductGrid1CellSelected");
            DataGrid dataGrid = (DataGrid)sender;
            // Syncs the items view's current item with the clicked cell before the view model
            // receives it, and BeginEdit then enters edit mode at once, so one click starts
            // editing.
            dataGrid.Items.MoveCurrentTo(dataGrid.CurrentCell.Item);
            PostedCreditNoteViewModel vm = DataContext as PostedCreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            vm.CurrentGridItem = dataGrid.CurrentCell.Item;
            dataGrid.BeginEdit();
        }
        public Boolean IsValidProductCode
        {
            get
            {
                Boolean isValid = false;
                TemplateViewModel vm = DataContext as TemplateViewModel;
                Debug.Assert(vm != null, "vm == null");
                if (vm == null) return false;

                // If the current cell's item is not a TemplateItemDetailViewModel, the result
                // stays false.
                TemplateItemDetailViewModel item = productGrid.CurrentCell.Item as TemplateItemDetailViewModel;
                if (item != null) isValid = vm.IsValidProductCode(item.ProductCode);

                return isValid;
            }
        }
        private void ProductCodePopupControlGotFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nProductCodePopupControlGotFocus");
            FocusPopupText(sender);
        }


        private void FocusPopupText(object sender)
        {
            PopupControl pc = (PopupControl)sender;
            if (pc == null) return;
            // Returns while the drop-down is open, so focus is not pulled away from the list.
            if (pc.IsDropDownOpen) return;

            // The editable text box comes from the control template by part name; all of its text
            // is selected so typing replaces the existing code.
            var textbox = pc.Template.FindName("PART_EditableTextBox", pc) as TextBox;
            if (textbox != null)
            {
                textbox.Focus();
                textbox.SelectionStart = 0;
                textbox.SelectionLength = textbox.Text.Length;
            }
        }

        private void ProductCodePopupControlPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Debug.WriteLine("PopupControl_PreviewLostKeyboardFocus");

            PostedCreditNoteViewModel vm = DataContext as PostedCreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");

            var pc = sender as PopupControl;
            if (pc != null)
            {
                if (!vm.IsValidProductCode(pc.Text))
                {
                    // Acts only when the drop-down is neither open, focused nor visible, so a
                    // focus move into the list does not reopen it.
                    if (!pc.IsDropDownOpen && !pc.DropDownControl.IsFocused && !pc.DropDownControl.IsKeyboardFocused && !pc.DropDownControl.IsVisible)
                    {
                        pc.IsDropDownOpen = true;
                        // Marking this preview event handled stops the pending focus change, and
                        // focus is then moved into the drop-down list so a code can be picked.
                        e.Handled = true;
                        pc.DropDownControl.Focus();
                    }
                }
            }
        }

        private void ProductCodePopupControlSourceUpdated(object sender, DataTransferEventArgs e)
        {
            Debug.Write("\r\nProductCodePopupControlSourceUpdated");
            PostedCreditNoteViewModel vm = DataContext as PostedCreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");

            // The first call ends the cell edit and the second ends the row edit, so the bound
            // item receives the new code; BeginEdit then reopens the current cell for editing.
            productGrid.CommitEdit();
            productGrid.CommitEdit();
            productGrid.BeginEdit();
        }

        private void DescriptionTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nDescriptionTextBoxGotFocus");
            var textBox = sender as TextBox;
            if (textBox == null) return;
            textBox.Focus();
            textBox.SelectionStart = 0;
            textBox.SelectionLength = textBox.Text.Length;
        }
        private void ProductGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Debug.Write("\r\nProductGridMouseDoubleClick");
            // Double-clicks on a TextBlock return without marking the event handled, so the grid
            // handles them as usual.
            if (e.OriginalSource is TextBlock) return;
            if (sender != null)
            {
                var pGrid = sender as DataGrid;
                if (pGrid != null)
                {
                    var item = pGrid.CurrentCell.Item as InvoiceItemDetailViewModel;
                    if (item != null)
                    {
                        Debug.Write("\r\nProductGrid MouseDoubleClick");
                        // The item's edit command runs only when it can execute; in every case
                        // that gets past the TextBlock check, the event is then marked handled.
                        if (item.EditCmd.CanExecute(null)) item.EditCmd.Execute(null);//Edits text
                    }
                }
            }

            e.Handled = true;
        }
        private void ProductGridRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            InvoiceItemDetailViewModel item = e.Row.Item as InvoiceItemDetailViewModel;
            Debug.Write("\r\nProductGrid1RowEditEnding:'" + item.ProductCode + "'");

            PostedCreditNoteViewModel vm = DataContext as PostedCreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            // RowEditEnding is raised before the grid commits or cancels the row, so the view
            // model is told while the edit is still ending.
            vm.RowEditingFinished();
        }
        private void UpDownFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nQtyUpDownLoaded");
            DecimalUpDown pc = sender as DecimalUpDown;
            if (pc == null) return;

            // The inner text box of the DecimalUpDown is found by template part name, then focused
            // and fully selected so a typed value replaces the old one.
            var textbox = pc.Template.FindName("PART_TextBox", pc) as TextBox;
            if (textbox != null)
            {
                textbox.Focus();

                textbox.SelectionStart = 0;
                textbox.SelectionLength = textbox.Text.Length;
            }
        }

        private void ProductGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            Debug.Write("\r\nDataGrid1LoadingRow at ");
            Debug.Write("Selected Index:" + productGrid.SelectedIndex);

            PostedCreditNoteViewModel vm = DataContext as PostedCreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            // Only the row whose item is the view model's current item schedules the deferred
            // focus; every other loaded row is ignored.
            if (vm.CurrentGridItem != null && e.Row.Item == vm.CurrentGridItem)
            {
                _focusRow = vm.CurrentRowIdx;
                _focusCol = 0;

                // If containers are not generated yet, the work waits for the generator's
                // StatusChanged event; otherwise the handler runs at once with null arguments,
                // which it does not read.
                if (productGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    productGrid.ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
                }
                else
                {
                    OnItemContainerGeneratorStatusChanged(null, null);
                }
            }
        }


        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // An early return keeps the subscription, so the handler tries again on the next
            // status change.
            if (productGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return;

            // For example, with _focusRow 3 and _focusCol 0, GetCell takes the container of row 3
            // and then its first cell.
            DataGridCell cell = GetCell(_focusRow, _focusCol);
            if (cell != null)
            {
                try
                {
                    cell.Focus();
                    cell.IsEditing = true;
                }
                catch (Exception exc)
                {
                    // Exceptions from focusing or entering edit mode are written to debug output
                    // and swallowed.
                    Debug.WriteLine(exc.Message);
                }
            }

            // Unsubscribes once the containers exist, even when no cell was found, so each
            // scheduled focus runs at most once.
            productGrid.ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
        }


        /// <summary>
        /// Finds the row container, searches its visual tree for the cells presenter and asks that
        /// presenter's generator for the column's cell; returns null when the row or presenter is
        /// missing, and may still return null after the scroll.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            DataGridRow rowContainer = GetRow(row);

            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

                if (presenter == null) return null;

                // try to get the cell but it may possibly be virtualized
                var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    // now try to bring into view and retreive the cell
                    productGrid.ScrollIntoView(rowContainer, productGrid.Columns[column]);
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
                return cell;
            }
            return null;
        }


        /// <summary>
        /// Returns the row container at index, scrolling the item into view and retrying if the row
        /// is virtualized; an index at or past Items.Count skips the scroll and the retry usually
        /// yields null.
        /// </summary>
        public DataGridRow GetRow(int index)
        {
            var row = (DataGridRow)productGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // may be virtualized, bring into view and try again
                if (index < productGrid.Items.Count) productGrid.ScrollIntoView(productGrid.Items[index]);
                row = (DataGridRow)productGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }



        /// <summary>
        /// Depth-first search: each child is tested before its descendants, and the first match
        /// ends the loop; returns null when no descendant is a T.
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
        private void ProductGridSorting(object sender, DataGridSortingEventArgs e)
        {
            Debug.Write("\r\nProductGridSorting");
            // Marking the event handled stops the grid's own sort; the view model sorts instead by
            // the column's SortMemberPath.
            e.Handled = true;

            //Change sort direction, easier to use sort to sort column once
            PostedCreditNoteViewModel vm;
            // Descending or no direction becomes Ascending and Ascending becomes Descending, so
            // the first click on a column sorts ascending.
            if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Descending || e.Column.SortDirection == null)
                e.Column.SortDirection = System.ComponentModel.ListSortDirection.Ascending;
            else
                e.Column.SortDirection = System.ComponentModel.ListSortDirection.Descending;

            vm = DataContext as PostedCreditNoteViewModel;
            Debug.Assert(vm != null, "vm == null");
            vm.SortItems(e.Column.SortMemberPath, (System.ComponentModel.ListSortDirection)e.Column.SortDirection);
        }
        private void ProductGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Access needed properties of the sender (the cell that was just clicked).
            DataGridCell cell = sender as DataGridCell;
            // A click on an editable cell that is not editing focuses it and selects it, or
            // selects its whole row when the grid uses full-row selection.
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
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

        private void DatePickerTextChanged(object sender, TextChangedEventArgs e)
        {
            DateTime d;
            var datePicker = sender as DatePicker;
            // The TextBox inside the DatePicker raises the event, so its text is read from
            // OriginalSource.
            string text = (e.OriginalSource as TextBox).Text;

            // Text that DateTime.TryParse accepts is left to the DatePicker; only text it rejects
            // goes to the fallback.
            if (!DateTime.TryParse(text, out d))
            {
                //Could be one of two dates US or UK style.  If Ambiguity convert to UK style
                try
                {
                    // The fallback reads characters 0-1 as day, 2-3 as month and 4-7 as year, so
                    // at least eight characters of digits are needed.
                    string mm = text.Substring(2, 2);
                    string dd = text.Substring(0, 2);
                    string yyyy = text.Substring(4, 4);
                    d = new DateTime(int.Parse(yyyy), int.Parse(mm), int.Parse(dd));
                    datePicker.SelectedDate = d; //UK style
                }
                catch (Exception exc)
                {
                    // Any failure, such as short text, non-digits or an out-of-range day or month,
                    // clears the selected date.
                    if (exc != null)
                        datePicker.SelectedDate = null;
                }
            }
        }

        /// <summary>
        /// Starts at the element itself, so the element is returned when it is already a T; returns
        /// null once the walk reaches a parent that is not a UIElement, or the root.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                var correctlyTyped = parent as T;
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
