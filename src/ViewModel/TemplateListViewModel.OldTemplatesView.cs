/*
 * Builds, caches and returns a WPF ListCollectionView over template master rows read from the
 * database. On first access, or whenever _templatesView is null, the getter opens a
 * RepeatBillingDB context and picks one fixed LINQ query from a nested decision tree over the
 * filter flags. It loads the result into an ObservableCollection in _templates and wraps it in its
 * default collection view. It then hooks the current-item handler, optionally adds an in-memory
 * date filter, and records a refresh timestamp. The flags must be set before the view is first
 * built, because a cached view is never re-queried; only the sort step runs on every read.
 */
using SOLVOVIO.Model;
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Data;

namespace SOLVOVIO.ViewModel
{
    partial class TemplateListViewModel : WorkspaceViewModel
    {
        #region Stuff
        /// <summary>
        /// Read-only property that exposes the cached template view. Callers get the same
        /// ListCollectionView instance on every read until _templatesView is cleared elsewhere, so
        /// bound controls keep their current item and their sorting between reads.
        /// </summary>
        public ListCollectionView OLDTemplatesView
        {
            // Each read costs one database round trip only when the cache is empty. Otherwise the
            // getter just reapplies grid sorting to the existing view and returns it. Reads
            // therefore stay cheap after the first, but a read does not pick up filter flags that
            // changed after the view was built.
            get
            {
                // Lazy-load guard. Querying, wiring the CurrentChanged handler, setting the filter
                // and taking the timestamp happen only here, once per non-null view. Because the
                // handler is attached only when a view is built, a repeated read of a cached view
                // never attaches it a second time.
                if (_templatesView == null)
                {
                    // The context lives only for this block and is disposed at the closing brace.
                    // Passing each query to the ObservableCollection constructor enumerates it
                    // immediately, so the SQL runs and every row is copied into memory while the
                    // connection is still open. AsNoTracking means the context keeps no
                    // change-tracking entries for these entities, so edits made to items in the
                    // view are not saved through this context.
                    using (RepeatBillingDB db = DbHelper.GetDb())
                    {if (bPORegistered)
                        {
                            // When bPORegistered is set, the query is built from optional terms,
                            // each added only when its flag is on. An empty or null
                            // _singleCustModeAccountRef spans all accounts; otherwise only rows
                            // whose AccountID equals it are kept. A flag turned on adds a term
                            // such as tm.Completed != _OutstandingOnly. With _OutstandingOnly
                            // true, that keeps rows whose Completed is not true, and the same
                            // pattern applies to Held and TERMINATED. POExpiredOnly adds
                            // PO_REQUIRED with PO_END_DATE before today, and ExcludeExpired adds
                            // PO_REQUIRED with PO_END_DATE on or after today. _heldOnly and
                            // _PORequiredOnly are consulted only when all other flags are off.
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef))
                                if (_OutstandingOnly == false)
                                    if (_ExcludeHeld == false)
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    if (_heldOnly == false)
                                                        if (_PORequiredOnly == false)
                                                            _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.AsNoTracking());
                                                        else
                                                            _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true).AsNoTracking());
                                                    else
                                                        if (_PORequiredOnly == false)
                                                            _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Held == true).AsNoTracking());
                                                        else
                                                            _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.Held == true).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    if (_heldOnly == false)
                                                        if (_PORequiredOnly == false)
                                                            _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                        else
                                                            _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                    else
                                                        if (_PORequiredOnly == false)
                                                            _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Held == true && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                        else
                                                            _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.Held == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.TERMINATED != _ExcludeTerminated).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= System.DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.TERMINATED != _ExcludeTerminated).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                    else
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Held != _ExcludeHeld).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.Held != _ExcludeHeld).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.TERMINATED != _ExcludeTerminated && tm.Held != _ExcludeHeld).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.TERMINATED != _ExcludeTerminated && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                else
                                    if (_ExcludeHeld == false)
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true & tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true & tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                    else
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                            else
                                if (_OutstandingOnly == false)
                                    if (_ExcludeHeld == false)
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.TERMINATED != _ExcludeTerminated).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                    else
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                else
                                    if (_ExcludeHeld == false)
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.TERMINATED != _ExcludeTerminated).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                    else
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today).AsNoTracking());
                        }
                        else
                        {
                            // When bPORegistered is false, each query here also requires
                            // PO_REQUIRED to be true and the whole PO period to lie inside the
                            // contract window. PO_START_DATE must be on or after
                            // _ContractDateFrom, and PO_END_DATE on or before _ContractDateTo. For
                            // example, a PO starting two days after _ContractDateFrom and ending
                            // one day before _ContractDateTo is kept. One that starts inside the
                            // window but ends a day after _ContractDateTo is dropped. The account,
                            // outstanding, held, terminated and expiry terms are then added as in
                            // the other branch. _heldOnly and _PORequiredOnly are not read in this
                            // branch.
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef))
                                if (_OutstandingOnly == false)
                                    if (_ExcludeHeld == false)
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                    else
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.TERMINATED != _ExcludeTerminated && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.TERMINATED != _ExcludeTerminated && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                else
                                    if (_ExcludeHeld == false)
                                    if (_ExcludeTerminated == false)
                                        if (POExpiredOnly == false)
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                    else
                                        if (POExpiredOnly == false)
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true & tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true & tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                else
                                    if (_ExcludeTerminated == false)
                                        if (POExpiredOnly == false)
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                    else
                                        if (POExpiredOnly == false)
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                            else
                                if (_OutstandingOnly == false)
                                if (_ExcludeHeld == false)
                                    if (_ExcludeTerminated == false)
                                        if (POExpiredOnly == false)
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                    else
                                        if (POExpiredOnly == false)
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                else
                                    if (_ExcludeTerminated == false)
                                        if (POExpiredOnly == false)
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                    else
                                        if (POExpiredOnly == false)
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (ExcludeExpired == false)
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                else
                                    if (_ExcludeHeld == false)
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                    else
                                        if (_ExcludeTerminated == false)
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                        else
                                            if (POExpiredOnly == false)
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                            else
                                                if (ExcludeExpired == false)
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                                                else
                                                    _templates = new ObservableCollection<TemplateMst>(db.TemplateMsts.Where(tm => tm.AccountID == _singleCustModeAccountRef && tm.Completed != _OutstandingOnly && tm.Held != _ExcludeHeld && tm.TERMINATED != _ExcludeTerminated && tm.PO_REQUIRED == true && tm.PO_END_DATE < DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today && tm.PO_REQUIRED == true && tm.PO_END_DATE <= _ContractDateTo && tm.PO_START_DATE >= _ContractDateFrom).AsNoTracking());
                        }
                        
                        // GetDefaultView returns the view that WPF shares among all bindings to
                        // this same collection instance. For an IList such as ObservableCollection
                        // that view is a ListCollectionView, which makes the cast hold. Since
                        // _templates is a new collection on each rebuild, the default view is also
                        // new, and it reflects later adds and removes on _templates automatically.
                        _templatesView = (ListCollectionView)CollectionViewSource.GetDefaultView(_templates);
                        // The handler is attached to the newly built view only, so it runs
                        // whenever the selected template changes in any control bound to this
                        // view. Because a rebuild creates a new view, the handler has to be
                        // attached again at this point for selection changes to keep being
                        // observed.
                        _templatesView.CurrentChanged += TemplatesViewOnCurrentChanged;
                        // The date filter is in-memory and optional. Rows have already come back
                        // from the database, and FilterDatesTemplate then hides items for which it
                        // returns false without removing them from _templates. It is applied only
                        // when bKPRegistered is set; otherwise every queried row stays visible.
                        if(bKPRegistered)
                        {
                            // The predicate is set through the TemplatesView property rather than
                            // the local _templatesView field. Assigning Filter on a collection
                            // view makes it re-evaluate every item at once, and it does so again
                            // whenever the view is refreshed.
                            TemplatesView.Filter = new Predicate<object>(FilterDatesTemplate);
                        }
                    }
                    // The timestamp is taken after the using block, once the query has finished
                    // and the context is disposed. It is updated only on a rebuild, so it stays
                    // with the moment this cached view's data was loaded rather than with later
                    // reads.
                    _lastRefreshStamp = GetLatestTimeStamp();
                }

                // This runs on every read, including cache hits, so the grid's sort order is
                // reapplied each time the property is accessed, even when no new data was loaded.
                ApplyGridSorting();
                // Returns the cached view. Callers must not assume that it reflects filter-flag
                // changes made after it was first built.
                return _templatesView;
            }
        }
#endregion
    }
}
