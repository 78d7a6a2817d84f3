/*
 * Runs the report picked in the reporting workspace. It holds a report lock, loads the Report row
 * by name and branches on its NodeName to a per-category executor. Each executor gathers rows,
 * either from the report's own SQL or from a helper that builds a list. It then filters them in
 * memory with the Dynamic LINQ string and positional parameters from BuildQuery, and passes the
 * result to ViewController.ViewReport with the report's file and table names. GetPOs builds the PO
 * rows: one per detail line of each open template that passes the expiry filters.
 */
using System.Collections.Generic;
using System.Linq;
using SOLVOVIO.Model;
using SOLVOVIO.View;
using Xceed.Wpf.Toolkit;
using NLog;
using System;
using System.Dynamic;
using System.Windows;
using System.Linq.Dynamic.Core;
using System.Data.Entity;

namespace SOLVOVIO.ViewModel
{
    partial class ReportingViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Takes the Report lock with a random id for the Run action, and holds it until the chosen
        /// executor returns, including the time ViewReport takes.
        /// </summary>
        void RunReportCmdExecuted(object obj)
        {
            using (var l = DbLock.GetLock(LockEntity.Report, GetRandomId(), EntityAction.Run))
            {
                // If another holder already has the lock, the user is told why and no report runs.
                if (l.LockState != LockState.Locked)
                {
                    l.ShowUserMessage();
                    return;
                }

                // This context is passed to the executors and read by the template and audit-trail
                // paths; it is not disposed here.
                var context = DbHelper.GetDb();
                // SelectedReport is matched exactly against ReportName; when no row matches, the
                // command ends without any message.
                var report = context.Reports.FirstOrDefault(rp => rp.ReportName == SelectedReport);
                if (report == null) return;

                // NodeName must equal one of these literals exactly; any other category falls
                // through and nothing is shown.
                if (report.NodeName == "Template Reports")
                    ExecuteTemplateReport(context, report);
                else if (report.NodeName == "Forecast Reports")
                    ExecuteForecastReport(context, report);
                else if (report.NodeName == "Comparison Reports")
                    ExecuteComparisonReport(context, report);
                else if (report.NodeName == "Audit Trails Reports")
                    ExecuteAuditTrailReport(context, report);
                else if (report.NodeName == "PO Reports")
                    ExecutePOReport(context, report);
                else if (report.NodeName == "Deferred Income Reports")
                    ExecuteDeferredIncomeReport(context, report);
            }
        }

        /// <summary>
        /// Builds the forecast rows with GenInvoices instead of running report.SqlQuery, then
        /// filters and shows them like the other report types.
        /// </summary>
        void ExecuteForecastReport(RepeatBillingDB context, Report report)
        {
            var invoiceList = new List<InvoiceReport>();
            GenInvoices(ref invoiceList);

            List<object> queryParams;
            // An empty or null statement means no filter is set, so all generated rows are shown.
            var stmt = BuildQuery(out queryParams);
            if (String.IsNullOrEmpty(stmt))
            {
                ViewController.ViewReport(invoiceList, report.FileName, report.Tables);
            }
            else
            {
                // The statement names InvoiceReport properties, and its @0, @1 placeholders are
                // bound in order to queryParams, so both must come from the same BuildQuery call.
                var list = invoiceList.AsQueryable().Where(stmt, queryParams.ToArray()).ToList();
                ViewController.ViewReport(list, report.FileName, report.Tables);
            }
        }

        void ExecuteTemplateReport(RepeatBillingDB context, Report report)
        {
            // SqlQuery is deferred: the SQL runs only when the result is enumerated by ToList or
            // by the filtered query below.
            var templateList = context.Database.SqlQuery<TemplateReport>(report.SqlQuery);

            //filter section
            List<object> queryParams;
            var stmt = BuildQuery(out queryParams);
            if (String.IsNullOrEmpty(stmt))
            {
                ViewController.ViewReport(templateList.ToList(),
                    report.FileName,
                    report.Tables);
            }
            else
            {
                // The raw SQL result is not an EF queryable, so AsQueryable wraps the enumeration
                // and the Where runs in memory after every row is read.
                var list = templateList.AsQueryable().Where(stmt, queryParams.ToArray()).ToList();
                ViewController.ViewReport(list, report.FileName, report.Tables);
            }
        }

        void ExecuteAuditTrailReport(RepeatBillingDB context, Report report)
        {
            // Same flow as the template report, but the SQL rows are mapped onto AuditTrailReport,
            // so the filter must name that type's properties.
            var auditTrailList = context.Database.SqlQuery<AuditTrailReport>(report.SqlQuery);

            List<object> queryParams;
            var stmt = BuildQuery(out queryParams);
            if (String.IsNullOrEmpty(stmt))
            {
                ViewController.ViewReport(auditTrailList.ToList(), report.FileName, report.Tables);
            }
            else
            {
                var list = auditTrailList.AsQueryable().Where(stmt, queryParams.ToArray()).ToList();
                ViewController.ViewReport(list, report.FileName, report.Tables);
            }
        }

