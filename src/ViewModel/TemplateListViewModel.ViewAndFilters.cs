/*
 * Handles sorting persistence, filtering and refresh for the template list's collection view.
 * TemplatesViewOnCurrentChanged saves the view's sort descriptions and current position into
 * _sorts and _currentPos. RefreshCmdExecuted discards the view and then calls ApplyGridSorting to
 * put those saved values back. The date filter and the text filter each assign
 * TemplatesView.Filter, so running one replaces the other. The status-flag setters clear
 * conflicting flags by writing their backing fields directly, and raise a change notification only
 * for themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using NLog;

namespace SOLVOVIO.ViewModel
{
    internal partial class TemplateListViewModel : WorkspaceViewModel
    {
        #region Fields

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly Random Rand = new Random(DateTime.Now.Millisecond);

        #endregion // Fields

        #region Properties

        /// <summary>
        /// We want to save the sort between refreshes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void TemplatesViewOnCurrentChanged(object sender, EventArgs eventArgs)
        {
            // Saved sorts are overwritten only when the view has some, so a view with no sorts
            // does not erase the last saved ones.
            if (_templatesView.SortDescriptions.Any())
                _sorts = _templatesView.SortDescriptions.ToList();
            // A CurrentPosition of -1 means there is no current item, so it is skipped to keep the
            // last real position.
            if (_templatesView.CurrentPosition > -1)
                _currentPos = _templatesView.CurrentPosition;
        }

        private void ApplyGridSorting()
        {
            if (_templatesView == null)
                return;

            if (_sorts != null)
            {
                // Cleared first so reapplying the saved sorts does not add them on top of whatever
                // sorts the view already has.
                _templatesView.SortDescriptions.Clear();
                foreach (var s in _sorts) //previous sorts
                {
                    _templatesView.SortDescriptions.Add(new SortDescription(s.PropertyName, s.Direction));
                }
            }

            // Any exception from moving to the saved position is swallowed, so a refresh still
            // finishes when that position does not fit the new list.
            try
            {
                _templatesView.MoveCurrentToPosition(_currentPos);
            }
            catch
            {
                //just catch in case exception moving pos
            }
        }

        #endregion

        #region Commands

        // Dates
        public ICommand DatesCmd => _DatesCmd ?? (_DatesCmd = new RelayCommand(param => DatesCmdExecuted(), param => DatesCmdCanExecute()));

        /// <summary>
        /// Shares DatesCmdCanExecute, which always returns true.
        /// </summary>
        public ICommand ClearDatesCmd => _clearDatesCmd ?? (_clearDatesCmd = new RelayCommand(param => ClearDatesCmdExecuted(), param => DatesCmdCanExecute()));

        private void ClearDatesCmdExecuted()
        {
            // Resets the range to four years either side of today. If today is 10 March of year Y,
            // the range runs from 10 March Y-4 to 10 March Y+4. The backing fields are set
            // directly, so the two notifications below are raised by hand.
            _ContractDateFrom = DateTime.Today.AddYears(-4);
            _ContractDateTo = DateTime.Today.AddYears(4);
            OnPropertyChanged("ContractDateFrom");
            OnPropertyChanged("ContractDateTo");

            RefreshList();
        }

        private void DatesCmdExecuted()
        {
            // Replaces any text filter currently on the view.
            TemplatesView.Filter = new Predicate<object>(FilterDatesTemplate);
        }

        private bool FilterDatesTemplate(object record)
        {
            // Items that are not TemplateMst are hidden.
            if (!(record is SOLVOVIO.Model.TemplateMst))
                return false;

            SOLVOVIO.Model.TemplateMst cust = (SOLVOVIO.Model.TemplateMst)record;

            return FilterDates(cust);
        }

        private bool DatesCmdCanExecute()
        {
            return true;
        }

        // Filter All
        public ICommand FilterCmd => _filterCmd ?? (_filterCmd = new RelayCommand(param => FilterCmdExecuted(), param => FilterCmdCanExecute()));

        // ClearFilter
        public ICommand ClearFilterCmd => _clearFilterCmd ?? (_clearFilterCmd = new RelayCommand(param => ClearFilterCmdExecuted(), param => FilterCmdCanExecute()));

        /// <summary>
        /// Each name is looked up by reflection on TemplateMst in FilterAllTemplateFields, so it
        /// must match a property name there exactly.
        /// </summary>
        private IEnumerable<string> TemplateSearchFields => _templateSearchFields ?? (_templateSearchFields = new string[] { "TempName", "NAME", "AccountID", "Frequency", "ADDRESS_1", "CONTACT_NAME" });

        private IEnumerable<string> TemplateRowSearchFields => _templateRowSearchFields ?? (_templateRowSearchFields = new string[] { "STOCK_CODE", "DESCRIPTION", "COMMENT_1", "COMMENT_2", "TEXT", "MODULE", "PRICEUPDATECODE" });

        public string TemplateSearchText
        {
            get { return _templateSearchText; }
            set
            {
                // Setting the text does not refilter; the filter only changes when FilterCmd runs.
                _templateSearchText = value;
                OnPropertyChanged("TemplateSearchText");
            }
        }

        private void ClearFilterCmdExecuted()
        {
            // A null filter shows every item.
            TemplatesView.Filter = null; // Don't apply a filter

            TemplateSearchText = "";
        }

        private void FilterCmdExecuted()
        {
            // The view evaluates the predicate when it is assigned. Text typed afterwards takes
            // effect only when the command runs again.
            TemplatesView.Filter = new Predicate<object>(FilterTemplate);
        }

        private bool FilterTemplate(object record)
        {
            if (!(record is SOLVOVIO.Model.TemplateMst))
                return false;

            SOLVOVIO.Model.TemplateMst temp = (SOLVOVIO.Model.TemplateMst)record;

            return FilterAllTemplateFields(temp);
        }

        private bool FilterDates(SOLVOVIO.Model.TemplateMst temp)
        {
            // Starts as true, so if the try block throws before assigning, the record is still
            // shown.
            bool del = true;

            try
            {
                // A record missing either PO date always passes the date filter.
                if (temp.PO_END_DATE == null || temp.PO_START_DATE == null)
                {
                    del = true;
                }
                else if (temp.PO_END_DATE >= _ContractDateFrom && temp.PO_END_DATE <= _ContractDateTo)
                {
                    del = true;
                }
                else
                {
                    del = false;
                }
            }
            catch
            {
                //just catch in case of null dates
            }

            return del;
        }

        public bool OutstandingOnly
        {
            get { return _OutstandingOnly; }
            set
            {
                _OutstandingOnly = value;
                // Turning this on clears held-only, exclude-held and exclude-terminated. Bound
                // controls for those flags are not notified of the change.
                if (_OutstandingOnly)
                {
                    _heldOnly = false;
                    _ExcludeHeld = false;
                    _ExcludeTerminated = false;
                }
                OnPropertyChanged("OutstandingOnly");
            }
        }

        public bool ExcludeHeld
        {
            get { return _ExcludeHeld; }
            set
            {
                _ExcludeHeld = value;
                // Excluding held items cannot be combined with held-only, so held-only is cleared.
                if (_ExcludeHeld)
                {
                    _heldOnly = false;
                }

                OnPropertyChanged("ExcludeHeld");
            }
        }

        public bool ExcludeExpired
        {
            get { return _ExcludeExpired; }
            set
            {
                _ExcludeExpired = value;
                // Excluding expired items cannot be combined with expired-only, so that flag is
                // cleared.
                if (_ExcludeExpired)
                {
                    _POExpiredOnly = false;
                }

                OnPropertyChanged("ExcludeExpired");
            }
        }

        public bool PORequiredOnly
        {
            get { return _PORequiredOnly; }
            set
            {
                _PORequiredOnly = value;
                OnPropertyChanged("PORequiredOnly");
            }
        }

        public bool HeldOnly
        {
            get { return _heldOnly; }
            set
            {
                _heldOnly = value;
                // Held-only clears exclude-held and outstanding-only. It does not clear
                // exclude-terminated, which OutstandingOnly does clear.
                if (_heldOnly)
                {
                    _ExcludeHeld = false;
                    _OutstandingOnly = false;
                }

                OnPropertyChanged("HeldOnly");
            }
        }

        public bool ExcludeTerminated
        {
            get { return _ExcludeTerminated; }
            set
            {
                _ExcludeTerminated = value;
                OnPropertyChanged("ExcludeTerminated");
            }
        }

        public bool POExpiredOnly
        {
            get { return _POExpiredOnly; }
            set
            {
                _POExpiredOnly = value;
                OnPropertyChanged("POExpiredOnly");
            }
        }

        private bool FilterAllTemplateFields(SOLVOVIO.Model.TemplateMst temp)
        {
            bool somethingDoesMatch = false;

            // A null search text matches nothing, so every template is hidden. An empty string
            // builds an empty pattern, which matches anything, so every template is shown.
            if (TemplateSearchText != null)
            {
                // Escaping makes the search literal: "a.b" matches only "a.b", not "axb". Combined
                // with IgnoreCase, this gives a case-insensitive substring search.
                string searchText = System.Text.RegularExpressions.Regex.Escape(TemplateSearchText);

                var filterMatches =
                    from field in TemplateSearchFields
                    where !String.IsNullOrEmpty(field)
                    let pi = temp.GetType().GetProperty(field)
                    let filterField = pi.GetValue(temp, null)
                    where filterField != null
                    select filterField.ToString() into fieldText
                    select System.Text.RegularExpressions.Regex.Match(fieldText, searchText, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Determines whether a property on the object contains a match for the user's
                // search text. If so, it's displayed, otherwise it's filtered-out of the view.
                foreach (var match in filterMatches)
                {
                    // The query is lazy, so breaking on the first success means the remaining
                    // properties are never read.
                    somethingDoesMatch = match.Success;

                    if (somethingDoesMatch)
                    {
                        break;
                    }
                }
            }

            return somethingDoesMatch;
        }

        private bool FilterCmdCanExecute()
        {
            return true;
        }
        #endregion


        #region Refresh

        // Refresh
        public ICommand RefreshCmd => _refreshCmd ?? (_refreshCmd = new RelayCommand(RefreshCmdExecuted, RefreshCmdCanExecute));

        private void RefreshCmdExecuted(object param)
        {
            // remove the Currentitem change handler
            if (_templatesView != null)
            {
                // The handler is removed from the old view before it is dropped, so that view no
                // longer updates _sorts or _currentPos.
                _templatesView.CurrentChanged -= TemplatesViewOnCurrentChanged;
            }

            _templates = null;
            _templatesView = null;
            // The notification is raised after both fields are nulled, so anything reading
            // TemplatesView in response sees the cleared state.
            OnPropertyChanged("TemplatesView");

            // If _templatesView is still null at this point, ApplyGridSorting returns without
            // doing anything.
            ApplyGridSorting();
        }

        private bool RefreshCmdCanExecute(object param)
        {
            return true;
        }
        #endregion // Refresh
    }
}
