/*
 * Builds a sales quotation through the SDO COM layer. The constructor asks the workspace for a
 * SopPost object and keeps its header record and item collection. Callers set header fields
 * through write-only properties, each of which hands a field name and value to SdoHelper.Write on
 * the header. Lines are added with AddItem, which appends to the item collection and wraps the new
 * SopItem. Update saves the post, and GetNextNumber asks the post for the next free number.
 * Destroy releases each item, then the post, header and collection, so it belongs at the end of
 * the object's use.
 */
using SdoEng;


namespace SOLVOVIO.Model
{
    /// <summary>
    /// Wraps one SopPost and its two sub-objects; the three fields never change after construction,
    /// so every call on one instance acts on the same quotation.
    /// </summary>
    public class SdoSOPQuotationPost
    {
        /// <summary>
        /// The COM post object that owns the header and items; Update and GetNextNumber go straight
        /// to it.
        /// </summary>
        private readonly SopPost _post;
        /// <summary>
        /// Header record of the post, kept once here so every property setter can write to it by
        /// field name.
        /// </summary>
        private readonly SDOFile _header;
        /// <summary>
        /// Line collection of the post; AddItem appends to it and Destroy walks it by index.
        /// </summary>
        private readonly SDOCollection _items;

        /// <summary>
        /// Initialises a new instance of the SopQuotationPost Class
        /// </summary>
        public SdoSOPQuotationPost(WorkSpace ws)
        {
            // Creates the post through the workspace passed in, so that workspace must be able to
            // create a "SopPost" object before this constructor runs.
            _post    = (SopPost)ws.CreateObject("SopPost");
            // Header and Items are read once and kept, so later writes and item additions all go
            // to these same objects.
            _header  = _post.Header as SDOFile;
            _items   = _post.Items as SDOCollection;
        }

        /// <summary>
        /// Add a quotation item.
        /// </summary>
        /// <returns>The added object with properties set to default values, but not updated to the file.</returns>
        public SdoSOPItem AddItem()
        {
            // SdoHelper.Add appends a new line to the item collection, and the result is cast to
            // SopItem so it can be wrapped.
            var c = (SopItem)SdoHelper.Add(_items);
            // The wrapper edits the new line in place; nothing reaches the file until Update is
            // called on this post.
            return new SdoSOPItem( c );
        }

        /// <summary>
        /// Function to update this object to the file.
        /// </summary>
        /// <returns>TRUE if the save was successful, FALSE if it failed.</returns>
        public bool Update()
        {
            // Saves through the post in one call and returns the post's own success flag; this
            // class adds no checks of its own.
            return _post.Update();
        }

        #region Class Properties

        /// <summary>
        /// Header properties are write-only: each setter forwards its value with a field name
        /// string to SdoHelper.Write, and that string, not the property name, picks the header
        /// field. Values cannot be read back through this class.
        /// </summary>
        public string ACCOUNT_REF
        {
            set { SdoHelper.Write( _header, "ACCOUNT_REF", value ); }
        }

        public string ADDRESS_1
        {
            set { SdoHelper.Write( _header, "ADDRESS_1", value ); }
        }

        public string ADDRESS_2
        {
            set { SdoHelper.Write( _header, "ADDRESS_2", value ); }
        }

        public string ADDRESS_3
        {
            set { SdoHelper.Write( _header, "ADDRESS_3", value ); }
        }

        public string ADDRESS_4
        {
            set { SdoHelper.Write( _header, "ADDRESS_4", value ); }
        }

        public string ADDRESS_5
        {
            set { SdoHelper.Write( _header, "ADDRESS_5", value ); }
        }

        /// <summary>
        /// Nullable properties such as this pass null on to SdoHelper.Write as is; how a null is
        /// stored is up to that helper.
        /// </summary>
        public double? AMOUNT_PREPAID
        {
            set { SdoHelper.Write( _header, "AMOUNT_PREPAID", value ); }
        }

        public string BANK_CODE
        {
            set { SdoHelper.Write( _header, "BANK_CODE", value ); }
        }

        public double BASE_AMOUNT_PAID
        {
            set { SdoHelper.Write( _header, "BASE_AMOUNT_PAID", value ); }
        }

