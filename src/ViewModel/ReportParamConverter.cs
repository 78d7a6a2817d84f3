/*
 * Holds the row shapes that the report screens fill, and a WPF value converter that links a
 * control's value to a report criterion. ReportParamConverter reads a converter parameter of the
 * form "field;condition;join" and parses each part into its enum. ConvertBack wraps the control's
 * value in a ReportCriteria, and Convert unwraps a criterion's Value again unless the criterion is
 * marked Empty. Any input that cannot be read gives DependencyProperty.UnsetValue, which WPF
 * treats as no converted value.
 */
using System;
using System.Linq;

namespace SOLVOVIO.ViewModel
{
    #region report classes
    /// <summary>
    /// A plain data row with no behaviour. Each property is filled or read elsewhere; nothing here
    /// checks that the dates, counts or totals agree with each other.
    /// </summary>
    public class ComparisonReport
    {
        public int? TempNumber { get; set; }
        public string tempname { get; set; }
        public DateTime? DateCreated { get; set; }
        public string Year1 { get; set; }
        public string Year2 { get; set; }
        public string AccountID { get; set; }
        public string CONTACT_NAME { get; set; }
        public string DEL_NAME { get; set; }
        public string Frequency { get; set; }
        // dates for all invoices posted on this contract
        public DateTime? FirstInvoiceDate { get; set; }
        public DateTime? LastInvoiceDate { get; set; }
        public DateTime? FinalInvoiceDate { get; set; }
        public string InvoiceDate { get; set; }
        public string CreditDate { get; set; }
        // dates from parameters defining range for each invoice period being checked
        public string InvoiceFromDate { get; set; }
        public string InvoiceToDate { get; set; }
        public string CreditFromDate { get; set; }
        public string CreditToDate { get; set; }
        public int? NoOfInv { get; set; }
        public int? NoOfInvPosted { get; set; }
        public int? NoOfInvRemaining { get; set; }
        public bool Completed { get; set; }
        public bool Held { get; set; }

        // following fields used to track posted invoices

        public string INVOICE_TYPE { get; set; }
        public string NAME { get; set; }
        public double? INVOICE_NET { get; set; }
        public string PAYMENT_REF { get; set; }
        public short? PAYMENT_TYPE { get; set; }
        public double? AMOUNT_PREPAID { get; set; }
        public short? CURRENCY { get; set; }
        public double? INVOICE_TAX { get; set; }
        public double? INVOICE_GROSS { get; set; }
        public int? NoOfInvPending { get; set; }
        public int? NoOfInvHeld { get; set; }
        // field used only for Total Years Comparison
        public double MstInvoiceNet { get; set; }
        public double TotalYears { get; set; }
        // fields used for Year Comparison

        public string InvoiceDate1y1 { get; set; }
        public string InvoiceDate1y2 { get; set; }
        public double InvoiceValue1y1 { get; set; }
        public double InvoiceValue1y2 { get; set; }

        public string InvoiceDate2y1 { get; set; }
        public string InvoiceDate2y2 { get; set; }
        public double InvoiceValue2y1 { get; set; }
        public double InvoiceValue2y2 { get; set; }

        public string InvoiceDate3y1 { get; set; }
        public string InvoiceDate3y2 { get; set; }
        public double InvoiceValue3y1 { get; set; }
        public double InvoiceValue3y2 { get; set; }

        public string InvoiceDate4y1 { get; set; }
        public string InvoiceDate4y2 { get; set; }
        public double InvoiceValue4y1 { get; set; }
        public double InvoiceValue4y2 { get; set; }

        public string InvoiceDate5y1 { get; set; }
        public string InvoiceDate5y2 { get; set; }
        public double InvoiceValue5y1 { get; set; }
        public double InvoiceValue5y2 { get; set; }

        public string InvoiceDate6y1 { get; set; }
        public string InvoiceDate6y2 { get; set; }
        public double InvoiceValue6y1 { get; set; }
        public double InvoiceValue6y2 { get; set; }

        public string InvoiceDate7y1 { get; set; }
        public string InvoiceDate7y2 { get; set; }
        public double InvoiceValue7y1 { get; set; }
        public double InvoiceValue7y2 { get; set; }

        public string InvoiceDate8y1 { get; set; }
        public string InvoiceDate8y2 { get; set; }
        public double InvoiceValue8y1 { get; set; }
        public double InvoiceValue8y2 { get; set; }

        public string InvoiceDate9y1 { get; set; }
        public string InvoiceDate9y2 { get; set; }
        public double InvoiceValue9y1 { get; set; }
        public double InvoiceValue9y2 { get; set; }

        public string InvoiceDate10y1 { get; set; }
        public string InvoiceDate10y2 { get; set; }
        public double InvoiceValue10y1 { get; set; }
        public double InvoiceValue10y2 { get; set; }

