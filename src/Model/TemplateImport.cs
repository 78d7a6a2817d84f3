/*
 * Holds one flat row of template data as text. It covers header values (template id, name,
 * account, frequency), three five-line address blocks, and order, carriage, currency and payment
 * values. It also holds purchase-order details, stock-line quantity, price, discount and tax
 * values, and credit-note fields. Only ID is numeric; every other value, including dates, amounts
 * and counts, is a string, so conversion and validation happen in whatever reads or writes this
 * object.
 */
namespace SOLVOVIO.Model
{
    public class TemplateImport
    {
        /// <summary>
        /// TempID and ImportTemplateID are separate strings that nothing in this class links. ID is
        /// the only integer member.
        /// </summary>
        public string TempID { get; set; }
        public string TempName { get; set; }
        public string AccountID { get; set; }
        public string Frequency { get; set; }
        /// <summary>
        /// FirstInvoiceDate is raw text with no fixed format, so any parse must state the format it
        /// expects.
        /// </summary>
        public string FirstInvoiceDate { get; set; }
        /// <summary>
        /// NoOfInv is a count held as text. Parsing null or "" as an integer fails, so readers must
        /// handle both.
        /// </summary>
        public string NoOfInv { get; set; }
        public string INVOICE_TYPE_CODE { get; set; }
        public string NAME { get; set; }
        /// <summary>
        /// Address lines come as three blocks of five numbered strings: ADDRESS_1 to 5, C_ADDRESS_1
        /// to 5 and DEL_ADDRESS_1 to 5. NAME and DEL_NAME sit beside them.
        /// </summary>
        public string ADDRESS_1 { get; set; }
        public string ADDRESS_2 { get; set; }
        public string ADDRESS_3 { get; set; }
        public string ADDRESS_4 { get; set; }
        public string ADDRESS_5 { get; set; }
        public string C_ADDRESS_1 { get; set; }
        public string C_ADDRESS_2 { get; set; }
        public string C_ADDRESS_3 { get; set; }
        public string C_ADDRESS_4 { get; set; }
        public string C_ADDRESS_5 { get; set; }
        public string DEL_NAME { get; set; }
        public string DEL_ADDRESS_1 { get; set; }
        public string DEL_ADDRESS_2 { get; set; }
        public string DEL_ADDRESS_3 { get; set; }
        public string DEL_ADDRESS_4 { get; set; }
        public string DEL_ADDRESS_5 { get; set; }
        public string ORDER_NUMBER { get; set; }
        public string CONTACT_NAME { get; set; }
        public string TAKEN_BY { get; set; }
        public string CUST_ORDER_NUMBER { get; set; }
        public string CUST_TEL_NUMBER { get; set; }
        public string NOTES_1 { get; set; }
        public string NOTES_2 { get; set; }
        public string NOTES_3 { get; set; }
        public string COURIER_NUMBER { get; set; }
        public string COURIER_NAME { get; set; }
        public string CONSIGNMENT { get; set; }
        /// <summary>
        /// Carriage codes and amounts are separate strings. Nothing here checks that net plus tax
        /// equals gross.
        /// </summary>
        public string CARR_NOM_CODE { get; set; }
        public string CARR_TAX_CODE { get; set; }
        public string CARR_DEPT_NUMBER { get; set; }
        public string CARR_DEPT_NAME { get; set; }
        public string CARR_NET { get; set; }
        public string CARR_TAX { get; set; }
        public string CARR_GROSS { get; set; }
        public string CURRENCY { get; set; }
        public string CURRENCY_TYPE { get; set; }
        public string AMOUNT_PREPAID { get; set; }
        public string PAYMENT_REF { get; set; }
        public string PAYMENT_TYPE { get; set; }
        public string BANK_ACCOUNT { get; set; }
        public string Analysis_1 { get; set; }
        public string Analysis_2 { get; set; }
        public string Analysis_3 { get; set; }
        public string PO_REQUIRED { get; set; }
        public string PO_NO { get; set; }
        public string PO_RECEIVED_DATE { get; set; }
        public string PO_START_DATE { get; set; }
        public string PO_END_DATE { get; set; }
        /// <summary>
        /// The stock, quantity, price, discount, net and tax values are independent strings, and
        /// none is derived from the others in this class.
        /// </summary>
        public string STOCK_CODE { get; set; }
        public string UNIT_OF_SALE { get; set; }
        public string DESCRIPTION { get; set; }
        public string TEXT { get; set; }
        public string COMMENT_1 { get; set; }
        public string COMMENT_2 { get; set; }
        public string QUANTITY { get; set; }
        public string UNIT_PRICE { get; set; }
        public string DISCOUNT_RATE { get; set; }
        public string DISCOUNT_AMOUNT { get; set; }
        public string NET_AMOUNT { get; set; }
        public string TAX_CODE { get; set; }
        public string TAX_RATE { get; set; }
        public string TAX_AMOUNT { get; set; }
        public string NOMINAL_CODE { get; set; }
        public string DEPARTMENT_NUMBER { get; set; }
        public string JOB_NUMBER { get; set; }
        public string JobReference { get; set; }
        public string UNITS { get; set; }
        /// <summary>
        /// ID is 0 on a new instance.
        /// </summary>
        public int ID { get; set; }
        public string ImportTemplateID { get; set; }
        public string MODULE { get; set; }
        public string PRICEUPDATECODE { get; set; }
        public string LicencePORef { get; set; }
        public string LicencePODate { get; set; }
        public string TemplateStatus { get; set; }
        /// <summary>
        /// Invoice or credit-note numbers, dates and credit ranges are independent strings. Nothing
        /// here requires them to be set together.
        /// </summary>
        public string InvoiceOrCreditNoteNumber { get; set; }
        public string InvoiceOrCreditNotesDate { get; set; }
        public string InvoiceOrCreditNote { get; set; }
        public string CreditFromDate { get; set; }
        public string CreditToDate { get; set; }
        public string TERMINATION_DATE { get; set; }
        public string TERMINATION_REASON { get; set; }
        public string LastPriceUpdateDate { get; set; }
        public string PartofFullCredit { get; set; }
        public string CreditInvoiceNo { get; set; }
    }
}
