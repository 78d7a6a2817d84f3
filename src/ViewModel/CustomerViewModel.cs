/*
 * Backs the form that edits one customer. It finds the record in Sdo.Instance.SalesRecords by
 * account reference or starts a blank one with setup defaults, and it keeps a lazily loaded memo
 * and a per-account price update code stored in a database table. A lock keyed by AccountRefHash
 * is held in _recordLock while an account is shown; it comes in through the constructor, is
 * swapped by the AccountRef and AccountRefText setters, and is released in OnDispose. SaveNeeded
 * combines record edits, new state and memo edits, and it gates saving and the Close prompt.
 * Saving writes the record, then the memo, then the price code, and ends by resetting the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using SOLVOVIO.Model;
using SOLVOVIO.View;
using System.Windows.Threading;
using System.IO;
using System.Data;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NLog;
using Xceed.Wpf.Toolkit;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace SOLVOVIO.ViewModel
{
    internal class CustomerViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        string _accountRef;

        /// <summary>
        /// Looks up accountRef in the shared list and returns true only on exactly one match. With
        /// no match, an existing record is swapped for a blank new one with setup defaults, while a
        /// form that is already new is left alone. With two or more matches neither branch runs, so
        /// the current record stays and false is returned after logging.
        /// </summary>
        bool GetSalesRecord(string accountRef)
        {

            bool found = false;
            IEnumerable<SdoSalesRecord> salesRecords = Sdo.Instance.SalesRecords.Where(sr => sr.AccountRef == accountRef);
            int cnt = salesRecords.Count();
            if (cnt > 1)
                Logger.Info("More than 1 record had AccountRef = " + accountRef);

            if (cnt == 0)
            {
                if (!IsNew)
                {
                    IsNew = true;
                    SdoSalesRecord = new SdoSalesRecord();
                    SetupDefaults();
                    OnAllPropertyChanged();
                }
            }

            if (cnt == 1)
            {
                found = true;
                SdoSalesRecord = salesRecords.First();
                // The extra fields are read only when Include2013Features holds.
                if (Include2013Features)
                    SdoSalesRecord.ReadAddidiotnalFieldsFromSdo();
                IsNew = false;
                OnAllPropertyChanged();
            }

            return found;
        }

        IDbLock _recordLock;
        string _CustomerPriceUpdatePrecentage;
        RepeatBillingDB _contextCustomerPrice;
        CustomerPriceUpdateType _CustomerPriceRecord;
        CustomerPriceUpdateType _NewCustomerPriceRecord;

        /// <summary>
        /// Takes over dbLock, which the caller has already acquired; it is released in OnDispose or
        /// replaced when AccountRef changes.
        /// </summary>
        internal CustomerViewModel(string accountRef, IDbLock dbLock)
        {
            // _accountRef is set before AccountRefText so that setter sees a non-empty AccountRef
            // and only stores the text, skipping its new-account check and locking.
            _accountRef = accountRef;
            this.AccountRefText = accountRef;
            GetSalesRecord(this._accountRef);
            this.TemplateListViewModel = new TemplateListViewModel(_accountRef);
            // Each registration check builds and disposes a SettingsViewModel. The audit trail
            // list needs AT, invoice history needs TM or CR, and otherwise the property stays
            // null.
            if (bATRegistered)
                this.AuditTrailListViewModel = new AuditTrailListViewModel(_accountRef);
            if (bTMRegistered || bCRRegistered)
                this.InvoiceHistoryListViewModel = new InvoiceHistoryListViewModel(_accountRef);

            //this custom price field code is passed to the MR tool.                                
            //I can't get any of the binding to work so this enables me to fill the text box in the mr tool
            //from within the find customer form. Otherwise the price update code would be blank i
            //in the mr engine.
            try
            {
                // Any failure while reading the price table is swallowed, which leaves
                // CustomerPriceUpdatePercentage unset.
                _contextCustomerPrice = DbHelper.GetDb();
                // check whether this exists in the database:
                try
                {
                    _contextCustomerPrice = DbHelper.GetDb();
                    // ask if there is a custom field for the customer. If so, then update the pricing based upon it.
                    // if not go with the standard calcs.
                    if (_CustomerPriceUpdates == null)
                    {
                        // Load pulls every row into the context, and Local is its tracked
                        // in-memory collection; CustomerPrices and SaveCmdExecuted reuse it
                        // through _CustomerPriceUpdates.
                        _contextCustomerPrice.CustomerPriceUpdateTypes.Load(); //get what is in the database
                        _CustomerPriceUpdates = _contextCustomerPrice.CustomerPriceUpdateTypes.Local; //fills customer_price_updates with the local c
                    }
                    foreach (var custPriceUpd in _CustomerPriceUpdates)
                    {
                        // The first row whose Account_REF equals accountRef supplies the code; any
                        // later rows for the same account are ignored.
                        if (custPriceUpd.Account_REF == accountRef)
                        {
                            this.CustomerPriceUpdatePercentage = custPriceUpd.PriceUpdateCode;
                            break;
                        }
                    }
                }
                catch
                {
                    // do nothing
                }
            }
            catch
            {
                // do nothing
            }
            _recordLock = dbLock;
        }

        /// <summary>
        /// Blank-customer form: all three child lists are created without an account or
        /// registration checks, and no lock is held until a code is entered through AccountRefText.
        /// </summary>
        internal CustomerViewModel()
        {
            this.SdoSalesRecord = new SdoSalesRecord();
            this.IsNew = true;
            this.TemplateListViewModel = new TemplateListViewModel();
            this.AuditTrailListViewModel = new AuditTrailListViewModel();
            this.InvoiceHistoryListViewModel = new InvoiceHistoryListViewModel();
            SetupDefaults();
        }

        /// <summary>
        /// Copies tax code, nominal, department and currency from Sdo.Instance.SetupData onto the
        /// current record, so it has to run after a new SdoSalesRecord is assigned.
        /// </summary>
        private void SetupDefaults()
        {
            this.SdoSalesRecord.DefTaxCode = Sdo.Instance.SetupData.SalesTaxCode;
            this.SdoSalesRecord.DefNomCode = Sdo.Instance.SetupData.SalesNominal;
            this.SdoSalesRecord.DeptNumber = Sdo.Instance.SetupData.SalesDepartment;
            this.SdoSalesRecord.Currency = Sdo.Instance.SetupData.SalesCurrency;
        }

        SdoSalesRecord _sdoSalesRecord;

        /// <summary>
        /// A plain field with no change notification; the methods here that replace it raise
        /// OnAllPropertyChanged themselves.
        /// </summary>
        public SdoSalesRecord SdoSalesRecord
        {
            get { return _sdoSalesRecord; }
            set { _sdoSalesRecord = value; }
        }

        /// <summary>
        /// SaveNeeded treats a new record as a pending change, and Refresh skips reloading it.
        /// </summary>
        public bool IsNew { get; set; }

        byte _memoState;
        string _memoText;

        public TemplateListViewModel TemplateListViewModel { get; set; }
        public AuditTrailListViewModel AuditTrailListViewModel { get; set; }
        public InvoiceHistoryListViewModel InvoiceHistoryListViewModel { get; set; }

        // ******************* Relay Commands ***********************************
        public string MemoText
        {
            get
            {
                // Memo state: 0 not loaded, 1 loaded or saved, 2 edited and unsaved. New records
                // re-read the memo on every get until it is edited.
                if (_memoState == 0 || (IsNew && _memoState != 2))
                {
                    _memoText = SdoSalesRecord.GetMemo();
                    _memoState = 1;
                }
                return _memoText;
            }
            set
            {
                // State 2 makes SaveNeeded true and stops the getter from reloading; no change
                // notification is raised.
                _memoText = value;
                _memoState = 2;
            }
        }

        public string DefTaxCode
        {
            // Shown with a "T" prefix, so code 1 reads "T1". The setter drops the first character,
            // whatever it is, and parses the rest, so "T9" stores 9; anything non-numeric after
            // that character makes Int16.Parse throw.
            get { return "T" + SdoSalesRecord.DefTaxCode; }
            set { SdoSalesRecord.DefTaxCode = Int16.Parse(value.Substring(1)); }
        }

        RelayCommand _saveCmd;
        RelayCommand _refreshCmd;
        RelayCommand _discardCmd;

        #region save properties/Methods

        public ICommand SaveCmd
        {
            get
            {
                // Save is enabled exactly while SaveNeeded is true.
                return _saveCmd ?? (_saveCmd = new RelayCommand(param => SaveCmdExecuted(), param => SaveCmdCanExecute()));
            }
        }


        #endregion

        #region save properties/Methods

        public ICommand RefreshCmd
        {
            get
            {
                return _refreshCmd ?? (_refreshCmd = new RelayCommand(param => RefreshCmdExecuted(), param => RefreshCmdCanExecute()));
            }
        }
        #endregion

        #region save properties/Methods

        public ICommand DiscardCmd
        {
            get
            {
                return _discardCmd ?? (_discardCmd = new RelayCommand(param => DiscardCmdExecuted(), param => DiscardCmdCanExecute()));
            }
        }

        #endregion
        // ******************* Relay Commands END ***********************************

        public string AccountRef
        {
            get { return this._accountRef; }
            set
            {
                // Pending edits to the account being left are saved before switching; a new record
                // is not saved here.
                if (this.SaveNeeded && !this.IsNew)
                    this.SaveCmdExecuted();

                // The old lock is released before the new one is requested, so an empty value
                // leaves the form with no lock.
                if (_recordLock != null) _recordLock.Release();
                if (!string.IsNullOrEmpty(value))
                {
                    _recordLock = DbLock.GetLock(LockEntity.Customer, AccountRefHash(value), EntityAction.Edit);
                    if (_recordLock.LockState != LockState.Locked)                        
                    {
                        _recordLock.ShowUserMessage();
                        // The form stays on the old account, so its lock is taken again.
                        if (!string.IsNullOrEmpty(_accountRef))
                            _recordLock = DbLock.GetLock(LockEntity.Customer, AccountRefHash(_accountRef), EntityAction.Edit);
                           // The notification is posted at ContextIdle so it runs after the
                           // current binding update, letting the control show the unchanged
                           // AccountRef again.
                           Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        this.OnPropertyChanged("AccountRef")), DispatcherPriority.ContextIdle);                        
                        return;
                    }
                    // The record is loaded only once its lock is held, and _accountRef is updated
                    // just after.
                    GetSalesRecord(value);
                }
                this._accountRef = value;
             
            }
        }
        string _accountRefText;

        public string AccountRefText
        {
            get { return this._accountRefText; }
            set
            {
                // Acts only while no account is loaded, that is on a new record; for an existing
                // account the text is only stored.
                if (string.IsNullOrEmpty(AccountRef) && !string.IsNullOrEmpty (value))
                {
                    // An existing code is rejected and the stored text keeps its previous value.
                    if (Sdo.Instance.GetSalesRecordFromSage(value) != null)
                    {
                        MessageBox.Show("This sales account already exists. Please choose another code");
                        return;
                    }

                    if (_recordLock != null) _recordLock.Release();

                                   
                        // The typed code is locked by its hash before any record is loaded for it.
                        _recordLock = DbLock.GetLock(LockEntity.Customer, AccountRefHash(value), EntityAction.Edit);
                        if (_recordLock.LockState != LockState.Locked)                        
                        {
                            _recordLock.ShowUserMessage();

                            // On failure the text is cleared and the change is posted at
                            // ContextIdle, so the bound box empties after the current update
                            // finishes.
                            this._accountRefText = "";
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                this.OnPropertyChanged("AccountRefText")), DispatcherPriority.ContextIdle);

                            return;
                        }
                        // When the shared list has no such account, this takes the no-match path
                        // and keeps or creates a blank new record.
                        GetSalesRecord(value);
                    

                }
                this._accountRefText = value;
            }
        }

        /// <summary>
        /// XOR of all character codes, or 0 for null or empty. Example: "AB" gives 65 XOR 66 = 3.
        /// Character order does not affect the result, so "BA" also gives 3, and the value stays
        /// within 0 to 65535 because each char is 16 bits.
        /// </summary>
        public static int AccountRefHash (string accountRef)
        {            
                return (string.IsNullOrEmpty(accountRef)) ? 0 : accountRef.Aggregate(0, (current, c) => current ^ c);        
        }

        public IEnumerable<DiscountTypeName> DiscountTypes { get { return Sdo.DiscountTypes; } }

        public Sdo Sdo { get { return Sdo.Instance; } }
        
        /// <summary>
        /// These feature gates compare Sdo.Instance.Version with fixed thresholds and are re-read
        /// on every access.
        /// </summary>
        public bool Include2013Features { get { return Sdo.Instance.Version > 18; } }

        public bool Include2016Features { get { return Sdo.Instance.Version > 21; } }

        // Check the activation status of both PO and DI
        // This will be used to control if the respective panel in the 
        // customer form will be displayed
        public bool bPORegistered
        {
            get
            {
                // Each read builds a fresh SettingsViewModel, asks for one status and disposes it.
                // Any status other than NotActivated counts as registered, and the other
                // b…Registered properties follow the same pattern.
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetPOActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }
        public bool bDIRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetDIActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }

        /// <summary>
        /// Check to see if Time & Material (TM) module has been activated         
        /// </summary>
        public bool bTMRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetTMActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }

        /// <summary>
        /// Check to see if Audit Trail (AT) module has been activated         
        /// </summary>
        public bool bATRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetATActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }

        /// <summary>
        /// Check to see if Invoice & Memo (IM) module has been activated         
        /// </summary>
        public bool bIMRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetIMActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }   

        /// <summary>
        /// Check to see if Kit Product (KP) module has been activated         
        /// </summary>
        public bool bKPRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetKPActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }
        /// <summary>
        /// Check to see if Credit Report (CR) module has been activated         
        /// </summary>
        public bool bCRRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetCRActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }
        /// <summary>
        /// Holds the price update code text, which SaveCmdExecuted writes against the account.
        /// </summary>
        public string CustomerPriceUpdatePercentage
        {
            get { return _CustomerPriceUpdatePrecentage; }
            set
            {
                _CustomerPriceUpdatePrecentage = value;
                OnPropertyChanged("CustomerPriceUpdatePercentage");
            }
        }
        RepeatBillingDB _context;

        /// <summary>
        /// Every read puts a fresh context into _context, but rows are loaded only when no
        /// collection is cached yet. Later reads return the same Local collection, tied to
        /// whichever context loaded it, which may be the constructor's.
        /// </summary>
        public ObservableCollection<CustomerPriceUpdateType> CustomerPrices
        {
            get
            {
                _context = DbHelper.GetDb(); //this for better memory efficiency
                if (_CustomerPriceUpdates == null)
                {
                    _context.CustomerPriceUpdateTypes.Load();//get what is in the database
                    _CustomerPriceUpdates = _context.CustomerPriceUpdateTypes.Local; //fills customer_price_updates with the local cached value
                }
                return _CustomerPriceUpdates;
            }
        }
        ObservableCollection<CustomerPriceUpdateType> _CustomerPriceUpdates;
        
        /// <summary>
        /// Uses the same caching as CustomerPrices, here for the list of selectable percentages.
        /// </summary>
        public ObservableCollection<PriceUpdatePercentage> PriceUpdatePercentages
        {
            get
            {
                _context = DbHelper.GetDb(); //this for better memory efficiency
                if (_PriceUpdatePercentages == null)
                {
                    _context.PriceUpdatePercentages.Load();//get what is in the database
                    _PriceUpdatePercentages = _context.PriceUpdatePercentages.Local; //fills price_update_percentages with the local cached value
                }
                return _PriceUpdatePercentages;
            }
        }

        ObservableCollection<PriceUpdatePercentage> _PriceUpdatePercentages;

        private readonly QualatixEncryption _bfe = new QualatixEncryption();
        ListCollectionView _priceUpdatePercentagesView;
        
        /// <summary>
        /// Returns true when the user cancels, which tells the caller to keep the form open. Yes
        /// saves; No reloads an existing record so its edits are dropped. With nothing to save, the
        /// reload still runs and any exception from it is ignored.
        /// </summary>
        public bool Close()
        {
            var cancelClose = false;
            if (SaveNeeded)
            {

                switch (MessageBox.Show("Do you want to save changes?", "Customer", MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        // SaveCmdExecuted ends in DiscardCmdExecuted, which calls Close again. The
                        // cleared AccountRefText then makes SaveNeeded false, so that inner call
                        // only refreshes.
                        SaveCmdExecuted();
                        break;
                    case MessageBoxResult.No:
                        Refresh();
                        break;
                    case MessageBoxResult.Cancel:
                        cancelClose = true;
                        break;
                }
            }
            else
            {
                try
                {
                    Refresh();
                }
                catch { }
            }

            return cancelClose;
        }

        #region Are They Needed
        
        string _error;
        public string Error
        {
            get { return this._error; }
        }
        #endregion Are They Needed
        
        #region Interface IDataError

        /// <summary>
        /// Only AccountRefText is validated: blank text yields "AccountRef cannot be blank" and
        /// every other column yields null. SaveNeeded calls this, so a blank code blocks saving.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "AccountRefText")
                {
                    if (string.IsNullOrEmpty(this.AccountRefText))
                        result = "AccountRef cannot be blank";
                }
                return result;
            }
        }

        #endregion Interface IDataError

        #region private stuff

        /// <summary>
        /// Example: a new record with code "C01" needs saving, but the same record with a blank
        /// code does not, so SaveCmd stays disabled until a code is typed.
        /// </summary>
        bool SaveNeeded
        {
            get { return (SdoSalesRecord.EditStatus == SdoEditStatus.Updated || IsNew || _memoState == 2) && string.IsNullOrEmpty(this["AccountRefText"]); }
        }

        bool UserWantsToSave
        {
            get
            {
                return (MessageBox.Show("Do you want to save changes?", "Customer", MessageBoxButton.YesNo) ==
                        MessageBoxResult.Yes);
            }
        }

        bool SaveCmdCanExecute()
        {
            return SaveNeeded;
        }

        /// <summary>
        /// If the record fails to save, the method returns before the memo, the price code or the
        /// form reset, so the edits remain and SaveError is shown.
        /// </summary>
        void SaveCmdExecuted()
        {
            using (IProgressReporter progressReporter = ViewController.StartProgressReport("Saving Customer", "Saving"))
            {
                if (IsNew)
                {
                    // A new record takes its code from AccountRefText, where its code is typed.
                    SdoSalesRecord.AccountRef = AccountRefText;
                }
                // Only an Updated record is written; its memo follows, so a new account exists
                // before its memo is saved.
                if (SdoSalesRecord.EditStatus == SdoEditStatus.Updated)
                {
                    if (!SdoSalesRecord.Save())
                    {
                        MessageBox.Show(SdoSalesRecord.SaveError, "Error saving customer");
                        return;
                    }
                    IsNew = false;
                    if (_memoState == 2)
                    {
                        SdoSalesRecord.SaveMemo(_memoText);
                        _memoState = 1;
                    }
                    // Re-reads the saved account into the shared list so the list view shows the
                    // stored values.
                    Sdo.Instance.UpdateSalesRecordFromSage(SdoSalesRecord.AccountRef);
                }
                else
                {
                    // When the record itself is unchanged, an edited memo is written only for an
                    // existing account.
                    if (_memoState == 2 && !IsNew)
                    {
                        SdoSalesRecord.SaveMemo(_memoText);
                        _memoState = 1;
                    }
                }

                // Stays 0 when no price row matches the account.
                long _intPriceRecord = 0;
                //function returns the value of Id from CustomerPriceUpdates Table, not the actual text of the Price 
                try
                {
                    // A fresh context is used for the Find and SaveChanges below, so the row is
                    // tracked there even when the cached list came from another context.
                    _contextCustomerPrice = DbHelper.GetDb(); //this for better memory efficiency
                    if (_CustomerPriceUpdates == null)
                    {
                        _context.CustomerPriceUpdateTypes.Load(); //get what is in the database
                        _CustomerPriceUpdates = _context.CustomerPriceUpdateTypes.Local; //fills customer_price_updates with the local cached value
                    }
                    foreach (var custPriceUpd in _CustomerPriceUpdates)
                    {
                        if (custPriceUpd.Account_REF == SdoSalesRecord.AccountRef)
                        {
                            _intPriceRecord = custPriceUpd.Id;
                            break;
                        }
                    }
                }
                catch
                {
                    // do nothing
                }
       
                // working on _CustomerPriceUpdatePrecentage
                
                _CustomerPriceRecord = _contextCustomerPrice.CustomerPriceUpdateTypes.Find(_intPriceRecord);
                
                //if Price has been updated                
                if (_CustomerPriceRecord != null)
                {
                    // Overwrites the stored code with the form's value, even when that value is
                    // empty or null; save errors are ignored.
                    _CustomerPriceRecord.PriceUpdateCode = _CustomerPriceUpdatePrecentage; 
                    //save is needed here                    
                    try
                    {
                        _contextCustomerPrice.SaveChanges();
                    }
                    catch
                    {
                        
                    }
                }
                //if there was no price update it needs to be added
                else
                {
                    try
                    {
                        // No row exists for the account yet, so one is created with the current
                        // code, even when that code is empty; failures are ignored.
                        _NewCustomerPriceRecord = _contextCustomerPrice.CustomerPriceUpdateTypes.Create();
                        _NewCustomerPriceRecord.Account_REF = SdoSalesRecord.AccountRef;
                        _NewCustomerPriceRecord.PriceUpdateCode = _CustomerPriceUpdatePrecentage;
                        _contextCustomerPrice.CustomerPriceUpdateTypes.Add(_NewCustomerPriceRecord);
                        _contextCustomerPrice.SaveChanges();
                    }
                    catch
                    {
                        
                    }
                }
                progressReporter.Progress = 100;
                progressReporter.ProgressText = "Saved";
            }
            // After a successful save the form is reset and closed through DiscardCmdExecuted.
            this.DiscardCmdExecuted();
        }

        public bool RefreshCmdCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Never drops edits: pending changes are saved before the record is reloaded.
        /// </summary>
        public void RefreshCmdExecuted()
        {
            if (SaveNeeded)
                SaveCmdExecuted();
            Refresh();
        }

        /// <summary>
        /// A new record has no stored copy, so only existing records reload.
        /// </summary>
        private void Refresh()
        {
            if (!IsNew)
            {
                SdoSalesRecord.Refresh();
            }
        }

        public bool DiscardCmdCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Pending changes are saved, not dropped, before the record is replaced with a blank one
        /// and the code text is cleared.
        /// </summary>
        public void DiscardCmdExecuted()
        {
            if (this.SaveNeeded)
                this.SaveCmdExecuted();
            this.SdoSalesRecord = new SdoSalesRecord();
            // For an existing account AccountRef is still set, so this setter only stores the
            // empty text; that blank value then makes SaveNeeded false for the Close call below.
            this.AccountRefText = "";
            this.OnAllPropertyChanged();
            this.Close();
        }

        #endregion //private stuff

        /// <summary>
        /// Releases the lock held for the current account, whichever path acquired it.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            if (_recordLock != null) _recordLock.Release();
        }

       
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
