using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SOLVOVIO.Model;
using System.Windows.Controls;
using SOLVOVIO.View;



namespace SOLVOVIO.ViewModel {

    class HeldReasonsViewModel : WorkspaceViewModel {
        #region Fields

        readonly ObservableCollection<HeldReasonsViewModel> _HeldReasons;
        ObservableCollection<HeldTxt> _heldTxts;                        // The user items.
        ListCollectionView _HeldReasonsView;                            // alternative view of data

        RelayCommand _applyToAllCmd;                                    // Button commands...
        RelayCommand _okCmd;
        RelayCommand _addReasonCmd;
        RelayCommand _deleteReasonCmd;

 
        readonly RepeatBillingDB _context;

        #endregion Fields

        #region Constructor
        public HeldReasonsViewModel(IEnumerable<HeldReasonsViewModel> HeldReasons) {
            _context = DbHelper.GetDb();
            _HeldReasons = new ObservableCollection<HeldReasonsViewModel>(HeldReasons);
        }

        public HeldReasonsViewModel() {
            _context = DbHelper.GetDb();
        }

        #endregion Constructor 
      
        /// <summary>
        /// Drag and Drop from Property Sheet listview to here.
        /// </summary>
        public IList SelectedHeldReasons { get; set; }

        #region HeldReasonsView

        /// <summary>
        /// The collection that holds down the reason Entities backed by the database...
        /// </summary>
        public ObservableCollection<HeldTxt> HeldReasonsView {
            get {
                if (_heldTxts == null) {
                    if (DbHelper.CheckDbConnection(silent: false)) {
                        try {
                            // This getter uses its own context rather than _context, so entities
                            // here are tracked separately from those the commands add, remove and
                            // save.
                            RepeatBillingDB context = DbHelper.GetDb();
                            if (context == null)
                                return null;

                            // Load fills the context's local cache, so Local then holds every row
                            // and tracks later adds and removes.
                            context.HeldTxts.Load( );
                            _heldTxts = context.HeldTxts.Local;
                        } catch {       // Database probably offline.
                            
                        }
                    } 
                }
                // Stays null when the connection check fails or loading throws, and the next read
                // tries again.
                return _heldTxts;
            }
        }

        /// <summary>
        /// CLR - Wrapper around the HelTxts database query to return a BindingList - useful for UI
        /// </summary>
        public BindingList<HeldTxt> HeldReasonsBindingList {
            get {
                // This tests _heldTxts, which only the HeldReasonsView getter sets; until then
                // every read reloads from the database.
                if (_heldTxts == null) {
                    if (DbHelper.CheckDbConnection(silent: false)) {
                        try {
                            _context.HeldTxts.Load();
                        } catch {
                            
                        }
                    } 
                }
                // Built from _context.HeldTxts.Local, so adds and removes through _context show up
                // in this list.
                return _context.HeldTxts.Local.ToBindingList();
            }
        }



        /// <summary>
        /// eventhandler for when the held reasons grid is changed
        /// </summary>
        private void HeldReasonsViewCurrentChanged(object sender, EventArgs e) {

            OnPropertyChanged("SelectedReason");
            OnPropertyChanged("HeldText");

        }

        /// <summary>
        /// Holds the string that is selected for delete...
        /// </summary>
        public string ReasonSelectedForDelete { get; set; }

        /// <summary>
        /// Holds the string for a new reason to be added....
        /// </summary>
        public string ReasonTextToAdd {get; set;}

        #endregion HeldReasonsView
    
        #region Add Reason Button
        /// <summary>
        /// CLR wrapper for the Add Reason Button...
        /// </summary>
        public ICommand AddReasonCmd {
            get { return _addReasonCmd ?? (_addReasonCmd = new RelayCommand(param => this.AddReasonCmdExecuted(),
                                                                             param => this.AddReasonCmdCanExecute())); }
        }

        /// <summary>
        /// Can execute test for adding a held reason...
        /// </summary>
        public bool AddReasonCmdCanExecute() {
            bool canExc = false;

            
            if (ReasonTextToAdd != null && ReasonTextToAdd != "") {
                // The duplicate check queries the database, so a reason added locally but not yet
                // saved is not seen here.
                canExc = !_context.HeldTxts.Any(ht => ht.ReasonTxt == ReasonTextToAdd);
            }
      
            return canExc;
        }


        /// <summary>
        /// Execute the addreson button... 
        /// </summary>
        public void AddReasonCmdExecuted() {
            HeldTxt newReason = new HeldTxt() { ReasonTxt = ReasonTextToAdd };

            _context.HeldTxts.Add(newReason);
            // Saves at once, so an added reason is stored without waiting for OK or Close.
            _context.SaveChanges();
            // Clearing the text makes the can-execute test fail until new text is typed.
            ReasonTextToAdd = "";
        }
        #endregion Add Reason Button

