/*
 * Lets a user attach a hold reason and free text to a set of invoice view models, then write the
 * hold flag for all of them to the database. The invoices sit in a ListCollectionView, and its
 * current item backs SelectedReason and HeldText, so moving the selection re-announces both. The
 * reason options are rows of a HeldTxts table loaded into one shared context, and the add and
 * delete commands save through that same context. Save and UnHold work apart from it: they open a
 * fresh context per batch and look up each row by Post_Number.
 */
using SOLVOVIO.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows;

namespace SOLVOVIO.ViewModel
{
    class HeldViewModel : WorkspaceViewModel
    {
        #region Fields

        readonly ObservableCollection<InvoiceViewModel> _invoices;
        ObservableCollection<HeldTxt> _heldTxts;
        ListCollectionView _invoicesView;
        RelayCommand _applyToAllCmd;
        RelayCommand _okCmd;
        RelayCommand _addReasonCmd;
        RelayCommand _deleteReasonCmd;
        /// <summary>
        /// Created in the constructor and shared for the life of the view model by HeldTxts and the
        /// add and delete reason commands.
        /// </summary>
        readonly RepeatBillingDB _context;

        #endregion // Fields

        /// <summary>
        /// Each read creates and disposes a SettingsViewModel, so every binding evaluation asks for
        /// the activation status afresh; any status other than NotActivated counts as registered.
        /// </summary>
        public bool bKPRegistered
        {
            get
            {
                var settingsViewModel = new SettingsViewModel();
                if (settingsViewModel.GetKPActivationStatus() == ActivationStatus.NotActivated)
                {
                    settingsViewModel.Dispose();
                    return false;
                }
                else
                {
                    settingsViewModel.Dispose();
                    return true;
                }
            }
        }

        #region Constructor

        public HeldViewModel(IEnumerable<InvoiceViewModel> invoices)
        {
            _context = DbHelper.GetDb();
            // The sequence is copied into a new collection, so later changes to the caller's
            // sequence do not reach this view, while the InvoiceViewModel items themselves are
            // shared.
            _invoices = new ObservableCollection<InvoiceViewModel>(invoices);
        }

        #endregion // Constructor

        #region Presentation Properties

        public ListCollectionView InvoicesView
        {
            get
            {
                // The view is built once, and the CurrentChanged handler is attached only at
                // creation, so it is never subscribed twice.
                if (_invoicesView == null)
                {

                    _invoicesView = new ListCollectionView(_invoices);
                    _invoicesView.CurrentChanged += InvoicesViewCurrentChanged;
                }

                return _invoicesView;
            }
        }

        void InvoicesViewCurrentChanged(object sender, EventArgs e)
        {
            var posted = InvoicesView.CurrentItem as InvoiceViewModel;
            Debug.Assert(posted != null, "invoice == null in InvoicesViewCurrentChanged");

            // SelectedReason and HeldText both read through the current item, so both must be
            // re-announced whenever the selection moves.
            OnPropertyChanged("SelectedReason");
            OnPropertyChanged("HeldText");
        }

        public ObservableCollection<HeldTxt> HeldTxts
        {
            get
            {
                if (_heldTxts == null)
                {
                    // Load pulls all rows into the context, and Local then tracks them, so rows
                    // later added or removed through this context appear in the bound list without
                    // a reload.
                    _context.HeldTxts.Load();
                    _heldTxts = _context.HeldTxts.Local;
                }
                return _heldTxts;
            }
        }

        public string SelectedReason
        {
            get
            {
                // With no current item (for example an empty list) the getter returns an empty
                // string and the setter ignores the write; HeldText below follows the same rule.
                var invvm = InvoicesView.CurrentItem as InvoiceViewModel;
                return invvm != null ? invvm.HeldReason : "";
            }
            set
            {
                var invvm = InvoicesView.CurrentItem as InvoiceViewModel;
                if (invvm != null) invvm.HeldReason = value;
            }
        }
        /// <summary>
        /// Plain auto-properties with no change notification; a bound view sees only values that
        /// arrive through its own binding.
        /// </summary>
        public string ReasonSelectedForDelete { get; set; }
        public string ReasonTextToAdd { get; set; }

        public string HeldText
        {
            get
            {
                var invvm = InvoicesView.CurrentItem as InvoiceViewModel;
                return invvm != null ? invvm.InvoiceMst.HELD_TXT: "";
            }
            set
            {
                var invvm = InvoicesView.CurrentItem as InvoiceViewModel;
                if (invvm != null) invvm.InvoiceMst.HELD_TXT = value;
            }
        }


        #endregion // Presentation Properties

        #region Commands

        public ICommand AddReasonCmd
        {
            get
            {
                return _addReasonCmd ?? (_addReasonCmd = new RelayCommand(
                    param => AddReasonCmdExecuted(),
                    param => AddReasonCmdCanExecute()
                ));
            }
        }

        public bool AddReasonCmdCanExecute()
        {
            bool blVal = false;

            // Empty text disables the command; otherwise it is enabled only when no stored row has
            // matching text, and the Any query goes to the database on every CanExecute check.
            if (!String.IsNullOrEmpty(ReasonTextToAdd))
                blVal = !_context.HeldTxts.Any(ht => ht.ReasonTxt == ReasonTextToAdd);
            return blVal;
        }

        public void AddReasonCmdExecuted()
        {
            // Adding to the DbSet also puts the row in the Local collection that HeldTxts exposes,
            // so the list shows it before SaveChanges writes it.
            var newheldtxt = new HeldTxt { ReasonTxt = ReasonTextToAdd };
            _context.HeldTxts.Add(newheldtxt);
            _context.SaveChanges();
            ReasonTextToAdd = "";
        }

