/*
 * Backs a tab that lists price update percentage records and opens, creates, deletes and filters
 * them. The PriceUpdatePercentagesView getter loads every row untracked into an observable
 * collection wrapped by a ListCollectionView, and each reload path nulls that view and raises
 * PropertyChanged so the binding reads the getter again and triggers the load. Sort descriptions
 * and the selected position are kept in _sorts and _currentPos and put back by ApplyGridSorting
 * after each reload. New, edit and delete first take a DbLock and stop with its user message
 * unless it is Locked, and delete also checks that the list's timestamp still matches the table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using NLog;
using SOLVOVIO.Model;
using SOLVOVIO.Properties;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace SOLVOVIO.ViewModel
{
    internal class PriceUpdatePercentageListViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Public so other code can refer to this list's lock by the same name.
        /// </summary>
        public const string LockName = "PriceUpdatePercentages";

        private ListCollectionView _PriceUpdatePercentagesView;

        /// <summary>
        /// Shared by all instances; supplies the temporary ids that new-record locks are taken on.
        /// </summary>
        private static readonly Random Rand = new Random(DateTime.Now.Millisecond);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private ObservableCollection<PriceUpdatePercentage> _PriceUpdatePercentages;

        private RelayCommand _newPriceUpdatePercentageCmd;
        private RelayCommand _editPriceUpdatePercentageCmd;
        private RelayCommand _deletePriceUpdatePercentageCmd;
        private RelayCommand _clearFilterCmd;
        private RelayCommand _filterCmd;
        private RelayCommand _refreshCmd;
        private RelayCommand _copyPriceUpdatePercentageCmd;
        private string _singleCustModeAccountRef;
        private string[] _PriceUpdatePercentageSearchFields;
        private string[] _PriceUpdatePercentageRowSearchFields;
        private string _PriceUpdatePercentageSearchText;
        /// <summary>
        /// Highest row timestamp seen when the list was last loaded; delete compares it with the
        /// table's current maximum.
        /// </summary>
        private ulong _lastRefreshStamp;
        /// <summary>
        /// Sort descriptions copied out of the view so they survive the view being discarded and
        /// rebuilt.
        /// </summary>
        private List<SortDescription> _sorts;
        /// <summary>
        /// Index of the last selected row, put back after each reload.
        /// </summary>
        private int _currentPos;
        private bool _OutstandingOnly;
        private bool _ExcludeHeld;


        public PriceUpdatePercentageListViewModel()
        {
            // DisplayName provides the name to show on the tab
            DisplayName = Resources.PriceUpdatePercentageListViewModel_DisplayName;
            // Any PriceUpdatePercentagesChange raised through ViewController reloads this list.
            ViewController.PriceUpdatePercentagesChange += RefreshList;
        }

        public PriceUpdatePercentageListViewModel(string accountRef)
            : this()
        {
            // Runs after the parameterless constructor, so the display name and change
            // subscription are already set.
            _singleCustModeAccountRef = accountRef;
        }

        /// <summary>
        /// Reads the largest row timestamp in the table as a number, or 0 when the table is empty,
        /// the maximum is null or empty, or the query throws.
        /// </summary>
        private ulong GetLatestTimeStamp()
        {
            byte[] maxTimeStamp;
            ulong latestTimeStamp;
            using (RepeatBillingDB db = DbHelper.GetDb())
            {
                try
                {
                    maxTimeStamp = db.PriceUpdatePercentages.Max(tm => tm.Timestamp);
                    // The bytes are reversed before BitConverter.ToUInt64 so the first stored byte
                    // ends up most significant on little-endian machines; for example 00 00 00 00
                    // 00 00 07 D1 gives 2001.
                    latestTimeStamp = (maxTimeStamp != null && maxTimeStamp.Length != 0
                        ? BitConverter.ToUInt64(maxTimeStamp.Reverse().ToArray(), 0)
                        : 0);
                }
                catch (Exception)
                {
                    latestTimeStamp = 0;
                }
            }
            return latestTimeStamp;
        }

        /// <summary>
        /// Only a change that moves the table's maximum timestamp away from the stamp recorded at
        /// load is seen here. When one is found, the user is told to refresh and true is returned.
        /// </summary>
        private bool ListOutOfDate()
        {
            ulong latestTimeStamp = GetLatestTimeStamp();
            var outOfDate = (_lastRefreshStamp != latestTimeStamp);
            if (outOfDate) MessageBox.Show(@"Other users have updated PriceUpdatePercentages, please refresh your view");
            return outOfDate;
        }

        public ICommand NewPriceUpdatePercentageCmd
        {
            get { return _newPriceUpdatePercentageCmd ?? (_newPriceUpdatePercentageCmd = new RelayCommand(param => NewPriceUpdatePercentageCmdExecuted(), param => NewPriceUpdatePercentageCmdCanExecute())); }
        }

        private bool NewPriceUpdatePercentageCmdCanExecute()
        {
            return true;
        }

        private static int GetRandomId()
        {
            // The upper bound is exclusive, so results run from 1073741823 to 2147483646.
            return Rand.Next(1073741823, int.MaxValue);
        }

		private void NewPriceUpdatePercentageCmdExecuted()
        {
            const string viewMode = @"NewPriceUpdatePercentage";
            // No record exists yet, so the lock is keyed on a random id; it is released when the
            // using block ends, after the editor call and the reload.
            using (IDbLock dblock = DbLock.GetLock(LockEntity.PriceUpdatePercentage, GetRandomId(), EntityAction.New))
            {
                if (dblock.LockState != LockState.Locked)
                {
                    dblock.ShowUserMessage();
                    return;
                }
                ViewController.NewPriceUpdatePercentage(viewMode);
                // The list is reloaded as Refresh does, so only a saved record appears and the
                // refresh stamp stays right.
                RefreshList();
            }
        }

        public ICommand EditPriceUpdatePercentageCmd
        {
            get { return _editPriceUpdatePercentageCmd ?? (_editPriceUpdatePercentageCmd = new RelayCommand(param => EditPriceUpdatePercentageCmdExecuted(), param => EditPriceUpdatePercentageCmdCanExecute())); }
        }

        private bool EditPriceUpdatePercentageCmdCanExecute()
        {
            // Also serves as the can-execute test for delete, so both commands need a selected
            // row.
            return (_PriceUpdatePercentagesView != null && _PriceUpdatePercentagesView.CurrentItem != null);
        }

		private void EditPriceUpdatePercentageCmdExecuted()
        {
            try
            {
                // Get current PriceUpdatePercentage and check whether it is currently locked on another term
                if (!(_PriceUpdatePercentagesView.CurrentItem is PriceUpdatePercentage priceUpdatePercentage)) return;
                // The edit lock is held while the editor is shown and the list reloads, and is
                // released when the using block ends.
                using (IDbLock dblock = DbLock.GetLock(LockEntity.PriceUpdatePercentage, priceUpdatePercentage.Id, EntityAction.Edit))
                {
                    if (dblock.LockState != LockState.Locked)
                    {
                        dblock.ShowUserMessage();
                        return;
                    }
                    PriceUpdatePercentageViewModel entity = PriceUpdatePercentageViewModel.EditPriceUpdatePercentage(priceUpdatePercentage);
                    ViewController.EditPriceUpdatePercentage(entity);
                    RefreshList();
                }
            }
            catch (Exception)
            {
                // Any exception from locking, opening the editor or reloading is reported with
                // this one message.
                MessageBox.Show("Could not open PriceUpdatePercentage. It may have been deleted. \r\nPlease refresh and try again", @"Open PriceUpdatePercentage");
            }
        }
        
        public ICommand DeletePriceUpdatePercentageCmd
        {
            get { return _deletePriceUpdatePercentageCmd ?? (_deletePriceUpdatePercentageCmd = new RelayCommand(param => DeletePriceUpdatePercentageCmdExecuted(), param => EditPriceUpdatePercentageCmdCanExecute())); }
        }

		private void DeletePriceUpdatePercentageCmdExecuted()
        {
            // The staleness check runs before both confirmations and before locking, so a user
            // with an old list is stopped before being asked anything.
            if(ListOutOfDate()) return;
            if (MessageBox.Show(@"Are you sure you want to delete this PriceUpdatePercentage?", @"Warning",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes) return;
            if (MessageBox.Show(@"Are you positive you want to delete all posted, pending, held and future transactions of this PriceUpdatePercentage?", @"Warning",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes) return;
            // get PriceUpdatePercentage
            if (!(_PriceUpdatePercentagesView.CurrentItem is PriceUpdatePercentage priceUpdatePercentage)) return;
            using (IDbLock dblock = DbLock.GetLock(LockEntity.PriceUpdatePercentage, priceUpdatePercentage.Id, EntityAction.Delete))
            {
                if (dblock.LockState != LockState.Locked)
                {
                    dblock.ShowUserMessage();
                    return;
                }
                try
                {
                    PriceUpdatePercentageViewModel entity = PriceUpdatePercentageViewModel.EditPriceUpdatePercentage(priceUpdatePercentage);
                    // Only the row in the view is removed, with no reload, so _lastRefreshStamp
                    // keeps its value from the last load.
                    if (entity.DeletePriceUpdatePercentage()) _PriceUpdatePercentagesView.Remove(priceUpdatePercentage);
                }
                catch (Exception ex)
                {
                    // This exact exception text is treated as the record already being gone, and
                    // its row is dropped from the view rather than shown as an error.
                    if (ex.Message == @"PriceUpdate Percentage type  not found in PriceUpdatePercentage:EditRecord")
                    {
                        _PriceUpdatePercentagesView.Remove(priceUpdatePercentage);
                    }
                    else
                    {
                        MessageBox.Show(ex.Message, @"Delete PriceUpdatePercentage");
                    }
                }
            }
        }

        /// <summary>
        /// Sets the account reference and drops the view so the next read of
        /// PriceUpdatePercentagesView reloads it; no property change is raised here.
        /// </summary>
        public void SetSingleCustModeAccountRef(string accountRef)
        {
            _singleCustModeAccountRef = accountRef;
            _PriceUpdatePercentagesView = null;
        }

        private void RefreshList()
        {
            // Sort descriptions are copied before the view is dropped, because a new view starts
            // with none.
            if (_PriceUpdatePercentagesView != null) _sorts = _PriceUpdatePercentagesView.SortDescriptions.ToList();
            _PriceUpdatePercentagesView = null;
            // A binding that reads the getter again reloads the data here; if nothing reads it,
            // the view stays null and ApplyGridSorting returns at once.
            OnPropertyChanged(@"PriceUpdatePercentagesView");
            ApplyGridSorting();
        }

        public ListCollectionView PriceUpdatePercentagesView
        {
            get
            {
                if (_PriceUpdatePercentagesView == null)
                {
                    using (RepeatBillingDB db = DbHelper.GetDb())
                    {
                        // AsNoTracking loads detached entities, so they can still be used after
                        // the context is disposed at the end of this block.
                        _PriceUpdatePercentages = new ObservableCollection<PriceUpdatePercentage>(db.PriceUpdatePercentages.AsNoTracking());
						// For an ObservableCollection the default view is a ListCollectionView,
						// which the cast needs.
						_PriceUpdatePercentagesView = (ListCollectionView) CollectionViewSource.GetDefaultView(_PriceUpdatePercentages);
                        _PriceUpdatePercentagesView.CurrentChanged += PriceUpdatePercentagesViewOnCurrentChanged;
					}
                    // The stamp is read after the rows are loaded, in a separate context.
                    _lastRefreshStamp = GetLatestTimeStamp();
                }
                // This runs on every get; the saved sort descriptions replace those on the view.
                ApplyGridSorting();
                return _PriceUpdatePercentagesView;
            }
        }

        private void PriceUpdatePercentagesViewOnCurrentChanged(object sender, EventArgs eventArgs)
        {
            // Sorts are copied only when the view has some, so an empty set left during a rebuild
            // does not erase the saved ones.
            if (_PriceUpdatePercentagesView.SortDescriptions.Any()) _sorts = _PriceUpdatePercentagesView.SortDescriptions.ToList();
            // A position of -1 means nothing is selected and is not stored.
            if (_PriceUpdatePercentagesView.CurrentPosition > -1) _currentPos = _PriceUpdatePercentagesView.CurrentPosition;
        }
        
        private void ApplyGridSorting()
        {
            if (_PriceUpdatePercentagesView == null) return;
            if (_sorts != null)
            {
                // Clearing first stops repeated calls from stacking duplicate sort descriptions.
                _PriceUpdatePercentagesView.SortDescriptions.Clear();
                foreach (SortDescription s in _sorts)
                    _PriceUpdatePercentagesView.SortDescriptions.Add(new SortDescription(s.PropertyName, s.Direction));
            }
            // Restores the selected row by index only. After a reload, inserts, deletes or a
            // changed sort can put a different record at that index, and a position past the end
            // of a shorter list leaves nothing selected.
            _PriceUpdatePercentagesView.MoveCurrentToPosition(Math.Min(_currentPos, _PriceUpdatePercentagesView.Count));
        }

        public ICommand FilterCmd
        {
            get { return _filterCmd ?? (_filterCmd = new RelayCommand(param => FilterCmdExecuted(), param => FilterCmdCanExecute())); }
        }

        public ICommand ClearFilterCmd
        {
            get { return _clearFilterCmd ?? (_clearFilterCmd = new RelayCommand(param => ClearFilterCmdExecuted(), param => FilterCmdCanExecute())); }
        }
        
        // fields which will be matched against the search text
        private IEnumerable<string> PriceUpdatePercentageSearchFields => _PriceUpdatePercentageSearchFields ?? (
            _PriceUpdatePercentageSearchFields = new[] { @"PriceUpdateCode", @"Description" }
        );

        // extra PriceUpdatePercentage fields which will be matched against the search text for each row
        private IEnumerable<string> PriceUpdatePercentageRowSearchFields => _PriceUpdatePercentageRowSearchFields ?? (
            _PriceUpdatePercentageRowSearchFields = new[] { @"PriceUpdateCode", @"Description" }
        );

        public string PriceUpdatePercentageSearchText
        {
            get { return _PriceUpdatePercentageSearchText; }
            set
            {
                _PriceUpdatePercentageSearchText = value;
                OnPropertyChanged(@"PriceUpdatePercentageSearchText");
            }
        }

		private void ClearFilterCmdExecuted()
        {
            // A null filter shows every row again; the search text is blanked afterwards.
            PriceUpdatePercentagesView.Filter = null;
            PriceUpdatePercentageSearchText = @"";
        }

        private void FilterCmdExecuted()
        {
            // Setting the predicate makes the view test every row against the current search text
            // at once.
            PriceUpdatePercentagesView.Filter = FilterPriceUpdatePercentage;
        }

        private bool FilterPriceUpdatePercentage(object record)
        {
            // Rows that are not PriceUpdatePercentage are always hidden.
            if (!(record is PriceUpdatePercentage r)) return (false);
            return FilterAllPriceUpdatePercentageFields(r);
        }

        public bool OutstandingOnly
        {
            get { return _OutstandingOnly; }
            set
            {
                _OutstandingOnly = value;
                OnPropertyChanged(@"OutstandingOnly");
            }
        }

        public bool ExcludeHeld
        {
            get { return _ExcludeHeld; }
            set
            {
                _ExcludeHeld = value;
                OnPropertyChanged(@"ExcludeHeld");
            }
        }

        /// <summary>
        /// Returns true when any property named in PriceUpdatePercentageSearchFields holds a
        /// non-null value whose text contains the search text, ignoring case. A null search text
        /// hides every row, while an empty one matches any row with at least one non-null searched
        /// field.
        /// </summary>
        private bool FilterAllPriceUpdatePercentageFields(PriceUpdatePercentage temp)
        {
            var searchResult = false;
            if (PriceUpdatePercentageSearchText != null)
            {
                // Escaping makes the text match literally: "a.b" becomes a\.b, which finds "A.B"
                // but not "axb".
                var searchText = Regex.Escape(PriceUpdatePercentageSearchText);
                // Each field name is looked up by reflection on the row's runtime type, null
                // values are skipped, and Any stops at the first match.
                searchResult = (from field in PriceUpdatePercentageSearchFields where !string.IsNullOrEmpty(field) let properytInfo = temp.GetType().GetProperty(field) select properytInfo.GetValue(temp, null) into filterField where filterField != null select filterField.ToString() into fieldText select Regex.Match(fieldText, searchText, RegexOptions.IgnoreCase)).Any(m => m.Success);

            }
            return (searchResult);
        }

        private bool FilterCmdCanExecute()
        {
            return true;
        }

        public ICommand RefreshCmd
        {
            get { return _refreshCmd ?? (_refreshCmd = new RelayCommand(RefreshCmdExecuted, RefreshCmdCanExecute)); }
        }

        private void RefreshCmdExecuted(object param)
        {
            // The handler is detached so the discarded view no longer writes to _sorts or
            // _currentPos.
            if (_PriceUpdatePercentagesView != null) _PriceUpdatePercentagesView.CurrentChanged -= PriceUpdatePercentagesViewOnCurrentChanged;
            // Unlike RefreshList, sort descriptions are not copied here, so the reload keeps
            // whatever _sorts the CurrentChanged handler last stored.
            _PriceUpdatePercentages = null;
            _PriceUpdatePercentagesView = null;
            OnPropertyChanged(@"PriceUpdatePercentagesView");
            ApplyGridSorting();
        }

        private bool RefreshCmdCanExecute(object param)
        {
            return true;
        }
    }
}
