/*
 * Shows the Module table as a sortable, filterable WPF list and runs the new, edit and delete
 * commands against it. The ModulesView getter loads the rows on demand into a collection that is
 * not tracked by any context, and records the newest row timestamp. Every reload works the same
 * way: _ModulesView is set to null and a ModulesView change is raised, so bindings read the getter
 * again. Sort order and current position are captured when the current item changes and reapplied
 * after each reload. Each command takes a DbLock on the record before acting, and delete first
 * refuses to run on a list the database has moved past.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using NLog;
using SOLVOVIO.Model;
using SOLVOVIO.Properties;
using SOLVOVIO.View;
using Xceed.Wpf.Toolkit;
using Binding = System.Windows.Data.Binding;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace SOLVOVIO.ViewModel
{
   
    internal class ModuleListViewModel : WorkspaceViewModel
    {
        public const string LockName = "Modules";
        /// <summary>
        /// Null means the next read of ModulesView reloads the rows from the database.
        /// </summary>
        ListCollectionView _ModulesView;
        ObservableCollection<Module> _Modules;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Private Variables
        RelayCommand _newModuleCmd;
        RelayCommand _editModuleCmd;
        RelayCommand _deleteModuleCmd;
        RelayCommand _clearFilterCmd;
        RelayCommand _filterCmd;
        RelayCommand _refreshCmd;

        RelayCommand _copyModuleCmd;
        private string _singleCustModeAccountRef = null;
        #endregion

        #region Constructor

        public ModuleListViewModel()
            : base()
        {
            DisplayName = Resources.ModuleListViewModel_DisplayName;
            // This subscription lets changes raised through ViewController reload the list through
            // RefreshList.
            ViewController.ModulesChange += RefreshList;
        }

        public ModuleListViewModel(string accountRef)
            : this()
        {
            _singleCustModeAccountRef = accountRef;
        }

        /// <summary>
        /// Turns the largest row timestamp in the table into a number, so a later call can tell
        /// whether any row changed since the list was loaded. The bytes are reversed before
        /// BitConverter reads them; stored bytes 00 00 00 00 00 00 07 D1 give 2001 on a
        /// little-endian machine. A null or empty maximum, or any exception from the query, gives
        /// 0.
        /// </summary>
        private ulong GetLatestTimeStamp()
        {
            using (var context = DbHelper.GetDb())
            {
                try
                {
                    var max = context.Modules.Max<Module, byte[]>(tm => tm.Timestamp);
                    return (max == null || max.Length == 0)
                        ? 0
                        : BitConverter.ToUInt64(max.Reverse().ToArray(), 0);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        private bool ListOutOfDate()
        {
            // Any change anywhere in the table makes the list stale, not only a change to the
            // selected row, because only the table-wide maximum is compared.
            var listStale = _lastRefreshStamp !=GetLatestTimeStamp();
            if (listStale) MessageBox.Show("Other users have updated Modules, please refresh your view");
            return listStale;
        }

        #endregion

        #region Commands

        #region New Command

        public ICommand NewModuleCmd
        {
            get
            {
                return _newModuleCmd ?? (_newModuleCmd = new RelayCommand(
                           param => NewModuleCmdExecuted(),
                           param => NewModuleCmdCanExecute()));
            }
        }

        bool NewModuleCmdCanExecute()
        {
            return true;
        }

        /// <summary>
        /// The seed is the current millisecond, so at most 1000 distinct seeds are possible.
        /// </summary>
        private static readonly Random Rand = new Random(DateTime.Now.Millisecond);
        private ulong _lastRefreshStamp;
        private List<SortDescription> _sorts;
        private int _currentPos;
        /// <summary>
        /// Next excludes its upper bound, so results run from 1073741823 to int.MaxValue minus one;
        /// nothing checks them for uniqueness.
        /// </summary>
        private static int GetRandomId()
        {
            return Rand.Next(1073741823, int.MaxValue);
        }

        void NewModuleCmdExecuted()
        {

            const string accountRef = "NewModule";
            // A new module has no Id yet, so the lock is keyed by a random id. It is held through
            // ViewController.NewModule and the reload, and released when the using block ends.
            using (var salesLock = DbLock.GetLock(LockEntity.Module, GetRandomId(), EntityAction.New))
            {
                if (salesLock.LockState != LockState.Locked)
                {
                    salesLock.ShowUserMessage();
                    return;
                }
                ViewController.NewModule(accountRef);
                // The list is reloaded as Refresh does, so only a saved module appears and the
                // refresh stamp stays right.
                RefreshList();
            }
        }
        #endregion

        #region Edit Command

        public ICommand EditModuleCmd
        {
            get
            {
                return _editModuleCmd ?? (_editModuleCmd = new RelayCommand(
                           param => EditModuleCmdExecuted(),
                           param => EditModuleCmdCanExecute()));
            }
        }

        bool EditModuleCmdCanExecute()
        {
            // Edit and delete both use this check, so both are available only while a row is
            // current.
            return _ModulesView != null && _ModulesView.CurrentItem != null;
        }

        void EditModuleCmdExecuted()
        {
            try
            {
                if (!(_ModulesView.CurrentItem is Module tm)) return;
                // The lock is keyed by the row's Id and held until the edit call and the reload
                // have finished.
                using (var salesLock = DbLock.GetLock(LockEntity.Module, tm.Id, EntityAction.Edit))
                {
                    if (salesLock.LockState != LockState.Locked)
                    {
                        salesLock.ShowUserMessage();
                        return;
                    }

                    // ModuleViewModel.EditModule reloads the record by Id in a fresh context and
                    // throws if the record is gone. The catch below turns that, or any other
                    // failure, into a single message.
                    ModuleViewModel sr = ModuleViewModel.EditModule(tm);
                    ViewController.EditModule(sr);

                    // The list is reloaded after editing so it shows the saved values and a new
                    // refresh stamp.
                    RefreshList();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Could not open Module. It may have been deleted. \r\nPlease refresh and try again",
                    "Open Module");
            }
        }
        #endregion

        #region Delete Command

        public ICommand DeleteModuleCmd
        {
            get
            {
                return _deleteModuleCmd ?? (_deleteModuleCmd = new RelayCommand(
                           param => DeleteModuleCmdExecuted(),
                           param => EditModuleCmdCanExecute()));
            }
        }

        void DeleteModuleCmdExecuted()
        {
            // The stale check runs before either confirmation, so on an out-of-date list the user
            // is told to refresh and nothing is deleted.
            if (ListOutOfDate()) return;
            if (MessageBox.Show("Are you sure you want to delete this Module?", "Warning", MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation) != MessageBoxResult.Yes) return;
            if (MessageBox.Show("Are you positive you want to delete all posted, pending, held and future transactions of this Module?",
                    "Warning",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes) return;

            if (!(_ModulesView.CurrentItem is Module tm)) return;

            using (var salesLock = DbLock.GetLock(LockEntity.Module, tm.Id, EntityAction.Delete))
            {
                if (salesLock.LockState != LockState.Locked)
                {
                    salesLock.ShowUserMessage();
                    return;
                }

                try
                {
                    ModuleViewModel dr = ModuleViewModel.EditModule(tm);
                    // DeleteModule removes the record and saves it through the edit view model's
                    // own context. The row is then taken out of the view directly, without a
                    // reload.
                    if (dr.DeleteModule()) _ModulesView.Remove(tm);
                }
                catch (Exception ex)
                {
                    // EditRecord throws this exact message when the record no longer exists, so
                    // the row is dropped from the view as if the delete had succeeded.
                    if (ex.Message == "Module code not found in Module:EditRecord")
                    {
                        _ModulesView.Remove(tm);
                    }
                    else
                    {
                        MessageBox.Show(ex.Message, "Delete Module");
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Clearing the view makes the next read of ModulesView reload the rows.
        /// </summary>
        public void SetSingleCustModeAccountRef(string accountRef)
        {
            _singleCustModeAccountRef = accountRef;
            _ModulesView = null;
        }

        #endregion //Commands

        #region Presentation Properties
        /// <summary>
        /// Refreshes the read model for the current tab going back to the persistence store
        /// </summary>
        private void RefreshList()
        {
            // Sorts are copied before the view is dropped, so ApplyGridSorting can put them back
            // on the reloaded view.
            if (_ModulesView != null)
                _sorts = _ModulesView.SortDescriptions.ToList();
            _ModulesView = null;
            // Raising the change makes bindings read ModulesView again, and the getter reloads
            // because the field is now null.
            OnPropertyChanged("ModulesView");
            ApplyGridSorting();
        }
        public ListCollectionView ModulesView
        {
            get
            {
                if (_ModulesView == null)
                {
                        using (var context = DbHelper.GetDb())
                        {
                            // AsNoTracking rows are never attached to this context, which is
                            // disposed at the end of the block. Edits therefore go through
                            // ModuleViewModel, which loads its own copy.
                            _Modules = new ObservableCollection<Module>(context.Modules.AsNoTracking());
                            _ModulesView = (ListCollectionView) CollectionViewSource.GetDefaultView(_Modules);
                            _ModulesView.CurrentChanged += ModulesViewOnCurrentChanged;
                        }

                    // The stamp is captured on every reload, and ListOutOfDate compares against
                    // it.
                    _lastRefreshStamp = GetLatestTimeStamp();
                }
                // This runs on every read, not only after a reload, so the saved sorts and
                // position are reapplied each time a binding reads the property.
                ApplyGridSorting();
                return _ModulesView;
            }
        }
        private void ModulesViewOnCurrentChanged(object sender, EventArgs eventArgs)
        {
            // An empty sort list is not saved, and position -1 (no current item) is ignored. This
            // way a view being reset during a reload does not wipe the remembered state.
            if (_ModulesView.SortDescriptions.Any()) _sorts = _ModulesView.SortDescriptions.ToList();
            if (_ModulesView.CurrentPosition > -1) _currentPos = _ModulesView.CurrentPosition;
        }

        /// <summary>
        /// The saved sorts replace whatever the view already has, so the getter can call this on
        /// every read without adding duplicate entries.
        /// </summary>
        private void ApplyGridSorting()
        {
            if (_ModulesView == null) return;
            if (_sorts != null)
            {
                {
                    _ModulesView.SortDescriptions.Clear();
                    foreach (var sd in _sorts) _ModulesView.SortDescriptions.Add(new SortDescription(sd.PropertyName, sd.Direction));
                }
            }

            _ModulesView.MoveCurrentToPosition(Math.Min(_currentPos, _ModulesView.Count));
        }

        public ICommand FilterCmd
        {
            get
            {
                return _filterCmd ?? (_filterCmd = new RelayCommand(
                           param => FilterCmdExecuted(),
                           param => FilterCmdCanExecute()));
            }
        }

        public ICommand ClearFilterCmd
        {
            get
            {
                return _clearFilterCmd ?? (_clearFilterCmd = new RelayCommand(
                           param => ClearFilterCmdExecuted(),
                           param => FilterCmdCanExecute()));
            }
        }

        string[] _ModuleSearchFields;
        /// <summary>
        /// FilterAllModuleFields looks these names up by reflection, so each one must match a
        /// public property of Module.
        /// </summary>
        IEnumerable<string> ModuleSearchFields
        {
            get
            {
                return _ModuleSearchFields ?? (_ModuleSearchFields = new string[] { "Code", "Description" });
            }
        }

        string[] _ModuleRowSearchFields;
        IEnumerable<string> ModuleRowSearchFields
        {
            get { return _ModuleRowSearchFields ?? (_ModuleRowSearchFields = new string[] { "Code", "Description" }); }
        }


        string _ModuleSearchText;
        public string ModuleSearchText
        {
            get { return _ModuleSearchText; }
            set
            {
                _ModuleSearchText = value;
                OnPropertyChanged("ModuleSearchText");
            }
        }

        private void ClearFilterCmdExecuted()
        {
            // Removing the filter shows every row again; the search text is cleared separately so
            // the box matches the list.
            ModulesView.Filter = null;
            ModuleSearchText = "";
        }

        private void FilterCmdExecuted()
        {
            // The predicate runs against the rows when the filter is assigned, using the search
            // text at that moment. Typing afterwards changes nothing until the command runs again.
            ModulesView.Filter = FilterModule;
        }

        bool FilterModule(object record)
        {
            // Items that are not a Module are hidden.
            if (!(record is Module)) return false;
            Module tm = (Module)record;
            return FilterAllModuleFields(tm);
        }

        bool _OutstandingOnly;
        public bool OutstandingOnly
        {
            get { return _OutstandingOnly; }
            set { _OutstandingOnly = value; OnPropertyChanged("OutstandingOnly"); }
        }
        bool _ExcludeHeld;
        public bool ExcludeHeld
        {
            get { return _ExcludeHeld; }
            set { _ExcludeHeld = value; OnPropertyChanged("ExcludeHeld"); }
        }

        /// <summary>
        /// Escaping makes the search text match literally, case-insensitively and anywhere in the
        /// field; "a.b" matches only that literal text. A null search text hides every row. An
        /// empty one matches any row that has a non-null field, and fields whose value is null are
        /// skipped.
        /// </summary>
        bool FilterAllModuleFields(Module temp)
        {
            var searchHit = false;
            if (ModuleSearchText != null)
            {
                var searchText = Regex.Escape(ModuleSearchText);
                // Each field name becomes a property, then its value, then its text, then a match.
                // Because the chain is lazy, the break below stops the remaining fields from being
                // read.
                foreach (var match in ModuleSearchFields.Where(field => !string.IsNullOrEmpty(field)).Select(field => temp.GetType().GetProperty(field)).Select(pi => pi.GetValue(temp, null)).Where(filterField => filterField != null).Select(filterField => filterField.ToString()).Select(fieldText => Regex.Match(fieldText, searchText, RegexOptions.IgnoreCase)))
                {
                    searchHit = match.Success;
                    if (searchHit) { break;} // if any of the fields are hit, that's enough to include
                }
            }

            return searchHit;

        }


        private bool FilterCmdCanExecute()
        {
            return true;
        }

        public ICommand RefreshCmd
        {
            get
            {
                return _refreshCmd ?? (_refreshCmd = new RelayCommand(
                           RefreshCmdExecuted,
                           RefreshCmdCanExecute));
            }
        }

        /// <summary>
        /// The handler is detached first so the discarded view stops overwriting _sorts and
        /// _currentPos. Clearing both fields forces the next read of ModulesView to reload.
        /// </summary>
        void RefreshCmdExecuted(object param)
        {
            if (_ModulesView != null) _ModulesView.CurrentChanged -= ModulesViewOnCurrentChanged;
            _Modules = null;
            _ModulesView = null;
            OnPropertyChanged("ModulesView");
            ApplyGridSorting();
        }

        bool RefreshCmdCanExecute(object param)
        {
            return true;
        }
        #endregion

    }

}
