/*
 * View-model state and commands for importing templates from a CSV or text file. A single
 * TemplateImport settings row, always stored under key 1 with the ID "Template1", is loaded or
 * created by EditRecord and written back by the save command, which replaces that row inside a
 * transaction. The browse command puts the chosen file path into StrFileName for binding. Modules
 * and price-update percentages are loaded lazily from a database context, and the two registration
 * flags ask a short-lived SettingsViewModel for activation status on every read.
 */
using Microsoft.Win32;
using SOLVOVIO.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Windows.Data;
using System.Windows.Input;
using NLog;


namespace SOLVOVIO.ViewModel
{
    internal partial class TemplateImportViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        #region Private Members

        SdoCustomerAddress _registeredAddress;
        private ObservableCollection<TemplateMst> _templates;
        private ObservableCollection<TemplateMst> _templatesNextDate;
        private ObservableCollection<TemplateMst> _templatePostingNumbers;
        private ObservableCollection<PostedInvoiceMst> _invoices;
        TemplateAuditTrail _templateAuditTrail;
        RepeatBillingDB _context;
        RepeatBillingDB _contextAudit;
        RepeatBillingDB _contextDtl;
        RepeatBillingDB _contextNextDate;
        RepeatBillingDB _contextPostingNumbers;
        RepeatBillingDB _thiscontext;
        private int _templateID;
        public bool bInvoiceImport = false;
        private ListCollectionView _templateRowsView;
        private ListCollectionView _invoiceRowsView;
        private ListCollectionView _modulesView;
        private ObservableCollection<Module> _modules;
        private ListCollectionView _priceUpdatePercentagesView;
        private ObservableCollection<PriceUpdatePercentage> _priceUpdatePercentages;
        private readonly ObservableCollection<TemplateItemDetailViewModel> _templateRows = new ObservableCollection<TemplateItemDetailViewModel>();
        private readonly ObservableCollection<InvoiceItemDetailViewModel> _invoiceRows = new ObservableCollection<InvoiceItemDetailViewModel>();
        /// <summary>
        /// Keyed by string; 5 is only the starting capacity, and the dictionary grows past it as
        /// entries are added.
        /// </summary>
        private readonly Dictionary<string, TaxAnalysis> _taxAnalyses = new Dictionary<string, TaxAnalysis>(5);
        TemplateDtl _templateDtl;
        PostedInvoiceDtl _postedInvoiceDtl;
        TemplateImport _templateImport;
        TemplateMst _templateMst, _templateMstNextDate;
        PostedInvoiceMst _postedInvoiceMst;
        TemplateImport _oldValues;
        RelayCommand _BtnSaveCommand, _BtnCloseCommand, _BtnValidateCommand;
        RelayCommand _BtnImportCommand;
        private RelayCommand _BtnBrowseCommand;

        private RelayCommand _BtnSetNextInvoice;
        private RelayCommand _BtnSetFirstInvoiceDate;
        private RelayCommand _BtnSetPostingNumbers;
        private String _StrCourierName = String.Empty, _StrFileName = String.Empty;

        ObservableCollection<SdoCourierWWWData> _Couriers;
        /// <summary>
        /// Starts at 1, so a bound selector shows its second entry until SelectedIndex changes.
        /// </summary>
        private int _selectedIndex = 1;
        private List<ValidationError> _ValidationList;
        private List<ImportedTemplate> _ImportList;
        private SdoSalesRecord _salesRecord;
        private SdoCourierWWWData _courierRecord;
        private SdoNominalRecord _nominalRecord;
        private SdoBankRecord _bankRecord;
        private SdoStockRecord _stockRecord;
        string _accountRef = "";
        string _nominalCode = "";
        string _bankCode = "";
        string _stockCode = "";
        private RelayCommand _editCmd;
        private bool _saveNeeded;
        private const int MaxCommentLen = 60;
        private const int MaxDetailLen = 4000;





        #endregion // Fields
        #region Constructors

        /// <summary>
        /// Chains to the TemplateImport constructor with a fresh entity, then gives it the same
        /// fixed key 1 and "Template1" ID that EditRecord and the save command use.
        /// </summary>
        public TemplateImportViewModel()

            : this(new TemplateImport())

