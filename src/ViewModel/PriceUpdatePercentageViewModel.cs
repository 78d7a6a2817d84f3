/*
 * Backs an edit workspace for a single PriceUpdatePercentage entity, which lives in its own Entity
 * Framework context, and gives the view save, discard and close handling through RelayCommands.
 * Construction picks one of two paths: NewRecord creates and adds a blank entity, and EditRecord
 * finds an entity by id and snapshots its code, description, percentage and date. Save stamps
 * today's date on new or changed records and saves them. For a changed existing record it then
 * writes the old snapshot to a history table through a second context and advances the snapshot.
 * SaveNeeded reads the entity's tracked state and also sets Modified, which Save and Close rely
 * on.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NLog;
using SOLVOVIO.Model;
using SOLVOVIO.View;

namespace SOLVOVIO.ViewModel
{
	internal class PriceUpdatePercentageViewModel : WorkspaceViewModel, IDataErrorInfo
	{
		private string _accountRef;
		private SdoSalesRecord _salesRecord;
		private SdoCustomerAddress _registeredAddress;
	    private readonly System.Collections.Generic.Dictionary<string, TaxAnalysis> _taxAnalyses = new System.Collections.Generic.Dictionary<string, TaxAnalysis>(5);
	    /// <summary>
	    /// Owns the tracked entity. DiscardCmdExecuted disposes and replaces this context, so no
	    /// other object should keep a reference to it or to the entity across a discard.
	    /// </summary>
	    private RepeatBillingDB _context; 
        /// <summary>
        /// Used only for history inserts, so saving a history row cannot also save pending changes
        /// in _context. Each NewHistoryRecord call replaces it with a fresh context.
        /// </summary>
        private RepeatBillingDB _contextHistory; 
        private PriceUpdatePercentage _priceUpdatePercentage;

		private RelayCommand _closeCmd;
		private RelayCommand _saveCmd;
		private RelayCommand _discardCmd;
		private RelayCommand _insertRowCmd;
		private RelayCommand _removeRowCmd;

		private readonly QualatixEncryption _bfe = new QualatixEncryption();
		private string _itemNo;
		private ObservableCollection<PaymentType> _paymentTypes;
	    /// <summary>
	    /// Taken after a new record's first successful save, when the record first has an Id. Close
	    /// releases it, and it stays null for records opened through EditRecord.
	    /// </summary>
	    private IDbLock _newRecordLock;
        /// <summary>
        /// Set only in NewRecord and never cleared, so IsANewRecord stays true for a record created
        /// here even after it has been saved.
        /// </summary>
        private bool _Isnew;
        /// <summary>
        /// These four fields are a snapshot of the values last read from or written to the
        /// database; Save copies them into a history row before replacing them with the saved
        /// values.
        /// </summary>
        private string originalcode;
        private string originaldesc;
        private System.DateTime originaldate;
        private decimal originalpercentage;
        private PriceUpdatePercentageHistory _pricehistory;

        #region registeredRight
        /// <summary>
        /// Builds a fresh SettingsViewModel on every read and disposes it before returning. Only
        /// ActivationStatus.NotActivated gives false; any other status counts as registered. The
        /// six properties below follow the same pattern, each with its own activation query.
        /// </summary>
        public bool bPORegistered
	    {
	        get
	        {
                var settings = new SettingsViewModel();
	            if ((settings.GetPOActivationStatus()) == ActivationStatus.NotActivated)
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
                var settings = new SettingsViewModel();
	            if ((settings.GetDIActivationStatus()) == ActivationStatus.NotActivated)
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
	    public bool bTMRegistered
	    {
	        get
	        {
                var settings = new SettingsViewModel();
	            if ((settings.GetTMActivationStatus()) == ActivationStatus.NotActivated)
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
	    public bool bATRegistered
	    {
	        get
	        {
                var settings = new SettingsViewModel();
	            if ((settings.GetATActivationStatus()) == ActivationStatus.NotActivated)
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
	    public bool bIMRegistered
	    {
	        get
	        {
	            var settings = new SettingsViewModel();
	            if ((settings.GetIMActivationStatus()) == ActivationStatus.NotActivated)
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
	    public bool bKPRegistered
	    {
	        get
	        {
	            var settings = new SettingsViewModel();
	            if ((settings.GetKPActivationStatus()) == ActivationStatus.NotActivated)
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
	    public bool bCRRegistered
	    {
	        get
	        {
	            var settings = new SettingsViewModel();
	            if ((settings.GetCRActivationStatus()) == ActivationStatus.NotActivated)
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
        public bool IsANewRecord
        {
            get { return _Isnew; }
        }   
        #endregion

		/// <summary>
		/// Private, so outside code has to use a constructor that loads or creates the entity.
		/// </summary>
		private PriceUpdatePercentageViewModel()
		{
		}

		/// <summary>
		/// Reads only master.Id and reloads the entity into this view model's own context, so edits
		/// already made to the passed instance are not carried over. A null master throws
		/// NullReferenceException.
		/// </summary>
		public PriceUpdatePercentageViewModel(PriceUpdatePercentage master)
		{
            EditRecord(master.Id);
		}

        

        public PriceUpdatePercentageViewModel(string strNew)
        {
            NewRecord(strNew);
        }

		/// <summary>
		/// Create returns an entity instance, a proxy when the context allows one, and Add marks it
		/// Added. Added is the state that SaveNeeded and DiscardCmdCanExecute treat as unsaved.
		/// </summary>
		private void NewRecord(string StrNew)
		{
                _context = DbHelper.GetDb();
                _priceUpdatePercentage = _context.PriceUpdatePercentages.Create();
                _context.PriceUpdatePercentages.Add(_priceUpdatePercentage);
                IsNew = true;
		    _Isnew = IsNew;
		}

        /// <summary>
        /// Throws when no row has this id, for example after another user deleted it. The snapshot
        /// taken here is what the first changed save writes to history.
        /// </summary>
        private void EditRecord(int id)
		{
            _context = DbHelper.GetDb();

		    _priceUpdatePercentage = _context.PriceUpdatePercentages.Find(id);
            if (_priceUpdatePercentage == null)
                throw new Exception("PriceUpdate Percentage type  not found in PriceUpdatePercentage:EditRecord");

		    originaldate = _priceUpdatePercentage.LastUpdateDate;
		    originalpercentage = _priceUpdatePercentage.Percentage;
		    originalcode = _priceUpdatePercentage.PriceUpdateCode;
		    originaldesc = _priceUpdatePercentage.Description;

		    IsNew = false;
		}
        #region Key Methods

		/// <summary>
		/// The static factories choose the creation path by argument type: a string starts a new
		/// record, and an entity opens an existing one.
		/// </summary>
		public static PriceUpdatePercentageViewModel NewPriceUpdatePercentage(string accountref)
		{
			return new PriceUpdatePercentageViewModel(accountref);
		}

		public static PriceUpdatePercentageViewModel EditPriceUpdatePercentage(PriceUpdatePercentage PriceUpdatePercentage)
		{
			return new PriceUpdatePercentageViewModel(PriceUpdatePercentage);
		}

		/// <summary>
		/// NewRecord sets this to true and EditRecord sets it to false; saving never changes it. So
		/// a record first saved here keeps taking the new-record branch in Save: its date is
		/// restamped on every save, but no history row is ever written.
		/// </summary>
		private bool IsNew { get; set; }

		/// <summary>
		/// Set by SaveNeeded from the entity state and cleared by a successful Save or by
		/// RejectChanges. Save and Close read it to tell whether the last save went through.
		/// </summary>
		public bool Modified { get; private set; }

		public PriceUpdatePercentage PriceUpdatePercentage
		{ get { return _priceUpdatePercentage; } }

        #endregion
        #region Commands

		/// <summary>
		/// Created once on first access. Each time the command's can-execute is queried, SaveNeeded
		/// runs and refreshes Modified as a side effect.
		/// </summary>
		public ICommand SaveCmd
		{
			get { return _saveCmd ?? (_saveCmd = new RelayCommand(param => SaveCmdExecuted(), 
				param => SaveCmdCanExecute())); }
		}

		public bool SaveCmdCanExecute()
		{
			return SaveNeeded && ValidationPassed();
		}

		/// <summary>
		/// On failure it shows the collected error text. On success for a new record it takes the
		/// edit lock, using the Id the database assigned during SaveChanges, but only if no lock is
		/// held yet.
		/// </summary>
		public void SaveCmdExecuted()
		{
			string validationError = "PriceUpdatePercentage not saved";
			if (!Save(ref validationError))
				MessageBox.Show(validationError, "Cannot save PriceUpdatePercentage");
			else
			{
				if (IsNew && _newRecordLock == null)
				{
					_newRecordLock = DbLock.GetLock(LockEntity.PriceUpdatePercentage, PriceUpdatePercentage.Id, EntityAction.Edit);
				}
			}
		}

		/// <summary>
		/// Reports success as !Modified. The success path clears Modified, while the catch blocks
		/// leave it as SaveNeeded last set it. A failed save therefore returns false only if
		/// SaveNeeded ran earlier, which it does through SaveCmdCanExecute, Close and
		/// DiscardCmdExecuted.
		/// </summary>
		private bool Save(ref string validationErrors)
		{
			try
			{
				using (IProgressReporter reporter = ViewController.StartProgressReport("Saving PriceUpdatePercentage", "Saving"))
				{
				    // A changed percentage is dated today too, and its old values go to the history.
				    bool changed = !IsNew && _context.Entry(_priceUpdatePercentage).State == EntityState.Modified;
				    if (IsNew || changed)
				    {
                        _priceUpdatePercentage.LastUpdateDate= System.DateTime.Today;
				    }
                    // If the history write below throws, this save has already committed. The
                    // record is stored, but the snapshot is not advanced, Modified is not cleared
                    // and the general catch makes Save report failure.
                    _context.SaveChanges();
				    if (changed)
				    {
				        NewHistoryRecord(originalcode, originaldesc, originalpercentage, originaldate);
				        // Advancing the snapshot after the history row is written means the next
				        // change archives the values just saved rather than older ones.
				        originaldate = _priceUpdatePercentage.LastUpdateDate;
				        originalpercentage = _priceUpdatePercentage.Percentage;
				        originalcode = _priceUpdatePercentage.PriceUpdateCode;
				        originaldesc = _priceUpdatePercentage.Description;
				    }
                    Modified = false;
                    reporter.Progress = 100;
                    reporter.ProgressText = "Saved";
				}
			}
			catch (DbUpdateConcurrencyException ecx)
			{
				if (MessageBox.Show(
					"A colleague may have modified or deleted this record. Would you like to refresh from the?",
					"Save Record",
					MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
				{
					var context = ((IObjectContextAdapter)_context).ObjectContext;
					
					foreach (var entry in ecx.Entries)
						context.Refresh(RefreshMode.StoreWins, entry.Entity);
					OnAllPropertyChanged();
				    _context.Entry(_priceUpdatePercentage).State = EntityState.Modified;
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
                foreach (var eve in _context.GetValidationErrors())
				{
					foreach (var ve in eve.ValidationErrors)
					{
						validationErrors += "\r\n " + ve.PropertyName + ":" + ve.ErrorMessage;
					}
				}
				Logger.Error(validationErrors);
			}
			return !Modified;
		}

		/// <summary>
		/// Calls SaveChanges directly, with no date stamp, history row, progress report or change
		/// to Modified. On a concurrency conflict it reloads the conflicting entities from the
		/// store and returns false, leaving a retry to the caller. Any other failure is shown to
		/// the user, logged, and also returns false.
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
				var context = ((IObjectContextAdapter)_context).ObjectContext;
				foreach (var entry in ex.Entries)
					context.Refresh(RefreshMode.StoreWins, entry.Entity);
			}
			catch (Exception ex)
			{
				saved = false;
				MessageBox.Show("Unexpected problem saving PriceUpdatePercentage " + _priceUpdatePercentage.PriceUpdateCode +
					". Routine will continue, please check at end");
				Logger.ErrorException("Unexpected problem saving PriceUpdatePercentage " + _priceUpdatePercentage.PriceUpdateCode +
					" during bulk routine", ex);
			}
			return saved;
		}


		/// <summary>
		/// Besides returning whether the entity is Added or Modified, it stores that answer in
		/// Modified, which Save and Close read later.
		/// </summary>
		internal bool SaveNeeded
		{
			get
			{
                Modified = _context.Entry(_priceUpdatePercentage).State == EntityState.Modified ||
			              _context.Entry(_priceUpdatePercentage).State == EntityState.Added;
				return Modified;
			}
		}

		/// <summary>
		/// Reloads Modified entities from the database and detaches Added ones; entities in other
		/// states, such as Deleted, are left as they are. After a detach the field still points at
		/// the detached entity, so SaveNeeded then sees Detached and returns false.
		/// </summary>
		internal void RejectChanges()
		{
            var context = ((IObjectContextAdapter)_context).ObjectContext;
			foreach (var entry in _context.ChangeTracker.Entries())
			{
				if (entry.State == EntityState.Modified)
				{
					context.Refresh(RefreshMode.StoreWins, entry.Entity);
				}
				if (entry.State == EntityState.Added)
				{
					context.Detach(entry.Entity);
				}
			}
			Modified = false;
		}

		/// <summary>
		/// Returns true to cancel the close. The first prompt appears only when changes are pending
		/// and validation fails; answering Yes drops the changes, so SaveNeeded is then false and
		/// the second prompt is skipped. At the second prompt, Yes saves and keeps the workspace
		/// open if Modified is still true, No drops the changes, and Cancel keeps the workspace
		/// open. The new-record lock is released only when the close goes ahead.
		/// </summary>
		public bool Close()
		{
			bool cancelRequest = false;
            if (SaveNeeded && !ValidationPassed())
            {
                if (MessageBox.Show("Exit PriceUpdatePercentage without saving changes?", "Close PriceUpdatePercentage",
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                    cancelRequest = true;
                else RejectChanges();
            }
		    if (SaveNeeded && ValidationPassed())
			{
				switch (MessageBox.Show("Do you want to save changes?", "PriceUpdatePercentage", MessageBoxButton.YesNoCancel))
				{
					case MessageBoxResult.Yes:
						SaveCmdExecuted();
						if (Modified) cancelRequest = true;
						break;
					case MessageBoxResult.No:
						RejectChanges();
						break;
					case MessageBoxResult.Cancel:
						cancelRequest = true;
						break;
				}
			}
			if (!cancelRequest && _newRecordLock != null) _newRecordLock.Dispose();
			return cancelRequest;
		}

		#endregion Commands

        #region properties

		/// <summary>
		/// Returns null for every column name, so this view model reports no per-field errors
		/// through IDataErrorInfo, and ValidationPassed is true.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				string result = null;
				return result;
			}
		}

		public string Error { get; private set; }

		/// <summary>
		/// Passes when the indexer returns null or empty text for each of the four names. The names
		/// are only passed to the indexer, so they need not match property names.
		/// </summary>
		private bool ValidationPassed()
		{
			string[] validationFields =
			{
				"Code",
                "Description",
				"Percentage",
				"LastUpdateDate"
			};
			return validationFields.All(validationField => string.IsNullOrEmpty(this[validationField]));
		}
        #endregion
        #region Delete Methods

        /// <summary>
        /// Removes the entity and saves at once through _context, so any other pending changes in
        /// that context are saved in the same call. It either returns true or lets the exception
        /// from SaveChanges reach the caller.
        /// </summary>
        public bool DeletePriceUpdatePercentage()
        {
            _context.PriceUpdatePercentages.Remove(_priceUpdatePercentage);
            _context.SaveChanges();
            return true;
        }
        #endregion
        #region Commands

		public bool DiscardCmdCanExecute()
		{
			return true;
		}

		/// <summary>
		/// This public overload saves pending changes through SaveCmdExecuted rather than dropping
		/// them, then refreshes all bindings. DiscardCmd does not bind to it.
		/// </summary>
		public void DiscardCmdExecuted()
		{
			if (SaveNeeded) SaveCmdExecuted();
			OnAllPropertyChanged();
		}
        #endregion
        protected override void OnDispose()
		{
			base.OnDispose();
		}

		#region Command bindings
        public static string[] InvoiceTypes = { "Product Invoice", "SOP Invoice", "Service Invoice", 
			"Product Credit Note", "Service Credit Note", 
			"Product Proforma", "Quotation", "Service Proforma", "Service Quotation", "Quotation", "Product Sales Order", "SOP Proforma" };

		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The method groups bind to the private overloads that take object, because the command's
		/// delegates take a parameter, as the lambdas in SaveCmd show.
		/// </summary>
		public ICommand DiscardCmd
		{
			get { return _discardCmd ?? (_discardCmd = new RelayCommand(DiscardCmdExecuted, DiscardCmdCanExecute)); }
		}

		#region Discard Change commands

		/// <summary>
		/// Enabled only while there are unsaved edits or an unsaved new record.
		/// </summary>
		private bool DiscardCmdCanExecute(object obj)
		{
            return _context.Entry(_priceUpdatePercentage).State == EntityState.Modified ||
				   _context.Entry(_priceUpdatePercentage).State == EntityState.Added;
		}

		/// <summary>
		/// Discards by throwing away the whole context. For a Modified entity it reloads by id in a
		/// new context, which also resets the history snapshot. For an Added entity it starts a
		/// fresh blank one. The id is read first because the entity reference is cleared before
		/// reloading. In any other state only the change notification runs.
		/// </summary>
		private void DiscardCmdExecuted(object obj)
		{
			string accountRef = "";
            int id = _priceUpdatePercentage.Id;
            if (_context.Entry(_priceUpdatePercentage).State == EntityState.Modified)
			{
				_context.Dispose();
				_context = null;
				_priceUpdatePercentage = null;

                EditRecord(id);
			}
			else if (_context.Entry(_priceUpdatePercentage).State == EntityState.Added)
			{
				_context.Dispose();
				_context = null;
				_priceUpdatePercentage = null;
				NewRecord(accountRef);
			}
			OnAllPropertyChanged();
		}

		#endregion

	    #endregion

	    /// <summary>
	    /// Fills the row from the snapshot fields, which Save also passes in as arguments, and
	    /// saves it at once in a new context from DbHelper.GetDb, separate from the record's own
	    /// context. An exception here propagates to the caller.
	    /// </summary>
	    public void NewHistoryRecord(string code,string desc,decimal percentage, System.DateTime lastdate)
	    {
            _contextHistory = DbHelper.GetDb();

            _pricehistory = _contextHistory.PriceUpdatePercentageHistorys.Create();

            _pricehistory.PriceUpdateCode = originalcode;
            _pricehistory.Description = originaldesc;
            _pricehistory.Percentage = originalpercentage;
            _pricehistory.LastUpdateDate = originaldate;

            _contextHistory.PriceUpdatePercentageHistorys.Add(_pricehistory);
	        _contextHistory.SaveChanges();
	        
	    }
	}
}
