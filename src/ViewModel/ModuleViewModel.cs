using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using SOLVOVIO.Model;
using SOLVOVIO.View;
using Binding =System.Windows.Data.Binding;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Editor for one Module. It owns its own RepeatBillingDB context, which tracks the entity
    /// until save, discard or delete.
    /// </summary>
    internal class ModuleViewModel: WorkspaceViewModel, IDataErrorInfo
    {
        #region Fields

        string _accountRef;

        //Customer
        SdoSalesRecord _salesRecord;
        SdoCustomerAddress _registeredAddress;

        RepeatBillingDB _context;

        RepeatBillingDB _contextAudit;


        Module _Module;

        RelayCommand _saveCmd;
        RelayCommand _discardCmd;
        RelayCommand _closeCmd;
        RelayCommand _insertRowCmd;
        RelayCommand _removeRowCmd;


        string _itemNo;
        ObservableCollection<PaymentType> _paymentTypes;

        private readonly Dictionary<string, TaxAnalysis> _taxAnalyses = new Dictionary<string, TaxAnalysis>(5);
        private readonly QualatixEncryption _bfe = new QualatixEncryption();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Static 
        public static string[] InvoiceTypes = { "Product Invoice", "SOP Invoice" , "Service Invoice", "Product Credit Note", "Service Credit Note" , "Product Proforma", "Quotation" , "Service Proforma" , "Service Quotation" , "Quotation" , "Product Sales Order", "SOP Proforma" };
        #endregion

        #endregion // Fields

        #region Registration

        /// <summary>
        /// Each registration flag builds and disposes a SettingsViewModel on every read. Binding to
        /// these flags repeats that work on each evaluation.
        /// </summary>
        public bool bPORegistered
        {
            get
            {
                var settings = new SettingsViewModel();
                bool registered = settings.GetPOActivationStatus() != ActivationStatus.NotActivated;
                settings.Dispose();
                return registered;
            }
        }

        public bool bDIRegistered
        {
            get
            {
                var settings = new SettingsViewModel();
                bool registered = settings.GetDIActivationStatus() != ActivationStatus.NotActivated;
                settings.Dispose();
                return registered;
            }
        }

        public bool bTMRegistered
        {
            get
            {
                var settings = new SettingsViewModel();
                bool registered = settings.GetTMActivationStatus() != ActivationStatus.NotActivated;
                settings.Dispose();
                return registered;
            }
        }

        public bool bATRegistered
        {
            get
            {
                var settings = new SettingsViewModel();
                bool registered = settings.GetATActivationStatus() != ActivationStatus.NotActivated;
                settings.Dispose();
                return registered;
            }
        }

        public bool bIMRegistered
        {
            get
            {
                var settings = new SettingsViewModel();
                bool registered = settings.GetIMActivationStatus() != ActivationStatus.NotActivated;
                settings.Dispose();
                return registered;
            }
        }

        public bool bKPRegistered
        {
            get
            {
                var settings = new SettingsViewModel();
                bool registered = settings.GetKPActivationStatus() != ActivationStatus.NotActivated;
                settings.Dispose();
                return registered;
            }
        }

        public bool bCRRegistered
        {
            get
            {
                var settings = new SettingsViewModel();
                bool registered = settings.GetCRActivationStatus() != ActivationStatus.NotActivated;
                settings.Dispose();
                return registered;
            }
        }

        #endregion // Registration

        #region Constructors

        private ModuleViewModel() 
        {

        }
 
         /// <summary>
        /// Initializes a new instance of the ModuleViewModel class.
        /// </summary>
        /// <param name="master">Module instance</param>
        public ModuleViewModel(Module master)
        {
            // Create VM around existing Module record
            EditRecord(master.Id);
        }

        /// <summary>
        /// Initializes a new instance of the ModuleViewModel class around a new Module.
        /// </summary>
        /// <param name="strNew">Reference passed in by the caller</param>
        public ModuleViewModel(string strNew)
        {
            // Create a VM around a new Module
            NewRecord(strNew);
        }

        #endregion // Constructors

       #region Private Methods
        /// <summary>
        /// Create a new Module record
        /// </summary>
        private void NewRecord(string StrNew)
        {
            
            // The entity is created through the context so it can be change-tracked, then added.
            // From then on it is in the Added state, and SaveNeeded reports true.
            _context = DbHelper.GetDb();
            _Module = _context.Modules.Create();
            _context.Modules.Add(_Module);
            IsNew = true;
            _Isnew = IsNew;
            
        }

        /// <summary>
        /// Locates and edits an existing Module record
        /// </summary>
        /// <param name="id">id to lookup</param>
        private void EditRecord(int id)
        {
            _context = DbHelper.GetDb();
            _Module = _context.Modules.Find(id);
            // ModuleListViewModel matches on this exact text, so keep the two in sync.
            if (_Module == null) throw new Exception("Module code not found in Module:EditRecord");
            IsNew = false;
            
        }

        public static ModuleViewModel NewModule(string accountref)
        {
            return new ModuleViewModel(accountref);
        }

        public static ModuleViewModel EditModule(Module Module)
        {
            return new ModuleViewModel(Module);
        }
        #endregion // Private Methods


        #region Interface Properties
        /// <summary>
        /// Tracks whether record is new
        /// </summary>
        bool IsNew { get; set; }

        IDbLock _newRecordLock = null;
        /// <summary>
        /// Tracks whether record is being edited to prompt for discard changes
        /// </summary>
        public bool Modified { get; private set; }
        bool _Isnew = false;

        public bool IsANewRecord
        {
            get { return _Isnew; }
        }

        /// <summary>
        /// Module from DB
        /// </summary>
        public Module Module
        {
            get
            {
                return _Module;
            }
        }
         #endregion // Interface Properties

        #region Interface Command Handling

        /// <summary>
        /// Provide command to save the data in the viewmodel
        /// </summary>
        public ICommand SaveCmd
        {
            get
            {
                return _saveCmd ?? (_saveCmd = new RelayCommand(
                           param => SaveCmdExecuted(),
                           param => SaveCmdCanExecute()));
            }
        }

        public bool SaveCmdCanExecute()
        {
            
            return SaveNeeded && ValidationPassed();

        }

        /// <summary>
        /// After a new record's first successful save, it has an Id. It is then locked for editing
        /// for the rest of this editor's life, and Close releases that lock.
        /// </summary>
        public void SaveCmdExecuted()
        {
            // AcceptChanges if allowed, otherwise warn user if validation fails
            string brokenRules = "Module not saved";
            if (!Save(ref brokenRules))
                MessageBox.Show(brokenRules, "Cannot save Module");
            else
            {
                if (IsNew && _newRecordLock == null)
                {

                    _newRecordLock = DbLock.GetLock(LockEntity.Module, Module.Id, EntityAction.Edit);
                }
            }
        }

        /// <summary>
        /// Saves the context.
        /// Tries to handle concurrency conflicts if exception encountered during save
        /// Was required to help DbValidationErrors which had no inner exceptions explain their errors properly
        /// </summary>
        /// <param name="validationErrors">message that collects any errors encountered</param>
        private bool Save(ref string validationErrors)
        {
            try
            {
                using (var rep = ViewController.StartProgressReport("Saving Module", "Saving"))
                {
                    _context.SaveChanges();
                    Modified = false;

                    rep.Progress = 100;
                    rep.ProgressText = "Saved";
                }
            }
            catch (DbUpdateConcurrencyException ex)
            {
                if (MessageBox.Show(
                        "A colleague may have modified or deleted this record. Would you like to refresh from the?",
                        "Save Record", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    // The store values overwrite the conflicting entries. The Module is then
                    // forced back to Modified so SaveNeeded stays true and the user can save again
                    // after reviewing.
                    var objContext = ((IObjectContextAdapter)_context).ObjectContext;
                    foreach (var entry in ex.Entries)
                        objContext.Refresh(RefreshMode.StoreWins, entry.Entity);
                    OnAllPropertyChanged();
                    _context.Entry(_Module).State = EntityState.Modified;
                    validationErrors += "\r\nPlease review changes and try again";
                }
                else
                {
                    validationErrors += "\r\nA more up to date record exists";
                }
            }

            catch (Exception ex)
            {
                Logger.ErrorException(ex.ToString(), ex);
                // Display any validation errors so user sees Bug Id instruction
                // (It seems as yet to be impossible to recreate and inner DbEntityValidationException dynamically)

                foreach (DbEntityValidationResult valres in _context.GetValidationErrors())
                {
                    foreach (DbValidationError error in valres.ValidationErrors)
                    {
                        validationErrors += "\r\n " + error.PropertyName + ":" + error.ErrorMessage;
                    }
                }

                Logger.Error(validationErrors);
                
            }
            return !Modified;
        }

        /// <summary>
        /// This is the non-interactive save. After a concurrency conflict it reloads the store
        /// values and returns false, so the caller can decide whether to retry.
        /// </summary>
        public bool SaveWithRetry()
        {
            bool saved = false;
            try
            {
                _context.SaveChanges();
                saved = true;
            }
            catch (DbUpdateConcurrencyException ex)
            {
                saved = false;
                // Refresh concurrent data and try again
                ObjectContext objContext = ((IObjectContextAdapter)_context).ObjectContext;
                foreach (var entry in ex.Entries)
                    objContext.Refresh(RefreshMode.StoreWins, entry.Entity);
            }
            catch (Exception ex)
            {
                saved = false;
                //Kind of brutal assumption I know, but at least reports
                //to the user that somethequestionmark happened
                MessageBox.Show("Unexpected problem saving Module " + _Module.Code + ". Routine will continue, please check at end");
                Logger.ErrorException("Unexpected problem saving Module " + _Module.Code + " during bulk routine", ex);
            }
            return saved;
        }

        /// <summary>
        /// Detects if XAML editable controls have made valid changes which haven't been saved. 
        /// </summary>
        internal bool SaveNeeded { get
        {
            Modified = _context.Entry(_Module).State == EntityState.Modified ||
                       _context.Entry(_Module).State == EntityState.Added;
                    return Modified;
        }}

        /// <summary>
        /// Abandons changes, reloading modified entries from the database and detaching added ones
        /// </summary>
        internal void RejectChanges()
        {
            // Modified entries get the store values back. Added entries are detached so
            // SaveChanges will not insert them.
            ObjectContext objectContext = ((IObjectContextAdapter)_context).ObjectContext;
            foreach (var entry in _context.ChangeTracker.Entries())
            {
                if (entry.State == EntityState.Modified)
                {
                    objectContext.Refresh(RefreshMode.StoreWins, entry.Entity);
                }
                if (entry.State == EntityState.Added)
                {
                    objectContext.Detach(entry.Entity);
                }

            }
            Modified = false;
        }

        /// <summary>
        /// Handles closing of view model when it is no longer required
        /// 
        /// Checks whether changes have been made and offers opportunity to cancel close
        /// Saves changes where appropriate or explicitly discards changes if user has opted to leave
        /// without saving
        /// </summary>
        /// <returns>signals whether to cancel close</returns>
        public bool Close()
        {
            bool bCancel = false;
            // When validation fails, the user's only options are to discard or stay. Once
            // rejected, SaveNeeded becomes false, so the save prompt below is skipped.
            if (SaveNeeded && !ValidationPassed())
            {
                if (MessageBox.Show("Exit Module without saving changes?", "Close Module", MessageBoxButton.YesNo) ==
                    MessageBoxResult.No)
                    bCancel = true;
                else
                    RejectChanges();
            }
            if (SaveNeeded && ValidationPassed())
            {


                switch (MessageBox.Show("Do you want to save changes?", "Module", MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Yes:
                        SaveCmdExecuted();
                        // A failed save leaves Modified true, so the tab stays open instead of
                        // losing the edits.
                        if (Modified) bCancel = true; // Failed to save for some reason
                        break;
                    case MessageBoxResult.No:
                        RejectChanges();
                        break;
                    case MessageBoxResult.Cancel:
                        bCancel = true;
                        break;
                }
            }
            if(!bCancel && _newRecordLock != null) _newRecordLock.Dispose();
            return bCancel;
        }

        #endregion // Interface Command Handling

        #region Validation

        #region IDataErrorInfo Members
        /// <summary>
        /// Indexer that allows a Label that is bound to the model to get error information
        /// Gets information about error (null if not error)
        /// </summary>
        /// <param name="columnName">Error message string</param>
        /// <returns>null or a message string</returns>
        public string this[string columnName]
        {
            // No field currently produces an error, so ValidationPassed is always true.
            get
            {
                string result = null;

                return result;
            }

        }

        public string Error { get; private set; }
        #endregion // DataErrorInfo Members


        bool ValidationPassed()
        {
            string[] validationFields = { "Code", "Description", "Percentage" , "LastUpdateDate"};
            return (validationFields.All(validationField => string.IsNullOrEmpty(this[validationField])));
        }
        #endregion // Validation

        /// <summary>
        /// This removes the row and saves right away. Any exception reaches the caller, which keeps
        /// the row in the list.
        /// </summary>
        public bool DeleteModule()
        {

            _context.Modules.Remove(_Module);

            
            _context.SaveChanges();

            return true;
        }

        public bool DiscardCmdCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Despite its name, this overload saves any pending changes instead of discarding them.
        /// The command binding uses the object-parameter overload instead.
        /// </summary>
        public void DiscardCmdExecuted()
        {
            if (SaveNeeded) SaveCmdExecuted();
            OnAllPropertyChanged();

        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        #region Commands

        #region Discard Command

        public ICommand DiscardCmd
        {
            get
            {
                return _discardCmd ?? (_discardCmd = new RelayCommand(DiscardCmdExecuted, DiscardCmdCanExecute));
            }
        }

        private bool DiscardCmdCanExecute(object obj)
        {
            return _context.Entry(_Module).State == EntityState.Modified ||
                   _context.Entry(_Module).State == EntityState.Added;
        }

        private void DiscardCmdExecuted(object obj)
        {
            // If its an existing record, reload it from the database,
            // otherwise start again with a new record
            var code = "";
            string initialCode = _Module.Code;
            int id = _Module.Id;

            // The whole context is thrown away and rebuilt. A modified record is reloaded by Id,
            // and an added one is replaced with a fresh blank entity. Either way, no stale tracked
            // state survives.
            if (_context.Entry(_Module).State == EntityState.Modified)
            {
                _context.Dispose();
                _context = null;
                _Module = null;
                EditRecord(id);

                
            }
            else if (_context.Entry(_Module).State == EntityState.Added)
            {
                _context.Dispose();
                _context = null;
                _Module = null;

                NewRecord(code);

                
            }
            
            OnAllPropertyChanged();
        }

        #endregion // Discard Command

        #endregion // Commands
    }
}
