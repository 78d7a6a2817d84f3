/*
 * Holds one row of a twelve-month billing grid for a customer template and year. The row has a
 * customer name and reference, template number and year, and for each month a date, an invoice
 * total, a credit total and two text markers. Every member is a private field with a plain get/set
 * wrapper, so nothing is computed, validated or cross-checked; whoever builds the row fills in all
 * totals, dates and markers. The months follow one pattern, so a change to one month, such as a
 * new type, needs the same change in all twelve.
 */
using System;

namespace SOLVOVIO.Model
{
    public class reportDeferredIncomeRecord
    {

        #region Private Data

        /// <summary>
        /// Customer and template identity for the row. The strings start null and TemplateNo starts
        /// at 0 until assigned.
        /// </summary>
        private string _CustomerName;
        private string _CustomerRef;
        private int _TemplateNo;
        /// <summary>
        /// Year is a separate int, not tied to the month dates. A row can carry month dates from a
        /// different year unless the builder keeps them in step.
        /// </summary>
        private int _Year;

        /// <summary>
        /// Month dates are non-nullable DateTime, so an unset month reads as default(DateTime),
        /// which equals DateTime.MinValue, never null. Test against that value to spot a month with
        /// no date.
        /// </summary>
        private DateTime _BillingJanuaryDate;
        private DateTime _BillingFebruaryDate;
        private DateTime _BillingMarchDate;
        private DateTime _BillingAprilDate;
        private DateTime _BillingMayDate;
        private DateTime _BillingJuneDate;
        private DateTime _BillingJulyDate;
        private DateTime _BillingAugustDate;
        private DateTime _BillingSeptemberDate;
        private DateTime _BillingOctoberDate;
        private DateTime _BillingNovemberDate;
        private DateTime _BillingDecemberDate;

        /// <summary>
        /// Invoice totals are doubles that start at 0.0 and are not summed anywhere in this class.
        /// </summary>
        private double _BillingJanuaryInvoices;
        private double _BillingFebruaryInvoices;
        private double _BillingMarchInvoices;
        private double _BillingAprilInvoices;
        private double _BillingMayInvoices;
        private double _BillingJuneInvoices;
        private double _BillingJulyInvoices;
        private double _BillingAugustInvoices;
        private double _BillingSeptemberInvoices;
        private double _BillingOctoberInvoices;
        private double _BillingNovemberInvoices;
        private double _BillingDecemberInvoices;

        /// <summary>
        /// Credit totals mirror the invoice totals per month. A value of 0.0 cannot tell "no
        /// credits" from "not yet filled".
        /// </summary>
        private double _BillingJanuaryCredits;
        private double _BillingFebruaryCredits;
        private double _BillingMarchCredits;
        private double _BillingAprilCredits;
        private double _BillingMayCredits;
        private double _BillingJuneCredits;
        private double _BillingJulyCredits;
        private double _BillingAugustCredits;
        private double _BillingSeptemberCredits;
        private double _BillingOctoberCredits;
        private double _BillingNovemberCredits;
        private double _BillingDecemberCredits;

        /// <summary>
        /// Posted markers are free text that stays null until set. The class does not restrict
        /// which values they may hold.
        /// </summary>
        private string _BillingJanuaryPosted;
        private string _BillingFebruaryPosted;
        private string _BillingMarchPosted;
        private string _BillingAprilPosted;
        private string _BillingMayPosted;
        private string _BillingJunePosted;
        private string _BillingJulyPosted;
        private string _BillingAugustPosted;
        private string _BillingSeptemberPosted;
        private string _BillingOctoberPosted;
        private string _BillingNovemberPosted;
        private string _BillingDecemberPosted;

