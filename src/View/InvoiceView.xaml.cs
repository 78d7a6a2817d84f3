/*
 * Code-behind for the invoice window, which keeps keyboard and mouse editing in the product grid
 * moving and passes sorting, row commits, closing and product-code checks to the view model in its
 * DataContext. When the row for the view model's CurrentGridItem loads, its index is stored in
 * _focusRow and _focusCol. Once the grid's containers are generated, GetCell finds that cell,
 * focuses it and opens it for editing. GetRow and GetCell scroll virtualized rows and cells into
 * view when their containers do not exist yet. Other handlers select all text when editors gain
 * focus, read eight-character dates typed into date pickers, and reopen the product-code drop-down
 * while the typed code is not valid.
 */
namespace SOLVOVIO.View
{
    #region

    using SOLVOVIO.ViewModel;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using Xceed.Wpf.Toolkit;

    #endregion

    /// <summary>
    /// Interaction logic for InvoiceView.xaml
    /// </summary>
    public partial class InvoiceView : Window
    {
        #region Fields

        /// <summary>
        /// Grid column to focus after containers are generated; ProductGridLoadingRow sets it to 0
        /// and OnItemContainerGeneratorStatusChanged reads it.
        /// </summary>
        private int _focusCol;

        /// <summary>
        /// Row index taken from the view model's CurrentRowIdx when the current item's row loads,
        /// used with _focusCol to locate the cell to edit.
        /// </summary>
        private int _focusRow;

        #endregion

        #region Constructors and Destructors

        public InvoiceView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// True only when the DataContext is a TemplateViewModel, the grid's current cell holds a
        /// TemplateItemDetailViewModel, and the view model accepts that item's ProductCode; every
        /// other case gives false.
        /// </summary>
        public bool IsValidProductCode
        {
            get
            {
                var ok = false;
                var vm = this.DataContext as TemplateViewModel;
                Debug.Assert(vm != null, "vm == null");
                if (vm == null)
                {
                    return false;
                }
                var itemVM = this.productGrid.CurrentCell.Item as TemplateItemDetailViewModel;
                if (itemVM != null)
                {
                    ok = vm.IsValidProductCode(itemVM.ProductCode);
                }

                return ok;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Returns the cell at the given row and column indexes. It returns null when the row
        /// container cannot be obtained, when the row has no DataGridCellsPresenter in its visual
        /// tree yet, or when the cell still has no container after scrolling.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            var rowContainer = this.GetRow(row);
            if (rowContainer != null)
            {
                var presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

                if (presenter == null)
                {
                    return null;
                }

                // try to get the cell but it may possibly be virtualized
                var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                if (cell == null)
                {
                    /* now try to bring into view and get again */
                    this.productGrid.ScrollIntoView(rowContainer, this.productGrid.Columns[column]);

                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }

                return cell;
            }

            return null;
        }

        /// <summary>
        /// Looks up the row container by index; under row virtualization an off-screen row has
        /// none, so the item is scrolled into view and the lookup repeated. An index at or past
        /// Items.Count skips the scroll, and the second lookup then returns null.
        /// </summary>
        public DataGridRow GetRow(int index)
        {
            var row = (DataGridRow)this.productGrid.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                /* may be virtualized, bring into view and try again */
                if (index < this.productGrid.Items.Count)
                {
                    this.productGrid.ScrollIntoView(this.productGrid.Items[index]);
                }

                row = (DataGridRow)this.productGrid.ItemContainerGenerator.ContainerFromIndex(index);
            }

            return row;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Walks up the visual tree starting with the element itself, so an element that already is
        /// a T is returned as is. It gives null on reaching the root, or a parent that is not a
        /// UIElement, without a match.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element)
            where T : UIElement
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

        /// <summary>
        /// Depth-first, pre-order search below parent: each child is tested, then its own subtree,
        /// before the next sibling. The first T found is returned, or null when there is none.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent)
            where T : Visual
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
        /// Handles text typed into a date picker's text box. Text that DateTime.TryParse accepts is
        /// left to the picker; otherwise eight characters are read as two-digit day, two-digit
        /// month and four-digit year.
        /// </summary>
        private void DatePickerTextChanged(object sender, TextChangedEventArgs e)
        {
            DateTime dtValue;

            var datePicker = sender as DatePicker;
            var strValue = (e.OriginalSource as TextBox).Text;
            if (DateTime.TryParse(strValue, out dtValue))
            {
                return;
            }

            // Partly typed input is left as it is until eight characters are present.
            if (strValue.Length > 0 && strValue.Length < 8)
                return;
            // Empty text, non-digits, or an impossible day or month throws, which clears the
            // selected date.
            try
            {
                var strDay = strValue.Substring(2, 2);
                var strMonth = strValue.Substring(0, 2);
                var strYr = strValue.Substring(4, 4);
                // The first two characters fill the day argument and the next two the month. For
                // "25122023", strMonth is "25", strDay "12" and strYr "2023", giving new
                // DateTime(2023, 12, 25), 25 December 2023. Characters past the eighth are
                // ignored.
                dtValue = new DateTime(int.Parse(strYr), int.Parse(strDay), int.Parse(strMonth));
                datePicker.SelectedDate = dtValue;
            }
            catch (Exception)
            {
                datePicker.SelectedDate = null;
            }
        }

        /// <summary>
        /// Selecting the whole text on focus means typing replaces the description instead of
        /// inserting into it.
        /// </summary>
        private void DescriptionTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nDescriptionTextBoxGotFocus");
            var element = sender as TextBox;
            if (element == null)
            {
                return;
            }

            element.Focus();
            element.SelectionStart = 0;
            element.SelectionLength = element.Text.Length;
        }