        {
            TemplateImport.ID = 1;
            TemplateImport.ImportTemplateID = "Template1";

        }
        /// <summary>
        /// A new SettingsViewModel is built and disposed on every read, on both branches, so each
        /// read queries the status again; any status other than NotActivated counts as registered.
        /// </summary>
        public bool bKPRegistered
        {
            get
            {
                SettingsViewModel vm = new SettingsViewModel();
                if (vm.GetKPActivationStatus() == ActivationStatus.NotActivated)
                {
                  
                    vm.Dispose();
                    return false;
                }
                else
                {
                    vm.Dispose();
                    return true;
                }
            }

        }
        /// <summary>
        /// _context is replaced with a new DbHelper context on every read, but the collection is
        /// loaded only on the first read. Later reads return the Local view of whichever context
        /// did that first load, so the returned items stay tracked by that context.
        /// </summary>
        public ObservableCollection<PriceUpdatePercentage> PriceUpdatePercentages
        {
            get
            {
                _context = DbHelper.GetDb();
                if (_priceUpdatePercentages == null)
                {
                    _context.PriceUpdatePercentages.Load();
                    _priceUpdatePercentages = _context.PriceUpdatePercentages.Local;
                }
                return _priceUpdatePercentages;
            }
        }

        /// <summary>
        /// Same lazy pattern as PriceUpdatePercentages, and it shares the _context field with it
        /// and with EditRecord, so reading either property reassigns the context those methods see.
        /// </summary>
        public ObservableCollection<Module> Modules
        {
            get
            {
                _context = DbHelper.GetDb();
                if (_modules == null)
                {
                    _context.Modules.Load();
                    _modules = _context.Modules.Local;
                }
                return _modules;
            }
        }
        /// <summary>
        /// Same check as bKPRegistered, but using the TM activation status.
        /// </summary>
        public bool bTMRegistered
        {
            
            get
            {
                SettingsViewModel vm = new SettingsViewModel();
                if (vm.GetTMActivationStatus() == ActivationStatus.NotActivated)
                {
                    
                    vm.Dispose();
                    return false;
                }
                else
                {
                    vm.Dispose();
                    return true;
                }
            }

        }
        public TemplateImportViewModel(TemplateImport templateImport)
        {
            _templateImport = templateImport;
            // The invoice history import reads the stored invoices through it.
            Context = DbHelper.GetDb();
        }
      
        /// <summary>
        /// Factory equivalent of the TemplateImport constructor; the caller's entity becomes the
        /// one saved by BtnSaveCommand.
        /// </summary>
        public static TemplateImportViewModel EditImportTemplate(TemplateImport templateImport)
        {
            return new TemplateImportViewModel(templateImport);
        }
        /// <summary>
        /// Called by EditRecord when no row with key 1 is found; the TemplateID argument is not
        /// read.
        /// </summary>
        private void NewRecord(string TemplateID)
        {
            _context = DbHelper.GetDb();
            _templateImport = _context.TemplateImports.Create();
            _templateID = 1;
            _templateImport.ID = 1;
            _templateImport.ImportTemplateID = "Template1";
            _templateImport = _context.TemplateImports.Create();
            _context.SaveChanges();
        }

        /// <summary>
        /// The TemplateID argument is not used: the lookup always uses key 1. Find checks entities
        /// already tracked by the new context before querying the database, and a null result falls
        /// through to NewRecord.
        /// </summary>
        public void EditRecord(string TemplateID)
        {
            _context = DbHelper.GetDb();
            
            _templateID = 1;
           
            _templateImport = _context.TemplateImports.Find(_templateID);
            if (_templateImport == null)
            {
                NewRecord("Template1");
            }

        }

        /// <summary>
        /// Raises change notification for all properties so every binding re-reads its value, for
        /// example after TemplateImport has been replaced.
        /// </summary>
        public void Refresh()
        {
            OnAllPropertyChanged();
        }

        #endregion // Constructors
        #region Public Properties

        public TemplateImport TemplateImport
        {
            get { return _templateImport; }
        }

        /// <summary>
        /// The setter only raises PropertyChanged; the value shown comes from _StrFileName, which
        /// BtnBrowseCommandExecuted writes first.
        /// </summary>
        public string StrFileName
        {
            get { return _StrFileName; }
            set
            {
                OnPropertyChanged("StrFileName");
            }
        }

