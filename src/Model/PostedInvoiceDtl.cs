/*
 * Holds one line of an invoice or credit note as plain settable properties with no logic of its
 * own. It has every property of TemplateDtl under the same name and type, so a template line
 * copies across field by field. It adds Post_Number and INVOICE_NO, and a PostedInvoiceMst link
 * back to its header.
 */
using System;
using System.Collections.Generic;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// One line of an invoice or credit note.
    /// </summary>
    public class PostedInvoiceDtl
    {
        public int Id { get; set; }
        /// <summary>
        /// The header's key PostedInvoiceMst.Post_Number is a plain int; here it is int?, so a line
        /// can be held without one.
        /// </summary>
        public int? Post_Number { get; set; }
        public int? TempNumber { get; set; }
        public int? INVOICE_NO { get; set; }
        public short? ITEM_NUMBER { get; set; }
        public short? SERVICE_FLAG { get; set; }
        public string STOCK_CODE { get; set; }
        public string UNIT_OF_SALE { get; set; }
        public string DESCRIPTION { get; set; }
        public string TEXT { get; set; }
        public string COMMENT_1 { get; set; }
        public string COMMENT_2 { get; set; }
        /// <summary>
        /// Quantities and amounts are nullable doubles: an empty column reads as null, not 0, so
        /// sums over lines must deal with null themselves.
        /// </summary>
        public double? QUANTITY { get; set; }
        public double? UNIT_PRICE { get; set; }
        public double? DISCOUNT_RATE { get; set; }
        public double? DISCOUNT_AMOUNT { get; set; }
        public double? NET_AMOUNT { get; set; }
        public string TAX_CODE { get; set; }
        public double? TAX_RATE { get; set; }
        public double? TAX_AMOUNT { get; set; }
        public string NOMINAL_CODE { get; set; }
        public short? DEPT_NUMBER { get; set; }
        public string DEPT_NAME { get; set; }
        public string JOB_NUMBER { get; set; }
        public string JobReference { get; set; }
        public double? FULL_NET_AMOUNT { get; set; }
        public double? GROSS_AMOUNT { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DELIVERY_DATE { get; set; }
        public double? ADD_DISC_RATE { get; set; }
        public string Status { get; set; }
        public string RejectStatus { get; set; }
        public int? ProjectID { get; set; }
        public string MODULE { get; set; }
        public double? UNITS { get; set; }
        public virtual PostedInvoiceMst PostedInvoiceMst { get; set; }
    }
}
