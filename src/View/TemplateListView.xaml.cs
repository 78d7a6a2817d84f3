/*
 * Code-behind for a template list grid. At construction it shows or hides grid columns according
 * to two activation checks read from a SettingsViewModel. As each row loads, it colours one date
 * cell red, yellow or green against today and a warning-day setting. It sets default dates on two
 * date pickers and routes a grid double-click to the view model's edit command. The static helpers
 * find a row, a cell or a nested visual by walking the WPF visual tree, scrolling virtualized
 * items into view when they have not been generated yet.
 */
using SOLVOVIO.ViewModel;
using System;
using System.CodeDom;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for TemplateListView.xaml
    /// </summary>
    public partial class TemplateListView : UserControl
    {
        public TemplateListView()
        {
            // Saves the current override cursor so that the wait cursor shown while the XAML loads
            // can be replaced by whatever was there before, including no override.
            Cursor cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
            Mouse.OverrideCursor = (Cursor)cursor;

            SettingsViewModel svm = new SettingsViewModel();

            // Columns 2 to 4 depend on the PO activation state; AlterRow reads the cells of
            // columns 2 and 4, so while they are collapsed the colouring has no effect.
            if (svm.GetPOActivationStatus() == SOLVOVIO.Model.ActivationStatus.NotActivated)
                {
                    TemplateMstsDataGrid.Columns[2].Visibility = Visibility.Collapsed;
                    TemplateMstsDataGrid.Columns[3].Visibility = Visibility.Collapsed;
                    TemplateMstsDataGrid.Columns[4].Visibility = Visibility.Collapsed;
                }
                else
                {
                    TemplateMstsDataGrid.Columns[2].Visibility = Visibility.Visible;
                    TemplateMstsDataGrid.Columns[3].Visibility = Visibility.Visible;
                    TemplateMstsDataGrid.Columns[4].Visibility = Visibility.Visible;
                }

                if (svm.GetTMActivationStatus() == SOLVOVIO.Model.ActivationStatus.NotActivated)
                {
                    TemplateMstsDataGrid.Columns[14].Visibility = Visibility.Collapsed;
               }
                else
                {
                    TemplateMstsDataGrid.Columns[15].Visibility = Visibility.Visible;
                }

                svm.Dispose();
        }

        /// <summary>
        /// Builds and disposes a new SettingsViewModel on every read, so each row that reaches the
        /// date comparison in AlterRow reads the setting afresh.
        /// </summary>
        public int intExpiryDays
        {
            get
            {
                SettingsViewModel svm = new SettingsViewModel();
                int iDays = svm.POWarningDays;
                svm.Dispose();
                return iDays;
            }
        }


        private void ContractDateFrom_Loaded(object sender, RoutedEventArgs e)
        {
            // The contract date range defaults to a window from now until two months ahead.
            ContractDateFrom.SelectedDate = DateTime.Now;
        }

        private void ContractDateTo_Loaded(object sender, RoutedEventArgs e)
        {
            ContractDateTo.SelectedDate = DateTime.Now.AddMonths(2);
        }

        private void TemplateMstsDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If DataContext is not a TemplateListViewModel, the double-click does nothing;
            // otherwise the edit command runs with a null parameter.
            TemplateListViewModel vm = DataContext as TemplateListViewModel;
            if (vm != null)
                vm.EditTemplateCmd.Execute(null);
        }

        private void POExpiredOnlyCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void PORequiredOnlyCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void heldOnlyCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void POExclExpiredCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }


        private void oustandingOnlyCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void heldCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }


        private void TemplateMstsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            }

        private void TemplateMstsDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        { 


            // Defers the colouring to Render priority so the row's cells have a chance to be built
            // first. If a cell is still missing when AlterRow runs, it returns without colouring.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() => AlterRow(e)));


            }

        /// <summary>
        /// Colours the column 4 cell only when the column 2 cell reads "Yes". With intExpiryDays of
        /// 30, a date 10 days ahead gives 10 &lt; 30, so yellow; yesterday gives red; 45 days ahead
        /// gives green.
        /// </summary>
        private void AlterRow(DataGridRowEventArgs e)
        {
            DataGridCell cell2  = GetCell(TemplateMstsDataGrid, e.Row, 2);

            if (cell2 == null) return;

            DataGridCell cell = GetCell(TemplateMstsDataGrid, e.Row, 4);
            if (cell == null) return;
            string stringCheck = cell2.ToString();
            string stringDate = cell.ToString();

            // Strips the type-name prefix from the cell's ToString text, relying on what remains
            // being the displayed value.
            stringDate = stringDate.Replace("System.Windows.Controls.DataGridCell: ", "");
            stringCheck = stringCheck.Replace("System.Windows.Controls.DataGridCell: ", "");

 
            // If stringDate cannot be converted to a date, the exception is swallowed and the cell
            // keeps its existing background.
            try
            {
                if (stringCheck == "Yes")
                {
                    if (Convert.ToDateTime(stringDate) < DateTime.Today)
                    {
                        cell.Background = new SolidColorBrush(Colors.Red);
                    }
                    else if ((Convert.ToDateTime(stringDate) - DateTime.Today).TotalDays < intExpiryDays)
                    {
                        cell.Background = new SolidColorBrush(Colors.Yellow);
                    }
                    else
                    {
                        cell.Background = new SolidColorBrush(Colors.Green);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the row container at index. If none exists, it scrolls that item into view and
        /// asks again. The index must be valid for grid.Items when that retry runs.
        /// </summary>
        public static DataGridRow GetRow(DataGrid grid, int index)
        {
            DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;
            if (row == null)
            {
                // May be virtualized, bring into view and try again.
                grid.ScrollIntoView(grid.Items[index]);
                row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }


        /// <summary>
        /// Depth-first search that returns the first descendant of type T in child order, or null
        /// if there is none. The parent itself is never tested.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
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
        /// Locates the row's cells presenter, then the cell at columnIndex. It returns null for a
        /// null row or a missing presenter. If the cell is not yet generated, it scrolls the row
        /// and column into view and tries once more.
        /// </summary>
        public static DataGridCell GetCell(DataGrid host, DataGridRow row, int columnIndex)
        {
            if (row == null) return null;

            DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null) return null;

            // try to get the cell but it may possibly be virtualized
            DataGridCell cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            if (cell == null)
            {
                // now try to bring into view and retreive the cell
                host.ScrollIntoView(row, host.Columns[columnIndex]);
                cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex);
            }

            return cell;

        }


        private void OldTemplateMstsDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            try
            {
                if (((DataRowView)e.Row.DataContext).Row.ItemArray[2] == (object)"Yes")
                {
                    if (Convert.ToDateTime(((DataRowView)e.Row.DataContext).Row.ItemArray[4]) < DateTime.Today)
                    {
                        e.Row.Background = new SolidColorBrush(Colors.Red);
                    }
                    else if ((DateTime.Today - Convert.ToDateTime(((DataRowView)e.Row.DataContext).Row.ItemArray[4])).TotalDays < intExpiryDays)
                    {
                        e.Row.Background = new SolidColorBrush(Colors.Yellow);
                    }
                }
            }
            catch { }

        }

        private void SearchDates_Click(object sender, RoutedEventArgs e)
        {

        }

        private void TextBox1_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
