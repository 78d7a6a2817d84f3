/*
 * Template report criteria fields: the same names, in the same order, as POReportCriteriaField,
 * plus Terminated at the end.
 */
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    public enum TemplateReportCriteriaField
    {
        AccountId,
        CONTACT_NAME,
        DEL_NAME,
        Completed,
        FinalInvoiceDate,
        Frequency,
        Held,
        INVOICE_TYPE,
        LastInvoiceDate,
        NoOfInvPosted,
        TempNumber,
        INVOICE_NET,
        PO_REQUIRED,
        PO_START_DATE,
        PO_END_DATE,
        PO_RECEIVED_DATE,
        PO_NO,
        ExpireDate,
        LicencePORef, 
        LicencePODate,
        Terminated
    }
}
