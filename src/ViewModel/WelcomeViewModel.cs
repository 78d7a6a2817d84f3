/*
 * Provides the start-page view model, whose three commands each hand off to the main window view
 * model to show the customer, template or invoice list. Each command is created the first time its
 * property is read and then reused, and every one can always execute.
 */
using System;
using System.Windows.Input;

namespace SOLVOVIO.ViewModel
{
    class WelcomeViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// The main window view model the commands delegate to. It is set once in the constructor
        /// and must not be null, or executing any command throws.
        /// </summary>
        readonly MainWindowViewModel _mwvm;
        RelayCommand _showCustomersCmd;
        RelayCommand _createTemplatesCmd;
        RelayCommand _generateInvoicesCmd;

        #region Constructor

        public WelcomeViewModel(MainWindowViewModel mwvm)
        {
            // WorkspaceViewModel.IsCloseButtonVisible hides the close button only for this exact
            // title, so changing the text here without changing it there gives the welcome page a
            // visible close button.
            base.DisplayName = "Welcome to SOLVOVIO";
            _mwvm = mwvm;
        }
        #endregion

       

        #region ShowCustomerList Command
        public ICommand ShowCustomersCmd
        {
            get
            {
                if (_showCustomersCmd == null)
                    _showCustomersCmd = new RelayCommand(ShowCustomersCmdExecuted, ShowCustomersCmdCanExecute);

                return _showCustomersCmd;
            }
        }

        private bool ShowCustomersCmdCanExecute(Object obj)
        {
            return true;
        }

        private void ShowCustomersCmdExecuted(Object obj)
        {
            _mwvm.ShowCustomerList();
        }
#endregion

        #region ShowTemplateList Command
        public ICommand CreateTemplatesCmd
        {
            get
            {
                if (_createTemplatesCmd == null)
                    _createTemplatesCmd = new RelayCommand(CreateTemplatesCmdExecuted, CreateTemplatesCmdCanExecute);

                return _createTemplatesCmd;
            }
        }

        private bool CreateTemplatesCmdCanExecute(Object obj)
        {
            return true;
        }

        private void CreateTemplatesCmdExecuted(Object obj)
        {
            _mwvm.ShowTemplateList();
        }
        #endregion

        #region ShowInvoiceList Command
        public ICommand GenerateInvoicesCmd
        {
            get
            {
                if (_generateInvoicesCmd == null)
                    _generateInvoicesCmd = new RelayCommand(GenerateInvoicesCmdExecuted, GenerateInvoicesCmdCanExecute);

                return _generateInvoicesCmd;
            }
        }

        private bool GenerateInvoicesCmdCanExecute(Object obj)
        {
            return true;
        }

        private void GenerateInvoicesCmdExecuted(Object obj)
        {
            _mwvm.ShowInvoiceList();
        }
        #endregion


    }
}
