/*
 * Carries one result row of the two-year comparison: customer reference, template number and year.
 * It then holds four groups of twelve monthly values: the latest invoice date, the summed gross
 * amount, a pending marker and a flag marker. Each property wraps a private field with a plain get
 * and set, without validation or change notification. Database.SqlQuery in
 * reportComparisonExceptionModel fills the properties by matching their names to the query's
 * column aliases, so renaming a property detaches it from its column.
 */
using System;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Has the default public parameterless constructor, which the query mapping uses to create
    /// each row.
    /// </summary>
    public class reportComparisonExceptionRecord
    {
        /// <summary>
        /// No column alias in the comparison query is named CustomerName, so that query supplies no
        /// value for this field.
        /// </summary>
        string _CustomerName;

        public string CustomerName
        {
            get { return _CustomerName; }
            set { _CustomerName = value; }
        }
        /// <summary>
        /// Filled from accountid, and part of the grouping key together with TemplateNo and Year.
        /// </summary>
        string _CustomerRef;

        public string CustomerRef
        {
            get { return _CustomerRef; }
            set { _CustomerRef = value; }
        }
        /// <summary>
        /// Filled from TempNumber, the second grouping key.
        /// </summary>
        int _TemplateNo;

        public int TemplateNo
        {
            get { return _TemplateNo; }
            set { _TemplateNo = value; }
        }
        /// <summary>
        /// The year of the invoice date, which is always one of the two years passed to the query;
        /// rows of one account and template arrive newer year first.
        /// </summary>
        int _Year;

        public int Year
        {
            get { return _Year; }
            set { _Year = value; }
        }

        /// <summary>
        /// Non-nullable, so a month with no invoice cannot come through as null; it carries
        /// whatever the query's else branch yields for that month.
        /// </summary>
        DateTime _BillingJanuaryDate;

        public DateTime BillingJanuaryDate
        {
            get { return _BillingJanuaryDate; }
            set { _BillingJanuaryDate = value; }
        }
        /// <summary>
        /// Latest February invoice date in the group, under the same rules as January.
        /// </summary>
        DateTime _BillingFebruaryDate;

        public DateTime BillingFebruaryDate
        {
            get { return _BillingFebruaryDate; }
            set { _BillingFebruaryDate = value; }
        }

        DateTime _BillingMarchDate;

        public DateTime BillingMarchDate
        {
            get { return _BillingMarchDate; }
            set { _BillingMarchDate = value; }
        }

        DateTime _BillingAprilDate;

        public DateTime BillingAprilDate
        {
            get { return _BillingAprilDate; }
            set { _BillingAprilDate = value; }
        }

        DateTime _BillingMayDate;

        public DateTime BillingMayDate
        {
            get { return _BillingMayDate; }
            set { _BillingMayDate = value; }
        }

        DateTime _BillingJuneDate;

        public DateTime BillingJuneDate
        {
            get { return _BillingJuneDate; }
            set { _BillingJuneDate = value; }
        }

        DateTime _BillingJulyDate;

        public DateTime BillingJulyDate
        {
            get { return _BillingJulyDate; }
            set { _BillingJulyDate = value; }
        }

        DateTime _BillingAugustDate;

        public DateTime BillingAugustDate
        {
            get { return _BillingAugustDate; }
            set { _BillingAugustDate = value; }
        }

        /// <summary>
        /// Holds only the latest date, so a second September invoice in the same group shows up
        /// only through the summed value.
        /// </summary>
        DateTime _BillingSeptemberDate;

        public DateTime BillingSeptemberDate
        {
            get { return _BillingSeptemberDate; }
            set { _BillingSeptemberDate = value; }
        }

        DateTime _BillingOctoberDate;

        public DateTime BillingOctoberDate
        {
            get { return _BillingOctoberDate; }
            set { _BillingOctoberDate = value; }
        }

        DateTime _BillingNovemberDate;

        public DateTime BillingNovemberDate
        {
            get { return _BillingNovemberDate; }
            set { _BillingNovemberDate = value; }
        }

        /// <summary>
        /// December closes the date group; field order has no effect on mapping, which goes by
        /// name.
        /// </summary>
        DateTime _BillingDecemberDate;

        public DateTime BillingDecemberDate
        {
            get { return _BillingDecemberDate; }
            set { _BillingDecemberDate = value; }
        }


        /// <summary>
        /// Sum of INVOICE_GROSS for January in the group, or 0 with no January invoice. A 0
        /// therefore cannot tell an empty month from invoices that net to zero. Example: 120 and
        /// -20 give 100.
        /// </summary>
        double _BillingJanuaryValue;

        public double BillingJanuaryValue
        {
            get { return _BillingJanuaryValue; }
            set { _BillingJanuaryValue = value; }
        }

        /// <summary>
        /// Same sum for February; read it with BillingFebruaryDate or the markers to judge whether
        /// the month had invoices.
        /// </summary>
        double _BillingFebruaryValue;

        public double BillingFebruaryValue
        {
            get { return _BillingFebruaryValue; }
            set { _BillingFebruaryValue = value; }
        }

        double _BillingMarchValue;

        public double BillingMarchValue
        {
            get { return _BillingMarchValue; }
            set { _BillingMarchValue = value; }
        }

        double _BillingAprilValue;

        public double BillingAprilValue
        {
            get { return _BillingAprilValue; }
            set { _BillingAprilValue = value; }
        }

        double _BillingMayValue;

        public double BillingMayValue
        {
            get { return _BillingMayValue; }
            set { _BillingMayValue = value; }
        }

        /// <summary>
        /// The mid-year months follow the January rule exactly; only the month number in the CASE
        /// differs.
        /// </summary>
        double _BillingJuneValue;

        public double BillingJuneValue
        {
            get { return _BillingJuneValue; }
            set { _BillingJuneValue = value; }
        }

        double _BillingJulyValue;

        public double BillingJulyValue
        {
            get { return _BillingJulyValue; }
            set { _BillingJulyValue = value; }
        }

        double _BillingAugustValue;

        public double BillingAugustValue
        {
            get { return _BillingAugustValue; }
            set { _BillingAugustValue = value; }
        }

        double _BillingSeptemberValue;

        public double BillingSeptemberValue
        {
            get { return _BillingSeptemberValue; }
            set { _BillingSeptemberValue = value; }
        }

        double _BillingOctoberValue;

        public double BillingOctoberValue
        {
            get { return _BillingOctoberValue; }
            set { _BillingOctoberValue = value; }
        }

        double _BillingNovemberValue;

        public double BillingNovemberValue
        {
            get { return _BillingNovemberValue; }
            set { _BillingNovemberValue = value; }
        }

        /// <summary>
        /// Adding the twelve Value fields of one row gives the gross billed for that account,
        /// template and year.
        /// </summary>
        double _BillingDecemberValue;


        public double BillingDecemberValue
        {
            get { return _BillingDecemberValue; }
            set { _BillingDecemberValue = value; }
        }

        /// <summary>
        /// Either 'Pending Invoice', when at least one January invoice in the group has POSTED = 0,
        /// or an empty string.
        /// </summary>
        string _BillingJanuaryPosted;

        public string BillingJanuaryPosted
        {
            get { return _BillingJanuaryPosted; }
            set { _BillingJanuaryPosted = value; }
        }

        /// <summary>
        /// One unposted February invoice among several posted ones is enough to show the marker.
        /// </summary>
        string _BillingFebruaryPosted;

        public string BillingFebruaryPosted
        {
            get { return _BillingFebruaryPosted; }
            set { _BillingFebruaryPosted = value; }
        }

        string _BillingMarchPosted;

        public string BillingMarchPosted
        {
            get { return _BillingMarchPosted; }
            set { _BillingMarchPosted = value; }
        }

        string _BillingAprilPosted;

        public string BillingAprilPosted
        {
            get { return _BillingAprilPosted; }
            set { _BillingAprilPosted = value; }
        }

        string _BillingMayPosted;

        public string BillingMayPosted
        {
            get { return _BillingMayPosted; }
            set { _BillingMayPosted = value; }
        }

        string _BillingJunePosted;

        public string BillingJunePosted
        {
            get { return _BillingJunePosted; }
            set { _BillingJunePosted = value; }
        }

        string _BillingJulyPosted;

        public string BillingJulyPosted
        {
            get { return _BillingJulyPosted; }
            set { _BillingJulyPosted = value; }
        }

        string _BillingAugustPosted;

        public string BillingAugustPosted
        {
            get { return _BillingAugustPosted; }
            set { _BillingAugustPosted = value; }
        }

        string _BillingSeptemberPosted;

        public string BillingSeptemberPosted
        {
            get { return _BillingSeptemberPosted; }
            set { _BillingSeptemberPosted = value; }
        }

        /// <summary>
        /// The October marker is empty also when the month has no invoice at all, so check
        /// BillingOctoberValue or the date to tell the two cases apart.
        /// </summary>
        string _BillingOctoberPosted;

        public string BillingOctoberPosted
        {
            get { return _BillingOctoberPosted; }
            set { _BillingOctoberPosted = value; }
        }

        string _BillingNovemberPosted;

        public string BillingNovemberPosted
        {
            get { return _BillingNovemberPosted; }
            set { _BillingNovemberPosted = value; }
        }

        string _BillingDecemberPosted;

        public string BillingDecemberPosted
        {
            get { return _BillingDecemberPosted; }
            set { _BillingDecemberPosted = value; }
        }

        /// <summary>
        /// Either the flag text, when some January invoice in the group has Flaggedasposted = 1, or
        /// an empty string. It is independent of the Posted marker, so both can show for one month.
        /// </summary>
        string _BillingJanuaryFlaggedPosted;

        public string BillingJanuaryFlaggedPosted
        {
            get { return _BillingJanuaryFlaggedPosted; }
            set { _BillingJanuaryFlaggedPosted = value; }
        }

        string _BillingFebruaryFlaggedPosted;

        public string BillingFebruaryFlaggedPosted
        {
            get { return _BillingFebruaryFlaggedPosted; }
            set { _BillingFebruaryFlaggedPosted = value; }
        }

        string _BillingMarchFlaggedPosted;

        public string BillingMarchFlaggedPosted
        {
            get { return _BillingMarchFlaggedPosted; }
            set { _BillingMarchFlaggedPosted = value; }
        }

        string _BillingAprilFlaggedPosted;

        public string BillingAprilFlaggedPosted
        {
            get { return _BillingAprilFlaggedPosted; }
            set { _BillingAprilFlaggedPosted = value; }
        }

        string _BillingMayFlaggedPosted;

        public string BillingMayFlaggedPosted
        {
            get { return _BillingMayFlaggedPosted; }
            set { _BillingMayFlaggedPosted = value; }
        }

        /// <summary>
        /// A June row can show both markers when one invoice is unposted and another is flagged, or
        /// when one invoice meets both conditions.
        /// </summary>
        string _BillingJuneFlaggedPosted;

        public string BillingJuneFlaggedPosted
        {
            get { return _BillingJuneFlaggedPosted; }
            set { _BillingJuneFlaggedPosted = value; }
        }

        string _BillingJulyFlaggedPosted;

        public string BillingJulyFlaggedPosted
        {
            get { return _BillingJulyFlaggedPosted; }
            set { _BillingJulyFlaggedPosted = value; }
        }

        string _BillingAugustFlaggedPosted;

        public string BillingAugustFlaggedPosted
        {
            get { return _BillingAugustFlaggedPosted; }
            set { _BillingAugustFlaggedPosted = value; }
        }

        string _BillingSeptemberFlaggedPosted;

        public string BillingSeptemberFlaggedPosted
        {
            get { return _BillingSeptemberFlaggedPosted; }
            set { _BillingSeptemberFlaggedPosted = value; }
        }

        string _BillingOctoberFlaggedPosted;

        public string BillingOctoberFlaggedPosted
        {
            get { return _BillingOctoberFlaggedPosted; }
            set { _BillingOctoberFlaggedPosted = value; }
        }

        string _BillingNovemberFlaggedPosted;

        public string BillingNovemberFlaggedPosted
        {
            get { return _BillingNovemberFlaggedPosted; }
            set { _BillingNovemberFlaggedPosted = value; }
        }

        /// <summary>
        /// The last mapped field; its alias closes the select list, so a new monthly field needs a
        /// matching alias added there.
        /// </summary>
        string _BillingDecemberFlaggedPosted;

        public string BillingDecemberFlaggedPosted
        {
            get { return _BillingDecemberFlaggedPosted; }
            set { _BillingDecemberFlaggedPosted = value; }
        }


    }
}
