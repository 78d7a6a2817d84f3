/*
 * Lets one popup list show and filter one of several record collections on the shared Sdo
 * instance, chosen by a GenericPopupTypes value. The static ListDefinitions table supplies, for
 * each popup type, the source property to read, the columns and the properties to search. Setting
 * PopupType picks a definition and clears the cached view. Reading Records then builds a
 * ListCollectionView over the list it finds by reflection. Setting FilterText installs a predicate
 * that tests the search text as a case-insensitive regular expression against each listed property
 * of every record.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Data;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    internal class GenericPopupViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// ListDef reads this array by the integer value of PopupType, so each entry's position
        /// must equal its PopupType's enum value; reordering entries or the enum makes a type show
        /// the wrong list, or throws IndexOutOfRangeException for a value past the end.
        /// </summary>
        private static readonly GenericPopupListDef[] ListDefinitions =
        {
            new GenericPopupListDef
            {
                // ListSourcePropertyPath names a property on Sdo.Instance, FilterPropertyPath is a
                // comma-separated list of record properties to search with no spaces, and
                // SelectedValuePath is also the sort key used by Records.
                PopupType = GenericPopupTypes.SdoNominalCode,
                Header = "Nominal Records",
                ListRecordType = typeof(SdoNominalRecord).ToString(),
                ListSourcePropertyPath = "NominalRecords",
                FilterPropertyPath = "AccountRef,Name",
                DisplayMemberPath = "AccountRef",
                SelectedValuePath = "AccountRef",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="Account Ref", BindingCol="AccountRef"},
                        new GenericPopupColumnDef {Header="Name", BindingCol="Name" }
                    }
            },
            new GenericPopupListDef
            {
                PopupType = GenericPopupTypes.SdoTaxCode,
                Header = "Tax Codes",
                ListRecordType = typeof(SdoTaxCode).ToString(),
                ListSourcePropertyPath = "TaxCodes",
                FilterPropertyPath = "Description",
                DisplayMemberPath = "DisplayName",
                SelectedValuePath = "Code",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="Code", BindingCol="Code"},
                        new GenericPopupColumnDef {Header="Rate", BindingCol="Rate"},
                        new GenericPopupColumnDef {Header="Description", BindingCol="Description"}
                    }
            },
            new GenericPopupListDef
            {
                PopupType = GenericPopupTypes.SdoCurrency,
                Header = "Currency",
                ListRecordType = typeof(SdoCurrencyData).ToString(),
                ListSourcePropertyPath = "Currencies",
                FilterPropertyPath = "Name",
                DisplayMemberPath = "Name",
                SelectedValuePath = "ID",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="Code", BindingCol="Code"},
                        new GenericPopupColumnDef {Header="Symbol", BindingCol="Symbol"},
                        new GenericPopupColumnDef {Header="Name", BindingCol="Name"}
                    }
            },
            new GenericPopupListDef
            {
                PopupType = GenericPopupTypes.SdoDepartment,
                Header = "Departments",
                ListRecordType = typeof(SdoDepartmentData).ToString(),
                ListSourcePropertyPath = "Departments",
                FilterPropertyPath = "Name",
                DisplayMemberPath = "Name",
                SelectedValuePath = "ID",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="Number", BindingCol="Number"},
                        new GenericPopupColumnDef {Header="Name", BindingCol="Name"}
                    }
            },
            new GenericPopupListDef
            {
                PopupType = GenericPopupTypes.SdoCustomer,
                Header = "Customers",
                ListRecordType = typeof(SdoSalesRecord).ToString(),
                ListSourcePropertyPath = "SalesRecords",
                FilterPropertyPath = "AccountRef,Name",
                DisplayMemberPath = "AccountRef",
                SelectedValuePath = "AccountRef",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="A/C", BindingCol="AccountRef"},
                        new GenericPopupColumnDef {Header="Name", BindingCol="Name"}
                    }
            },
            new GenericPopupListDef
            {
                PopupType = GenericPopupTypes.SdoBank,
                Header = "Bank Ledger",
                ListRecordType = typeof(SdoBankRecord).ToString(),
                ListSourcePropertyPath = "BankRecords",
                FilterPropertyPath = "Name",
                DisplayMemberPath = "AccountRef",
                SelectedValuePath = "AccountRef",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="A/C", BindingCol="AccountRef"},
                        new GenericPopupColumnDef {Header="Name", BindingCol="Name"}
                    }
            },
            new GenericPopupListDef
            {
                PopupType = GenericPopupTypes.SdoStock,
                Header = "Products",
                ListRecordType = typeof(SdoStockRecord).ToString(),
                ListSourcePropertyPath = "StockRecords",
                FilterPropertyPath = "StockCode,Description",
                DisplayMemberPath = "StockCode",
                SelectedValuePath = "StockCode",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="Code", BindingCol="StockCode"},
                        new GenericPopupColumnDef {Header="Name", BindingCol="Description"},
                        new GenericPopupColumnDef {Header="-CONTROL-", BindingCol="ReadStatus"}
                    }
            },
            new GenericPopupListDef
            {
                PopupType = GenericPopupTypes.SdoProject,
                Header = "Project Costing",
                ListRecordType = typeof(SdoProject).ToString(),
                ListSourcePropertyPath = "Projects",
                FilterPropertyPath = "Reference,Name",
                DisplayMemberPath = "Reference",
                SelectedValuePath = "ProjectID",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="A/C", BindingCol="Reference"},
                        new GenericPopupColumnDef {Header="Name", BindingCol="Name"}
                    }
            },
            new GenericPopupListDef
            {
                PopupType = GenericPopupTypes.SdoCourier,
                Header = "Courier",
                ListRecordType = typeof(SdoCourierWWWData).ToString(),
                ListSourcePropertyPath = "Couriers",
                FilterPropertyPath = "ID,Name",
                DisplayMemberPath = "Name",
                SelectedValuePath = "ID",
                Columns =
                    new[]
                    {
                        new GenericPopupColumnDef {Header="ID", BindingCol="ID"},
                        new GenericPopupColumnDef {Header="Name", BindingCol="Name"}
                    }
            }
        };

        /// <summary>
        /// Search text; null is treated as an empty pattern by Filter, which matches every record.
        /// </summary>
        private string _filterText;
        /// <summary>
        /// Cached view over the current popup type's source list, built on first read of Records
        /// and dropped when PopupType changes.
        /// </summary>
        private ListCollectionView _records;
        private GenericPopupTypes _popupType;

        /// <summary>
        /// Starts on the tax code list, so DisplayName is set from a valid definition before any
        /// caller picks another type.
        /// </summary>
        public GenericPopupViewModel()
        {
            PopupType = GenericPopupTypes.SdoTaxCode;
        }

        public GenericPopupTypes PopupType
        {
            get { return _popupType; }
            set
            {
                // Only a real change of type discards the cached view, so the next read of Records
                // rebuilds it from the new definition's source.
                if (value != _popupType)
                    if (_records != null) _records = null;
                _popupType = value;
                // The workspace title follows the selected definition, for example "Tax Codes" for
                // SdoTaxCode.
                DisplayName = ListDef.Header;
                OnPropertyChanged("PopupType");
            }
        }

        public GenericPopupListDef ListDef
        {
            get { return ListDefinitions[(int)PopupType]; }
        }

        /// <summary>
        /// Built lazily. ListSourcePropertyPath must name a public instance property of
        /// Sdo.Instance whose value implements IList; the assert below checks this only in debug
        /// builds.
        /// </summary>
        public ListCollectionView Records
        {
            get
            {
                if (_records == null)
                {
                    var tn = Sdo.Instance.GetType().GetProperty(ListDef.ListSourcePropertyPath);
                    IList coll = tn.GetValue(Sdo.Instance) as IList;
                    Debug.Assert(coll != null, "coll != null");
                    // The view wraps the source list itself rather than a copy, so it reads from
                    // the same IList instance that Sdo exposes.
                    _records = new ListCollectionView(coll);
                    // Stock records keep the order of their source list; every other list is
                    // sorted ascending by its SelectedValuePath, for example customers by
                    // AccountRef.
                    if(ListDef.ListSourcePropertyPath != "StockRecords")
                        _records.SortDescriptions.Add(new SortDescription(ListDef.SelectedValuePath, ListSortDirection.Ascending));
                }
                return _records;
            }
        }

        /// <summary>
        /// Each assignment, even of the same text, raises the change notification and reapplies the
        /// filter, so the view is filtered again on every keystroke.
        /// </summary>
        public string FilterText
        {
            get { return _filterText; }
            set
            {
                _filterText = value;
                OnPropertyChanged("FilterText");
                FilterByCodeName();
            }
        }

        /// <summary>
        /// Uses the cached view directly, so Records must have been read once before FilterText is
        /// set. Assigning Filter makes the view reevaluate every record against the current
        /// FilterText.
        /// </summary>
        private void FilterByCodeName()
        {
            // search more than one property
            // note case insensitive
            _records.Filter = Filter;
        }

        /// <summary>
        /// Returns true as soon as any listed property's text matches, so a record is kept when at
        /// least one column matches. Match is a substring search, so "ab" keeps an AccountRef of
        /// "CAB01" and ignores case.
        /// </summary>
        private bool Filter(object recordOb)
        {
            bool result = false;
            // ListRecordType holds the full type name from typeof(...).ToString(), which
            // Type.GetType resolves here because the record types are in this assembly.
            Type filterType = Type.GetType(ListDef.ListRecordType);
            Debug.Assert(recordOb.GetType() == filterType, "record type != target type");
            object record = Convert.ChangeType(recordOb, filterType);
            // Split always yields at least one name, so a single-property path such as "Name"
            // still runs the loop once.
            string[] filterPropertyPaths = ListDef.FilterPropertyPath.Split(',');
            // if list contains filterText in any filter property, return true;
            foreach (string filterPropertyPath in filterPropertyPaths)
            {
                PropertyInfo p = record.GetType().GetProperty(filterPropertyPath);
                string filterText = p.GetValue(record).ToString();
                Match m;
                // The search text is first used as a regular expression; if it is not a valid
                // pattern, such as "(", the ArgumentException path searches for it as literal text
                // by escaping it, so "(" then matches only a real parenthesis.
                try { m = Regex.Match(filterText, FilterText ?? string.Empty, RegexOptions.IgnoreCase); }
                catch (ArgumentException) { m = Regex.Match(filterText, Regex.Escape(FilterText), RegexOptions.IgnoreCase); }
                // Later properties are checked only while earlier ones fail; the result of the
                // last property checked is the one returned.
                result = (m.Success);
                if (result)
                {
                    break;
                };
            }
            return result;
        }
    }
}
