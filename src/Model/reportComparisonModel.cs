/*
 * Runs one grouped SQL query over PostedInvoiceMsts that turns invoices into one row per account,
 * template number and calendar year, limited to two requested years. It exposes those rows as an
 * observable collection of reportComparisonRecord. For each month the query returns the latest
 * invoice date, the summed gross value and two status texts. Entity Framework then fills the
 * record properties whose names match the column aliases. PopulateComparisonRecords must run
 * before comparisonRecords is read, because the backing field starts null and is only assigned in
 * that method.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Holds only the result of the most recent load. Each call to PopulateComparisonRecords
    /// discards the previous collection instead of editing it.
    /// </summary>
    public class reportComparisonModel
    {
        /// <summary>
        /// Null until the first load. After a load it always refers to a non-null collection, which
        /// is empty if the query returned no rows or failed.
        /// </summary>
        private ObservableCollection<SOLVOVIO.Model.reportComparisonRecord> _comparisonRecords;

        /// <summary>
        /// Callers can only read this property, and it raises no change notification. Anything that
        /// kept the collection from an earlier load goes on seeing the old rows, so the property
        /// has to be read again after each load.
        /// </summary>
        public ObservableCollection<SOLVOVIO.Model.reportComparisonRecord> comparisonRecords
        {
            get { return _comparisonRecords; }
        }

        public void PopulateComparisonRecords (int Year1, int Year2)
        {

            RepeatBillingDB db = DbHelper.GetDb();

            // Replaces the old results before the query runs. If the query throws,
            // comparisonRecords is left as this empty collection and the previous load is lost.
            _comparisonRecords = new ObservableCollection<reportComparisonRecord> ();
            _comparisonRecords.Clear();


            // The statement text is built only from constant fragments. The two years reach it
            // solely as the parameters @p0 and @p1.
            string strSQL = "";

            strSQL += "SELECT ";


            // Every alias must equal a reportComparisonRecord property name, because SqlQuery<T>
            // maps result columns to properties by name, so a renamed alias no longer fills its
            // property. CustomerName is not selected anywhere in this list, so it is left unset in
            // these records.
            strSQL += " postedinvoicemsts.accountid As CustomerRef,";

            strSQL += " PostedInvoiceMsts.TempNumber as TemplateNo,";

            // One of the two requested years, because the WHERE clause admits no other.
            strSQL += " YEAR(postedinvoicemsts.invoice_date) as Year, ";


            // Each of the twelve date columns takes the max over the group's rows for its month,
            // while rows from other months yield '' as converted by the database. For example,
            // January invoices on the 3rd and the 20th give the 20th. Every row contributes a
            // value, so the column is not NULL for a group with rows; a month without invoices
            // holds the database's conversion of ''.
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 1 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingJanuaryDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 2 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingFebruaryDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 3 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingMarchDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 4 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingAprilDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 5 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingMayDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 6 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingJuneDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 7 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingJulyDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 8 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingAugustDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 9 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingSeptemberDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 10 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingOctoberDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 11 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingNovemberDate, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 12 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingDecemberDate, ";




            // Sums INVOICE_GROSS per month, and rows from other months add 0, so a month with no
            // invoices comes out as 0. For example, two March invoices of 120 and 30.5 in one
            // group give 150.5 in BillingMarchValue.
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 1 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingJanuaryValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 2 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingFebruaryValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 3 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingMarchValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 4 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingAprilValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 5 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingMayValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 6 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingJuneValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 7 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingJulyValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 8 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingAugustValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 9 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingSeptemberValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 10 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingOctoberValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 11 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingNovemberValue, ";
            strSQL += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 12 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingDecemberValue, ";



            // Uses max over strings, where 'Pending Invoice' sorts above ''. A single invoice with
            // POSTED = 0 in the month therefore marks the whole month: three posted invoices and
            // one unposted give 'Pending Invoice', while all posted or no invoices give ''.
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 1 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingJanuaryPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 2 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingFebruaryPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 3 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingMarchPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 4 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingAprilPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 5 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingMayPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 6 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingJunePosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 7 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingJulyPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 8 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingAugustPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 9 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingSeptemberPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 10 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingOctoberPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 11 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingNovemberPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 12 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingDecemberPosted, ";


            // Applies the same max rule to Flaggedasposted = 1 with the text 'Not Updated To
            // Sage'. This check is independent of the POSTED check, so one month can carry both
            // texts.
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 1 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingJanuaryFlaggedPosted , ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 2 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingFebruaryFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 3 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingMarchFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 4 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingAprilFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 5 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingMayFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 6 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingJuneFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 7 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingJulyFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 8 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingAugustFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 9 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingSeptemberFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 10 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingOctoberFlaggedPosted, ";
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 11 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingNovemberFlaggedPosted, ";
            // Has no trailing comma because it is the last select item before FROM.
            strSQL += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 12 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingDecemberFlaggedPosted ";



            // Keeps only invoices whose year equals either parameter. YEAR is applied to the
            // column in both comparisons.
            strSQL += " FROM PostedInvoiceMsts WHERE (year(postedinvoicemsts.invoice_date) = @p0 or year(postedinvoicemsts.invoice_date) =  @p1) ";
            // Lists every non-aggregated select column, giving one output row per account,
            // template and year. An account and template billed in both years therefore produces
            // two rows.
            strSQL += " GROUP BY postedinvoicemsts.accountid, PostedInvoiceMsts.TempNumber, YEAR(postedinvoicemsts.invoice_date) ";
            // Places those two rows next to each other with the later year first.
            strSQL += " ORDER BY postedinvoicemsts.accountid, PostedInvoiceMsts.tempnumber, YEAR(postedinvoicemsts.invoice_date) desc ";



            // Entity Framework binds the positional arguments to @p0 and @p1 in order. ToList runs
            // the query at once and materializes each row into a reportComparisonRecord.
            var list = db.Database.SqlQuery<reportComparisonRecord>(strSQL, Year1, Year2).ToList();

            // Wraps the list in a new collection, which replaces the empty one assigned before the
            // query.
            _comparisonRecords = new ObservableCollection<reportComparisonRecord>(list);

        }
    }
}
