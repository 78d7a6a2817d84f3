/*
 * Report criteria building blocks: the fields that can be tested, the comparison conditions, and
 * the joins.
 */
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    public enum ReportCriteriaField
    { 
        AccountId,
        CONTACT_NAME,
        DEL_NAME,
        Completed,
        FinalInvoiceDate,
        Frequency,
        Held,
        INVOICE_DATE,
        INVOICE_NET,
        InvoiceNo,
        StatusText,
        INVOICE_TYPE,
        LastInvoiceDate,
        NoOfInvPosted,
        Posted,
        TempNumber,
        PO_REQUIRED,
        PO_START_DATE,
        PO_END_DATE,
        PO_NO,
        PO_RECEIVED_DATE,
        USER,
        DETAILS,
        CUSTOMER_ACCOUNT,
        TEMPLATE_NUMBER,
        DATE_CHANGE_MADE,
        LicencePORef, 
        LicencePODate,
        Terminated
    }

    /// <summary>
    /// Only three comparisons exist; there is no strict less-than, greater-than or not-equal.
    /// </summary>
    public enum ReportCondition
    { 
        LessOrEqual,
        GreaterOrEqual,
        Equal
    }

    /// <summary>
    /// Where, And and Or each have a member, with Where as value 0.
    /// </summary>
    public enum ReportJoin
    {
        Where,
        And,
        Or
    }
}
