/*
 * Runs a utility while holding a utility-wide lock. It refreshes stock records through
 * Sdo.Instance, loads every TemplateMst and calls ResetStockDeptNomTaxCodes on a TemplateViewModel
 * for each one. It then raises the templates-changed notification, finishes the progress report
 * and closes the workspace.
 */
using SOLVOVIO.Model;
using SOLVOVIO.View;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;

namespace SOLVOVIO.ViewModel
{
    class ResetDeptNomTaxCodeViewModel : WorkspaceViewModel
    {
        private RelayCommand _resetDeptNomTaxCodeCmd;

        public ICommand ResetDeptNomTaxCodeCmd
        {
            get { return _resetDeptNomTaxCodeCmd ?? (_resetDeptNomTaxCodeCmd = new RelayCommand(ResetDeptNomTaxCode)); }
        }

        private void ResetDeptNomTaxCode(object obj)
        {
            using (var utilityLock = SOLVOVIO.Model.DbLock.GetLock(SOLVOVIO.Model.LockEntity.Utility, 0, EntityAction.Run))
            {
                // If the lock is not obtained, the user is told and nothing runs. The using block
                // releases the lock both on this return and at the end.
                if (!(utilityLock.LockState == LockState.Locked))
                {
                    utilityLock.ShowUserMessage();
                    return;
                }
                IProgressReporter reporter = ViewController.StartProgressReport("Reset Dept, Nom, Tax", "Starting process");
                RepeatBillingDB _context = DbHelper.GetDb();
                reporter.ProgressText = "Obtaining latest data";
                reporter.Progress = 0;
                Sdo.Instance.RefreshStockRecords();
                reporter.ProgressText = "Obtaining Templates";
                reporter.Progress = 5;
                _context.TemplateMsts.Load();
                var templateCol = _context.TemplateMsts.Local;
                reporter.ProgressText = "Processing...";
                reporter.Progress = 10;
                // Progress starts at 10 and rises by one per template. With 40 templates Max is
                // 70, the loop ends at 50, and Progress is then set to 100.
                reporter.Max = templateCol.Count() + 30;
                foreach (TemplateMst template in templateCol)
                {
                    var templateVM = TemplateViewModel.EditTemplate(template, template);
                    templateVM.ResetStockDeptNomTaxCodes();
                    reporter.Progress++;
                }
                ViewController.OnChangedTemplates();
                reporter.ProgressText = "Completed";
                reporter.Progress = 100;
                reporter.Close();
                OnRequestClose();
            }
        }
    }
}
