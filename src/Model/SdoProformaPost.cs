/*
 * Builds and posts a proforma invoice through the SdoEng COM library. The constructor creates an
 * InvoicePost from the given WorkSpace, fixes its type as a proforma invoice, and caches its
 * header record and item collection. The write-only properties each copy one named header field in
 * through SdoHelper.Write, and AddItem appends a line to the item collection. A caller sets fields
 * and adds items, then calls Update to commit, and calls Destroy last, because it releases the COM
 * objects every other member uses.
 */
using System;
using System.Runtime.InteropServices;

using SdoEng;

using SOLVOVIO;

namespace SOLVOVIO.Model
{
    public class SdoProformaPost
    {
        /// <summary>
        /// The COM post that owns the header and items; Update and GetNextNumber call straight
        /// through to it.
        /// </summary>
        private readonly InvoicePost _post;
        /// <summary>
        /// Fetched with an `as` cast, so if Header is not an SDOFile this field is null, and every
        /// property setter then hands null to SdoHelper.Write.
        /// </summary>
        private readonly SDOFile _header;
        /// <summary>
        /// Also fetched with `as`, so it can be null in the same way; AddItem and Destroy both use
        /// it.
        /// </summary>
        private readonly SDOCollection _items;

        /// <summary>
        /// The result of CreateObject is hard-cast, so an object of another type throws
        /// InvalidCastException here, before any field beyond _post is set. The type is set on the
        /// post itself, separately from the INVOICE_TYPE_CODE header field.
        /// </summary>
        public SdoProformaPost(WorkSpace ws)
        {
            _post = (InvoicePost)ws.CreateObject("InvoicePost");
            _header = _post.Header as SDOFile;
            _items = _post.Items as SDOCollection;
            _post.Type = InvoiceType.SDO_DT_CT_PROFORMA_INVOICE;
        }

        /// <summary>
        /// SdoHelper.Add creates the new entry in the item collection, and the hard cast throws if
        /// it is not an InvoiceItem. Each call adds one more line, so calling it twice gives two
        /// items. The returned SdoInvoiceItem wraps that COM item and becomes unusable once Destroy
        /// has released the items.
        /// </summary>
        public SdoInvoiceItem AddItem()
        {
            var item = (InvoiceItem) SdoHelper.Add(_items);
            return new SdoInvoiceItem(item);
        }

        /// <summary>
        /// Returns the post's own success flag rather than throwing, so the caller must check it.
        /// Header fields and items set before this call are what gets committed.
        /// </summary>
        public bool Update()
        {
            return _post.Update();
        }