        void ExecutePOReport(RepeatBillingDB context, Report report)
        {
            var reportList = new List<POReport>();
            // GetPOs appends to the list passed by ref; the list starts empty, so only rows built
            // in this run are shown.
            GetPOs(ref reportList);

            List<object> queryParams;
            var stmt = BuildQuery(out queryParams);
            if (String.IsNullOrEmpty(stmt))
            {
                ViewController.ViewReport(reportList.ToList(), report.FileName, report.Tables);
            }
            else
            {
                var list = reportList.AsQueryable().Where(stmt, queryParams.ToArray()).ToList();
                ViewController.ViewReport(list, report.FileName, report.Tables);
            }
        }

        void ExecuteComparisonReport(RepeatBillingDB context, Report report)
        {
            // A year of zero is taken as not entered; both years are required.
            if (Year1 == 0 || Year2 == 0)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Please fill out both years", "Cannot Run Report", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Two equal years leave nothing to compare, so the report is refused before any data
            // is gathered.
            if (Year1 == Year2)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Years cannot be the same", "Cannot Run Report", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var reportList = new List<ComparisonReport>();
            // GetComparison gets the report file name as well as the list it fills.
            GetComparison(ref reportList, report.FileName);

            List<object> queryParams;
            var stmt = BuildQuery(out queryParams);
            if (String.IsNullOrEmpty(stmt))
            {
                // The unfiltered branch passes the literal table name "ComparisonReport", while
                // the filtered branch passes report.Tables.
                ViewController.ViewReport(reportList.ToList(), report.FileName, "ComparisonReport");
            }
            else
            {
                var list = reportList.AsQueryable().Where(stmt, queryParams.ToArray()).ToList();
                ViewController.ViewReport(list, report.FileName, report.Tables);
            }


        }

        void ExecuteDeferredIncomeReport(RepeatBillingDB context, Report report)
        {
            int year = 0;
            // A DateTime that was never set is DateTime.MinValue, whose Year is 1; that is the
            // case refused below.
            year = _DeferredFrom.Year;
            if (_DeferredFrom != null)
            {
                // Year 1 means no starting date was chosen, so the report is refused before
                // GetDeferredIncome runs.
                if (year == 1)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Starting date must be entered", "Cannot Run Report", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

            }

            var reportList = new List<DeferredIncomeReport>();
            GetDeferredIncome(ref reportList);

            List<object> queryParams;
            var stmt = BuildQuery(out queryParams);
            if (String.IsNullOrEmpty(stmt))
            {
                ViewController.ViewReport(reportList.ToList(), report.FileName, report.Tables);
            }
            else
            {
                var list = reportList.AsQueryable().Where(stmt, queryParams.ToArray()).ToList();
                ViewController.ViewReport(list, report.FileName, report.Tables);
            }


        }

