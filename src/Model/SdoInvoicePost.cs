/*
 * Builds one sales invoice through the SDO engine's InvoicePost COM object and frees it
 * afterwards. The constructor creates the post from a workspace and caches its header record and
 * its item collection. Header values are then written through the write-only properties, lines are
 * added with AddItem, and Update commits the post. GetNextNumber asks the post for a number.
 * Destroy has to come last: it releases every COM object held, and the instance cannot be used
 * after that.
 */
using System;
using System.Runtime.InteropServices;
using SdoEng;


namespace SOLVOVIO.Model
{
    /// <summary>
    /// Wraps a single InvoicePost. The three fields are fixed in the constructor and shared by
    /// every member, so one instance covers one posting.
    /// </summary>
    public class SdoInvoicePost
    {
        /// <summary>
        /// The COM post object itself; Update, GetNextNumber and Destroy all act on it.
        /// </summary>
        private readonly InvoicePost _post;
        /// <summary>
        /// Header record of the post, taken with an as-cast, so it is null if the post's Header is
        /// not an SDOFile. Every property setter writes into it.
        /// </summary>
        private readonly SDOFile _header;
        /// <summary>
        /// Item collection of the post, also taken with an as-cast. AddItem appends to it, and
        /// Destroy walks it by index to release each entry.
        /// </summary>
        private readonly SDOCollection _items;


        /// <summary>
        /// The workspace is used only here, to create the post. The header and items are read from
        /// the post straight after, before any other member can run.
        /// </summary>
        public SdoInvoicePost(WorkSpace ws)
        {
            _post = ws.CreateObject("InvoicePost");

            _header = _post.Header as SDOFile;
            _items = _post.Items as SDOCollection;

            // Fixes the post type to sales invoices for every instance. No other member changes
            // _post.Type, though INVOICE_TYPE_CODE writes a separate header field.
            _post.Type = InvoiceType.SalesInvoices;
        }


        public SdoInvoiceItem AddItem()
        {
            // SdoHelper.Add appends a new entry to the item collection. The explicit cast throws
            // InvalidCastException if what it returns is not an InvoiceItem.
            var iitem = (InvoiceItem)SdoHelper.Add(_items);

            // Each call returns a fresh wrapper around the new line. The line itself stays in
            // _items, so Destroy still releases it if the wrapper is dropped.
            return new SdoInvoiceItem(iitem);
        }


        /// <summary>
        /// Returns the post's own success flag unchanged. Nothing is caught here, so COM errors
        /// reach the caller.
        /// </summary>
        public bool Update()
        {
            return _post.Update();
        }



        #region --- Public Properties ---

        /// <summary>
        /// Each property below is write-only: its setter passes the value to SdoHelper.Write
        /// together with a literal field name. That string, not the property name, decides which
        /// header field is set, so the two must be kept in step by hand.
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
        /// Some properties take nullable types. How a null is written to the header is decided by
        /// SdoHelper.Write, not here.
        /// </summary>
        public double? AMOUNT_PREPAID
        {
            set { SdoHelper.Write(_header, "AMOUNT_PREPAID", value); }
        }

        public string BANK_CODE
        {
            set { SdoHelper.Write(_header, "BANK_CODE", value); }
        }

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
        /// The sbyte, short and int setters pass the value with that exact CLR type, so callers
        /// must fit values into those ranges; an sbyte, for example, stops at 127.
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

        /// <summary>
        /// DateTime values are handed on unchanged; no conversion or time-zone handling happens in
        /// this class.
        /// </summary>
        public DateTime INVOICE_DATE
        {
            set { SdoHelper.Write(_header, "INVOICE_DATE", value); }
        }

        public int INVOICE_NUMBER
        {
            set { SdoHelper.Write(_header, "INVOICE_NUMBER", value); }
        }

        /// <summary>
        /// Takes the same InvoiceType enum used for _post.Type in the constructor, but writes it as
        /// a header field instead.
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

        #endregion




        //======================================================================
        #region --- Clean -up ---

        public int GetNextNumber()
        {
            // Delegates straight to the post. The number it returns is not written into
            // INVOICE_NUMBER here, so a caller that wants it on the invoice must set that property
            // itself.
            return _post.GetNextNumber();
        }

        /// <summary>
        /// Frees every COM object this instance holds, the items first and the collection last.
        /// Call it once, after Update, because any later member call would reach released objects.
        /// </summary>
        public void Destroy()
        {
            // Count is read once before the loop, so the bound stays fixed while the items are
            // fetched and released.
            int count = _items.Count;

            // Walks indices 0 through count - 1, passing each one to Item as a short. An empty
            // collection skips the loop entirely.
            for (short i = 0; i < count; i++)
            {
                object item = _items.Item(i);
                // FinalReleaseComObject drops the runtime wrapper's reference count to zero, so
                // the item's COM object is freed however many references the wrapper had gathered.
                Marshal.FinalReleaseComObject(item);
            }

            // The post, header and collection are released only after the items. The items are
            // fetched through _items, so the collection has to stay alive for the loop.
            Marshal.FinalReleaseComObject(_post);
            Marshal.FinalReleaseComObject(_header);
            Marshal.FinalReleaseComObject(_items);
        }
        #endregion
        //======================================================================
    }
}
