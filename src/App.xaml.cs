using System.Windows;
using SOLVOVIO.View;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO
{
    /// <summary>
    /// The start: the login dialog first, then the main window with its view model.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The login may open the settings dialog before any main window exists, so the program
        /// only ends with the main window once the login has succeeded.
        /// </summary>
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            if (new LoginView().ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            var viewModel = new MainWindowViewModel();
            viewModel.SetDisplayName();
            var window = new MainWindow { DataContext = viewModel };
            MainWindow = window;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
        }
    }
}
