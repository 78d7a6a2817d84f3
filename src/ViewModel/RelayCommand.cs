using System;
using System.Windows.Input;
using NLog;


namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other
    /// objects by invoking delegates. The default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        
        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // No predicate means the command can always run.
            return _canExecute == null || _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Tied to WPF's global requery, so CanExecute is re-evaluated after input and focus
            // changes without any call from the view model.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // We need more robust exception handling around our commands since they're
            // basically hooked directly into unmanaged code and you don't get to see
            // the details when you have an unhandled exception.
            try
            {
                _execute(parameter);
            }
            catch (Exception ex)
            {
                // Shows and logs the innermost exception; GetBaseException never returns null, so
                // ex is only a guard.
                var exception = ex.GetBaseException() ?? ex;
                Xceed.Wpf.Toolkit.MessageBox.Show(System.Windows.Application.Current.MainWindow, "The command failed to execute, please try again. If the problem persists, please contact your support agent.\r\n" + exception.Message);
                NLog.LogManager.GetCurrentClassLogger().ErrorException("Exception in RelayCommand. Target:" + _execute.Target + " Method:" + _execute.Method + " Exception Text:" + exception.Message, exception);
            }
        }
    }
}
