/*
 * Edits one template line item for the billing UI and keeps its money fields consistent as the
 * user types. Setters write straight into the wrapped TemplateDtl entity, and any change to
 * quantity, price, tax code or discount runs CalcValues, which rebuilds discount, net and VAT in
 * that order. Choosing a stock code pulls price, unit, nominal, tax and department data from the
 * Sdo stock cache. Opening the edit view stores a snapshot of the entity's current values, which
 * Close can write back to discard changes. Validation for the view comes through IDataErrorInfo
 * and ValidationPassed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using NLog;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Wraps one TemplateDtl; every raised property change marks the item as needing a save.
    /// </summary>
    internal class TemplateItemDetailViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The entity being edited; the properties below read and write its columns directly rather
        /// than keeping copies.
        /// </summary>
        private readonly TemplateDtl _templateDtl;
        /// <summary>
        /// Snapshot of the entity's values taken when the edit view opens; Close writes it back
        /// when changes are discarded.
        /// </summary>
        private TemplateDtl _oldValues;
        /// <summary>
        /// Most recent cache lookup made by the ProductCode setter, kept even when the code is then
        /// rejected as unchanged.
        /// </summary>
        private SdoStockRecord _stockRecord;
        private ListCollectionView _autotext;
        /// <summary>
        /// Context used only to load the module list, separate from Context.
        /// </summary>
        private RepeatBillingDB _contextModules;
        private ObservableCollection<Module> _ModuleList;
        /// <summary>
        /// Builds and disposes a new SettingsViewModel on every read and disposes it on both
        /// branches, so each binding read queries the activation status afresh.
        /// </summary>
        public bool bPORegistered
        {
            get {
                var svm = new SettingsViewModel();
                if (svm.GetPOActivationStatus() == ActivationStatus.NotActivated)
                {
                    svm.Dispose();
                    return false;
                }
                else
                {
                    svm.Dispose();
                    return true;
                }
            }
        }

        /// <summary>
        /// Loaded once on first read; the Local collection stays tied to _contextModules, so later
        /// changes to the tracked modules show up in it.
        /// </summary>
        public ObservableCollection<Module> ModuleList
        {
            get
            {
                if (_ModuleList == null)
                {
                    _contextModules = DbHelper.GetDb();
                    _contextModules.Modules.Load();
                    _ModuleList = _contextModules.Modules.Local;
                }
                return _ModuleList;
            }
        }
        RelayCommand _editCmd;
        RelayCommand _autoTextCmd;
        /// <summary>
        /// Set by the OnPropertyChanged override and cleared only by Close after a discard.
        /// </summary>
        bool _saveNeeded = false;
        private const int MaxCommentLen = 60;
        private const int MaxDetailLen = 4000;

        /// <summary>
        /// The chained constructor stores the new entity first, then defaults are applied: quantity
        /// 1 and all amounts and the discount rate zero.
        /// </summary>
        public TemplateItemDetailViewModel()
            : this(new TemplateDtl())
        {
            _templateDtl.QUANTITY = 1;
            _templateDtl.TAX_AMOUNT = 0;
            _templateDtl.NET_AMOUNT = 0;
            _templateDtl.DISCOUNT_RATE = 0;
            _templateDtl.DISCOUNT_AMOUNT = 0;
            OverrideNomCode = false;
            OverrideTaxCode = false;
        }

        public TemplateItemDetailViewModel(TemplateDtl templateDtl)
        {
            _templateDtl = templateDtl;
        }

        /// <summary>
        /// Raises change notifications for every property so bound views reread the entity after it
        /// was changed from outside.
        /// </summary>
        public void Refresh()
        {
            OnAllPropertyChanged();
        }

        public TemplateDtl TemplateDtl
        {
            get { return _templateDtl; }
        }

        public ListCollectionView AutoTextFields
        {
            get { return _autotext ?? (_autotext = new ListCollectionView(AutoText.AutoTextFields)); }
        }

        public RepeatBillingDB Context { get; set; }

        public string DescFocus { get; set; }
        public int DescPos { get; set; }
        public bool OverrideTaxCode { get; set; }
        public bool OverrideNomCode { get; set; }

        /// <summary>
        /// True when no stock code is set or the code is not in the cache; only a cached record
        /// with ItemType 2 makes it false.
        /// </summary>
        public bool IsProduct
        {
            get
            {
                if (string.IsNullOrEmpty(TemplateDtl.STOCK_CODE)) return true;
                SdoStockRecord rec = Sdo.Instance.GetStockRecordFromCache(TemplateDtl.STOCK_CODE);
                return (rec == null) ? true : rec.ItemType != 2;
            }
        }
        /// <summary>
        /// A line counts as a message line only when its stock code is exactly "M"; CalcValues and
        /// ValidationPassed skip such lines.
        /// </summary>
        public bool IsMessage
        {
            get { return !string.IsNullOrEmpty(TemplateDtl.STOCK_CODE) && TemplateDtl.STOCK_CODE == "M"; }
        }
        public int? TempNumber
        {
            get { return _templateDtl.TempNumber; }
            set { _templateDtl.TempNumber = value; }
        }
        /// <summary>
        /// The value is cut to 150 characters by TrimComment before storing, which is longer than
        /// the 60-character warning limit in the indexer.
        /// </summary>
        public string Description
        {
            get { return _templateDtl.DESCRIPTION; }
            set
            {
                _templateDtl.DESCRIPTION = DbHelper.TrimComment(value,150);
                OnPropertyChanged("Description");
            }
        }

        public double? Units
        {
            get { return _templateDtl.UNITS; }
            set
            {
                _templateDtl.UNITS = value;
                OnPropertyChanged("Units");
            }
        }

        public string Module
        {
            get { return _templateDtl.MODULE; }
            set
            {
                _templateDtl.MODULE = value;
                OnPropertyChanged("Module");
            }
        }
        /// <summary>
        /// Qty and Price both rerun CalcValues, so net, VAT and discount amount always follow the
        /// latest quantity and price.
        /// </summary>
        public double? Qty
        {
            get { return _templateDtl.QUANTITY; }
            set
            {
                _templateDtl.QUANTITY = value;
                CalcValues();
                OnPropertyChanged("Qty");
            }
        }

        public int? ProjectID
        {
            get { return _templateDtl.ProjectID; }
            set
            {
                _templateDtl.ProjectID = value;
            }
        }
        public String JobReference
        {
            get { return _templateDtl.JobReference; }
            set { _templateDtl.JobReference = value; }
        }
        public double? Price
        {
            get { return _templateDtl.UNIT_PRICE; }
            set
            {
                _templateDtl.UNIT_PRICE = value;
                CalcValues();
                OnPropertyChanged("Price");
            }
        }
        /// <summary>
        /// Net and Vat have private setters; only CalcValues writes them.
        /// </summary>
        public double? Net
        {
            get { return _templateDtl.NET_AMOUNT; }
            private set
            {
                _templateDtl.NET_AMOUNT = value;
                OnPropertyChanged("Net");
            }
        }
        public double? Vat
        {
            get { return _templateDtl.TAX_AMOUNT; }
            private set
            {
                _templateDtl.TAX_AMOUNT = value;
                OnPropertyChanged("Vat");
            }
        }
        public string Comment1
        {
            get { return _templateDtl.COMMENT_1; }
            set
            {
                _templateDtl.COMMENT_1 = DbHelper.TrimComment(value, 150);
                OnPropertyChanged("Comment1");
            }
        }
        public string Comment2
        {
            get { return _templateDtl.COMMENT_2; }
            set
            {
                _templateDtl.COMMENT_2 = DbHelper.TrimComment(value, 150);
                OnPropertyChanged("Comment2");
            }
        }
        public string Details
        {
            get { return _templateDtl.TEXT; }
            set
            {
                _templateDtl.TEXT = DbHelper.TrimComment(value, MaxDetailLen);
                OnPropertyChanged("Details");
            }
        }
        public string UnitofSale
        {
            get { return _templateDtl.UNIT_OF_SALE; }
            set
            {
                _templateDtl.UNIT_OF_SALE = value;
                OnPropertyChanged("UnitofSale");
            }
        }

        public string NominalCode
        {
            get { return _templateDtl.NOMINAL_CODE; }
            set
            {
                _templateDtl.NOMINAL_CODE = value;
                OnPropertyChanged("NominalCode");
            }
        }

        /// <summary>
        /// The code is stored even if the cache has no such tax code, but then the rate, totals and
        /// the TaxCode notification are all skipped.
        /// </summary>
        public string TaxCode
        {
            get { return _templateDtl.TAX_CODE; }
            set
            {
                _templateDtl.TAX_CODE = value;
                SdoTaxCode rec = Sdo.Instance.GetTaxCodeRecordFromCache(TaxCode);
                if (rec == null) return;
                TaxRate = rec.Rate;
                CalcValues();
                OnPropertyChanged("TaxCode");
            }
        }

        /// <summary>
        /// A null stored rate reads as 0, so VAT computes as zero until a rate is set.
        /// </summary>
        public double TaxRate
        {
            get { return _templateDtl.TAX_RATE ?? 0; }
            set
            {
                _templateDtl.TAX_RATE = value;
                OnPropertyChanged("TaxRate");
            }
        }
        public short? DepartmentNumber
        {
            get { return _templateDtl.DEPT_NUMBER; }
            set
            {
                _templateDtl.DEPT_NUMBER = value;
                OnPropertyChanged("DepartmentNumber");
            }
        }

        /// <summary>
        /// A null amount is stored as 0. The rate is rebuilt as a percentage of price times
        /// quantity: price 10, qty 2, amount 5 gives 5*100/20 = 25. CalcValues then recomputes the
        /// amount from that rate (20 * 0.25 = 5), so the final amount comes from the rate.
        /// </summary>
        public double? DiscountAmount
        {
            get { return _templateDtl.DISCOUNT_AMOUNT; }
            set
            {
                _templateDtl.DISCOUNT_AMOUNT = value ?? 0;
                // With price times quantity zero this gives Infinity or NaN; CalcValues sees that,
                // sets goods to 0 and ends with both discount fields at 0.
                _templateDtl.DISCOUNT_RATE = _templateDtl.DISCOUNT_AMOUNT * 100 / (Price * Qty);
                _templateDtl.DISCOUNT_RATE = System.Math.Round(_templateDtl.DISCOUNT_RATE ?? 0, 2);
                OnPropertyChanged("DiscountRate");
                CalcValues();
                OnPropertyChanged("DiscountAmount");
            }
        }
        /// <summary>
        /// The entity holds the rate as a percentage while this property exposes a fraction: a
        /// stored 25 reads as 0.25, and setting 0.25 stores 25.
        /// </summary>
        public double? DiscountRate
        {
            get { return (_templateDtl.DISCOUNT_RATE / 100) ?? 0; }
            set
            {
                _templateDtl.DISCOUNT_RATE = value * 100;
                CalcValues();
                OnPropertyChanged("DiscountRate");
            }
        }

        /// <summary>
        /// Every notification, including those raised by CalcValues and by the ProductCode setter,
        /// sets the save flag.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            _saveNeeded = true;
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Codes not found in the stock cache and codes equal to the current one are ignored
        /// without any notification.
        /// </summary>
        public string ProductCode
        {
            get { return _templateDtl.STOCK_CODE; }
            set
            {
                _stockRecord = Sdo.Instance.GetStockRecordFromCache(value);
                if (_stockRecord == null) return; // not found
                if (_templateDtl.STOCK_CODE == value) return; // not changed
                Logger.Info("Setting Stock Code:" + value);
                string oldCode = _templateDtl.STOCK_CODE;
                _templateDtl.STOCK_CODE = value;
                // IsProduct already sees the new code here, so the flag follows the new record's
                // ItemType: 2 for type 2, else 0.
                _templateDtl.SERVICE_FLAG = IsProduct ? (short)0 : (short)2;
                OnPropertyChanged("ProductCode");
                OnPropertyChanged("IsMessage");
                OnPropertyChanged("IsProduct");
                // A message line keeps its entered text; instead of copying stock data, the edit
                // view is opened at background priority after the current binding update finishes.
                if (IsMessage && oldCode != value)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(EditCmdExecuted));
                }
                else
                {
                    Description = _stockRecord.Description;
                    // Writes the field directly rather than through Price so CalcValues runs once,
                    // after quantity and discounts are reset below.
                    _templateDtl.UNIT_PRICE = _stockRecord.SalesPrice;
                    UnitofSale = _stockRecord.UnitofSale;
                    // Nominal code and department are copied only from records whose ReadStatus is
                    // not New, and nominal code only when not overridden.
                    if (!OverrideNomCode)
                        if (_stockRecord.ReadStatus != SdoReadStatus.New) NominalCode = _stockRecord.NominalCode;
                    if (!OverrideTaxCode)
                    {
                        // The record's tax code is prefixed with "T" to match the tax code cache
                        // keys. If that lookup returns null, the rate is left as it is.
                        _templateDtl.TAX_CODE = "T" + _stockRecord.TaxCode;
                        SdoTaxCode taxCodeRecord = Sdo.Instance.GetTaxCodeRecordFromCache(TaxCode);
                        if (taxCodeRecord != null) TaxRate = taxCodeRecord.Rate;
                    }
                    if (_stockRecord.ReadStatus != SdoReadStatus.New) DepartmentNumber = _stockRecord.DeptNumber;
                    // Choosing a product resets quantity to 1 and clears any discount before
                    // totals are rebuilt.
                    _templateDtl.QUANTITY = 1;
                    _templateDtl.DISCOUNT_AMOUNT = 0;
                    _templateDtl.DISCOUNT_RATE = 0;
                    CalcValues();
                    OnPropertyChanged("Price");
                    OnPropertyChanged("TaxCode");
                    OnPropertyChanged("Qty");
                    OnPropertyChanged("DiscountAmount");
                    OnPropertyChanged("DiscountRate");
                    // A record with status New also opens the edit view, deferred in the same way
                    // as for message lines.
                    if (_stockRecord.ReadStatus == SdoReadStatus.New && oldCode != value)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(EditCmdExecuted));
                    }
                }
            }
        }
        /// <summary>
        /// Reapplies nominal, tax and department from the cached stock record, honouring the
        /// override flags; codes M, S1, S2, S3, uncached codes and New records are left alone.
        /// </summary>
        public void ResetDeptNomTaxCode()
        {
            if (TemplateDtl.STOCK_CODE == "M") return;
            if (TemplateDtl.STOCK_CODE == "S1") return;
            if (TemplateDtl.STOCK_CODE == "S2") return;
            if (TemplateDtl.STOCK_CODE == "S3") return;
            SdoStockRecord rec = Sdo.Instance.GetStockRecordFromCache(TemplateDtl.STOCK_CODE);
            // Unlike ProductCode, a record with status New is skipped entirely here.
            if (rec == null || rec.ReadStatus == SdoReadStatus.New) return;
            if (!OverrideNomCode) NominalCode = rec.NominalCode;
            if (!OverrideTaxCode)
            {
                _templateDtl.TAX_CODE = "T" + rec.TaxCode;
                // As in ProductCode, a tax code missing from the cache leaves the rate as it is.
                SdoTaxCode taxCodeRecord = Sdo.Instance.GetTaxCodeRecordFromCache(TaxCode);
                if (taxCodeRecord != null) TaxRate = taxCodeRecord.Rate;
            }
            DepartmentNumber = rec.DeptNumber;
            CalcValues();
        }

        /// <summary>
        /// The command is enabled only when a stock code is set.
        /// </summary>
        public ICommand EditCmd
        {
            get
            {
                return _editCmd ?? (_editCmd = new RelayCommand(param => EditCmdExecuted(), param => EditCmdCanExecute()));
            }
        }

        bool EditCmdCanExecute()
        {
            return !string.IsNullOrEmpty(_templateDtl.STOCK_CODE);
        }

        void EditCmdExecuted()
        {
            // Context must already be set, since the snapshot is read from its change tracker for
            // this entity.
            _oldValues = (TemplateDtl)Context.Entry(_templateDtl).CurrentValues.ToObject();
            // The snapshot is taken before the view opens so Close(true) can restore the values as
            // they were at this moment.
            ViewController.EditTemplateItemDetail(this);
        }

        #region AutoText AutoTextCmd

        public ICommand AutoTextCmd
        {
            get
            {
                return _autoTextCmd ?? (_autoTextCmd = new RelayCommand(param => AutoTextCmdExecuted(), param => AutoTextCmdCanExecute()));
            }
        }

        bool AutoTextCmdCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Uses reflection to find the property named by DescFocus, so that name must match a
        /// public property here such as Description or Comment1.
        /// </summary>
        void AutoTextCmdExecuted()
        {
            if (string.IsNullOrEmpty(DescFocus)) return;
            // At a nonzero position the selected AutoText item is inserted into the current text;
            // at position 0 it replaces the whole value. Both go through the property setter, so
            // trimming and notification still apply.
            if (DescPos != 0)
                GetType().GetProperty(DescFocus).SetValue(this, GetType().GetProperty(DescFocus).GetValue(this, null).ToString().Insert(DescPos, AutoTextFields.CurrentItem.ToString()), null);
            else
                GetType().GetProperty(DescFocus).SetValue(this, AutoTextFields.CurrentItem.ToString(), null);
        }

        #endregion

        /// <summary>
        /// Rebuilds discount amount, net and VAT from quantity, price, discount rate and tax rate;
        /// message lines are left untouched.
        /// </summary>
        void CalcValues()
        {
            if (IsMessage) return;
            double dGoods;
            dGoods = ((_templateDtl.QUANTITY ?? 0) * (_templateDtl.UNIT_PRICE ?? 0));
            // An infinite or NaN rate, as left by the DiscountAmount setter when price times
            // quantity is zero, forces goods to 0 so the discount ends up at 0.
            if (double.IsNaN(_templateDtl.DISCOUNT_RATE ?? 0) || double.IsInfinity(_templateDtl.DISCOUNT_RATE ?? 0)) dGoods = 0;
            // Uses the fractional DiscountRate property, not the stored percentage: goods 20 with
            // stored rate 25 gives 20 * 0.25 = 5.
            _templateDtl.DISCOUNT_AMOUNT = System.Math.Round(dGoods * (DiscountRate ?? 0), 2);//WO#232
            if (double.IsNaN(_templateDtl.DISCOUNT_AMOUNT ?? 0) || double.IsInfinity(_templateDtl.DISCOUNT_AMOUNT ?? 0)) _templateDtl.DISCOUNT_AMOUNT = 0;
            // The discount is capped one penny below the goods value so net never drops under
            // 0.01. Example: goods 20 at 100% gives 19.99, the rate becomes 1999/20 = 99.95, net
            // 0.01. When goods are 0 the cap goes negative and both discount fields become 0.
            if (_templateDtl.DISCOUNT_AMOUNT > dGoods - 0.01) 
            {
                _templateDtl.DISCOUNT_AMOUNT = dGoods - 0.01;
                if (_templateDtl.DISCOUNT_AMOUNT < 0)
                {
                    _templateDtl.DISCOUNT_AMOUNT = 0; 
                    _templateDtl.DISCOUNT_RATE = 0;
                }
                else
                {
                    _templateDtl.DISCOUNT_RATE = (_templateDtl.DISCOUNT_AMOUNT * 100) / dGoods;
                    _templateDtl.DISCOUNT_RATE = System.Math.Round((double)_templateDtl.DISCOUNT_RATE, 2);
                }
            }
            OnPropertyChanged("DiscountRate");
            OnPropertyChanged("DiscountAmount");

            // Net is goods less discount, rounded to two places: 20 - 5 = 15.
            Net = System.Math.Round(dGoods - (DiscountAmount ?? 0), 2); // wo#119,wo#220 
            // TaxRate is a percentage: net 15 at rate 20 gives 3.00 VAT.
            Vat = System.Math.Round((Net ?? 0) * (TaxRate / 100), 2);
            OnPropertyChanged("Net");
            OnPropertyChanged("Vat");
        }

        /// <summary>
        /// True after any property notification since construction or the last discard.
        /// </summary>
        protected bool SaveNeeded
        {
            get { return _saveNeeded; }
        }
        /// <summary>
        /// Discards only when asked and when something changed: the snapshot goes back into the
        /// tracked entity and all bindings refresh. Keeping changes leaves the entity as edited for
        /// the caller to save.
        /// </summary>
        public void Close(bool dontsave)
        {
            if (SaveNeeded && dontsave)
            {
                var ctx = Context.Entry(TemplateDtl);
                ctx.CurrentValues.SetValues(_oldValues);
                OnAllPropertyChanged();
                _saveNeeded = false;
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Each column name matches at most one branch, so at most one message is returned; null
        /// means the field is valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;

                if (columnName == "NominalCode")
                {
                    if (string.IsNullOrEmpty(NominalCode)) result = "Please enter Nominal code";
                }
                if (columnName == "TaxCode")
                {
                    if (string.IsNullOrEmpty(TaxCode)) result = "Please enter Tax code";
                }
                if (columnName == "Price")
                {
                    // A null Price or Qty compares as false here, so empty values raise no error.
                    if (Price <= 0) result = "Price must be more than 0";
                }
                if (columnName == "Qty")
                {
                    if (Qty <= 0) result = "Qty must be more than 0";
                }
                // Text fields are measured after AutoText expansion with today's date, against the
                // 60-character limit, and produce warnings rather than blocking errors.
                if (columnName == "Description")
                { if (AutoText.Convert(Description, DateTime.Today, 999).Length > MaxCommentLen) result = "Warning: Description longer than " + MaxCommentLen + " characters, including AutoText, will get truncated."; }
                if (columnName == "Comment1")
                    if (AutoText.Convert(Comment1, DateTime.Today, 999).Length > MaxCommentLen) result = "Warning: Comment1 longer than " + MaxCommentLen + " characters, including AutoText, will get truncated.";
                if (columnName == "Comment2")
                    if (AutoText.Convert(Comment2, DateTime.Today, 999).Length > MaxCommentLen) result = "Warning: Comment2 longer than " + MaxCommentLen + " characters, including AutoText, will get truncated.";
                if (columnName == "Details")
                    if (AutoText.Convert(Details, DateTime.Today, 999).Length > MaxDetailLen) result = "Warning: Details longer than " + MaxDetailLen + " characters, including AutoText, will get truncated.";

                return result;
            }
        }

        public string Error { get; private set; }

        /// <summary>
        /// Only nominal code, tax code, price and quantity block saving; the text length warnings
        /// never do, and message lines always pass.
        /// </summary>
        internal bool ValidationPassed()
        {
            if (IsMessage) return true;
            string[] props = { "NominalCode", "TaxCode", "Price", "Qty" };
            return props.All(validationField => string.IsNullOrEmpty(this[validationField]));
        }

        #endregion
    }
}
