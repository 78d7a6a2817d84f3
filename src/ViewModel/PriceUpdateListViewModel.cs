/*
 * Shows price updates from one long-lived database context, filtered by a pending-only flag and a
 * free-text search, and runs the new, edit, delete, bulk-delete, refresh and print actions on
 * them. Before any action that writes, the code compares the highest row timestamp with the one
 * saved at the last reload, and refuses if they differ. It then takes a shared lock on the
 * price-update entity. After the change it rebuilds the list through UpdateList, which replaces
 * both the collection and its view and records a new timestamp. Print joins the visible rows with
 * template detail lines to produce report rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using NLog;
using SOLVOVIO.Model;
using SOLVOVIO.View;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace SOLVOVIO.ViewModel
{
    internal class PriceUpdateListViewModel : WorkspaceViewModel
    {
        private RelayCommand _newPriceUpdateCmd;
        private RelayCommand _editPriceUpdateCmd;
        private RelayCommand _deletePriceUpdateCmd;
        private RelayCommand _refreshCmd;
        private RelayCommand _printCmd;
        private RelayCommand _searchCmd;
        private RelayCommand _clearSearchCmd;
        private RelayCommand _bulkDeleteCmd;
        /// <summary>
        /// The Local collection of the context that loaded it; the delete commands remove items
        /// here so the view updates without a reload.
        /// </summary>
        private ObservableCollection<SOLVOVIO.Model.PriceUpdate> _priceUpdates;
        /// <summary>
        /// Lazily created over _priceUpdates; UpdateList replaces it rather than refreshing it, so
        /// bindings must react to the PriceUpdatesView change notification.
        /// </summary>
        private ListCollectionView _priceUpdatesView;
        /// <summary>
        /// Highest row timestamp seen at the last load, held as a number; ListOutOfDate compares
        /// against it.
        /// </summary>
        private ulong _lastRefreshStamp;
        private string _searchText;
        private bool _pendingOnly;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public PriceUpdateListViewModel()
        {
            DisplayName = "Price Updates";
            // Taken before any list is loaded, so the first load and this value can differ if
            // another user writes in between.
            _lastRefreshStamp = GetLatestTimeStamp();
            // The view does not exist yet, so this only sets the flag; the filter is applied when
            // PriceUpdatesView is first read.
            PendingOnly = true;
        }

        /// <summary>
        /// Returns the highest Timestamp as a 64-bit number, or 0 when there are no rows, the value
        /// is null or empty, or the query or conversion throws.
        /// </summary>
        private ulong GetLatestTimeStamp()
        {
            using (var db = DbHelper.GetDb())
            {
                try
                {
                    var timestamp = db.PriceUpdates.Max(tm => tm.Timestamp);
                    // The byte array is reversed so its first byte becomes the most significant on
                    // a little-endian machine: bytes 00 00 00 00 00 00 07 D1 become the number
                    // 2001. Fewer than eight bytes make ToUInt64 throw, which the catch turns into
                    // 0.
                    if ((timestamp != null) && (timestamp.Length > 0))
                        return BitConverter.ToUInt64(timestamp.Reverse().ToArray(), 0);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Any difference counts, whether the current maximum is higher or lower than the saved
        /// one.
        /// </summary>
        private bool ListOutOfDate()
        {
            var currentStamp = GetLatestTimeStamp();
            return (_lastRefreshStamp != currentStamp);
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        public bool PendingOnly
        {
            get { return _pendingOnly; }
            set 
            { 
                _pendingOnly = value;
                // Assigning Filter makes the view re-run it over every item. No change
                // notification is raised for this property.
                if (_priceUpdatesView != null) PriceUpdatesView.Filter = FilterPriceUpdates;
            }
        }

        public ICommand ClearSearchCmd
        {
            get { return _clearSearchCmd ?? (_clearSearchCmd = new RelayCommand(ClearSearchCmdExecuted, ClearSearchCmdCanExecute)); }
        }

        private bool ClearSearchCmdCanExecute(object param)
        {
            return true;
        }

        private void ClearSearchCmdExecuted(object param)
        {
            SearchText = "";
            // Reassigning the same delegate still forces the view to filter again with the now
            // empty text.
            PriceUpdatesView.Filter = FilterPriceUpdates;
        }

        public ICommand SearchCmd
        {
            get { return _searchCmd ?? (_searchCmd = new RelayCommand(SearchCmdExecuted, SearchCmdCanExecute)); }
        }

        /// <summary>
        /// The button stays disabled until some text is typed; ClearSearchCmd is used to return to
        /// the unfiltered list.
        /// </summary>
        private bool SearchCmdCanExecute(object param)
        {
            return !(string.IsNullOrEmpty(SearchText));
        }

        private void SearchCmdExecuted(object param)
        {
            PriceUpdatesView.Filter = FilterPriceUpdates;
        }

        /// <summary>
        /// Returns false for anything that is not a PriceUpdate; with PendingOnly set, applied
        /// updates are hidden before the search text is checked, so the search can never bring them
        /// back.
        /// </summary>
        private bool FilterPriceUpdates(object record)
        {
            var update = record as SOLVOVIO.Model.PriceUpdate;
            if (update == null) return false;
            var matched = false;
            // Looked up by reflection with case-sensitive names, so each entry must match a
            // property name exactly.
            var searchFields = new[] {"productcode", "oldprice", "newprice", "templatename", "templatenumber", "updateeffectivedate"};
            if (PendingOnly && (update.updateappliedtotemplate)) return false;
            // Empty or null text keeps every row that passed the pending check.
            if (string.IsNullOrEmpty(SearchText)) return true;

            // SearchText is escaped before matching, so characters such as '(' or '*' match
            // literally. A null property value is read as an empty string.
            foreach (var filterField in 
                    (from field in searchFields
                     where !string.IsNullOrEmpty(field)
                     select update.GetType().GetProperty(field)
                            into pi select Convert.ToString(pi.GetValue(update, null))
                       )
                        .Select(filterField => Regex.Match(filterField, Regex.Escape(SearchText), RegexOptions.IgnoreCase)))
            {
                // Matches anywhere in the value: text "12.5" finds an oldprice shown as "112.50".
                // Values are turned to text with the current culture, so dates and decimals match
                // as they would print.
                matched = filterField.Success;
                if (matched)
                {
                    break;
                }
            }
            return matched;
        }

        public ObservableCollection<SOLVOVIO.Model.PriceUpdate> PriceUpdates
        {
            get
            {
                // The context is not disposed because Local stays bound to it; deletes attach and
                // save through other contexts.
                if (_priceUpdates == null)
                {
                    var db = DbHelper.GetDb();
                    // Loading sorted fills Local in effective-date order.
                    db.PriceUpdates.OrderBy(pu => pu.updateeffectivedate).Load();
                    _priceUpdates = db.PriceUpdates.Local;
                }
                return _priceUpdates;
            }
        }

        public ListCollectionView PriceUpdatesView
        {
            get
            {
                if (_priceUpdatesView == null)
                {
                    _priceUpdatesView = new ListCollectionView(PriceUpdates);
                    SearchCmdExecuted(null);
                }
                return _priceUpdatesView;
            }
        }

        /// <summary>
        /// Reloads everything into a fresh context, then raises both property changes so bindings
        /// switch to the new objects.
        /// </summary>
        private void UpdateList()
        {
            var db = DbHelper.GetDb();
            db.PriceUpdates.OrderBy(pu => pu.updateeffectivedate).Load();

            _priceUpdates = db.PriceUpdates.Local;
            OnPropertyChanged("PriceUpdates");
            _priceUpdatesView = new ListCollectionView(_priceUpdates);
            PriceUpdatesView.Filter = FilterPriceUpdates;
            OnPropertyChanged("PriceUpdatesView");
            // Recorded last, so it reflects the state just loaded.
            _lastRefreshStamp = GetLatestTimeStamp();
        }

        public ICommand NewPriceUpdateCmd
        {
            get { return _newPriceUpdateCmd ?? (_newPriceUpdateCmd = new RelayCommand(NewPriceUpdateCmdExecuted, NewPriceUpdateCmdCanExecute)); }
        }

        private void NewPriceUpdateCmdExecuted(object param)
        {
            // Stale lists are refused before locking, so the user must refresh first.
            if (ListOutOfDate())
            {
                MessageBox.Show("Other users have made updates since you last refreshed. Please refresh and try again");
                return;
            }

            // Record 0 with Run is the same lock the edit and delete commands take, so only one of
            // them can hold it at a time.
            using (var lck = DbLock.GetLock(LockEntity.PriceUpdate, 0, EntityAction.Run))
            {
                if (lck.LockState == LockState.Locked)
                {
                    ViewController.NewPriceUpdate();
                    ViewController.ViewPriceUpdateSelect();
                    // Reloads even if the user closed the dialogs without saving.
                    UpdateList();
                }
                else
                {
                    lck.ShowUserMessage();
                }
            }
        }

        private bool NewPriceUpdateCmdCanExecute(object param)
        {
            return true;
        }

        public ICommand EditPriceUpdateCmd
        {
            get { return _editPriceUpdateCmd ?? (_editPriceUpdateCmd = new RelayCommand(EditPriceUpdateCmdExecuted, EditPriceUpdateCmdCanExecute)); }
        }

        private void EditPriceUpdateCmdExecuted(object param)
        {
            if (ListOutOfDate())
            {
                MessageBox.Show("Other users have made updates since you last refreshed. Please refresh and try again");
                return;
            }

            using (var lck = DbLock.GetLock(LockEntity.PriceUpdate, 0, EntityAction.Run))
            {
                if (lck.LockState == LockState.Locked)
                {
                    // The Debug.Assert only checks debug builds; EditPriceUpdateCmdCanExecute is
                    // what keeps CurrentItem non-null here.
                    var pu = PriceUpdatesView.CurrentItem as SOLVOVIO.Model.PriceUpdate;
                    System.Diagnostics.Debug.Assert(pu != null, "pu != null");
                    ViewController.EditPriceUpdate(pu);
                    UpdateList();
                }
                else
                {
                    lck.ShowUserMessage();
                }
            }
        }

        private bool EditPriceUpdateCmdCanExecute(object param)
        {
            return PriceUpdatesView.CurrentItem != null;
        }

        public ICommand DeletePriceUpdateCmd
        {
            get { return _deletePriceUpdateCmd ?? (_deletePriceUpdateCmd = new RelayCommand(DeletePriceUpdateCmdExecuted, DeletePriceUpdateCmdCanExecute)); }
        }

        private void DeletePriceUpdateCmdExecuted(object param)
        {
            // The item is read before the confirmation box, so it is the row selected when the
            // command was invoked.
            var pu = PriceUpdatesView.CurrentItem as SOLVOVIO.Model.PriceUpdate;
            System.Diagnostics.Debug.Assert(pu != null, "pu != null");
            if (MessageBox.Show("Are you sure you wish to delete the price update?", "Delete price update", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Checked only after the user says yes, so the timestamp is as current as possible
                // when the lock is taken.
                if (ListOutOfDate())
                {
                    MessageBox.Show("Other users have made updates since you last refreshed. Please refresh and try again");
                    return;
                }
                using (var lck = DbLock.GetLock(LockEntity.PriceUpdate, 0, EntityAction.Run))
                {
                    if (lck.LockState != LockState.Locked)
                    {
                        lck.ShowUserMessage();
                        return;
                    }
                    try
                    {
                        var db = DbHelper.GetDb();
                        // pu belongs to the list's context, so it is attached to this new context
                        // before it can be removed and saved.
                        db.PriceUpdates.Attach(pu);
                        db.PriceUpdates.Remove(pu);
                        db.SaveChanges();
                        // Removing from the bound collection updates the view without a reload;
                        // the timestamp is not re-read, so the next write may ask for a refresh.
                        _priceUpdates.Remove(pu);
                    }
                    catch (Exception ex)
                    {
                        // Released here explicitly before the message box is shown; the using
                        // block still disposes the lock afterwards.
                        lck.Release();
                        Logger.ErrorException("Error deleting PriceUpdate in DeletePriceUpdateCmdExecuted", ex);
                        MessageBox.Show("Unable to delete price update", "Delete price update",
                            MessageBoxButton.OK);
                    }
                }
            }
        }

        private bool DeletePriceUpdateCmdCanExecute(object param)
        {
            var canExecute = false;
            var pu = PriceUpdatesView.CurrentItem as SOLVOVIO.Model.PriceUpdate;
            // Only rows whose status is false can be deleted.
            if (pu != null && (!pu.status)) canExecute = true;
            return canExecute;
        }

        public ICommand BulkDeleteCmd
        {
            get { return _bulkDeleteCmd ?? (_bulkDeleteCmd = new RelayCommand(BulkDeleteCmdExecuted, BulkDeleteCmdCanExecute)); }
        }

        /// <summary>
        /// Deletes every row whose status is true and whose effective date is before the date
        /// picked in the dialog, then reloads the list.
        /// </summary>
        private void BulkDeleteCmdExecuted(object param)
        {
            if (ListOutOfDate())
            {
                MessageBox.Show("Other users have made updates since you last refreshed. Please refresh and try again");
                return;
            }
            using (var lck = DbLock.GetLock(LockEntity.PriceUpdate, 0, EntityAction.Run))
            {
                if (lck.LockState != LockState.Locked)
                {
                    lck.ShowUserMessage();
                    return;
                }
                try
                {
                    var dlg = new PriceUpdateBulkDeleteSelectionView();
                    dlg.ShowDialog();
                    // A closed dialog gives a null DialogResult, which counts as cancel.
                    if (dlg.DialogResult ?? false)
                    {
                        using (var db = DbHelper.GetDb())
                        {
                            var pusToDelete =
                                from pu in db.PriceUpdates
                                where pu.updateeffectivedate < dlg.datePicker1.SelectedDate && pu.status
                                select pu;
                            foreach (var pu in pusToDelete)
                            {
                                db.PriceUpdates.Remove(pu);
                                _priceUpdates.Remove(pu);
                            }
                            db.SaveChanges();
                            // Reloads so the list and saved timestamp match the database after the
                            // deletes.
                            UpdateList();
                        }
                    }
                }
                catch (Exception ex)
                {
                    lck.Release();
                    Logger.ErrorException("Error removing historical PriceUpdate in BulkDeleteCmdExecuted", ex);
                    MessageBox.Show("Unable to remove historical PriceUpdates", "Bulk delete price update",
                        MessageBoxButton.OK);
                }
            }
        }


        private bool BulkDeleteCmdCanExecute(object param)
        {
            return true;
        }

        public ICommand RefreshCmd
        {
            get { return _refreshCmd ?? (_refreshCmd = new RelayCommand(RefreshCmdExecuted, RefreshCmdCanExecute)); }
        }

        private bool RefreshCmdCanExecute(object param)
        {
            return true;
        }

        private void RefreshCmdExecuted(object param)
        {
            UpdateList();
        }

        /// <summary>
        /// Seeded from the current millisecond, so values repeat only if two seeds share a
        /// millisecond value.
        /// </summary>
        private static readonly Random Rand = new Random(DateTime.Now.Millisecond); 
        private static int GetRandomId()
        {
            // Gives 1073741823 up to int.MaxValue - 1, so a print lock never uses the record 0
            // taken by the run locks.
            return Rand.Next(1073741823, int.MaxValue);
        }

        public ICommand PrintCmd
        {
            get { return _printCmd ?? (_printCmd = new RelayCommand(PrintCmdExecuted, PrintCmdCanExecute)); }
        }

        private bool PrintCmdCanExecute(object param)
        {
            // Enabled only while some loaded update has not been applied to its template.
            return _priceUpdates.Any(pu => pu.updateappliedtotemplate != true);
        }

        private void PrintCmdExecuted(object param)
        {
            // Each print locks its own random record, so the print lock does not use record 0, the
            // record the write commands lock.
            var lockRecord = GetRandomId();
            using (var lck = DbLock.GetLock(LockEntity.PriceUpdate, lockRecord, EntityAction.Print))
            {
                if (lck.LockState != LockState.Locked)
                {
                    lck.ShowUserMessage();
                    return;
                }

                using (var db = DbHelper.GetDb())
                {
                    // Uses only the rows the view shows, in view order. The join runs in memory
                    // over all template details; an update with no matching detail line is
                    // dropped, and one with several gives several report rows.
                    var pudata = from puv in PriceUpdatesView.Cast<SOLVOVIO.Model.PriceUpdate>()
                                 join td in db.TemplateDtls.Cast<SOLVOVIO.Model.TemplateDtl>() on new { a = puv.templatenumber, b = (short?)puv.ItemNumber } equals new { a = td.TempNumber, b = td.ITEM_NUMBER }
                                 select new PriceUpdatesReport
                                 {
                                     updatenumber = puv.updatenumber,
                                     templatenumber = puv.templatenumber,
                                     ItemNumber = puv.ItemNumber,
                                     templatename = puv.templatename,
                                     updateeffectivedate = puv.updateeffectivedate,
                                     productcode = puv.productcode,
                                     oldprice = puv.oldprice,
                                     newprice = puv.newprice,
                                     status = puv.status,
                                     DateApplied = puv.DateApplied,
                                     QUANTITY = td.QUANTITY,
                                     oldNet = td.QUANTITY * puv.oldprice,
                                     newNet = td.QUANTITY * puv.newprice,
                                 };
                    var list = pudata.ToList();
                    ViewController.ViewReport(list, "SOLVOVIO.Reports.PriceUpdatesReport.rdlc", "PriceUpdatesReport");
                }
            }
        }
    }
}
