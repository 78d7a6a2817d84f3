using System.Windows;
using SOLVOVIO.Model;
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
            // Boxes that update their source as typed keep what is typed, so "12." stays "12.".
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
            if (new LoginView().ShowDialog() != true)
            {
                Shutdown();
                return;
            }

            var viewModel = new MainWindowViewModel();
            viewModel.SetDisplayName();
            // MainWindow's Closed handler runs CloseCommand: dispose of the view model and log off
            // the accounts engine, so that the next start does not find the login in use.
            viewModel.RequestClose += (s, a) =>
            {
                viewModel.Dispose();
                if (Sdo.Connected) Sdo.Instance.Dispose();
            };
            var window = new MainWindow { DataContext = viewModel };
            MainWindow = window;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
        }
    }
}
