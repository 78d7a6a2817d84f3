/*
 * Holds one saved set of report filter bounds: for each filterable column a From and a To string,
 * plus a report number, a default number and a name for the set. Every bound, including dates,
 * counts and amounts, is kept as text, so parsing and comparison happen wherever the criteria are
 * applied. Each instance points back to one ReportsOld, and ReportsOld holds the reverse
 * collection.
 */
namespace SOLVOVIO.Model
{
    public class ReportDefCriteria
    {
        /// <summary>
        /// ReportNo and ReportDefaultNo are the only numeric members, and both are 0 until set.
        /// </summary>
        public int ReportNo { get; set; }
        public int ReportDefaultNo { get; set; }
        public string CriteriaName { get; set; }
        /// <summary>
        /// Bounds come in From/To pairs for the same column. A null string means that bound was not
        /// set, and nothing here checks that From is not after To.
        /// </summary>
        public string GroupIDFrom { get; set; }
        public string GroupIDTo { get; set; }
        public string FrequencyFrom { get; set; }
        public string FrequencyTo { get; set; }
        public string CompletedFrom { get; set; }
        public string CompletedTo { get; set; }
        public string InvoiceTypeFrom { get; set; }
        public string InvoiceTypeTo { get; set; }
        public string TemplateNumberFrom { get; set; }
        public string TemplateNumberTo { get; set; }
        public string AccountIdFrom { get; set; }
        public string AccountIdTo { get; set; }
        public string NoOfInvPostedFrom { get; set; }
        public string NoOfInvPostedTo { get; set; }
        /// <summary>
        /// Date bounds are strings too, so their format is whatever the writer stored. Compared as
        /// text they sort only as the format allows; for example "10/01" sorts before "9/01".
        /// </summary>
        public string FinalInvDateFrom { get; set; }
        public string FinalInvDateTo { get; set; }
        public string LastInvDateFrom { get; set; }
        public string LastInvDateTo { get; set; }
        public string HeldFrom { get; set; }
        public string HeldTo { get; set; }
        /// <summary>
        /// Amount bounds are text. As strings "100" sorts before "20", so numeric filtering needs a
        /// parse first.
        /// </summary>
        public string InvoiceNetFrom { get; set; }
        public string InvoiceNetTo { get; set; }
        public string StockCodeFrom { get; set; }
        public string StockCodeTo { get; set; }
        public string InvoiceNoFrom { get; set; }
        public string InvoiceNoTo { get; set; }
        public string InvoiceDateFrom { get; set; }
        public string InvoiceDateTo { get; set; }
        public string PostedFrom { get; set; }
        public string PostedTo { get; set; }
        public string HeldReasonFrom { get; set; }
        public string HeldReasonTo { get; set; }
        public string InvoiceStatusFrom { get; set; }
        public string InvoiceStatusTo { get; set; }
        /// <summary>
        /// These upper-case pairs share their spelling with TemplateImport properties such as
        /// CONTACT_NAME, DEL_NAME and PO_NO. Code that pairs the two classes by name must keep that
        /// casing.
        /// </summary>
        public string CONTACT_NAMEFrom { get; set; }
        public string CONTACT_NAMETo { get; set; }
        public string DEL_NAMEFrom { get; set; }
        public string DEL_NAMETo { get; set; }
        public string PO_REQUIREDFrom { get; set; }
        public string PO_REQUIREDTo { get; set; }
        public string PO_START_DATEFrom { get; set; }
        public string PO_START_DATETo { get; set; }
        public string PO_END_DATEFrom { get; set; }
        public string PO_END_DATETo { get; set; }
        public string PO_NOFrom { get; set; }
        public string PO_NOTo { get; set; }
        public string PO_RECEIVED_DATEFrom { get; set; }
        public string PO_RECEIVED_DATETo { get; set; }
        public string USERFrom { get; set; }
        public string USERTo { get; set; }
        public string DETAILSFrom { get; set; }
        public string DETAILSTo { get; set; }
        public string CUSTOMER_ACCOUNTFrom { get; set; }
        public string CUSTOMER_ACCOUNTTo { get; set; }
        public string TEMPLATE_NUMBERFrom { get; set; }
        public string TEMPLATE_NUMBERTo { get; set; }
        public string DATE_CHANGE_MADEFrom { get; set; }
        public string DATE_CHANGE_MADETo { get; set; }
        public string LicencePORefFrom { get; set; }
        public string LicencePORefTo { get; set; }
        public string LicencePODateFrom { get; set; }
        public string LicencePODateTo { get; set; }
        /// <summary>
        /// This generic From/To pair is not tied to a named column in this class.
        /// </summary>
        public string From { get; set; }
        public string To { get; set; }
    
        /// <summary>
        /// Virtual navigation to the owning report, null until assigned. The reverse link is
        /// ReportsOld.ReportDefCriterias, and setting this property does not add the object to that
        /// collection.
        /// </summary>
        public virtual ReportsOld ReportsOld { get; set; }
    }
}