        /// <summary>
        /// Focuses the PART_EditableTextBox in the popup control's template with all its text
        /// selected. Nothing happens while the drop-down is open or when the template has no such
        /// part.
        /// </summary>
        private void FocusPopupText(object sender)
        {
            var element = (PopupControl)sender;
            if (element == null)
            {
                return;
            }

            if (element.IsDropDownOpen)
            {
                return;
            }

            var tb = element.Template.FindName(
                            "PART_EditableTextBox",
                            element) as TextBox;
            if (tb != null)
            {
                tb.Focus();
                tb.SelectionStart = 0;
                tb.SelectionLength = tb.Text.Length;
            }
        }

        /// <summary>
        /// Waits for ContainersGenerated because GetCell may find no container before that; earlier
        /// status changes return and leave the handler subscribed. Focus and edit failures are only
        /// written to debug output. The handler then unsubscribes itself, so it acts once per
        /// request; when called directly from ProductGridLoadingRow it was never subscribed and the
        /// removal has no effect.
        /// </summary>
        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (this.productGrid.ItemContainerGenerator.Status
                != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            var cell = this.GetCell(this._focusRow, this._focusCol);
            if (cell != null)
            {
                try
                {
                    cell.Focus();
                    cell.IsEditing = true;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }

            this.productGrid.ItemContainerGenerator.StatusChanged -= this.OnItemContainerGeneratorStatusChanged;
        }

        private void ProductCodePopupControlGotFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nProductCodePopupControlGotFocus");
            this.FocusPopupText(sender);
        }

        /// <summary>
        /// Keeps focus in the product-code control while its text is not a valid code: the
        /// drop-down is opened, the focus change is cancelled by marking the event handled, and
        /// focus moves to the drop-down list. If the drop-down is already open, focused or visible,
        /// nothing is done, so focus moving into the list is not blocked.
        /// </summary>
        private void ProductCodePopupControlPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Debug.WriteLine("PopupControl_PreviewLostKeyboardFocus");
            var vm = this.DataContext as InvoiceViewModel;
            Debug.Assert(vm != null, "vm == null");
            var el = sender as PopupControl;
            if (el != null && !vm.IsValidProductCode(el.Text))
            {
                if (!el.IsDropDownOpen && !el.DropDownControl.IsFocused && !el.DropDownControl.IsKeyboardFocused)
                {
                    if (el.DropDownControl.IsVisible)
                    {
                        return;
                    }

                    el.IsDropDownOpen = true;
                    e.Handled = true;
                    el.DropDownControl.Focus();
                }
            }
        }

        /// <summary>
        /// After a product code is written back to its source, the first CommitEdit ends the cell
        /// edit and the second the row edit. The row commit raises RowEditEnding and so
        /// RowEditingFinished; BeginEdit then reopens editing on the current cell.
        /// </summary>
        private void ProductCodePopupControlSourceUpdated(object sender, DataTransferEventArgs e)
        {
            Debug.Write("\r\nProductCodePopupControlSourceUpdated");
            var vm = this.DataContext as InvoiceViewModel;
            Debug.Assert(vm != null, "vm == null");

            this.productGrid.CommitEdit();
            this.productGrid.CommitEdit();
            this.productGrid.BeginEdit();
        }