        /// <summary>
        /// Flagged-posted markers are a second text column per month, kept apart from the Posted
        /// one; setting either never changes the other.
        /// </summary>
        private string _BillingJanuaryFlaggedPosted;
        private string _BillingFebruaryFlaggedPosted;
        private string _BillingMarchFlaggedPosted;
        private string _BillingAprilFlaggedPosted;
        private string _BillingMayFlaggedPosted;
        private string _BillingJuneFlaggedPosted;
        private string _BillingJulyFlaggedPosted;
        private string _BillingAugustFlaggedPosted;
        private string _BillingSeptemberFlaggedPosted;
        private string _BillingOctoberFlaggedPosted;
        private string _BillingNovemberFlaggedPosted;
        private string _BillingDecemberFlaggedPosted;

        #endregion
        #region Public Properties
        /// <summary>
        /// Each property below reads and writes exactly one backing field above and raises no
        /// change notification. Views bound to a row therefore do not refresh when a value is set
        /// after binding.
        /// </summary>
        public string CustomerName
        {
            get { return _CustomerName; }
            set { _CustomerName = value; }
        }
        public string CustomerRef
        {
            get { return _CustomerRef; }
            set { _CustomerRef = value; }
        }
        /// <summary>
        /// TemplateNo and Year are plain ints, so a row can hold 0 or a negative number in either
        /// and nothing rejects it.
        /// </summary>
        public int TemplateNo
        {
            get { return _TemplateNo; }
            set { _TemplateNo = value; }
        }
        public int Year
        {
            get { return _Year; }
            set { _Year = value; }
        }

