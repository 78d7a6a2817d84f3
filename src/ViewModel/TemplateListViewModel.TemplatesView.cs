/*
 * Builds the list of billing templates that the UI binds to, as a WPF ListCollectionView over rows
 * read from the database. Each read first derives a contract window from ContractDateFrom and
 * ContractDateTo, widened by a day on each side, or from now to two months ahead if those dates
 * cannot be shifted. Only while no view exists does it open a context and load rows.
 * bKPRegistered, the single-customer account reference and seven boolean fields (_OutstandingOnly,
 * _heldOnly, _POExpiredOnly, _PORequiredOnly, _ExcludeExpired, _ExcludeHeld, _ExcludeTerminated)
 * decide which query fills _templates. That collection is then wrapped in its default view,
 * CurrentChanged is hooked and a timestamp is stored, and every read ends by calling
 * ApplyGridSorting.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using NLog;
using SOLVOVIO.Model;
using System.Data.Entity;
using System;

namespace SOLVOVIO.ViewModel
{
    partial class TemplateListViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Returns the view over the billing templates to 
        /// display in the UI.
        /// </summary>
        public ListCollectionView TemplatesView
        {
            // The getter works out the window dates on every read, but they only reach a query
            // while the view is being built for the first time. After that, each read returns the
            // stored view and the dates computed here go unused.
            get
            {
                System.DateTime ThisContractStartDate = System.DateTime.Now;
                System.DateTime ThisContractEndDate = System.DateTime.Now.AddMonths(2);
                // Both shifts share one try, so a throw from either of them sends both bounds to
                // the fallback pair. A valid start is never paired with a fallback end.
                try
                {
                    // The window is one day wider than the contract on each side, and the queries
                    // compare against it with strict > and <. For end dates with no time part,
                    // this keeps the contract's own first and last days. With ContractDateFrom on
                    // day 10 and ContractDateTo on day 20, the bounds become day 9 and day 21. End
                    // dates from day 10 through day 20 pass, and day 9 and day 21 fail.
                    ThisContractStartDate = ContractDateFrom.AddDays(-1);
                    // If this shift throws after the start has already been moved, the catch below
                    // overwrites the start as well. The window therefore never mixes a
                    // contract-based start with a fallback end.
                    ThisContractEndDate = ContractDateTo.AddDays(1);
                }
                catch
                {
                    // This fallback is used when a shift throws, for instance AddDays(-1) on
                    // DateTime.MinValue or AddDays(1) on DateTime.MaxValue. The start then keeps
                    // the current time of day. With now at 14:00 on day 15, an end date of day 15
                    // at midnight is not after the start and fails, while day 16 passes. End dates
                    // up to just before the same time two months ahead pass.
                    ThisContractStartDate = System.DateTime.Now;
                    ThisContractEndDate = System.DateTime.Now.AddMonths(2);
                }
                string FilterTmString;
                FilterTmString = "tm => tm.tempnumber > 0";

                //only show singleCustversion if set
                if (!string.IsNullOrEmpty(_singleCustModeAccountRef))
                {
                    FilterTmString += " && tm.AccountID == _singleCustModeAccountRef ";
                }
                
                if (_ExcludeHeld)
                {
                    FilterTmString += " && tm.Held != _ExcludeHeld ";
                }
                if (_ExcludeTerminated)
                {
                    FilterTmString += " && tm.Terminated != _ExcludeTerminated ";
                }
                if (_heldOnly)
                {
                    FilterTmString += " && tm.Held != _heldOnly ";
                }
                if (_ExcludeExpired)
                {
                    FilterTmString += "  && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today ";
                }
                if (_POExpiredOnly)
                {
                    FilterTmString += "  && tm.PO_REQUIRED == true && tm.PO_END_DATE <= DateTime.Today ";
                }
                if (_PORequiredOnly)
                {
                    FilterTmString += "  && tm.PO_REQUIRED == true  ";
                };

                // Rows are loaded only while no view exists. While _templatesView stays set,
                // changing the flag fields, the account reference or the contract dates afterwards
                // does not change what this getter returns.
                if (_templatesView == null)
                {
                    // The context lives only for this block. Each ObservableCollection constructor
                    // below enumerates its query at once, so all rows are read while the context
                    // is still open. AsNoTracking keeps those rows out of the context's change
                    // tracking, so edits made to them later are not tied to this context.
                    using (RepeatBillingDB db = DbHelper.GetDb())
                    {
                        // When bKPRegistered is set, every query in this branch compares
                        // PO_END_DATE with ThisContractStartDate. The list loaded first (window or
                        // no end date) remains the result for any mix of flags that no block
                        // matches; _OutstandingOnly together with _ExcludeTerminated, for example,
                        // matches none. The blocks are separate ifs, not an else-if chain, so each
                        // block whose test matches runs its query, and the last one to run sets
                        // _templates.
                        if (bKPRegistered)
                        {
                            //limit to contract dates
                            _templates = new ObservableCollection<TemplateMst>
                            (from tm in db.TemplateMsts.AsNoTracking()
                             where tm.PO_END_DATE > ThisContractStartDate && tm.PO_END_DATE < ThisContractEndDate || tm.PO_END_DATE == null
                             select tm);
                            //kp&all
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef) 
                                && !_OutstandingOnly
                                && !_heldOnly 
                                && !_POExpiredOnly 
                                && !_PORequiredOnly 
                                && !_ExcludeExpired 
                                && !_ExcludeHeld 
                                && !_ExcludeTerminated)

                            {
                                // This block applies when no account reference and no flag is set.
                                // && binds tighter than ||, so the condition reads as "after start
                                // and before end" or "no end date". With bounds day 9 and day 21,
                                // an end date of day 12 passes and day 25 fails. A template with
                                // no PO end date passes whatever the window.
                                _templates = new ObservableCollection<TemplateMst>
                               (from tm in db.TemplateMsts.AsNoTracking()
                                where tm.PO_END_DATE > ThisContractStartDate && tm.PO_END_DATE < ThisContractEndDate || tm.PO_END_DATE == null
                                select tm);
                            }  
                            //kp+singlbuttonmode
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // In single-customer mode with no other flag, the parentheses make
                                // the account test apply to both date alternatives. Without them,
                                // && binding tighter than || would let a template from any account
                                // through whenever its PO end date is null. With the parentheses,
                                // a null end date counts only for the chosen account.
                                _templates = new ObservableCollection<TemplateMst>
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && ( tm.PO_END_DATE > ThisContractStartDate 
                                  && tm.PO_END_DATE < ThisContractEndDate 
                                  || tm.PO_END_DATE == null)
                                 select tm);
                            }
                            //kp&outstanding
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)

                            {
                                // Outstanding means not held, not terminated and not completed,
                                // and all three tests must hold along with the window-or-null date
                                // test. A template that is held but otherwise current is dropped.
                                // A template with no PO end date is kept when the three status
                                // tests pass.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false
                                    && tm.TERMINATED == false
                                    && tm.Completed == false

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }

                            //kp&heldOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && _heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Only held templates are listed, with an end date inside the
                                // window or no end date at all. With bounds day 9 and day 21, a
                                // held template ending on day 30 is dropped, while a held one with
                                // a null end date is kept.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == true

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }

                            //&POExpiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && _POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // A template counts as expired when its PO end date is on or
                                // before today, so a PO ending today appears here and not under
                                // the exclude-expired filter. Both contract bounds apply. With a
                                // start bound of day 9 and today as day 15, end dates from day 10
                                // through day 15 pass. A null end date never satisfies <= or >,
                                // so templates with no PO end date are left out.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.PO_END_DATE > ThisContractStartDate                                    
                                  && tm.PO_END_DATE < ThisContractEndDate
                                 select tm));
                            }

                            //&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && _PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // PO-required templates pass here with an end date inside the
                                // window or with no end date. A PO-required template whose end
                                // date is null therefore still appears, because only the null
                                // alternative lets it through.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && (tm.PO_END_DATE > ThisContractStartDate
                                  && tm.PO_END_DATE < ThisContractEndDate
                                  || tm.PO_END_DATE == null)
                                 select tm));
                            }

                            //&ExcludeExpired
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && _ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Only the window start applies here, next to the after-today
                                // test; there is no upper bound. With start day 9, today day 15
                                // and ContractDateTo day 20, end dates from day 16 onward pass,
                                // day 40 included. Day 15 fails because it is not after today, and
                                // a null end date fails both > tests.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE > DateTime.Today
                                  && tm.PO_END_DATE > ThisContractStartDate                                 
                                 select tm));
                            }

                            //&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && _ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Templates that are not held pass, with an end date inside the
                                // window or none at all. The Held test uses equality with false,
                                // so held templates are removed and nothing else about the status
                                // is checked.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }                            

                            //& ExcludeTerminated
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                    && !_OutstandingOnly
                                    && !_heldOnly
                                    && !_POExpiredOnly
                                    && !_PORequiredOnly
                                    && !_ExcludeExpired
                                    && !_ExcludeHeld
                                    && _ExcludeTerminated)
                            {
                                // Templates whose TERMINATED column is false pass, with an end
                                // date inside the window or none. This is the same column the
                                // outstanding filters test, and held or completed templates stay
                                // in the list.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.TERMINATED == false

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null
                                    || tm.PO_END_DATE == null
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }

                            //singlecust&OutstandingOnly filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && _OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)

                            {
                                // For the account, outstanding templates must also have an end
                                // date on or before today. A null end date fails that <= test, so
                                // the null alternative inside the parentheses cannot admit
                                // anything here. With bounds day 9 and day 21 and today day 15,
                                // only end dates day 10 through day 15 pass.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&heldOnly
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // The account's held templates pass only with an end date on or
                                // before today that lies inside the window. A held template with
                                // no end date, or one ending after today, is dropped because it
                                // fails the <= test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == true
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&POExpiredOnly 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates whose end date is on or
                                // before today and inside both contract bounds are listed, as in
                                // the all-customer expired block.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                    && tm.PO_REQUIRED == true
                                    && tm.PO_END_DATE <= DateTime.Today
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&PORequiredOnly 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Unlike the all-customer PO-required filter, this one also
                                // requires the end date to be on or before today. Only the
                                // account's PO-required templates whose end date is today or
                                // earlier, and still inside the window, are listed. Today day 15
                                // with bounds day 9 and day 21 gives end dates day 10 to day 15.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                    && tm.PO_REQUIRED == true
                                    && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&ExcludeExpired 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates pass with an end date
                                // after today and after the window start, with no upper bound.
                                // With today day 15 and start day 9, an end date of day 60 passes,
                                // day 15 fails, and a null end date fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                    && tm.PO_REQUIRED == true
                                  //exclude expired
                                  && tm.PO_END_DATE > DateTime.Today

                                    && tm.PO_END_DATE > ThisContractStartDate
                                 select tm));
                            }
                            //singlecust&ExcludeHeld 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, a template passes when it is not held and its
                                // end date is on or before today inside the window. A template
                                // that is not held but has an end date after today, or no end
                                // date, is therefore not listed in this mode.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&ExcludeTerminated 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // For the account, a template passes when TERMINATED is false and
                                // its end date is on or before today inside the window. With
                                // bounds day 9 and day 21 and today day 15, a live template ending
                                // on day 18 is dropped.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.TERMINATED == false
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }

                            //singlecust&PORequiredOnly filter by single customer                           
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This test matches the same flags as an earlier single-customer
                                // PO-required block. Because it runs later, its query sets the
                                // list for this combination: the account's PO-required templates
                                // with an end date up to today inside the window.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&OutstandingOnly&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && _PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Outstanding and PO-required together: not held, not terminated,
                                // not completed, PO required, and end date on or before today
                                // inside the window. A null end date fails the <= test, so every
                                // template listed has a PO end date.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&heldOnly&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Held, PO-required templates pass with an end date on or before
                                // today inside the window. The null alternative cannot take
                                // effect, because a null end date has already failed the <= test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == true
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&POExpiredOnly&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // With both the expired and the required flags set, the result is
                                // PO-required templates whose end date is today or earlier and
                                // inside the window. That is the same set the expired flag gives
                                // alone. With today day 15 and start day 9, end dates day 10 to
                                // day 15 pass.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()                                 
                                  where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&PORequiredOnly&ExcludeExpired
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO required and not expired: the end date must be after today
                                // and after the window start, with no upper bound. This matches
                                // the exclude-expired flag on its own. With today day 15, an end
                                // date of day 16 or any later day passes.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  //exclude expired
                                  && tm.PO_END_DATE > DateTime.Today

                                    && tm.PO_END_DATE > ThisContractStartDate
                                 select tm));
                            }
                            //&PORequiredOnly&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required templates that are not held pass when their end date
                                // is on or before today inside the window. A later block with the
                                // same flags runs the same filter again and sets the final list.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.Held == false
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&PORequiredOnly&ExcludeTerminated
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // PO-required templates whose TERMINATED column is false pass with
                                // an end date on or before today inside the window. A PO-required,
                                // not-terminated template ending after today is dropped.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.TERMINATED == false   
                                 && tm.PO_REQUIRED == true                                
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }

                            //singlecust&OutstandingOnly&PORequiredOnly filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && _OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account: outstanding (not held, not terminated, not
                                // completed), PO required, and end date on or before today inside
                                // the window. All five tests and the account must match. With
                                // today day 15, bounds day 9 and day 21, end dates day 10 to day
                                // 15.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&heldOnly&PORequiredOnly filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, held PO-required templates pass with an end
                                // date on or before today inside the window. A null end date fails
                                // the <= test and so is not listed.
                                _templates = new ObservableCollection<TemplateMst>(
                                    (from tm in db.TemplateMsts.AsNoTracking()
                                     where tm.AccountID == _singleCustModeAccountRef
                                     && tm.Held == true
                                     && tm.PO_REQUIRED == true
                                     && tm.PO_END_DATE <= DateTime.Today

                                        && (tm.PO_END_DATE > ThisContractStartDate
                                        && tm.PO_END_DATE < ThisContractEndDate
                                        || tm.PO_END_DATE == null)

                                     select tm));
                            }
                            //singlecust&POExpiredOnly&PORequiredOnly filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates pass with an end date on
                                // or before today and inside the window. This is the same set the
                                // expired flag gives alone for one account.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                     && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&PORequiredOnly&ExcludeExpired filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates pass with an end date
                                // after today and after the window start; there is no upper window
                                // bound. With start day 9 and today day 15, end dates from day 16
                                // onward pass, including ones past ContractDateTo.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                    where tm.AccountID == _singleCustModeAccountRef
                                    && tm.PO_REQUIRED == true
                                   //exclude expired
                                   && tm.PO_END_DATE > DateTime.Today

                                    && tm.PO_END_DATE > ThisContractStartDate
                                 select tm));
                            }
                            //singlecust&PORequiredOnly&ExcludeHeld filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates that are not held pass
                                // with an end date on or before today inside the window. With
                                // bounds day 9 and day 21 and today day 15, an end date of day 20
                                // is dropped because it is after today.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE <= DateTime.Today
                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&PORequiredOnly&ExcludeTerminated filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // For the account, PO-required templates whose TERMINATED column
                                // is false pass when their end date is on or before today inside
                                // the window. Every template listed here has a non-null PO end
                                // date.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.TERMINATED == false
                                  && tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&heldOnly 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This test matches the same flags as the earlier single-customer
                                // held block, and a later one repeats it again. The list keeps the
                                // account's held templates with an end date on or before today
                                // inside the window; null end dates fail the <= test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.Held == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&OutstandingOnly&heldOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && _heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false
                                 && tm.Held == true
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&heldOnly&POExpiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Held and expired together: PO-required, held templates with an
                                // end date on or before today inside the window. With today day 15
                                // and bounds day 9 and day 21, a held template ending on day 12
                                // passes and one ending on day 17 fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.Held == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&heldOnly&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block sets the list for held plus PO-required. It
                                // keeps held, PO-required templates with an end date on or before
                                // today strictly inside the window, and has no null alternative. A
                                // template with no end date is therefore dropped here.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.Held == true
                                 && tm.PO_END_DATE <= DateTime.Today
                                 && tm.PO_END_DATE > ThisContractStartDate
                                 && tm.PO_END_DATE < ThisContractEndDate
                                 select tm));
                            }
                            //&heldOnly&ExcludeExpired
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Held templates that are PO-required and not expired pass. Unlike
                                // the all-customer exclude-expired filter, both window bounds
                                // apply here. With today day 15 and bounds day 9 and day 21, end
                                // dates day 16 to day 20 pass, and day 25 fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 && tm.Held == true
                                 && tm.PO_END_DATE > ThisContractStartDate
                                 && tm.PO_END_DATE < ThisContractEndDate
                                 select tm));
                            }
                            //&heldOnly&ExcludeTerminated
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // Held templates whose TERMINATED column is false pass with an end
                                // date on or before today strictly inside the window. With no null
                                // alternative, a held template with no end date is dropped.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.TERMINATED == false
                                 && tm.Held == true
                                 && tm.PO_END_DATE <= DateTime.Today
                                 && tm.PO_END_DATE > ThisContractStartDate
                                 && tm.PO_END_DATE < ThisContractEndDate
                                 select tm));
                            }
                            //singlecust&ExcludeHeld 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, a template passes when it is not held and its
                                // end date is on or before today inside the window. With today day
                                // 15, a not-held template ending on day 16 is not listed.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&OutstandingOnly&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && _ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Outstanding with the exclude-held flag: not held, not
                                // terminated, not completed, and end date on or before today
                                // inside the window. The date test is stricter than plain
                                // outstanding, which also keeps end dates after today and null end
                                // dates.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&POExpiredOnly&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required templates that are not held pass with an end date on
                                // or before today inside the window. A template that is held, or
                                // that ends after today, is dropped.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.Held == false
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&PORequiredOnly&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block sets the list for PO-required plus
                                // exclude-held. It keeps PO-required, not-held templates with an
                                // end date on or before today inside the window. A PO-required
                                // template ending on day 18, with today day 15, is dropped.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.Held == false
                                 && tm.PO_END_DATE <= DateTime.Today
                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&ExcludeExpired&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required, not-held templates pass with an end date after
                                // today and inside the window. A null end date fails the > today
                                // test, so the null alternative never admits one. With today day
                                // 15 and bounds day 9 and day 21, end dates day 16 to day 20 pass.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 && tm.Held == false

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //&ExcludeHeld&ExcludeTerminated
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // Templates that are neither terminated nor held pass when their
                                // end date is on or before today inside the window. With today day
                                // 15 and start day 9, end dates day 10 to day 15 pass, and any
                                // template with a null end date is dropped.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.TERMINATED == false
                                  && tm.Held == false
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&heldOnly filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This is the last block in this branch testing the
                                // single-customer held flags alone, so its query decides that
                                // case. It keeps the account's held templates with an end date on
                                // or before today inside the window.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.Held == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&OutstandingOnly&heldOnly
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && _heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.Held == false
                                  && tm.TERMINATED == false
                                  && tm.Completed == false
                                  && tm.Held == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&heldOnly&POExpiredOnly
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, held PO-required templates pass with an end
                                // date on or before today inside the window. With today day 15, a
                                // held template ending on day 14 passes and one ending on day 16
                                // fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.Held == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&heldOnly&PORequiredOnly
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block decides the single-customer held plus
                                // PO-required case. It keeps the account's held PO-required
                                // templates with an end date on or before today inside the window.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.Held == true
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&heldOnly&ExcludeExpired
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, held PO-required templates pass with an end
                                // date after today and inside the window. A null end date fails
                                // the > today test. With bounds day 9 and day 21 and today day 15,
                                // end dates day 16 to day 20 pass.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 && tm.Held == true

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&heldOnly&ExcludeTerminated
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // For the account, held templates whose TERMINATED column is false
                                // pass with an end date on or before today inside the window. A
                                // held template with no end date is dropped, because it fails the
                                // <= test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.TERMINATED == false
                                 && tm.Held == true
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&ExcludeHeld filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This is the last block in this branch testing the
                                // single-customer exclude-held flags alone, so its query decides
                                // that case. It keeps the account's not-held templates with an end
                                // date on or before today inside the window.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&OutstandingOnly&ExcludeHeld
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && _ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // For the account: not held, not terminated, not completed, and an
                                // end date on or before today inside the window. With today day 15
                                // and bounds day 9 and day 21, an outstanding template ending on
                                // day 19 is dropped.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.Held == false
                                  && tm.TERMINATED == false
                                  && tm.Completed == false
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&POExpiredOnly&ExcludeHeld
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required, not-held templates pass with an
                                // end date on or before today inside the window. Every template
                                // listed has a PO end date, since null fails the <= test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.Held == false
                                  && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&PORequiredOnly&ExcludeHeld
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block decides the single-customer PO-required plus
                                // exclude-held case. It keeps the account's PO-required, not-held
                                // templates with an end date on or before today inside the window.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.Held == false
                                 && tm.PO_END_DATE <= DateTime.Today

                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                            //singlecust&ExcludeExpired&ExcludeHeld
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates that are not held pass
                                // with an end date after today inside the contract window.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 && tm.Held == false
                                 && (tm.PO_END_DATE > ThisContractStartDate && tm.PO_END_DATE < ThisContractEndDate || tm.PO_END_DATE == null)
                                 select tm));
                            }
                            //singlecust&ExcludeHeld&ExcludeTerminated
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // For the account, templates that are neither terminated nor held
                                // pass with an end date on or before today inside the window. With
                                // today day 15, start day 9 and end bound day 21, end dates day 10
                                // to day 15 pass.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.TERMINATED == false
                                 && tm.Held == false

                                    && tm.PO_END_DATE <= DateTime.Today
                                    && (tm.PO_END_DATE > ThisContractStartDate
                                    && tm.PO_END_DATE < ThisContractEndDate
                                    || tm.PO_END_DATE == null)

                                 select tm));
                            }
                        }
                        else
                        {
                            //dont limit to contract dates
                            _templates = new ObservableCollection<TemplateMst>
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 select tm);
                            //kp&all
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // With the licence mode off, no contract window is applied
                                // anywhere below. When none of these flag combinations matches,
                                // the unfiltered list loaded at the start of this branch stays as
                                // the list.
                                _templates = new ObservableCollection<TemplateMst>
                                    (from tm in db.TemplateMsts.AsNoTracking()
                                     select tm);
                            }
                            //kp+singlebuttonmode
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // No window and no date test apply here, so every template of the
                                // account is listed whatever its PO end date. For a mix of flags
                                // that no block in this branch matches, such as an account
                                // reference with _ExcludeExpired and _ExcludeTerminated, the list
                                // stays as every template of every account.
                                _templates = new ObservableCollection<TemplateMst>
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 select tm);
                            }
                            //kp&outstanding
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)

                            {
                                // Outstanding without the contract window: not held, not
                                // terminated and not completed, with no date test at all. A
                                // template ending long before today still appears if those three
                                // status tests pass.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false
                                    && tm.TERMINATED == false
                                    && tm.Completed == false

                                 select tm));
                            }

                            //kp&heldOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && _heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Only held templates are listed, with no date test. A held
                                // template with any PO end date, or none, appears.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == true

                                 select tm));
                            }

                            //&POExpiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && _POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // PO-required templates pass when their end date is on or before
                                // today. A null end date fails the <= test. With today day 15, end
                                // dates day 15 and earlier pass with no lower limit.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                 select tm));
                            }

                            //&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && _PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Every PO-required template is listed, whatever its end date,
                                // including templates with no end date.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true

                                 select tm));
                            }

                            //&ExcludeExpired
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && _ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // The single & here still combines the two bool tests so that both
                                // must hold: PO required and end date after today. With today day
                                // 15, an end date of day 16 passes, and day 15 or a null end date
                                // fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  & tm.PO_END_DATE > DateTime.Today

                                 select tm));
                            }

                            //&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && !_OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && _ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Every template that is not held is listed, with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false

                                 select tm));
                            }

                            //& ExcludeTerminated
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                    && !_OutstandingOnly
                                    && !_heldOnly
                                    && !_POExpiredOnly
                                    && !_PORequiredOnly
                                    && !_ExcludeExpired
                                    && !_ExcludeHeld
                                    && _ExcludeTerminated)
                            {
                                // Every template whose TERMINATED column is false is listed, with
                                // no date test. Held and completed templates are included.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.TERMINATED == false

                                 select tm));
                            }

                            //singlecust&OutstandingOnly filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && _OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)

                            {
                                // For the account: not held, not terminated, not completed. There
                                // is no date test, so unlike the same flags with bKPRegistered
                                // set, templates ending after today and templates with no end date
                                // are included.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false

                                 select tm));
                            }
                            //singlecust&heldOnly filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Every held template of the account is listed, with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == true

                                 select tm));
                            }
                            //singlecust&POExpiredOnly filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates pass with an end date on
                                // or before today. With today day 15, day 3 passes and day 16
                                // fails, and a null end date fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                 select tm));
                            }
                            //singlecust&PORequiredOnly filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Every PO-required template of the account is listed, with no
                                // date test. A later block with the same flags runs the same query
                                // again.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true

                                 select tm));
                            }
                            //singlecust&ExcludeExpired filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates pass with an end date
                                // after today. With today day 15, an end date of day 16 or later
                                // passes, and day 15 or a null end date fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 select tm));
                            }
                            //singlecust&ExcludeHeld filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Every not-held template of the account is listed, with no date
                                // test. Later blocks with the same flags repeat this query.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false

                                 select tm));
                            }
                            //singlecust&ExcludeTerminated filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // Every template of the account whose TERMINATED column is false
                                // is listed, with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.TERMINATED == false

                                 select tm));
                            }
                            //singlecust&PORequiredOnly 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block decides the single-customer PO-required case
                                // when bKPRegistered is off. It keeps every PO-required template
                                // of the account.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true

                                 select tm));
                            }

                            //&OutstandingOnly&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && _PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)

                            {
                                // Outstanding and PO required, with no date test: not held, not
                                // terminated, not completed and PO required. All four tests must
                                // hold.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false
                                  && tm.TERMINATED == false
                                  && tm.Completed == false
                                  && tm.PO_REQUIRED == true

                                 select tm));
                            }
                            //&heldOnly&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Held, PO-required templates are listed with no date test. A
                                // later block with the same flags decides the final list with the
                                // same filter.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == true
                                 && tm.PO_REQUIRED == true

                                 select tm));
                            }
                            //&POExpiredOnly&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required templates pass with an end date on or before today.
                                // This gives the same set as the expired flag on its own in this
                                // branch.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                 select tm));
                            }
                            //&PORequiredOnly&ExcludeExpired
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required templates pass with an end date after today. This
                                // gives the same set as the exclude-expired flag on its own in
                                // this branch.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today

                                 select tm));
                            }
                            //&PORequiredOnly&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required templates that are not held are listed, with no date
                                // test. A later block with the same flags repeats this query.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.Held == false

                                 select tm));
                            }
                            //&PORequiredOnly&ExcludeTerminated
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // PO-required templates whose TERMINATED column is false are
                                // listed, with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.TERMINATED == false
                                  && tm.PO_REQUIRED == true

                                 select tm));
                            }

                            //singlecust&OutstandingOnly&PORequiredOnly filter by single customer                                 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && _OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account: not held, not terminated, not completed and PO
                                // required, with no date test. A template ending before or after
                                // today appears alike.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false
                                 && tm.PO_REQUIRED == true

                                 select tm));
                            }
                            //singlecust&heldOnly&PORequiredOnly filter by single customer                                  
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, held PO-required templates are listed with no
                                // date test. A later block with the same flags runs the same
                                // query.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == true
                                 && tm.PO_REQUIRED == true

                                 select tm));
                            }
                            //singlecust&POExpiredOnly&PORequiredOnly filter by single customer                              
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates pass with an end date on
                                // or before today. A null end date fails the <= test, so those
                                // templates are not listed.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today

                                 select tm));
                            }
                            //singlecust&PORequiredOnly&ExcludeExpired filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates pass with an end date
                                // after today. With today day 15, day 16 passes and day 15 fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today

                                 select tm));
                            }
                            //singlecust&PORequiredOnly&ExcludeHeld filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required templates that are not held are
                                // listed, with no date test. A later block with the same flags
                                // repeats the filter.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false
                                 && tm.PO_REQUIRED == true

                                 select tm));
                            }
                            //singlecust&PORequiredOnly&ExcludeTerminated filter by single customer 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // For the account, PO-required templates whose TERMINATED column
                                // is false are listed, with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.TERMINATED == false
                                  && tm.PO_REQUIRED == true

                                 select tm));
                            }
                            //singlecust&heldOnly 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Every held template of the account is listed, with no date test.
                                // A later block with the same flags runs this query again.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.Held == true

                                 select tm));
                            }
                            //&OutstandingOnly&heldOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && _heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false
                                 && tm.Held == true

                                 select tm));
                            }
                            //&heldOnly&POExpiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required held templates pass with an end date on or before
                                // today. With today day 15, a held PO-required template ending on
                                // day 14 passes and one ending on day 20 fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.Held == true

                                 select tm));
                            }
                            //&heldOnly&PORequiredOnly
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block decides the held plus PO-required case when
                                // bKPRegistered is off. It keeps every held, PO-required template
                                // with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.Held == true

                                 select tm));
                            }
                            //&heldOnly&ExcludeExpired
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Held templates that are PO-required pass with an end date after
                                // today. With today day 15, end dates day 16 and later pass, and a
                                // null end date fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 && tm.Held == true

                                 select tm));
                            }
                            //&heldOnly&ExcludeTerminated
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // Held templates whose TERMINATED column is false are listed, with
                                // no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.TERMINATED == false
                                 && tm.Held == true

                                 select tm));
                            }
                            //singlecust&ExcludeHeld 
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // Every not-held template of the account is listed, with no date
                                // test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false

                                 select tm));
                            }
                            //&OutstandingOnly&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && _ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // Outstanding with the exclude-held flag: not held, not
                                // terminated, not completed, with no date test. Outstanding
                                // already requires not held, so this matches outstanding alone in
                                // this branch.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.Held == false
                                 && tm.TERMINATED == false
                                 && tm.Completed == false

                                 select tm));
                            }
                            //&POExpiredOnly&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required templates that are not held pass with an end date on
                                // or before today. A null end date fails the <= test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.Held == false

                                 select tm));
                            }
                            //&PORequiredOnly&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block decides the PO-required plus exclude-held case
                                // when bKPRegistered is off. It keeps every PO-required, not-held
                                // template with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.Held == false

                                 select tm));
                            }
                            //&ExcludeExpired&ExcludeHeld
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // PO-required, not-held templates pass with an end date after
                                // today. With today day 15, an end date of day 30 passes and day
                                // 15 fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 && tm.Held == false

                                 select tm));
                            }
                            //&ExcludeHeld&ExcludeTerminated
                            if (string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // Templates that are neither terminated nor held are listed, with
                                // no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.TERMINATED == false
                                  && tm.Held == false

                                 select tm));
                            }
                            //singlecust&heldOnly filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This is the last block testing the single-customer held flags
                                // alone in this branch, so its query decides that case: every held
                                // template of the account.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.Held == true

                                 select tm));
                            }
                            //singlecust&OutstandingOnly&heldOnly
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && _heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && !_ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.Held == false
                                  && tm.TERMINATED == false
                                  && tm.Completed == false
                                  && tm.Held == true

                                 select tm));
                            }
                            //singlecust&heldOnly&POExpiredOnly
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, held PO-required templates pass with an end
                                // date on or before today. With today day 15, day 15 passes and
                                // day 16 fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.Held == true

                                 select tm));
                            }
                            //singlecust&heldOnly&PORequiredOnly
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block decides the single-customer held plus
                                // PO-required case when bKPRegistered is off. It keeps every held
                                // PO-required template of the account.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.Held == true

                                 select tm));
                            }
                            //singlecust&heldOnly&ExcludeExpired
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && !_ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, held PO-required templates pass with an end
                                // date after today. A null end date fails the > test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 && tm.Held == true

                                 select tm));
                            }
                            //singlecust&heldOnly&ExcludeTerminated
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && _heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && !_ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // For the account, held templates whose TERMINATED column is false
                                // are listed, with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.TERMINATED == false
                                 && tm.Held == true

                                 select tm));
                            }
                            //singlecust&ExcludeHeld filter by single customer
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This is the last block testing the single-customer exclude-held
                                // flags alone in this branch, so its query decides that case:
                                // every not-held template of the account.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.Held == false

                                 select tm));
                            }
                            //singlecust&OutstandingOnly&ExcludeHeld
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                && _OutstandingOnly
                                && !_heldOnly
                                && !_POExpiredOnly
                                && !_PORequiredOnly
                                && !_ExcludeExpired
                                && _ExcludeHeld
                                && !_ExcludeTerminated)
                            {
                                // For the account: not held, not terminated and not completed,
                                // with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.Held == false
                                  && tm.TERMINATED == false
                                  && tm.Completed == false

                                 select tm));
                            }
                            //singlecust&POExpiredOnly&ExcludeHeld
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && _POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required, not-held templates pass with an
                                // end date on or before today. With today day 15, day 10 passes
                                // and day 20 fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                  && tm.PO_REQUIRED == true
                                  && tm.PO_END_DATE <= DateTime.Today
                                  && tm.Held == false

                                 select tm));
                            }
                            //singlecust&PORequiredOnly&ExcludeHeld
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && _PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // This later block decides the single-customer PO-required plus
                                // exclude-held case when bKPRegistered is off. It keeps every
                                // PO-required, not-held template of the account.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.Held == false

                                 select tm));
                            }
                            //singlecust&ExcludeExpired&ExcludeHeld
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && _ExcludeExpired
                                   && _ExcludeHeld
                                   && !_ExcludeTerminated)
                            {
                                // For the account, PO-required, not-held templates pass with an
                                // end date after today. A null end date or one of today or earlier
                                // fails.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.PO_REQUIRED == true
                                 && tm.PO_END_DATE > DateTime.Today
                                 && tm.Held == false

                                 select tm));
                            }
                            //singlecust&ExcludeHeld&ExcludeTerminated
                            if (!string.IsNullOrEmpty(_singleCustModeAccountRef)
                                   && !_OutstandingOnly
                                   && !_heldOnly
                                   && !_POExpiredOnly
                                   && !_PORequiredOnly
                                   && !_ExcludeExpired
                                   && _ExcludeHeld
                                   && _ExcludeTerminated)
                            {
                                // For the account, templates that are neither terminated nor held
                                // are listed, with no date test.
                                _templates = new ObservableCollection<TemplateMst>(
                                (from tm in db.TemplateMsts.AsNoTracking()
                                 where tm.AccountID == _singleCustModeAccountRef
                                 && tm.TERMINATED == false
                                 && tm.Held == false

                                 select tm));
                            }
                        }

                        db.Dispose();
                    }

                    // GetDefaultView on an ObservableCollection returns a ListCollectionView in
                    // WPF, so the cast holds. Because this is the collection's default view, any
                    // other binding made directly to _templates shares its current item, sort
                    // order and filter.
                    _templatesView =
                        (ListCollectionView)CollectionViewSource.GetDefaultView(_templates); //get a view to wrap the collection

                    // The handler is attached only in this first-build path, so the view gets it
                    // once. Later reads return the same view without subscribing again.
                    _templatesView.CurrentChanged +=
                        new EventHandler(TemplatesViewOnCurrentChanged);

                    // The stamp is taken after the rows have been read and only when the view is
                    // built. Returning the cached view later leaves it unchanged.
                    _lastRefreshStamp = GetLatestTimeStamp();
                }

                // Sorting is applied on every read, including reads that return the cached view
                // without loading anything.
                ApplyGridSorting();

                // Once built, the same view instance is returned on every read, so bindings and
                // the CurrentChanged handler stay attached to one object.
                return _templatesView;
            }
        }
    }
}
