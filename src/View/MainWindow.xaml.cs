/*
 * Code-behind for the main window. When the DataContext is set, it binds the dynamic menu to the
 * MainWindowViewModel's Commands. When the window closes, it runs the workspace view model's
 * CloseCommand so the content view model is cleaned up.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region constructor
        public MainWindow()
        {
            InitializeComponent();
        }

        #endregion // constructor

        #region Private Helpers

        void WindowClosed(object sender, CancelEventArgs e)
        {

            // dispose of the main window content view model
            var tempVar = DataContext as WorkspaceViewModel;
            // The null-conditional call skips the command when DataContext is not a
            // WorkspaceViewModel.
            tempVar?.CloseCommand.Execute(null);
        }

        #endregion // Private Helpers

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast below needs DataContext to be a MainWindowViewModel; a null or another type
            // throws there.
            Debug.Assert(DataContext != null, "DataContext null in MainWindow constructor");
            // assign the dynamic module menu elements
            dynamicMenuItems.Collection = ((MainWindowViewModel)DataContext).Commands;
        }

        private void CloseCommandHandler(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
