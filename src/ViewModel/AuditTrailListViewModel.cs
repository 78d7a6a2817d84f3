/*
 * Loads template audit-trail rows from the database into an observable collection and shows them
 * in a grid through a ListCollectionView. It adds two chained field/value filters, a refresh and a
 * read-only template viewer. Rows are reloaded by ResetView (all rows) or FilterCmdExecuted
 * (filtered set). Both pass through UpdateTemplateAuditTrailRows, which also keeps only one
 * customer account or one template when one of those modes is set. The view is rebuilt lazily
 * whenever _AuditTrailsView is set to null, and ApplyGridSorting then reapplies the cached sort
 * descriptions and current position. The highest timestamp in the audit table is recorded at each
 * load so a later change by others can be detected.
 */
using NLog;
using SOLVOVIO.Model;
using SOLVOVIO.View;
using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;


namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Rows live in _AuditTrails, which is cleared and refilled in place, so a view over it follows
    /// row changes without being rebuilt.
    /// </summary>
    internal class AuditTrailListViewModel : WorkspaceViewModel
    {

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public const string LockName = "AuditTrails";
        /// <summary>
        /// Built lazily by AuditTrailsView; setting it to null makes the next read create a new
        /// view.
        /// </summary>
        private ListCollectionView _AuditTrailsView;
        private ObservableCollection<AuditTrailViewModel> _AuditTrails;
        /// <summary>
        /// Holds the context opened for the most recently viewed template.
        /// </summary>
        private RepeatBillingDB _contexttemplate;
        private RelayCommand _newAuditTrailCmd;
        private RelayCommand _editAuditTrailCmd;
        private RelayCommand _deleteAuditTrailCmd;
        private RelayCommand _clearFilterCmd;
        private RelayCommand _viewTemplateCmd;
        private RelayCommand _filterCmd;
        private RelayCommand _refreshCmd;
        private RelayCommand _copyAuditTrailCmd;

        // set when invoked in Customer Single Use Mode Window
        private string _singleCustModeAccountRef;

        // set when invoked in Template Single User Mode
        private int _singleTemplate = 0;

        private string[] _AuditTrailSearchFields;
        private string[] _AuditTrailRowSearchFields;
        private string _AuditTrailSearchText;
        /// <summary>
        /// Highest audit timestamp as converted by GetLatestTimeStamp at the last load;
        /// ListOutOfDate compares the current value against it.
        /// </summary>
        private ulong _lastRefreshStamp;
        /// <summary>
        /// Sort descriptions saved from the view so they can be put back on a rebuilt one; null
        /// until first saved, in which case ApplyGridSorting leaves sorting alone.
        /// </summary>
        private List<SortDescription> _sorts;
        /// <summary>
        /// Last non-negative current position of the view, restored by ApplyGridSorting; starts at
        /// 0.
        /// </summary>
        private int _currentPos;
        private bool _OutstandingOnly;
        private bool _ExcludeHeld;

        // filter options
        private string _filterField1;
        private string _filterField2;
        /// <summary>
        /// Indexes into FilterFieldsData for the two filters; -1 means nothing chosen and 0 is the
        /// blank entry.
        /// </summary>
        private int _filterIdx1;
        private int _filterIdx2;
        /// <summary>
        /// Distinct values offered for each filter field, filled by GetValidValuesforFilter.
        /// </summary>
        private object[] _filterValidValues1;
        private object[] _filterValidValues2;
        /// <summary>
        /// Value chosen for each filter; an empty or null string means that filter is not applied.
        /// </summary>
        private string _filterValue1;
        private string _filterValue2;
        private int _filterValueIdx1;
        private int _filterValueIdx2;

        /// <summary>
        /// One selectable filter: how to list its distinct values and how to narrow a row set to
        /// one of them.
        /// </summary>
        internal struct FilterField
        {
            public string DisplayText;
            public ValidValuesMethod ValuesMethod;
            public Query QueryMethod;

            /// <summary>
            /// Returning the label lets a list bound to these structs show it without an item
            /// template.
            /// </summary>
            public override string ToString()
            {
                return DisplayText;
            }

        }

        internal delegate IEnumerable<object> ValidValuesMethod(RepeatBillingDB context);
        /// <summary>
        /// Narrows mstSet to rows matching value; the entries below ignore the context argument.
        /// </summary>
        internal delegate IEnumerable<TemplateAuditTrail> Query(RepeatBillingDB context, object value, IEnumerable<TemplateAuditTrail> mstSet);

        /// <summary>
        /// Entry 0 is blank with null delegates, so every caller checks for an index above 0 before
        /// invoking them. Each query casts the value to string and keeps rows whose column equals
        /// it exactly.
        /// </summary>
        internal static readonly FilterField[] FilterFieldsData =
        {
            new FilterField(),
            new FilterField
            {
                DisplayText = "Account ID",
                ValuesMethod =
                    context =>
                        context.TemplateAuditTrails.OrderBy(tat => tat.CUSTOMER_ACCOUNT).Select(tat => tat.CUSTOMER_ACCOUNT).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(tat => tat.CUSTOMER_ACCOUNT == (string)value)
            },
            new FilterField
            {
                DisplayText = "User",
                ValuesMethod =
                    context =>
                        context.TemplateAuditTrails.OrderBy(tat => tat.USER).Select(tat => tat.USER).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(tat => tat.USER == (string)value)
            },
            new FilterField
            {
                DisplayText = "Details",
                ValuesMethod =
                    context =>
                        context.TemplateAuditTrails.OrderBy(tat => tat.DETAILS).Select(tat => tat.DETAILS).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(tat => tat.DETAILS == (string)value)
            }
        };

        private static readonly string[] FilterFiledsXX =
            {"**BILLING RUN", "**TEXT"};

        /// <summary>
        /// Reading this creates the view if none exists yet.
        /// </summary>
        public int AuditTrailCount
        {
            get
            {
                return AuditTrailsView.Count;
            }
        }

        public FilterField[] FilterFields
        {
            get { return FilterFieldsData; }
        }

        /// <summary>
        /// The setter reloads valid values by FilterIdx1, not by this string, so the index must
        /// already point at the chosen entry.
        /// </summary>
        public string FilterField1
        {
            get { return _filterField1; }
            set
            {
                _filterField1 = value;
                GetValidValuesforFilter(1);
                OnPropertyChanged("FilterField1");
            }
        }

        /// <summary>
        /// Same as FilterField1, but uses FilterIdx2 for the lookup.
        /// </summary>
        public string FilterField2
        {
            get { return _filterField2; }
            set
            {
                _filterField2 = value;
                GetValidValuesforFilter(2);
                OnPropertyChanged("FilterField2");
            }
        }

        public int FilterIdx1
        {
            get { return _filterIdx1; }
            set
            {
                _filterIdx1 = value;
                OnPropertyChanged("FilterIdx1");
            }
        }

        public int FilterIdx2
        {
            get { return _filterIdx2; }
            set
            {
                _filterIdx2 = value;
                OnPropertyChanged("FilterIdx2");
            }
        }

        public string FilterValue1
        {
            get { return _filterValue1; }
            set
            {
                _filterValue1 = value;
                OnPropertyChanged("FilterValue1");
            }
        }

        public string FilterValue2
        {
            get { return _filterValue2; }
            set
            {
                _filterValue2 = value;
                OnPropertyChanged("FilterValue2");
            }
        }

        public object[] FilterValidValues1
        {
            get { return _filterValidValues1; }
            set
            {
                _filterValidValues1 = value;
                OnPropertyChanged("FilterValidValues1");
            }
        }

        public object[] FilterValidValues2
        {
            get { return _filterValidValues2; }
            set
            {
                _filterValidValues2 = value;
                OnPropertyChanged("FilterValidValues2");
            }
        }

        public int FilterValueIdx1
        {
            get { return _filterValueIdx1; }
            set
            {
                _filterValueIdx1 = value;
                OnPropertyChanged("FilterValueIdx1");
            }
        }

        public int FilterValueIdx2
        {
            get { return _filterValueIdx2; }
            set
            {
                _filterValueIdx2 = value;
                OnPropertyChanged("FilterValueIdx2");
            }
        }

        /// <summary>
        /// Loads every row at once through ClearFilterCmdExecuted, and reloads whenever
        /// ViewController raises TemplateAuditTrailsChange.
        /// </summary>
        public AuditTrailListViewModel()
        {
            this.DisplayName = "Audit Trail";
            this._lastRefreshStamp = this.GetLatestTimeStamp();
            base.DisplayName = SOLVOVIO.Properties.Resources.AuditTrailListViewModel_DisplayName;
            this._AuditTrails = new System.Collections.ObjectModel.ObservableCollection<AuditTrailViewModel>();
            ClearFilterCmdExecuted(null);
            ViewController.TemplateAuditTrailsChange += ResetView;
        }

        /// <summary>
        /// Records the account only; rows already loaded stay as they are until the next ResetView,
        /// filter or refresh.
        /// </summary>
        public void SetSingleCustModeAccountRef(string accountRef)
        {
            this._singleCustModeAccountRef = accountRef;
            this._AuditTrailsView = null;
        }

        /// <summary>
        /// Reloads at once so only this template's rows remain, unless an account ref is also set,
        /// which takes priority.
        /// </summary>
        public void SetSingleTempModeTemplateNumber(int templateNumber)
        {
            this._singleTemplate = templateNumber;
            this._AuditTrailsView = null;
            ResetView();
        }

        /// <summary>
        /// this() has already loaded all rows; ResetView then reloads them narrowed to the account.
        /// </summary>
        public AuditTrailListViewModel(string accountRef)
            : this()
        {
            this._singleCustModeAccountRef = accountRef;
            this._AuditTrailsView = null;
            ResetView();
        }

        /// <summary>
        /// this() has already loaded all rows; ResetView then reloads them narrowed to the
        /// template.
        /// </summary>
        public AuditTrailListViewModel(int templateNumber)
            : this()
        {
            this._singleTemplate = templateNumber;
            this._AuditTrailsView = null;
            ResetView();
        }

        /// <summary>
        /// Returns the highest Timestamp in the audit table as a number, or 0 on a null or empty
        /// result or on any exception.
        /// </summary>
        private ulong GetLatestTimeStamp()
        {
            using (var db = DbHelper.GetDb())
            {
                try
                {
                    var latestTime = db.TemplateAuditTrails.Max(tm => tm.Timestamp);
                    if (latestTime != null && latestTime.Length > 0)
                        return BitConverter.ToUInt64(latestTime.Reverse().ToArray(), 0);
                    else
                        return 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// True, after telling the user, when the latest timestamp has moved since the last load.
        /// </summary>
        private bool ListOutOfDate()
        {
            ulong now = GetLatestTimeStamp();
            bool outOfDate = this._lastRefreshStamp != now;
            if (outOfDate)
                Xceed.Wpf.Toolkit.MessageBox.Show("Other users have updated AuditTrails, please refresh your view");
            return outOfDate;
        }

        /// <summary>
        /// Saves the sorts, drops the view and notifies bindings. ApplyGridSorting then acts only
        /// if that notification has already rebuilt the view, because it returns at once on null.
        /// </summary>
        private void RefreshList()
        {
            // save sorts
            if (this._AuditTrailsView != null)
                this._sorts = _AuditTrailsView.SortDescriptions.ToList();
            this._AuditTrailsView = null;
            OnPropertyChanged("AuditTrailsView");
            ApplyGridSorting();
        }

        [Obsolete]
        public ListCollectionView oLDAuditTrailsView
        {
            get
            {
                if (_AuditTrailsView == null)
                {
                    using (var db = DbHelper.GetDb())
                    {
                        if (string.IsNullOrEmpty(this._singleCustModeAccountRef))
                        {
                            if (this._singleTemplate > 0)
                            {
                            }
                            else
                            {
                            }
                        }
                        else
                        {
                        }

                        _AuditTrailsView = (ListCollectionView)CollectionViewSource.GetDefaultView(_AuditTrails);
                        _AuditTrailsView.CurrentChanged += AuditTrailsViewOnCurrentChanged;
                    }

                    this._lastRefreshStamp = GetLatestTimeStamp();
                }

                ApplyGridSorting();
                return _AuditTrailsView;
            }

        }

        /// <summary>
        /// Creates the view over _AuditTrails on the first read after a reset; no CurrentChanged
        /// handler is attached here.
        /// </summary>
        public ListCollectionView AuditTrailsView
        {
            get
            {
                if (_AuditTrailsView == null)
                {
                    _AuditTrailsView = new ListCollectionView(_AuditTrails);
                }
                return _AuditTrailsView;
            }
        }

        private void AuditTrailsViewOnCurrentChanged(object sender, EventArgs eventArgs)
        {
            // cache sorts and position since they may be changed by this filter
            if (_AuditTrailsView.SortDescriptions.Any())
                _sorts = _AuditTrailsView.SortDescriptions.ToList();
            // -1 (no current item) is ignored so a cleared selection does not overwrite the saved
            // position.
            if (_AuditTrailsView.CurrentPosition > -1)
                _currentPos = _AuditTrailsView.CurrentPosition;
        }

        /// <summary>
        /// The view's sort descriptions are replaced by the saved ones, so calling this on a view
        /// that already holds them adds no duplicates.
        /// </summary>
        private void ApplyGridSorting()
        {
            if (this._AuditTrailsView == null)
                return;

            if (this._sorts != null)
            {
                // apply sorting on the grid per column
                this._AuditTrailsView.SortDescriptions.Clear();
                foreach (var sd in this._sorts) this._AuditTrailsView.SortDescriptions.Add(new SortDescription(sd.PropertyName, sd.Direction));
            }
            // A saved position past the last row is clamped to Count, which puts the view after
            // the last item with no current item; e.g. saved 5 with 3 rows moves to 3.
            _AuditTrailsView.MoveCurrentToPosition(Math.Min(this._currentPos, _AuditTrailsView.Count));
        }

        /// <summary>
        /// An index of 0 (the blank entry, with no values method) or -1 (no field chosen) skips the
        /// lookup and leaves the previous valid values in place.
        /// </summary>
        private void GetValidValuesforFilter(int filter)
        {
            ViewController.WaitCursor();
            using (var db = DbHelper.GetDb())
            {
                if (filter == 1 && FilterIdx1 > 0)
                    this.FilterValidValues1 = FilterFieldsData[this.FilterIdx1].ValuesMethod(db).ToArray();
                if (filter == 2 && FilterIdx2 > 0)
                    this.FilterValidValues2 = FilterFieldsData[this.FilterIdx2].ValuesMethod(db).ToArray();
            }
            ViewController.UnWaitCursor();
        }

        public ICommand ClearFilterCmd
        {
            get { return _clearFilterCmd ?? (_clearFilterCmd = new RelayCommand(ClearFilterCmdExecuted, ClearFilterCmdCanExecute)); }
        }

        private bool ClearFilterCmdCanExecute(object obj)
        {
            // Enabled when either filter value is non-empty; the indexes are not checked.
            return !string.IsNullOrEmpty(this.FilterValue1) || !string.IsNullOrEmpty(this.FilterValue2);
        }

        private void ClearFilterCmdExecuted(object obj)
        {
            ViewController.WaitCursor();
            // Indexes go to -1 (no selection); FilterValue1 and FilterValue2 keep their text.
            FilterValueIdx1 = -1;
            FilterValueIdx2 = -1;
            FilterIdx1 = -1;
            FilterIdx2 = -1;
            ResetView();
            ViewController.UnWaitCursor();
        }

        private void ResetView()
        {
            using (var db = DbHelper.GetDb())
            {
                // AsNoTracking keeps loaded rows out of the change tracker. The set is enumerated
                // inside UpdateTemplateAuditTrailRows, before the context is disposed.
                var tatSet = db.TemplateAuditTrails.AsNoTracking();
                this._lastRefreshStamp = GetLatestTimeStamp();
                UpdateTemplateAuditTrailRows(tatSet);
            }
        }

        public ICommand FilterCmd
        {
            get
            {
                return _filterCmd ??
                       (_filterCmd = new RelayCommand(FilterCmdExecuted, FilterCmdCanExecute));
            }
        }

        private bool FilterCmdCanExecute(object obj)
        {
            return !string.IsNullOrEmpty(this.FilterValue1) || !string.IsNullOrEmpty(this.FilterValue2);
        }

        private void FilterCmdExecuted(object obj)
        {
            ViewController.WaitCursor();
            using (var context = DbHelper.GetDb())
            {
                // The filtered sequence is enumerated while this context is still open; a null
                // result leaves the list unchanged.
                UpdateTemplateAuditTrailRows(GetFilteredSet(context));
            }
            ViewController.UnWaitCursor();
        }

        /// <summary>
        /// Returns rows narrowed by filter 1 with filter 2 applied on top, or null when neither
        /// filter has both an index above 0 and a value. Example: Account ID = A1 and User = U1
        /// keeps rows with both; only User = U1 keeps rows with that user.
        /// </summary>
        private IEnumerable<TemplateAuditTrail> GetFilteredSet(RepeatBillingDB context)
        {
            IEnumerable<TemplateAuditTrail> q = null;
            // Rows with template number 0 are left out here, though ResetView loads them. Because
            // mstSet is typed IEnumerable, the QueryMethod Where calls run in memory over the rows
            // the database returns.
            IEnumerable<TemplateAuditTrail> mstSet = context.TemplateAuditTrails
                .Where(tat => tat.TEMPLATE_NUMBER > 0).AsNoTracking();

            if (FilterIdx1 > 0)
            {
                if (!String.IsNullOrEmpty(this.FilterValue1))
                {
                    q = FilterFieldsData[FilterIdx1].QueryMethod(context, FilterValue1, mstSet);
                    if (q != null)
                        mstSet = q;
                }
            }

            if (FilterIdx2 > 0)
            {
                if (!String.IsNullOrEmpty(this.FilterValue2))
                    q = FilterFieldsData[FilterIdx2].QueryMethod(context, FilterValue2, mstSet);

            }
            return q;
        }

        /// <summary>
        /// Rebuilds _AuditTrails in place from q. A non-empty account ref takes priority and keeps
        /// only that account's rows, whatever their template. Otherwise a template above 0 keeps
        /// only its rows, and with neither mode every row is kept.
        /// </summary>
        private void UpdateTemplateAuditTrailRows(IEnumerable<TemplateAuditTrail> q)
        {
            if (q == null)
                return;

            this._AuditTrails.Clear();
            foreach (var tm in q)
                if (string.IsNullOrEmpty(this._singleCustModeAccountRef))
                {
                    if (this._singleTemplate > 0)
                    {

                        if (tm.TEMPLATE_NUMBER == this._singleTemplate)
                        {
                            this._AuditTrails.Add(AuditTrailViewModel.View(tm));
                        }
                    }
                    else
                    {
                        this._AuditTrails.Add(AuditTrailViewModel.View(tm));
                    }
                }
                else
                {
                    if (tm.CUSTOMER_ACCOUNT == this._singleCustModeAccountRef)
                    {
                        this._AuditTrails.Add(AuditTrailViewModel.View(tm));
                    }

                }
            // The collection raises its own change events; only the count needs a manual
            // notification.
            OnPropertyChanged("AuditTrailCount");

        }

        public ICommand RefreshCmd
        {
            get { return _refreshCmd ?? (_refreshCmd = new RelayCommand(RefreshCmdExecuted, RefreshCmdCanExecute)); }
        }

        /// <summary>
        /// Reloads the rows from the database, and the next AuditTrailsView read builds a fresh view
        /// over them.
        /// </summary>
        private void RefreshCmdExecuted(object param)
        {
            // Detached first so the dropped view stops updating the cached sorts and position.
            if (this._AuditTrailsView != null) this._AuditTrailsView.CurrentChanged -= AuditTrailsViewOnCurrentChanged;
            ResetView();
            this._AuditTrailsView = null;
            OnPropertyChanged("AuditTrailsView");
            // Returns at once unless the notification has already rebuilt the view.
            ApplyGridSorting();
        }

        private bool RefreshCmdCanExecute(object param)
        {
            return true;
        }

        public ICommand ViewTemplateCmd
        {
            get
            {
                return _viewTemplateCmd ?? (_viewTemplateCmd =
                  new RelayCommand(
                      param => ViewTemplateCmdExecuted(),
                      param => ViewTemplateCmdCanExecute()));
            }
        }

        /// <summary>
        /// Enabled only when the view exists and has a current row.
        /// </summary>
        private bool ViewTemplateCmdCanExecute()
        {
            if (this._AuditTrailsView != null)
                return this._AuditTrailsView.CurrentItem != null;
            else
                return false;
        }

        private void ViewTemplateCmdExecuted()
        {
            try
            {
                // A failed cast or null here, or an error in the lookup below, lands in the catch
                // and shows the open-template message.
                TemplateAuditTrail tat = ((AuditTrailViewModel)this._AuditTrailsView.CurrentItem).templateAuditTrail;
                // A new context is opened for each view and kept in the field.
                this._contexttemplate = DbHelper.GetDb();

                // A template number with no matching template gives null, and the method returns
                // with no message.
                TemplateMst template = _contexttemplate.TemplateMsts.Find(tat.TEMPLATE_NUMBER);
                if (template == null)
                    return;

                // fetch lock
                using (IDbLock dblock = DbLock.GetLock(LockEntity.Template, template.TempNumber, EntityAction.Edit))
                {
                    // Any state other than Locked means the template could not be taken for edit;
                    // the lock object tells the user why.
                    if (dblock.LockState != LockState.Locked)
                    {
                        dblock.ShowUserMessage();
                        return;
                    }

                    TemplateReadOnlyViewModel vm = TemplateReadOnlyViewModel.EditTemplate(template);
                    ViewController.ViewTemplate(vm);
                    // Runs after ViewTemplate returns and before the lock is released at the end
                    // of the using block.
                    RefreshList();
                }
            }
            catch (Exception)
            {
                // display message - probably missing template
                Xceed.Wpf.Toolkit.MessageBox.Show("Could not open Template. It may have been deleted. \r\nPlease refresh and try again","Open Template");
                return;
            }
        }

        /// <summary>
        /// Warns when the template has any price update not yet applied to it.
        /// </summary>
        private void CheckForPriceUpdates(int tempNumber)
        {
            using (var db = DbHelper.GetDb())
            {
                if (db.PriceUpdates.Any(pu => pu.templatenumber == tempNumber && pu.updateappliedtotemplate == false))
                    Xceed.Wpf.Toolkit.MessageBox.Show("This Template has Price Updates pending which may be invalidated if detail rows are changed", "Template Edit", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