        public double BASE_CARR_NET
        {
            set { SdoHelper.Write( _header, "BASE_CARR_NET", value ); }
        }

        public double BASE_CARR_TAX
        {
            set { SdoHelper.Write( _header, "BASE_CARR_TAX", value ); }
        }

        public double BASE_NETVALUE_DISCOUNT
        {
            set { SdoHelper.Write( _header, "BASE_NETVALUE_DISCOUNT", value ); }
        }

        public double BASE_SETT_DISC_RATE
        {
            set { SdoHelper.Write( _header, "BASE_SETT_DISC_RATE", value ); }
        }

        public double BASE_TOT_NET
        {
            set { SdoHelper.Write( _header, "BASE_TOT_NET", value ); }
        }

        public double BASE_TOT_TAX
        {
            set { SdoHelper.Write( _header, "BASE_TOT_TAX", value ); }
        }

        public short? CARR_DEPT_NUMBER
        {
            set { SdoHelper.Write( _header, "CARR_DEPT_NUMBER", value ); }
        }

        public double? CARR_NET
        {
            set { SdoHelper.Write( _header, "CARR_NET", value ); }
        }

        public string CARR_NOM_CODE
        {
            set { SdoHelper.Write( _header, "CARR_NOM_CODE", value ); }
        }

        public double? CARR_TAX
        {
            set { SdoHelper.Write( _header, "CARR_TAX", value ); }
        }

        public short CARR_TAX_CODE
        {
            set { SdoHelper.Write( _header, "CARR_TAX_CODE", value ); }
        }

        public string CONSIGNMENT_REF
        {
            set { SdoHelper.Write( _header, "CONSIGNMENT_REF", value ); }
        }

        public string CONTACT_NAME
        {
            set { SdoHelper.Write( _header, "CONTACT_NAME", value ); }
        }

        public short COURIER
        {
            set { SdoHelper.Write( _header, "COURIER", value ); }
        }

        /// <summary>
        /// Codes typed as sbyte accept only values from -128 to 127, so a larger code will not
        /// compile or must be cast by the caller.
        /// </summary>
        public sbyte CURRENCY
        {
            set { SdoHelper.Write( _header, "CURRENCY", value ); }
        }

        public sbyte CURRENCY_USED
        {
            set { SdoHelper.Write( _header, "CURRENCY_USED", value ); }
        }

        public double CUST_DISC_RATE
        {
            set { SdoHelper.Write( _header, "CUST_DISC_RATE", value ); }
        }

        public string CUST_ORDER_NUMBER
        {
            set { SdoHelper.Write( _header, "CUST_ORDER_NUMBER", value ); }
        }

        public string CUST_TEL_NUMBER
        {
            set { SdoHelper.Write( _header, "CUST_TEL_NUMBER", value ); }
        }

        public short DEF_TAX_CODE
        {
            set { SdoHelper.Write( _header, "DEF_TAX_CODE", value ); }
        }

        public string DEL_ADDRESS_1
        {
            set { SdoHelper.Write( _header, "DEL_ADDRESS_1", value ); }
        }

        public string DEL_ADDRESS_2
        {
            set { SdoHelper.Write( _header, "DEL_ADDRESS_2", value ); }
        }

        public string DEL_ADDRESS_3
        {
            set { SdoHelper.Write( _header, "DEL_ADDRESS_3", value ); }
        }

        public string DEL_ADDRESS_4
        {
            set { SdoHelper.Write( _header, "DEL_ADDRESS_4", value ); }
        }

        public string DEL_ADDRESS_5
        {
            set { SdoHelper.Write( _header, "DEL_ADDRESS_5", value ); }
        }

        public short DELETED_FLAG
        {
            set { SdoHelper.Write( _header, "DELETED_FLAG", value ); }
        }

        public string DELIVERY_NAME
        {
            set { SdoHelper.Write( _header, "DELIVERY_NAME", value ); }
        }

        /// <summary>
        /// DateTime values go to the helper unchanged, time part included.
        /// </summary>
        public System.DateTime DESPATCH_DATE
        {
            set { SdoHelper.Write( _header, "DESPATCH_DATE", value ); }
        }

        public string DISCOUNT_COMMENT1
        {
            set { SdoHelper.Write( _header, "DISCOUNT_COMMENT1", value ); }
        }