        public ICommand DeleteReasonCmd
        {
            get
            {
                return _deleteReasonCmd ?? (_deleteReasonCmd = new RelayCommand(
                    param => DeleteReasonCmdExecuted(),
                    param => DeleteReasonCmdCanExecute()
                ));
            }
        }

        public bool DeleteReasonCmdCanExecute()
        {
            return !String.IsNullOrEmpty(ReasonSelectedForDelete);
        }

        public void DeleteReasonCmdExecuted()
        {
            var deletedCode = _context.HeldTxts.Where(hld => hld.ReasonTxt == ReasonSelectedForDelete);
            // First throws InvalidOperationException when no stored row matches; if several rows
            // share the text, only the first one returned is removed.
            var heldTxt = deletedCode.First();
            _context.HeldTxts.Remove(heldTxt);
            _context.SaveChanges();
        }

        public ICommand OkCmd
        {
            get
            {
                return _okCmd ?? (_okCmd = new RelayCommand(
                    param => OkCmdExecuted(),
                    param => OkCmdCanExecute()
                ));
            }
        }

        public bool OkCmdCanExecute()
        {
            // Always enabled.
            return true;
        }

        public void OkCmdExecuted()
        {
            // Closing happens only after Save returns, so an exception from Save skips
            // OnRequestClose.
            Save();
            OnRequestClose();
        }

        /// <summary>
        /// Writes the hold flag and reason for every invoice in the list, in batches of 100, each
        /// with a fresh context that is saved and disposed before the next batch. For example, 250
        /// invoices give three saves of 100, 100 and 50. The held text is copied from the tracked
        /// InvoiceMst, where HoldView sets it, to the row loaded from the batch context.
        /// </summary>
        public void Save()
        {
            using (var progress = ViewController.StartProgressReport("Hold invoices", "starting"))
            {
                progress.Max = _invoices.Count();
                for (var i = 0; i < _invoices.Count();)
                {
                    using (var context = DbHelper.GetDb())
                    {
                        for (var j = 0; j < 100 && i < _invoices.Count(); j++, i++)
                        {
                            // The tracked view model is marked too, so the list shows the hold
                            // even though the write goes through the batch context.
                            _invoices[i].Held = true;
                            // Find looks the row up by key; if no row has this Post_Number it
                            // returns null, and the next line throws.
                            var invoiceMst = context.PostedInvoiceMsts.Find(_invoices[i].InvoiceMst.Post_Number);
                            invoiceMst.Held = true;
                            invoiceMst.HELD_REASON = _invoices[i].HeldReason;
                            invoiceMst.HELD_TXT = _invoices[i].InvoiceMst.HELD_TXT;
                            progress.Progress++;
                        }
                        context.SaveChanges();
                        progress.ProgressText = "Saved " + progress.Progress + " of " + _invoices.Count();
                    }
                }
                progress.ProgressText = "Completed";
            }
        }

        /// <summary>
        /// Mirrors Save, batches of 100 and a fresh context each, but clears the flag, the reason
        /// and the text instead of setting them.
        /// </summary>
        public void UnHold()
        {
            using (var progress = ViewController.StartProgressReport("UnHold invoices", "starting"))
            {
                progress.Max = _invoices.Count();
                for (var i = 0; i < _invoices.Count();)
                {
                    using (var context = DbHelper.GetDb())
                    {
                        for (var j = 0; j < 100 && i < _invoices.Count(); j++, i++)
                        {
                            _invoices[i].Held = false;
                            var invoiceMst = context.PostedInvoiceMsts.Find(_invoices[i].InvoiceMst.Post_Number);
                            invoiceMst.Held = false;
                            invoiceMst.HELD_REASON = "";
                            invoiceMst.HELD_TXT = "";
                            // Only when this setting is on is INVOICE_DATE reset to the stored
                            // system date; otherwise the invoice keeps its date.
                            if(Properties.Settings.Default.DefaultInvoiceToSystemDate)
                            {
                                invoiceMst.INVOICE_DATE = Properties.Settings.Default.RB50SystemDate; 
                            }
                            progress.Progress++;
                        }
                        context.SaveChanges();
                        progress.ProgressText = "Saved " + progress.Progress + " of " + _invoices.Count();
                    }
                }
                progress.ProgressText = "Completed";
            }
        }

        /// <summary>
        /// Does nothing; the dialog closes through OnRequestClose in OkCmdExecuted.
        /// </summary>
        public void Close()
        {
        }

        public ICommand ApplytoAllCmd
        {
            get
            {
                return _applyToAllCmd ?? (_applyToAllCmd = new RelayCommand(
                    param => ApplytoAllCmdExecuted(),
                    param => ApplytoAllCmdCanExecute()
                ));
            }
        }

        public bool ApplytoAllCmdCanExecute()
        {
            // Enabled only when the current invoice has a non-empty reason, since that reason is
            // what gets copied to the others.
            return !String.IsNullOrEmpty(SelectedReason);
        }

        public void ApplytoAllCmdExecuted()
        {
            // The current invoice's text and reason go to every invoice, the current one included.
            // Example: with three invoices and the second current, all three end up with the
            // second's reason and text.
            var heldTxt = HeldText;
            foreach (var invvm in _invoices)
            {
                invvm.HeldReason = SelectedReason;
                invvm.InvoiceMst.HELD_TXT = heldTxt;
            }
        }

        #endregion // Commands
    }
}