        /// <summary>
        /// Date properties return the stored DateTime as it is. Its Kind stays whatever the
        /// assigned value had, so local and UTC values mixed across months are not normalised here.
        /// </summary>
        public System.DateTime BillingJanuaryDate
        {
            get { return _BillingJanuaryDate; }
            set { _BillingJanuaryDate = value; }
        }
        public System.DateTime BillingFebruaryDate
        {
            get { return _BillingFebruaryDate; }
            set { _BillingFebruaryDate = value; }
        }
        public System.DateTime BillingMarchDate
        {
            get { return _BillingMarchDate; }
            set { _BillingMarchDate = value; }
        }
        public System.DateTime BillingAprilDate
        {
            get { return _BillingAprilDate; }
            set { _BillingAprilDate = value; }
        }
        public System.DateTime BillingMayDate
        {
            get { return _BillingMayDate; }
            set { _BillingMayDate = value; }
        }
        public System.DateTime BillingJuneDate
        {
            get { return _BillingJuneDate; }
            set { _BillingJuneDate = value; }
        }
        public System.DateTime BillingJulyDate
        {
            get { return _BillingJulyDate; }
            set { _BillingJulyDate = value; }
        }
        public System.DateTime BillingAugustDate
        {
            get { return _BillingAugustDate; }
            set { _BillingAugustDate = value; }
        }
        public System.DateTime BillingSeptemberDate
        {
            get { return _BillingSeptemberDate; }
            set { _BillingSeptemberDate = value; }
        }
        public System.DateTime BillingOctoberDate
        {
            get { return _BillingOctoberDate; }
            set { _BillingOctoberDate = value; }
        }
        public System.DateTime BillingNovemberDate
        {
            get { return _BillingNovemberDate; }
            set { _BillingNovemberDate = value; }
        }
        /// <summary>
        /// There is no constructor or indexed form, so a complete row needs all twelve date
        /// properties assigned one by one.
        /// </summary>
        public System.DateTime BillingDecemberDate
        {
            get { return _BillingDecemberDate; }
            set { _BillingDecemberDate = value; }
        }
        /// <summary>
        /// Credit properties are declared before the invoice properties, the reverse of the field
        /// order. Code that lists properties by reflection should not depend on either order.
        /// </summary>
        public double BillingJanuaryCredits
        {
            get { return _BillingJanuaryCredits; }
            set { _BillingJanuaryCredits = value; }
        }
        public double BillingFebruaryCredits
        {
            get { return _BillingFebruaryCredits; }
            set { _BillingFebruaryCredits = value; }
        }
        public double BillingMarchCredits
        {
            get { return _BillingMarchCredits; }
            set { _BillingMarchCredits = value; }
        }
        public double BillingAprilCredits
        {
            get { return _BillingAprilCredits; }
            set { _BillingAprilCredits = value; }
        }
        public double BillingMayCredits
        {
            get { return _BillingMayCredits; }
            set { _BillingMayCredits = value; }
        }
        public double BillingJuneCredits
        {
            get { return _BillingJuneCredits; }
            set { _BillingJuneCredits = value; }
        }
        public double BillingJulyCredits
        {
            get { return _BillingJulyCredits; }
            set { _BillingJulyCredits = value; }
        }
        public double BillingAugustCredits
        {
            get { return _BillingAugustCredits; }
            set { _BillingAugustCredits = value; }
        }
        public double BillingSeptemberCredits
        {
            get { return _BillingSeptemberCredits; }
            set { _BillingSeptemberCredits = value; }
        }
        public double BillingOctoberCredits
        {
            get { return _BillingOctoberCredits; }
            set { _BillingOctoberCredits = value; }
        }
        public double BillingNovemberCredits
        {
            get { return _BillingNovemberCredits; }
            set { _BillingNovemberCredits = value; }
        }
        public double BillingDecemberCredits
        {
            get { return _BillingDecemberCredits; }
            set { _BillingDecemberCredits = value; }
        }
        /// <summary>
        /// Totals are binary doubles, so sums can show rounding; for example 0.1 + 0.2 gives
        /// 0.30000000000000004. Round before comparing or printing.
        /// </summary>
        public double BillingJanuaryInvoices
        {
            get { return _BillingJanuaryInvoices; }
            set { _BillingJanuaryInvoices = value; }
        }
        public double BillingFebruaryInvoices
        {
            get { return _BillingFebruaryInvoices; }
            set { _BillingFebruaryInvoices = value; }
        }
        public double BillingMarchInvoices
        {
            get { return _BillingMarchInvoices; }
            set { _BillingMarchInvoices = value; }
        }
        public double BillingAprilInvoices
        {
            get { return _BillingAprilInvoices; }
            set { _BillingAprilInvoices = value; }
        }
        public double BillingMayInvoices
        {
            get { return _BillingMayInvoices; }
            set { _BillingMayInvoices = value; }
        }
        public double BillingJuneInvoices
        {
            get { return _BillingJuneInvoices; }
            set { _BillingJuneInvoices = value; }
        }
        public double BillingJulyInvoices
        {
            get { return _BillingJulyInvoices; }
            set { _BillingJulyInvoices = value; }
        }
        public double BillingAugustInvoices
        {
            get { return _BillingAugustInvoices; }
            set { _BillingAugustInvoices = value; }
        }
        public double BillingSeptemberInvoices
        {
            get { return _BillingSeptemberInvoices; }
            set { _BillingSeptemberInvoices = value; }
        }
        public double BillingOctoberInvoices
        {
            get { return _BillingOctoberInvoices; }
            set { _BillingOctoberInvoices = value; }
        }
        public double BillingNovemberInvoices
        {
            get { return _BillingNovemberInvoices; }
            set { _BillingNovemberInvoices = value; }
        }
        /// <summary>
        /// December invoices closes the invoice set. As with the other months, assigning a negative
        /// amount is accepted unchanged.
        /// </summary>
        public double BillingDecemberInvoices
        {
            get { return _BillingDecemberInvoices; }
            set { _BillingDecemberInvoices = value; }
        }