        /// <summary>
        /// Every property from here on has only a setter: the value goes straight into the header
        /// field whose name matches the property, and nothing can be read back. The nullable ones
        /// pass a null value through to SdoHelper.Write unchanged.
        /// </summary>
        public string ACCOUNT_REF { set { SdoHelper.Write(_header, "ACCOUNT_REF", value); } }
        public string ADDRESS_1 { set { SdoHelper.Write(_header, "ADDRESS_1", value); } }
        public string ADDRESS_2 { set { SdoHelper.Write(_header, "ADDRESS_2", value); } }
        public string ADDRESS_3 { set { SdoHelper.Write(_header, "ADDRESS_3", value); } }
        public string ADDRESS_4 { set { SdoHelper.Write(_header, "ADDRESS_4", value); } }
        public string ADDRESS_5 { set { SdoHelper.Write(_header, "ADDRESS_5", value); } }
        public double? AMOUNT_PREPAID { set { SdoHelper.Write(_header, "AMOUNT_PREPAID", value); } }
        public string BANK_CODE { set { SdoHelper.Write(_header, "BANK_CODE", value); } }
        public double BASE_AMOUNT_PAID { set { SdoHelper.Write(_header, "BASE_AMOUNT_PAID", value); } }
        public double BASE_CARR_NET { set { SdoHelper.Write(_header, "BASE_CARR_NET", value); } }
        public double BASE_CARR_TAX { set { SdoHelper.Write(_header, "BASE_CARR_TAX", value); } }
        public double BASE_NETVALUE_DISCOUNT { set { SdoHelper.Write(_header, "BASE_NETVALUE_DISCOUNT", value); } }
        public double BASE_SETT_DISC_RATE { set { SdoHelper.Write(_header, "BASE_SETT_DISC_RATE", value); } }
        public double BASE_TOT_NET { set { SdoHelper.Write(_header, "BASE_TOT_NET", value); } }
        public double BASE_TOT_TAX { set { SdoHelper.Write(_header, "BASE_TOT_TAX", value); } }
        public short? CARR_DEPT_NUMBER { set { SdoHelper.Write(_header, "CARR_DEPT_NUMBER", value); } }
        public double? CARR_NET { set { SdoHelper.Write(_header, "CARR_NET", value); } }
        public string CARR_NOM_CODE { set { SdoHelper.Write(_header, "CARR_NOM_CODE", value); } }
        public double? CARR_TAX { set { SdoHelper.Write(_header, "CARR_TAX", value); } }
        public short CARR_TAX_CODE { set { SdoHelper.Write(_header, "CARR_TAX_CODE", value); } }
        public string CONSIGNMENT_REF { set { SdoHelper.Write(_header, "CONSIGNMENT_REF", value); } }
        public string CONTACT_NAME { set { SdoHelper.Write(_header, "CONTACT_NAME", value); } }
        public short COURIER { set { SdoHelper.Write(_header, "COURIER", value); } }
        /// <summary>
        /// CURRENCY and the other sbyte properties take values in the range -128 to 127; a wider
        /// number must be cast by the caller before it reaches here.
        /// </summary>
        public sbyte CURRENCY { set { SdoHelper.Write(_header, "CURRENCY", value); } }
        public sbyte CURRENCY_USED { set { SdoHelper.Write(_header, "CURRENCY_USED", value); } }
        public double CUST_DISC_RATE { set { SdoHelper.Write(_header, "CUST_DISC_RATE", value); } }
        public string CUST_ORDER_NUMBER { set { SdoHelper.Write(_header, "CUST_ORDER_NUMBER", value); } }
        public string CUST_TEL_NUMBER { set { SdoHelper.Write(_header, "CUST_TEL_NUMBER", value); } }
        public short DEF_TAX_CODE { set { SdoHelper.Write(_header, "DEF_TAX_CODE", value); } }
        public string DEL_ADDRESS_1 { set { SdoHelper.Write(_header, "DEL_ADDRESS_1", value); } }
        public string DEL_ADDRESS_2 { set { SdoHelper.Write(_header, "DEL_ADDRESS_2", value); } }
        public string DEL_ADDRESS_3 { set { SdoHelper.Write(_header, "DEL_ADDRESS_3", value); } }
        public string DEL_ADDRESS_4 { set { SdoHelper.Write(_header, "DEL_ADDRESS_4", value); } }
        public string DEL_ADDRESS_5 { set { SdoHelper.Write(_header, "DEL_ADDRESS_5", value); } }
        public short DELETED_FLAG { set { SdoHelper.Write(_header, "DELETED_FLAG", value); } }
        public string DELIVERY_NAME { set { SdoHelper.Write(_header, "DELIVERY_NAME", value); } }
        public string DISCOUNT_COMMENT1 { set { SdoHelper.Write(_header, "DISCOUNT_COMMENT1", value); } }
        public string DISCOUNT_COMMENT2 { set { SdoHelper.Write(_header, "DISCOUNT_COMMENT2", value); } }
        public sbyte DISCOUNT_TYPE { set { SdoHelper.Write(_header, "DISCOUNT_TYPE", value); } }
        public string DUNS_NUMBER { set { SdoHelper.Write(_header, "DUNS_NUMBER", value); } }
        public sbyte EMAILED { set { SdoHelper.Write(_header, "EMAILED", value); } }
        public double EURO_GROSS { set { SdoHelper.Write(_header, "EURO_GROSS", value); } }
        public double EURO_RATE { set { SdoHelper.Write(_header, "EURO_RATE", value); } }
        public int EXTERNAL_USAGE { set { SdoHelper.Write(_header, "EXTERNAL_USAGE", value); } }
        public int FIRST_ITEM { set { SdoHelper.Write(_header, "FIRST_ITEM", value); } }
        public double FOREIGN_GROSS { set { SdoHelper.Write(_header, "FOREIGN_GROSS", value); } }
        public double FOREIGN_RATE { set { SdoHelper.Write(_header, "FOREIGN_RATE", value); } }
        public short GLOBAL_DEPT_NUMBER { set { SdoHelper.Write(_header, "GLOBAL_DEPT_NUMBER", value); } }
        public string GLOBAL_DETAILS { set { SdoHelper.Write(_header, "GLOBAL_DETAILS", value); } }
        public string GLOBAL_NOM_CODE { set { SdoHelper.Write(_header, "GLOBAL_NOM_CODE", value); } }
        public short GLOBAL_TAX_CODE { set { SdoHelper.Write(_header, "GLOBAL_TAX_CODE", value); } }
        public DateTime INVOICE_DATE { set { SdoHelper.Write(_header, "INVOICE_DATE", value); } }
        public int INVOICE_NUMBER { set { SdoHelper.Write(_header, "INVOICE_NUMBER", value); } }
        /// <summary>
        /// This writes only the header field. It does not change _post.Type, which the constructor
        /// set, so the two can be given different values.
        /// </summary>
        public InvoiceType INVOICE_TYPE_CODE { set { SdoHelper.Write(_header, "INVOICE_TYPE_CODE", value); } }
        public double? ITEMS_NET { set { SdoHelper.Write(_header, "ITEMS_NET", value); } }
        public double? ITEMS_TAX { set { SdoHelper.Write(_header, "ITEMS_TAX", value); } }
        public double LAST_NETVALUE_DISCOUNT { set { SdoHelper.Write(_header, "LAST_NETVALUE_DISCOUNT", value); } }
        /// <summary>
        /// Like the other DateTime properties, the value is handed to SdoHelper.Write as a
        /// DateTime, and any conversion happens there.
        /// </summary>
        public DateTime LAST_UPDATED { set { SdoHelper.Write(_header, "LAST_UPDATED", value); } }
        public string NAME { set { SdoHelper.Write(_header, "NAME", value); } }
        public string NETVALUE_DESCRIPTION { set { SdoHelper.Write(_header, "NETVALUE_DESCRIPTION", value); } }
        public double NETVALUE_DISCOUNT { set { SdoHelper.Write(_header, "NETVALUE_DISCOUNT", value); } }
        public double NETVALUE_DISCOUNT_PERCENT { set { SdoHelper.Write(_header, "NETVALUE_DISCOUNT_PERCENT", value); } }
        public string NOTES_1 { set { SdoHelper.Write(_header, "NOTES_1", value); } }
        public string NOTES_2 { set { SdoHelper.Write(_header, "NOTES_2", value); } }
        public string NOTES_3 { set { SdoHelper.Write(_header, "NOTES_3", value); } }
        public string ORDER_NUMBER { set { SdoHelper.Write(_header, "ORDER_NUMBER", value); } }
        public string PAYMENT_REF { set { SdoHelper.Write(_header, "PAYMENT_REF", value); } }
        public short PAYMENT_TAX_CODE { set { SdoHelper.Write(_header, "PAYMENT_TAX_CODE", value); } }
        public sbyte? PAYMENT_TYPE { set { SdoHelper.Write(_header, "PAYMENT_TYPE", value); } }
        public sbyte POSTED_CODE { set { SdoHelper.Write(_header, "POSTED_CODE", value); } }
        public string PRACTICE_SOLUTIONS_REFN { set { SdoHelper.Write(_header, "PRACTICE_SOLUTIONS_REFN", value); } }
        public sbyte PRINTED_CODE { set { SdoHelper.Write(_header, "PRINTED_CODE", value); } }
        public DateTime QUOTE_EXPIRY { set { SdoHelper.Write(_header, "QUOTE_EXPIRY", value); } }
        public short QUOTE_STATUS { set { SdoHelper.Write(_header, "QUOTE_STATUS", value); } }
        public DateTime RECORD_CREATE_DATE { set { SdoHelper.Write(_header, "RECORD_CREATE_DATE", value); } }
        public short RECORD_DELETED { set { SdoHelper.Write(_header, "RECORD_DELETED", value); } }
        public DateTime RECORD_MODIFY_DATE { set { SdoHelper.Write(_header, "RECORD_MODIFY_DATE", value); } }
        public string RECURRING_REFERENCE { set { SdoHelper.Write(_header, "RECURRING_REFERENCE", value); } }
        public sbyte SEND_VIA_EMAIL { set { SdoHelper.Write(_header, "SEND_VIA_EMAIL", value); } }
        public double SETTLEMENT_DISC_RATE { set { SdoHelper.Write(_header, "SETTLEMENT_DISC_RATE", value); } }
        public short SETTLEMENT_DUE_DAYS { set { SdoHelper.Write(_header, "SETTLEMENT_DUE_DAYS", value); } }
        public sbyte STATUS { set { SdoHelper.Write(_header, "STATUS", value); } }
        public string TAKEN_BY { set { SdoHelper.Write(_header, "TAKEN_BY", value); } }
        public string COURIER_NAME { set { SdoHelper.Write(_header, "COURIER_NAME", value); } }
        public string ANALYSIS_1 { set { SdoHelper.Write(_header, "ANALYSIS_1", value); } }
        public string ANALYSIS_2 { set { SdoHelper.Write(_header, "ANALYSIS_2", value); } }
        public string ANALYSIS_3 { set { SdoHelper.Write(_header, "ANALYSIS_3", value); } }

        /// <summary>
        /// Delegates to the post with no local state, so calling it twice simply asks the COM
        /// object twice.
        /// </summary>
        public int GetNextNumber()
        {
            return _post.GetNextNumber();
        }

        /// <summary>
        /// Releases the item objects first, then the post, header and collection. After this, any
        /// setter, AddItem, Update or GetNextNumber works on released COM objects and fails, so it
        /// must be the last call.
        /// </summary>
        public void Destroy()
        {
            // The count is read once before the loop, and items are fetched by index from 0 up to
            // count minus one. For example, with three items the loop releases indices 0, 1 and 2.
            var count = _items.Count;
            for (short i = 0; i < count; i++)
            {
                var item = _items.Item(i);
                // FinalReleaseComObject drops every reference the runtime holds for this item, not
                // just one, so any wrapper still using the same object loses it too.
                Marshal.FinalReleaseComObject(item);
            }

            // The post, header and collection are released only after the loop, because the loop
            // still reads _items.Count and _items.Item.
            Marshal.FinalReleaseComObject(_post);
            Marshal.FinalReleaseComObject(_header);
            Marshal.FinalReleaseComObject(_items);
        }
    }
}
