/*
 * A WPF view model that lets the user pick a report, fill in from/to criteria and reuse saved
 * criteria sets. The constructor loads report names from the Reports table, grouped by NodeName.
 * It also fills the dropdown value lists and builds a dictionary of criteria keyed "<field>_F" and
 * "<field>_T". Setting SelectedReport finds the report's group and recomputes CriteriaOffered,
 * resetting criteria only when the group changes, then reloads the saved set names. Moving the
 * current set name reads that set's row and copies its From/To columns into the criteria by
 * reflection, guided by _reportDefMap. The registration flags query a fresh SettingsViewModel on
 * every read.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Input;
using DrWPF.Windows.Data;
using SOLVOVIO.Model;

#endregion

namespace SOLVOVIO.ViewModel
{
	partial class ReportingViewModel : WorkspaceViewModel
	{
		#region fields

		#region Data Members

		/// <summary>
		/// Holds one lower-bound and one upper-bound criterion per ReportCriteriaField, under the
		/// enum name plus "_F" or "_T", matching the keys of _reportDefMap; DefaultChanged replaces
		/// entries with new objects instead of editing them in place.
		/// </summary>
		readonly ObservableDictionary
			<string, ReportCriteria> _criteria = new ObservableDictionary<string, ReportCriteria>();

		/// <summary>
		/// Dropdown choices per criterion field, filled by BuildLists; every value is boxed to
		/// object so one dictionary can hold strings, ints and bools.
		/// </summary>
		readonly Dictionary<ReportCriteriaField, List<object>> _criteriaLists =
			new Dictionary<ReportCriteriaField, List<object>>();

		/// <summary>
		/// BuildLists fills Year1 and Year2 here with the same eleven years.
		/// </summary>
		readonly Dictionary<ComparisonReportCriteriaField, List<object>> _criteriaComparisonLists =
			new Dictionary<ComparisonReportCriteriaField, List<object>>();

		/// <summary>
		/// BuildLists adds only an empty Date1 list here.
		/// </summary>
		readonly Dictionary<DeferredIncomeReportCriteriaField, List<object>> _criteriaDeferredIncomeLists =
			new Dictionary<DeferredIncomeReportCriteriaField, List<object>>();

		/// <summary>
		/// BuildLists adds no entries to this dictionary.
		/// </summary>
		readonly Dictionary<POReportCriteriaField, List<object>> _criteriaPOLists =
			new Dictionary<POReportCriteriaField, List<object>>();

		/// <summary>
		/// Created on first read of CriteriaSetNamesView, which also hooks DefaultChanged to its
		/// CurrentChanged event.
		/// </summary>
		ListCollectionView _criteriaSetNamesView;
		/// <summary>
		/// Maps each criteria key to the ReportDefCriterias column holding its saved value and to
		/// the type to parse it as; for example "FinalInvoiceDate_F" maps to column
		/// "FinalInvDateFrom" parsed as DateTime.
		/// </summary>
		readonly Dictionary<string, CriteriaMap> _reportDefMap = new Dictionary<string, CriteriaMap>();

		/// <summary>
		/// Names of the saved criteria sets for SelectedReport; LoadCriteriaSetNames refills it on
		/// each change of report.
		/// </summary>
		readonly ObservableCollection<string> _criteriaSetNames = new ObservableCollection<string>();

		#endregion

		#region report lists

		/// <summary>
		/// Report names per group, read from Reports by NodeName; OfferGroupCriteria tells groups
		/// apart by comparing these list references.
		/// </summary>
		List<string>
			_templateReports,
			_forecastReports,
			_comparisonReports,
			_auditTrailReports,
			_POReports,
			_deferredIncomeReports;

		#endregion

		#region registration

		/// <summary>
		/// Rewritten by the bPORegistered getter on every read, so a value set through the setter
		/// lasts only until the next get.
		/// </summary>
		bool _bPORegistered;

		#endregion

		#region parameters

		/// <summary>
		/// Plain backing fields; their setters raise no PropertyChanged, so a binding sees a change
		/// only when it reads the property again.
		/// </summary>
		int _year1, _year2, _POExpiryDays;
		DateTime _POExpiryDate, _DeferredFrom;
		DateTime _date1, _date2;

		#endregion

		#endregion

		#region public properties

		#region report parameter values

		public int Year1
		{
			get { return _year1; }
			set { _year1 = value; }
		}

		public int Year2
		{
			get { return _year2; }
			set { _year2 = value; }
		}

		public DateTime Date1
		{
			get { return _date1; }
			set { _date1 = value; }
		}

		public DateTime Date2
		{
			get { return _date2; }
			set { _date2 = value; }
		}

		public int POExpiryDays
		{
			get { return _POExpiryDays; }
			set { _POExpiryDays = value; }
		}

		public DateTime POExpiryDate
		{
			get { return _POExpiryDate; }
			set { _POExpiryDate = value; }
		}

		public DateTime DeferredFrom
		{
			get { return _DeferredFrom; }
			set { _DeferredFrom = value; }
		}

		#endregion

		#region report criteria values

		public ObservableDictionary<string, ReportCriteria> Criteria
		{
			get { return _criteria; }
		}

		#endregion

		#region criteria value collections

		public Dictionary<ReportCriteriaField, List<object>> CriteriaList
		{
			get { return _criteriaLists; }
		}

		public Dictionary<ComparisonReportCriteriaField, List<object>> CriteriaComparisonList
		{
			get { return _criteriaComparisonLists; }
		}

		public Dictionary<POReportCriteriaField, List<object>> CriteriaPOList
		{
			get { return _criteriaPOLists; }
		}

		public Dictionary<DeferredIncomeReportCriteriaField, List<object>> CriteriaDeferredIncomeList
		{
			get { return _criteriaDeferredIncomeLists; }
		}

		#endregion

		#region criteria sets support

		public ListCollectionView CriteriaSetNamesView
		{
			get
			{
				if (_criteriaSetNamesView == null)
				{
					_criteriaSetNamesView = new ListCollectionView(_criteriaSetNames);
					_criteriaSetNamesView.CurrentChanged += DefaultChanged;
				}
				return _criteriaSetNamesView;
			}
		}

		const string DefaultName = "Default";

		/// <summary>
		/// Loads the set named by the view's current item for SelectedReport. For each of the two
		/// keys per field it reads the column named in _reportDefMap and parses the text by the
		/// mapped type. For example, "InvoiceNo_F" reads column "InvoiceNoFrom", and "42" becomes
		/// the int 42 with Empty false. A null column marks the criterion Empty.
		/// </summary>
		void DefaultChanged(object sender, EventArgs e)
		{
			// The current item is null after the names are cleared or when no set is selected.
			if (_criteriaSetNamesView.CurrentItem == null) return;
			var entity = DbHelper.GetDb();
			// Sets are read against the same Reports row that they are saved against.
			var report = entity.Reports.FirstOrDefault(rp => rp.ReportName == SelectedReport);
			if (report == null) return;

			var setName = _criteriaSetNamesView.CurrentItem.ToString();
			var defCriteria =
				entity.ReportDefCriterias.FirstOrDefault(rc => rc.ReportNo == report.ReportNo && rc.CriteriaName == setName);

			if (defCriteria == null) return;

			foreach (var criteriaMap in _reportDefMap)
			{
				// Starts from the existing entry and assigns a new object back under the same key.
				var tempCriteria = new ReportCriteria(_criteria[criteriaMap.Key]);

				// The cast needs every mapped column to be a string property of the
				// ReportDefCriterias entity.
				var str =
					(string)
						defCriteria.GetType().GetProperty(criteriaMap.Value.DbColName).GetValue(defCriteria, null);

				// A null column means the set left this bound open, so only Empty is changed and
				// the prior Value is kept.
				if (str == null)
				{
					tempCriteria.Empty = true;
					_criteria[criteriaMap.Key] = tempCriteria;
				}
				else
				{
					// A new field type needs a branch here as well as in FieldTypeLookup.
					if (criteriaMap.Value.FieldType == typeof (string))
						tempCriteria.Value = str;
					else if (criteriaMap.Value.FieldType == typeof (DateTime))
						tempCriteria.Value = DateTime.Parse(str);
					else if (criteriaMap.Value.FieldType == typeof (int))
						tempCriteria.Value = int.Parse(str);
					else if (criteriaMap.Value.FieldType == typeof (double))
						tempCriteria.Value = double.Parse(str);
					else if (criteriaMap.Value.FieldType == typeof (bool))
						tempCriteria.Value = bool.Parse(str);

					// Empty turns false even when FieldType matches none of the branches above,
					// leaving the copied Value as it was.
					tempCriteria.Empty = false;
					_criteria[criteriaMap.Key] = tempCriteria;
				}
			}
		}

		#endregion

		#region report list support

		public IEnumerable<string> TemplateReports
		{
			get { return _templateReports; }
		}

		public IEnumerable<string> ForecastReports
		{
			get { return _forecastReports; }
		}

		public IEnumerable<string> ComparisonReports
		{
			get { return _comparisonReports; }
		}

		public IEnumerable<string> auditTrailReports
		{
			get { return _auditTrailReports; }
		}

		public IEnumerable<string> POReports
		{
			get { return _POReports; }
		}

		public IEnumerable<string> DeferredIncomeReports
		{
			get { return _deferredIncomeReports; }
		}

		#endregion

		#region SelectedReport support

		string _selectedReport;

		/// <summary>
		/// OfferGroupCriteria runs first so a group change resets the criteria before
		/// LoadCriteriaSetNames. That may select "Default" and fire DefaultChanged, which reads
		/// SelectedReport, so the field must already hold the new name.
		/// </summary>
		public string SelectedReport
		{
			get { return _selectedReport; }
			set
			{
				_selectedReport = value;
				OfferGroupCriteria();
				LoadCriteriaSetNames();
				OnPropertyChanged("SelectedReport");
			}
		}

		/// <summary>
		/// Reference to the report list of the current group, or null when the selected report is
		/// in no group.
		/// </summary>
		List<string> _selectedGroup;

		/// <summary>
		/// Whether the selected report's group offers each criterion, by field name.
		/// </summary>
		public Dictionary<string, bool> CriteriaOffered { get; private set; }

		/// <summary>
		/// A group offers the criteria that its *ReportCriteriaField enum names and that its report
		/// rows carry with the criterion's type; another group starts with its criteria afresh.
		/// </summary>
		void OfferGroupCriteria()
		{
			var groups = new[]
			{
				Tuple.Create(_templateReports, typeof(TemplateReport), typeof(TemplateReportCriteriaField)),
				Tuple.Create(_forecastReports, typeof(InvoiceReport), typeof(ReportCriteriaField)),
				Tuple.Create(_comparisonReports, typeof(ComparisonReport), typeof(ComparisonReportCriteriaField)),
				Tuple.Create(_auditTrailReports, typeof(AuditTrailReport), typeof(AuditTrailReportCriteriaField)),
				Tuple.Create(_POReports, typeof(POReport), typeof(POReportCriteriaField)),
				Tuple.Create(_deferredIncomeReports, typeof(DeferredIncomeReport), typeof(DeferredIncomeReportCriteriaField))
			};
			// A name found in several lists takes the first group in the order above; a null or
			// unknown name gives no group.
			var group = groups.FirstOrDefault(g => g.Item1.Contains(SelectedReport));
			// Staying within one group keeps the criteria the user entered and skips recomputing
			// CriteriaOffered; with no group, the criteria are always reset.
			if (group != null && group.Item1 == _selectedGroup) return;
			_selectedGroup = group == null ? null : group.Item1;
			ReBuildCriteriaDictionary();

			var offered = new Dictionary<string, bool>();
			foreach (ReportCriteriaField field in Enum.GetValues(typeof(ReportCriteriaField)))
			{
				// Property lookup ignores case, so a field name matches a property of the same
				// name in any casing.
				var property = group == null ? null : group.Item2.GetProperty(field.ToString(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				// With no group the property is null and the && stops before group.Item3 is read.
				// A field whose FieldTypeLookup is null is never offered, because a property type
				// is never null. Nullable types are unwrapped, so a DateTime? property matches a
				// DateTime criterion.
				offered[field.ToString()] = property != null && Enum.IsDefined(group.Item3, field.ToString()) &&
					(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType) == FieldTypeLookup(field);
			}
			CriteriaOffered = offered;
			OnPropertyChanged("CriteriaOffered");
		}

		/// <summary>
		/// Empties the set names first, so an unknown report leaves an empty list; otherwise it
		/// adds every set saved against that report's ReportNo.
		/// </summary>
		void LoadCriteriaSetNames()
		{
			_criteriaSetNames.Clear();
			var entity = DbHelper.GetDb();
			var report = entity.Reports.FirstOrDefault(rp => rp.ReportName == SelectedReport);
			if (report == null) return;
			foreach (var criteriaSetName in entity.ReportDefCriterias.Where(rc => rc.ReportNo == report.ReportNo))
			{
				_criteriaSetNames.Add(criteriaSetName.CriteriaName);
			}
			OnPropertyChanged("CriteriaSetNamesView");
			// MoveCurrentTo raises CurrentChanged, so a set named "Default" is loaded into the
			// criteria at once through DefaultChanged.
			if (_criteriaSetNames.Any(name => name == DefaultName))
				_criteriaSetNamesView.MoveCurrentTo(DefaultName);
		}

		#endregion

		#region CriteriaSetName support

		// ReSharper disable once ConvertToAutoProperty
		public string CriteriaSetText
		{
			get { return _criteriaSetText; }
			set
			{
				_criteriaSetText = value;
			}
		}

		string _criteriaSetText;

		#endregion

		#region registration

		/// <summary>
		/// Each read creates a SettingsViewModel, asks for the activation status and disposes it;
		/// any status other than NotActivated counts as registered.
		/// </summary>
		public bool bPORegistered
		{
			get
			{
				var entity = new SettingsViewModel();
				if (entity.GetPOActivationStatus() == ActivationStatus.NotActivated)
				{
					entity.Dispose();
					_bPORegistered = false;
					return _bPORegistered;
				}

				entity.Dispose();
				_bPORegistered = true;

				return _bPORegistered;
			}
			set { _bPORegistered = value; }
		}

		/// <summary>
		/// Same pattern as bPORegistered, for the DI status, with no backing field.
		/// </summary>
		public bool bDIRegistered
		{
			get
			{
				var entity = new SettingsViewModel();
				if (entity.GetDIActivationStatus() == ActivationStatus.NotActivated)
				{
					entity.Dispose();
					return false;
				}
				entity.Dispose();
				return true;
			}
		}

		public bool bTMRegistered
		{
			get
			{
				var entity = new SettingsViewModel();
				if (entity.GetTMActivationStatus() == ActivationStatus.NotActivated)
				{
					entity.Dispose();
					return false;
				}
				entity.Dispose();
				return true;
			}
		}

		public bool bATRegistered
		{
			get
			{
				var entity = new SettingsViewModel();
				if (entity.GetATActivationStatus() == ActivationStatus.NotActivated)
				{
					entity.Dispose();
					return false;
				}
				entity.Dispose();
				return true;
			}
		}

		public bool bIMRegistered
		{
			get
			{
				var entity = new SettingsViewModel();
				if (entity.GetIMActivationStatus() == ActivationStatus.NotActivated)
				{
					entity.Dispose();
					return false;
				}
				entity.Dispose();
				return true;
			}
		}

		public bool bKPRegistered
		{
			get
			{
				var entity = new SettingsViewModel();
				if (entity.GetKPActivationStatus() == ActivationStatus.NotActivated)
				{
					entity.Dispose();
					return false;
				}
				entity.Dispose();
				return true;
			}
		}

		public bool bCRRegistered
		{
			get
			{
				var entity = new SettingsViewModel();
				if (entity.GetCRActivationStatus() == ActivationStatus.NotActivated)
				{
					entity.Dispose();
					return false;
				}
				entity.Dispose();
				return true;
			}
		}

		bool _bDIRegistered;

		bool _bTMRegistered;

		bool _bCRRegistered;

		bool _bATRegistered;

		#endregion

		#endregion

		#region Cosntructor

		/// <summary>
		/// The order matters. BuildReportDefMap and ReBuildCriteriaDictionary need only the enum.
		/// OfferGroupCriteria calls Contains on every report list, so BuildLists must fill them
		/// first.
		/// </summary>
		public ReportingViewModel()
		{
			BuildReportDefMap();

			ReBuildCriteriaDictionary();

			BuildLists();

			OfferGroupCriteria();
		}

		#endregion

		#region loading of values 

		/// <summary>
		/// Runs all queries on one context from DbHelper.GetDb. Each ToList reads the rows at once,
		/// so later database changes show only when a new view model is built.
		/// </summary>
		void BuildLists()
		{
			var entity = DbHelper.GetDb();

			// Report lists load
			_templateReports = entity.Reports.Where(rp => rp.NodeName == "Template Reports").Select(rp => rp.ReportName).ToList();

			_forecastReports = entity.Reports.Where(rp => rp.NodeName == "Forecast Reports").Select(rp => rp.ReportName).ToList();

			_comparisonReports = entity.Reports.Where(rp => rp.NodeName == "Comparison Reports" ).Select(rp => rp.ReportName).ToList();

			_POReports = entity.Reports.Where(rp => rp.NodeName == "PO Reports").Select(rp => rp.ReportName).ToList();

			_auditTrailReports = entity.Reports.Where(rp => rp.NodeName == "Audit Trails Reports").Select(rp => rp.ReportName).ToList();

			_deferredIncomeReports = entity.Reports.Where(rp => rp.NodeName == "Deferred Income Reports").Select(rp => rp.ReportName).ToList();
			// end

			//Begin load dropdown values

				//begin template options
			CriteriaList[ReportCriteriaField.Frequency] = entity.Frequencies.Select(fr => fr.FrequencyName).OrderBy(fn => fn).AsEnumerable().Select(y => (object)y).ToList();
			
			// Boolean criteria offer false then true as their only choices.
			CriteriaList[ReportCriteriaField.Completed] = new List<object> { false, true };

			CriteriaList[ReportCriteriaField.INVOICE_TYPE] = new List<string>(TemplateViewModel.InvoiceTypes).AsEnumerable().Select(y => (object)y).ToList();
			
			CriteriaList[ReportCriteriaField.TempNumber] = entity.TemplateMsts.Select(tm => tm.TempNumber).OrderBy(tn => tn).AsEnumerable()
							.Select(y => (object)y).ToList();

			// Sorting runs in the database; Distinct runs in memory after AsEnumerable, removing
			// repeated values.
			CriteriaList[ReportCriteriaField.AccountId] = (from tm in entity.TemplateMsts
														   orderby tm.AccountID
														   select tm.AccountID).AsEnumerable().Distinct().Select(y => (object)y).ToList();

			CriteriaList[ReportCriteriaField.CONTACT_NAME] = (from tm in entity.TemplateMsts
															  orderby tm.CONTACT_NAME
															  select tm.CONTACT_NAME).AsEnumerable().Distinct().Select(y => (object)y).ToList();

			CriteriaList[ReportCriteriaField.DEL_NAME] = (from tm in entity.TemplateMsts
														 orderby tm.DEL_NAME
														 select tm.DEL_NAME).AsEnumerable().Distinct().Select(y => (object)y).ToList();

			CriteriaList[ReportCriteriaField.NoOfInvPosted] = (from tm in entity.TemplateMsts
															   orderby tm.NoOfInvPosted
															   select tm.NoOfInvPosted).AsEnumerable().Distinct().Select(y => (object)y).ToList();

				// invoice Report load lists
			CriteriaList[ReportCriteriaField.Held] = new List<object> { false, true };

			CriteriaList[ReportCriteriaField.InvoiceNo] = (from pim in entity.PostedInvoiceMsts
														   orderby pim.InvoiceNo
														   select pim.InvoiceNo).AsEnumerable().Distinct().Select(y => (object)y).ToList();

			CriteriaList[ReportCriteriaField.StatusText] = new List<object>(InvoiceReport.StatusTexts);

			CriteriaList[ReportCriteriaField.PO_REQUIRED] = new List<object> { false, true };

				//Deferred Income load lists
				//none

				//Audit Trail Report load lists
			CriteriaList[ReportCriteriaField.CUSTOMER_ACCOUNT] = (from tm in entity.TemplateAuditTrails
														   orderby tm.CUSTOMER_ACCOUNT
														   select tm.CUSTOMER_ACCOUNT).AsEnumerable().Distinct().Select(y => (object)y).ToList();

			CriteriaList[ReportCriteriaField.USER] = (from tm in entity.TemplateAuditTrails
														   orderby tm.USER
														   select tm.USER).AsEnumerable().Distinct().Select(y => (object)y).ToList();

			CriteriaList[ReportCriteriaField.TEMPLATE_NUMBER] = (from tm in entity.TemplateAuditTrails
														   orderby tm.TEMPLATE_NUMBER
														   select tm.TEMPLATE_NUMBER).AsEnumerable().Distinct().Select(y => (object)y).ToList();

			CriteriaList[ReportCriteriaField.Terminated] = new List<object> { false, true };

			//end Report lists

			// Comparison report load lists
			int currYear = DateTime.Now.Year;
			CriteriaComparisonList[ComparisonReportCriteriaField.Year1] = new List<object>();
			CriteriaComparisonList[ComparisonReportCriteriaField.Year2] = new List<object>();
			for (int i = currYear; i >= currYear - 10; i--)
			{
				CriteriaComparisonList[ComparisonReportCriteriaField.Year1].Add(i);
				CriteriaComparisonList[ComparisonReportCriteriaField.Year2].Add(i);
			}

			// PO Report load lists
				//none

			//Deferred Income report load lists
			CriteriaDeferredIncomeList[DeferredIncomeReportCriteriaField.Date1] = new List<object>();
		}

		/// <summary>
		/// Adds two entries per ReportCriteriaField, using the same
		/// "&lt;name&gt;_F"/"&lt;name&gt;_T" keys as ReBuildCriteriaDictionary. The column name is
		/// FieldDbNameLookup plus "From" or "To"; for example TempNumber_T maps to
		/// "TemplateNumberTo" with type int.
		/// </summary>
		void BuildReportDefMap()
		{
			foreach (ReportCriteriaField field in Enum.GetValues(typeof(ReportCriteriaField)))
			{
				_reportDefMap[field + "_F"] = new CriteriaMap
				{
					DbColName = FieldDbNameLookup(field) + "From",
					Field = field,
					FieldType = FieldTypeLookup(field)
				};

				_reportDefMap[field + "_T"] = new CriteriaMap
				{
					DbColName = FieldDbNameLookup(field) + "To",
					Field = field,
					FieldType = FieldTypeLookup(field)
				};
			}
		}

		#endregion

		#region data member lookup

		/// <summary>
		/// Gives the value type of each criterion. It picks Equal versus range conditions in
		/// ReBuildCriteriaDictionary, the parse branch in DefaultChanged and the type match in
		/// OfferGroupCriteria. Any field not listed gets null.
		/// </summary>
		Type FieldTypeLookup(ReportCriteriaField field)
		{
			switch (field)
			{
				case ReportCriteriaField.AccountId:
					return typeof (string);
				case ReportCriteriaField.CONTACT_NAME:
					return typeof(string);
				case ReportCriteriaField.DEL_NAME:
					return typeof(string);
				case ReportCriteriaField.Completed:
					return typeof (bool);
				case ReportCriteriaField.Terminated:
					return typeof(bool);
				case ReportCriteriaField.FinalInvoiceDate:
					return typeof (DateTime);
				case ReportCriteriaField.Frequency:
					return typeof (string);
				case ReportCriteriaField.Held:
					return typeof (bool);
				case ReportCriteriaField.INVOICE_DATE:
					return typeof (DateTime);
				case ReportCriteriaField.INVOICE_NET:
					return typeof (double);
				case ReportCriteriaField.InvoiceNo:
					return typeof (int);
				case ReportCriteriaField.StatusText:
					return typeof (string);
				case ReportCriteriaField.INVOICE_TYPE:
					return typeof (string);
				case ReportCriteriaField.LastInvoiceDate:
					return typeof (DateTime);
				case ReportCriteriaField.NoOfInvPosted:
					return typeof (int);
				case ReportCriteriaField.Posted:
					return typeof (bool);
				case ReportCriteriaField.TempNumber:
					return typeof (int);
				case ReportCriteriaField.PO_REQUIRED:
					return typeof (bool);
				case ReportCriteriaField.PO_NO:
					return typeof (string);
				case ReportCriteriaField.PO_START_DATE:
					return typeof (DateTime);
				case ReportCriteriaField.PO_END_DATE:
					return typeof (DateTime);
				case ReportCriteriaField.PO_RECEIVED_DATE:
					return typeof (DateTime);
				case ReportCriteriaField.TEMPLATE_NUMBER:
					return typeof (int);
				case ReportCriteriaField.USER:
					return typeof(string);
				case ReportCriteriaField.CUSTOMER_ACCOUNT:
					return typeof (string);
				case ReportCriteriaField.DATE_CHANGE_MADE:
					return typeof (DateTime);
				 case ReportCriteriaField.LicencePODate:
					return typeof(DateTime);
				case ReportCriteriaField.LicencePORef:
					return typeof(string);
				case ReportCriteriaField.DETAILS:
					return typeof(DateTime);
				default:
					return null;
			}
		}

		/// <summary>
		/// Value type of each comparison criterion: int for both year fields, null for any other
		/// value.
		/// </summary>
		Type FieldTypeComparisonLookup(ComparisonReportCriteriaField field)
		{
			switch (field)
			{
				case ComparisonReportCriteriaField.Year1:
					return typeof (int);

				case ComparisonReportCriteriaField.Year2:
					return typeof (int);
			}
			return null;
		}

		/// <summary>
		/// Value type of each deferred income criterion: DateTime for Date1, null for any other
		/// value.
		/// </summary>
		Type FieldTypeDeferredIncomeLookup(DeferredIncomeReportCriteriaField field)
		{
			switch (field)
			{
				case DeferredIncomeReportCriteriaField.Date1:
					return typeof (DateTime);
			}
			return null;
		}

		/// <summary>
		/// Column stem for a criterion, either the enum name or a listed rename such as StatusText
		/// to "InvoiceStatus". A field not listed gives "", so its columns become plain "From" and
		/// "To".
		/// </summary>
		string FieldDbNameLookup(ReportCriteriaField field)
		{
			switch (field)
			{
				case ReportCriteriaField.AccountId:
					return field.ToString();
				case ReportCriteriaField.CONTACT_NAME:
					return field.ToString();
				case ReportCriteriaField.DEL_NAME:
					return field.ToString();
				case ReportCriteriaField.Completed:
					return field.ToString();
				case ReportCriteriaField.FinalInvoiceDate:
					return "FinalInvDate";
				case ReportCriteriaField.Frequency:
					return field.ToString();
				case ReportCriteriaField.Held:
					return field.ToString();
				case ReportCriteriaField.INVOICE_DATE:
					return "InvoiceDate";
				case ReportCriteriaField.INVOICE_NET:
					return "InvoiceNet";
				case ReportCriteriaField.InvoiceNo:
					return field.ToString();
				case ReportCriteriaField.StatusText:
					return "InvoiceStatus";
				case ReportCriteriaField.INVOICE_TYPE:
					return "InvoiceType";
				case ReportCriteriaField.LastInvoiceDate:
					return "LastInvDate";
				case ReportCriteriaField.NoOfInvPosted:
					return field.ToString();
				case ReportCriteriaField.Posted:
					return field.ToString();
				case ReportCriteriaField.TempNumber:
					return "TemplateNumber";
				case ReportCriteriaField.PO_REQUIRED:
					return field.ToString();
				case ReportCriteriaField.PO_NO:
					return field.ToString();
				case ReportCriteriaField.PO_START_DATE:
					return field.ToString();
				case ReportCriteriaField.PO_END_DATE:
					return field.ToString();
				case ReportCriteriaField.PO_RECEIVED_DATE:
					return field.ToString();
				case ReportCriteriaField.TEMPLATE_NUMBER:
					return field.ToString();
				case ReportCriteriaField.CUSTOMER_ACCOUNT:
					return field.ToString();
				case ReportCriteriaField.USER:
					return field.ToString();
				case ReportCriteriaField.DATE_CHANGE_MADE:
					return field.ToString();
				case ReportCriteriaField.DETAILS:
					return field.ToString();
				case ReportCriteriaField.LicencePORef:
					return field.ToString();
				case ReportCriteriaField.LicencePODate:
					return field.ToString();
				default:
					return "";
			}
		}

		#endregion

		#region rebuild

		/// <summary>
		/// Overwrites every key with a fresh Empty criterion, discarding any values entered. Bool
		/// fields use Equal at both ends; every other field gets GreaterOrEqual on "_F" and
		/// LessOrEqual on "_T", forming an inclusive range. Both ends are joined with And.
		/// </summary>
		void ReBuildCriteriaDictionary()
		{
			foreach (var name in Enum.GetNames(typeof(ReportCriteriaField)))
			{
				var field = (ReportCriteriaField)Enum.Parse(typeof (ReportCriteriaField), name);
				Criteria[name + "_F"] = new ReportCriteria
				{
					Condition = FieldTypeLookup(field) == typeof (bool) ?
					ReportCondition.Equal :
					ReportCondition.GreaterOrEqual,
					Empty = true,
					Field = field,
					Join = ReportJoin.And,
					Value = null
				};

				Criteria[name + "_T"] = new ReportCriteria
				{
					Condition = FieldTypeLookup(field) == typeof(bool) ? 
					ReportCondition.Equal :
					ReportCondition.LessOrEqual,
					Empty = true,
					Field = field,
					Join = ReportJoin.And,
					Value = null
				};
			}
		}

		#endregion

		#region Commands

		RelayCommand _runReportCmd;
		RelayCommand _clearParamsCmd;
		RelayCommand _setDefaultCmd;
		RelayCommand _delCriteriaSetCmd;
		RelayCommand _saveCriteriaSetCmd;

		public ICommand RunReportCmd
		{
			get
			{
				// The command is created on first read and reused after that.
				return _runReportCmd ??
				       (_runReportCmd = new RelayCommand(RunReportCmdExecuted, RunReportCmdCanExecute));
			}
		}

		bool RunReportCmdCanExecute(object obj)
		{
			// The report can run only while a report name is selected.
			return !string.IsNullOrEmpty(SelectedReport);
		}

		#endregion

		#region utility

		/// <summary>
		/// Rand.Next excludes its upper bound, so results run from 1073741823 up to Int32.MaxValue
		/// - 1 and are always positive.
		/// </summary>
		static int GetRandomId()
		{
			return Rand.Next(1073741823, Int32.MaxValue);
		}

		#endregion
	}
}
