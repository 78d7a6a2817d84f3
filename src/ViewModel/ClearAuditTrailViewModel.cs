/*
 * Deletes every template audit-trail row dated before a chosen date, saving after each row, under
 * a utility run lock while reporting progress. When the loop finishes, it adds one audit row
 * recording the date and the number removed, then closes the workspace. ViewController is told the
 * audit trail changed whether the loop finishes or stops on an error.
 */
using SOLVOVIO.Model;
using SOLVOVIO.View;
using System;
using System.Linq;
using System.Windows;

namespace SOLVOVIO.ViewModel
{
    internal class ClearAuditTrailViewModel : WorkspaceViewModel
    {
        private RelayCommand _clearAuditTrailToDateCmd;
        /// <summary>
        /// Rows with DATE_CHANGE_MADE strictly before this value are removed; rows dated on it are
        /// kept.
        /// </summary>
        private DateTime _clearToDate;

        public DateTime ClearToDate
        {
            get { return _clearToDate; }
            set { _clearToDate = value; OnPropertyChanged("ClearToDate"); }
        }

        public System.Windows.Input.ICommand ClearAuditTrailToDateCmd
        {
            get { return this._clearAuditTrailToDateCmd ?? (this._clearAuditTrailToDateCmd = new RelayCommand(this.ClearAuditTrailToDate)); }
        }

        private void ClearAuditTrailToDate(object obj)
        {
            // Counts rows removed; also shown in the error message and the summary row.
            double i = 0;
            // lock the utility
            using (IDbLock l = DbLock.GetLock(LockEntity.Utility, 0, EntityAction.Run))
            {
                if (l.LockState != LockState.Locked)
                {
                    l.ShowUserMessage();
                    return;
                }

                // start progress
                IProgressReporter i_pr = ViewController.StartProgressReport("Clear Audit Trail", "Starting process");

                RepeatBillingDB context = DbHelper.GetDb();
                int count;
                try
                {
                    var r = from vm in context.TemplateAuditTrails
                            where vm.DATE_CHANGE_MADE < this._clearToDate
                            select vm;
                    // The count only scales the progress bar; a failed count is treated as 0.
                    count = r.Count();
                }
                catch
                {
                    count = 0;
                }

                i_pr.ProgressText = "Processing...";
                i_pr.Progress = 10;
                i = 0;

                bool loop = true;
                while (loop)
                {
                    try
                    {
                        // FirstOrDefault gives null once no row matches, which ends the loop.
                        var vm = (from vm1 in context.TemplateAuditTrails
                                  where vm1.DATE_CHANGE_MADE < this._clearToDate
                                  select vm1).FirstOrDefault();
                        if (vm == null) { loop = false; }
                        else
                        {
                            context.TemplateAuditTrails.Remove(vm);
                            // Each removal is saved at once, so rows already cleared stay cleared
                            // if a later save fails.
                            context.SaveChanges();
                            i++;
                            // Progress starts at 10 and grows by 90/count per row, reaching 100
                            // after count rows; e.g. count 45 adds 2 per row.
                            i_pr.Progress = i_pr.Progress + ((double)90 / count);
                        }
                    }
                    catch (Exception ex)
                    {
                        loop = false;
                        ViewController.OnChangedTemplateAuditTrail();
                        i_pr.Close();
                        MessageBox.Show("Clear Audit Trail stopped after " + i + " rows cleared: " + ex.Message, "Clear Audit Trail", MessageBoxButton.OK, MessageBoxImage.Error);
                        // Returning here skips the summary audit row, so a partial clear is
                        // reported only in the message.
                        return;
                    }
                }
                ViewController.OnChangedTemplateAuditTrail();
                i_pr.ProgressText = "Completed";
                i_pr.Progress = 100;
                i_pr.Close();

                // and record audit trail
                TemplateAuditTrail at = context.TemplateAuditTrails.Create();

                at.CUSTOMER_ACCOUNT = "";
                at.DATE_CHANGE_MADE = DateTime.Today;
                at.USER = Sdo.Instance.UserName;
                // Template number 0 keeps this row out of the audit list's filtered set, which
                // takes only numbers above 0.
                at.TEMPLATE_NUMBER = 0;
                at.DETAILS = "Audit trail cleared to " + this._clearToDate + " Total rows cleared " + i;

                context.TemplateAuditTrails.Add(at);
                context.SaveChanges();

                // and close the viewmodel
                base.OnRequestClose();

            }
        }

    }
}
