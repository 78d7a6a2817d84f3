/*
 * Base for view models shown as closable workspaces. The close command raises RequestClose, and
 * the host listening to that event decides what closing means.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLVOVIO.ViewModel
{
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        #region Fields

        RelayCommand _closeCommand;
        string _DisplayName;

        #endregion // Fields

        #region Constructor

        protected WorkspaceViewModel()
        {
        }

        #endregion // Constructor

        #region CloseCommand

        /// <summary>
        /// Returns the command that, when invoked, attempts
        /// to remove this workspace from the user interface.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                // The command is built once and reused, so every binding sees the same instance.
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(param => this.OnRequestClose());

                return _closeCommand;
            }
        }

        #endregion // CloseCommand

        #region RequestClose [event]

        /// <summary>
        /// Raised when this workspace should be removed from the UI.
        /// </summary>
        public event EventHandler RequestClose;


        public Visibility IsCloseButtonVisible
        {
            get
            {
                // Compares the display name with the welcome page's title, so only a workspace
                // named exactly that hides its close button. Hidden, unlike Collapsed, keeps the
                // button's layout space.
                if (DisplayName == "Welcome to SOLVOVIO")
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }


        public virtual void OnRequestClose()
        {
            // Copying the handler first means a subscriber removed between the check and the call
            // cannot cause a null invocation.
            EventHandler handler = this.RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion // RequestClose [event]
    }
}
