/*
 * Holds the header of a recurring-invoice template as plain settable properties, with its lines in
 * TemplateDtls and the invoices made from it in PostedInvoiceMsts. Many columns share name and
 * type with PostedInvoiceMst, from the address blocks to the totals, carriage, payment and
 * purchase-order fields, so they copy across directly. The schedule lives in Frequency,
 * FirstInvoiceDate, NoOfInv, NoOfInvPosted and the Next, Final and Last invoice dates. Termination
 * lives in TERMINATED, TERMINATION_DATE and TERMINATION_REASON. No member here checks or updates
 * any other.
 */
using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A recurring-invoice template: the customer, address, frequency, totals and purchase-order terms from which each due invoice is generated.
    /// </summary>
    public class TemplateMst
    {
        public TemplateMst()
        {
            // Made empty here, so that lines can be added before the row is saved or loaded.
            this.TemplateDtls = new HashSet<TemplateDtl>();
            this.PostedInvoiceMsts = new HashSet<PostedInvoiceMst>();
        }

        /// <summary>
        /// The key; a new object holds 0 until it is given one. The line classes and
        /// PostedInvoiceMst keep it as int?.
        /// </summary>
        public int TempNumber { get; set; }
        public string TempName { get; set; }
        public DateTime? DateCreated { get; set; }
        public string AccountID { get; set; }
        /// <summary>
        /// Held as text, not as a FrequencyNo.
        /// </summary>
        public string Frequency { get; set; }
        public DateTime? FirstInvoiceDate { get; set; }
        /// <summary>
        /// Both counts are nullable, so an unset count reads as null, not 0; PostedInvoiceMst has
        /// NoOfPosting in their place.
        /// </summary>
        public int? NoOfInv { get; set; }
        public int? NoOfInvPosted { get; set; }
        public DateTime? NextInvoiceDate { get; set; }
        public DateTime? FinalInvoiceDate { get; set; }
        public DateTime? LastInvoiceDate { get; set; }
        /// <summary>
        /// Completed and Held are plain bools that start false, while TERMINATED further down is
        /// bool?, so a test on it needs == true or GetValueOrDefault.
        /// </summary>
        public bool Completed { get; set; }
        public bool Held { get; set; }
        public short? INVOICE_TYPE_CODE { get; set; }
        public string INVOICE_TYPE { get; set; }
        public int? LAST_INVOICE_NO { get; set; }
        public string NAME { get; set; }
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
        public string NOTES_1 { get; set; }
        public string NOTES_2 { get; set; }
        public string NOTES_3 { get; set; }
        public string ORDER_NUMBER { get; set; }
        public string CONTACT_NAME { get; set; }
        public string TAKEN_BY { get; set; }
        public string CUST_ORDER_NUMBER { get; set; }
        public string CUST_TEL_NUMBER { get; set; }
        public double? ITEMS_NET { get; set; }
        public double? ITEMS_TAX { get; set; }
        public double? ITEMS_GROSS { get; set; }
        public double? NET_AMOUNT_1 { get; set; }
        public double? NET_AMOUNT_2 { get; set; }
        public double? NET_AMOUNT_3 { get; set; }
        public double? NET_AMOUNT_4 { get; set; }
        public double? NET_AMOUNT_5 { get; set; }
        public double? TAX_RATE_1 { get; set; }
        public double? TAX_RATE_2 { get; set; }
        public double? TAX_RATE_3 { get; set; }
        public double? TAX_RATE_4 { get; set; }
        public double? TAX_RATE_5 { get; set; }
        public double? TAX_AMOUNT_1 { get; set; }
        public double? TAX_AMOUNT_2 { get; set; }
        public double? TAX_AMOUNT_3 { get; set; }
        public double? TAX_AMOUNT_4 { get; set; }
        public double? TAX_AMOUNT_5 { get; set; }
        public string CARR_NOM_CODE { get; set; }
        public string CARR_TAX_CODE { get; set; }
        public short? CARR_DEPT_NUMBER { get; set; }
        public string CARR_DEPT_NAME { get; set; }
        public double? CARR_NET { get; set; }
        public double? CARR_TAX { get; set; }
        public double? CARR_GROSS { get; set; }
        public double? INVOICE_NET { get; set; }
        public double? INVOICE_TAX { get; set; }
        public double? INVOICE_GROSS { get; set; }
        public short? CURRENCY { get; set; }
        public double? AMOUNT_PREPAID { get; set; }
        public string PAYMENT_REF { get; set; }
        public short? PAYMENT_TYPE { get; set; }
        public string BANK_ACCOUNT { get; set; }
        /// <summary>
        /// Text here but a bool on PostedInvoiceMst, so copying between the two needs a conversion.
        /// </summary>
        public string POSTED { get; set; }
        public bool? StockPriceUpdate { get; set; }
        public string Analysis_1 { get; set; }
        public string Analysis_2 { get; set; }
        public string Analysis_3 { get; set; }
        public string CONSIGNMENT { get; set; }
        public short? COURIER_NUMBER { get; set; }
        public string COURIER_NAME { get; set; }
        public bool PO_REQUIRED { get; set; }
        public string PO_NO { get; set; }
        public DateTime? PO_RECEIVED_DATE { get; set; }
        public DateTime? PO_START_DATE { get; set; }
        public DateTime? PO_END_DATE { get; set; }
        public string LicencePORef { get; set; }
        public DateTime? LicencePODate { get; set; }
        /// <summary>
        /// Same text type as PriceUpdatePercentage.PriceUpdateCode; LASTKPPRICEUPDATE beside it is
        /// a separate nullable date, and nothing here links the two.
        /// </summary>
        public string PRICEUPDATECODE { get; set; }
        public DateTime? LASTKPPRICEUPDATE { get; set; }
        public DateTime? LASTCREDITNOTEDATE { get; set; }
        /// <summary>
        /// LAST_CREDITNOTE_NO and LASTCREDITNOTEDATE sit apart from LAST_INVOICE_NO, so invoice and
        /// credit-note numbers are kept in separate columns.
        /// </summary>
        public int? LAST_CREDITNOTE_NO { get; set; }
        public bool? TERMINATED { get; set; }
        public DateTime? TERMINATION_DATE { get; set; }
        public string TERMINATION_REASON { get; set; }
        /// <summary>
        /// A byte array, not a date; the row's dates are the DateTime? columns above.
        /// </summary>
        public byte[] Timestamp { get; set; }
        /// <summary>
        /// TemplateDtl has no property pointing back here, so a line is tied to its header only by
        /// its TempNumber value.
        /// </summary>
        public virtual ICollection<TemplateDtl> TemplateDtls { get; set; }
        /// <summary>
        /// PostedInvoiceMst has no TemplateMst property either; its TempNumber is its only way back
        /// to this template.
        /// </summary>
        public virtual ICollection<PostedInvoiceMst> PostedInvoiceMsts { get; set; }
    }
}
