/*
 * Criteria fields for a PO report; ExpireDate has no same-named member in ReportCriteriaField, and
 * numeric values differ between these enums.
 */
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    public enum POReportCriteriaField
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
        LicencePODate
    }

}
