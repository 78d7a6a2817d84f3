/*
 * Reapplies the current rate for tax code "T1" to every template with a detail line using that
 * code. It locks the utility entity, asks for confirmation, refreshes the cached tax codes, then
 * edits and saves each matching template while advancing a progress dialog. It notifies that
 * templates changed, then closes the dialog and the workspace.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using SOLVOVIO.Model;
using SOLVOVIO.View;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DialogResult = System.Windows.Forms.DialogResult;

namespace SOLVOVIO.ViewModel
{
    class RecalcVATViewModel : WorkspaceViewModel
    {
        private RelayCommand _recalcVatCmd;
        public ICommand RecalcVATCmd { get { return _recalcVatCmd ?? (_recalcVatCmd = new RelayCommand(ShowRecalcVAT)); } }

        private void ShowRecalcVAT(object obj)
        {
            // The lock is requested before asking, but checked only after the user answers yes; a
            // no skips the work while the lock is still disposed on leaving.
            using (var lck = DbLock.GetLock(LockEntity.Utility, 0, EntityAction.Run))
            {
                if (MessageBox.Show("Are you sure you wish to recalculate VAT?", "Recalculate VAT?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    if (lck.LockState != LockState.Locked)
                    {
                        lck.ShowUserMessage();
                        return;
                    }
                    const string taxCode = "T1";
                    var progressDlg = ViewController.StartProgressReport("Recalculate VAT", "Starting process");
                    var db = DbHelper.GetDb();
                    progressDlg.ProgressText = "Obtaining latest tax rate";
                    progressDlg.Progress = 0;
                    Sdo.Instance.RefreshTaxCodes();
                    var tax = Sdo.Instance.GetTaxCodeRecordFromCache(taxCode);
                    progressDlg.ProgressText = "Obtaining Templates";
                    progressDlg.Progress = 5;
                    var templates = from tm in db.TemplateMsts
                                    where tm.TemplateDtls.Any(td => td.TAX_CODE == taxCode)
                                    select tm;
                    // Counted before the loop to size each progress step; zero templates skips the
                    // loop, so no division by zero happens.
                    var totalcount = templates.Count();
                    progressDlg.ProgressText = "Processing...";
                    progressDlg.Progress = 10;
                    foreach (var tm in templates)
                    {
                        var ts = TemplateViewModel.EditTemplate(tm, tm);
                        ts.SaveNewTaxRate(taxCode);
                        // Integer division: 7 templates add 12 each, ending near 94; over 90
                        // templates add 0, so the bar stays at 10 until it is set to 100.
                        progressDlg.Progress += 90/totalcount;
                    }
                    ViewController.OnChangedTemplates();
                    progressDlg.ProgressText = "Completed";
                    progressDlg.Progress = 100;
                    progressDlg.Close();
                    OnRequestClose();
                }
            }
        }
    }
}
