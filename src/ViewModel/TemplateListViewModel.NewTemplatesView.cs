/*
 * Loads template records from the database once, wraps them in a cached list view, and returns
 * that view with grid sorting reapplied on every read. The first read queries rows without change
 * tracking, builds an observable collection and its default view, hooks current-item changes,
 * optionally sets a date filter, and records a timestamp.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Data;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
	internal partial class TemplateListViewModel : WorkspaceViewModel
	{
		#region Data

		public ListCollectionView NEWTemplatesView
		{
			get
			{
				string StrFilter1 = "tm => tm.tempnumber > 0";

				if (!string.IsNullOrEmpty(_singleCustModeAccountRef))
				{
					StrFilter1 += " && tm.AccountID == _singleCustModeAccountRef ";
				}

				if (_ExcludeHeld)
				{
					StrFilter1 += " && tm.Held != _ExcludeHeld ";
				}
				if (_ExcludeTerminated)
				{
					StrFilter1 += " && tm.Terminated != _ExcludeTerminated ";
				}
				if (_heldOnly)
				{
					StrFilter1 += " && tm.Held != _heldOnly ";
				}

				#region PO

				if (_ExcludeExpired)
				{
					StrFilter1 += "  && tm.PO_REQUIRED == true && tm.PO_END_DATE >= DateTime.Today ";
				}

				if (_POExpiredOnly)
				{
					StrFilter1 += "  && tm.PO_REQUIRED == true && tm.PO_END_DATE <= DateTime.Today ";
				}

				if (_PORequiredOnly)
				{
					StrFilter1 += "  && tm.PO_REQUIRED == true  ";
				}

				#endregion

				// Only while _templatesView is null is the database queried; later reads reuse the
				// cached view and collection.
				if (_templatesView == null)
				{
					// The context is disposed when this block ends, so the ObservableCollection
					// constructor must enumerate the query fully inside it.
					using (var db = DbHelper.GetDb())
					{
						// Better performance if we set no tracking
						_templates = new ObservableCollection<TemplateMst>(db.TemplateMsts
							.Where(ValidateExpression(StrFilter1))
							.AsNoTracking());
					}

					// GetDefaultView over an ObservableCollection yields a ListCollectionView,
					// which is why this cast holds.
					_templatesView = (ListCollectionView)CollectionViewSource.GetDefaultView(_templates);
					_templatesView.CurrentChanged += TemplatesViewOnCurrentChanged;

					// Set Template Filter if KP Registered
					if (bKPRegistered)
					{
						TemplatesView.Filter = FilterDatesTemplate;
					}

					_lastRefreshStamp = GetLatestTimeStamp();
				}

				// Runs on every read, cached or not, so sorting is reapplied each time the
				// property is accessed.
				ApplyGridSorting();

				return _templatesView;
			}
		}


		#endregion // Data

		#region CreateView

#pragma warning disable 108,114
		/// <summary>
		/// Returns an expression tree keeping templates whose TempNumber is above zero, which
		/// Entity Framework can translate into the SQL query.
		/// </summary>
		private System.Linq.Expressions.Expression<Func<TemplateMst, bool>> ValidateExpression(string StrExpression)
#pragma warning restore 108,114
		{
			return t => t.TempNumber > 0;
		}

		#endregion
	}
}
