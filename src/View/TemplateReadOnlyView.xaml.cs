using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for TemplateReadOnlyView.xaml
    /// </summary>
    public partial class TemplateReadOnlyView : Window
    {
        public TemplateReadOnlyView()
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
            // The view model asks about unsaved changes; true keeps the window open.
            e.Cancel = ((TemplateReadOnlyViewModel)DataContext).Close();
        }

        private void ProductGridCurrentCellChanged(object sender, System.EventArgs e)
        {
            ((TemplateReadOnlyViewModel)DataContext).CurrentGridItem = productGrid.CurrentItem;
        }

        private void ProductGridRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
                ((TemplateReadOnlyViewModel)DataContext).RowEditingFinished();
        }

        /// <summary>
        /// The view model sorts and renumbers the lines, so the grid's own sort is skipped.
        /// </summary>
        private void ProductGridSorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            ((TemplateReadOnlyViewModel)DataContext).SortItems(e.Column.SortMemberPath, direction);
            e.Column.SortDirection = direction;
        }

        private void ProductGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = productGrid.CurrentItem as TemplateItemDetailViewModel;
            if (row != null && row.EditCmd.CanExecute(null))
                row.EditCmd.Execute(null);
        }
    }
}