        /// <summary>
        /// Posted strings accept any text, including null and empty. Readers must decide how to
        /// treat null versus "", since the class stores either as given.
        /// </summary>
        public string BillingJanuaryPosted
        {
            get { return _BillingJanuaryPosted; }
            set { _BillingJanuaryPosted = value; }
        }
        public string BillingFebruaryPosted
        {
            get { return _BillingFebruaryPosted; }
            set { _BillingFebruaryPosted = value; }
        }
        public string BillingMarchPosted
        {
            get { return _BillingMarchPosted; }
            set { _BillingMarchPosted = value; }
        }
        public string BillingAprilPosted
        {
            get { return _BillingAprilPosted; }
            set { _BillingAprilPosted = value; }
        }
        public string BillingMayPosted
        {
            get { return _BillingMayPosted; }
            set { _BillingMayPosted = value; }
        }
        public string BillingJunePosted
        {
            get { return _BillingJunePosted; }
            set { _BillingJunePosted = value; }
        }
        public string BillingJulyPosted
        {
            get { return _BillingJulyPosted; }
            set { _BillingJulyPosted = value; }
        }
        public string BillingAugustPosted
        {
            get { return _BillingAugustPosted; }
            set { _BillingAugustPosted = value; }
        }
        public string BillingSeptemberPosted
        {
            get { return _BillingSeptemberPosted; }
            set { _BillingSeptemberPosted = value; }
        }
        public string BillingOctoberPosted
        {
            get { return _BillingOctoberPosted; }
            set { _BillingOctoberPosted = value; }
        }
        public string BillingNovemberPosted
        {
            get { return _BillingNovemberPosted; }
            set { _BillingNovemberPosted = value; }
        }
        /// <summary>
        /// December posted is the last Posted property. Its twin in the flagged set below is stored
        /// separately.
        /// </summary>
        public string BillingDecemberPosted
        {
            get { return _BillingDecemberPosted; }
            set { _BillingDecemberPosted = value; }
        }

        /// <summary>
        /// Because flagged-posted values are stored apart from the Posted ones, a month can be
        /// flagged without being marked posted, or the reverse, unless the builder enforces a link.
        /// </summary>
        public string BillingJanuaryFlaggedPosted
        {
            get { return _BillingJanuaryFlaggedPosted; }
            set { _BillingJanuaryFlaggedPosted = value; }
        }
        public string BillingFebruaryFlaggedPosted
        {
            get { return _BillingFebruaryFlaggedPosted; }
            set { _BillingFebruaryFlaggedPosted = value; }
        }
        public string BillingMarchFlaggedPosted
        {
            get { return _BillingMarchFlaggedPosted; }
            set { _BillingMarchFlaggedPosted = value; }
        }
        public string BillingAprilFlaggedPosted
        {
            get { return _BillingAprilFlaggedPosted; }
            set { _BillingAprilFlaggedPosted = value; }
        }
        public string BillingMayFlaggedPosted
        {
            get { return _BillingMayFlaggedPosted; }
            set { _BillingMayFlaggedPosted = value; }
        }
        public string BillingJuneFlaggedPosted
        {
            get { return _BillingJuneFlaggedPosted; }
            set { _BillingJuneFlaggedPosted = value; }
        }
        public string BillingJulyFlaggedPosted
        {
            get { return _BillingJulyFlaggedPosted; }
            set { _BillingJulyFlaggedPosted = value; }
        }
        public string BillingAugustFlaggedPosted
        {
            get { return _BillingAugustFlaggedPosted; }
            set { _BillingAugustFlaggedPosted = value; }
        }
        public string BillingSeptemberFlaggedPosted
        {
            get { return _BillingSeptemberFlaggedPosted; }
            set { _BillingSeptemberFlaggedPosted = value; }
        }
        public string BillingOctoberFlaggedPosted
        {
            get { return _BillingOctoberFlaggedPosted; }
            set { _BillingOctoberFlaggedPosted = value; }
        }
        public string BillingNovemberFlaggedPosted
        {
            get { return _BillingNovemberFlaggedPosted; }
            set { _BillingNovemberFlaggedPosted = value; }
        }
        /// <summary>
        /// December flagged-posted is the final member. Strings are immutable, so the stored value
        /// cannot be changed through the string that was assigned.
        /// </summary>
        public string BillingDecemberFlaggedPosted
        {
            get { return _BillingDecemberFlaggedPosted; }
            set { _BillingDecemberFlaggedPosted = value; }
        }
        #endregion
    }
}
