/*
 * Exposes one sales order line as a set of typed, write-only properties. Each setter sends the
 * wrapped SopItem, a fixed field-name string and the assigned value to SdoHelper.Write, so every
 * assignment goes straight to the underlying object and nothing is cached here. Instances are
 * built around an item that already exists, such as the one SdoSOPPost.AddItem creates from its
 * item collection. With no getters, values set here cannot be read back through this class.
 */
using System;
using SdoEng;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Holds no state of its own apart from the item reference. Assigning a property has the same
    /// effect as calling SdoHelper.Write directly with the matching field name.
    /// </summary>
    public class SdoSOPItem
    {
        /// <summary>
        /// The line object that every setter writes to. It is set once in the constructor and never
        /// replaced, so all writes from one wrapper land on the same item.
        /// </summary>
        private readonly SopItem _item;

        /// <summary>
        /// The item is stored as given, with no check. A null item is only passed on to
        /// SdoHelper.Write when a property is first assigned.
        /// </summary>
        public SdoSOPItem(SopItem item)
        {
            _item = item;
        }

        #region SDO Fields

        /// <summary>
        /// The property name and the string literal must stay identical. The literal is the only
        /// link to the target field, and the compiler does not check it, so renaming one without
        /// the other sends writes to a different field name.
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

        /// <summary>
        /// The DateTime is handed to SdoHelper.Write unchanged. Any conversion to the item's date
        /// format is left to that helper.
        /// </summary>
        public DateTime DELIVERY_DATE
        {
            set { SdoHelper.Write(_item, "DELIVERY_DATE", value); }
        }

        /// <summary>
        /// Nullable setters such as this one let a caller assign null, and the null is passed on to
        /// SdoHelper.Write unchanged. What an empty field becomes on the item depends on that
        /// helper.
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

        public DateTime DUE_DATE
        {
            set { SdoHelper.Write(_item, "DUE_DATE", value); }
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

        /// <summary>
        /// Short integer, nullable like DEPT_NUMBER, so null reaches SdoHelper.Write as is.
        /// </summary>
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

        /// <summary>
        /// Nullable signed byte. The value or null goes through unchanged, as with the other
        /// nullable setters.
        /// </summary>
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

        /// <summary>
        /// Unlike the nullable setters, this short and the sbyte TAX_FLAG below cannot take null.
        /// An unassigned value is simply never written.
        /// </summary>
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

        public string TEXT
        {
            set { SdoHelper.Write(_item, "TEXT", value); }
        }

        public string UNIT_OF_SALE
        {
            set { SdoHelper.Write(_item, "UNIT_OF_SALE", value); }
        }

        /// <summary>
        /// Double, like the other amount and quantity fields. It is written immediately on
        /// assignment, so the order of assignments across properties is the order of the writes.
        /// </summary>
        public double UNIT_PRICE
        {
            set { SdoHelper.Write(_item, "UNIT_PRICE", value); }
        }

        #endregion SDO Fields

        #region Custom Fields

        #endregion Custom Fields
    }
}
