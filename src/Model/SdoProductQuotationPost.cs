/*
 * Builds a sales quotation through a COM workspace and saves it. The constructor creates an
 * invoice post object, keeps its header record and item collection, and marks the post as a sales
 * quote. Callers set header fields through write-only properties, each of which passes a field
 * name and value to SdoHelper.Write against the header, and add lines with AddItem. Update commits
 * the post and returns its result. Destroy releases the item, header, collection and post COM
 * wrappers, so it must be the last call made on an instance.
 */
using System;
using SOLVOVIO.Model;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Wraps one quotation post: each instance creates its own post object in the constructor, and
    /// nothing here resets or replaces it afterwards.
    /// </summary>
    public class SdoProductQuotationPost
    {
        /// <summary>
        /// The COM post object itself; Update and GetNextNumber delegate to it, and Destroy
        /// releases it.
        /// </summary>
        private readonly SdoEng.InvoicePost _post;
        /// <summary>
        /// Header record of the post, taken once in the constructor; every property setter writes
        /// into it.
        /// </summary>
        private readonly SdoEng.SDOFile _header;
        /// <summary>
        /// Line collection of the post; AddItem appends to it and Destroy walks it to release each
        /// entry.
        /// </summary>
        private readonly SdoEng.SDOCollection _items;

        /// <summary>
        /// Needs a workspace that can create an "InvoicePost"; the direct cast throws
        /// InvalidCastException if the created object is not an InvoicePost.
        /// </summary>
        public SdoProductQuotationPost(SdoEng.WorkSpace ws)
        {
            _post = (SdoEng.InvoicePost)ws.CreateObject("InvoicePost");
            // The as casts give null instead of throwing when Header or Items is not of the
            // expected type, so such a mismatch only shows up later, when a setter, AddItem or
            // Destroy uses the null field.
            _header = _post.Header as SdoEng.SDOFile;
            _items = _post.Items as SdoEng.SDOCollection;
            // Sets the post type to sales quote right after creation, before any header field or
            // line has been written.
            _post.Type = SdoEng.InvoiceType.PT_SALESQUOTE;
        }

        /// <summary>
        /// SdoHelper.Add appends a new line to this post's collection, and the result is cast to
        /// InvoiceItem, which throws if the added object is of another type; the returned wrapper
        /// edits that line of this post.
        /// </summary>
        public SdoInvoiceItem AddItem()
        {
            var sdoItems = SdoHelper.Add(_items);
            var newItem = new SdoInvoiceItem((SdoEng.InvoiceItem)sdoItems);
            return newItem;
        }

       /// <summary>
       /// Commits the header fields and lines set so far and returns the post's own success flag;
       /// call it before Destroy, because after release the post object can no longer be reached.
       /// </summary>
       public bool Update()
        {
            return _post.Update();
        }

        #region "Object Properties"

        /// <summary>
        /// Each property is write-only: the setter forwards its field name and value to
        /// SdoHelper.Write on the header, and nothing is read back, so a value can't be checked
        /// through this class once set. The quoted string names the header field, so renaming a
        /// property leaves the written field unchanged.
        /// </summary>
        public string ACCOUNT_REF {  set { SdoHelper.Write(_header, "ACCOUNT_REF", value); } }
        public string ADDRESS_1 {  set { SdoHelper.Write(_header, "ADDRESS_1", value); } }
        public string ADDRESS_2 {  set { SdoHelper.Write(_header, "ADDRESS_2", value); } }
        public string ADDRESS_3 {  set { SdoHelper.Write(_header, "ADDRESS_3", value); } }
        public string ADDRESS_4 {  set { SdoHelper.Write(_header, "ADDRESS_4", value); } }
        public string ADDRESS_5 {  set { SdoHelper.Write(_header, "ADDRESS_5", value); } }
        /// <summary>
        /// Nullable properties hand null straight to SdoHelper.Write; how a null is stored depends
        /// on that helper.
        /// </summary>
        public double? AMOUNT_PREPAID {  set { SdoHelper.Write(_header, "AMOUNT_PREPAID", value); } }
        public string BANK_CODE {  set { SdoHelper.Write(_header, "BANK_CODE", value); } }
        public double BASE_AMOUNT_PAID {  set { SdoHelper.Write(_header, "BASE_AMOUNT_PAID", value); } }
        public double BASE_CARR_NET {  set { SdoHelper.Write(_header, "BASE_CARR_NET", value); } }
        public double BASE_CARR_TAX {  set { SdoHelper.Write(_header, "BASE_CARR_TAX", value); } }
        public double BASE_NETVALUE_DISCOUNT {  set { SdoHelper.Write(_header, "BASE_NETVALUE_DISCOUNT", value); } }
        public double BASE_SETT_DISC_RATE {  set { SdoHelper.Write(_header, "BASE_SETT_DISC_RATE", value); } }
        public double BASE_TOT_NET {  set { SdoHelper.Write(_header, "BASE_TOT_NET", value); } }
        public double BASE_TOT_TAX {  set { SdoHelper.Write(_header, "BASE_TOT_TAX", value); } }
        public short? CARR_DEPT_NUMBER {  set { SdoHelper.Write(_header, "CARR_DEPT_NUMBER", value); } }
        public double? CARR_NET {  set { SdoHelper.Write(_header, "CARR_NET", value); } }
        public string CARR_NOM_CODE {  set { SdoHelper.Write(_header, "CARR_NOM_CODE", value); } }
        public double? CARR_TAX {  set { SdoHelper.Write(_header, "CARR_TAX", value); } }
        public short CARR_TAX_CODE {  set { SdoHelper.Write(_header, "CARR_TAX_CODE", value); } }
        public string CONSIGNMENT_REF {  set { SdoHelper.Write(_header, "CONSIGNMENT_REF", value); } }
        public string CONTACT_NAME {  set { SdoHelper.Write(_header, "CONTACT_NAME", value); } }
        public short COURIER {  set { SdoHelper.Write(_header, "COURIER", value); } }
        public sbyte CURRENCY {  set { SdoHelper.Write(_header, "CURRENCY", value); } }
        public sbyte CURRENCY_USED {  set { SdoHelper.Write(_header, "CURRENCY_USED", value); } }
        public double CUST_DISC_RATE {  set { SdoHelper.Write(_header, "CUST_DISC_RATE", value); } }
        public string CUST_ORDER_NUMBER {  set { SdoHelper.Write(_header, "CUST_ORDER_NUMBER", value); } }
        public string CUST_TEL_NUMBER {  set { SdoHelper.Write(_header, "CUST_TEL_NUMBER", value); } }
        public short DEF_TAX_CODE {  set { SdoHelper.Write(_header, "DEF_TAX_CODE", value); } }
        public string DEL_ADDRESS_1 {  set { SdoHelper.Write(_header, "DEL_ADDRESS_1", value); } }
        public string DEL_ADDRESS_2 {  set { SdoHelper.Write(_header, "DEL_ADDRESS_2", value); } }
        public string DEL_ADDRESS_3 {  set { SdoHelper.Write(_header, "DEL_ADDRESS_3", value); } }
        public string DEL_ADDRESS_4 {  set { SdoHelper.Write(_header, "DEL_ADDRESS_4", value); } }
        public string DEL_ADDRESS_5 {  set { SdoHelper.Write(_header, "DEL_ADDRESS_5", value); } }
        public Int16 DELETED_FLAG {  set { SdoHelper.Write(_header, "DELETED_FLAG", value); } }
        public string DELIVERY_NAME {  set { SdoHelper.Write(_header, "DELIVERY_NAME", value); } }
        public string DISCOUNT_COMMENT1 {  set { SdoHelper.Write(_header, "DISCOUNT_COMMENT1", value); } }
        public string DISCOUNT_COMMENT2 {  set { SdoHelper.Write(_header, "DISCOUNT_COMMENT2", value); } }
        public sbyte DISCOUNT_TYPE {  set { SdoHelper.Write(_header, "DISCOUNT_TYPE", value); } }
        public string DUNS_NUMBER {  set { SdoHelper.Write(_header, "DUNS_NUMBER", value); } }
        public sbyte EMAILED {  set { SdoHelper.Write(_header, "EMAILED", value); } }
        public double EURO_GROSS {  set { SdoHelper.Write(_header, "EURO_GROSS", value); } }
        public double EURO_RATE {  set { SdoHelper.Write(_header, "EURO_RATE", value); } }
        public int EXTERNAL_USAGE {  set { SdoHelper.Write(_header, "EXTERNAL_USAGE", value); } }
        public int FIRST_ITEM {  set { SdoHelper.Write(_header, "FIRST_ITEM", value); } }
        public double FOREIGN_GROSS {  set { SdoHelper.Write(_header, "FOREIGN_GROSS", value); } }
        public double FOREIGN_RATE {  set { SdoHelper.Write(_header, "FOREIGN_RATE", value); } }
        public short GLOBAL_DEPT_NUMBER {  set { SdoHelper.Write(_header, "GLOBAL_DEPT_NUMBER", value); } }
        public string GLOBAL_DETAILS {  set { SdoHelper.Write(_header, "GLOBAL_DETAILS", value); } }
        public string GLOBAL_NOM_CODE {  set { SdoHelper.Write(_header, "GLOBAL_NOM_CODE", value); } }
        public short GLOBAL_TAX_CODE {  set { SdoHelper.Write(_header, "GLOBAL_TAX_CODE", value); } }
        public DateTime INVOICE_DATE {  set { SdoHelper.Write(_header, "INVOICE_DATE", value); } }

        public int INVOICE_NUMBER {  set { SdoHelper.Write(_header, "INVOICE_NUMBER", value); } }
        public SdoEng.InvoiceType INVOICE_TYPE_CODE {  set { SdoHelper.Write(_header, "INVOICE_TYPE_CODE", value); } }
        public double? ITEMS_NET {  set { SdoHelper.Write(_header, "ITEMS_NET", value); } }
        public double? ITEMS_TAX {  set { SdoHelper.Write(_header, "ITEMS_TAX", value); } }
        public double LAST_NETVALUE_DISCOUNT {  set { SdoHelper.Write(_header, "LAST_NETVALUE_DISCOUNT", value); } }
        public DateTime LAST_UPDATED {  set { SdoHelper.Write(_header, "LAST_UPDATED", value); } }
        public string NAME {  set { SdoHelper.Write(_header, "NAME", value); } }
        public string NETVALUE_DESCRIPTION {  set { SdoHelper.Write(_header, "NETVALUE_DESCRIPTION", value); } }
        public double NETVALUE_DISCOUNT {  set { SdoHelper.Write(_header, "NETVALUE_DISCOUNT", value); } }
        public double NETVALUE_DISCOUNT_PERCENT {  set { SdoHelper.Write(_header, "NETVALUE_DISCOUNT_PERCENT", value); } }
        public string NOTES_1 {  set { SdoHelper.Write(_header, "NOTES_1", value); } }
        public string NOTES_2 {  set { SdoHelper.Write(_header, "NOTES_2", value); } }
        public string NOTES_3 {  set { SdoHelper.Write(_header, "NOTES_3", value); } }
        public string ORDER_NUMBER {  set { SdoHelper.Write(_header, "ORDER_NUMBER", value); } }
        public string PAYMENT_REF {  set { SdoHelper.Write(_header, "PAYMENT_REF", value); } }
        public short PAYMENT_TAX_CODE {  set { SdoHelper.Write(_header, "PAYMENT_TAX_CODE", value); } }
        public sbyte? PAYMENT_TYPE {  set { SdoHelper.Write(_header, "PAYMENT_TYPE", value); } }
        public sbyte POSTED_CODE {  set { SdoHelper.Write(_header, "POSTED_CODE", value); } }
        public string PRACTICE_SOLUTIONS_REFN {  set { SdoHelper.Write(_header, "PRACTICE_SOLUTIONS_REFN", value); } }
        public sbyte PRINTED_CODE {  set { SdoHelper.Write(_header, "PRINTED_CODE", value); } }
        public DateTime QUOTE_EXPIRY {  set { SdoHelper.Write(_header, "QUOTE_EXPIRY", value); } }
        public Int16 QUOTE_STATUS {  set { SdoHelper.Write(_header, "QUOTE_STATUS", value); } }
        public DateTime RECORD_CREATE_DATE {  set { SdoHelper.Write(_header, "RECORD_CREATE_DATE", value); } }
        public Int16 RECORD_DELETED {  set { SdoHelper.Write(_header, "RECORD_DELETED", value); } }
        public DateTime RECORD_MODIFY_DATE {  set { SdoHelper.Write(_header, "RECORD_MODIFY_DATE", value); } }
        public string RECURRING_REFERENCE {  set { SdoHelper.Write(_header, "RECURRING_REFERENCE", value); } }
        public sbyte SEND_VIA_EMAIL {  set { SdoHelper.Write(_header, "SEND_VIA_EMAIL", value); } }
        public double SETTLEMENT_DISC_RATE {  set { SdoHelper.Write(_header, "SETTLEMENT_DISC_RATE", value); } }
        public Int16 SETTLEMENT_DUE_DAYS {  set { SdoHelper.Write(_header, "SETTLEMENT_DUE_DAYS", value); } }
        public sbyte STATUS {  set { SdoHelper.Write(_header, "STATUS", value); } }
        public string TAKEN_BY {  set { SdoHelper.Write(_header, "TAKEN_BY", value); } }
        public string COURIER_NAME { set { SdoHelper.Write(_header, "COURIER_NAME", value); } }

        public string ANALYSIS_1 { set { SdoHelper.Write(_header, "ANALYSIS_1", value); } }
        public string ANALYSIS_2 { set { SdoHelper.Write(_header, "ANALYSIS_2", value); } }
        public string ANALYSIS_3 { set { SdoHelper.Write(_header, "ANALYSIS_3", value); } }


        /// <summary>
        /// Returns the number the post object supplies, without storing it anywhere in this class.
        /// </summary>
        public int GetNextNumber()
        {
            return _post.GetNextNumber();
        }

        #endregion


        /// <summary>
        /// Releases the COM wrappers behind this instance; afterwards any member that uses _post,
        /// _header or _items touches a released object and throws InvalidComObjectException.
        /// </summary>
        public void Destroy()
        {
            // Count is read once before the loop, so items are visited by index 0 to count-1; with
            // an empty collection the loop does nothing and only the three main objects are
            // released.
            var count = _items.Count;

            // Items are released before the collection because Item(i) has to go through _items,
            // which could not be used once its own wrapper was released.
            for (short i = 0; i < count; i++)
            {
                var o = _items.Item(i);
                // FinalReleaseComObject drops the runtime wrapper's reference count to zero in one
                // call rather than decrementing it once, so the item's wrapper cannot be used
                // after this line.
                System.Runtime.InteropServices.Marshal.FinalReleaseComObject(o);
            }

            // The post is released only after all of its items, and its header and collection
            // follow, so every object the post handed out has been released by the time Destroy
            // returns.
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_post);
           
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_header);
          
            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_items);
        }
    }
}
