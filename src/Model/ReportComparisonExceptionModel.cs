/*
 * Reads invoice rows for two chosen years and pivots them into one row per account, template
 * number and year. Each row has twelve monthly columns for each of four values: the latest invoice
 * date, the summed gross amount, a pending marker and a flag marker.
 * PopulateComparisonExceptionRecords builds the SQL as one string, runs it through
 * Database.SqlQuery and stores the mapped reportComparisonExceptionRecord rows in a private
 * collection. comparisonExceptionRecords only returns that collection, so it is null until the
 * method has run. Each call swaps in a new collection instance instead of changing the old one, so
 * a view bound to the earlier instance keeps the earlier rows.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Owns the result collection; callers fill it with PopulateComparisonExceptionRecords and then
    /// read the property.
    /// </summary>
    public class reportComparisonExceptionModel
    {
        /// <summary>
        /// Null until the first populate call, then replaced, not edited in place, on each call.
        /// </summary>
        private ObservableCollection<reportComparisonExceptionRecord> _comparisonExceptionRecords;
        /// <summary>
        /// Read-only and without change notification, so callers must read it again after each
        /// populate call to get the new instance.
        /// </summary>
        public ObservableCollection<reportComparisonExceptionRecord> comparisonExceptionRecords { get
            {
                return _comparisonExceptionRecords;
            } }


        /// <summary>
        /// Year1 and Year2 are the two years to compare, and their order does not affect the
        /// filter. Passing the same year twice yields rows for that year alone. An account and
        /// template with invoices in only one of the years gets a single row, not two.
        /// </summary>
        public void PopulateComparisonExceptionRecords(int Year1,int Year2)
        {
            RepeatBillingDB Context = DbHelper.GetDb();
            // The collection is replaced before the query runs, so if the query throws, the
            // property holds an empty collection rather than the previous results.
            _comparisonExceptionRecords = new ObservableCollection<reportComparisonExceptionRecord>();
            _comparisonExceptionRecords.Clear();
            string sql = "";
            sql += "SELECT ";
            sql += " postedinvoicemsts.accountid As CustomerRef,";
            sql += " PostedInvoiceMsts.TempNumber as TemplateNo,";
            sql += " YEAR(postedinvoicemsts.invoice_date) as Year, ";
            // For each month, max over the case expression keeps the latest invoice date of that
            // month in the group, and every other month falls to the else branch. Example:
            // invoices dated 3 and 20 January give BillingJanuaryDate 20 January.
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 1 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingJanuaryDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 2 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingFebruaryDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 3 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingMarchDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 4 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingAprilDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 5 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingMayDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 6 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingJuneDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 7 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingJulyDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 8 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingAugustDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 9 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingSeptemberDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 10 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingOctoberDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 11 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingNovemberDate, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 12 then PostedInvoiceMsts.INVOICE_DATE else '' end) as BillingDecemberDate, ";

            // Sums gross over every invoice of that month in the group, giving 0 when there is
            // none. Example: two January invoices of 100 and 50 give BillingJanuaryValue 150.
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 1 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingJanuaryValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 2 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingFebruaryValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 3 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingMarchValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 4 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingAprilValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 5 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingMayValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 6 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingJuneValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 7 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingJulyValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 8 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingAugustValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 9 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingSeptemberValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 10 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingOctoberValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 11 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingNovemberValue, ";
            sql += " sum(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 12 then PostedInvoiceMsts.INVOICE_GROSS else 0 end) as BillingDecemberValue, ";

            // max of 'Pending Invoice' and '' picks the text. The column therefore shows the
            // marker if any invoice of that month has POSTED = 0, even when the others are posted,
            // and '' otherwise.
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 1 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingJanuaryPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 2 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingFebruaryPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 3 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingMarchPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 4 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingAprilPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 5 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingMayPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 6 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingJunePosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 7 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingJulyPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 8 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingAugustPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 9 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingSeptemberPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 10 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingOctoberPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 11 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingNovemberPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 12 and PostedInvoiceMsts.POSTED = 0 then 'Pending Invoice' else '' end) as BillingDecemberPosted, ";

            // Same rule with Flaggedasposted = 1: one flagged invoice in the month is enough for
            // the marker text, otherwise the column is ''.
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 1 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingJanuaryFlaggedPosted , ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 2 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingFebruaryFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 3 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingMarchFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 4 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingAprilFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 5 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingMayFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 6 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingJuneFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 7 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingJulyFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 8 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingAugustFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 9 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingSeptemberFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 10 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingOctoberFlaggedPosted, ";
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 11 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingNovemberFlaggedPosted, ";
            // The last select column has no trailing comma, so a column added after it needs a
            // comma here before the FROM clause.
            sql += " max(case when MONTH(PostedInvoiceMsts.INVOICE_DATE) = 12 and PostedInvoiceMsts.Flaggedasposted = 1 then 'Not Updated To Sage' else '' end) as BillingDecemberFlaggedPosted ";
            // Both years are concatenated into the SQL as integers, and only invoices dated in one
            // of them are read.
            sql += " FROM PostedInvoiceMsts WHERE (year(postedinvoicemsts.invoice_date) = " + Year1 + " or year(postedinvoicemsts.invoice_date) =  " + Year2 + ") ";
            // Grouping by account, template and year makes each monthly aggregate cover one
            // account-template pair in one calendar year.
            sql += " GROUP BY postedinvoicemsts.accountid, PostedInvoiceMsts.TempNumber, YEAR(postedinvoicemsts.invoice_date) ";
            // Sorting by account and template first keeps the rows of both years for a pair
            // together, with the newer year first.
            sql += " ORDER BY postedinvoicemsts.accountid, PostedInvoiceMsts.tempnumber, YEAR(postedinvoicemsts.invoice_date) desc ";

            // SqlQuery maps each result column to the record property of the same name, which is
            // why every alias in the select matches a property of reportComparisonExceptionRecord.
            List<reportComparisonExceptionRecord> test = Context.Database.SqlQuery<reportComparisonExceptionRecord>(sql).ToList();
            // Wraps the materialised list in a new collection, replacing the empty one created
            // above.
            _comparisonExceptionRecords = new ObservableCollection<reportComparisonExceptionRecord>(test);
    }
    }
}
