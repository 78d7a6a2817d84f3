/*
 * Gathers an effective date, inclusive ranges of customer codes, template numbers and product
 * codes, an update type and an amount, and turns them into staged price-change rows. The
 * constructor presets each range to the full span of the stock and sales records held by
 * Sdo.Instance and of the TemplateMst table. The IDataErrorInfo indexer checks one property at a
 * time, and Validate runs it over every public property to enable or disable SelectCmd. Running
 * the command empties and rebuilds PriceUpdateSelects, adds one computed row per matching template
 * line, saves, then raises OnRequestClose.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using NLog;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using System.Collections.ObjectModel;

using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Every setter below stores its field and then raises OnPropertyChanged with the property's
    /// own name. ShowSpecialStockCodes is the one exception and raises nothing.
    /// </summary>
    class PriceUpdateCriteriaViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        #region Private Members

        /// <summary>
        /// Nullable so that the indexer can report a missing date. The constructor starts it at
        /// today.
        /// </summary>
        private DateTime? _effectiveDate;
        private string _startCustomerCode;
        private string _endCustomerCode;

        /// <summary>
        /// Template numbers, where 0 means nothing is selected. The indexer flags 0 as an error,
        /// and 0 is also what the constructor gets from FirstOrDefault when TemplateMst is empty.
        /// </summary>
        private int _startTempID;
        private int _endTempID;

        private string _startProductCode;
        private string _endProductCode;

        /// <summary>
        /// Each of the five cases in the switch in SelectCmdExecuted maps this type to its own
        /// new-price formula.
        /// </summary>
        private PriceUpdateType _priceUpdateType;

        /// <summary>
        /// Read as a money amount by the FixedValue types and as a percentage by the Percent types.
        /// The indexer accepts it only when it is above zero.
        /// </summary>
        private Double _value;

        private ObservableCollection<TemplateMst> _templates;

        private RelayCommand _selectCmnd;

        /// <summary>
        /// Starts false to match the RefreshStockRecords(false) call in the constructor.
        /// </summary>
        private bool _showSpecialStockCodes = false;

        #endregion
        #region Constructor

        public PriceUpdateCriteriaViewModel()
        {
            //when window opens Radio button with code "ALL" is selected in setup and recod is refreshed with all stock codes
            Sdo.Instance.RefreshStockRecords(false);

            EffectiveDate = DateTime.Today;

            // Select min and max values for customer codes and Product codes in combos
            StartCustomerCode = Sdo.Instance.SalesRecords.OrderBy(sr => sr.AccountRef).
                                Select(sr => sr.AccountRef).First();

            // First and Last throw when the sequence is empty, so construction needs at least one
            // sales record and one stock record. The customer and product ranges start from the
            // lowest code to the highest.
            EndCustomerCode = Sdo.Instance.SalesRecords.OrderBy(sr => sr.AccountRef).
                               Select(sr => sr.AccountRef).Last();

            StartProductCode = Sdo.Instance.StockRecords.OrderBy(st => st.StockCode).
                                Select(st => st.StockCode).First();

            EndProductCode = Sdo.Instance.StockRecords.OrderBy(st => st.StockCode).
                                Select(st => st.StockCode).Last();

            // The context is disposed when this block ends. FirstOrDefault returns 0 on an empty
            // table, which the indexer then reports as "must be selected".
            using (RepeatBillingDB db = DbHelper.GetDb())
            {
                // Get first and the last template number from TemplateMst table
                StartTempId = db.TemplateMsts.OrderBy(tm => tm.TempNumber).
                    Select(tm => tm.TempNumber).FirstOrDefault();

                // Sorting in descending order and taking the first row gives the highest template
                // number, so the default range covers every template.
                EndTempId = db.TemplateMsts.OrderByDescending(tm => tm.TempNumber).
                    Select(tm => tm.TempNumber).FirstOrDefault();
            }
        }
        #endregion
        #region Properties
        public ObservableCollection<Model.TemplateMst> Templates
        {
            get
            {
                if (_templates == null)
                {
                    // The context is loaded once, on first read, and stays referenced through
                    // Local. Later reads return the same collection without querying again.
                    RepeatBillingDB db = DbHelper.GetDb();
                    db.TemplateMsts.OrderBy(tm => tm.TempNumber).Load();
                    // Local exposes the context's tracked TemplateMst entities as an
                    // ObservableCollection. These are the rows loaded just above, in TempNumber
                    // order.
                    _templates = db.TemplateMsts.Local;

                }
                return _templates;
            }
        }
        public DateTime? EffectiveDate
        {
            get { return _effectiveDate; }
            set
            {
                _effectiveDate = value;
                OnPropertyChanged("EffectiveDate");
            }
        }
        public string StartCustomerCode
        {
            get { return _startCustomerCode; }
            set
            {
                _startCustomerCode = value;
                OnPropertyChanged("StartCustomerCode");
            }
        }
        public string EndCustomerCode
        {
            get { return _endCustomerCode; }
            set
            {
                _endCustomerCode = value;
                OnPropertyChanged("EndCustomerCode");
            }
        }
        public int StartTempId
        {
            get { return _startTempID; }
            set
            {
                _startTempID = value;
                OnPropertyChanged("StartTempId");
            }
        }
        public int EndTempId
        {
            get { return _endTempID; }
            set
            {
                _endTempID = value;
                OnPropertyChanged("EndTempId");
            }
        }
        public string StartProductCode
        {
            get { return _startProductCode; }
            set
            {
                _startProductCode = value;
                OnPropertyChanged("StartProductCode");
            }
        }
        public string EndProductCode
        {
            get { return _endProductCode; }
            set
            {
                _endProductCode = value;
                OnPropertyChanged("EndProductCode");
            }
        }

        public PriceUpdateType PriceUpdateType
        {
            get { return _priceUpdateType; }
            set
            {
                _priceUpdateType = value;
                OnPropertyChanged("PriceUpdateType");
            }
        }

        public Double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public bool SpecialCodesActive
        {
            // True only when the setup flag equals exactly 1. Any other value hides the
            // special-codes option.
            get { return Sdo.Instance.SetupData.InvShowSpecialCodes == 1; }
        }

        public bool ShowSpecialStockCodes
        {
            get { return _showSpecialStockCodes; }
            set
            {
                _showSpecialStockCodes = value;
                // Reloads Sdo.Instance.StockRecords to include or leave out special codes. The
                // property raises no change notification itself.
                Sdo.Instance.RefreshStockRecords(_showSpecialStockCodes);
            }
        }

        public void Close()
        {
            // Passes null, a third argument besides the true and false used elsewhere in this
            // class.
            Sdo.Instance.RefreshStockRecords(null);
        }

        #endregion
        #region Methods
        /// <summary>
        /// to determine is all of the data in the viewmodel is valid
        /// </summary>
        /// <returns>true if all data is valid</returns>
        private bool Validate()
        {
            // Stops at the first property whose indexer message is non-empty. Properties without a
            // rule in the indexer, such as PriceUpdateType or Templates, get null back and pass.
            bool result = true;
            // Iterate all properties and validate
            foreach (PropertyInfo pi in GetType().GetProperties())
            {
                if (pi.Name != "item")
                {
                    if (!string.IsNullOrEmpty(this[pi.Name]))
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        #endregion
        #region IDataErrorInfo

        /// <summary>
        /// Each property name matches at most one block, and a null result means the property is
        /// valid. Ordering errors are reported only on the End property. For example, start "B100"
        /// and end "A200" give CompareOrdinal &gt; 0, so EndCustomerCode gets the message and
        /// StartCustomerCode stays valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string message = null;

                if (columnName == "EffectiveDate")
                {
                    if (_effectiveDate == null)
                        message = "Please enter an effective date";
                }

                if (columnName == "StartCustomerCode")
                {
                    if (String.IsNullOrEmpty(_startCustomerCode))
                        message = "Start customer must be selected";
                }
                if (columnName == "EndCustomerCode")
                {
                    // An empty end code gets the combined message. The ordinal comparison runs
                    // only when both codes are present.
                    if (String.IsNullOrEmpty(_endCustomerCode))
                        message = "Ending customer must be selected and end customer must be after start customer";
                    else if (!String.IsNullOrEmpty(_startCustomerCode))
                        if (String.CompareOrdinal(_startCustomerCode, _endCustomerCode) > 0)
                            message = "End customer must be after start customer";
                }

                if (columnName == "StartTempId")
                {
                    if (_startTempID == 0)
                        message = "Start Template must be selected";
                }
                if (columnName == "EndTempId")
                {
                    // With start template 5 and end template 3, start is greater than end, so
                    // EndTempId reports the ordering message. The check is skipped while start is
                    // 0, since StartTempId already reports that case.
                    if (_endTempID == 0)
                        message = "Ending template must be selected and end template must be after start template";

                    else if (_startTempID != 0)
                        if (_startTempID > _endTempID)
                            message = "End Template must be after start Template";
                }

                if (columnName == "StartProductCode")
                {
                    if (String.IsNullOrEmpty(_startProductCode))
                        message = "Start product must be selected";
                }
                if (columnName == "EndProductCode")
                {
                    if (String.IsNullOrEmpty(_endProductCode))
                        message = "Ending product must be selected and end product must be after start product";
                    else if (!String.IsNullOrEmpty(_startProductCode))
                        if (String.CompareOrdinal(_startProductCode, _endProductCode) > 0)
                            message = "End product must be after start product";
                }

                if (columnName == "Value")
                {
                    // Zero or negative values are rejected. This means FixedValueReplace can never
                    // set a price to 0 through this form.
                    if (_value <= 0)
                    {
                        message = "Please enter a value";
                    }
                }
                return message;
            }
        }

        /// <summary>
        /// Nothing in this class assigns this property, so it returns null. Errors are reported
        /// only per property through the indexer.
        /// </summary>
        public string Error { get; private set; }

        #endregion

        #region Select Command

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public ICommand SelectCmd
        {
            get
            {
                if (_selectCmnd == null)
                {
                    // Created once and reused. Its can-execute predicate reruns the full Validate
                    // pass on each query.
                    _selectCmnd = new RelayCommand(
                        param => SelectCmdExecuted(),
                        param => SelectCmdCanExecute()
                    );
                }

                return _selectCmnd;
            }
        }

        private void SelectCmdExecuted()
        {
            RepeatBillingDB db = DbHelper.GetDb();
            
            // Deferred query that runs only when the foreach below enumerates it, which is after
            // the table reset. All three ranges are inclusive at both ends. The string CompareTo
            // calls are translated into SQL comparisons, so here the database collation decides
            // order, not the ordinal rule used in the indexer.
            var priceUpdateCriteria = from templateMst in db.TemplateMsts
                                      join templateDtl in db.TemplateDtls on templateMst.TempNumber equals templateDtl.TempNumber
                                      where (templateMst.TempNumber >= _startTempID && templateMst.TempNumber <= _endTempID && 
                                      templateMst.AccountID.CompareTo(_startCustomerCode) >= 0 && templateMst.AccountID.CompareTo(_endCustomerCode) <= 0 &&
                                      templateDtl.STOCK_CODE.CompareTo(_startProductCode) >= 0 && templateDtl.STOCK_CODE.CompareTo(_endProductCode) <= 0)
                                      select new
                                      {
                                          templateMst.TempNumber,
                                          templateDtl.ITEM_NUMBER,
                                          templateDtl.STOCK_CODE,
                                          templateDtl.UNIT_PRICE,
                                          templateMst.TempName,
                                          templateMst.AccountID,
                                          templateMst.NAME,
                                          templateMst.NextInvoiceDate,
                                          templateMst.Frequency,
                                          templateMst.FinalInvoiceDate,
                                          templateMst.Completed,
                                          templateMst.Held,
                                          templateMst.INVOICE_TYPE
                                      };

            //create the table before the records to prevent a lock error
            string sql = "DELETE from PriceUpdateSelects ";
            // One batch that deletes all rows, drops the id column, re-adds it as an IDENTITY
            // primary key, and reseeds it. As a result, id numbering restarts for the rows added
            // below.
            sql +=
                "ALTER TABLE PriceUpdateSelects DROP COLUMN PriceUpdateSelectid  ALTER TABLE PriceUpdateSelects ADD PriceUpdateSelectid int IDENTITY NOT NULL CONSTRAINT PriceUpdateSelectsPK PRIMARY KEY";
            sql = sql + " DBCC CHECKIDENT (\"PriceUpdateSelects\", RESEED, 0)";

            // SQL Server refuses to drop a column that a primary key depends on, so the table's
            // primary key, whatever its name, is dropped first and the batch above re-adds it.
            db.Database.ExecuteSqlCommand(
                "DECLARE @pk sysname = (SELECT name FROM sys.key_constraints WHERE type = 'PK' AND parent_object_id = OBJECT_ID('PriceUpdateSelects')) " +
                "DECLARE @sql nvarchar(300) = 'ALTER TABLE PriceUpdateSelects DROP CONSTRAINT ' + QUOTENAME(@pk) " +
                "IF @pk IS NOT NULL EXEC(@sql)");
            // Must run after the constraint drop above, or the DROP COLUMN in this batch fails.
            db.Database.ExecuteSqlCommand(sql);

            foreach (var p in priceUpdateCriteria)
            {
                // Lines with stock code "M" get no staged row.
                if (p.STOCK_CODE == "M")
                    continue;
                
                PriceUpdateSelect priceUpdateRecord = new PriceUpdateSelect();
                // The record is added before its fields are set. Change tracking reads the values
                // at SaveChanges, so this order does not matter.
                db.PriceUpdateSelects.Add(priceUpdateRecord);
                priceUpdateRecord.templatenumber = p.TempNumber;
                priceUpdateRecord.accountid = p.AccountID;
                priceUpdateRecord.customername = p.NAME;
                priceUpdateRecord.oldprice = p.UNIT_PRICE;
                priceUpdateRecord.productcode = p.STOCK_CODE;
                priceUpdateRecord.ItemNumber = p.ITEM_NUMBER == null ? (int?)null : (int)p.ITEM_NUMBER;
                priceUpdateRecord.templatename = p.TempName;
                priceUpdateRecord.updateeffectivedate = _effectiveDate;
                // With an old price of 10: a fixed decrease of 15 clamps to 0 rather than -5, and
                // a fixed increase of 15 gives 25. A percent decrease of 15 gives 10 - 1.5 = 8.5,
                // and a percent increase of 15 gives 11.5.
                switch (_priceUpdateType)
                {
                    case PriceUpdateType.FixedValueDecrease:
                        if (p.UNIT_PRICE - _value < 0)
                            priceUpdateRecord.newprice = 0;
                        else
                            priceUpdateRecord.newprice = p.UNIT_PRICE - _value;
                        break;
                    case PriceUpdateType.FixedValueIncrease:
                        priceUpdateRecord.newprice = p.UNIT_PRICE + _value;
                        break;
                    case PriceUpdateType.FixedValueReplace:
                        priceUpdateRecord.newprice = _value;
                        break;
                    case PriceUpdateType.PercentDecrease:
                        priceUpdateRecord.newprice = p.UNIT_PRICE - ((p.UNIT_PRICE * _value) / 100);
                        break;
                    case PriceUpdateType.PercentIncrease:
                        priceUpdateRecord.newprice = p.UNIT_PRICE + ((p.UNIT_PRICE * _value) / 100);
                        break;
                }
                // Rounds to two decimals using Math.Round's default round-half-to-even mode. For
                // example, 10.123 becomes 10.12, and the exact midpoint 0.125 becomes 0.12.
                priceUpdateRecord.newprice = Math.Round((double)priceUpdateRecord.newprice, 2);
                // Every staged row starts unselected.
                priceUpdateRecord.selected = false;
            }

            try
            {
                // Inserts all staged rows in one save. The delete-and-rebuild batch has already
                // run directly against the database, so it is not undone if this save throws.
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error saving PriceUpdateSelect records in SelectCmdExecuted", ex);
                MessageBox.Show("Error generating price update records", "Price update criteria", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Reached whether the save succeeded or failed, so the window closes in both cases.
            OnRequestClose();
        }

        private bool SelectCmdCanExecute()
        {
            return Validate();
        }

        #endregion
    }

    /// <summary>
    /// Serializable, property-only record with no logic. Its fields mirror PriceUpdateSelect's and
    /// add a quantity, two net values, a status and an applied date.
    /// </summary>
    [Serializable]
    class PriceUpdatesReport
    {
        public int updatenumber { get; set; }
        public int? templatenumber { get; set; }
        public int? ItemNumber { get; set; }
        public string templatename { get; set; }
        public DateTime? updateeffectivedate { get; set; }
        public string productcode { get; set; }
        public double? oldprice { get; set; }
        public double? newprice { get; set; }
        /// <summary>
        /// Non-nullable, unlike the price and date fields, so it defaults to false when not set.
        /// </summary>
        public bool status { get; set; }
        public DateTime? DateApplied { get; set; }
        public double? QUANTITY { get; set; }
        public double? oldNet { get; set; }
        public double? newNet { get; set; }
    }
}
