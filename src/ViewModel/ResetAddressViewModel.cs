/*
 * Under a utility lock and a progress report, refreshes sales records, then resets the name and
 * address on each template, announces the template change and closes the workspace.
 */
using System.Data.Entity;
using System.Windows.Input;
using SOLVOVIO.Model;
using SOLVOVIO.View;

namespace SOLVOVIO.ViewModel
{
    class ResetAddressViewModel : WorkspaceViewModel
    {
        private RelayCommand _resetAddressCmd;
        public ICommand ResetAddressCmd
        {
            get
            {
                return _resetAddressCmd ?? (_resetAddressCmd = new RelayCommand(ResetAddress));
            }
        }
        private void ResetAddress(object obj)
        {
            // The utility lock for entity 0 must be held to run; if it cannot be taken, the lock
            // shows its own message and nothing else happens.
            using (var @lock = DbLock.GetLock(LockEntity.Utility, 0, EntityAction.Run))
            {
                if (@lock.LockState != LockState.Locked)
                {
                    @lock.ShowUserMessage();
                    return;
                }

                var progRep = ViewController.StartProgressReport("Reset Address", "Starting process");
                var db = DbHelper.GetDb();

                progRep.ProgressText = "Obtaining latest addresses";
                progRep.Progress = 0;
                // Sales records are refreshed before any template is loaded or reset.
                Sdo.Instance.RefreshSalesRecords();

                progRep.ProgressText = "Obtaining Templates";
                progRep.Progress = 5;
                db.TemplateMsts.Load();
                var templates = db.TemplateMsts.Local;
                var templateCount = templates.Count;

                progRep.ProgressText = "Processing...";
                progRep.Progress = 10;
                foreach (var t in templates)
                {
                    // A failure on one template is swallowed, so the remaining templates still
                    // run.
                    try
                    {
                        var templatevm = TemplateViewModel.EditTemplate(t, t);
                        templatevm.ResetNameandAddress();
                    }
                    catch {}

                    // Integer division shares 90 points: 4 templates give 22 each, reaching 98
                    // before the final 100. With no templates the loop never runs, so there is no
                    // division by zero.
                    progRep.Progress += 90 / templateCount;
                }
                ViewController.OnChangedTemplates();
                progRep.ProgressText = "Completed";
                progRep.Progress = 100;
                progRep.Close();
                OnRequestClose();
            }
        }
    }
}
