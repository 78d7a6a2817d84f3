/*
 * Holds an in-memory copy of one stock record from the SDO engine and maps its properties to SDO
 * field names for the shared logic in SdoRecordBase. ReadFromSdo copies the fields in from a
 * StockRecord and marks the copy as read. Refresh gets the live COM record through the base class
 * and reads it again. Setters report each change by property name, and SdoFieldName turns those
 * names into field names through a static map, with StockCode as the record key.
 */
using System;
using System.Collections.Generic;
using SdoEng;

namespace SOLVOVIO.Model
{

    public class SdoStockRecord : SdoRecordBase
    {


        //----------------------------------------------------------------------
        #region Private Members

        private int _recordNumber;
        private short _deptNumber;
        private string _description;
        private sbyte _itemType;
        private string _nominalCode;
        private double _salesPrice;
        private string _stockCode;
        private short _taxCode;
        private string _unitofSale;

        /// <summary>
        /// Keys must match the property names passed to PropertyUpdated exactly. SdoFieldName uses
        /// the indexer, so a name missing here, such as a newly added property, throws
        /// KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<string, string> FieldMap = new Dictionary<string, string>
        {
            {"DeptNumber", "DEPT_NUMBER"},
            {"Description", "DESCRIPTION"},
            {"ItemType", "ITEM_TYPE"},
            {"NominalCode", "NOMINAL_CODE"},
            {"SalesPrice", "SALES_PRICE"},
            {"StockCode", "STOCK_CODE"},
            {"TaxCode", "TAX_CODE"},
            {"UnitofSale", "UNIT_OF_SALE"},
        };


        /// <summary>
        /// Adapter that lets the base class drive a StockRecord through ISdoRecordWrapper. Each
        /// wrapper creates its own record from the shared Sdo workspace.
        /// </summary>
        public class SdoStockRecordWrapper : ISdoRecordWrapper
        {
            internal readonly StockRecord Record;

            public SdoStockRecordWrapper()
            {
                Record = Sdo.Instance.Workspace.CreateObject("StockRecord");
            }

            public bool Edit()
            {
                return Record.Edit();
            }

            public Fields Fields
            {
                get { return Record.Fields; }
            }

            /// <summary>
            /// Unlike the other members, this one catches failures. The error is shown in a message
            /// box, logged, and turned into a false return, so callers see the same result as a
            /// refused update.
            /// </summary>
            public bool Update()
            {
                try
                {
                    return Record.Update();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Problem updating StockRecord - " + ex.Message);
                    NLog.LogManager.GetCurrentClassLogger().ErrorException("Error updating StockRecord", ex);
                }

                return false;
            }

            public bool Find(bool partial)
            {
                return Record.Find(partial);
            }

            public bool AddNew()
            {
                return Record.AddNew();
            }
        }


        #endregion 
        //----------------------------------------------------------------------

        public override string SdoRecordType { get { return "StockRecord"; } }
        /// <summary>
        /// The key is given as a property name and resolves to STOCK_CODE through FieldMap.
        /// </summary>
        public override string RecordKey { get { return "StockCode"; } }

        public override ISdoRecordWrapper CreateSdoWrapper()
        {
            return new SdoStockRecordWrapper();
        }

        public override string SdoFieldName(string propertyName)
        {
            return FieldMap[propertyName];
        }

        /// <summary>
        /// Writes the backing fields directly rather than through the setters, so no
        /// PropertyUpdated call fires while loading. The record number comes from RecordNumber()
        /// and has no property or map entry.
        /// </summary>
        public void ReadFromSdo(StockRecord record)
        {
            _recordNumber = record.RecordNumber();
            _deptNumber = record.Fields.Item("DEPT_NUMBER").Value;
            _description = record.Fields.Item("DESCRIPTION").Value;
            _itemType = record.Fields.Item("ITEM_TYPE").Value;
            _nominalCode = record.Fields.Item("NOMINAL_CODE").Value;
            _salesPrice = record.Fields.Item("SALES_PRICE").Value;
            _stockCode = record.Fields.Item("STOCK_CODE").Value;
            _taxCode = record.Fields.Item("TAX_CODE").Value;
            _unitofSale = record.Fields.Item("UNIT_OF_SALE").Value;

            // In WPF binding, a null property name signals that every property may have changed,
            // so bound views read them all again.
            ReadStatus = SdoReadStatus.ReadFromSage;
            OnPropertyChanged(null);
        }

        public override void Refresh()
        {
            var wrapper = GetSdoObject() as SdoStockRecordWrapper;
            // The assert runs only in debug builds. In a release build, a missing or wrongly typed
            // wrapper fails with NullReferenceException on the next line.
            System.Diagnostics.Debug.Assert(wrapper != null, "record == null");

            ReadFromSdo(wrapper.Record);

            // Runs only after the reload succeeds; if ReadFromSdo throws, the edit status is left
            // as it was.
            ClearEditStatus();
        }


        #region Public Properties

        /// <summary>
        /// Every setter stores the value and then calls PropertyUpdated with its own name, which
        /// must stay a FieldMap key so that SdoFieldName can resolve it.
        /// </summary>
        public short DeptNumber
        {
            get { return _deptNumber; }
            set
            {
                _deptNumber = value;
                PropertyUpdated("DeptNumber");
            }
        }


        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                PropertyUpdated("Description");
            }
        }


        public sbyte ItemType
        {
            get { return _itemType; }
            set
            {
                _itemType = value;
                PropertyUpdated("ItemType");
            }
        }


        public string NominalCode
        {
            get { return _nominalCode; }
            set
            {
                _nominalCode = value;
                PropertyUpdated("NominalCode");
            }
        }


        public double SalesPrice
        {
            get { return _salesPrice; }
            set
            {
                _salesPrice = value;
                PropertyUpdated("SalesPrice");
            }
        }


        public string StockCode
        {
            get { return _stockCode; }
            set
            {
                _stockCode = value;
                PropertyUpdated("StockCode");
            }
        }


        public short TaxCode
        {
            get { return _taxCode; }
            set
            {
                _taxCode = value;
                PropertyUpdated("TaxCode");
            }
        }


        public string UnitofSale
        {
            get { return _unitofSale; }
            set
            {
                _unitofSale = value;
                PropertyUpdated("UnitofSale");
            }
        }

        #endregion

    }
}