        /// <summary>
        /// Fills reportList with one POReport per detail line of each template that is not
        /// completed, held or terminated and passes the expiry filters, showing progress as it
        /// goes.
        /// </summary>
        void GetPOs(ref List<POReport> reportList)
        {
            List<TemplateMst> tmpList = null;
            using (var progressReporter = ViewController.StartProgressReport("Getting POs", "Starting..."))
            {
                using (var context = DbHelper.GetDb())
                {
                    List<object> queryParams;
                    // The open-template conditions are always applied, joined to any user filter
                    // with "and"; for example "AccountID == @0" becomes "AccountID == @0 and
                    // Completed == false and Held == false and TERMINATED == false".
                    string whereStmt = BuildTemplateQuery(out queryParams);
                    if (String.IsNullOrEmpty(whereStmt))
                        whereStmt = "Completed == false and Held == false and TERMINATED == false";
                    else
                        whereStmt += " and Completed == false and Held == false and TERMINATED == false";
                    // Templates are read untracked, and their TemplateDtls are read further down,
                    // inside this using, while the context is still alive.
                    tmpList = context.TemplateMsts.AsNoTracking().AsQueryable().Where(whereStmt, queryParams.ToArray()).ToList();

                    // Each template is worth an equal share of 100; for example, 4 templates give
                    // 25 each. With no templates the divisor is 100 only to avoid dividing by
                    // zero, and the loop does not run.
                    double perc = 100.0 / (tmpList.Any() ? tmpList.Count() : 100);
                    foreach (var tempMst in tmpList)
                    {
                        // With a day count set, a template is kept only if its PO end date is on
                        // or before today minus that many days; for 30 days, any end date later
                        // than 30 days ago is skipped.
                        if (POExpiryDays > 0)
                        {
                            // A null PO_END_DATE makes this comparison false, so templates without
                            // an end date are not skipped by either expiry filter.
                            if (tempMst.PO_END_DATE > DateTime.Today.AddDays(POExpiryDays * -1))
                            {
                                continue;
                            }
                        }
                        if (POExpiryDate != null)
                        {
                            // The default DateTime is treated as no expiry date chosen; otherwise
                            // templates whose PO ends after POExpiryDate are skipped.
                            if (POExpiryDate != default(DateTime))
                            {
                                if (tempMst.PO_END_DATE > POExpiryDate)
                                {
                                    continue;
                                }
                            }
                        }

                        {
                            progressReporter.ProgressText = "Template Number " + tempMst.TempNumber;
                            // A template with no detail lines adds no rows but still advances the
                            // progress bar.
                            foreach (var tempDtl in tempMst.TemplateDtls)
                            {
                                var rep = new POReport
                                {
                                    AccountID = tempMst.AccountID,
                                    CONTACT_NAME = tempMst.CONTACT_NAME,
                                    DEL_NAME = tempMst.DEL_NAME,
                                    TempNumber = tempMst.TempNumber,
                                    NAME = tempMst.NAME,
                                    tempname = tempMst.TempName,
                                    Frequency = tempMst.Frequency,
                                    INVOICE_TYPE = tempMst.INVOICE_TYPE,
                                    Held = tempMst.Held,
                                    Completed = tempMst.Completed
                                };

                                // Each date is turned into text with the current culture and cut
                                // to its first ten characters, which drops the time part when the
                                // date part is ten characters long; a missing date becomes an
                                // empty string.
                                if (tempMst.PO_END_DATE != null)
                                {
                                    rep.PO_END_DATE = Convert.ToString(tempMst.PO_END_DATE);
                                    if (rep.PO_END_DATE.Length > 10)
                                    {
                                        rep.PO_END_DATE = Convert.ToString(tempMst.PO_END_DATE).Substring(0, 10);
                                    }
                                }
                                else
                                {
                                    rep.PO_END_DATE = "";
                                }
                                if (tempMst.PO_START_DATE != null)
                                {
                                    rep.PO_START_DATE = Convert.ToString(tempMst.PO_START_DATE);
                                    if (rep.PO_START_DATE.Length > 10)
                                    {
                                        rep.PO_START_DATE = Convert.ToString(tempMst.PO_START_DATE).Substring(0, 10);
                                    }
                                }
                                else
                                {
                                    rep.PO_START_DATE = "";
                                }
                                if (tempMst.PO_RECEIVED_DATE != null)
                                {
                                    rep.PO_RECEIVED_DATE = Convert.ToString(tempMst.PO_RECEIVED_DATE);
                                    if (rep.PO_RECEIVED_DATE.Length > 10)
                                    {
                                        rep.PO_RECEIVED_DATE = Convert.ToString(tempMst.PO_RECEIVED_DATE).Substring(0, 10);
                                    }
                                }
                                else
                                {
                                    rep.PO_RECEIVED_DATE = "";
                                }
                                rep.PO_NO = tempMst.PO_NO;
                                if (tempMst.LicencePODate != null)
                                {
                                    rep.LicencePODate = Convert.ToString(tempMst.LicencePODate);
                                    if (rep.LicencePODate.Length > 10)
                                    {
                                        rep.LicencePODate = Convert.ToString(tempMst.LicencePODate).Substring(0, 10);
                                    }
                                }
                                else
                                {
                                    rep.LicencePODate = "";
                                }
                                rep.LicencePOref = tempMst.LicencePORef;
                                // The invoice totals come from the template header, so the same
                                // gross, net and tax figures repeat on every detail row of a
                                // template.
                                rep.INVOICE_GROSS = tempMst.ITEMS_GROSS;
                                rep.INVOICE_NET = tempMst.ITEMS_NET;
                                rep.INVOICE_TAX = tempMst.ITEMS_TAX;
                                rep.STOCK_CODE = tempDtl.STOCK_CODE;
                                rep.DESCRIPTION = tempDtl.DESCRIPTION;
                                rep.NOMINAL_CODE = tempDtl.NOMINAL_CODE;
                                rep.DEPT_NUMBER = tempDtl.DEPT_NUMBER;
                                rep.DEPT_NAME = tempDtl.DEPT_NAME;
                                rep.QUANTITY = tempDtl.QUANTITY;
                                rep.UNIT_PRICE = tempDtl.UNIT_PRICE;
                                rep.NET_AMOUNT = tempDtl.NET_AMOUNT;

                                reportList.Add(rep);
                            }
                            // Progress grows only for templates that were not skipped, so when
                            // some are filtered out the bar stops short of 100.
                            progressReporter.Progress += perc;
                        }
                    }
                }

                // The reporter is closed explicitly once every template has been processed, while
                // the using block still owns it.
                progressReporter.Close();
            }
        }

    }
}