        public string DISCOUNT_COMMENT2
        {
            set { SdoHelper.Write( _header, "DISCOUNT_COMMENT2", value ); }
        }

        public sbyte DISCOUNT_TYPE
        {
            set { SdoHelper.Write( _header, "DISCOUNT_TYPE", value ); }
        }

        public string DUNS_NUMBER
        {
            set { SdoHelper.Write( _header, "DUNS_NUMBER", value ); }
        }

        public sbyte EMAILED
        {
            set { SdoHelper.Write( _header, "EMAILED", value ); }
        }

        public double EURO_GROSS
        {
            set { SdoHelper.Write( _header, "EURO_GROSS", value ); }
        }

        public double EURO_RATE
        {
            set { SdoHelper.Write( _header, "EURO_RATE", value ); }
        }

        public int EXTERNAL_USAGE
        {
            set { SdoHelper.Write( _header, "EXTERNAL_USAGE", value ); }
        }

        public int FIRST_ITEM
        {
            set { SdoHelper.Write( _header, "FIRST_ITEM", value ); }
        }

        public double FOREIGN_GROSS
        {
            set { SdoHelper.Write( _header, "FOREIGN_GROSS", value ); }
        }

        public double FOREIGN_RATE
        {
            set { SdoHelper.Write( _header, "FOREIGN_RATE", value ); }
        }

        public short GLOBAL_DEPT_NUMBER
        {
            set { SdoHelper.Write( _header, "GLOBAL_DEPT_NUMBER", value ); }
        }

        public string GLOBAL_DETAILS
        {
            set { SdoHelper.Write( _header, "GLOBAL_DETAILS", value ); }
        }

        public string GLOBAL_NOM_CODE
        {
            set { SdoHelper.Write( _header, "GLOBAL_NOM_CODE", value ); }
        }

        public short GLOBAL_TAX_CODE
        {
            set { SdoHelper.Write( _header, "GLOBAL_TAX_CODE", value ); }
        }

        public int INVOICE_NUMBER
        {
            set { SdoHelper.Write( _header, "INVOICE_NUMBER", value ); }
        }

        public double? ITEMS_NET
        {
            set { SdoHelper.Write( _header, "ITEMS_NET", value ); }
        }

        public double? ITEMS_TAX
        {
            set { SdoHelper.Write( _header, "ITEMS_TAX", value ); }
        }

        public double LAST_NETVALUE_DISCOUNT
        {
            set { SdoHelper.Write( _header, "LAST_NETVALUE_DISCOUNT", value ); }
        }
        
        /// <summary>
        /// Date fields are written only when a caller sets them; this class fills none of them by
        /// itself, including LAST_UPDATED and RECORD_CREATE_DATE.
        /// </summary>
        public System.DateTime LAST_UPDATED
        {
            set { SdoHelper.Write( _header, "LAST_UPDATED", value ); }
        }

        public string NAME
        {
            set { SdoHelper.Write( _header, "NAME", value ); }
        }

        public string NETVALUE_DESCRIPTION
        {
            set { SdoHelper.Write( _header, "NETVALUE_DESCRIPTION", value ); }
        }

        public double NETVALUE_DISCOUNT
        {
            set { SdoHelper.Write( _header, "NETVALUE_DISCOUNT", value ); }
        }

        public double NETVALUE_DISCOUNT_PERCENT
        {
            set { SdoHelper.Write( _header, "NETVALUE_DISCOUNT_PERCENT", value ); }
        }

        public string NOTES_1
        {
            set { SdoHelper.Write( _header, "NOTES_1", value ); }
        }

        public string NOTES_2
        {
            set { SdoHelper.Write( _header, "NOTES_2", value ); }
        }

        public string NOTES_3
        {
            set { SdoHelper.Write( _header, "NOTES_3", value ); }
        }

        public System.DateTime ORDER_DATE
        {
            set { SdoHelper.Write( _header, "ORDER_DATE", value ); }
        }

        public int ORDER_NUMBER
        {
            set { SdoHelper.Write( _header, "ORDER_NUMBER", value ); }
        }

        /// <summary>
        /// The value is passed as an InvoiceType enum; any conversion to the field's stored form
        /// happens inside SdoHelper.Write.
        /// </summary>
        public InvoiceType ORDER_TYPE
        {
            set { SdoHelper.Write( _header, "ORDER_TYPE", value ); }
        }