        #region Delete Reason Button
        /// <summary>
        /// CLR wrapper for displaying the delete button...
        /// </summary>
        public ICommand DeleteReasonCmd {
            get { return _deleteReasonCmd ?? (_deleteReasonCmd = new RelayCommand(param => this.DeleteReasonCmdExecuted(),
                                                                             param => this.DeleteReasonCmdCanExecute())); }
        }

        /// <summary>
        /// Used for enabling and disabling the delete button....
        /// </summary>
        public bool DeleteReasonCmdCanExecute() {
            if (SelectedHeldReasons == null) {
                return false;
            } else if (SelectedHeldReasons.Count > 0) {
                return true;
            } else {
                return false;
            }

        }

        /// <summary>
        /// Delete the selected reasons from the  database
        /// Note if there is any reference to the reason on the database then a eror is thrown...
        /// </summary>
        public void DeleteReasonCmdExecuted() {
            IProgressReporter progress = ViewController.StartProgressReport("Billing", "Removing Held Reason");
            IList selectedItems = null;


            // The grid's new-row placeholder is not a HeldTxt; stopping here keeps the casts below
            // from failing when it is the first selected item.
            if ((selectedItems = SelectedHeldReasons) == null || selectedItems[0].ToString() == "{NewItemPlaceholder}") {
                progress.Close();
                return;
            }

            // Only the first item is checked for the placeholder, so the cast fails if it appears
            // later in the selection.
            int[] selectedRows = selectedItems.Cast<HeldTxt>()
                                              .Select(inv => inv.ID)
                                              .Distinct()
                                              .ToArray();
            var recordsToDelete = selectedItems.Count - 1;

            // Walks from the last selected item back to the first, removing each reason from
            // _context by ID.
            for (int i = recordsToDelete; i >= 0; i--) {
                var heldReasonID = ((HeldTxt)selectedItems[i]).ID;
                var heldReasonToDelete = _context.HeldTxts.SingleOrDefault(s => s.ID == heldReasonID);
                // Marks the row Deleted in _context without saving; the row is deleted only when
                // Save runs.
                _context.HeldTxts.Remove(heldReasonToDelete);
            }



            progress.Close();

        }

        private void RemoveDetailRow(HeldTxt rowDtl) {
            _heldTxts.Remove(rowDtl);
            OnPropertyChanged("HeldReasons");
        }

        #endregion Delete Reason Button

        #region OKButton
        /// <summary>
        /// Command attached to display the Ok button...
        /// </summary>
        public ICommand OkCmd {
            get {
                return _okCmd ?? (_okCmd = new RelayCommand(param => this.OkCmdExecuted(),
                                                             param => this.OkCmdCanExecute()));
            }
        }

        /// <summary>
        /// Always return true...
        /// </summary>
        public bool OkCmdCanExecute() {
            return true;
        }

        /// <summary>
        /// Called when ok is pressed to save and exit... Implemented as a command do we could sue the same in line or on ctrl-s
        /// </summary>
        public void OkCmdExecuted() {
            Save();
        }
        #endregion OKButton

        #region SaveChanges 

        /// <summary>
        /// Called when you need to save any changes...
        /// </summary>
        public void Save() {

            using (IProgressReporter progress = ViewController.StartProgressReport("Save Reasons", "starting")) {
                progress.Max = 1;
                _context.SaveChanges();
                progress.ProgressText = "Saved held texts";
            }

            
        }

        /// <summary>
        /// Close function handles expansion and show control when needed... 
        /// We intercepet the close to prompt the user to save changes before exit.
        /// </summary>
        public bool Close() {
            var doClose = false;
            if (SaveNeeded) {
                // Yes saves and No discards; both return false. Only Cancel returns true.
                switch (MessageBox.Show("Do you want to save changes?", "Held Reasons", MessageBoxButton.YesNoCancel)) {
                    case MessageBoxResult.Yes:
                        OkCmdExecuted();
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Cancel:
                        doClose = true;
                        break;
                }
            }
            return doClose;
        }

        /// <summary>
        /// Internal property to signify if there are unsaved changes. Only called by close to prompt the user.
        /// </summary>
        internal bool SaveNeeded {
            get {
                // Asks the context whether any reason it tracks was added, changed or deleted.
                return _context.ChangeTracker.HasChanges();
            }
        }
        #endregion SaveChanges

    }

}
