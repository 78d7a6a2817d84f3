/*
 * Wraps one COM invoice line so its fields can be set by name. Each write-only property forwards a
 * field name and value to SdoHelper.Write on the wrapped item. GetServiceDetailText and
 * SetServiceDetailText instead reach the item's typed Text property directly.
 * SdoCreditPost.AddItem builds one of these, and Destroy releases the item, after which the
 * wrapper cannot be used.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using SdoEng;

namespace SOLVOVIO.Model
{
    public class SdoInvoiceItem
    {
        /// <summary>
        /// Set only by the constructor and written by every setter; Destroy releases it.
        /// </summary>
        private readonly InvoiceItem _item;
        /// <summary>
        /// Takes the item as given with no null check; a null item shows up only later, at the
        /// first write or through the Debug.Assert calls in debug builds.
        /// </summary>
        public SdoInvoiceItem(InvoiceItem item)
        {
            _item = item;
        }
        /// <summary>
        /// Each setter passes its field name as a string, and its value with its declared type, to
        /// SdoHelper.Write; the compiler does not check the string, so a mistyped name can only
        /// show at run time.
        /// </summary>
        public double ADD_DISC_RATE
        {
            set { SdoHelper.Write(_item, "ADD_DISC_RATE", value); }
        }
        public double BASE_FULL_NET
        {
            set { SdoHelper.Write(_item, "BASE_FULL_NET", value); }
        }
        public double BASE_NET
        {
            set { SdoHelper.Write(_item, "BASE_NET", value); }
        }
        public double BASE_NETVALUE_DISCOUNT
        {
            set { SdoHelper.Write(_item, "BASE_NETVALUE_DISCOUNT", value); }
        }
        public double BASE_TAX
        {
            set { SdoHelper.Write(_item, "BASE_TAX", value); }
        }
        public string COMMENT_1
        {
            set { SdoHelper.Write(_item, "COMMENT_1", value); }
        }
        public string COMMENT_2
        {
            set { SdoHelper.Write(_item, "COMMENT_2", value); }
        }
        public int COST_CODE_ID
        {
            set { SdoHelper.Write(_item, "COST_CODE_ID", value); }
        }
        public System.DateTime DELIVERY_DATE
        {
            set { SdoHelper.Write(_item, "DELIVERY_DATE", value); }
        }
        /// <summary>
        /// Nullable: null reaches SdoHelper.Write unchanged, and SdoHelper decides how the field
        /// treats it.
        /// </summary>
        public short? DEPT_NUMBER
        {
            set { SdoHelper.Write(_item, "DEPT_NUMBER", value); }
        }
        public string DESCRIPTION
        {
            set { SdoHelper.Write(_item, "DESCRIPTION", value); }
        }
        public double DISCOUNT_AMOUNT
        {
            set { SdoHelper.Write(_item, "DISCOUNT_AMOUNT", value); }
        }
        public double DISCOUNT_RATE
        {
            set { SdoHelper.Write(_item, "DISCOUNT_RATE", value); }
        }
        public int EXT_ORDER_LINE_REF
        {
            set { SdoHelper.Write(_item, "EXT_ORDER_LINE_REF", value); }
        }
        public string EXT_ORDER_REF
        {
            set { SdoHelper.Write(_item, "EXT_ORDER_REF", value); }
        }
        public double FULL_NET_AMOUNT
        {
            set { SdoHelper.Write(_item, "FULL_NET_AMOUNT", value); }
        }
        public int FUND_NUMBER
        {
            set { SdoHelper.Write(_item, "FUND_NUMBER", value); }
        }
        public int INVOICE_NUMBER
        {
            set { SdoHelper.Write(_item, "INVOICE_NUMBER", value); }
        }
        public short? ITEM_NUMBER
        {
            set { SdoHelper.Write(_item, "ITEM_NUMBER", value); }
        }
        public int ITEMID
        {
            set { SdoHelper.Write(_item, "ITEMID", value); }
        }
        public string JOB_REFERENCE
        {
            set { SdoHelper.Write(_item, "JOB_REFERENCE", value); }
        }
        public double NET_AMOUNT
        {
            set { SdoHelper.Write(_item, "NET_AMOUNT", value); }
        }
        public double NETVALUE_DISCOUNT
        {
            set { SdoHelper.Write(_item, "NETVALUE_DISCOUNT", value); }
        }
        /// <summary>
        /// NEXT_ITEM and PREV_ITEM are plain integer fields written as given; nothing here checks
        /// that they point at real lines.
        /// </summary>
        public int NEXT_ITEM
        {
            set { SdoHelper.Write(_item, "NEXT_ITEM", value); }
        }
        public string NOMINAL_CODE
        {
            set { SdoHelper.Write(_item, "NOMINAL_CODE", value); }
        }
        public int OFFSET
        {
            set { SdoHelper.Write(_item, "OFFSET", value); }
        }
        public int PREV_ITEM
        {
            set { SdoHelper.Write(_item, "PREV_ITEM", value); }
        }
        public int PROJECT_ID
        {
            set { SdoHelper.Write(_item, "PROJECT_ID", value); }
        }
        public double QTY_ALLOCATED
        {
            set { SdoHelper.Write(_item, "QTY_ALLOCATED", value); }
        }
        public double QTY_DELIVERED
        {
            set { SdoHelper.Write(_item, "QTY_DELIVERED", value); }
        }
        public double QTY_DESPATCH
        {
            set { SdoHelper.Write(_item, "QTY_DESPATCH", value); }
        }
        public double QTY_INTRASTAT_CONFIRMED
        {
            set { SdoHelper.Write(_item, "QTY_INTRASTAT_CONFIRMED", value); }
        }
        public double QTY_ORDER
        {
            set { SdoHelper.Write(_item, "QTY_ORDER", value); }
        }
        public sbyte? SERVICE_FLAG
        {
            set { SdoHelper.Write(_item, "SERVICE_FLAG", value); }
        }
        public string STOCK_CODE
        {
            set { SdoHelper.Write(_item, "STOCK_CODE", value); }
        }
        public double TAX_AMOUNT
        {
            set { SdoHelper.Write(_item, "TAX_AMOUNT", value); }
        }
        public short TAX_CODE
        {
            set { SdoHelper.Write(_item, "TAX_CODE", value); }
        }
        public sbyte TAX_FLAG
        {
            set { SdoHelper.Write(_item, "TAX_FLAG", value); }
        }
        public double TAX_RATE
        {
            set { SdoHelper.Write(_item, "TAX_RATE", value); }
        }
        /// <summary>
        /// Writes through the field name TEXT, whereas SetServiceDetailText below assigns the typed
        /// Text property; both paths act on the same item.
        /// </summary>
        public string TEXT
        {
            set { SdoHelper.Write(_item, "TEXT", value); }
        }
        public string UNIT_OF_SALE
        {
            set { SdoHelper.Write(_item, "UNIT_OF_SALE", value); }
        }
        public double UNIT_PRICE
        {
            set { SdoHelper.Write(_item, "UNIT_PRICE", value); }
        }
        
        
        /// <summary>
        /// Reads the item's Text directly; Debug.Assert runs only in debug builds, so in a release
        /// build a null item surfaces as a NullReferenceException instead.
        /// </summary>
        public string GetServiceDetailText()
        {
            Debug.Assert(_item != null);
            return _item.Text;
        }
        /// <summary>
        /// Counterpart of the getter, writing Text without going through SdoHelper; a later
        /// GetServiceDetailText reads back what the item now holds.
        /// </summary>
        public void SetServiceDetailText(string text)
        {
            Debug.Assert(_item != null);
            _item.Text = text;
        }
        /// <summary>
        /// Drops the runtime wrapper's count to zero, so any later setter or
        /// Get/SetServiceDetailText call on this instance throws; call it only once the line is no
        /// longer needed.
        /// </summary>
        public void Destroy()
        {
            Marshal.FinalReleaseComObject(_item);
        }
    }
}
