/*
 * Builds a credit note in the SdoEng engine through COM and posts it. The constructor creates an
 * InvoicePost from the workspace, keeps its header record and item collection, and marks the post
 * as a credit note. Callers then set header values through write-only properties, each of which
 * forwards one named field to SdoHelper.Write. They add lines with AddItem, fill them through the
 * returned SdoInvoiceItem, and call Update to post. Destroy releases the line objects, the post,
 * the header and the collection, so it comes last, once nothing will touch this object again.
 */
using System;
using System.Runtime.InteropServices;
using SdoEng;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Holds no values of its own: every property setter writes straight into the COM header, so
    /// nothing set here can be read back through this class.
    /// </summary>
    public class SdoCreditPost
    {
        /// <summary>
        /// The COM post object; Update, GetNextNumber and the credit note type all go through it,
        /// and Destroy releases it.
        /// </summary>
        private readonly InvoicePost _post;
        /// <summary>
        /// Header record of the post, the target of every property setter below; it is cast with
        /// as, so it is null if Header is not an SDOFile.
        /// </summary>
        private readonly SDOFile _header;
        /// <summary>
        /// Line collection of the post; AddItem appends to it and Destroy walks it by index to
        /// release each line.
        /// </summary>
        private readonly SDOCollection _items;
        /// <summary>
        /// Creates the post from the given workspace and caches its header and items, so each later
        /// setter and AddItem reuses the same COM objects instead of asking the post again.
        /// </summary>
        public SdoCreditPost(WorkSpace ws)
        {
            // The engine picks the object kind by this string; the direct cast throws
            // InvalidCastException if what comes back is not an InvoicePost.
            _post = (InvoicePost)ws.CreateObject("InvoicePost");
            _header = _post.Header as SDOFile;
            _items = _post.Items as SDOCollection;
            // Set once here, before the caller writes any field, so a post built through this
            // class starts as a credit note; INVOICE_TYPE_CODE below writes a header field by name
            // and does not touch this property.
            _post.Type = InvoiceType.InvoiceTypeCreditNote;
        }
        /// <summary>
        /// Appends a new line to the item collection and hands back a wrapper for filling it; the
        /// wrapper holds that COM item, so its setters change the line that Update will post.
        /// </summary>
        public SdoInvoiceItem AddItem()
        {
            // SdoHelper.Add returns the new element untyped; the direct cast throws if it is not
            // an InvoiceItem.
            var item = (InvoiceItem)SdoHelper.Add(_items);
            return new SdoInvoiceItem(item);
        }
        /// <summary>
        /// Posts the header and all added lines in one call and returns the engine's success flag;
        /// a false result reaches the caller unchanged, and no exception is raised here.
        /// </summary>
        public bool Update()
        {
            return _post.Update();
        }
        /// <summary>
        /// Every setter from here on follows one pattern: the string names the header field, and
        /// the value goes to SdoHelper.Write with its declared type. The string is the only link
        /// between property and field, so renaming a property leaves the field unchanged, and the
        /// compiler does not catch a mistyped name.
        /// </summary>
        public string ACCOUNT_REF
        {
            set { SdoHelper.Write(_header, "ACCOUNT_REF", value); }
        }
        public string ADDRESS_1
        {
            set { SdoHelper.Write(_header, "ADDRESS_1", value); }
        }
        public string ADDRESS_2
        {
            set { SdoHelper.Write(_header, "ADDRESS_2", value); }
        }
        public string ADDRESS_3
        {
            set { SdoHelper.Write(_header, "ADDRESS_3", value); }
        }
        public string ADDRESS_4
        {
            set { SdoHelper.Write(_header, "ADDRESS_4", value); }
        }
        public string ADDRESS_5
        {
            set { SdoHelper.Write(_header, "ADDRESS_5", value); }
        }
        /// <summary>
        /// A nullable setter: null is handed to SdoHelper.Write as it is, and SdoHelper decides
        /// what an empty value means for the field.
        /// </summary>
        public double? AMOUNT_PREPAID
        {
            set { SdoHelper.Write(_header, "AMOUNT_PREPAID", value); }
        }
        public string BANK_CODE
        {
            set { SdoHelper.Write(_header, "BANK_CODE", value); }
        }
        /// <summary>
        /// Non-nullable, unlike AMOUNT_PREPAID: the caller cannot pass null here, so the only way
        /// to leave the field alone is not to call the setter at all.
        /// </summary>
        public double BASE_AMOUNT_PAID
        {
            set { SdoHelper.Write(_header, "BASE_AMOUNT_PAID", value); }
        }
        public double BASE_CARR_NET
        {
            set { SdoHelper.Write(_header, "BASE_CARR_NET", value); }
        }
        public double BASE_CARR_TAX
        {
            set { SdoHelper.Write(_header, "BASE_CARR_TAX", value); }
        }
        public double BASE_NETVALUE_DISCOUNT
        {
            set { SdoHelper.Write(_header, "BASE_NETVALUE_DISCOUNT", value); }
        }
        public double BASE_SETT_DISC_RATE
        {
            set { SdoHelper.Write(_header, "BASE_SETT_DISC_RATE", value); }
        }
        public double BASE_TOT_NET
        {
            set { SdoHelper.Write(_header, "BASE_TOT_NET", value); }
        }
        public double BASE_TOT_TAX
        {
            set { SdoHelper.Write(_header, "BASE_TOT_TAX", value); }
        }
        public short? CARR_DEPT_NUMBER
        {
            set { SdoHelper.Write(_header, "CARR_DEPT_NUMBER", value); }
        }
        public double? CARR_NET
        {
            set { SdoHelper.Write(_header, "CARR_NET", value); }
        }
        public string CARR_NOM_CODE
        {
            set { SdoHelper.Write(_header, "CARR_NOM_CODE", value); }
        }
        public double? CARR_TAX
        {
            set { SdoHelper.Write(_header, "CARR_TAX", value); }
        }
        public short CARR_TAX_CODE
        {
            set { SdoHelper.Write(_header, "CARR_TAX_CODE", value); }
        }
        public string CONSIGNMENT_REF
        {
            set { SdoHelper.Write(_header, "CONSIGNMENT_REF", value); }
        }
        public string CONTACT_NAME
        {
            set { SdoHelper.Write(_header, "CONTACT_NAME", value); }
        }
        public short COURIER
        {
            set { SdoHelper.Write(_header, "COURIER", value); }
        }
        /// <summary>
        /// sbyte, not int: the declared type of each property is what reaches SdoHelper.Write, so
        /// changing it changes the type of value written to the field.
        /// </summary>
        public sbyte CURRENCY
        {
            set { SdoHelper.Write(_header, "CURRENCY", value); }
        }
        public sbyte CURRENCY_USED
        {
            set { SdoHelper.Write(_header, "CURRENCY_USED", value); }
        }
        public double CUST_DISC_RATE
        {
            set { SdoHelper.Write(_header, "CUST_DISC_RATE", value); }
        }
        public string CUST_ORDER_NUMBER
        {
            set { SdoHelper.Write(_header, "CUST_ORDER_NUMBER", value); }
        }
        public string CUST_TEL_NUMBER
        {
            set { SdoHelper.Write(_header, "CUST_TEL_NUMBER", value); }
        }
        public short DEF_TAX_CODE
        {
            set { SdoHelper.Write(_header, "DEF_TAX_CODE", value); }
        }
        public string DEL_ADDRESS_1
        {
            set { SdoHelper.Write(_header, "DEL_ADDRESS_1", value); }
        }
        public string DEL_ADDRESS_2
        {
            set { SdoHelper.Write(_header, "DEL_ADDRESS_2", value); }
        }
        public string DEL_ADDRESS_3
        {
            set { SdoHelper.Write(_header, "DEL_ADDRESS_3", value); }
        }
        public string DEL_ADDRESS_4
        {
            set { SdoHelper.Write(_header, "DEL_ADDRESS_4", value); }
        }
        public string DEL_ADDRESS_5
        {
            set { SdoHelper.Write(_header, "DEL_ADDRESS_5", value); }
        }
        public short DELETED_FLAG
        {
            set { SdoHelper.Write(_header, "DELETED_FLAG", value); }
        }
        public string DELIVERY_NAME
        {
            set { SdoHelper.Write(_header, "DELIVERY_NAME", value); }
        }
        public string DISCOUNT_COMMENT1
        {
            set { SdoHelper.Write(_header, "DISCOUNT_COMMENT1", value); }
        }
        public string DISCOUNT_COMMENT2
        {
            set { SdoHelper.Write(_header, "DISCOUNT_COMMENT2", value); }
        }
        public sbyte DISCOUNT_TYPE
        {
            set { SdoHelper.Write(_header, "DISCOUNT_TYPE", value); }
        }
        public string DUNS_NUMBER
        {
            set { SdoHelper.Write(_header, "DUNS_NUMBER", value); }
        }
        public sbyte EMAILED
        {
            set { SdoHelper.Write(_header, "EMAILED", value); }
        }
        public double EURO_GROSS
        {
            set { SdoHelper.Write(_header, "EURO_GROSS", value); }
        }
        public double EURO_RATE
        {
            set { SdoHelper.Write(_header, "EURO_RATE", value); }
        }
        public int EXTERNAL_USAGE
        {
            set { SdoHelper.Write(_header, "EXTERNAL_USAGE", value); }
        }
        public int FIRST_ITEM
        {
            set { SdoHelper.Write(_header, "FIRST_ITEM", value); }
        }
        public double FOREIGN_GROSS
        {
            set { SdoHelper.Write(_header, "FOREIGN_GROSS", value); }
        }
        public double FOREIGN_RATE
        {
            set { SdoHelper.Write(_header, "FOREIGN_RATE", value); }
        }
        public short GLOBAL_DEPT_NUMBER
        {
            set { SdoHelper.Write(_header, "GLOBAL_DEPT_NUMBER", value); }
        }
        public string GLOBAL_DETAILS
        {
            set { SdoHelper.Write(_header, "GLOBAL_DETAILS", value); }
        }
        public string GLOBAL_NOM_CODE
        {
            set { SdoHelper.Write(_header, "GLOBAL_NOM_CODE", value); }
        }
        public short GLOBAL_TAX_CODE
        {
            set { SdoHelper.Write(_header, "GLOBAL_TAX_CODE", value); }
        }
        public DateTime INVOICE_DATE
        {
            set { SdoHelper.Write(_header, "INVOICE_DATE", value); }
        }
        /// <summary>
        /// Writes the number to the header; GetNextNumber below only reads the next number from the
        /// post and does not set this field itself.
        /// </summary>
        public int INVOICE_NUMBER
        {
            set { SdoHelper.Write(_header, "INVOICE_NUMBER", value); }
        }
        /// <summary>
        /// Writes the header field named INVOICE_TYPE_CODE by name; the post Type set in the
        /// constructor is a separate property, and this setter does not change it.
        /// </summary>
        public InvoiceType INVOICE_TYPE_CODE
        {
            set { SdoHelper.Write(_header, "INVOICE_TYPE_CODE", value); }
        }
        public double? ITEMS_NET
        {
            set { SdoHelper.Write(_header, "ITEMS_NET", value); }
        }
        public double? ITEMS_TAX
        {
            set { SdoHelper.Write(_header, "ITEMS_TAX", value); }
        }
        public double LAST_NETVALUE_DISCOUNT
        {
            set { SdoHelper.Write(_header, "LAST_NETVALUE_DISCOUNT", value); }
        }
        public DateTime LAST_UPDATED
        {
            set { SdoHelper.Write(_header, "LAST_UPDATED", value); }
        }
        public string NAME
        {
            set { SdoHelper.Write(_header, "NAME", value); }
        }
        public string NETVALUE_DESCRIPTION
        {
            set { SdoHelper.Write(_header, "NETVALUE_DESCRIPTION", value); }
        }
        public double NETVALUE_DISCOUNT
        {
            set { SdoHelper.Write(_header, "NETVALUE_DISCOUNT", value); }
        }
        public double NETVALUE_DISCOUNT_PERCENT
        {
            set { SdoHelper.Write(_header, "NETVALUE_DISCOUNT_PERCENT", value); }
        }
        public string NOTES_1
        {
            set { SdoHelper.Write(_header, "NOTES_1", value); }
        }
        public string NOTES_2
        {
            set { SdoHelper.Write(_header, "NOTES_2", value); }
        }
        public string NOTES_3
        {
            set { SdoHelper.Write(_header, "NOTES_3", value); }
        }
        public string ORDER_NUMBER
        {
            set { SdoHelper.Write(_header, "ORDER_NUMBER", value); }
        }
        public string PAYMENT_REF
        {
            set { SdoHelper.Write(_header, "PAYMENT_REF", value); }
        }
        public short PAYMENT_TAX_CODE
        {
            set { SdoHelper.Write(_header, "PAYMENT_TAX_CODE", value); }
        }
        public sbyte? PAYMENT_TYPE
        {
            set { SdoHelper.Write(_header, "PAYMENT_TYPE", value); }
        }
        public sbyte POSTED_CODE
        {
            set { SdoHelper.Write(_header, "POSTED_CODE", value); }
        }
        public string PRACTICE_SOLUTIONS_REFN
        {
            set { SdoHelper.Write(_header, "PRACTICE_SOLUTIONS_REFN", value); }
        }
        public sbyte PRINTED_CODE
        {
            set { SdoHelper.Write(_header, "PRINTED_CODE", value); }
        }
        public DateTime QUOTE_EXPIRY
        {
            set { SdoHelper.Write(_header, "QUOTE_EXPIRY", value); }
        }
        public short QUOTE_STATUS
        {
            set { SdoHelper.Write(_header, "QUOTE_STATUS", value); }
        }
        public DateTime RECORD_CREATE_DATE
        {
            set { SdoHelper.Write(_header, "RECORD_CREATE_DATE", value); }
        }
        public short RECORD_DELETED
        {
            set { SdoHelper.Write(_header, "RECORD_DELETED", value); }
        }
        public DateTime RECORD_MODIFY_DATE
        {
            set { SdoHelper.Write(_header, "RECORD_MODIFY_DATE", value); }
        }
        public string RECURRING_REFERENCE
        {
            set { SdoHelper.Write(_header, "RECURRING_REFERENCE", value); }
        }
        public sbyte SEND_VIA_EMAIL
        {
            set { SdoHelper.Write(_header, "SEND_VIA_EMAIL", value); }
        }
        public double SETTLEMENT_DISC_RATE
        {
            set { SdoHelper.Write(_header, "SETTLEMENT_DISC_RATE", value); }
        }
        public short SETTLEMENT_DUE_DAYS
        {
            set { SdoHelper.Write(_header, "SETTLEMENT_DUE_DAYS", value); }
        }
        public sbyte STATUS
        {
            set { SdoHelper.Write(_header, "STATUS", value); }
        }
        public string TAKEN_BY
        {
            set { SdoHelper.Write(_header, "TAKEN_BY", value); }
        }
        public string COURIER_NAME
        {
            set { SdoHelper.Write(_header, "COURIER_NAME", value); }
        }
        /// <summary>
        /// ANALYSIS_1 to ANALYSIS_3 are three separate fields written the same way; each is written
        /// only if the caller assigns it.
        /// </summary>
        public string ANALYSIS_1
        {
            set { SdoHelper.Write(_header, "ANALYSIS_1", value); }
        }
        public string ANALYSIS_2
        {
            set { SdoHelper.Write(_header, "ANALYSIS_2", value); }
        }
        public string ANALYSIS_3
        {
            set { SdoHelper.Write(_header, "ANALYSIS_3", value); }
        }
        /// <summary>
        /// Asks the post for the next number and returns it unchanged; nothing here stores it, so
        /// the caller decides where to use it.
        /// </summary>
        public int GetNextNumber()
        {
            return _post.GetNextNumber();
        }
        /// <summary>
        /// Releases every COM object this wrapper touched: each line in the collection first, then
        /// the post, header and collection. FinalReleaseComObject drops the runtime wrapper's
        /// reference count to zero, so any member of this class that is used afterwards throws.
        /// </summary>
        public void Destroy()
        {
            // Count is read once before the loop; with three lines num is 3, and the loop releases
            // the items at indexes 0, 1 and 2.
            var num = _items.Count;
            for (short i = 0; i < num; i++)
            {
                var o = _items.Item(i);
                Marshal.FinalReleaseComObject(o);
            }
            // Header and Items were obtained from the post but each is held through its own
            // runtime wrapper, so each needs its own final release after the post.
            Marshal.FinalReleaseComObject(_post);
            Marshal.FinalReleaseComObject(_header);
            Marshal.FinalReleaseComObject(_items);
        }
    }
}
