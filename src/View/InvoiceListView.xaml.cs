/*
 * Shows pending and held invoices in two grids and hides the PO-related columns when that feature
 * is not activated. Each grid's selection is copied into the InvoiceListViewModel found in
 * DataContext, and a double-click runs that model's edit commands. As each row loads, a deferred
 * pass reads a status cell's text and colours either the row or one of its cells. The static
 * helpers find a row or cell container by index and scroll it into view when it has not been
 * generated yet.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
	/// <summary>
	/// Interaction logic for InvoiceListView.xaml
	/// </summary>
	public partial class InvoiceListView
	{
		/// <summary>
		/// Set while Swap changes the selection item by item, so the selection handler does not
		/// push to the view model once per item.
		/// </summary>
		private bool _doingSwap;

		public InvoiceListView()
		{
			InitializeComponent();
			var settings = new SettingsViewModel();

			// The numbers are positions in each grid's Columns collection, so reordering the
			// columns changes which ones get hidden.
			if (settings.GetPOActivationStatus() == Model.ActivationStatus.NotActivated)
			{
				HeldInvoicesGrid.Columns[2].Visibility = Visibility.Collapsed;
				HeldInvoicesGrid.Columns[7].Visibility = Visibility.Collapsed;
				HeldInvoicesGrid.Columns[8].Visibility = Visibility.Collapsed;
				PendingInvoicesGrid.Columns[6].Visibility = Visibility.Collapsed;
				PendingInvoicesGrid.Columns[7].Visibility = Visibility.Collapsed;
			}
			else
			{
				HeldInvoicesGrid.Columns[2].Visibility = Visibility.Visible;
				HeldInvoicesGrid.Columns[7].Visibility = Visibility.Visible;
				HeldInvoicesGrid.Columns[8].Visibility = Visibility.Visible;
				PendingInvoicesGrid.Columns[6].Visibility = Visibility.Visible;
				PendingInvoicesGrid.Columns[7].Visibility = Visibility.Visible;
			}

			settings.Dispose();
		}

		#region Form Events

		/// <summary>
		/// Handle the text changed event of the DatePickers
		/// </summary>
		/// <param name="sender">The owner of the event</param>
		/// <param name="e">The change event arguments</param>
		private void DatePickerTextChanged(object sender, TextChangedEventArgs e)
		{
			DateTime outTime;

			var datePicker = sender as DatePicker;

			string inputText = (e.OriginalSource as TextBox).Text;

			// Text DateTime can parse is left to the picker. Otherwise digits are read as day
			// (first two), month (next two), year (next four); characters after the eighth are
			// ignored. Partly typed input is left as it is until eight characters are present.
			if (inputText.Length > 0 && inputText.Length < 8)
				return;
			if (!DateTime.TryParse(inputText, out outTime))
				try
				{
					// With eight or more characters, offsets 0, 2 and 4 give the day, the month
					// and a four-digit year, so the text must be day-month-year with no
					// separators.
					var mon = inputText.Substring(2, 2);
					var day = inputText.Substring(0, 2);
					var year = inputText.Substring(4, 4);

					outTime = new DateTime(int.Parse(year), int.Parse(mon), int.Parse(day));

					datePicker.SelectedDate = outTime;
				}
				catch (Exception)
				{
					// Empty text, non-digits or an out-of-range day or month clear the selection.
					datePicker.SelectedDate = null;
				}
		}

		private void SelectAll(object sender, RoutedEventArgs e)
		{
			PendingInvoicesGrid.SelectAll();
		}

		private void Swap(object sender, RoutedEventArgs e)
		{
			// Inverts the selection: each selected item is removed and each unselected one is
			// added.
			_doingSwap = true;
			foreach (object item in PendingInvoicesGrid.Items)
			{
				if (PendingInvoicesGrid.SelectedItems.Contains(item))
				{
					PendingInvoicesGrid.SelectedItems.Remove(item);
				}
				else
				{
					PendingInvoicesGrid.SelectedItems.Add(item);
				}
			}

			_doingSwap = false;
			// Pushes the final selection once, after the flag is cleared; the null arguments are
			// fine because the handler never reads them.
			PendingInvoicesGridSelectionChanged(null, null);
		}

		private void PendingInvoicesGridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_doingSwap) return;
		    if (!(DataContext is InvoiceListViewModel vm)) return;
		    // Hands over the grid's own SelectedItems list rather than a snapshot.
		    vm.SelectedPendingInvoices = PendingInvoicesGrid.SelectedItems;
		}

		private void HeldInvoicesGridSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		    if (!(DataContext is InvoiceListViewModel vm)) return;
		    vm.SelectedHeldInvoices = HeldInvoicesGrid.SelectedItems;
		}
		
        #endregion

		private void PendingInvoicesGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		    if (!(DataContext is InvoiceListViewModel vm)) return;
		    vm.EditInvoiceCmd.Execute(vm);
		}

		private void HeldInvoicesGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
		    if (!(DataContext is InvoiceListViewModel vm)) return;
		    vm.EditHeldInvoiceCmd.Execute(vm);
		}

		private void PendingInvoicesGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			// Deferred to Render priority so that the row's cells are generated before
			// AlterRowPending looks them up; run at once, GetCell could find no presenter and
			// return null.
			Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => AlterRowPending(e)));
		}

		private void HeldInvoicesGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => AlterRowHeld(e)));
		}

		

		private void AlterRowHeld(DataGridRowEventArgs e)
		{
			// Cell 2 is the one coloured, and cell 14 holds the status text that is checked.
			var c = GetCell(HeldInvoicesGrid, e.Row, 2);
			var c2 = GetCell(HeldInvoicesGrid, e.Row, 14);
			if (c == null || c2 == null) return;
			var cell = c2.ToString();
			cell = cell.Replace("System.Windows.Controls.DataGridCell: ", "");
			try
			{
				// Both branches set the background, so the cell's colour follows its current
				// status text.
				if (cell == "PO expired")
				{
					c.Background = new SolidColorBrush(Colors.Red);
				}
				else
				{
					c.Background = new SolidColorBrush(Colors.White);
				}
			}
			catch
			{

			}
		}

		private void AlterRowPending(DataGridRowEventArgs e)
		{
			var c = GetCell(PendingInvoicesGrid, e.Row, 13);
			if (c == null) return;
			var cell = c.ToString();
			cell = cell.Replace("System.Windows.Controls.DataGridCell: ", "");
			try
			{
				// Rows whose column-13 text is "Product Credit Note" get red text; all others are
				// reset to black.
				if (cell == "Product Credit Note")
				{
					e.Row.Foreground = new SolidColorBrush(Colors.Red);
				}
				else
				{
					e.Row.Foreground = new SolidColorBrush(Colors.Black);
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// When the row has not been generated, the item is scrolled into view and the lookup is
		/// retried; an index outside Items then throws.
		/// </summary>
		public static DataGridRow GetRow(DataGrid grid, int index)
		{
			var row = grid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
			if (row == null)
			{
				grid.ScrollIntoView(grid.Items[index]);
				row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
			}

			return row;
		}

		public static T GetVisualChild<T>(Visual parent) where T : Visual
		{
			// Searches depth-first, checking each child before its descendants, and stops at the
			// first match; returns null if nothing matches.
			T child = default(T);
			int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

			for (int i = 0; i < numVisuals; i++)
			{
				var v = (Visual)VisualTreeHelper.GetChild(parent, i);
				child = v as T ?? GetVisualChild<T>(v);
				if (child != null)
				{
					break;
				}

			}

			return child;
		}

		public static DataGridCell GetCell(DataGrid host, DataGridRow row, int columnIndex)
		{
			// Returns null when the row, its cells presenter or, even after scrolling, the cell
			// container is missing.
			if (row == null)
			{
				return null;
			}

			var presenter = GetVisualChild<DataGridCellsPresenter>(row);

			if (presenter == null)
			{
				return null;
			}

			var cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
			if (cell == null)
			{
				// Scrolling the row and column into view makes the grid generate the cell, so the
				// second lookup can find it.
				host.ScrollIntoView(row, host.Columns[columnIndex]);
				cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
			}

			return cell;
		}
	}
}