        public String StrCourierName
        {
            get{return _StrCourierName;}
            set
            {
                OnPropertyChanged("StrCourierName");
            }
        }
        /// <summary>
        /// As with StrFileName, the setter raises notification without storing the value, so the
        /// getter keeps returning _selectedIndex.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                OnPropertyChanged("SelectedIndex");
            }
        }

        public List<ValidationError> ValidationList
        {
            get
            {
                return _ValidationList;
            }
            set
            {
                OnPropertyChanged("ValidationList");
            }

        }
        public List<ImportedTemplate> ImportList
        {
            get
            {
                return _ImportList;
            }
            set
            {
                OnPropertyChanged("ImportList");
            }
        }


        #endregion // Public Properties

        #region Presentation Properties

        /// <summary>
        /// Gets or sets the repeat billing context for this workspace.
        /// </summary>
        public RepeatBillingDB Context
        {
            get;
            set;
        }


        /// <summary>
        /// A specialised IsDirty flag
        /// </summary>
        protected bool SaveNeeded
        {
            get { return _saveNeeded; }

        }

        /// <summary>
        /// When dontsave is true and SaveNeeded is set, the entity's current values are overwritten
        /// from the _oldValues snapshot through the context's change tracker. Bindings are then
        /// refreshed and the dirty flag cleared; in every other case the entity is left as it is.
        /// </summary>
        public void Close(bool dontsave)
        {
            // Not exactly the way the MVVM pattern would define it,
            // but this makes using popup windows much easier.
            if (SaveNeeded & dontsave)
            {

                var Set = Context.Entry(TemplateImport);
                Set.CurrentValues.SetValues(_oldValues);
                OnAllPropertyChanged();
                _saveNeeded = false;

            }

        }
        #endregion // Presentation Properties

        #region "Validation"
       

        /// <summary>
        /// IDataErrorInfo per-column lookup: it returns null for every column, which WPF binding
        /// validation treats as no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;



                return result;
            }
        }

        public string Error { get; private set; }

        #endregion // "Validation"

        #region Save Data Command


        /// <summary>
        /// Created once on first access through the ?? assignment, so every binding shares one
        /// RelayCommand instance.
        /// </summary>
        public ICommand BtnBrowseCommand
        {
            get
            {
                return _BtnBrowseCommand ?? (_BtnBrowseCommand = new RelayCommand(BtnBrowseCommandExecuted, BtnBrowseCommandCanExecute));
            }
        }

        /// <summary>
        /// Always true, so the browse button is never disabled.
        /// </summary>
        private bool BtnBrowseCommandCanExecute(object obj)
        {
            return true;
        }

        private void BtnBrowseCommandExecuted(object obj)
        {
            // The filter offers two choices, CSV and TXT. DefaultExt adds .csv when the user types
            // a name without an extension.
            OpenFileDialog od = new OpenFileDialog();
            od.DefaultExt = ".csv";
            od.Filter = "CSV Files (*.csv)|*.CSV|TXT Files (*.txt)|*.txt";
            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and a
            // null result as no selection.
            if (od.ShowDialog() == true)
            {
                String filename = od.FileName.ToString();
                // The backing field must be written before the property assignment, because the
                // StrFileName setter only raises PropertyChanged and does not store the value.
                _StrFileName = filename;
                StrFileName = _StrFileName;

            }

        }

        public ICommand BtnSaveCommand
        {
            get
            {
                return _BtnSaveCommand ?? (_BtnSaveCommand = new RelayCommand(BtnSaveCommandExecuted, BtnSaveCommandCanExecute));
            }
        }

        private bool BtnSaveCommandCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Replaces the stored row under key 1 with the view model's entity inside one transaction.
        /// With the input [row 1 exists], the row is removed and saved, then _templateImport is
        /// added as key 1 and saved again before Commit. Deleting first keeps the Add from
        /// colliding with the existing key. If anything throws before Commit, disposing the
        /// transaction rolls both changes back.
        /// </summary>
        private void BtnSaveCommandExecuted(object obj)
        {
            TemplateImport entity;
             using (var db = DbHelper.GetDb())
            using (var transaction = db.Database.BeginTransaction())
            {


                entity = db.TemplateImports.Find(1);
                if (entity != null)
                {
                    db.TemplateImports.Remove(entity);
                    db.SaveChanges();
                }

                entity = db.TemplateImports.Create();
                // The object from Create is discarded; the entity actually added is
                // _templateImport itself, re-keyed to 1 and "Template1".
                entity = _templateImport;
                entity.ID = 1;
                entity.ImportTemplateID = "Template1";
                db.TemplateImports.Add(entity);
                db.SaveChanges();
                transaction.Commit();
            }

        }

        /// <summary>
        /// Lazily created once, like BtnBrowseCommand; BtnValidateCommandCanExecute always returns
        /// true, so validation can always be started.
        /// </summary>
        public ICommand BtnValidateCommand
        {
            get
            {
                return _BtnValidateCommand ?? (_BtnValidateCommand = new RelayCommand(BtnValidateCommandExecuted, BtnValidateCommandCanExecute));
            }
        }

        private bool BtnValidateCommandCanExecute(object obj)
        {
            return true;
        }

       
        #endregion // Save Data Commands
    }
}