        public string InvoiceDate11y1 { get; set; }
        public string InvoiceDate11y2 { get; set; }
        public double InvoiceValue11y1 { get; set; }
        public double InvoiceValue11y2 { get; set; }

        public string InvoiceDate12y1 { get; set; }
        public string InvoiceDate12y2 { get; set; }
        public double InvoiceValue12y1 { get; set; }
        public double InvoiceValue12y2 { get; set; }
    }

    public class AuditTrailReport
    {
        public int TEMPLATE_NUMBER { get; set; }
        public DateTime? DATE_CHANGE_MADE { get; set; }
        public string CUSTOMER_ACCOUNT { get; set; }
        public string USER { get; set; }
        public string DETAILS { get; set; }
    }

    /// <summary>
    /// Adds a status and its display text to the posted invoice fields it inherits.
    /// </summary>
    public class InvoiceReport : Model.PostedInvoiceMst
    {
        public InvoiceStatus Status { get; set; }
        /// <summary>
        /// Looks up the text by the enum's integer value, so StatusTexts must list its entries in
        /// the same order as InvoiceStatus. For example, a status whose value is 1 gives "Held
        /// Invoices". A value below 0 or above 4 throws IndexOutOfRangeException.
        /// </summary>
        public string StatusText { get { return StatusTexts[(int)Status]; } }
        public static readonly string[] StatusTexts = {
                                                   "Future Invoices",
                                                   "Held Invoices",
                                                   "Pending Invoices",
                                                   "Posted Invoices",
                                                   "Posted Credit Notes"
                                               };
    }

    /// <summary>
    /// A value type, so each assignment or return copies all four fields.
    /// </summary>
    public struct FutureInvoice
    {
        public int TempNumber { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public int InvoiceNumber { get; set; }
        public string TransactionType { get; set; }
    }

    /// <summary>
    /// Same shape as FutureInvoice but a separate type, so values of one cannot be assigned to the
    /// other.
    /// </summary>
    public struct CreditNotesForReport
    {
        public int TempNumber { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public int InvoiceNumber { get; set; }
        public string TransactionType { get; set; }
    }
    #endregion

    /// <summary>
    /// The same parameter string configures both directions: it names the criterion that
    /// ConvertBack builds, and Convert ignores it.
    /// </summary>
    public class ReportParamConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// This method is static, so code outside a binding can build a criterion from the same
        /// parameter string. A parameter that is null or not a string gives UnsetValue.
        /// </summary>
        public static object ConvertStringParamToReportCriteria(object parameter, object val)
        {
            var param = parameter as string;
            if (param == null)
                return System.Windows.DependencyProperty.UnsetValue;
            // Splitting keeps empty parts. A trailing semicolon, as in "AccountID;Equals;And;",
            // gives four parts and fails the count check below.
            string[] paramList = param.Split(';');

            // expect three values field;condition;join
            // for example "AccountID;Equals;And"
            // parsed as ReportCriteriaField;ReportCondition;ReportJoin
            // so parsed to
            //  - ReportCriteriaField.AccountID
            //  - ReportCondition.Equals
            //  - ReportJoin.And
            if (paramList.Count() != 3) return System.Windows.DependencyProperty.UnsetValue;
            ReportCriteriaField field;
            ReportCondition condition;
            ReportJoin join;
            
            // The &= operator does not short-circuit, so all three parses run even after one
            // fails. Enum.TryParse here is case-sensitive and also accepts numeric strings such as
            // "0".
            bool good = Enum.TryParse(paramList[0], out field);
            good &= Enum.TryParse(paramList[1], out condition);
            good &= Enum.TryParse(paramList[2], out join);

            // One bad part rejects the whole parameter. No partial criterion is returned.
            if (!good) return System.Windows.DependencyProperty.UnsetValue;
            
            // A cleared date picker or drop-down gives null, which is an empty criterion.
            return new ReportCriteria() { Empty = val == null, Value = val, Condition = condition, Join = join, Field = field };
        }

        /// <summary>
        /// Only the criterion's Value reaches the control. Field, condition and join are dropped in
        /// this direction.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a ReportCriteria, null included, gives UnsetValue.
            var report = value as ReportCriteria;
            if (report == null) return System.Windows.DependencyProperty.UnsetValue;

            // An empty criterion gives UnsetValue rather than its null Value, so the control is
            // not handed a null.
            if (report.Empty)
                return System.Windows.DependencyProperty.UnsetValue;
            else
                return report.Value;
        }

        /// <summary>
        /// Turns the value a control gives back into a criterion for the field, condition and
        /// join named by the parameter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value becomes a criterion with Empty set, and Convert later maps that
            // criterion back to UnsetValue.
            return ConvertStringParamToReportCriteria(parameter, value);
        }
    }
}
