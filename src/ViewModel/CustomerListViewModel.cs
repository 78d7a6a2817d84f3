/*
 * Drives a customer list screen by wrapping the shared sales record collection in one sorted
 * ListCollectionView and swapping that view's Filter predicate in response to commands and bound
 * properties. There are two filters. One is a field search driven by CustomerSearchFieldName,
 * CustomerSearchText and CustomerSearchExact; the other is a live account-reference-or-name filter
 * driven by ACandNameFilterText. Assigning either one replaces the other, so they never combine.
 * The edit and new commands hand off to ViewController, and editing also needs a current item and
 * a database lock for that account. Each command is created on first read and cached in a field.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Reflection;
using SOLVOVIO.Model;
using SOLVOVIO.Properties;
using System.Text.RegularExpressions;

namespace SOLVOVIO.ViewModel
{
    class CustomerListViewModel : WorkspaceViewModel 
    {
        public CustomerListViewModel()
        {                        
            DisplayName = Resources.CustomerListViewModel_DisplayName;
        }

        public ICommand FilterCmd
        {
            get
            {
                // Each command is built on first access and then reused, so bindings that read the
                // property again get the same instance with its CanExecute wiring.
                if (_filterCmd == null)
                {
                    // Enabled whenever CustomerSearchText is not null; an empty string still
                    // counts, so the search can run with no text typed.
                    _filterCmd = new RelayCommand(param => this.FilterCmdExecuted(),
                                                  param => this.FilterCmdCanExecute()
                        );
                }
                return _filterCmd;

            }
        }

        public ICommand ClearFilterCmd
        {
            get
            {
                if (_clearFilterCmd == null)
                {
                    // Shares the search command's enable rule, so clearing is available exactly
                    // when searching is.
                    _clearFilterCmd = new RelayCommand(param => this.ClearFilterCmdExecuted(),
                                                  param => this.FilterCmdCanExecute()
                        );
                }
                return _clearFilterCmd;

            }
        }

        public ICommand ACandNameFilterCmd
        {
            get
            {
                if (_ACandNameFilterCmd == null)
                {
                    // Enabled while ACandNameFilterText is non-null, although the text setter
                    // already applies this filter on every change.
                    _ACandNameFilterCmd = new RelayCommand(param => this.ACandNameFilterCmdExecuted(),
                                                  param => this.ACandNameFilterCmdCanExecute()
                        );
                }
                return _ACandNameFilterCmd;

            }
        }

        public string[] CustomerSearchFieldOptions
        {
            // Built once and cached. Entry 0 is empty and stands for "all fields".
            // FilterAllCustomerFields uses every other entry as a property name looked up on
            // SdoSalesRecord by reflection, so these resource strings have to match property
            // names.
            get { return _customerSearchFieldOptions ?? (_customerSearchFieldOptions = new[] {
                "",
                Resources.Customer_Search_Field_Name,
                Resources.Customer_Search_Field_Account_Ref,
                Resources.Customer_Search_Field_Contact_Name,
                Resources.Customer_Search_Field_Trade_Contact,
                Resources.Customer_Search_Field_Address_1,
                Resources.Customer_Search_Field_Address_2,
                Resources.Customer_Search_Field_Address_3,
                Resources.Customer_Search_Field_Address_4,
                Resources.Customer_Search_Field_Address_5,
                Resources.Customer_Search_Field_Analysis_1,
                Resources.Customer_Search_Field_Analysis_2,
                Resources.Customer_Search_Field_Analysis_3,
                Resources.Customer_Search_Field_Fax,
                Resources.Customer_Search_Field_E_Mail,
                Resources.Customer_Search_Field_Status_Text,
                Resources.Customer_Search_Field_Telephone,
                Resources.Customer_Search_Field_Telephone_2,
                });
            }
        }

        /// <summary>
        /// Chooses exact, case-sensitive equality instead of case-insensitive regular expression
        /// matching; the change only takes effect the next time the filter is evaluated.
        /// </summary>
        public bool CustomerSearchExact
        {
            get { return _customerSearchExact; }
            set { _customerSearchExact = value; 
                  OnPropertyChanged("CustomerSearchExact");
            }
        }

        /// <summary>
        /// ClearFilterCmdExecuted resets this to 0, the empty entry; FilterCustomer reads
        /// CustomerSearchFieldName rather than this index.
        /// </summary>
        public int CustomerSearchFieldIdx
        {
            get { return _customerSearchFieldIdx; }
            set { _customerSearchFieldIdx = value;
                OnPropertyChanged("CustomerSearchFieldIdx");
            }
        }
        
        public string CustomerSearchText
        {
            get { return _customerSearchText; }
            set
            {
                _customerSearchText = value;
                OnPropertyChanged("CustomerSearchText");
            }
        }

        public string ACandNameFilterText
        {
            get { return _ACandNameFilterText; }
            set
            {
                _ACandNameFilterText = value;
                OnPropertyChanged("ACandNameFilterText");
                // Applying the filter inside the setter makes the list re-filter as the text
                // changes, without the command being invoked.
                ACandNameFilterCmdExecuted();
            }
        }

        /// <summary>
        /// Null or empty means search every field; otherwise the value names an SdoSalesRecord
        /// property that FilterCustomer reads by reflection.
        /// </summary>
        public string CustomerSearchFieldName
        {
            get { return _customerSearchFieldName; }
            set
            {
                _customerSearchFieldName = value;
                OnPropertyChanged("CustomerSearchFieldName");
            }
        }

        private void ClearFilterCmdExecuted()
        {
            // Removing the predicate shows all records again; the search inputs are then reset so
            // the bound controls show the cleared state.
            SalesRecordsView.Filter = null;            
            CustomerSearchFieldIdx = 0;
            CustomerSearchText = "";
        }

        private void FilterCmdExecuted()
        {
            // Assigning Filter makes the view re-evaluate every item now, and the predicate reads
            // the current search properties on each call.
            SalesRecordsView.Filter = FilterCustomer;
        }

        /// <summary>
        /// Items that are not SdoSalesRecord are hidden, and null property values never match.
        /// Example: field Name, text "smi", exact off, value "Smith" passes because the match
        /// ignores case; with exact on, only the value "smi" itself would pass.
        /// </summary>
        private bool FilterCustomer (object record)
        {
            if (!(record is SdoSalesRecord)) 
                return false;

            SdoSalesRecord customer = (SdoSalesRecord)record;
            
            if (string.IsNullOrEmpty(CustomerSearchFieldName))
                return FilterAllCustomerFields(customer);
           

            // GetProperty takes the field name verbatim, so it has to equal a public property name
            // on the record's runtime type.
            PropertyInfo property = customer.GetType().GetProperty(CustomerSearchFieldName);
            object rawVal = property.GetValue(customer, null);
            if (rawVal == null)
                return false;
            string val = rawVal.ToString();
            if (CustomerSearchExact)
            {
                return val == CustomerSearchText;
            }
            else
            {
                return SearchTextMatches(val);
            }

        }
        /// <summary>
        /// Tries each non-empty option in CustomerSearchFieldOptions order and stops at the first
        /// value that matches; null values are skipped, and if nothing matches the result is false.
        /// </summary>
        private bool FilterAllCustomerFields(SdoSalesRecord cust)
        {
            bool found = false;
            // The query is lazy, so properties are read one at a time and none after a match are
            // read once the loop breaks.
            foreach (var val in CustomerSearchFieldOptions.Where(field=>!string.IsNullOrEmpty(field)).Select(field=>cust.GetType().GetProperty(field)).Select(pi=>pi.GetValue(cust,null)))
            {
                if (val == null)
                    continue;
                string sval = val.ToString();
                
                if (CustomerSearchExact)
                {
                    found = sval == CustomerSearchText;
                }
                else
                {
                    found = SearchTextMatches(sval);
                }
                if (found)
                    break;
            }
            return found;
        }
        /// <summary>
        /// Treats the search text as a regular expression found anywhere in the value, ignoring
        /// case: "a.c" matches "ABC", and empty text matches every value. A null pattern throws
        /// ArgumentNullException, a subclass of ArgumentException, so it also yields false here.
        /// </summary>
        private bool SearchTextMatches(string val)
        {
            try
            {
                return Regex.Match(val, CustomerSearchText, RegexOptions.IgnoreCase).Success;
            }
            catch (ArgumentException)
            {
                // Search text that is not a valid pattern matches nothing.
                return false;
            }
        }
        /// <summary>
        /// Plain substring test on account reference or name, and it is case-sensitive: text "AB"
        /// keeps "AB01" and "XAB" but not "ab01".
        /// </summary>
        private bool FilterCustomerACandName (object record)
        {           
            if (!(record is SdoSalesRecord))
                return false;

            SdoSalesRecord customer = (SdoSalesRecord)record;
            return customer.AccountRef.Contains(ACandNameFilterText) || customer.Name.Contains(ACandNameFilterText);
        }

        private bool FilterCmdCanExecute()
        {
            return (CustomerSearchText != null);
        }


        private bool ACandNameFilterCmdCanExecute()
        {
            return (ACandNameFilterText != null);
        }

        private void ACandNameFilterCmdExecuted()
        {
            // Replaces any field-search predicate that was active.
            SalesRecordsView.Filter = FilterCustomerACandName;
        }
        
        public ICommand EditCustomerCmd
        {
            get
            {
                if (_editCustomerCmd == null)
                {
                    _editCustomerCmd = new RelayCommand(param => this.EditCustomerCmdExecuted(),
                                                  param => this.EditCustomerCmdCanExecute()
                        );
                }
                return _editCustomerCmd;

            }
        }

        /// <summary>
        /// Re-reads the selected record by account reference before opening it, so a record removed
        /// elsewhere is reported instead of being opened.
        /// </summary>
        private void EditCustomerCmdExecuted()
        {
            SdoSalesRecord salesRecord = this.CurrentSalesRecord;
            if (salesRecord != null)
            {
                SdoSalesRecord updatedSalesRecord = Sdo.Instance.UpdateSalesRecordFromSage(salesRecord.AccountRef);
                if (updatedSalesRecord == null)
                {
                    MessageBox.Show(Application.Current.MainWindow, "Record no longer exists");
                } else
                {
                    // The lock key is CustomerViewModel.AccountRefHash, the same key that view
                    // model uses when it changes account, so the list and the editor contend for
                    // one lock per key.
                    IDbLock recordLock = DbLock.GetLock(LockEntity.Customer, CustomerViewModel.AccountRefHash(salesRecord.AccountRef), EntityAction.Edit);
                    if (recordLock.LockState == LockState.Locked)
                    {
                        // The acquired lock is passed on to ViewController.EditCustomer and is not
                        // released here; afterwards SalesRecordsView is re-announced so bindings
                        // re-read it.
                        ViewController.EditCustomer(salesRecord.AccountRef, recordLock);
                        OnPropertyChanged("SalesRecordsView");
                    }
                    else
                        recordLock.ShowUserMessage();
                
                }
            }
        }
        

        private bool EditCustomerCmdCanExecute()
        {
            // Editing needs a current item in the view; with nothing selected the command is
            // disabled.
            return this.CurrentSalesRecord != null;
        }


        public ICommand NewCustomerCmd
        {
            get
            {
                if (_newCustomerCmd == null)
                {
                    _newCustomerCmd = new RelayCommand(NewCustomerCmdExecuted, NewCustomerCmdCanExecute);
                }
                return _newCustomerCmd;
            }
        }

        private void NewCustomerCmdExecuted(object param)
        {
            ViewController.NewCustomer();
            OnPropertyChanged("SalesRecordsView");
        }

        private bool NewCustomerCmdCanExecute(object param)
        {
            return true;
        }

        public ICommand RefreshCmd
        {
            get
            {
                if (_refreshCmd == null)
                {
                    _refreshCmd = new RelayCommand(RefreshCmdExecuted, RefreshCmdCanExecute);
                }
                return _refreshCmd;
            }
        }

        private void RefreshCmdExecuted(object param)
        {
            // Reloads the shared collection this view wraps; the view keeps its own sort and
            // Filter.
            Sdo.Instance.RefreshSalesRecords();
        }

        private bool RefreshCmdCanExecute(object param)
        {
            return true;
        }
        
        public ListCollectionView SalesRecordsView
        {

            get
            {
                // Created once over Sdo.Instance.SalesRecords and sorted by AccountRef ascending,
                // so every filter and the current-item selection live on this single view.
                if (_salesRecordsView == null)
                {
                    _salesRecordsView = new ListCollectionView(Sdo.Instance.SalesRecords);

                    _salesRecordsView.SortDescriptions.Add(new SortDescription("AccountRef",
                                                                               ListSortDirection.Ascending));
                }
                return _salesRecordsView;
            }
        }

        /// <summary>
        /// Follows the view's current item. It is null when nothing is current or the item is not
        /// an SdoSalesRecord, and EditCustomerCmdCanExecute relies on that.
        /// </summary>
        public SdoSalesRecord CurrentSalesRecord {  get { return this.SalesRecordsView.CurrentItem as SdoSalesRecord; } }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        ListCollectionView _salesRecordsView;
        RelayCommand _clearFilterCmd;
        int _customerSearchFieldIdx;
        string _customerSearchFieldName;
        string[] _customerSearchFieldOptions;
        string _customerSearchText;
        string _ACandNameFilterText;
        bool _customerSearchExact;
        RelayCommand _editCustomerCmd;
        RelayCommand _filterCmd;
        RelayCommand _newCustomerCmd;
        RelayCommand _ACandNameFilterCmd;
        RelayCommand _refreshCmd;

    }
}
