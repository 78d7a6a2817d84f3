/*
 * Builds one sales order posting through a COM workspace. It creates a "SopPost" object, exposes
 * its header fields as write-only setters and hands out SdoSOPItem wrappers for new lines. Header
 * and item writes both go through SdoHelper. A caller constructs the post, sets header fields,
 * adds and fills items, then calls Update, whose bool result comes straight from the posting
 * object. Destroy releases the item objects, then the post, header and collection COM references,
 * so it must be the last call made on an instance.
 */
using System;
using System.Runtime.InteropServices;
using SdoEng;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Wraps a single SopPost together with its header and item collection. All three are fetched
    /// once in the constructor and shared by every member until Destroy releases them.
    /// </summary>
    public class SdoSOPPost
    {
        /// <summary>
        /// The posting object itself. Update, GetNextNumber and Destroy act on it directly.
        /// </summary>
        private readonly SopPost _post;
        /// <summary>
        /// The post's header, as an SDOFile. Every header property setter below writes to it
        /// through SdoHelper.Write.
        /// </summary>
        private readonly SDOFile _header;
        /// <summary>
        /// The post's line collection. AddItem appends to it, and Destroy walks it to release each
        /// entry.
        /// </summary>
        private readonly SDOCollection _items;

        /// <summary>
        /// The header and item collection are read from the new post with `as`. If either object is
        /// not of the expected type, that field is null rather than the constructor throwing. The
        /// later writes or AddItem calls then receive that null.
        /// </summary>
        public SdoSOPPost(WorkSpace ws)
        {
            _post = (SopPost)ws.CreateObject("SopPost");
            _header = _post.Header as SDOFile;
            _items = _post.Items as SDOCollection;
        }

        /// <summary>
        /// The new line comes from SdoHelper.Add on the post's collection and is cast to SopItem. A
        /// hard cast is used, so a different type throws InvalidCastException here. The returned
        /// wrapper writes straight into that line, so its fields can be set at any point before
        /// Update.
        /// </summary>
        public SdoSOPItem AddItem()
        {
            var item = (SopItem)SdoHelper.Add(_items);
            return new SdoSOPItem(item);
        }

        /// <summary>
        /// Returns the SopPost's own Update result without interpreting it. Header and item values
        /// must all be assigned before this call to be included.
        /// </summary>
        public bool Update()
        {
            return _post.Update();
        }

        #region SDO Fields

        /// <summary>
        /// Writes to the header, not the post object. The literal must match the property name,
        /// since it alone decides which header field is set.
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
        /// Nullable, so a null assignment is passed to SdoHelper.Write unchanged. The same holds
        /// for CARR_NET, CARR_TAX, ITEMS_NET, ITEMS_TAX and the other nullable setters.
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

        /// <summary>
        /// DateTime setters pass the value unchanged. Any conversion to the header's date format is
        /// left to SdoHelper.Write.
        /// </summary>
        public DateTime DESPATCH_DATE
        {
            set { SdoHelper.Write(_header, "DESPATCH_DATE", value); }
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

        public int INVOICE_NUMBER
        {
            set { SdoHelper.Write(_header, "INVOICE_NUMBER", value); }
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

        public DateTime ORDER_DATE
        {
            set { SdoHelper.Write(_header, "ORDER_DATE", value); }
        }

        public int ORDER_NUMBER
        {
            set { SdoHelper.Write(_header, "ORDER_NUMBER", value); }
        }

        /// <summary>
        /// Takes the InvoiceType enum value and hands it to SdoHelper.Write as is. Any conversion
        /// to the header field's stored form happens inside that helper.
        /// </summary>
        public InvoiceType ORDER_TYPE
        {
            set { SdoHelper.Write(_header, "ORDER_TYPE", value); }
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

        /// <summary>
        /// Setters below this point keep the same pattern. Their position outside alphabetical
        /// order has no effect, because each write is independent.
        /// </summary>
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

        #endregion SDO Fields

        #region Custom Fields

        #endregion Custom Fields

        #region SDO Functions

        /// <summary>
        /// Delegates to the posting object and returns its value unchanged. This class does not
        /// assign the result to any field, such as ORDER_NUMBER.
        /// </summary>
        public int GetNextNumber()
        {
            return _post.GetNextNumber();
        }

        #endregion SDO Functions

        #region Custom Functions

        /// <summary>
        /// Release all COM references to avoid memory leaks.
        /// </summary>
        public void Destroy()
        {
            // The count is read once before the loop. The loop bound is therefore the number of
            // lines present when Destroy starts.
            var count = _items.Count;

            // The index starts at 0 and stops one below the count. For example, with three lines
            // it visits 0, 1 and 2.
            for (short i = 0; i < count; i++)
            {
                // Each entry is fetched again through the collection's Item accessor, using
                // dynamic, and then fully released. This drops the runtime callable wrapper's
                // reference count to zero instead of decrementing it once.
                dynamic item = _items.Item(i);
                Marshal.FinalReleaseComObject(item);
            }

            // The post, header and collection are released after the loop, because the loop still
            // reads through _items. After this point, any call on this instance through these
            // fields throws InvalidComObjectException.
            Marshal.FinalReleaseComObject(_post);
            Marshal.FinalReleaseComObject(_header);
            Marshal.FinalReleaseComObject(_items);
        }

        #endregion Custom Functions
    }
}
