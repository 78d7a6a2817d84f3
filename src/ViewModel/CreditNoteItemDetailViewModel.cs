/*
 * Wraps one credit-note detail line, a PostedInvoiceDtl, for WPF binding, and turns edits of
 * product code, quantity, price, discount and tax code into recalculated net and VAT figures on
 * the wrapped model. Setting ProductCode looks the code up in the Sdo stock cache, then copies
 * description, price, unit, codes and tax rate onto the line before recalculating. CalcValues is
 * the shared arithmetic step that most value setters call. It writes the discount, Net and Vat
 * back to the model and raises their notifications. Every notification marks the line dirty.
 * Close(true) uses the snapshot taken by EditCmd to roll a dirty line back, so Context must be set
 * and EditCmd run before such a Close.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using NLog;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// A ViewModel for a Detail line on a credit note.
    /// 
    /// This wraps the model PostedInvoiceDtl object instance for use with WPF bindings.
    /// 
    /// When editing this, we rely on WPF's databinding to call the property setters
    /// to update the dirty flag in the underlying model object.
    /// 
    /// In addition to the data, this class also exposes higher-level commands, 
    /// such as the EditCmd command.
    /// </summary>
    internal class CreditNoteItemDetailViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        /// <summary>
        /// The wrapped model row. Every property reads and writes it directly, so changes made here
        /// are changes to the entity itself.
        /// </summary>
        private readonly PostedInvoiceDtl _invoiceDtl;
        
        // Snapshot taken at Edit time, restored when the edit is cancelled.
        private PostedInvoiceDtl _oldValues;
        // ReSharper disable once InconsistentNaming
        private RelayCommand _editCmd;
        
        /// <summary>
        ///  for adding new detail lines - sets a quantity of 1 and zero amounts
        /// </summary>
        public CreditNoteItemDetailViewModel()
            : this(new PostedInvoiceDtl())
        {
            // The chained constructor wraps a fresh model, so these are the only values a new line
            // starts with; the stored amounts begin at zero rather than null.
            _invoiceDtl.QUANTITY = 1;
            _invoiceDtl.TAX_AMOUNT = 0;
            _invoiceDtl.NET_AMOUNT = 0;
            _invoiceDtl.DISCOUNT_RATE = 0;
            _invoiceDtl.DISCOUNT_AMOUNT = 0;
            // With both overrides off, the first ProductCode chosen fills the nominal and tax
            // codes from the stock record.
            OverrideNomCode = false;
            OverrideTaxCode = false;
        }


        /// <summary>
        ///  for copy/pasting new detail lines onto an invoice/credit note - created from an existing detail line
        /// </summary>
        /// <param name="postedInvoiceDtl"></param>
        /// <param name="invoiceDate"></param>
        public CreditNoteItemDetailViewModel(PostedInvoiceDtl postedInvoiceDtl, DateTime invoiceDate, PostedInvoiceMst postedInvoiceMstFrom)
        {
            // This quantity is passed to AutoText.Convert for every text field. It is fixed at
            // zero here rather than taken from the source line's QUANTITY.
            var qty = 0;

            // Builds a new detail object field by field rather than reusing the source, so the
            // pasted line is a separate row. Text fields go through AutoText.Convert with the new
            // invoice date, description and comments are cut to 60 characters, and null discount
            // values become 0.0.
            PostedInvoiceDtl invoiceDtl = new PostedInvoiceDtl
            {
                TempNumber = postedInvoiceDtl.TempNumber,
                ITEM_NUMBER = postedInvoiceDtl.ITEM_NUMBER,
                SERVICE_FLAG = postedInvoiceDtl.SERVICE_FLAG,
                STOCK_CODE = postedInvoiceDtl.STOCK_CODE,
                UNIT_OF_SALE = postedInvoiceDtl.UNIT_OF_SALE,
                DESCRIPTION = DbHelper.TrimComment(AutoText.Convert(postedInvoiceDtl.DESCRIPTION, invoiceDate, qty), 60),
                TEXT = AutoText.Convert(postedInvoiceDtl.TEXT, invoiceDate, qty),
                COMMENT_1 = DbHelper.TrimComment(AutoText.Convert(postedInvoiceDtl.COMMENT_1, invoiceDate, qty), 60),
                COMMENT_2 = DbHelper.TrimComment(AutoText.Convert(postedInvoiceDtl.COMMENT_2, invoiceDate, qty), 60),
                QUANTITY = postedInvoiceDtl.QUANTITY,
                UNIT_PRICE = postedInvoiceDtl.UNIT_PRICE,
                DISCOUNT_RATE = postedInvoiceDtl.DISCOUNT_RATE ?? 0.0,
                DISCOUNT_AMOUNT = postedInvoiceDtl.DISCOUNT_AMOUNT ?? 0.0,
                NET_AMOUNT = postedInvoiceDtl.NET_AMOUNT,
                TAX_CODE = postedInvoiceDtl.TAX_CODE,
                TAX_RATE = postedInvoiceDtl.TAX_RATE,
                TAX_AMOUNT = postedInvoiceDtl.TAX_AMOUNT,
                NOMINAL_CODE = postedInvoiceDtl.NOMINAL_CODE,
                DEPT_NUMBER = postedInvoiceDtl.DEPT_NUMBER,
                DEPT_NAME = postedInvoiceDtl.DEPT_NAME,
                JOB_NUMBER = postedInvoiceDtl.JOB_NUMBER,

                FULL_NET_AMOUNT = postedInvoiceDtl.FULL_NET_AMOUNT,
                GROSS_AMOUNT = postedInvoiceDtl.GROSS_AMOUNT,
                DELIVERY_DATE = postedInvoiceDtl.DELIVERY_DATE,
                ADD_DISC_RATE = postedInvoiceDtl.ADD_DISC_RATE,
                
                DateCreated = postedInvoiceDtl.DateCreated,
                Status = postedInvoiceDtl.Status,
                RejectStatus = postedInvoiceDtl.RejectStatus,
                ProjectID = postedInvoiceDtl.ProjectID,
                JobReference = postedInvoiceDtl.JobReference
            };
            // Context isn't assigned here, so it must be set before EditCmd or Close is used on
            // this instance.
            _invoiceDtl = invoiceDtl;
        }


        /// <summary>
        /// Setting up editing of an existing detail line on a focussed document
        /// </summary>
        /// <param name="invoiceDtl"></param>
        public CreditNoteItemDetailViewModel(PostedInvoiceDtl invoiceDtl)
        {
            // Wraps the given entity without copying it, so edits made through this view model
            // land on the caller's object.
            this._invoiceDtl = invoiceDtl;
        }

        /// <summary>
        /// Database context used to snapshot the entity in EditCmdExecuted and to restore it in
        /// Close. Nothing in this class sets it.
        /// </summary>
        public RepeatBillingDB Context { get; set; }

        #region EditCmd

        public ICommand EditCmd
        {
            get
            {
                // Created once on first access and then cached, so bindings always get the same
                // command instance.
                return _editCmd ?? (_editCmd = new RelayCommand(param => EditCmdExecuted(), param => EditCmdCanExecute()));
            }
        }

        private bool EditCmdCanExecute()
        {
            // A line with no stock code yet cannot be edited.
            return !string.IsNullOrEmpty(this._invoiceDtl.STOCK_CODE);
        }

        /// <summary>
        /// Also queued from the ProductCode setter for message lines and for new stock records, so
        /// choosing such a code opens editing without a separate command.
        /// </summary>
        private void EditCmdExecuted()
        {
            // take a snapshot of the entity
            _oldValues = (PostedInvoiceDtl)Context.Entry(_invoiceDtl).CurrentValues.ToObject();
            // The snapshot must be taken before this view model is handed over, because
            // Close(true) restores the line from it.
            ViewController.EditCreditNoteItemDetail(this);
        }
        #endregion

        /// <summary>
        /// When true, a ProductCode change leaves TAX_CODE and the tax rate as they were.
        /// </summary>
        public bool OverrideTaxCode { get; set; }
        /// <summary>
        /// When true, a ProductCode change leaves NominalCode as it was.
        /// </summary>
        public bool OverrideNomCode { get; set; }

        #region Public Properties (for the view)

        /// <summary>
        /// True only when the stock code is found in the Sdo cache with an ItemType other than 2.
        /// An empty or uncached code gives false.
        /// </summary>
        public bool IsProduct
        {
            get
            {
                if (string.IsNullOrEmpty(this.InvoiceDtl.STOCK_CODE))
                    return false;
                SdoStockRecord stockRecord = Sdo.Instance.GetStockRecordFromCache(InvoiceDtl.STOCK_CODE);
                if (stockRecord != null) return stockRecord.ItemType != 2; // 0 or 1 indicates a product
                return false;
            }
        }

        public bool IsMessage
        {
            get
            {
                // A message line is the literal stock code "M". CalcValues and ValidationPassed
                // both skip such lines.
                return !string.IsNullOrEmpty(this.InvoiceDtl.STOCK_CODE) && this.InvoiceDtl.STOCK_CODE == "M";
            }
        }

        /// <summary>
        /// Shared NLog logger; the ProductCode setter logs each stock code it accepts.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public int? TempNumber
        {
            get
            {
                return this._invoiceDtl.TempNumber;
            }
            set
            {
                this._invoiceDtl.TempNumber = value;
            }
        }

        /// <summary>
        /// Holds the last stock record looked up by the ProductCode setter. It is overwritten on
        /// every set, even when that set is then ignored.
        /// </summary>
        private SdoStockRecord _stockRecord;

        public string ProductCode
        {
            get
            {
                return this._invoiceDtl.STOCK_CODE;
            }
            set
            {
                // A code that isn't in the stock cache is dropped silently: the line keeps its old
                // code and no notification is raised.
                _stockRecord = Sdo.Instance.GetStockRecordFromCache(value);
                if (_stockRecord == null)
                    return;

                // bail out if this hasn't changed (otherwise ENTER while editing resets the qty & triples invoice values)
                if (this._invoiceDtl.STOCK_CODE == value)
                    return;
                // Kept so that the message and new-record branches below can compare against the
                // previous code.
                var oldStockCode = this._invoiceDtl.STOCK_CODE;
                Logger.Info("Setting Stock Code:"+value);
                this._invoiceDtl.STOCK_CODE = value;
                // IsProduct reads the code just stored, so that assignment must come first.
                // SERVICE_FLAG becomes 0 for products and 2 otherwise.
                if (IsProduct)  // i.e not a message line
                    this._invoiceDtl.SERVICE_FLAG = 0;
                else
                    this._invoiceDtl.SERVICE_FLAG = 2;

                this.OnPropertyChanged("ProductCode");
                this.OnPropertyChanged("IsMessage");
                this.OnPropertyChanged("IsProduct");
                if (this.IsMessage && oldStockCode!=value)
                {
                    // Queued at Background priority, so the edit opens after the current binding
                    // update returns rather than inside this setter.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(EditCmdExecuted));
                }
                else
                {
                    // Description, UnitofSale and NominalCode go through their setters and raise
                    // their own notifications. UNIT_PRICE and TAX_CODE are written directly and
                    // are notified below.
                    this.Description = _stockRecord.Description;
                    this._invoiceDtl.UNIT_PRICE = _stockRecord.SalesPrice;
                    this.UnitofSale = _stockRecord.UnitofSale;
                    // A record whose ReadStatus is New doesn't overwrite the nominal code; the
                    // department below follows the same rule.
                    if(!OverrideNomCode && _stockRecord.ReadStatus != SdoReadStatus.New)
                        this.NominalCode = _stockRecord.NominalCode;
                    if (!OverrideTaxCode)
                    {
                        // The cache stores tax codes with a "T" prefix. The lookup reads the code
                        // back through TaxCode, so it must run after this assignment. A missing
                        // record leaves the rate as it is.
                        this._invoiceDtl.TAX_CODE = "T" + _stockRecord.TaxCode;
                        SdoTaxCode taxCodeRecord = Sdo.Instance.GetTaxCodeRecordFromCache(TaxCode);
                        if (taxCodeRecord != null) this.TaxRate = taxCodeRecord.Rate;
                    }
                    if (_stockRecord.ReadStatus != SdoReadStatus.New)
                        this.DepartmentNumber = _stockRecord.DeptNumber;
                    // Quantity 1 and zero discount reset the line for the new product before
                    // CalcValues derives net and VAT from the new price.
                    this._invoiceDtl.QUANTITY = 1;
                    this._invoiceDtl.DISCOUNT_AMOUNT = 0;
                    this._invoiceDtl.DISCOUNT_RATE = 0;
                    this.CalcValues();
                    this.OnPropertyChanged("Price");
                    this.OnPropertyChanged("TaxCode");
                    this.OnPropertyChanged("Qty");
                    this.OnPropertyChanged("DiscountAmount");
                    this.OnPropertyChanged("DiscountRate");
                    // A stock record with ReadStatus New also opens the editor, after its values
                    // have been filled in.
                    if (_stockRecord.ReadStatus == SdoReadStatus.New && oldStockCode!=value)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(EditCmdExecuted));
                    }
                }
            }
        }


        /// <summary>
        /// Derives discount, net and VAT from quantity, price, stored discount rate and tax rate.
        /// Example: Qty 2 and Price 10 give gross 20; a stored DISCOUNT_RATE of 10 reads as
        /// DiscountRate 0.1, so the discount is 2.00, Net is 18.00, and TaxRate 20 gives Vat 3.60.
        /// </summary>
        private void CalcValues()
        {
            if (this.IsMessage)
                return; // ignore message lines!

            double gross = this.Qty * this.Price;
            // A NaN or infinite stored rate zeroes gross. The DiscountAmount setter produces such
            // a rate when price times quantity is zero.
            if (double.IsNaN(this.InvoiceDtl.DISCOUNT_RATE ?? 0) || double.IsInfinity(this.InvoiceDtl.DISCOUNT_RATE ?? 0))
                gross = 0;
            // With an infinite rate, gross is 0 and 0 times infinity is NaN, which the next check
            // turns into 0.
            this.InvoiceDtl.DISCOUNT_AMOUNT = Math.Round(gross * (this.DiscountRate ?? 0), 2);
            if (double.IsNaN(this.InvoiceDtl.DISCOUNT_AMOUNT ?? 0) || double.IsInfinity(this.InvoiceDtl.DISCOUNT_AMOUNT ?? 0))
                this.InvoiceDtl.DISCOUNT_AMOUNT = 0;
            // Keeps the discount at least 0.01 below gross. Example: gross 20 at a rate of 100%
            // gives 20.00, which is clamped to 19.99 with the rate recomputed as 99.95. When gross
            // is under 0.01 the clamp goes negative, so both values are zeroed.
            if (this.InvoiceDtl.DISCOUNT_AMOUNT > (gross - 0.01))
            {
                this.InvoiceDtl.DISCOUNT_AMOUNT = gross - 0.01;
                if (this.InvoiceDtl.DISCOUNT_AMOUNT < 0.0)
                {
                    this.InvoiceDtl.DISCOUNT_AMOUNT = 0;
                    this.InvoiceDtl.DISCOUNT_RATE = 0;
                }
                else
                {
                    this.InvoiceDtl.DISCOUNT_RATE = this.InvoiceDtl.DISCOUNT_AMOUNT * 100.0 / gross;
                    this.InvoiceDtl.DISCOUNT_RATE = Math.Round((double)this.InvoiceDtl.DISCOUNT_RATE,2);
                }
            }

            this.OnPropertyChanged("DiscountRate");
            this.OnPropertyChanged("DiscountAmount");
            // Net must be set before Vat, which is computed from it. TaxRate is a percentage, so a
            // Net of 18 at 20 gives 3.60.
            this.Net = Math.Round(gross - this.DiscountAmount,2);
            this.Vat = Math.Round(this.Net * (this.TaxRate / 100),2);
            this.OnPropertyChanged("Net");
            this.OnPropertyChanged("Vat");
        }

        /// <summary>
        /// Re-raises notifications for all properties, for use when the model was changed outside
        /// these setters.
        /// </summary>
        public void Refresh()
        {
            this.OnAllPropertyChanged();
        }

        public string Description
        {
            get
            {
                return this._invoiceDtl.DESCRIPTION;
            }
            set
            {
                // Cut to 60 characters by DbHelper.TrimComment, as both comments are.
                this._invoiceDtl.DESCRIPTION = DbHelper.TrimComment(value, 60);
                this.OnPropertyChanged("Description");
            }
        }

        public double Qty
        {
            get
            {
                // A null quantity reads as 0, which the Qty validation then rejects.
                var qty = _invoiceDtl.QUANTITY;
                return qty ?? 0;
            }
            set
            {
                // Each value setter stores the value first and then calls CalcValues, so the
                // derived amounts always use the new value.
                this._invoiceDtl.QUANTITY = value;
                this.CalcValues();
                this.OnPropertyChanged("Qty");
            }
        }
        /// <summary>
        /// ProjectID and JobReference write straight to the model without raising a notification,
        /// so they don't mark the line dirty.
        /// </summary>
        public int? ProjectID
        {
            get { return _invoiceDtl.ProjectID; }
            set { _invoiceDtl.ProjectID = value; }
        }

        public string JobReference
        {
            get { return _invoiceDtl.JobReference; }
            set { _invoiceDtl.JobReference = value; }
        }


        public double Price
        {
            get
            {
                return _invoiceDtl.UNIT_PRICE ?? 0;
            }
            set
            {
                this._invoiceDtl.UNIT_PRICE = value;
                this.CalcValues();
                this.OnPropertyChanged("Price");
            }
        }

        /// <summary>
        /// Only CalcValues writes Net and Vat; the private setters keep the view from entering
        /// them.
        /// </summary>
        public double Net
        {
            get
            {
                return _invoiceDtl.NET_AMOUNT ?? 0;
            }
            private set
            {
                this._invoiceDtl.NET_AMOUNT = value;
                this.OnPropertyChanged("Net");
            }
        }

        public double Vat
        {
            get
            {
                return _invoiceDtl.TAX_AMOUNT ?? 0;
            }
            private set
            {
                this._invoiceDtl.TAX_AMOUNT = value;
                this.OnPropertyChanged("Vat");
            }
        }

        public string Comment1
        {
            get
            {
                return this._invoiceDtl.COMMENT_1;
            }
            set
            {
                this._invoiceDtl.COMMENT_1 = DbHelper.TrimComment(value, 60);
                this.OnPropertyChanged("Comment1");
            }
        }

        public string Comment2
        {
            get
            {
                return this._invoiceDtl.COMMENT_2;
            }
            set
            {
                this._invoiceDtl.COMMENT_2 = DbHelper.TrimComment(value, 60);
                this.OnPropertyChanged("Comment2");
            }
        }

        public string UnitofSale
        {
            get
            {
                return this._invoiceDtl.UNIT_OF_SALE;
            }
            set
            {
                this._invoiceDtl.UNIT_OF_SALE = value;
                this.OnPropertyChanged("UnitofSale");
            }
        }

        /// <summary>
        /// Nominal Code for the line
        /// </summary>
        public string NominalCode
        {
            get
            {
                return this._invoiceDtl.NOMINAL_CODE;
            }
            set
            {
                this._invoiceDtl.NOMINAL_CODE = value;
                this.OnPropertyChanged("NominalCode");
            }
        }


        public string TaxCode
        {
            get
            {
                return this._invoiceDtl.TAX_CODE;
            }
            set
            {
                this._invoiceDtl.TAX_CODE = value;
                // Looks the code up after storing it. An unknown code keeps the new TAX_CODE but
                // leaves the rate, the amounts and the notification untouched.
                SdoTaxCode taxRecord = Sdo.Instance.GetTaxCodeRecordFromCache(TaxCode);
                if (taxRecord == null)
                    return;
                this.TaxRate = taxRecord.Rate;
                this.CalcValues();
                this.OnPropertyChanged("TaxCode");
            }
        }

        public double TaxRate
        {
            get
            {
                return this._invoiceDtl.TAX_RATE ?? 0;
            }
            set
            {
                // Doesn't recalculate. Callers that change the rate call CalcValues themselves.
                this._invoiceDtl.TAX_RATE = value;
                this.OnPropertyChanged("TaxRate");
            }
        }

        public short? DepartmentNumber
        {
            get
            {
                return this._invoiceDtl.DEPT_NUMBER;
            }
            set
            {
                this._invoiceDtl.DEPT_NUMBER = value;
                this.OnPropertyChanged("DepartmentNumber");
            }
        }

        public double DiscountAmount
        {
            get
            {
                double discAmount = _invoiceDtl.DISCOUNT_AMOUNT ?? 0;
                return discAmount;
            }
            set
            {
                this._invoiceDtl.DISCOUNT_AMOUNT = value;
                // The stored percentage is derived from price times quantity, then CalcValues
                // recomputes the amount from that rounded rate and clamps it. Example: price 10,
                // qty 2 and amount 3 give a rate of 15 and a discount of 3.00. When price times
                // quantity is zero, the division gives NaN or infinity, which CalcValues turns
                // into zero.
                this._invoiceDtl.DISCOUNT_RATE = Math.Round(value * 100 / (this.Price * this.Qty),2);
                this.OnPropertyChanged("DiscountRate");
                this.CalcValues();
                this.OnPropertyChanged("DiscountAmount");
            }
        }

        public double? DiscountRate
        {
            get
            {
                // The model keeps the rate as a percentage and this property exposes it as a
                // fraction, so a stored 10 reads as 0.1 and setting 0.1 stores 10. A null stored
                // rate reads as null.
                double? discRate = _invoiceDtl.DISCOUNT_RATE / 100;
                return discRate;
            }
            set
            {
                this._invoiceDtl.DISCOUNT_RATE = value * 100;
                this.CalcValues();
                this.OnPropertyChanged("DiscountRate");
            }
        }

        #endregion

        #region Reacting to property Changes
        // Whenever any aspect of the model object changes, we set the SaveNeeded flag
        // so that a cancelled edit can be rolled back on Close.
        protected override void OnPropertyChanged(string propertyName)
        {
            // Every notification marks the line as needing a save, including those raised by
            // CalcValues.
            _saveNeeded = true;
            base.OnPropertyChanged(propertyName);
        }
        // ReSharper disable once InconsistentNaming
        private bool _saveNeeded;
        protected bool SaveNeeded { get { return _saveNeeded; } }
        #endregion

        public PostedInvoiceDtl InvoiceDtl
        {
            get { return _invoiceDtl; }
        }


        /// <summary>
        /// Rolls back only when the line is dirty and dontsave is true. It copies the EditCmd
        /// snapshot back onto the tracked entry, so it depends on EditCmdExecuted having run first.
        /// </summary>
        public void Close(bool dontsave)
        {
            if (SaveNeeded & dontsave)
            {
                var entry = Context.Entry(InvoiceDtl);
                entry.CurrentValues.SetValues(this._oldValues);
                OnAllPropertyChanged();
                // Cleared after the refresh, so any notifications the refresh raises can't leave
                // the flag set.
                _saveNeeded = false;
            }
        }

        #region IDataErrorInfo 
        /// <summary>
        /// Returns a message when one of the four checked columns is invalid, and null otherwise,
        /// including for any other column name.
        /// </summary>
        public string this[string columnName]
        {
            get 
            {
                string result = null;
                if (columnName == "NominalCode")
                {
                    if (string.IsNullOrEmpty(this.NominalCode))
                        result = "Please enter Nominal code";
                }

                if (columnName == "TaxCode")
                {
                    if (string.IsNullOrEmpty(this.TaxCode))
                        result = "Please enter Tax code";
                }

                if (columnName == "Price")
                {
                    // A zero or negative price fails, so a line priced at 0 can't pass.
                    if (this.Price <= 0)
                        result = "Price must be more than 0";
                }

                if (columnName == "Qty")
                {
                    if (this.Qty <= 0)
                        result = "Qty must be more than 0";
                }
                return result; 
            }
        }

        public string Error { get; private set; }

        /// <summary>
        /// Message lines pass without any checks. Other lines pass only when all four checked
        /// columns return no message.
        /// </summary>
        internal bool ValidationPassed()
        {
            if (this.IsMessage)
                return true;

            var validationFields = new string[] { "NominalCode", "TaxCode", "Price", "Qty" };
            return validationFields.All(validationField => string.IsNullOrEmpty(this[validationField]));
        }

        #endregion IDataErrorInfo 



    }
}
