/*
 * Builds the data for four year-by-year report layouts by loading templates from the database and
 * summing their posted invoice lines by month for two chosen years, Year1 and Year2. GetComparison
 * filters templates through BuildTemplateQuery plus a positive TempNumber. It then walks each
 * template's posted invoices and their lines, skipping invoices dated outside the two years and
 * invoices of transaction type "C". Each template yields one ComparisonReport with twelve month
 * sums and twelve month date strings per year, plus a running total. The report file name decides
 * whether that object is added as it is, or only when some month's value or date differs between
 * the years; the date test goes through MonthDatesDiffer. A progress window advances once per
 * template and is closed at the end.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Dynamic;
using System.Linq;
using System.Windows;
using SOLVOVIO.Model;
using SOLVOVIO.View;
using System.Windows.Forms;
using System.Security.Principal;
using NLog;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Linq.Expressions;
using System.Linq.Dynamic.Core;
using System.Resources;

namespace SOLVOVIO.ViewModel
{
    partial class ReportingViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Appends to reportList at most one ComparisonReport per qualifying template, for the
        /// layout named by ReportFileName. The list is only added to, never cleared or replaced, so
        /// entries already in it stay ahead of the new ones. Year1 fills the y1 slots, and any
        /// other year that passes the filter fills the y2 slots.
        /// </summary>
        private void GetComparison(ref List<ComparisonReport> reportList, string ReportFileName)
        {
            // Shared across all templates. Each exception check sets it back to false before
            // testing, so one template's outcome cannot carry into the next template.
            bool ValueChanged = false;

            // Assigned inside the database block. It stays local to this call and is read only by
            // the loop below.
            List<TemplateMst> curTemplate = null;

            // The progress window wraps the whole database pass, so it is open while every
            // template is read and summed.
            using (var vm = ViewController.StartProgressReport("Getting Invoices", "Starting..."))
            {
                // Every read of templates and their invoice collections runs inside this using
                // block, so the context is still open while the nested loops walk the navigation
                // collections.
                using (var db = DbHelper.GetDb())
                {
                    // Filled by BuildTemplateQuery with the values for the placeholders in the
                    // where-clause text it returns; the order of the values must match the
                    // placeholder order.
                    List<object> tPredicate;
                    var tQuery = BuildTemplateQuery(out tPredicate);

                    // The positive TempNumber condition is applied in every case. With an empty
                    // clause it stands alone; otherwise it is joined with "and", so a clause C
                    // becomes "C and TempNumber > 0". The placeholder values in tPredicate keep
                    // their order, because the condition adds no new placeholder.
                    if (string.IsNullOrEmpty(tQuery))
                        tQuery = "TempNumber > 0";
                    else
                        tQuery += " and TempNumber > 0";

                    // Dynamic LINQ parses the text and binds tPredicate's values by position.
                    // AsNoTracking loads the templates without change tracking, and ToList runs
                    // the query at once, so curTemplate is a fixed list before the loop starts.
                    curTemplate = db.TemplateMsts
                        .AsQueryable()
                        .AsNoTracking()
                        .Where(tQuery, tPredicate.ToArray())
                        .ToList();

                    // Progress step per template, so the bar reaches 100 after the last one; with
                    // 4 templates each step is 25, and with 3 it is about 33.33. An empty result
                    // divides by 100 instead of zero, but then no step is taken because the loop
                    // below does not run.
                    double incp = (100.0 / (!curTemplate.Any() ? 100 : curTemplate.Count()));

                    // Every template advances the progress bar, but only templates whose counted
                    // lines pass the checks further down reach reportList.
                    foreach (var template in curTemplate)
                    {
                        // One report object per template, filled from every counted line of every
                        // invoice belonging to that template.
                        ComparisonReport tComparisonReport = new ComparisonReport();
                        // Makes sure the numeric fields are zeroed only once, on the first counted
                        // line, and then left to accumulate for the rest of the template.
                        bool ResetValues = true;

                        // add the entries to preapre your report object             

                        foreach (var Invoice in template.PostedInvoiceMsts)
                        {
                            // Convert.ToDateTime throws on text it cannot parse, which ends the
                            // whole call. A null date becomes DateTime.MinValue, whose year 1 is
                            // then skipped unless one of the compared years is 1.
                            DateTime idate = Convert.ToDateTime(Invoice.INVOICE_DATE);

                            // Only invoices dated in one of the two compared years go on. When
                            // Year1 equals Year2, every kept invoice takes the y1 branch below and
                            // the y2 slots stay untouched.
                            if (idate.Year != Year1 && idate.Year != Year2) { continue; }
                          
                            // get the details
                         
                            foreach (var InvoiceLine in Invoice.PostedInvoiceDtls)
                            {
                                // The transaction type test sits inside the line loop. An invoice
                                // of type "C" therefore contributes nothing, not even its header
                                // fields, and an invoice with no lines is never counted either.
                                if (Invoice.TransactionType != "C")
                                {
                                    // Header fields are rewritten on every counted line. After the
                                    // loops they hold the values from the last counted line's
                                    // invoice, and INVOICE_NET holds that single line's NET_AMOUNT
                                    // rather than a sum.
                                    tComparisonReport.AccountID = Invoice.AccountID;
                                    tComparisonReport.TempNumber = Invoice.TempNumber;
                                    // The years are stored as text; for example, 2023 becomes
                                    // "2023". Both are written on every counted line even though
                                    // they do not change.
                                    tComparisonReport.Year1 = Convert.ToString(Year1);
                                    tComparisonReport.Year2 = Convert.ToString(Year2);
                                    tComparisonReport.tempname = Invoice.TempName;
                                    tComparisonReport.TempNumber = Invoice.TempNumber;
                                    tComparisonReport.Frequency = Invoice.Frequency;
                                    tComparisonReport.Frequency = Invoice.Frequency;
                                    tComparisonReport.NAME = Invoice.NAME;
                                    tComparisonReport.CONTACT_NAME = Invoice.CONTACT_NAME;
                                    tComparisonReport.DEL_NAME = Invoice.DEL_NAME;
                                    tComparisonReport.INVOICE_NET = InvoiceLine.NET_AMOUNT;
                                    // Overwritten on each counted line, so the object ends with
                                    // the date of the last invoice counted across both years, in
                                    // iteration order.
                                    tComparisonReport.InvoiceDate = Convert.ToString(Invoice.INVOICE_DATE);

                                    // Only the total and the 24 month values are zeroed here. The
                                    // month date strings are not touched, so a month with no
                                    // counted line keeps its starting text.
                                    if (ResetValues)
                                    {
                                        tComparisonReport.TotalYears = 0;
                                        tComparisonReport.InvoiceValue1y1 = 0;
                                        tComparisonReport.InvoiceValue2y1 = 0;
                                        tComparisonReport.InvoiceValue3y1 = 0;
                                        tComparisonReport.InvoiceValue4y1 = 0;
                                        tComparisonReport.InvoiceValue5y1 = 0;
                                        tComparisonReport.InvoiceValue6y1 = 0;
                                        tComparisonReport.InvoiceValue7y1 = 0;
                                        tComparisonReport.InvoiceValue8y1 = 0;
                                        tComparisonReport.InvoiceValue9y1 = 0;
                                        tComparisonReport.InvoiceValue10y1 = 0;
                                        tComparisonReport.InvoiceValue11y1 = 0;
                                        tComparisonReport.InvoiceValue12y1 = 0;
                                        tComparisonReport.InvoiceValue1y2 = 0;
                                        tComparisonReport.InvoiceValue2y2 = 0;
                                        tComparisonReport.InvoiceValue3y2 = 0;
                                        tComparisonReport.InvoiceValue4y2 = 0;
                                        tComparisonReport.InvoiceValue5y2 = 0;
                                        tComparisonReport.InvoiceValue6y2 = 0;
                                        tComparisonReport.InvoiceValue7y2 = 0;
                                        tComparisonReport.InvoiceValue8y2 = 0;
                                        tComparisonReport.InvoiceValue9y2 = 0;
                                        tComparisonReport.InvoiceValue10y2 = 0;
                                        tComparisonReport.InvoiceValue11y2 = 0;
                                        tComparisonReport.InvoiceValue12y2 = 0;
                                        ResetValues = false;
                                    }

                                    // Year1 dates fill the y1 fields. Any other date reaching this
                                    // point is a Year2 date because of the year filter above.
                                    if (idate.Year == Year1)
                                    {
                                        // The month picks one of twelve slots. idate.Month is in
                                        // the range 1 to 12, so every counted line lands in
                                        // exactly one case and no default is needed.
                                        switch (idate.Month)
                                        {
                                            case 1:
                                                // Each counted line in this month overwrites the
                                                // text, so it ends with the date of the last counted
                                                // Year1 invoice for January in iteration order, not
                                                // the earliest one.
                                                tComparisonReport.InvoiceDate1y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                // Date text longer than 10 characters is replaced by
                                                // the short date, dropping the time part produced by
                                                // Convert.ToString. Anything 10 characters or shorter
                                                // is kept as it is.
                                                if (tComparisonReport.InvoiceDate1y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate1y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue1y1 = tComparisonReport.InvoiceValue1y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                // TotalYears sums across both years and all months;
                                                // after the invoice loop it decides whether the
                                                // template reaches any report.
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 2:
                                                tComparisonReport.InvoiceDate2y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate2y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate2y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue2y1 = tComparisonReport.InvoiceValue2y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 3:
                                                tComparisonReport.InvoiceDate3y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate3y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate3y1 = idate.ToShortDateString();
                                                }

                                                // Worked example: lines of 40 and 60 on March Year1
                                                // invoices give InvoiceValue3y1 = 100, and together
                                                // they add 100 to TotalYears.
                                                tComparisonReport.InvoiceValue3y1 = tComparisonReport.InvoiceValue3y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 4:
                                                tComparisonReport.InvoiceDate4y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate4y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate4y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue4y1 = tComparisonReport.InvoiceValue4y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 5:
                                                tComparisonReport.InvoiceDate5y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate5y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate5y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue5y1 = tComparisonReport.InvoiceValue5y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 6:
                                                tComparisonReport.InvoiceDate6y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate6y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate6y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue6y1 = tComparisonReport.InvoiceValue6y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 7:
                                                tComparisonReport.InvoiceDate7y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate7y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate7y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue7y1 = tComparisonReport.InvoiceValue7y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 8:
                                                tComparisonReport.InvoiceDate8y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate8y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate8y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue8y1 = tComparisonReport.InvoiceValue8y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 9:
                                                tComparisonReport.InvoiceDate9y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate9y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate9y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue9y1 = tComparisonReport.InvoiceValue9y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 10:
                                                tComparisonReport.InvoiceDate10y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate10y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate10y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue10y1 = tComparisonReport.InvoiceValue10y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 11:
                                                tComparisonReport.InvoiceDate11y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate11y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate11y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue11y1 = tComparisonReport.InvoiceValue11y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 12:
                                                tComparisonReport.InvoiceDate12y1 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate12y1.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate12y1 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue12y1 = tComparisonReport.InvoiceValue12y1 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                        }

                                    }
                                    else
                                    {
                                        // The same twelve slots for the second year, filling the
                                        // y2 fields with the same pattern: the date is overwritten
                                        // and the value is summed.
                                        switch (idate.Month)
                                        {
                                            case 1:
                                                // As in the y1 branch, the last counted January
                                                // Year2 invoice decides this text.
                                                tComparisonReport.InvoiceDate1y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate1y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate1y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue1y2 = tComparisonReport.InvoiceValue1y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 2:
                                                tComparisonReport.InvoiceDate2y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate2y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate2y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue2y2 = tComparisonReport.InvoiceValue2y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 3:
                                                tComparisonReport.InvoiceDate3y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate3y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate3y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue3y2 = tComparisonReport.InvoiceValue3y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 4:
                                                tComparisonReport.InvoiceDate4y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate4y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate4y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue4y2 = tComparisonReport.InvoiceValue4y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 5:
                                                tComparisonReport.InvoiceDate5y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate5y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate5y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue5y2 = tComparisonReport.InvoiceValue5y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 6:
                                                tComparisonReport.InvoiceDate6y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate6y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate6y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue6y2 = tComparisonReport.InvoiceValue6y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 7:
                                                tComparisonReport.InvoiceDate7y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate7y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate7y2 = idate.ToShortDateString();
                                                }

                                                // In this month the total is updated before the
                                                // month value. Both are plain additions, so the
                                                // order does not change the result.
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                tComparisonReport.InvoiceValue7y2 = tComparisonReport.InvoiceValue7y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                break;
                                            case 8:
                                                tComparisonReport.InvoiceDate8y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate8y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate8y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue8y2 = tComparisonReport.InvoiceValue8y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 9:
                                                tComparisonReport.InvoiceDate9y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate9y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate9y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue9y2 = tComparisonReport.InvoiceValue9y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 10:
                                                tComparisonReport.InvoiceDate10y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate10y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate10y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue10y2 = tComparisonReport.InvoiceValue10y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 11:
                                                tComparisonReport.InvoiceDate11y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate11y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate11y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue11y2 = tComparisonReport.InvoiceValue11y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                            case 12:
                                                tComparisonReport.InvoiceDate12y2 = Convert.ToString(Invoice.INVOICE_DATE);

                                                if (tComparisonReport.InvoiceDate12y2.Length > 10)
                                                {
                                                    tComparisonReport.InvoiceDate12y2 = idate.ToShortDateString();
                                                }

                                                tComparisonReport.InvoiceValue12y2 = tComparisonReport.InvoiceValue12y2 + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                ;
                                                tComparisonReport.TotalYears = tComparisonReport.TotalYears + Convert.ToDouble(InvoiceLine.NET_AMOUNT);
                                                break;
                                        }

                                    }
                                }

                            } //line

                        } //invoice

                        // Templates whose counted lines sum to zero or less are dropped from every
                        // layout, including a template with no counted lines at all. Lines of +50
                        // and -50 give a total of 0, so that template is dropped even though both
                        // months carry values.
                        if (tComparisonReport.TotalYears > 0)
                        {
                            // The four file names are tested separately and are all distinct, so
                            // at most one branch adds the object. A name matching none of them
                            // adds nothing, although the sums are still computed.
                            if (ReportFileName == "SOLVOVIO.Reports.YearByYearComparisonReportInvoiceValue.rdlc")
                            {
                                // The two plain comparison layouts take every template with a
                                // positive total, with no further filter.
                                reportList.Add(tComparisonReport);
                            }

                            if (ReportFileName == "SOLVOVIO.Reports.YearByYearComparisonReportInvoiceDate.rdlc")
                            {
                                reportList.Add(tComparisonReport);
                            }

                            // The exception value layout keeps a template only when at least one
                            // month's sum differs between the two years.
                            if (ReportFileName == "SOLVOVIO.Reports.YearByYearExceptionReportInvoiceValue.rdlc")
                            {
                                ValueChanged = false;

                                //check the values
                                if (tComparisonReport.InvoiceValue1y1 != tComparisonReport.InvoiceValue1y2)
                                {
                                    ValueChanged = true;
                                }

                                if (tComparisonReport.InvoiceValue2y1 != tComparisonReport.InvoiceValue2y2)
                                {
                                    ValueChanged = true;
                                }

                                if (tComparisonReport.InvoiceValue3y1 != tComparisonReport.InvoiceValue3y2)
                                {
                                    ValueChanged = true;
                                }

                                if (tComparisonReport.InvoiceValue4y1 != tComparisonReport.InvoiceValue4y2)
                                {
                                    ValueChanged = true;
                                }

                                if (tComparisonReport.InvoiceValue5y1 != tComparisonReport.InvoiceValue5y2)
                                {
                                    ValueChanged = true;
                                }
                                if (tComparisonReport.InvoiceValue6y1 != tComparisonReport.InvoiceValue6y2)
                                {
                                    ValueChanged = true;
                                }
                                if (tComparisonReport.InvoiceValue7y1 != tComparisonReport.InvoiceValue7y2)
                                {
                                    ValueChanged = true;
                                }
                                if (tComparisonReport.InvoiceValue8y1 != tComparisonReport.InvoiceValue8y2)
                                {
                                    ValueChanged = true;
                                }
                                if (tComparisonReport.InvoiceValue9y1 != tComparisonReport.InvoiceValue9y2)
                                {
                                    ValueChanged = true;
                                }
                                if (tComparisonReport.InvoiceValue10y1 != tComparisonReport.InvoiceValue10y2)
                                {
                                    ValueChanged = true;
                                }
                                if (tComparisonReport.InvoiceValue11y1 != tComparisonReport.InvoiceValue11y2)
                                {
                                    ValueChanged = true;
                                }
                                if (tComparisonReport.InvoiceValue12y1 != tComparisonReport.InvoiceValue12y2)
                                {
                                    ValueChanged = true;
                                }

                                // The add comes after all twelve checks, so a template goes in
                                // once, however many months differ.
                                if (ValueChanged)
                                {
                                    reportList.Add(tComparisonReport);
                                }
                            }

                            // The exception date report compares the day and month of the stored
                            // month date strings. A month with no counted invoice in either year
                            // keeps whatever the object started with on both sides.
                            if (ReportFileName == "SOLVOVIO.Reports.YearByYearExceptionReportInvoiceDate.rdlc")
                            {
                                // Cleared before the twelve date checks, in the same way as the
                                // value branch.
                                ValueChanged = false;

                                //check the values
                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate1y1, tComparisonReport.InvoiceDate1y2))
                                {
                                    ValueChanged = true;
                                }

                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate2y1, tComparisonReport.InvoiceDate2y2))
                                {
                                    ValueChanged = true;
                                }

                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate3y1, tComparisonReport.InvoiceDate3y2))
                                {
                                    ValueChanged = true;
                                }

                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate4y1, tComparisonReport.InvoiceDate4y2))
                                {
                                    ValueChanged = true;
                                }

                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate5y1, tComparisonReport.InvoiceDate5y2))
                                {
                                    ValueChanged = true;
                                }
                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate6y1, tComparisonReport.InvoiceDate6y2))
                                {
                                    ValueChanged = true;
                                }
                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate7y1, tComparisonReport.InvoiceDate7y2))
                                {
                                    ValueChanged = true;
                                }
                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate8y1, tComparisonReport.InvoiceDate8y2))
                                {
                                    ValueChanged = true;
                                }
                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate9y1, tComparisonReport.InvoiceDate9y2))
                                {
                                    ValueChanged = true;
                                }
                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate10y1, tComparisonReport.InvoiceDate10y2))
                                {
                                    ValueChanged = true;
                                }
                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate11y1, tComparisonReport.InvoiceDate11y2))
                                {
                                    ValueChanged = true;
                                }
                                if (MonthDatesDiffer(tComparisonReport.InvoiceDate12y1, tComparisonReport.InvoiceDate12y2))
                                {
                                    ValueChanged = true;
                                }

                                if (ValueChanged)
                                {
                                    // As with the value layout, the object is added at most once,
                                    // after every month has been checked.
                                    reportList.Add(tComparisonReport);
                                }
                            }
                        }

                        // The progress text and step advance for every template, whether or not it
                        // was added, so the bar tracks templates read, not rows produced.
                        vm.ProgressText = "Template " + template.TempNumber;
                        vm.Progress += incp;
                    }
                }

                // Closes the progress window while still inside its using block, which then
                // disposes it.
                vm.Close();
            }
        }

        // Compares two month date strings by day and month only; text that does not parse is
        // compared as it is.
        private static bool MonthDatesDiffer(string date1, string date2)
        {
            // Filled only when the matching TryParse succeeds; d2 is not parsed when date1 already
            // fails.
            DateTime d1, d2;
            // Both strings must parse under the current culture, and then year and time are
            // ignored. For slots filled by GetComparison, each slot only receives dates from its
            // own month, so a difference there comes from the day: the 5th of March against the
            // 12th of March differs.
            if (DateTime.TryParse(date1, out d1) && DateTime.TryParse(date2, out d2))
                return d1.Month != d2.Month || d1.Day != d2.Day;
            // Reached when either string fails to parse, including null or empty text. Plain
            // string equality then decides, so two nulls count as equal, while null against a date
            // string counts as different.
            return date1 != date2;
        }
    }
}