        public string PAYMENT_REF
        {
            set { SdoHelper.Write( _header, "PAYMENT_REF", value ); }
        }

        public short PAYMENT_TAX_CODE
        {
            set { SdoHelper.Write( _header, "PAYMENT_TAX_CODE", value ); }
        }

        public sbyte? PAYMENT_TYPE
        {
            set { SdoHelper.Write( _header, "PAYMENT_TYPE", value ); }
        }

        public string PRACTICE_SOLUTIONS_REFN
        {
            set { SdoHelper.Write( _header, "PRACTICE_SOLUTIONS_REFN", value ); }
        }

        public sbyte PRINTED_CODE
        {
            set { SdoHelper.Write( _header, "PRINTED_CODE", value ); }
        }

        public System.DateTime QUOTE_EXPIRY
        {
            set { SdoHelper.Write( _header, "QUOTE_EXPIRY", value ); }
        }

        public short QUOTE_STATUS
        {
            set { SdoHelper.Write( _header, "QUOTE_STATUS", value ); }
        }

        public System.DateTime RECORD_CREATE_DATE
        {
            set { SdoHelper.Write( _header, "RECORD_CREATE_DATE", value ); }
        }

        public short RECORD_DELETED
        {
            set { SdoHelper.Write( _header, "RECORD_DELETED", value ); }
        }

        public System.DateTime RECORD_MODIFY_DATE
        {
            set { SdoHelper.Write( _header, "RECORD_MODIFY_DATE", value ); }
        }

        public string RECURRING_REFERENCE
        {
            set { SdoHelper.Write( _header, "RECURRING_REFERENCE", value ); }
        }

        public sbyte SEND_VIA_EMAIL
        {
            set { SdoHelper.Write( _header, "SEND_VIA_EMAIL", value ); }
        }

        public double SETTLEMENT_DISC_RATE
        {
            set { SdoHelper.Write( _header, "SETTLEMENT_DISC_RATE", value ); }
        }

        public short SETTLEMENT_DUE_DAYS
        {
            set { SdoHelper.Write( _header, "SETTLEMENT_DUE_DAYS", value ); }
        }

        public sbyte STATUS
        {
            set { SdoHelper.Write( _header, "STATUS", value ); }
        }

        public string TAKEN_BY
        {
            set { SdoHelper.Write( _header, "TAKEN_BY", value ); }
        }

        public string COURIER_NAME
        {
            set { SdoHelper.Write( _header, "COURIER_NAME", value ); }
        }

        public string ANALYSIS_1
        {
            set { SdoHelper.Write( _header, "ANALYSIS_1", value ); }
        }

        public string ANALYSIS_2
        {
            set { SdoHelper.Write( _header, "ANALYSIS_2", value ); }
        }

        /// <summary>
        /// New header properties follow the same one-line pattern, each with its own field name
        /// string.
        /// </summary>
        public string ANALYSIS_3
        {
            set { SdoHelper.Write( _header, "ANALYSIS_3", value ); }
        }
        #endregion

        /// <summary>
        /// Get The Next Free Order Number for this Quotation
        /// </summary>
        public int GetNextNumber()
        {
            // Returns whatever number the post reports; this class does not copy it into any
            // header field, so a caller that wants it stored must set the matching property before
            // Update.
            return _post.GetNextNumber();
        }

        /// <summary>
        /// Destroy - Releases the COM objects to Allow CLEAN Shutdown of COM Interface
        /// </summary>
        public void Destroy()
        {
            // Count is read once before the loop, so items are released by index from 0 to Count
            // minus 1; with three items that is Item(0), Item(1), Item(2), then the post, header
            // and collection.
            int t = _items.Count;
            for (short x = 0; x < t; x++)
            {
                // Each item is fetched through the collection and released with
                // FinalReleaseComObject, which drops all runtime references to that COM object at
                // once.
                dynamic o = _items.Item( x );
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject( o );
            }
            // The post, header and collection are released after the items, since the items were
            // reached through the collection; after this, calls on the instance, Update included,
            // can no longer reach the COM objects.
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject( _post );
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject( _header );
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject( _items );
        }
    }
}
