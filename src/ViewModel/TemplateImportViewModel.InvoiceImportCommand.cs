/*
 * Exposes BtnImportInvOrCdtCommand, a RelayCommand created on first access that runs
 * BtnImportInvOrCdtCommandExecuted and is always executable.
 */
using System.ComponentModel;
using System.Data.Entity;
using System.Data.SqlServerCe;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace SOLVOVIO.ViewModel
{
    partial class TemplateImportViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        private RelayCommand _BtnImportInvOrCdtCommand;
        public ICommand BtnImportInvOrCdtCommand
        {
            get
            {
                // The null-coalescing assignment builds the command once and caches it, so every
                // later get returns the same instance.
                return _BtnImportInvOrCdtCommand ?? (_BtnImportInvOrCdtCommand = new RelayCommand
                    (
                        BtnImportInvOrCdtCommandExecuted,
                        BtnImportInvOrCdtCommandCanExecute
                    ));
            }
        }
        private bool BtnImportInvOrCdtCommandCanExecute(object obj)
        {
            // Ignores the parameter and always returns true.
            return true;
        }
    }
}
