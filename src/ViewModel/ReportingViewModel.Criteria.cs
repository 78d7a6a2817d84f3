/*
 * Builds report data and manages saved criteria sets for the reporting workspace. GenInvoices
 * takes each open template that matches the template-level criteria and projects its installments
 * into InvoiceReport rows. It uses the posted invoice record where one exists and a generated
 * future header otherwise, then filters the rows by the date, invoice number and status entries in
 * the shared Criteria dictionary. The Build*Query methods turn the same non-empty criteria into
 * System.Linq.Dynamic.Core predicate strings with positional parameters, each limited to the
 * fields its enum allows. The commands clear, save, set as default or delete named criteria sets
 * stored as ReportDefCriteria rows, and keep _criteriaSetNames in step with the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Windows.Input;
using DrWPF.Windows.Data;
using SOLVOVIO.Model;
using SOLVOVIO.View;

namespace SOLVOVIO.ViewModel
{
    internal partial class ReportingViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// One shared instance marked Empty with a null Value; every holder gets the same object,
        /// so changing its fields would change it for all of them.
        /// </summary>
        private static readonly ReportCriteria EmptyCriteria = new ReportCriteria { Empty = true, Value = null };
        /// <summary>
        /// Seeded from the millisecond part of the clock, so only 1000 distinct seeds (0 to 999)
        /// are possible.
        /// </summary>
        private static readonly Random Rand = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Appends to the caller's reportList one row per installment that passes the criteria; the
        /// list is passed by ref but only added to, never replaced.
        /// </summary>
        private void GenInvoices(ref List<InvoiceReport> reportList)
        {
            DateTime? maxDate = null;
            List<TemplateMst> templates = null;
            using (var progRep = ViewController.StartProgressReport("Projecting Invoices", "Starting..."))
            {
                using (var db = DbHelper.GetDb())
                {
                    // The latest FinalInvoiceDate among open templates. It is null when no open
                    // template exists or none has a final date, and then the method returns at
                    // once with reportList untouched.
                    maxDate =
                        db.TemplateMsts.Where(tm => tm.Completed == false && tm.Held == false && tm.TERMINATED == false)
                            .Max(tm => tm.FinalInvoiceDate);

                    if(!maxDate.HasValue) return;

                    List<object> values;
                    // Only template-level criteria go into the dynamic query; the completed/held/
                    // terminated filter is always appended so closed templates never appear.
                    var query = BuildTemplateQuery(out values);
                    // With no template-level criteria the open-template filter stands alone;
                    // otherwise it is appended with and.
                    if (string.IsNullOrEmpty(query))
                        query = "Completed = false and Held = false and TERMINATED = false";
                    else
                        query += " and Completed = false and Held = false and TERMINATED = false";

                    // AsNoTracking returns detached entities for reading only. The dynamic Where
                    // binds values by position, so @0 is values[0] and @1 is values[1], which is
                    // why BuildTemplateQuery fills both in step.
                    templates = db.TemplateMsts.AsQueryable().AsNoTracking().Where(query, values.ToArray()).ToList();
                    // One FutureInvoice is reused for every template and installment; TempNumber,
                    // InvoiceDate and InvoiceNumber are overwritten before each use.
                    var futureInvoice = new FutureInvoice();

                    // Integer division: 3 templates give 100 / 3 = 33 per template, ending at 99,
                    // and more than 100 templates give 0. An empty list uses 100 as the divisor
                    // only to avoid dividing by zero, and the loop then never runs.
                    var progressInc = 100 / (!templates.Any() ? 100 : templates.Count());

                    foreach (var t in templates)
                    {
                        progRep.ProgressText = "Template Number " + t.TempNumber;
                        futureInvoice.TempNumber = t.TempNumber;


                        // Installments run from index 0 to NoOfInv - 1; a NoOfInv of 0 or less
                        // yields nothing for the template.
                        for (var i = 0; i < t.NoOfInv;i++ )
                        {

                            // Date of installment i, derived from FirstInvoiceDate, Frequency and
                            // i by FrequencyInterval.AddInterval; FirstInvoiceDate must have a
                            // value or .Value throws.
                            futureInvoice.InvoiceDate = FrequencyInterval.AddInterval(t.FirstInvoiceDate.Value, t.Frequency, i);
                            // INVOICE_DATE_T is the upper bound and INVOICE_DATE_F the lower, and
                            // both are inclusive. With a range of 1 March to 31 March, an
                            // installment dated 31 March is kept and one dated 1 April is skipped.
                            // Both checks run before the posted-record lookup, so skipped
                            // installments never reach it.
                            if (!Criteria["INVOICE_DATE_T"].Empty &&
                                Criteria["INVOICE_DATE_T"].Value != null)
                            {
                                if (futureInvoice.InvoiceDate.Value > (DateTime) Criteria["INVOICE_DATE_T"].Value)
                                    continue;
                            }
                            if (!Criteria["INVOICE_DATE_F"].Empty &&
                                Criteria["INVOICE_DATE_F"].Value != null)
                            {
                                if (futureInvoice.InvoiceDate.Value < (DateTime) Criteria["INVOICE_DATE_F"].Value)
                                    continue;
                            }

                            // Installment numbers are 1-based and are matched against NoOfPosting
                            // of the posted records.
                            futureInvoice.InvoiceNumber = i + 1;

                            // A TransactionType of C takes the second branch, which differs only
                            // in negating the amounts copied from a posted record.
                            if (futureInvoice.TransactionType != "C")
                            {
                                InvoiceReport invoice;
                                try
                                {
                                    // Finds the posted record for this installment among the
                                    // template's PostedInvoiceMsts and copies it into a report
                                    // row. SingleOrDefault throws when two records share the
                                    // NoOfPosting; the catch turns that, or any other failure,
                                    // into null, so the installment is shown as a future invoice.
                                    invoice =

                                        t.PostedInvoiceMsts.Where(pim => pim.NoOfPosting == futureInvoice.InvoiceNumber)
                                            .Select(pim => new InvoiceReport
                                            {
                                                AccountID = pim.AccountID,
                                                CONTACT_NAME = pim.CONTACT_NAME,
                                                DEL_NAME = pim.DEL_NAME,
                                                AMOUNT_PREPAID = pim.AMOUNT_PREPAID,
                                                FinalInvoiceDate = pim.FinalInvoiceDate,
                                                FirstInvoiceDate = pim.FirstInvoiceDate,
                                                Frequency = pim.Frequency,
                                                Held = pim.Held,
                                                INVOICE_DATE = pim.INVOICE_DATE,
                                                INVOICE_GROSS = pim.INVOICE_GROSS,
                                                INVOICE_TAX = pim.INVOICE_TAX,
                                                INVOICE_NET = pim.INVOICE_NET,
                                                INVOICE_TYPE = pim.INVOICE_TYPE,
                                                InvoiceNo = pim.InvoiceNo,
                                                LastInvoiceDate = pim.LastInvoiceDate,
                                                NAME = pim.NAME,
                                                NextInvoiceDate = pim.NextInvoiceDate,
                                                NoOfPosting = pim.NoOfPosting,
                                                POSTED = pim.POSTED,
                                                Post_Number = pim.Post_Number,
                                                PAYMENT_REF = pim.PAYMENT_REF,
                                                PO_END_DATE = pim.PO_END_DATE,
                                                TempName = pim.TempName,
                                                TempNumber = pim.TempNumber,
                                                TransactionType = pim.TransactionType
                                            })
                                            .SingleOrDefault();
                                }
                                catch
                                {
                                    invoice = null;
                                }
                                if (invoice == null)
                                {
                                    // With no posted record, the row is built from the template by
                                    // InvoiceViewModel.CreateInvoiceHeader for this installment's
                                    // date and number, and stays Future.
                                    invoice = new InvoiceReport { Status = InvoiceStatus.Future };
                                    InvoiceViewModel.CreateInvoiceHeader(invoice, t, futureInvoice.InvoiceDate.Value,
                                        futureInvoice.InvoiceNumber);
                                }
                                else
                                {
                                    // Status precedence is Posted, then Held, then Pending: a
                                    // record that is both posted and held counts as Posted.
                                    if (invoice.POSTED)
                                        invoice.Status = InvoiceStatus.Posted;
                                    else if (invoice.Held)
                                        invoice.Status = InvoiceStatus.Held;
                                    else
                                        invoice.Status = InvoiceStatus.Pending;
                                }

                                // InvoiceNo_T is the inclusive upper bound and InvoiceNo_F the
                                // inclusive lower one; when either is set, any row whose InvoiceNo
                                // has no value is dropped.
                                if (!Criteria["InvoiceNo_T"].Empty &&
                                    Criteria["InvoiceNo_T"].Value != null)
                                {
                                    if (!invoice.InvoiceNo.HasValue || invoice.InvoiceNo.Value > (int)Criteria["InvoiceNo_T"].Value)
                                        continue;
                                }
                                if (!Criteria["InvoiceNo_F"].Empty &&
                                    Criteria["InvoiceNo_F"].Value != null)
                                {
                                    if (!invoice.InvoiceNo.HasValue || invoice.InvoiceNo.Value < (int)Criteria["InvoiceNo_F"].Value)
                                        continue;
                                }

                                // Both status criteria test equality with StatusText rather than a
                                // range, so when both are set the row must match each of them.
                                if (!Criteria["StatusText_T"].Empty &&
                                    !string.IsNullOrEmpty((string) Criteria["StatusText_T"].Value))
                                {
                                    if (invoice.StatusText != (string) Criteria["StatusText_T"].Value)
                                        continue;
                                }
                                if (!Criteria["StatusText_F"].Empty &&
                                    !string.IsNullOrEmpty((string) Criteria["StatusText_F"].Value))
                                {
                                    if (invoice.StatusText != (string) Criteria["StatusText_F"].Value)
                                        continue;
                                }

                                // Rows are added in template order, then installment order.
                                reportList.Add(invoice);
                            }
                            else
                            {
                                InvoiceReport invoice;
                                try
                                {
                                    // Same lookup as the other branch, but AMOUNT_PREPAID,
                                    // INVOICE_GROSS, INVOICE_TAX and INVOICE_NET are multiplied by
                                    // -1, so a posted gross of 120 appears as -120. A future row
                                    // from CreateInvoiceHeader gets no such negation here.
                                    invoice =

                                        t.PostedInvoiceMsts.Where(pim => pim.NoOfPosting == futureInvoice.InvoiceNumber)
                                            .Select(pim => new InvoiceReport
                                            {
                                                AccountID = pim.AccountID,
                                                CONTACT_NAME = pim.CONTACT_NAME,
                                                DEL_NAME = pim.DEL_NAME,
                                                AMOUNT_PREPAID = pim.AMOUNT_PREPAID*-1,
                                                FinalInvoiceDate = pim.FinalInvoiceDate,
                                                FirstInvoiceDate = pim.FirstInvoiceDate,
                                                Frequency = pim.Frequency,
                                                Held = pim.Held,
                                                INVOICE_DATE = pim.INVOICE_DATE,
                                                INVOICE_GROSS = pim.INVOICE_GROSS*-1,
                                                INVOICE_TAX = pim.INVOICE_TAX*-1,
                                                INVOICE_NET = pim.INVOICE_NET*-1,
                                                INVOICE_TYPE = pim.INVOICE_TYPE,
                                                InvoiceNo = pim.InvoiceNo,
                                                LastInvoiceDate = pim.LastInvoiceDate,
                                                NAME = pim.NAME,
                                                NextInvoiceDate = pim.NextInvoiceDate,
                                                NoOfPosting = pim.NoOfPosting,
                                                POSTED = pim.POSTED,
                                                Post_Number = pim.Post_Number,
                                                PAYMENT_REF = pim.PAYMENT_REF,
                                                PO_END_DATE = pim.PO_END_DATE,
                                                TempName = pim.TempName,
                                                TempNumber = pim.TempNumber,
                                                TransactionType = pim.TransactionType
                                            })
                                            .SingleOrDefault();
                                }
                                catch
                                {
                                    invoice = null;
                                }
                                if (invoice == null)
                                {
                                    invoice = new InvoiceReport { Status = InvoiceStatus.Future };
                                    InvoiceViewModel.CreateInvoiceHeader(invoice, t, futureInvoice.InvoiceDate.Value,
                                        futureInvoice.InvoiceNumber);
                                }
                                else
                                {
                                    if (invoice.POSTED)
                                        invoice.Status = InvoiceStatus.Posted;
                                    else if (invoice.Held)
                                        invoice.Status = InvoiceStatus.Held;
                                    else
                                        invoice.Status = InvoiceStatus.Pending;
                                }

                                // These filters repeat the ones in the other branch word for word,
                                // so a change to one must be made to both to keep the two
                                // transaction types consistent.
                                if (!Criteria["InvoiceNo_T"].Empty &&
                                    Criteria["InvoiceNo_T"].Value != null)
                                {
                                    if (!invoice.InvoiceNo.HasValue || invoice.InvoiceNo.Value > (int)Criteria["InvoiceNo_T"].Value)
                                        continue;
                                }
                                if (!Criteria["InvoiceNo_F"].Empty &&
                                    Criteria["InvoiceNo_F"].Value != null)
                                {
                                    if (!invoice.InvoiceNo.HasValue || invoice.InvoiceNo.Value < (int)Criteria["InvoiceNo_F"].Value)
                                        continue;
                                }

                                if (!Criteria["StatusText_T"].Empty &&
                                    !string.IsNullOrEmpty((string) Criteria["StatusText_T"].Value))
                                {
                                    if (invoice.StatusText != (string) Criteria["StatusText_T"].Value)
                                        continue;
                                }
                                if (!Criteria["StatusText_F"].Empty &&
                                    !string.IsNullOrEmpty((string) Criteria["StatusText_F"].Value))
                                {
                                    if (invoice.StatusText != (string) Criteria["StatusText_F"].Value)
                                        continue;
                                }

                                reportList.Add(invoice);
                            }
                        }
                        // Advanced once per template, whether or not any of its installments
                        // passed the filters.
                        progRep.Progress += progressInc;
                    }
                }
                progRep.Close();
            }
            
        }

        private string BuildQuery(out List<object> values)
        {
            var query = "";
            var i = 0;
            values = new List<object>();

            // Order follows Criteria's enumeration order, and the Join of the first criterion
            // included is never used.
            foreach (var rc in Criteria.Where(rc => !rc.Value.Empty && rc.Value.Value != null))
            {
                if(!string.IsNullOrEmpty(query))
                    query += " " + rc.Value.Join + " ";
                query += rc.Value.Field + " " + ConditionToString(rc.Value.Condition) + " @" + i;
                values.Add(rc.Value.Value);
                i++;
            }

            return query;
        }

        /// <summary>
        /// Same as BuildQuery, but keeps only criteria whose Field name matches a
        /// TemplateReportCriteriaField member, so GenInvoices can run the result against
        /// TemplateMsts; parameter numbers count only the kept criteria.
        /// </summary>
        private string BuildTemplateQuery(out List<object> values)
        {
            var query = "";
            var i = 0;
            values = new List<object>();

            var allowedFields = Enum.GetNames(typeof(TemplateReportCriteriaField));

            foreach (var rc in Criteria.Where(rc => !rc.Value.Empty && rc.Value.Value != null && allowedFields.Contains(rc.Value.Field.ToString())))
            {
                if (!string.IsNullOrEmpty(query))
                    query += " " + rc.Value.Join + " ";
                query += rc.Value.Field + " " + ConditionToString(rc.Value.Condition) + " @" + i;
                values.Add(rc.Value.Value);
                i++;
            }

            return query;
        }

        /// <summary>
        /// Same rule as BuildTemplateQuery, with ComparisonReportCriteriaField as the allowed set.
        /// </summary>
        private string BuildComparisonQuery(out List<object> values)
        {
            var query = "";
            var i = 0;
            values = new List<object>();

            var allowedFields = Enum.GetNames(typeof(ComparisonReportCriteriaField));

            foreach (var rc in Criteria.Where(rc => !rc.Value.Empty && rc.Value.Value != null && allowedFields.Contains(rc.Value.Field.ToString())))
            {
                if (!string.IsNullOrEmpty(query))
                    query += " " + rc.Value.Join + " ";
                query += rc.Value.Field + " " + ConditionToString(rc.Value.Condition) + " @" + i;
                values.Add(rc.Value.Value);
                i++;
            }

            return query;
        }

        /// <summary>
        /// Only three conditions map to operators; any other throws NotSupportedException, which
        /// escapes the Build*Query method that called it.
        /// </summary>
        private string ConditionToString(ReportCondition cond)
        {
            switch (cond)
            {
                case ReportCondition.GreaterOrEqual:
                    return ">=";
                case ReportCondition.LessOrEqual:
                    return "<=";
                case ReportCondition.Equal:
                    return "=";
                default:
                    throw new NotSupportedException();
            }
        }

        public ICommand ClearParamsCmd
        {
            // Created on first access and reused afterwards, so bindings always see the same
            // command instance.
            get { return _clearParamsCmd ?? (_clearParamsCmd = new RelayCommand(ClearParamsCmdExecuted, ClearParamsCmdCanExecute)); }
        }

        private bool ClearParamsCmdCanExecute(object obj)
        {
            return true;
        }

        private void ClearParamsCmdExecuted(object obj)
        {
            // Criteria is rebuilt first, then the saved-set selection is cleared so that no set
            // appears selected for the fresh criteria.
            ReBuildCriteriaDictionary();
            _criteriaSetNamesView.MoveCurrentTo(null);
        }

        public ICommand SetDefaultCmd
        {
            get { return _setDefaultCmd ?? (_setDefaultCmd = new RelayCommand(SetDefaultCmdExecuted, SetDefaultCmdCanExecute)); }
        }

        private bool SetDefaultCmdCanExecute(object obj)
        {
            // A default can only be saved once a report is selected, since the row is keyed by
            // that report's ReportNo.
            return !string.IsNullOrEmpty(SelectedReport);
        }

        /// <summary>
        /// Creates or overwrites the criteria set named DefaultName for the selected report with
        /// the current Criteria. If the report name is not found it returns silently; any other
        /// failure is shown in a message box.
        /// </summary>
        private void SetDefaultCmdExecuted(object obj)
        {
            try
            {
                // This context is never disposed. The catch below shows any failure, so a failed
                // save is reported.
                var db = DbHelper.GetDb();

                var report = db.Reports.FirstOrDefault(rp => rp.ReportName == SelectedReport);
                if(report == null) return;
                var reportDefCrit = db.ReportDefCriterias
                    .FirstOrDefault(rd => rd.CriteriaName == DefaultName && rd.ReportNo == report.ReportNo);
                // A row is added to the context, and its name to _criteriaSetNames, only when no
                // set of that name exists for this report, so the name list gets no duplicate.
                if (reportDefCrit == null)
                {
                    reportDefCrit = new ReportDefCriteria();
                    db.ReportDefCriterias.Add(reportDefCrit);
                    reportDefCrit.ReportNo = report.ReportNo;
                    reportDefCrit.CriteriaName = DefaultName;
                    _criteriaSetNames.Add(DefaultName);
                }
                // Each criterion is written to the column mapped in _reportDefMap by reflection as
                // a string, an empty one as null; a criterion with no mapping or no matching
                // property throws.
                foreach(var rc in Criteria)
                    reportDefCrit.GetType().GetProperty(_reportDefMap[rc.Key].DbColName).SetValue(reportDefCrit, rc.Value.Empty ? null : rc.Value.Value.ToString(), null);
                db.SaveChanges();
                // After saving, the default set is selected in the view, and the view property is
                // raised so that bindings refresh.
                _criteriaSetNamesView.MoveCurrentTo(DefaultName);
                OnPropertyChanged("CriteriaSetNamesView");
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Default criteria not saved");
            }
        }

        public ICommand DelCriteriaSetCmd
        {
            get { return _delCriteriaSetCmd ?? (_delCriteriaSetCmd = new RelayCommand(DelCriteriaSetCmdExecuted, DelCriteriaSetCmdCanExecute)); }
        }

        private bool DelCriteriaSetCmdCanExecute(object obj)
        {
            // Deletion needs a selected set, because its name is the key used below.
            return CriteriaSetNamesView.CurrentItem != null;
        }
        /// <summary>
        /// Removes the selected set for the selected report from the database first, then from
        /// _criteriaSetNames. Nothing here catches a failure, so an exception from the query or
        /// save propagates and the name stays in the list.
        /// </summary>
        private void DelCriteriaSetCmdExecuted(object obj)
        {
            var db = DbHelper.GetDb();
            var report = db.Reports.FirstOrDefault(rp => rp.ReportName == SelectedReport);
            if (report == null) return;
            var reportDefCrit = db.ReportDefCriterias
                .FirstOrDefault(rd => rd.CriteriaName == (string)CriteriaSetNamesView.CurrentItem && rd.ReportNo == report.ReportNo);
            if (reportDefCrit == null) return;
            db.ReportDefCriterias.Remove(reportDefCrit);
            db.SaveChanges();
            _criteriaSetNames.Remove(reportDefCrit.CriteriaName);
        }

        public ICommand SaveCriteriaSetCmd
        {
            get { return _saveCriteriaSetCmd ?? (_saveCriteriaSetCmd = new RelayCommand(SaveCriteriaSetExecuted, SaveCriteriaSetCanExecute)); }
        }

        private bool SaveCriteriaSetCanExecute(object obj)
        {
            // Saving needs a name typed into CriteriaSetText.
            return !string.IsNullOrEmpty(CriteriaSetText);
        }
        /// <summary>
        /// Same create-or-overwrite step as SetDefaultCmdExecuted, keyed by CriteriaSetText instead
        /// of DefaultName; unlike it, there is no catch and the new set is not selected afterwards.
        /// </summary>
        private void SaveCriteriaSetExecuted(object obj)
        {
            var db = DbHelper.GetDb();

            var report = db.Reports.FirstOrDefault(rp => rp.ReportName == SelectedReport);
            if (report == null) return;
            var reportDefCrit = db.ReportDefCriterias
                .FirstOrDefault(rd => rd.CriteriaName == CriteriaSetText && rd.ReportNo == report.ReportNo);
            if(reportDefCrit == null) {
                reportDefCrit = new ReportDefCriteria();
                db.ReportDefCriterias.Add(reportDefCrit);
                reportDefCrit.ReportNo = report.ReportNo;
                reportDefCrit.CriteriaName = CriteriaSetText;
                _criteriaSetNames.Add(CriteriaSetText);
            }
            // Empty criteria are written as null, so a criterion cleared since the last save
            // comes back empty.
            foreach (var rc in Criteria)
                reportDefCrit.GetType().GetProperty(_reportDefMap[rc.Key].DbColName).SetValue(reportDefCrit, rc.Value.Empty ? null : rc.Value.Value.ToString(), null);
            db.SaveChanges();
        }
    }
}