        /// <summary>
        /// Gives single-click editing: a click on an editable cell not already in edit mode focuses
        /// it and selects either the cell or, with FullRow selection, its row, before the grid
        /// handles the click.
        /// </summary>
        private void ProductGridCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }

                var dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                        {
                            cell.IsSelected = true;
                        }
                    }
                    else
                    {
                        var row = FindVisualParent<DataGridRow>(cell);
                        if (row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the grid's collection current position, the view model's CurrentGridItem and edit
        /// mode in step with the selected cell.
        /// </summary>
        private void ProductGridCellSelected(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nProductGrid1CellSelected");
            var dg = (DataGrid)sender;
            dg.Items.MoveCurrentTo(dg.CurrentCell.Item);
            var vm = this.DataContext as InvoiceViewModel;
            Debug.Assert(vm != null, "vm == null");
            vm.CurrentGridItem = dg.CurrentCell.Item;
            dg.BeginEdit();
        }

        /// <summary>
        /// Called as each row container is prepared; only the row whose item is the view model's
        /// CurrentGridItem schedules focus. While containers are still being generated, focus is
        /// deferred to the StatusChanged handler; otherwise it is applied at once.
        /// </summary>
        private void ProductGridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            Debug.Write("\r\nDataGrid1LoadingRow at ");
            Debug.Write("Selected Index:" + productGrid.SelectedIndex);

            var vm = this.DataContext as InvoiceViewModel;
            Debug.Assert(vm != null, "vm == null");

            if (vm.CurrentGridItem != null)
            {
                if (e.Row.Item == vm.CurrentGridItem)
                {
                    this._focusRow = vm.CurrentRowIdx;
                    this._focusCol = 0;
                    if (productGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                    {
                        productGrid.ItemContainerGenerator.StatusChanged += new EventHandler(this.OnItemContainerGeneratorStatusChanged);
                    }
                    else
                    {
                        OnItemContainerGeneratorStatusChanged(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Double-clicks that start on a TextBlock are left unhandled. Others run the current
        /// item's EditCmd when it can execute, and are then marked handled even if nothing ran.
        /// </summary>
        private void ProductGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Debug.Write("\r\nProductGridMouseDoubleClick");
            if (e.OriginalSource is TextBlock)
            {
                return;
            }

            if (sender != null)
            {
                var grid = sender as DataGrid;
                if (grid != null)
                {
                    var itemVM = grid.CurrentCell.Item as InvoiceItemDetailViewModel;
                    if (itemVM != null)
                    {
                        Debug.Write("\r\nProductGrid MouseDoubleClick");

                        if (itemVM.EditCmd.CanExecute(null))
                        {
                            itemVM.EditCmd.Execute(null);
                        }
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Tells the view model that a row edit is ending. RowEditingFinished is called for commits
        /// and cancels alike, since the edit action is not checked.
        /// </summary>
        private void ProductGridRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            var vm2 = e.Row.Item as InvoiceItemDetailViewModel;
            Debug.Write("\r\nProductGrid1RowEditEnding:'" + vm2.ProductCode + "'");
            var vm = this.DataContext as InvoiceViewModel;
            Debug.Assert(vm != null, "vm == null");
            vm.RowEditingFinished();
        }

        /// <summary>
        /// Replaces the grid's own sorting, by setting Handled, with a toggle: an unsorted or
        /// descending column becomes ascending and an ascending one descending. The view model then
        /// sorts by the column's SortMemberPath in that direction.
        /// </summary>
        private void ProductGridSorting(object sender, DataGridSortingEventArgs e)
        {
            Debug.Write("\r\nProductGridSorting");

            e.Handled = true;
            if (e.Column.SortDirection == null || e.Column.SortDirection == ListSortDirection.Descending)
            {
                e.Column.SortDirection = ListSortDirection.Ascending;
            }
            else
            {
                e.Column.SortDirection = ListSortDirection.Descending;
            }

            var vm = this.DataContext as InvoiceViewModel;
            Debug.Assert(vm != null, "vm == null");
            vm.SortItems(e.Column.SortMemberPath, e.Column.SortDirection.Value);
        }

        private void productGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void TextBox_TextChanged_1(object sender, TextChangedEventArgs e)
        {
        }

        private void textBoxPONo_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Focuses the DecimalUpDown's PART_TextBox with all its text selected, so a typed number
        /// replaces the old value.
        /// </summary>
        private void UpDownFocus(object sender, RoutedEventArgs e)
        {
            Debug.Write("\r\nQtyUpDownLoaded");
            var element = sender as DecimalUpDown;
            if (element == null)
            {
                return;
            }

            var tb = element.Template.FindName(
                            "PART_TextBox",
                            element) as TextBox;
            if (tb != null)
            {
                tb.Focus();
                tb.SelectionStart = 0;
                tb.SelectionLength = tb.Text.Length;
            }
        }

        /// <summary>
        /// The view model's Close result becomes Cancel, so a true return keeps the window open.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            var vm = this.DataContext as InvoiceViewModel;
            Debug.Assert(vm != null, "vm == null");
            e.Cancel = vm.Close();
        }

        /// <summary>
        /// Closes the window whenever the view model raises RequestClose; a handler is added on
        /// each Loaded event.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as WorkspaceViewModel;
            Debug.Assert(vm != null, "vm == null");
            vm.RequestClose += (c, d) =>
                {
                    this.Close();
                };
        }
        #endregion
    }
}
