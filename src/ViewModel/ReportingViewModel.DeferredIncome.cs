/*
 * Builds a deferred income schedule. Each posted invoice or credit note line dated on or before
 * _DeferredFrom becomes one DeferredIncomeReport row, and its net amount is spread over a
 * brought-forward (BF) figure, 24 monthly columns and a carried-forward (CF) figure headed Future.
 * GetDeferredIncome first derives 25 date windows around _DeferredFrom, then loads posted
 * documents through the filter from BuildTemplateQuery. For each detail line it picks a monthly
 * amount from the frequency, the PO period or the credit period. It fills the columns window by
 * window up to the line total, moves leftovers and late-billed amounts between columns, and
 * appends the row while a progress window advances once per document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SOLVOVIO.Model;
using SOLVOVIO.View;
using System.Linq.Dynamic.Core;
using System.Data.Entity;
using NLog;

namespace SOLVOVIO.ViewModel
{
internal partial class ReportingViewModel
{
    /// <summary>
    /// Appends one row per qualifying detail line to reportList, keeps any rows already there, and
    /// returns nothing. It reads the members _DeferredFrom, bKPRegistered and bPORegistered and the
    /// filter from BuildTemplateQuery, so these must be set before the call. Just before each row
    /// is added, CF is recomputed as the remainder, so on every row BF, the 24 monthly columns and
    /// CF add up to the line total, on both the invoice and the credit side, up to floating-point
    /// rounding. Invoice lines fill only the invoice side, and credit notes fill only the credit
    /// side, with the net amount negated.
    /// </summary>
    private void GetDeferredIncome(ref List<DeferredIncomeReport> reportList)
    {
            // Scratch remainder reused by the leftover steps after the monthly loops: a line total
            // minus BF and the 24 columns. On the credit side a negative result is credit not yet
            // placed. On the invoice side a positive result is income not yet placed, and the
            // other sign is treated as nothing left.
            double cvalue = 0;
            // Index of the first column that received a non-zero amount for the current line: 0 to
            // 23 for Month1 to Month24, 24 for Future, and -1 when none did. The leftover fold
            // after the loops adds any remainder to this column, or to BF when it is -1, so the
            // column with the first amount absorbs rounding leftovers.
            int firstMonth = 0;
            double invCFAmount = 0;
            bool dMonthFlag = false;
            SOLVOVIO.Model.TemplateMst templateMst;
            DateTime? dueDate;
            dueDate = new DateTime?();
            List<SOLVOVIO.Model.PostedInvoiceMst> iListInvoice = null;
            // iMonth, iFromDate and iToDate are indexed by window number. The monthly loops read
            // windows 0 to 24: windows 0 to 23 become the columns Month1 to Month24, and window 24
            // feeds the Future column. Each end date is built from the start of the following
            // window, so starts are built one window further than the ends that are used.
            string[] iMonth = new string[27];
            DateTime[] iFromDate = new DateTime[27];
            DateTime[] iToDate = new DateTime[27];
            double[] iValue = new double[27];
            double[] cValue = new double[27];
            DateTime iFrom = _DeferredFrom;
            DateTime iTo = _DeferredFrom;
            // Going back 24 months and then forward one day, as the next steps do, makes window 23
            // (the last monthly column) end on _DeferredFrom in the usual case, and window 24 is
            // then the month after it.
            iFrom = _DeferredFrom.AddMonths(2 * -12);
            TimeSpan ts;
            int[] iNoOfDays = new int[24];
            string[] yy = new string[24];
            bool termFlag = false;
            // Worked example: with _DeferredFrom on the 15th of some month M, window 0 runs from
            // the 16th of M-24 to the 15th of M-23, and window 23 ends on the 15th of M. A
            // _DeferredFrom on the last day of a month usually gives calendar-month windows, since
            // the day after it is the 1st.
            iFrom = iFrom.AddDays(1);
            try
            {
                // Each start comes from iFrom through its own AddMonths call rather than from the
                // previous start. A day cut short in a short month, such as the 31st becoming the
                // 30th, therefore does not carry into later windows. Starts are built for windows
                // 0 to 25, and the empty catch ignores any exception, leaving any unbuilt starts
                // at their default.
                for (int month = 0; month <= 25; month++)
                {
                    iFromDate[month] = iFrom.AddMonths(month);
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // Each window ends the day before the next one starts, so the windows follow one
                // another with no gap or overlap, and ts.Days is one less than the window's number
                // of days. An exception ends this loop and is ignored. The code below reads end
                // dates only for windows up to 24 and labels only up to 23.
                for (int month = 0; month <= 25; month++)
                {
                    iToDate[month] = iFromDate[month + 1].AddDays(-1);
                    ts = iToDate[month] - iFromDate[month];
                    // The heading parts depend on the current culture: MMM gives the abbreviated
                    // month name and yy the two-digit year. They are joined later with a space
                    // into headings such as a three-letter month followed by a two-digit year.
                    iMonth[month] = iFromDate[month].ToString("MMM");
                    yy[month] = iFromDate[month].ToString("yy");
                    iNoOfDays[month] = ts.Days;
                }
            }
            catch (Exception)
            {
            }
            // The progress window spans all database work. Its text and bar change once per
            // document header. It is closed explicitly after the database context has been
            // disposed, and is then disposed itself when this using block ends.
            using (var window = ViewController.StartProgressReport("Getting Invoices", "Starting..."))
            {
            // iCreditMonth is the column that a window's amount is written to. It equals the
            // window number, or one more once smallInvoice is set, and is held at 24 so it never
            // passes the Future column. Both the invoice loop and the credit loop use it.
            int iCreditMonth;
            double progressPercentage;
            TimeSpan ts1;
            // One context serves the invoice query, the detail collections reached through each
            // header and the template lookups below, so every detail line is processed before it
            // is disposed.
            using (var db = SOLVOVIO.Model.DbHelper.GetDb())
            {
                    progressPercentage = 0.0;
                    iCreditMonth = 0;
                    List<object> parameters;
                    // BuildTemplateQuery supplies a predicate string and fills parameters with the
                    // values it refers to. Posted = true is added so that only posted documents
                    // are read. With an empty filter the clause is that condition alone; otherwise
                    // a filter F becomes F and Posted = true, and parameters stay as they were.
                    string whereClause = BuildTemplateQuery(out parameters);
                    if (string.IsNullOrEmpty(whereClause)) whereClause = "Posted = true";
                    else whereClause = whereClause + " and Posted = true";
                    // The System.Linq.Dynamic.Core Where parses the clause at run time against the
                    // properties of PostedInvoiceMst, so a property name that does not exist fails
                    // here rather than at compile time. AsNoTracking loads the headers without
                    // change tracking, and this method does not save anything. ToList runs the
                    // query once; the date filtering below happens in memory.
                    iListInvoice = (from i in db.PostedInvoiceMsts.AsNoTracking().AsQueryable().Where(whereClause, parameters.ToArray()) select i).ToList();
                    var dt = System.DateTime.Today;
                    bool smallInvoice;
                    // Progress added per document header, so the bar reaches 100 after the last
                    // one; for example, 40 headers give 2.5 each. With no headers, the divisor of
                    // 100 only avoids a division by zero, because the loop then does not run.
                    double progressPercentageStep = 100.0 / (!iListInvoice.Any() ? 100.0 : iListInvoice.Count);
                    int valueChanged = 0;
                    // Running amount already placed for the current line, BF included. It is reset
                    // for every line and compared with the line total to cap each window's amount.
                    // Its sign follows the line's side, so it is negative for credit notes.
                    double baseNetAmount = 0;
                    TimeSpan tsCred;
                    // Scratch period length: first a whole number of days taken from a date
                    // difference, then that figure converted into whole months. Every period
                    // calculation below reuses it, so its value holds only until the next
                    // calculation sets it.
                    double iCountMonth = 0;
                    // Amount for the current window before it is stored in a column. It starts as
                    // MonthlyValue, and the start and end checks may then zero it or the cap may
                    // reduce it.
                    double value = 0.0;
                    // Headers are visited in query order. Each header contributes one row per
                    // detail line and one progress step.
                    foreach (SOLVOVIO.Model.PostedInvoiceMst iMst in iListInvoice)
                    {
                        dMonthFlag = false;
                        // Documents dated after _DeferredFrom are left out of the report, while a
                        // document dated exactly on it is kept. The continue also skips the
                        // progress update at the bottom of the loop, so skipped headers do not add
                        // their step.
                        if (iMst.INVOICE_DATE > _DeferredFrom)
                        {
                            continue;
                        }
                        // Each detail line yields its own row. firstMonth, baseNetAmount and
                        // smallInvoice are reset before the line's columns are built, so nothing
                        // carries over from one line of a document to the next.
                        foreach (SOLVOVIO.Model.PostedInvoiceDtl iDtl in iMst.PostedInvoiceDtls)
                        {
                            dMonthFlag = false;
                            firstMonth = -1;
                            // Header fields (account, template, names, frequency) repeat on every
                            // row of the same document. Stock code, description, nominal code,
                            // department, module and net amount come from the detail line itself.
                            DeferredIncomeReport newIReport = new DeferredIncomeReport();
                            newIReport.AccountID = iMst.AccountID;
                            // Convert.ToString writes the date and time in the current culture.
                            // Keeping the first 10 characters keeps the date part when the culture
                            // writes a 10-character date first, such as a two-digit day and month
                            // with a four-digit year. The same trim is applied to every date
                            // string in this method.
                            newIReport.StartingMonth = System.Convert.ToString(_DeferredFrom);
                            if (newIReport.StartingMonth.Length > 10)
                            {
                                newIReport.StartingMonth = System.Convert.ToString(_DeferredFrom).Substring(0, 10);
                            }
                            newIReport.TempNumber = iMst.TempNumber;
                            newIReport.tempname = iMst.TempName;
                            newIReport.TempNumber = iMst.TempNumber;
                            newIReport.STOCK_CODE = iDtl.STOCK_CODE;
                            newIReport.DESCRIPTION = iDtl.DESCRIPTION;
                            newIReport.Frequency = iMst.Frequency;
                            newIReport.NOMINAL_CODE = iDtl.NOMINAL_CODE;
                            newIReport.DEPT_NUMBER = iDtl.DEPT_NUMBER;
                            newIReport.Frequency = iMst.Frequency;
                            newIReport.NAME = iMst.NAME;
                            newIReport.CONTACT_NAME = iMst.CONTACT_NAME;
                            newIReport.DEL_NAME = iMst.DEL_NAME;
                            newIReport.MODULE = iDtl.MODULE;
                            // A line with no MODULE of its own takes the module of the template
                            // detail with the same ITEM_NUMBER. Find looks up the template with
                            // TempNumber as its key, and a null result leaves MODULE empty. The
                            // loop does not stop at a match, so when several template details
                            // share the item number, the last one in the collection wins.
                            if (newIReport.MODULE == null || newIReport.MODULE == "")
                            {
                                // Find returns a template already tracked by this context without
                                // running a new query, so later lines using the same template
                                // reuse the loaded entity.
                                templateMst = db.TemplateMsts.Find(iMst.TempNumber);
                                if (templateMst != null)
                                {
                                    foreach (SOLVOVIO.Model.TemplateDtl tDtl in templateMst.TemplateDtls)
                                    {
                                        if (iDtl.ITEM_NUMBER == tDtl.ITEM_NUMBER)
                                        {
                                            newIReport.MODULE = tDtl.MODULE;
                                        }
                                    }
                                }
                                templateMst = null;
                            }
                            // Headings Month1 to Month24 come from windows 0 to 23, as the month
                            // abbreviation, a space and yy. Window 24 has no heading of its own;
                            // its amounts land in the column headed Future.
                            newIReport.Month1 = iMonth[0] + " " + yy[0];
                            newIReport.Month2 = iMonth[1] + " " + yy[1];
                            newIReport.Month3 = iMonth[2] + " " + yy[2];
                            newIReport.Month4 = iMonth[3] + " " + yy[3];
                            newIReport.Month5 = iMonth[4] + " " + yy[4];
                            newIReport.Month6 = iMonth[5] + " " + yy[5];
                            newIReport.Month7 = iMonth[6] + " " + yy[6];
                            newIReport.Month8 = iMonth[7] + " " + yy[7];
                            newIReport.Month9 = iMonth[8] + " " + yy[8];
                            newIReport.Month10 = iMonth[9] + " " + yy[9];
                            newIReport.Month11 = iMonth[10] + " " + yy[10];
                            newIReport.Month12 = iMonth[11] + " " + yy[11];
                            newIReport.Month13 = iMonth[12] + " " + yy[12];
                            newIReport.Month14 = iMonth[13] + " " + yy[13];
                            newIReport.Month15 = iMonth[14] + " " + yy[14];
                            newIReport.Month16 = iMonth[15] + " " + yy[15];
                            newIReport.Month17 = iMonth[16] + " " + yy[16];
                            newIReport.Month18 = iMonth[17] + " " + yy[17];
                            newIReport.Month19 = iMonth[18] + " " + yy[18];
                            newIReport.Month20 = iMonth[19] + " " + yy[19];
                            newIReport.Month21 = iMonth[20] + " " + yy[20];
                            newIReport.Month22 = iMonth[21] + " " + yy[21];
                            newIReport.Month23 = iMonth[22] + " " + yy[22];
                            newIReport.Month24 = iMonth[23] + " " + yy[23];
                            // Future heads the carried-forward column, which holds whatever has
                            // not been placed in BF or in windows 0 to 23.
                            newIReport.MonthCF = "Future";
                            // Every invoice and credit column, BF and CF start at zero. Each
                            // branch below writes only its own side, and the final CF formulas add
                            // every column of both sides.
                            newIReport.InvoiceValue1 = 0;
                            newIReport.CreditValue1 = 0;
                            newIReport.InvoiceValue2 = 0;
                            newIReport.CreditValue2 = 0;
                            newIReport.InvoiceValue3 = 0;
                            newIReport.CreditValue3 = 0;
                            newIReport.InvoiceValue4 = 0;
                            newIReport.CreditValue4 = 0;
                            newIReport.InvoiceValue5 = 0;
                            newIReport.CreditValue5 = 0;
                            newIReport.InvoiceValue6 = 0;
                            newIReport.CreditValue6 = 0;
                            newIReport.InvoiceValue7 = 0;
                            newIReport.CreditValue7 = 0;
                            newIReport.InvoiceValue8 = 0;
                            newIReport.CreditValue8 = 0;
                            newIReport.InvoiceValue9 = 0;
                            newIReport.CreditValue9 = 0;
                            newIReport.InvoiceValue10 = 0;
                            newIReport.CreditValue10 = 0;
                            newIReport.InvoiceValue11 = 0;
                            newIReport.CreditValue11 = 0;
                            newIReport.InvoiceValue12 = 0;
                            newIReport.CreditValue12 = 0;
                            newIReport.InvoiceValue13 = 0;
                            newIReport.CreditValue13 = 0;
                            newIReport.InvoiceValue14 = 0;
                            newIReport.CreditValue14 = 0;
                            newIReport.InvoiceValue15 = 0;
                            newIReport.CreditValue15 = 0;
                            newIReport.InvoiceValue16 = 0;
                            newIReport.CreditValue16 = 0;
                            newIReport.InvoiceValue17 = 0;
                            newIReport.CreditValue17 = 0;
                            newIReport.InvoiceValue18 = 0;
                            newIReport.CreditValue18 = 0;
                            newIReport.InvoiceValue19 = 0;
                            newIReport.CreditValue19 = 0;
                            newIReport.InvoiceValue20 = 0;
                            newIReport.CreditValue20 = 0;
                            newIReport.InvoiceValue21 = 0;
                            newIReport.CreditValue21 = 0;
                            newIReport.InvoiceValue22 = 0;
                            newIReport.CreditValue22 = 0;
                            newIReport.InvoiceValue23 = 0;
                            newIReport.CreditValue23 = 0;
                            newIReport.InvoiceValue24 = 0;
                            newIReport.CreditValue24 = 0;
                            newIReport.InvoiceValueCF = 0;
                            newIReport.CreditValueCF = 0;
                            newIReport.InvoiceValueBF = 0;
                            newIReport.CreditValueBF = 0;
                            // INVOICE_NET keeps the raw net amount and InvoiceValueTotal keeps its
                            // double value, for both document types. The credit branch later
                            // zeroes InvoiceValueTotal and moves the negated amount to
                            // CreditValueTotal.
                            newIReport.INVOICE_NET = iDtl.NET_AMOUNT;
                            newIReport.InvoiceValueTotal = System.Convert.ToDouble(iDtl.NET_AMOUNT);
                            // MonthlyValue is the amount placed per window. smallInvoice latches
                            // once the start date is found to be after the 15th of its month. From
                            // then on it shifts every later window's amount one column to the
                            // right, for the rest of this line.
                            newIReport.MonthlyValue = 0;
                            baseNetAmount = 0;
                            smallInvoice = false;
                            // The frequency turns the amount billed per period into a per-month
                            // figure: Fortnightly 50 gives 100, Quarterly 300 gives 100 and Yearly
                            // 1200 gives 100. A frequency outside this list leaves MonthlyValue at
                            // 0. The monthly loop then places nothing and, unless a later step
                            // moves it, the whole line ends up in CF.
                            if (iMst.Frequency == "Weekly")
                            {
                                // A month is taken as four weeks here, so a weekly 25 becomes 100
                                // rather than the 108.33 that 52 weeks spread over 12 months would
                                // give.
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT * 4);
                            }
                            if (iMst.Frequency == "Fortnightly")
                            {
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT * 2);
                            }
                            if (iMst.Frequency == "Monthly")
                            {
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT);
                            }
                            if (iMst.Frequency == "Six Months")
                            {
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT / 6);
                            }
                            if (iMst.Frequency == "Quarterly")
                            {
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT / 3);
                            }
                            if (iMst.Frequency == "Yearly")
                            {
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT / 12);
                            }
                            // Two Years and Three Years spread one bill over 24 and 36 months; for
                            // example, 3600 every three years gives 100 a month. There are only 24
                            // monthly columns, so part of a three-year line can remain in CF.
                            if (iMst.Frequency == "Two Years")
                            {
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT / 24);
                            }
                            if (iMst.Frequency == "Three Years")
                            {
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT / 36);
                            }
                            // When both registration flags are set and the PO has both dates, the
                            // invoice is recognised over the PO period instead of by frequency.
                            // Days become months as days / 365 * 12, rounded half away from zero.
                            // For example, 364 days gives 11.97, so 12 months, and a net amount of
                            // 1200 then gives 100 a month.
                            if (bKPRegistered)
                            {
                                if (bPORegistered)
                                {
                                    // Any exception thrown by the PO calculation is ignored, which
                                    // leaves MonthlyValue as the frequency set it.
                                    try
                                    {
                                        newIReport.TransactionType = "Invoice";
                                        // Convert.ToDateTime reads a null date as
                                        // DateTime.MinValue rather than rejecting it, so the PO
                                        // period is used only when both PO dates are set.
                                        if (iMst.PO_START_DATE != null && iMst.PO_END_DATE != null)
                                        {
                                            ts1 = System.Convert.ToDateTime(iMst.PO_END_DATE) - System.Convert.ToDateTime(iMst.PO_START_DATE);
                                            iCountMonth = ts1.Days;
                                            // The same day-to-month rounding is used throughout
                                            // this method, assuming a 365-day year and whole
                                            // months: 45 days gives 1.48, so 1 month, and 46 days
                                            // gives 1.51, so 2 months.
                                            iCountMonth = System.Math.Round((iCountMonth / 365.0) * 12, 0, MidpointRounding.AwayFromZero);
                                            newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT / iCountMonth);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            // Every row starts as an Invoice. A header with TransactionType C
                            // becomes a Credit Note, and its monthly amount then comes from the
                            // credit period, replacing whatever the frequency or the PO period
                            // gave.
                            newIReport.TransactionType = "Invoice";
                            if (iMst.TransactionType == "C")
                            {
                                newIReport.TransactionType = "Credit Note";
                                // Without both credit dates the period is taken as 30 days, which
                                // rounds to 1 month (30 / 365 * 12 = 0.99), so the whole credit
                                // falls into a single month. With both dates the days are
                                // converted as for PO periods. For example, 90 days gives 2.96, so
                                // 3 months, and a 300 credit then gives 100 a month before the
                                // sign is flipped.
                                if (iMst.CreditNoteEndDate == null || iMst.CreditNoteStartDate == null)
                                {
                                    iCountMonth = 30;
                                }
                                else
                                {
                                    tsCred = System.Convert.ToDateTime(iMst.CreditNoteEndDate) - System.Convert.ToDateTime(iMst.CreditNoteStartDate);
                                    iCountMonth = tsCred.Days;
                                }
                                iCountMonth = System.Math.Round((iCountMonth / 365.0) * 12, 0, MidpointRounding.AwayFromZero);
                                newIReport.MonthlyValue = System.Convert.ToDouble(iDtl.NET_AMOUNT / iCountMonth);
                            }
                            // Math.Round with no mode rounds a half to the even digit, so 100 / 3
                            // = 33.333 becomes 33.33, and an exact half cent goes to the even
                            // neighbour. The BF figures, caps and running totals below round half
                            // away from zero instead.
                            newIReport.MonthlyValue = System.Math.Round(newIReport.MonthlyValue, 2);
                            // Invoice branch: fills the invoice side from MonthlyValue and leaves
                            // the credit side at zero or null.
                            if (iMst.TransactionType != "C")
                            {
                                // Credit fields are cleared on invoice rows. With CreditValueTotal
                                // at 0 and no credit column written, the final credit CF also
                                // comes out 0.
                                newIReport.CreditFromDate = null;
                                newIReport.TempNumber = iMst.TempNumber;
                                newIReport.CreditToDate = null;
                                newIReport.CreditValueTotal = 0;
                                // InvoiceDate is later parsed back with Convert.ToDateTime in the
                                // same culture. The relocation step uses it to compare the invoice
                                // date with the window dates and with the PO start.
                                newIReport.InvoiceNo = System.Convert.ToString(iMst.InvoiceNo);
                                newIReport.InvoiceDate = System.Convert.ToString(iMst.INVOICE_DATE);
                                if (newIReport.InvoiceDate.Length > 10)
                                {
                                    newIReport.InvoiceDate = System.Convert.ToString(iMst.INVOICE_DATE).Substring(0, 10);
                                }
                                try
                                {
                                    // Convert.ToString of a null date gives an empty string, so
                                    // InvoiceFromDate and InvoiceToDate are empty when the
                                    // matching PO date is missing. The leftover fold and the
                                    // relocation step read an empty InvoiceToDate or
                                    // InvoiceFromDate as having no PO end or no PO start.
                                    newIReport.InvoiceFromDate = System.Convert.ToString(iMst.PO_START_DATE);
                                    if (newIReport.InvoiceFromDate.Length > 10)
                                    {
                                        newIReport.InvoiceFromDate = System.Convert.ToString(iMst.PO_START_DATE).Substring(0, 10);
                                    }
                                    newIReport.InvoiceToDate = System.Convert.ToString(iMst.PO_END_DATE);
                                    if (newIReport.InvoiceToDate.Length > 10)
                                    {
                                        newIReport.InvoiceToDate = System.Convert.ToString(iMst.PO_END_DATE).Substring(0, 10);
                                    }
                                }
                                catch
                                {
                                    // If converting a PO date fails, both period strings are
                                    // emptied, so the later steps treat this invoice as having no
                                    // PO dates.
                                    newIReport.InvoiceFromDate = "";
                                    newIReport.InvoiceToDate = "";
                                }
                                // With PO support, service already delivered before window 0 goes
                                // into BF, as MonthlyValue times the whole months from the PO
                                // start to the start of window 0. A start 182 days earlier gives
                                // 182 / 365 * 12 = 5.98, so 6 months, and at 100 a month BF is
                                // 600. baseNetAmount starts from that figure so that the cap in
                                // the loop counts it.
                                if (bPORegistered && iMst.PO_START_DATE != null)
                                {
                                    if (iMst.PO_START_DATE < iFromDate[0])
                                    {
                                        ts1 = iFromDate[0] - System.Convert.ToDateTime(iMst.PO_START_DATE);
                                        iCountMonth = ts1.Days;
                                        iCountMonth = System.Math.Round((iCountMonth / 365.0) * 12, 0, MidpointRounding.AwayFromZero);
                                        newIReport.InvoiceValueBF = newIReport.MonthlyValue * iCountMonth;
                                        newIReport.InvoiceValueBF = System.Math.Round(newIReport.InvoiceValueBF, 2, MidpointRounding.AwayFromZero);
                                        baseNetAmount = baseNetAmount + newIReport.InvoiceValueBF;
                                    }
                                }
                                // Walks windows 0 to 24. Each window's amount starts from
                                // MonthlyValue. It is zeroed before the service start and after
                                // the service end, and cut so that the running total after the
                                // window does not exceed the line total. The result goes to column
                                // iCreditMonth.
                                for (int month = 0; month <= 24; month++)
                                {
                                    value = 0;
                                    iCreditMonth = month;
                                    progressPercentage = 0;
                                    value = newIReport.MonthlyValue;
                                    // The amount stays zero until service starts. The start is the
                                    // PO start when present and otherwise the invoice date,
                                    // compared with the end of the current window. A start
                                    // anywhere inside a window, even on its last day, gives that
                                    // window a full month's amount.
                                    if (iMst.PO_START_DATE != null)
                                    {
                                        if (iMst.PO_START_DATE > iToDate[month])
                                        {
                                            value = 0;
                                        }
                                    }
                                    else if (iMst.INVOICE_DATE > iToDate[month])
                                    {
                                        value = 0;
                                    }
                                    // smallInvoice is set in the window that contains the start
                                    // date, when that date falls on day 16 or later of its month,
                                    // and it stays set for the rest of the line. From then on each
                                    // window's amount is written one column later, so a start like
                                    // this is first recognised in the next column.
                                    if (iMst.PO_START_DATE == null)
                                    {
                                        if (!smallInvoice)
                                        {
                                            // Without a PO start, the invoice date is the start
                                            // date tested against the day-15 rule and the current
                                            // window.
                                            if (System.Convert.ToDateTime(iMst.INVOICE_DATE).Day > 15)
                                            {
                                                if (System.Convert.ToDateTime(iMst.INVOICE_DATE) >= iFromDate[month] && System.Convert.ToDateTime(iMst.INVOICE_DATE) <= iToDate[month])
                                                {
                                                    smallInvoice = true;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!smallInvoice)
                                        {
                                            // With a PO start, PO_START_DATE is the date tested.
                                            // Value is read directly because the null case took
                                            // the other branch.
                                            if (iMst.PO_START_DATE.Value.Day > 15)
                                            {
                                                if (System.Convert.ToDateTime(iMst.PO_START_DATE) >= iFromDate[month] && System.Convert.ToDateTime(iMst.PO_START_DATE) <= iToDate[month])
                                                {
                                                    smallInvoice = true;
                                                }
                                            }
                                        }
                                    }
                                    // For example, a start after the 15th inside window 3 leaves
                                    // column 3 at its initial zero and writes window 3's amount to
                                    // column 4. Window 24 is held at column 24, so windows 23 and
                                    // 24 both write to Future and the second write wins. CF is
                                    // recomputed before the row is added in any case.
                                    if (smallInvoice)
                                    {
                                        iCreditMonth = (month + 1);
                                        if (iCreditMonth == 25)
                                            iCreditMonth = 24;
                                    }
                                    // End bound from the PO end, tested against the end of the
                                    // target column's window: a column that ends after the PO end
                                    // gets nothing. For example, a PO ending inside window 8 gets
                                    // its last income in column 7 when no shift applies.
                                    if (iMst.PO_END_DATE != null)
                                    {
                                        if (!smallInvoice)
                                        {
                                            if (iToDate[iCreditMonth] > iMst.PO_END_DATE)
                                            {
                                                value = 0;
                                            }
                                        }
                                        else
                                        {
                                            // When the schedule is shifted, the PO end is moved a
                                            // month later to match. The same PO ending inside
                                            // window 8 then gets its last income in column 8,
                                            // which holds window 7's amount, so the number of
                                            // income months stays the same.
                                            if (iToDate[iCreditMonth] > System.Convert.ToDateTime(iMst.PO_END_DATE).AddMonths(1))
                                            {
                                                value = 0;
                                            }
                                        }
                                    }
                                    // Without a PO start, the invoice date also bounds the target
                                    // column. That column must not end before the invoice date, or
                                    // before the invoice date plus a month when shifted, so a
                                    // shifted amount does not land in a column that ends before
                                    // the shifted start.
                                    if (iMst.PO_START_DATE == null)
                                    {
                                        if (!smallInvoice)
                                        {
                                            if (iMst.INVOICE_DATE > iToDate[iCreditMonth])
                                            {
                                                value = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (System.Convert.ToDateTime(iMst.INVOICE_DATE).AddMonths(1) > iToDate[iCreditMonth])
                                            {
                                                value = 0;
                                            }
                                        }
                                    }
                                    // firstMonth is taken after the start and end checks but
                                    // before the cap, so a column that the cap later reduces to
                                    // zero can still be the one recorded.
                                    if (value != 0)
                                    {
                                        if (firstMonth == -1)
                                        {
                                            firstMonth = iCreditMonth;
                                        }
                                    }
                                    // Cap at the line total. Once baseNetAmount equals
                                    // InvoiceValueTotal, later windows get 0, and a window that
                                    // would overshoot gets only the remainder. For example, 1000
                                    // billed yearly gives 83.33 a month; after 12 windows
                                    // baseNetAmount is 999.96, so the 13th window gets 0.04 and
                                    // later windows get 0.
                                    if (baseNetAmount == newIReport.InvoiceValueTotal)
                                    {
                                        value = 0;
                                    }
                                    else
                                    {
                                        if (baseNetAmount + value > newIReport.InvoiceValueTotal)
                                        {
                                            // The remainder is the line total minus what has been
                                            // placed, rounded half away from zero to cents. The
                                            // running total therefore reaches the total at this
                                            // window, and the equality test then gives 0 to every
                                            // later window.
                                            value = System.Math.Round(System.Convert.ToDouble(newIReport.InvoiceValueTotal) - baseNetAmount, 2, MidpointRounding.AwayFromZero);
                                        }
                                    }
                                    // The running total is rounded half away from zero to cents
                                    // after each addition. Twelve additions of 83.33 therefore
                                    // give 999.96, rather than a value a tiny binary fraction
                                    // away, before the next comparison with the total.
                                    baseNetAmount = baseNetAmount + value;
                                    baseNetAmount = System.Math.Round(baseNetAmount, 2, MidpointRounding.AwayFromZero);
                                    // Column index 0 to 23 maps to InvoiceValue1 to
                                    // InvoiceValue24, and 24 maps to InvoiceValueCF. A value
                                    // written to CF here is provisional, because CF is recomputed
                                    // from the other columns before the row is added.
                                    switch (iCreditMonth)
                                    {
                                        case 0:
                                            newIReport.InvoiceValue1 = value;
                                            break;
                                        case 1:
                                            newIReport.InvoiceValue2 = value;
                                            break;
                                        case 2:
                                            newIReport.InvoiceValue3 = value;
                                            break;
                                        case 3:
                                            newIReport.InvoiceValue4 = value;
                                            break;
                                        case 4:
                                            newIReport.InvoiceValue5 = value;
                                            break;
                                        case 5:
                                            newIReport.InvoiceValue6 = value;
                                            break;
                                        case 6:
                                            newIReport.InvoiceValue7 = value;
                                            break;
                                        case 7:
                                            newIReport.InvoiceValue8 = value;
                                            break;
                                        case 8:
                                            newIReport.InvoiceValue9 = value;
                                            break;
                                        case 9:
                                            newIReport.InvoiceValue10 = value;
                                            break;
                                        case 10:
                                            newIReport.InvoiceValue11 = value;
                                            break;
                                        case 11:
                                            newIReport.InvoiceValue12 = value;
                                            break;
                                        case 12:
                                            newIReport.InvoiceValue13 = value;
                                            break;
                                        case 13:
                                            newIReport.InvoiceValue14 = value;
                                            break;
                                        case 14:
                                            newIReport.InvoiceValue15 = value;
                                            break;
                                        case 15:
                                            newIReport.InvoiceValue16 = value;
                                            break;
                                        case 16:
                                            newIReport.InvoiceValue17 = value;
                                            break;
                                        case 17:
                                            newIReport.InvoiceValue18 = value;
                                            break;
                                        case 18:
                                            newIReport.InvoiceValue19 = value;
                                            break;
                                        case 19:
                                            newIReport.InvoiceValue20 = value;
                                            break;
                                        case 20:
                                            newIReport.InvoiceValue21 = value;
                                            break;
                                        case 21:
                                            newIReport.InvoiceValue22 = value;
                                            break;
                                        case 22:
                                            newIReport.InvoiceValue23 = value;
                                            break;
                                        case 23:
                                            newIReport.InvoiceValue24 = value;
                                            break;
                                        case 24:
                                            newIReport.InvoiceValueCF = value;
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // Credit branch: a credit note carries no invoice amount, so
                                // InvoiceValueTotal is zeroed and only the credit side is filled,
                                // with the net amount negated into CreditValueTotal.
                                newIReport.InvoiceValueTotal = 0;
                                value = newIReport.MonthlyValue;
                                newIReport.TempNumber = iMst.TempNumber;
                                // The credit note's own number and date fill both the credit and
                                // the invoice identity fields, so InvoiceDate holds the credit
                                // note date. The relocation step near the end parses it for credit
                                // rows too.
                                newIReport.CreditNo = System.Convert.ToString(iMst.InvoiceNo);
                                newIReport.CreditDate = System.Convert.ToString(iMst.INVOICE_DATE);
                                if (newIReport.CreditDate.Length > 10)
                                {
                                    newIReport.CreditDate = System.Convert.ToString(iMst.INVOICE_DATE).Substring(0, 10);
                                }
                                // A missing credit date gives an empty string here, because
                                // Convert.ToString returns one for null.
                                newIReport.CreditFromDate = System.Convert.ToString(iMst.CreditNoteStartDate);
                                if (newIReport.CreditFromDate.Length > 10)
                                {
                                    newIReport.CreditFromDate = System.Convert.ToString(iMst.CreditNoteStartDate).Substring(0, 10);
                                }
                                newIReport.CreditToDate = System.Convert.ToString(iMst.CreditNoteEndDate);
                                if (newIReport.CreditToDate.Length > 10)
                                {
                                    newIReport.CreditToDate = System.Convert.ToString(iMst.CreditNoteEndDate).Substring(0, 10);
                                }
                                newIReport.InvoiceNo = System.Convert.ToString(iMst.InvoiceNo);
                                newIReport.InvoiceDate = System.Convert.ToString(iMst.INVOICE_DATE);
                                if (newIReport.InvoiceDate.Length > 10)
                                {
                                    newIReport.InvoiceDate = System.Convert.ToString(iMst.INVOICE_DATE).Substring(0, 10);
                                }
                                // On credit rows, InvoiceFromDate and InvoiceToDate hold the
                                // credit period. Substring(0, 10) throws on an empty or shorter
                                // string, so if either credit date is missing, both fields become
                                // empty. The leftover fold after the loop is then skipped, because
                                // InvoiceToDate is empty.
                                try
                                {
                                    newIReport.InvoiceFromDate = System.Convert.ToString(iMst.CreditNoteStartDate).Substring(0, 10);
                                    newIReport.InvoiceToDate = System.Convert.ToString(iMst.CreditNoteEndDate).Substring(0, 10);
                                }
                                catch
                                {
                                    newIReport.InvoiceFromDate = "";
                                    newIReport.InvoiceToDate = "";
                                }
                                // From here on the credit side is negative: a 300 credit over 3
                                // months gives MonthlyValue -100 and CreditValueTotal -300. The
                                // cap and remainder tests below are written for values below zero.
                                newIReport.MonthlyValue = newIReport.MonthlyValue * -1;
                                newIReport.CreditValueTotal = System.Convert.ToDouble(iDtl.NET_AMOUNT) * -1;
                                newIReport.StartingMonth = System.Convert.ToString(_DeferredFrom);
                                if (newIReport.StartingMonth.Length > 10)
                                {
                                    newIReport.StartingMonth = System.Convert.ToString(_DeferredFrom).Substring(0, 10);
                                }
                                // Credit already due before window 0 goes into CreditValueBF. It
                                // is counted from the credit start date or, when there is none,
                                // from the credit note's date. For example, a start 61 days before
                                // window 0 gives 61 / 365 * 12 = 2.01, so 2 months, and at -100 a
                                // month BF is -200, which also seeds baseNetAmount. Unlike the
                                // invoice BF, this does not depend on bPORegistered.
                                if (iMst.CreditNoteStartDate == null)
                                {
                                    if (iMst.INVOICE_DATE < iFromDate[0])
                                    {
                                        ts1 = iFromDate[0] - System.Convert.ToDateTime(iMst.INVOICE_DATE);
                                        iCountMonth = ts1.Days;
                                        iCountMonth = System.Math.Round((iCountMonth / 365.0) * 12, 0, MidpointRounding.AwayFromZero);
                                        newIReport.CreditValueBF = newIReport.MonthlyValue * iCountMonth;
                                        newIReport.CreditValueBF = System.Math.Round(newIReport.CreditValueBF, 2, MidpointRounding.AwayFromZero);
                                        baseNetAmount = baseNetAmount + newIReport.CreditValueBF;
                                    }
                                }
                                else
                                {
                                    if (iMst.CreditNoteStartDate < iFromDate[0])
                                    {
                                        ts1 = iFromDate[0] - System.Convert.ToDateTime(iMst.CreditNoteStartDate);
                                        iCountMonth = ts1.Days;
                                        iCountMonth = System.Math.Round((iCountMonth / 365.0) * 12, 0, MidpointRounding.AwayFromZero);
                                        newIReport.CreditValueBF = newIReport.MonthlyValue * iCountMonth;
                                        newIReport.CreditValueBF = System.Math.Round(newIReport.CreditValueBF, 2, MidpointRounding.AwayFromZero);
                                        baseNetAmount = baseNetAmount + newIReport.CreditValueBF;
                                    }
                                }
                                // Same walk as the invoice loop over windows 0 to 24, with the
                                // credit start and end dates in place of the PO dates and the
                                // credit columns as the target.
                                for (int month = 0; month < 25; month++)
                                {
                                    iCreditMonth = month;
                                    value = 0;
                                    value = newIReport.MonthlyValue;
                                    progressPercentage = 0;
                                    // The amount stays zero until the credit starts. The start is
                                    // CreditNoteStartDate when set, and otherwise the credit
                                    // note's own date, compared with the end of the current
                                    // window.
                                    if (iMst.CreditNoteStartDate != null)
                                    {
                                        if (iMst.CreditNoteStartDate > iToDate[month])
                                        {
                                            value = 0;
                                        }
                                    }
                                    else if (iMst.INVOICE_DATE > iToDate[month])
                                    {
                                        value = 0;
                                    }
                                    // Credit notes latch smallInvoice when the start date is on
                                    // day 16 or later, as invoices do. The start date is
                                    // CreditNoteStartDate when set, and otherwise the credit
                                    // note's own date.
                                    if (iMst.CreditNoteStartDate == null)
                                    {
                                        if (!smallInvoice)
                                        {
                                            if (System.Convert.ToDateTime(iMst.INVOICE_DATE).Day > 15)
                                            {
                                                if (System.Convert.ToDateTime(iMst.INVOICE_DATE) >= iFromDate[month] && System.Convert.ToDateTime(iMst.INVOICE_DATE) <= iToDate[month])
                                                {
                                                    smallInvoice = true;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!smallInvoice)
                                        {
                                            if (System.Convert.ToDateTime(iMst.CreditNoteStartDate).Day > 15)
                                            {
                                                if (System.Convert.ToDateTime(iMst.CreditNoteStartDate) >= iFromDate[month] && System.Convert.ToDateTime(iMst.CreditNoteStartDate) <= iToDate[month])
                                                {
                                                    smallInvoice = true;
                                                }
                                            }
                                        }
                                    }
                                    // Shifted exactly as in the invoice loop, with window 24 held
                                    // at the Future column.
                                    if (smallInvoice)
                                    {
                                        iCreditMonth = (month + 1);
                                        if (iCreditMonth == 25)
                                            iCreditMonth = 24;
                                    }
                                    // Unlike the invoice loop, firstMonth is taken here before the
                                    // end-date checks. It is therefore the first column at or
                                    // after the credit start that has a non-zero monthly amount,
                                    // whatever the credit end date is.
                                    if (value != 0)
                                    {
                                        if (firstMonth == -1)
                                        {
                                            firstMonth = iCreditMonth;
                                        }
                                    }
                                    // End bound from CreditNoteEndDate, tested against the end of
                                    // the target column. A credit ending inside window 6 gets its
                                    // last amount in column 5 when unshifted, and in column 6 when
                                    // shifted, because the bound then moves a month later.
                                    if (iMst.CreditNoteEndDate != null)
                                    {
                                        if (!smallInvoice)
                                        {
                                            if (iToDate[iCreditMonth] > iMst.CreditNoteEndDate)
                                            {
                                                value = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (iToDate[iCreditMonth] > System.Convert.ToDateTime(iMst.CreditNoteEndDate).AddMonths(1))
                                            {
                                                value = 0;
                                            }
                                        }
                                    }
                                    // When the credit note has no credit start date, its own date
                                    // also bounds the schedule, and the bound is one month later
                                    // when shifted.
                                    if (iMst.CreditNoteStartDate == null)
                                    {
                                        if (!smallInvoice)
                                        {
                                            if (iMst.INVOICE_DATE > iToDate[iCreditMonth])
                                            {
                                                value = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (System.Convert.ToDateTime(iMst.INVOICE_DATE).AddMonths(1) > iToDate[iCreditMonth])
                                            {
                                                value = 0;
                                            }
                                        }
                                    }
                                    // Cap for negative amounts. Once baseNetAmount reaches
                                    // CreditValueTotal, later windows get 0, and a window that
                                    // would go below the total gets only the remainder. For
                                    // example, a -1000 credit at -83.33 a month stands at -999.96
                                    // after 12 windows, so the 13th gets -0.04.
                                    if (baseNetAmount == newIReport.CreditValueTotal)
                                    {
                                        value = 0;
                                    }
                                    else
                                    {
                                        if (baseNetAmount + value < newIReport.CreditValueTotal)
                                        {
                                            // The remainder is rounded half away from zero, so the
                                            // running total lands on CreditValueTotal and the
                                            // equality test gives 0 to every later window.
                                            value = System.Math.Round(System.Convert.ToDouble(newIReport.CreditValueTotal) - baseNetAmount, 2, MidpointRounding.AwayFromZero);
                                        }
                                    }
                                    // Rounded to cents after each addition, as in the invoice
                                    // loop, before the next comparison with CreditValueTotal.
                                    baseNetAmount = baseNetAmount + value;
                                    baseNetAmount = System.Math.Round(baseNetAmount, 2, MidpointRounding.AwayFromZero);
                                    // Column index 0 to 23 maps to CreditValue1 to CreditValue24,
                                    // and 24 maps to CreditValueCF. A CF written here is replaced
                                    // later.
                                    switch (iCreditMonth)
                                    {
                                        case 0:
                                            newIReport.CreditValue1 = value;
                                            break;
                                        case 1:
                                            newIReport.CreditValue2 = value;
                                            break;
                                        case 2:
                                            newIReport.CreditValue3 = value;
                                            break;
                                        case 3:
                                            newIReport.CreditValue4 = value;
                                            break;
                                        case 4:
                                            newIReport.CreditValue5 = value;
                                            break;
                                        case 5:
                                            newIReport.CreditValue6 = value;
                                            break;
                                        case 6:
                                            newIReport.CreditValue7 = value;
                                            break;
                                        case 7:
                                            newIReport.CreditValue8 = value;
                                            break;
                                        case 8:
                                            newIReport.CreditValue9 = value;
                                            break;
                                        case 9:
                                            newIReport.CreditValue10 = value;
                                            break;
                                        case 10:
                                            newIReport.CreditValue11 = value;
                                            break;
                                        case 11:
                                            newIReport.CreditValue12 = value;
                                            break;
                                        case 12:
                                            newIReport.CreditValue13 = value;
                                            break;
                                        case 13:
                                            newIReport.CreditValue14 = value;
                                            break;
                                        case 14:
                                            newIReport.CreditValue15 = value;
                                            break;
                                        case 15:
                                            newIReport.CreditValue16 = value;
                                            break;
                                        case 16:
                                            newIReport.CreditValue17 = value;
                                            break;
                                        case 17:
                                            newIReport.CreditValue18 = value;
                                            break;
                                        case 18:
                                            newIReport.CreditValue19 = value;
                                            break;
                                        case 19:
                                            newIReport.CreditValue20 = value;
                                            break;
                                        case 20:
                                            newIReport.CreditValue21 = value;
                                            break;
                                        case 21:
                                            newIReport.CreditValue22 = value;
                                            break;
                                        case 22:
                                            newIReport.CreditValue23 = value;
                                            break;
                                        case 23:
                                            newIReport.CreditValue24 = value;
                                            break;
                                        case 24:
                                            newIReport.CreditValueCF = value;
                                            break;
                                    }
                                }
                            }
                            // Leftover for credit notes: CreditValueTotal minus BF and the 24
                            // columns. A negative remainder is credit not yet placed and becomes
                            // CreditValueCF; zero or positive gives 0. For example, a 100 credit
                            // spread over three months places -33.33 three times, -99.99 in all,
                            // leaving -0.01.
                            if (iMst.TransactionType == "C")
                            {
                                cvalue = 0;
                                cvalue = newIReport.CreditValueTotal - (newIReport.CreditValue1 + newIReport.CreditValue2 + newIReport.CreditValue3 + newIReport.CreditValue4 + newIReport.CreditValue5 + newIReport.CreditValue6 + newIReport.CreditValue7 + newIReport.CreditValue8 + newIReport.CreditValue9 + newIReport.CreditValue10 + newIReport.CreditValue11 + newIReport.CreditValue12 + newIReport.CreditValue13 + newIReport.CreditValue14 + newIReport.CreditValue15 + newIReport.CreditValue16 + newIReport.CreditValue17 + newIReport.CreditValue18 + newIReport.CreditValue19 + newIReport.CreditValue20 + newIReport.CreditValue21 + newIReport.CreditValue22 + newIReport.CreditValue23 + newIReport.CreditValue24 + newIReport.CreditValueBF);
                                if (cvalue < 0)
                                {
                                    newIReport.CreditValueCF = System.Math.Round(cvalue, 2);
                                }
                                else
                                {
                                    newIReport.CreditValueCF = 0;
                                }
                                // When the credit period ends before window 23 does, the leftover
                                // is moved out of Future into the firstMonth column, or into BF
                                // when firstMonth is -1. InvoiceToDate holds the credit end here
                                // and is empty when either credit date is missing, which skips the
                                // move. In the example above, -0.01 joins the first credited
                                // column, turning -33.33 into -33.34.
                                if (newIReport.InvoiceToDate != "")
                                {
                                    // The stored end-date string is parsed back with the current
                                    // culture and compared with the end of window 23, which is the
                                    // last monthly column.
                                    if (System.Convert.ToDateTime(newIReport.InvoiceToDate) < iToDate[23])
                                    {
                                        // There is no case for 24, so when Future was the first
                                        // column to receive an amount, the leftover stays in CF.
                                        switch (firstMonth)
                                        {
                                            case -1:
                                                // No column received an amount, so the leftover
                                                // joins BF on both sides.
                                                newIReport.CreditValueBF = newIReport.CreditValueBF + newIReport.CreditValueCF;
                                                newIReport.InvoiceValueBF = newIReport.InvoiceValueBF + newIReport.InvoiceValueCF;
                                                break;
                                            case 0:
                                                // Case n adds to column n + 1, because the
                                                // CreditValue and InvoiceValue names count from 1;
                                                // for example, firstMonth 0 adds to CreditValue1.
                                                // The invoice side is folded too, but on a credit
                                                // row InvoiceValueCF is 0, so that addition changes
                                                // nothing.
                                                newIReport.CreditValue1 = newIReport.CreditValue1 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue1 = newIReport.InvoiceValue1 + newIReport.InvoiceValueCF;
                                                break;
                                            case 1:
                                                newIReport.CreditValue2 = newIReport.CreditValue2 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue2 = newIReport.InvoiceValue2 + newIReport.InvoiceValueCF;
                                                break;
                                            case 2:
                                                newIReport.CreditValue3 = newIReport.CreditValue3 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue3 = newIReport.InvoiceValue3 + newIReport.InvoiceValueCF;
                                                break;
                                            case 3:
                                                newIReport.CreditValue4 = newIReport.CreditValue4 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue4 = newIReport.InvoiceValue4 + newIReport.InvoiceValueCF;
                                                break;
                                            case 4:
                                                newIReport.CreditValue5 = newIReport.CreditValue5 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue5 = newIReport.InvoiceValue5 + newIReport.InvoiceValueCF;
                                                break;
                                            case 5:
                                                newIReport.CreditValue6 = newIReport.CreditValue6 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue6 = newIReport.InvoiceValue6 + newIReport.InvoiceValueCF;
                                                break;
                                            case 6:
                                                newIReport.CreditValue7 = newIReport.CreditValue7 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue7 = newIReport.InvoiceValue7 + newIReport.InvoiceValueCF;
                                                break;
                                            case 7:
                                                newIReport.CreditValue8 = newIReport.CreditValue8 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue8 = newIReport.InvoiceValue8 + newIReport.InvoiceValueCF;
                                                break;
                                            case 8:
                                                newIReport.CreditValue9 = newIReport.CreditValue9 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue9 = newIReport.InvoiceValue9 + newIReport.InvoiceValueCF;
                                                break;
                                            case 9:
                                                newIReport.CreditValue10 = newIReport.CreditValue10 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue10 = newIReport.InvoiceValue10 + newIReport.InvoiceValueCF;
                                                break;
                                            case 10:
                                                newIReport.CreditValue11 = newIReport.CreditValue11 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue11 = newIReport.InvoiceValue11 + newIReport.InvoiceValueCF;
                                                break;
                                            case 11:
                                                newIReport.CreditValue12 = newIReport.CreditValue12 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue12 = newIReport.InvoiceValue12 + newIReport.InvoiceValueCF;
                                                break;
                                            case 12:
                                                newIReport.CreditValue13 = newIReport.CreditValue13 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue13 = newIReport.InvoiceValue13 + newIReport.InvoiceValueCF;
                                                break;
                                            case 13:
                                                newIReport.CreditValue14 = newIReport.CreditValue14 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue14 = newIReport.InvoiceValue14 + newIReport.InvoiceValueCF;
                                                break;
                                            case 14:
                                                newIReport.CreditValue15 = newIReport.CreditValue15 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue15 = newIReport.InvoiceValue15 + newIReport.InvoiceValueCF;
                                                break;
                                            case 15:
                                                newIReport.CreditValue16 = newIReport.CreditValue16 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue16 = newIReport.InvoiceValue16 + newIReport.InvoiceValueCF;
                                                break;
                                            case 16:
                                                newIReport.CreditValue17 = newIReport.CreditValue17 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue17 = newIReport.InvoiceValue17 + newIReport.InvoiceValueCF;
                                                break;
                                            case 17:
                                                newIReport.CreditValue18 = newIReport.CreditValue18 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue18 = newIReport.InvoiceValue18 + newIReport.InvoiceValueCF;
                                                break;
                                            case 18:
                                                newIReport.CreditValue19 = newIReport.CreditValue19 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue19 = newIReport.InvoiceValue19 + newIReport.InvoiceValueCF;
                                                break;
                                            case 19:
                                                newIReport.CreditValue20 = newIReport.CreditValue20 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue20 = newIReport.InvoiceValue20 + newIReport.InvoiceValueCF;
                                                break;
                                            case 20:
                                                newIReport.CreditValue21 = newIReport.CreditValue21 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue21 = newIReport.InvoiceValue21 + newIReport.InvoiceValueCF;
                                                break;
                                            case 21:
                                                newIReport.CreditValue22 = newIReport.CreditValue22 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue22 = newIReport.InvoiceValue22 + newIReport.InvoiceValueCF;
                                                break;
                                            case 22:
                                                newIReport.CreditValue23 = newIReport.CreditValue23 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue23 = newIReport.InvoiceValue23 + newIReport.InvoiceValueCF;
                                                break;
                                            case 23:
                                                newIReport.CreditValue24 = newIReport.CreditValue24 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue24 = newIReport.InvoiceValue24 + newIReport.InvoiceValueCF;
                                                break;
                                        }
                                        // After the fold both CF fields are recomputed from what
                                        // remains, so the moved amount is not counted twice. The
                                        // credit side keeps only a negative remainder and the
                                        // invoice side only a positive one.
                                        newIReport.InvoiceValueCF = 0;
                                        newIReport.CreditValueCF = 0;
                                        // In the -0.01 example the remainder taken after the fold
                                        // is about zero, so CreditValueCF becomes 0 once rounded.
                                        cvalue = newIReport.CreditValueTotal - (newIReport.CreditValue1 + newIReport.CreditValue2 + newIReport.CreditValue3 + newIReport.CreditValue4 + newIReport.CreditValue5 + newIReport.CreditValue6 + newIReport.CreditValue7 + newIReport.CreditValue8 + newIReport.CreditValue9 + newIReport.CreditValue10 + newIReport.CreditValue11 + newIReport.CreditValue12 + newIReport.CreditValue13 + newIReport.CreditValue14 + newIReport.CreditValue15 + newIReport.CreditValue16 + newIReport.CreditValue17 + newIReport.CreditValue18 + newIReport.CreditValue19 + newIReport.CreditValue20 + newIReport.CreditValue21 + newIReport.CreditValue22 + newIReport.CreditValue23 + newIReport.CreditValue24 + newIReport.CreditValueBF);
                                        if (cvalue < 0)
                                        {
                                            newIReport.CreditValueCF = System.Math.Round(cvalue, 2);
                                        }
                                        else
                                        {
                                            newIReport.CreditValueCF = 0;
                                        }
                                        cvalue = 0;
                                        // A credit row has a zero invoice total and no invoice
                                        // columns, so this gives InvoiceValueCF 0.
                                        cvalue = newIReport.InvoiceValueTotal - (newIReport.InvoiceValue1 + newIReport.InvoiceValue2 + newIReport.InvoiceValue3 + newIReport.InvoiceValue4 + newIReport.InvoiceValue5 + newIReport.InvoiceValue6 + newIReport.InvoiceValue7 + newIReport.InvoiceValue8 + newIReport.InvoiceValue9 + newIReport.InvoiceValue10 + newIReport.InvoiceValue11 + newIReport.InvoiceValue12 + newIReport.InvoiceValue13 + newIReport.InvoiceValue14 + newIReport.InvoiceValue15 + newIReport.InvoiceValue16 + newIReport.InvoiceValue17 + newIReport.InvoiceValue18 + newIReport.InvoiceValue19 + newIReport.InvoiceValue20 + newIReport.InvoiceValue21 + newIReport.InvoiceValue22 + newIReport.InvoiceValue23 + newIReport.InvoiceValue24 + newIReport.InvoiceValueBF);
                                        if (cvalue > 0)
                                        {
                                            newIReport.InvoiceValueCF = System.Math.Round(cvalue, 2, MidpointRounding.AwayFromZero);
                                        }
                                        else
                                        {
                                            newIReport.InvoiceValueCF = 0;
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // Leftover for invoices, mirroring the credit case with the sign
                                // reversed: a positive remainder of InvoiceValueTotal after BF and
                                // the 24 columns becomes InvoiceValueCF. For example, a yearly
                                // 1200 with no PO start, dated in window 20 on day 15 or earlier,
                                // places 100 in windows 20 to 23 and leaves 800 as CF.
                                cvalue = 0;
                                cvalue = newIReport.InvoiceValueTotal - (newIReport.InvoiceValue1 + newIReport.InvoiceValue2 + newIReport.InvoiceValue3 + newIReport.InvoiceValue4 + newIReport.InvoiceValue5 + newIReport.InvoiceValue6 + newIReport.InvoiceValue7 + newIReport.InvoiceValue8 + newIReport.InvoiceValue9 + newIReport.InvoiceValue10 + newIReport.InvoiceValue11 + newIReport.InvoiceValue12 + newIReport.InvoiceValue13 + newIReport.InvoiceValue14 + newIReport.InvoiceValue15 + newIReport.InvoiceValue16 + newIReport.InvoiceValue17 + newIReport.InvoiceValue18 + newIReport.InvoiceValue19 + newIReport.InvoiceValue20 + newIReport.InvoiceValue21 + newIReport.InvoiceValue22 + newIReport.InvoiceValue23 + newIReport.InvoiceValue24 + newIReport.InvoiceValueBF);
                                if (cvalue > 0)
                                {
                                    newIReport.InvoiceValueCF = System.Math.Round(cvalue, 2, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    newIReport.InvoiceValueCF = 0;
                                }
                                // When the PO ends before window 23 does, the invoice leftover is
                                // moved from Future into the firstMonth column, or into BF when
                                // firstMonth is -1, as for credit notes. An empty InvoiceToDate
                                // (no PO end) skips this. For example, a 12-month PO of 1000 at
                                // 83.33 places 999.96, and the 0.04 leftover joins the first
                                // income column, making it 83.37.
                                if (newIReport.InvoiceToDate != "")
                                {
                                    if (System.Convert.ToDateTime(newIReport.InvoiceToDate) < iToDate[23])
                                    {
                                        // Case n adds to column n + 1, as in the credit branch.
                                        // Case 24, where Future was the first income column,
                                        // leaves both CFs as they are until the recomputation that
                                        // follows.
                                        switch (firstMonth)
                                        {
                                            case -1:
                                                newIReport.CreditValueBF = newIReport.CreditValueBF + newIReport.CreditValueCF;
                                                newIReport.InvoiceValueBF = newIReport.InvoiceValueBF + newIReport.InvoiceValueCF;
                                                break;
                                            case 0:
                                                // On an invoice row CreditValueCF is 0, so only the
                                                // invoice side actually moves.
                                                newIReport.CreditValue1 = newIReport.CreditValue1 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue1 = newIReport.InvoiceValue1 + newIReport.InvoiceValueCF;
                                                break;
                                            case 1:
                                                newIReport.CreditValue2 = newIReport.CreditValue2 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue2 = newIReport.InvoiceValue2 + newIReport.InvoiceValueCF;
                                                break;
                                            case 2:
                                                newIReport.CreditValue3 = newIReport.CreditValue3 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue3 = newIReport.InvoiceValue3 + newIReport.InvoiceValueCF;
                                                break;
                                            case 3:
                                                newIReport.CreditValue4 = newIReport.CreditValue4 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue4 = newIReport.InvoiceValue4 + newIReport.InvoiceValueCF;
                                                break;
                                            case 4:
                                                newIReport.CreditValue5 = newIReport.CreditValue5 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue5 = newIReport.InvoiceValue5 + newIReport.InvoiceValueCF;
                                                break;
                                            case 5:
                                                newIReport.CreditValue6 = newIReport.CreditValue6 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue6 = newIReport.InvoiceValue6 + newIReport.InvoiceValueCF;
                                                break;
                                            case 6:
                                                newIReport.CreditValue7 = newIReport.CreditValue7 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue7 = newIReport.InvoiceValue7 + newIReport.InvoiceValueCF;
                                                break;
                                            case 7:
                                                newIReport.CreditValue8 = newIReport.CreditValue8 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue8 = newIReport.InvoiceValue8 + newIReport.InvoiceValueCF;
                                                break;
                                            case 8:
                                                newIReport.CreditValue9 = newIReport.CreditValue9 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue9 = newIReport.InvoiceValue9 + newIReport.InvoiceValueCF;
                                                break;
                                            case 9:
                                                newIReport.CreditValue10 = newIReport.CreditValue10 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue10 = newIReport.InvoiceValue10 + newIReport.InvoiceValueCF;
                                                break;
                                            case 10:
                                                newIReport.CreditValue11 = newIReport.CreditValue11 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue11 = newIReport.InvoiceValue11 + newIReport.InvoiceValueCF;
                                                break;
                                            case 11:
                                                newIReport.CreditValue12 = newIReport.CreditValue12 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue12 = newIReport.InvoiceValue12 + newIReport.InvoiceValueCF;
                                                break;
                                            case 12:
                                                newIReport.CreditValue13 = newIReport.CreditValue13 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue13 = newIReport.InvoiceValue13 + newIReport.InvoiceValueCF;
                                                break;
                                            case 13:
                                                newIReport.CreditValue14 = newIReport.CreditValue14 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue14 = newIReport.InvoiceValue14 + newIReport.InvoiceValueCF;
                                                break;
                                            case 14:
                                                newIReport.CreditValue15 = newIReport.CreditValue15 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue15 = newIReport.InvoiceValue15 + newIReport.InvoiceValueCF;
                                                break;
                                            case 15:
                                                newIReport.CreditValue16 = newIReport.CreditValue16 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue16 = newIReport.InvoiceValue16 + newIReport.InvoiceValueCF;
                                                break;
                                            case 16:
                                                newIReport.CreditValue17 = newIReport.CreditValue17 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue17 = newIReport.InvoiceValue17 + newIReport.InvoiceValueCF;
                                                break;
                                            case 17:
                                                newIReport.CreditValue18 = newIReport.CreditValue18 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue18 = newIReport.InvoiceValue18 + newIReport.InvoiceValueCF;
                                                break;
                                            case 18:
                                                newIReport.CreditValue19 = newIReport.CreditValue19 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue19 = newIReport.InvoiceValue19 + newIReport.InvoiceValueCF;
                                                break;
                                            case 19:
                                                newIReport.CreditValue20 = newIReport.CreditValue20 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue20 = newIReport.InvoiceValue20 + newIReport.InvoiceValueCF;
                                                break;
                                            case 20:
                                                newIReport.CreditValue21 = newIReport.CreditValue21 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue21 = newIReport.InvoiceValue21 + newIReport.InvoiceValueCF;
                                                break;
                                            case 21:
                                                newIReport.CreditValue22 = newIReport.CreditValue22 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue22 = newIReport.InvoiceValue22 + newIReport.InvoiceValueCF;
                                                break;
                                            case 22:
                                                newIReport.CreditValue23 = newIReport.CreditValue23 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue23 = newIReport.InvoiceValue23 + newIReport.InvoiceValueCF;
                                                break;
                                            case 23:
                                                newIReport.CreditValue24 = newIReport.CreditValue24 + newIReport.CreditValueCF;
                                                newIReport.InvoiceValue24 = newIReport.InvoiceValue24 + newIReport.InvoiceValueCF;
                                                break;
                                            case 24:
                                                break;
                                        }
                                        // Recomputed after the fold as in the credit branch. There
                                        // are no credit amounts on an invoice row, so
                                        // CreditValueCF comes out 0.
                                        newIReport.InvoiceValueCF = 0;
                                        newIReport.CreditValueCF = 0;
                                        // In the 0.04 example, the invoice remainder taken after
                                        // the fold is about zero, so InvoiceValueCF becomes 0 once
                                        // rounded.
                                        cvalue = newIReport.CreditValueTotal - (newIReport.CreditValue1 + newIReport.CreditValue2 + newIReport.CreditValue3 + newIReport.CreditValue4 + newIReport.CreditValue5 + newIReport.CreditValue6 + newIReport.CreditValue7 + newIReport.CreditValue8 + newIReport.CreditValue9 + newIReport.CreditValue10 + newIReport.CreditValue11 + newIReport.CreditValue12 + newIReport.CreditValue13 + newIReport.CreditValue14 + newIReport.CreditValue15 + newIReport.CreditValue16 + newIReport.CreditValue17 + newIReport.CreditValue18 + newIReport.CreditValue19 + newIReport.CreditValue20 + newIReport.CreditValue21 + newIReport.CreditValue22 + newIReport.CreditValue23 + newIReport.CreditValue24 + newIReport.CreditValueBF);
                                        if (cvalue < 0)
                                        {
                                            newIReport.CreditValueCF = System.Math.Round(cvalue, 2);
                                        }
                                        else
                                        {
                                            newIReport.CreditValueCF = 0;
                                        }
                                        cvalue = 0;
                                        cvalue = newIReport.InvoiceValueTotal - (newIReport.InvoiceValue1 + newIReport.InvoiceValue2 + newIReport.InvoiceValue3 + newIReport.InvoiceValue4 + newIReport.InvoiceValue5 + newIReport.InvoiceValue6 + newIReport.InvoiceValue7 + newIReport.InvoiceValue8 + newIReport.InvoiceValue9 + newIReport.InvoiceValue10 + newIReport.InvoiceValue11 + newIReport.InvoiceValue12 + newIReport.InvoiceValue13 + newIReport.InvoiceValue14 + newIReport.InvoiceValue15 + newIReport.InvoiceValue16 + newIReport.InvoiceValue17 + newIReport.InvoiceValue18 + newIReport.InvoiceValue19 + newIReport.InvoiceValue20 + newIReport.InvoiceValue21 + newIReport.InvoiceValue22 + newIReport.InvoiceValue23 + newIReport.InvoiceValue24 + newIReport.InvoiceValueBF);
                                        if (cvalue > 0)
                                        {
                                            newIReport.InvoiceValueCF = System.Math.Round(cvalue, 2, MidpointRounding.AwayFromZero);
                                        }
                                        else
                                        {
                                            newIReport.InvoiceValueCF = 0;
                                        }
                                    }
                                }
                            }
                            // Arrears relocation for invoices. When an invoice is dated in a later
                            // calendar month than its PO start, BF and every column before the
                            // window containing the invoice date are gathered into that window's
                            // column. Amounts for earlier months are then shown in the month the
                            // invoice was raised.
                            if (newIReport.TransactionType != "Credit Note")
                            {
                                // Requires a PO start (a non-empty InvoiceFromDate) and an invoice
                                // date after it in a different month or year. An invoice dated in
                                // the same calendar month as the PO start keeps its schedule. Both
                                // strings are parsed back in the current culture.
                                if (newIReport.InvoiceFromDate != "" && System.Convert.ToDateTime(newIReport.InvoiceDate) > System.Convert.ToDateTime(newIReport.InvoiceFromDate) && !(System.Convert.ToDateTime(newIReport.InvoiceDate).Month == System.Convert.ToDateTime(newIReport.InvoiceFromDate).Month && System.Convert.ToDateTime(newIReport.InvoiceFromDate).Year == System.Convert.ToDateTime(newIReport.InvoiceDate).Year))
                                {
                                    baseNetAmount = 0;
                                    // Searches windows 0 to 24 for the one holding the invoice
                                    // date. The windows do not overlap, so at most one matches.
                                    // The first two checks end the search when the date lies
                                    // before or after all the monthly windows.
                                    for (int month = 0; month < 25; month++)
                                    {
                                        // An invoice dated before window 0 puts the whole total in
                                        // BF and clears every month and CF. This check and the
                                        // next do not depend on month, so they can only act on the
                                        // first pass.
                                        if (System.Convert.ToDateTime(newIReport.InvoiceDate) < iFromDate[0])
                                        {
                                            newIReport.InvoiceValueBF = newIReport.InvoiceValueTotal;
                                            newIReport.InvoiceValue1 = 0;
                                            newIReport.InvoiceValue2 = 0;
                                            newIReport.InvoiceValue3 = 0;
                                            newIReport.InvoiceValue4 = 0;
                                            newIReport.InvoiceValue5 = 0;
                                            newIReport.InvoiceValue6 = 0;
                                            newIReport.InvoiceValue7 = 0;
                                            newIReport.InvoiceValue8 = 0;
                                            newIReport.InvoiceValue9 = 0;
                                            newIReport.InvoiceValue10 = 0;
                                            newIReport.InvoiceValue11 = 0;
                                            newIReport.InvoiceValue12 = 0;
                                            newIReport.InvoiceValue13 = 0;
                                            newIReport.InvoiceValue14 = 0;
                                            newIReport.InvoiceValue15 = 0;
                                            newIReport.InvoiceValue16 = 0;
                                            newIReport.InvoiceValue17 = 0;
                                            newIReport.InvoiceValue18 = 0;
                                            newIReport.InvoiceValue19 = 0;
                                            newIReport.InvoiceValue20 = 0;
                                            newIReport.InvoiceValue21 = 0;
                                            newIReport.InvoiceValue22 = 0;
                                            newIReport.InvoiceValue23 = 0;
                                            newIReport.InvoiceValue24 = 0;
                                            newIReport.InvoiceValueCF = 0;
                                            break;
                                        }

                                        // An invoice dated after window 23 ends puts the whole
                                        // total in CF and clears every month and BF.
                                        if (System.Convert.ToDateTime(newIReport.InvoiceDate) > iToDate[23])
                                        {
                                            newIReport.InvoiceValueCF = newIReport.InvoiceValueTotal;
                                            newIReport.InvoiceValue1 = 0;
                                            newIReport.InvoiceValue2 = 0;
                                            newIReport.InvoiceValue3 = 0;
                                            newIReport.InvoiceValue4 = 0;
                                            newIReport.InvoiceValue5 = 0;
                                            newIReport.InvoiceValue6 = 0;
                                            newIReport.InvoiceValue7 = 0;
                                            newIReport.InvoiceValue8 = 0;
                                            newIReport.InvoiceValue9 = 0;
                                            newIReport.InvoiceValue10 = 0;
                                            newIReport.InvoiceValue11 = 0;
                                            newIReport.InvoiceValue12 = 0;
                                            newIReport.InvoiceValue13 = 0;
                                            newIReport.InvoiceValue14 = 0;
                                            newIReport.InvoiceValue15 = 0;
                                            newIReport.InvoiceValue16 = 0;
                                            newIReport.InvoiceValue17 = 0;
                                            newIReport.InvoiceValue18 = 0;
                                            newIReport.InvoiceValue19 = 0;
                                            newIReport.InvoiceValue20 = 0;
                                            newIReport.InvoiceValue21 = 0;
                                            newIReport.InvoiceValue22 = 0;
                                            newIReport.InvoiceValue23 = 0;
                                            newIReport.InvoiceValue24 = 0;
                                            newIReport.InvoiceValueBF = 0;
                                            break;
                                        }
                                        // The window holding the invoice date absorbs BF and all
                                        // earlier columns, which are then cleared; later columns
                                        // stay as they are. For example, with the PO start in
                                        // window 2, the invoice dated in window 5 and 100 a month,
                                        // InvoiceValue3 to InvoiceValue6 hold 100 each. Afterwards
                                        // InvoiceValue6 is 400 and InvoiceValue3 to InvoiceValue5
                                        // are 0.
                                        if (System.Convert.ToDateTime(newIReport.InvoiceDate) >= iFromDate[month] && System.Convert.ToDateTime(newIReport.InvoiceDate) <= iToDate[month])
                                        {
                                            // Case n gathers into column n + 1, because the
                                            // InvoiceValue names count from 1, and clears BF and
                                            // columns 1 to n.
                                            switch (month)
                                            {
                                                case -1:
                                                    newIReport.InvoiceValueBF = newIReport.InvoiceValueTotal;
                                                    break;
                                                // Window 0 has no earlier column, so only BF moves
                                                // in.
                                                case 0:
                                                    newIReport.InvoiceValue1 = newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    break;
                                                case 1:
                                                    // Window 1 gathers column 1 and BF into column 2;
                                                    // each further case repeats the pattern with one
                                                    // more earlier column.
                                                    newIReport.InvoiceValue2 = newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    break;
                                                case 2:
                                                    newIReport.InvoiceValue3 = newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    break;
                                                case 3:
                                                    newIReport.InvoiceValue4 = newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    break;
                                                case 4:
                                                    newIReport.InvoiceValue5 = newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    break;
                                                case 5:
                                                    newIReport.InvoiceValue6 = newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    break;
                                                case 6:
                                                    newIReport.InvoiceValue7 = newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    break;
                                                case 7:
                                                    newIReport.InvoiceValue8 = newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    break;
                                                case 8:
                                                    newIReport.InvoiceValue9 = newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    break;
                                                case 9:
                                                    newIReport.InvoiceValue10 = newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    break;
                                                case 10:
                                                    newIReport.InvoiceValue11 = newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    break;
                                                case 11:
                                                    newIReport.InvoiceValue12 = newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    break;
                                                case 12:
                                                    newIReport.InvoiceValue13 = newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    break;
                                                case 13:
                                                    newIReport.InvoiceValue14 = newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    break;
                                                case 14:
                                                    newIReport.InvoiceValue15 = newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    break;
                                                case 15:
                                                    newIReport.InvoiceValue16 = newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    break;
                                                case 16:
                                                    newIReport.InvoiceValue17 = newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    break;
                                                case 17:
                                                    newIReport.InvoiceValue18 = newIReport.InvoiceValue18 + newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    newIReport.InvoiceValue17 = 0;
                                                    break;
                                                case 18:
                                                    newIReport.InvoiceValue19 = newIReport.InvoiceValue19 + newIReport.InvoiceValue18 + newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    newIReport.InvoiceValue17 = 0;
                                                    newIReport.InvoiceValue18 = 0;
                                                    break;
                                                case 19:
                                                    newIReport.InvoiceValue20 = newIReport.InvoiceValue20 + newIReport.InvoiceValue19 + newIReport.InvoiceValue18 + newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    newIReport.InvoiceValue17 = 0;
                                                    newIReport.InvoiceValue18 = 0;
                                                    newIReport.InvoiceValue19 = 0;
                                                    break;
                                                case 20:
                                                    newIReport.InvoiceValue21 = newIReport.InvoiceValue21 + newIReport.InvoiceValue20 + newIReport.InvoiceValue19 + newIReport.InvoiceValue18 + newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    newIReport.InvoiceValue17 = 0;
                                                    newIReport.InvoiceValue18 = 0;
                                                    newIReport.InvoiceValue19 = 0;
                                                    newIReport.InvoiceValue20 = 0;
                                                    break;
                                                case 21:
                                                    newIReport.InvoiceValue22 = newIReport.InvoiceValue22 + newIReport.InvoiceValue21 + newIReport.InvoiceValue20 + newIReport.InvoiceValue19 + newIReport.InvoiceValue18 + newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    newIReport.InvoiceValue17 = 0;
                                                    newIReport.InvoiceValue18 = 0;
                                                    newIReport.InvoiceValue19 = 0;
                                                    newIReport.InvoiceValue20 = 0;
                                                    newIReport.InvoiceValue21 = 0;
                                                    break;
                                                case 22:
                                                    newIReport.InvoiceValue23 = newIReport.InvoiceValue23 + newIReport.InvoiceValue22 + newIReport.InvoiceValue21 + newIReport.InvoiceValue20 + newIReport.InvoiceValue19 + newIReport.InvoiceValue18 + newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    newIReport.InvoiceValue17 = 0;
                                                    newIReport.InvoiceValue18 = 0;
                                                    newIReport.InvoiceValue19 = 0;
                                                    newIReport.InvoiceValue20 = 0;
                                                    newIReport.InvoiceValue21 = 0;
                                                    newIReport.InvoiceValue22 = 0;
                                                    break;
                                                case 23:
                                                    newIReport.InvoiceValue24 = newIReport.InvoiceValue24 + newIReport.InvoiceValue23 + newIReport.InvoiceValue22 + newIReport.InvoiceValue21 + newIReport.InvoiceValue20 + newIReport.InvoiceValue19 + newIReport.InvoiceValue18 + newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    newIReport.InvoiceValue17 = 0;
                                                    newIReport.InvoiceValue18 = 0;
                                                    newIReport.InvoiceValue19 = 0;
                                                    newIReport.InvoiceValue20 = 0;
                                                    newIReport.InvoiceValue21 = 0;
                                                    newIReport.InvoiceValue22 = 0;
                                                    newIReport.InvoiceValue23 = 0;
                                                    break;
                                                case 24:
                                                    newIReport.InvoiceValueCF = newIReport.InvoiceValueCF + newIReport.InvoiceValue23 + newIReport.InvoiceValue22 + newIReport.InvoiceValue21 + newIReport.InvoiceValue20 + newIReport.InvoiceValue19 + newIReport.InvoiceValue18 + newIReport.InvoiceValue17 + newIReport.InvoiceValue16 + newIReport.InvoiceValue15 + newIReport.InvoiceValue14 + newIReport.InvoiceValue13 + newIReport.InvoiceValue12 + newIReport.InvoiceValue11 + newIReport.InvoiceValue10 + newIReport.InvoiceValue9 + newIReport.InvoiceValue8 + newIReport.InvoiceValue7 + newIReport.InvoiceValue6 + newIReport.InvoiceValue5 + newIReport.InvoiceValue4 + newIReport.InvoiceValue3 + newIReport.InvoiceValue2 + newIReport.InvoiceValue1 + newIReport.InvoiceValueBF;
                                                    newIReport.InvoiceValueBF = 0;
                                                    newIReport.InvoiceValue1 = 0;
                                                    newIReport.InvoiceValue2 = 0;
                                                    newIReport.InvoiceValue3 = 0;
                                                    newIReport.InvoiceValue4 = 0;
                                                    newIReport.InvoiceValue5 = 0;
                                                    newIReport.InvoiceValue6 = 0;
                                                    newIReport.InvoiceValue7 = 0;
                                                    newIReport.InvoiceValue8 = 0;
                                                    newIReport.InvoiceValue9 = 0;
                                                    newIReport.InvoiceValue10 = 0;
                                                    newIReport.InvoiceValue11 = 0;
                                                    newIReport.InvoiceValue12 = 0;
                                                    newIReport.InvoiceValue13 = 0;
                                                    newIReport.InvoiceValue14 = 0;
                                                    newIReport.InvoiceValue15 = 0;
                                                    newIReport.InvoiceValue16 = 0;
                                                    newIReport.InvoiceValue17 = 0;
                                                    newIReport.InvoiceValue18 = 0;
                                                    newIReport.InvoiceValue19 = 0;
                                                    newIReport.InvoiceValue20 = 0;
                                                    newIReport.InvoiceValue21 = 0;
                                                    newIReport.InvoiceValue22 = 0;
                                                    newIReport.InvoiceValue23 = 0;
                                                    newIReport.InvoiceValue24 = 0;
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Same relocation for credit notes, keyed on the credit start.
                                // When the credit note is dated in a later calendar month than
                                // CreditFromDate, BF and earlier credit columns are gathered into
                                // the column of the window holding the credit note's date.
                                // InvoiceDate holds that date on credit rows, and an empty
                                // CreditFromDate skips the step.
                                if (!string.IsNullOrEmpty(newIReport.CreditFromDate) && System.Convert.ToDateTime(newIReport.InvoiceDate) > System.Convert.ToDateTime(newIReport.CreditFromDate) && !(System.Convert.ToDateTime(newIReport.InvoiceDate).Month == System.Convert.ToDateTime(newIReport.CreditFromDate).Month && System.Convert.ToDateTime(newIReport.CreditFromDate).Year == System.Convert.ToDateTime(newIReport.InvoiceDate).Year))
                                {
                                    baseNetAmount = 0;
                                    for (int month = 0; month < 24; month++)
                                    {
                                        // A credit note dated before window 0 moves the whole
                                        // credit to BF and clears the months and CF. This check
                                        // and the next can only act on the first pass.
                                        if (System.Convert.ToDateTime(newIReport.InvoiceDate) < iFromDate[0])
                                        {
                                            newIReport.CreditValueBF = newIReport.CreditValueTotal;
                                            newIReport.CreditValue1 = 0;
                                            newIReport.CreditValue2 = 0;
                                            newIReport.CreditValue3 = 0;
                                            newIReport.CreditValue4 = 0;
                                            newIReport.CreditValue5 = 0;
                                            newIReport.CreditValue6 = 0;
                                            newIReport.CreditValue7 = 0;
                                            newIReport.CreditValue8 = 0;
                                            newIReport.CreditValue9 = 0;
                                            newIReport.CreditValue10 = 0;
                                            newIReport.CreditValue11 = 0;
                                            newIReport.CreditValue12 = 0;
                                            newIReport.CreditValue13 = 0;
                                            newIReport.CreditValue14 = 0;
                                            newIReport.CreditValue15 = 0;
                                            newIReport.CreditValue16 = 0;
                                            newIReport.CreditValue17 = 0;
                                            newIReport.CreditValue18 = 0;
                                            newIReport.CreditValue19 = 0;
                                            newIReport.CreditValue20 = 0;
                                            newIReport.CreditValue21 = 0;
                                            newIReport.CreditValue22 = 0;
                                            newIReport.CreditValue23 = 0;
                                            newIReport.CreditValue24 = 0;
                                            newIReport.CreditValueCF = 0;
                                            break;
                                        }

                                        // A credit note dated after window 23 ends moves the whole
                                        // credit to CF and clears the months and BF.
                                        if (System.Convert.ToDateTime(newIReport.InvoiceDate) > iToDate[23])
                                        {
                                            newIReport.CreditValueCF = newIReport.CreditValueTotal;
                                            newIReport.CreditValue1 = 0;
                                            newIReport.CreditValue2 = 0;
                                            newIReport.CreditValue3 = 0;
                                            newIReport.CreditValue4 = 0;
                                            newIReport.CreditValue5 = 0;
                                            newIReport.CreditValue6 = 0;
                                            newIReport.CreditValue7 = 0;
                                            newIReport.CreditValue8 = 0;
                                            newIReport.CreditValue9 = 0;
                                            newIReport.CreditValue10 = 0;
                                            newIReport.CreditValue11 = 0;
                                            newIReport.CreditValue12 = 0;
                                            newIReport.CreditValue13 = 0;
                                            newIReport.CreditValue14 = 0;
                                            newIReport.CreditValue15 = 0;
                                            newIReport.CreditValue16 = 0;
                                            newIReport.CreditValue17 = 0;
                                            newIReport.CreditValue18 = 0;
                                            newIReport.CreditValue19 = 0;
                                            newIReport.CreditValue20 = 0;
                                            newIReport.CreditValue21 = 0;
                                            newIReport.CreditValue22 = 0;
                                            newIReport.CreditValue23 = 0;
                                            newIReport.CreditValue24 = 0;
                                            newIReport.CreditValueBF = 0;
                                            break;
                                        }
                                        // Case n gathers into column n + 1. For example, a -300
                                        // credit starting in window 1 at -100 a month and dated in
                                        // window 3 has CreditValue2 to CreditValue4 at -100 each.
                                        // Afterwards CreditValue4 is -300, and CreditValue2 and
                                        // CreditValue3 are 0.
                                        if (System.Convert.ToDateTime(newIReport.InvoiceDate) >= iFromDate[month] && System.Convert.ToDateTime(newIReport.InvoiceDate) <= iToDate[month])
                                        {
                                            switch (month)
                                            {
                                                case -1:
                                                    newIReport.CreditValueBF = newIReport.CreditValueTotal;
                                                    break;
                                                case 0:
                                                    newIReport.CreditValue1 = newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    break;
                                                case 1:
                                                    newIReport.CreditValue2 = newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    break;
                                                case 2:
                                                    newIReport.CreditValue3 = newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    break;
                                                case 3:
                                                    newIReport.CreditValue4 = newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    break;
                                                case 4:
                                                    newIReport.CreditValue5 = newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    break;
                                                case 5:
                                                    newIReport.CreditValue6 = newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    break;
                                                case 6:
                                                    newIReport.CreditValue7 = newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    break;
                                                case 7:
                                                    newIReport.CreditValue8 = newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    break;
                                                case 8:
                                                    newIReport.CreditValue9 = newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    break;
                                                case 9:
                                                    newIReport.CreditValue10 = newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    break;
                                                case 10:
                                                    newIReport.CreditValue11 = newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    break;
                                                case 11:
                                                    newIReport.CreditValue12 = newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    break;
                                                case 12:
                                                    newIReport.CreditValue13 = newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    break;
                                                case 13:
                                                    newIReport.CreditValue14 = newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    break;
                                                case 14:
                                                    newIReport.CreditValue15 = newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    break;
                                                case 15:
                                                    newIReport.CreditValue16 = newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    break;
                                                case 16:
                                                    newIReport.CreditValue17 = newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    break;
                                                case 17:
                                                    newIReport.CreditValue18 = newIReport.CreditValue18 + newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    newIReport.CreditValue17 = 0;
                                                    break;
                                                case 18:
                                                    newIReport.CreditValue19 = newIReport.CreditValue19 + newIReport.CreditValue18 + newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    newIReport.CreditValue17 = 0;
                                                    newIReport.CreditValue18 = 0;
                                                    break;
                                                case 19:
                                                    newIReport.CreditValue20 = newIReport.CreditValue20 + newIReport.CreditValue19 + newIReport.CreditValue18 + newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    newIReport.CreditValue17 = 0;
                                                    newIReport.CreditValue18 = 0;
                                                    newIReport.CreditValue19 = 0;
                                                    break;
                                                case 20:
                                                    newIReport.CreditValue21 = newIReport.CreditValue21 + newIReport.CreditValue20 + newIReport.CreditValue19 + newIReport.CreditValue18 + newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    newIReport.CreditValue17 = 0;
                                                    newIReport.CreditValue18 = 0;
                                                    newIReport.CreditValue19 = 0;
                                                    newIReport.CreditValue20 = 0;
                                                    break;
                                                case 21:
                                                    newIReport.CreditValue22 = newIReport.CreditValue22 + newIReport.CreditValue21 + newIReport.CreditValue20 + newIReport.CreditValue19 + newIReport.CreditValue18 + newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    newIReport.CreditValue17 = 0;
                                                    newIReport.CreditValue18 = 0;
                                                    newIReport.CreditValue19 = 0;
                                                    newIReport.CreditValue20 = 0;
                                                    newIReport.CreditValue21 = 0;
                                                    break;
                                                case 22:
                                                    newIReport.CreditValue23 = newIReport.CreditValue23 + newIReport.CreditValue22 + newIReport.CreditValue21 + newIReport.CreditValue20 + newIReport.CreditValue19 + newIReport.CreditValue18 + newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    newIReport.CreditValue17 = 0;
                                                    newIReport.CreditValue18 = 0;
                                                    newIReport.CreditValue19 = 0;
                                                    newIReport.CreditValue20 = 0;
                                                    newIReport.CreditValue21 = 0;
                                                    newIReport.CreditValue22 = 0;
                                                    break;
                                                case 23:
                                                    newIReport.CreditValue24 = newIReport.CreditValue24 + newIReport.CreditValue23 + newIReport.CreditValue22 + newIReport.CreditValue21 + newIReport.CreditValue20 + newIReport.CreditValue19 + newIReport.CreditValue18 + newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    newIReport.CreditValue17 = 0;
                                                    newIReport.CreditValue18 = 0;
                                                    newIReport.CreditValue19 = 0;
                                                    newIReport.CreditValue20 = 0;
                                                    newIReport.CreditValue21 = 0;
                                                    newIReport.CreditValue22 = 0;
                                                    newIReport.CreditValue23 = 0;
                                                    break;
                                                case 24:
                                                    newIReport.CreditValueCF = newIReport.CreditValueCF + newIReport.CreditValue23 + newIReport.CreditValue22 + newIReport.CreditValue21 + newIReport.CreditValue20 + newIReport.CreditValue19 + newIReport.CreditValue18 + newIReport.CreditValue17 + newIReport.CreditValue16 + newIReport.CreditValue15 + newIReport.CreditValue14 + newIReport.CreditValue13 + newIReport.CreditValue12 + newIReport.CreditValue11 + newIReport.CreditValue10 + newIReport.CreditValue9 + newIReport.CreditValue8 + newIReport.CreditValue7 + newIReport.CreditValue6 + newIReport.CreditValue5 + newIReport.CreditValue4 + newIReport.CreditValue3 + newIReport.CreditValue2 + newIReport.CreditValue1 + newIReport.CreditValueBF;
                                                    newIReport.CreditValueBF = 0;
                                                    newIReport.CreditValue1 = 0;
                                                    newIReport.CreditValue2 = 0;
                                                    newIReport.CreditValue3 = 0;
                                                    newIReport.CreditValue4 = 0;
                                                    newIReport.CreditValue5 = 0;
                                                    newIReport.CreditValue6 = 0;
                                                    newIReport.CreditValue7 = 0;
                                                    newIReport.CreditValue8 = 0;
                                                    newIReport.CreditValue9 = 0;
                                                    newIReport.CreditValue10 = 0;
                                                    newIReport.CreditValue11 = 0;
                                                    newIReport.CreditValue12 = 0;
                                                    newIReport.CreditValue13 = 0;
                                                    newIReport.CreditValue14 = 0;
                                                    newIReport.CreditValue15 = 0;
                                                    newIReport.CreditValue16 = 0;
                                                    newIReport.CreditValue17 = 0;
                                                    newIReport.CreditValue18 = 0;
                                                    newIReport.CreditValue19 = 0;
                                                    newIReport.CreditValue20 = 0;
                                                    newIReport.CreditValue21 = 0;
                                                    newIReport.CreditValue22 = 0;
                                                    newIReport.CreditValue23 = 0;
                                                    newIReport.CreditValue24 = 0;
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            // These final values replace every CF set above. Each CF is its side's
                            // total minus BF and its 24 columns, with no rounding and no sign
                            // test, so BF, the months and CF add up to the total. For example, a
                            // 1200 invoice with 400 placed and no BF gets InvoiceValueCF 800,
                            // whatever the earlier steps left in CF.
                            newIReport.CreditValueCF = newIReport.CreditValueTotal - (newIReport.CreditValue1 + newIReport.CreditValue2 + newIReport.CreditValue3 + newIReport.CreditValue4 + newIReport.CreditValue5 + newIReport.CreditValue6 + newIReport.CreditValue7 + newIReport.CreditValue8 + newIReport.CreditValue9 + newIReport.CreditValue10 + newIReport.CreditValue11 + newIReport.CreditValue12 + newIReport.CreditValue13 + newIReport.CreditValue14 + newIReport.CreditValue15 + newIReport.CreditValue16 + newIReport.CreditValue17 + newIReport.CreditValue18 + newIReport.CreditValue19 + newIReport.CreditValue20 + newIReport.CreditValue21 + newIReport.CreditValue22 + newIReport.CreditValue23 + newIReport.CreditValue24 + newIReport.CreditValueBF);
                            // The invoice side is handled the same way, so any remainder left by
                            // the monthly cap, the fold or the relocation steps ends up here.
                            newIReport.InvoiceValueCF = newIReport.InvoiceValueTotal - (newIReport.InvoiceValue1 + newIReport.InvoiceValue2 + newIReport.InvoiceValue3 + newIReport.InvoiceValue4 + newIReport.InvoiceValue5 + newIReport.InvoiceValue6 + newIReport.InvoiceValue7 + newIReport.InvoiceValue8 + newIReport.InvoiceValue9 + newIReport.InvoiceValue10 + newIReport.InvoiceValue11 + newIReport.InvoiceValue12 + newIReport.InvoiceValue13 + newIReport.InvoiceValue14 + newIReport.InvoiceValue15 + newIReport.InvoiceValue16 + newIReport.InvoiceValue17 + newIReport.InvoiceValue18 + newIReport.InvoiceValue19 + newIReport.InvoiceValue20 + newIReport.InvoiceValue21 + newIReport.InvoiceValue22 + newIReport.InvoiceValue23 + newIReport.InvoiceValue24 + newIReport.InvoiceValueBF);
                            // The finished row is appended, one per detail line, in the order of
                            // the query results and their detail collections.
                            reportList.Add(newIReport);
                        }
                        // The progress text shows the document's number, and the bar advances once
                        // per header, after all of its lines have been added.
                        window.ProgressText = "Invoice Number " + iMst.InvoiceNo;
                        window.Progress += progressPercentageStep;
                    }
            }
            // Closed after the database context is disposed; the enclosing using block then
            // disposes the progress window.
            window.Close();
            }
    }
}
}
