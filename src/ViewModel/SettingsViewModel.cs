/*
 * Presents the application's settings for data binding and keeps them in
 * Properties.Settings.Default, which most properties read and write directly with no copy held
 * here. Any change to that settings object sets _settingsChanged, which enables SaveCmd and makes
 * Close ask whether to save or reload. Close also compares the values listed in PrevFields against
 * a snapshot taken in the constructor and sets NeedRestart if any differ. The company list is
 * built lazily from the folder in SageDataPath, and its current item writes the company path,
 * version and engine ProgID back into the settings. The IDataErrorInfo indexer supplies per-field
 * messages that drive validation, several command CanExecute checks and the prompt in
 * ValidateOnClose, and a QualatixEncryption instance answers activation queries for each module.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using SOLVOVIO.Model;
using SOLVOVIO.View;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// WPF bindings call the IDataErrorInfo indexer by property name. Several CanExecute methods
    /// and ValidateOnClose call the same indexer, so one set of rules governs both the on-screen
    /// errors and which actions are allowed.
    /// </summary>
    internal class SettingsViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        /// <summary>
        /// A null value means the company list must be rebuilt on the next CompanyList read; the
        /// SageDataPath setter clears it for that reason.
        /// </summary>
        private List<CompanyFileInfo> _companyInfos;
        /// <summary>
        /// The current item of this view decides which company's path, version and ProgID are
        /// stored in the settings.
        /// </summary>
        private ListCollectionView _companyInfoView;
        private ICommand _resetCmd;
        private ICommand _saveCmd;
        private ICommand _searchforSageFolderCmd;
        private ICommand _searchforSqlCompactFilePathCmd;
        private ICommand _searchforAccessDbPathCmd;
        private ICommand _importAccessDataCmd;
        private ICommand _clearDbCmd;
        private ICommand _createDbCmd;
        private ICommand _testDbConnectionCmd;
        private ICommand _checkSnoCmd;
        private ICommand _clearPhantomLocksCmd;
        /// <summary>
        /// Set by the settings PropertyChanged handler and cleared by SaveCmdExecuted. Any write to
        /// Properties.Settings.Default sets it, including writes made inside getters that fill in
        /// defaults, such as SqlCompactFilePath or SageDataPath.
        /// </summary>
        private bool _settingsChanged;

        /// <summary>
        /// Stored in the RBDBType setting as the member name. SqlCompact has the value 0, so it is
        /// what ServerType returns when the stored text cannot be parsed.
        /// </summary>
        public enum DbServerType
        {
            SqlCompact,
            SqlExpress
        }

        /// <summary>
        /// Setting names whose string values are captured at construction and compared in Close; if
        /// any of them differ by then, NeedRestart is set.
        /// </summary>
        private static readonly string[] PrevFields =
        {
            "RBDBSqlCompactFilePath",
            "RBDBSqlExpressDBName",
            "RBDBSqlExpressServerName",
            "RBDBSqlExpressUserName",
            "RBDBType",
            "SageCompanyPath",
            "SageDataPath"
        };

        /// <summary>
        /// Holds the ToString form of each PrevFields setting as it was when this view model was
        /// created, keyed by setting name.
        /// </summary>
        private readonly Dictionary<string, string> _prevValues =
            new Dictionary<string, string>(PrevFields.Count());

        /// <summary>
        /// The field initializers for _bfe and _prevValues run before this body, so both are ready
        /// when it uses them.
        /// </summary>
        public SettingsViewModel()
        {
            // From now on every write to any setting marks the view model as changed, whatever the
            // source of the write.
            Properties.Settings.Default.PropertyChanged += OnDefaultOnPropertyChanged;

            LicenceId = _bfe.GetLicenceId();
            _bfe.SetActivationKey(ActivationKey);
            // ExpiryDate keeps its default DateTime value unless the key gives a status other than
            // NotActivated and the key is registered for RB.
            if (_bfe.Status != ActivationStatus.NotActivated && _bfe.RegisteredForRB) ExpiryDate = _bfe.ExpiryDate;

            // The snapshot is taken after the activation calls above, so it reflects the settings
            // as loaded at this point, before the user edits anything.
            foreach (string s in PrevFields) _prevValues[s] = Properties.Settings.Default[s].ToString();
        }

        private void OnDefaultOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _settingsChanged = true;
        }
        /// <summary>
        /// Set to true only by Close, and only when a PrevFields setting ends up different from the
        /// snapshot. Nothing in this class sets it back to false.
        /// </summary>
        public bool NeedRestart { get; set; }

        #region Properties and Variables

        /// <summary>
        /// The setter only stores the key. Status and expiry are evaluated again only when
        /// CheckSnoCmd runs.
        /// </summary>
        public string ActivationKey
        {
            get => Properties.Settings.Default.QualaTixActivationKey;
            set
            {
                Properties.Settings.Default.QualaTixActivationKey = value;
                OnPropertyChanged(nameof(ActivationKey));
            }
        }
        private readonly QualatixEncryption _bfe = new QualatixEncryption();
        private string _licenceId;
        /// <summary>
        /// Filled once in the constructor from _bfe.GetLicenceId().
        /// </summary>
        public string LicenceId
        {
            get => _licenceId;
            set
            {
                _licenceId = value;
                OnPropertyChanged(nameof(LicenceId));
            }
        }

        private DateTime _expiryDate;
        public DateTime ExpiryDate
        {
            get => _expiryDate;
            set
            {
                _expiryDate = value;
                OnPropertyChanged(nameof(ExpiryDate));
            }
        }

        #region Database Settings

        /// <summary>
        /// The getter has a side effect. For SqlCompact, when no file path is stored but a company
        /// path is, it writes a default path derived from the company path. For example, a company
        /// path of C:\Data\Co1 becomes C:\Data\Co1\RepeatBillingDB.dta. That write also marks the
        /// settings as changed.
        /// </summary>
        public string SqlCompactFilePath
        {
            get
            {
                if ((DbServerType)ServerType == DbServerType.SqlCompact)
                {
                    if (string.IsNullOrEmpty(Properties.Settings.Default.RBDBSqlCompactFilePath))
                    {
                        if (!string.IsNullOrEmpty(
                                Properties.Settings.Default.SageCompanyPath))
                            Properties.Settings.Default.RBDBSqlCompactFilePath =
                                Properties.Settings.Default.SageCompanyPath + @"\RepeatBillingDB.dta";
                    }
                }
                return Properties.Settings.Default.RBDBSqlCompactFilePath;
            }
            set
            {
                Properties.Settings.Default.RBDBSqlCompactFilePath = value;
                OnPropertyChanged(nameof(SqlCompactFilePath));
            }
        }

        /// <summary>
        /// This property and the other SqlExpress pass-throughs raise no PropertyChanged of their
        /// own. _settingsChanged is still set through the settings event.
        /// </summary>
        public string SqlExpressServerName
        {
            get => Properties.Settings.Default.RBDBSqlExpressServerName;
            set => Properties.Settings.Default.RBDBSqlExpressServerName = value;
        }

        public string SqlExpressDbName
        {
            get => Properties.Settings.Default.RBDBSqlExpressDBName;
            set => Properties.Settings.Default.RBDBSqlExpressDBName = value;
        }

        public string SqlExpressUserName
        {
            get => Properties.Settings.Default.RBDBSqlExpressUserName;
            set => Properties.Settings.Default.RBDBSqlExpressUserName = value;
        }

        /// <summary>
        /// The setting holds only the output of EncryptString. The getter reverses it with
        /// DecryptString and converts the result back to a plain string for binding.
        /// </summary>
        public string SqlExpressPassword
        {
            get =>
                Encryption.ToInsecureString(Encryption.DecryptString(Properties.Settings.Default.RBDBSqlExpressPassword));
            set =>
                Properties.Settings.Default.RBDBSqlExpressPassword =
                    Encryption.EncryptString(Encryption.ToSecureString(value));
        }

        public bool SqlExpressSqlAuth
        {
            get => Properties.Settings.Default.RBDBSqlExpressSqlAuth;
            set => Properties.Settings.Default.RBDBSqlExpressSqlAuth = value;
        }

        #endregion

        /// <summary>
        /// Enum.TryParse leaves ret at its default when parsing fails. "SqlExpress" gives
        /// SqlExpress, while empty or unknown text gives SqlCompact. Numeric text is also accepted,
        /// so "1" gives SqlExpress.
        /// </summary>
        public DbServerType ServerType
        {
            get
            {
                Enum.TryParse(Properties.Settings.Default.RBDBType, out DbServerType ret);
                return ret;
            }
            set
            {
                Properties.Settings.Default.RBDBType = value.ToString();
                OnPropertyChanged(nameof(ServerType));
            }
        }
        /// <summary>
        /// Built on first read and stays null while SageDataPath is empty. A ListCollectionView
        /// over a non-empty list starts with its first item current, so without a path match the
        /// first company becomes the selected company.
        /// </summary>
        public ListCollectionView CompanyList
        {
            get
            {
                if (_companyInfos == null)
                {
                    if (!string.IsNullOrEmpty(SageDataPath))
                    {
                        _companyInfos = Sdo.GetCompanyNames(SageDataPath);
                        _companyInfoView = new ListCollectionView(_companyInfos);
                        _companyInfoView.CurrentChanged += CompanyInfoViewOnCurrentChanged;

                        // The saved company is preselected by an exact path match. When nothing
                        // matches, the view's default current item applies and the handler is run
                        // once to store the saved company settings from it.
                        bool matched = false;
                        foreach (CompanyFileInfo cfi in _companyInfoView)
                        {
                            if (cfi.Path != Properties.Settings.Default.SageCompanyPath) continue;
                            _companyInfoView.MoveCurrentTo(cfi);
                            matched = true;
                            break;
                        }
                        if (!matched && _companyInfoView.CurrentItem != null)
                            CompanyInfoViewOnCurrentChanged(_companyInfoView, EventArgs.Empty);
                    }
                }
                return _companyInfoView;
            }
        }

        /// <summary>
        /// When the selection is a different company, the path, version and ProgID are stored. The
        /// local database path is then cleared so that SqlCompactFilePath works it out again from
        /// the new company path. When the selection matches the saved company, only the version and
        /// ProgID are refreshed.
        /// </summary>
        private void CompanyInfoViewOnCurrentChanged(object sender, EventArgs eventArgs)
        {
            CompanyFileInfo cfi = (CompanyFileInfo)_companyInfoView.CurrentItem;

            if (cfi != null && string.Compare(Properties.Settings.Default.SageCompanyPath, cfi.Path, StringComparison.Ordinal) != 0)
            {
                Properties.Settings.Default.SageCompanyPath = cfi.Path;
                Properties.Settings.Default.SageVersion = cfi.Version;
                // The ProgID is built from the first two characters of the version, so "24.1"
                // gives "SDOEngine.24". The version string must be at least two characters long.
                Properties.Settings.Default.SageProgID = "SDOEngine." + cfi.Version.Substring(0, 2);
                Properties.Settings.Default.RBDBSqlCompactFilePath = "";
                OnPropertyChanged(nameof(SageCompanyPath));
                OnPropertyChanged(nameof(SageCompanyName));
                OnPropertyChanged(nameof(SqlCompactFilePath));
            }
            else if (cfi != null)
            {
                // This branch is reached when MoveCurrentTo selects the company already saved, so
                // the stored path stays as it is.
                Properties.Settings.Default.SageVersion = cfi.Version;
                Properties.Settings.Default.SageProgID = "SDOEngine." + cfi.Version.Substring(0, 2);
            }
        }

        /// <summary>
        /// This property and the ones after it, down to DefaultInvoiceToSystemDate, read and write
        /// their settings directly. The view is notified only through bindings that re-read them,
        /// not through PropertyChanged from this class.
        /// </summary>
        public string SageDefaultUserName
        {
            get => Properties.Settings.Default.SageDefaultUserName;
            set => Properties.Settings.Default.SageDefaultUserName = value;
        }

        public string SageDefaultPassword
        {
            get =>
                Encryption.ToInsecureString(Encryption.DecryptString(Properties.Settings.Default.SageDefaultPassword));
            set =>
                Properties.Settings.Default.SageDefaultPassword = Encryption.EncryptString(Encryption.ToSecureString(value));
        }

        /// <summary>
        /// The getter fills an empty setting from Sdo.GetDefaultSagePath(), which also marks the
        /// settings as changed.
        /// </summary>
        public string SageDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.SageDataPath))
                {
                    Properties.Settings.Default.SageDataPath = Sdo.GetDefaultSagePath();
                }
                return Properties.Settings.Default.SageDataPath;
            }
            set
            {
                Properties.Settings.Default.SageDataPath = value;
                // Clearing the list forces CompanyList to re-read the companies from the new
                // folder. The CompanyList notification that follows makes the view fetch it.
                _companyInfos = null;
                OnPropertyChanged(nameof(CompanyList));
                OnPropertyChanged(nameof(SageDataPath));
            }
        }

        /// <summary>
        /// Read-only here. Only CompanyInfoViewOnCurrentChanged writes the underlying setting.
        /// </summary>
        public string SageCompanyPath => Properties.Settings.Default.SageCompanyPath;

        /// <summary>
        /// Reading this may build CompanyList. It returns an empty string when there is no list or
        /// no current company, and the SageCompanyName validation rule treats that as an error.
        /// </summary>
        public string SageCompanyName
        {
            get
            {
                CompanyFileInfo cfi = (CompanyFileInfo)CompanyList?.CurrentItem;
                return cfi == null ? "" : cfi.Name;
            }
        }

        public bool SageAutoLogin
        {
            get => Properties.Settings.Default.SageAutoLogin;
            set => Properties.Settings.Default.SageAutoLogin = value;
        }

        public int IgnoreInvoiceLessThanDays
        {
            get => Properties.Settings.Default.IgnoreInvoiceLessThanDays;
            set => Properties.Settings.Default.IgnoreInvoiceLessThanDays = value;
        }

        public int IgnoreInvoiceGreaterThanDays
        {
            get => Properties.Settings.Default.IgnoreInvoiceGreaterThanDays;
            set => Properties.Settings.Default.IgnoreInvoiceGreaterThanDays = value;
        }
        public int POWarningDays
        {
            get => Properties.Settings.Default.POWarningDays;
            set => Properties.Settings.Default.POWarningDays = value;
        }
        public string DefaultFrequency
        {
            get => Properties.Settings.Default.DefaultFrequency;
            set => Properties.Settings.Default.DefaultFrequency = value;
        }
        public string DefaultInvoiceType
        {
            get => Properties.Settings.Default.DefaultInvoiceType;
            set => Properties.Settings.Default.DefaultInvoiceType = value;
        }
        public string SageQuotePostsTo
        {
            get => Properties.Settings.Default.SageQuotePostsTo;
            set => Properties.Settings.Default.SageQuotePostsTo = value;
        }
        public bool DeaultBillingToSystemDate
        {
            get => Properties.Settings.Default.DeaultBillingToSystemDate;
            set => Properties.Settings.Default.DeaultBillingToSystemDate = value;
        }
        public bool DefaultInvoiceToSystemDate
        {
            get => Properties.Settings.Default.DefaultInvoiceToSystemDate;
            set => Properties.Settings.Default.DefaultInvoiceToSystemDate = value;
        }
        
        /// <summary>
        /// Loaded once, and only after DbHelper.CheckDbConnection(true) succeeds. The Local
        /// collection stays tied to the context returned by GetDb. If an exception occurs, the
        /// field stays null and the load is tried again on the next read.
        /// </summary>
        private ObservableCollection<Frequency> _frequencies;
        public ObservableCollection<Frequency> Frequencies
        {
            get
            {
                if (_frequencies == null && DbHelper.CheckDbConnection(true))
                {
                    try
                    {
                        RepeatBillingDB repeatBillingDB = DbHelper.GetDb();
                        // A null context returns null without caching anything, so the next read
                        // tries again.
                        if (repeatBillingDB == null) return null;
                        repeatBillingDB.Frequencies.Load();
                        _frequencies = repeatBillingDB.Frequencies.Local;
                    }
                    catch
                    {
                        // ignored
                    }
                }
                return _frequencies;
            }
        }
        /// <summary>
        /// A copy of TemplateViewModel.DefInvoiceTypes is made on first read. Later changes to the
        /// source list do not show up here.
        /// </summary>
        private ObservableCollection<string> _invoiceTypes;
        public ObservableCollection<string> InvoiceTypes
        {
            get => _invoiceTypes ?? (_invoiceTypes = new ObservableCollection<string>(TemplateViewModel.DefInvoiceTypes));
        }
        private ObservableCollection<string> _SageQuotePostsTos;
        public ObservableCollection<string> SageQuotePostsTos
        {
            get => _SageQuotePostsTos ?? (_SageQuotePostsTos = new ObservableCollection<string>(TemplateViewModel.SageQuotePostsTos));
        }


        #endregion

        #region Commands

        /// <summary>
        /// Every command is created on first access and cached in its field, so bindings always see
        /// the same instance.
        /// </summary>
        public ICommand SearchforSqlCompactFilePathCmd => _searchforSqlCompactFilePathCmd ?? (_searchforSqlCompactFilePathCmd =
              new RelayCommand(
                  param => SearchforSqlCompactFilePathCmdExecuted(),
                  param => SearchforSqlCompactFilePathCmdCanExecute()));
        private bool SearchforSqlCompactFilePathCmdCanExecute() => true;
        /// <summary>
        /// The dialog opens at the current database file path and offers only .sdf files. Assigning
        /// the chosen file raises the notification for SqlCompactFilePath.
        /// </summary>
        private void SearchforSqlCompactFilePathCmdExecuted()
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                InitialDirectory = SqlCompactFilePath,
                DefaultExt = ".sdf",
                Filter = "Database files (.sdf)|*.sdf"
            };
            if (dlg.ShowDialog() == true) SqlCompactFilePath = dlg.FileName;
        }

        public ICommand SearchforSageFolderCmd => _searchforSageFolderCmd ?? (_searchforSageFolderCmd = new RelayCommand(
            param => SearchforSageFolderCmdExecuted(),
            param => SearchforSageFolderCmdCanExecute()));
        private bool SearchforSageFolderCmdCanExecute() => true;
        /// <summary>
        /// A Windows Forms folder dialog opens at the stored data path. Cancelling leaves
        /// everything unchanged.
        /// </summary>
        private void SearchforSageFolderCmdExecuted()
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = Properties.Settings.Default.SageDataPath,
                ShowNewFolderButton = false,
                Description = Properties.Resources.SearchforSageFolderDlgTitle
            };
            System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // Going through the property setter rather than the setting itself rebuilds the
                // company list for the new folder.
                SageDataPath = folderDlg.SelectedPath;
            }
        }

        public ICommand SaveCmd => _saveCmd ?? (_saveCmd = new RelayCommand(
                                             (param) => SaveCmdExecuted(),
                                             (param) => SaveCmdCanExecute()));
        /// <summary>
        /// Enabled only after a setting has changed since construction or the last save.
        /// </summary>
        private bool SaveCmdCanExecute() => _settingsChanged;
        private void SaveCmdExecuted()
        {
            Properties.Settings.Default.Save();
            _settingsChanged = false;
        }
        /// <summary>
        /// If there are unsaved changes, Yes persists them and No reloads the stored values,
        /// discarding the edits. Only after that is the restart check made, so it compares the
        /// values that will actually remain.
        /// </summary>
        public void Close()
        {
            if (_settingsChanged)
            {
                if (MessageBox.Show("Save changes?", "Close Settings",
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    Properties.Settings.Default.Save();
                else
                {
                    // Reload restores the last saved values. A value saved earlier through SaveCmd
                    // therefore still counts as changed against the snapshot.
                    Properties.Settings.Default.Reload();
                }
            }
            // Values are compared as strings. For example, RBDBType changing from "SqlCompact" to
            // "SqlExpress" and being kept sets NeedRestart, while only editing the default
            // frequency does not.
            if (PrevFields.All(prevField => _prevValues[prevField] == Properties.Settings.Default[prevField].ToString())) return;
            NeedRestart = true;
        }

        public ICommand ResetCmd => _resetCmd ?? (_resetCmd = new RelayCommand(
                                              (param) => ResetCmdExecuted(),
                                              (param) => ResetCmdCanExecute()));
        private bool ResetCmdCanExecute() => true;
        /// <summary>
        /// Asks for confirmation, then restores every setting to its default value.
        /// </summary>
        private void ResetCmdExecuted()
        {
            if (MessageBox.Show(
                    "Are you sure you want to reset? This will revert all settings back to their default values.",
                    "Reset Settings", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            Properties.Settings.Default.Reset();
            // Called because many properties here never raise their own notifications, and the
            // view must pick up the restored values.
            OnAllPropertyChanged();
        }

        //
        // Access Database Settings
        //
        private string _accessDbPath;
        /// <summary>
        /// Held only in memory and not written to the settings. It does not affect
        /// _settingsChanged, Save or the restart check.
        /// </summary>
        public string AccessDbPath
        {
            get => _accessDbPath;
            set
            {
                _accessDbPath = value;
                OnPropertyChanged(nameof(AccessDbPath));
            }
        }
        public ICommand SearchforAccessDbPathCmd => _searchforAccessDbPathCmd ?? (_searchforAccessDbPathCmd =
              new RelayCommand(
                  SearchforAccessDbPathCmdExecuted,
                  SearchforAccessDbPathCmdCanExecute));
        private bool SearchforAccessDbPathCmdCanExecute(object param) => true;
        private void SearchforAccessDbPathCmdExecuted(object param)
        {
            OpenFileDialog dlg = new OpenFileDialog
            {
                InitialDirectory = AccessDbPath,
                DefaultExt = ".dta",
                Filter = "Database files (.dta)|*.dta"
            };
            if (dlg.ShowDialog() == true) AccessDbPath = dlg.FileName;
        }

        public ICommand ImportAccessDataCmd => _importAccessDataCmd ?? (_importAccessDataCmd =
              new RelayCommand(
                  ImportAccessDataCmdExecuted,
                  ImportAccessDataCmdCanExecute));

        /// <summary>
        /// File.Exists returns false for a null or empty path, so the import stays disabled until a
        /// file that exists is chosen.
        /// </summary>
        private bool ImportAccessDataCmdCanExecute(object param) => File.Exists(AccessDbPath);

        private void ImportAccessDataCmdExecuted(object param)
        {
            ImportAccessData();
        }
        /// <summary>
        /// The warning says that existing data will be destroyed. The import runs only when the
        /// user presses OK.
        /// </summary>
        private void ImportAccessData()
        {
            if (MessageBox.Show(
                    "Importing data from previous Repeat Billing database may take some time and WILL DESTROY ALL EXISTING DATA. Please confirm you wish to continue...",
                    "Import old Repeat Billing data", MessageBoxButton.OKCancel, MessageBoxImage.Warning
                ) != MessageBoxResult.OK) return;
            DataImporter dataImporter = new DataImporter();
            dataImporter.ImportAccessData(AccessDbPath);
        }

        public ICommand ClearDbCmd => _clearDbCmd ?? (_clearDbCmd =
                                          new RelayCommand(ClearCmdExecuted, ClearCmdCanExecute));
        private bool ClearCmdCanExecute(object param) => true;
        /// <summary>
        /// Returns without prompting when the database connection check fails. Otherwise, after OK,
        /// it clears user data while a progress window is shown and closes that window when
        /// finished.
        /// </summary>
        private void ClearCmdExecuted(object param)
        {
            if (!DbHelper.CheckDbConnection(false)) return;
            if (MessageBox.Show(
                    "Clearing the data from the Repeat Billing database WILL DESTROY ALL EXISTING DATA. Please confirm you wish to continue...",
                    "Clear Repeat Billing data", MessageBoxButton.OKCancel, MessageBoxImage.Warning
                ) != MessageBoxResult.OK) return;

            DataImporter dataImporter = new DataImporter();
            IProgressReporter pr =
                ViewController.StartProgressReport("Import Access data", "Clear existing data");
            // The progress reporter is handed to DataImporter so it can update the window while
            // clearing.
            dataImporter.ClearUserData(pr);
            pr.ProgressText = "Data Cleared";
            pr.Close();
        }

        public ICommand ClearPhantomLocksCmd => _clearPhantomLocksCmd ?? (_clearPhantomLocksCmd =
                                                    new RelayCommand(ClearPhantomLocksCmdExecuted,
                                                        ClearPhantomLocksCmdCanExecute));
        private bool ClearPhantomLocksCmdCanExecute(object param) => true;
        /// <summary>
        /// Runs only when the database can be reached and the user confirms the warning. It then
        /// removes every lock through DbLock.ClearAllLocks and reports completion.
        /// </summary>
        private void ClearPhantomLocksCmdExecuted(object param)
        {
            if (!DbHelper.CheckDbConnection(false)) return;
            if (
                MessageBox.Show(
                    "This command will clear phantom locks (locks that have been left in the database and are no longer required). \r\n\nInappropriate use could cause data loss or corruption.\r\n\n Please ensure no other users are in the system and no other commands are running before proceeding. " +
                    "\r\n\nPress Ok to proceed.",
                    "Clear Phantom locks", MessageBoxButton.OKCancel, MessageBoxImage.Warning
                ) != MessageBoxResult.OK) return;
            DbLock.ClearAllLocks();
            MessageBox.Show("Locks cleared");
        }

        public ICommand CreateDbCmd
        {
            get
            {
                return _createDbCmd ?? (_createDbCmd =
               new RelayCommand(CreateDbCmdExecuted, CreateDbCmdCanExecute));
            }
        }
        /// <summary>
        /// For SqlCompact, only a non-empty path is needed, because the file is expected not to
        /// exist yet. Reading SqlCompactFilePath here may fill in the default path.
        /// </summary>
        private bool CreateDbCmdCanExecute(object param)
        {
            if ((DbServerType)ServerType == DbServerType.SqlCompact)
            {
                return !string.IsNullOrEmpty(SqlCompactFilePath);
            }
            //DbServerType 1 is SQL Server
            string[] validationFields = { "SqlExpressServerName", "SqlExpressDbName" };
            // For SqlExpress, both the server name and the database name must pass their
            // validation rules, meaning both must be non-empty.
            return validationFields.All(validationField => string.IsNullOrEmpty(this[validationField]));
        }
        private void CreateDbCmdExecuted(object param)
        {
            if (MessageBox.Show("Creating a new Repeat Billing database. Please confirm you wish to continue...",
                    "Create Repeat Billing database", MessageBoxButton.OKCancel, MessageBoxImage.Warning
                ) != MessageBoxResult.OK) return;
            DbHelper.CreateDb();
            // Raising this notification makes bindings re-read the path and run its validation
            // again, so the "cannot find database file" message can clear once the file exists.
            OnPropertyChanged(nameof(SqlCompactFilePath));
        }

        public ICommand TestDbConnectionCmd => _testDbConnectionCmd ?? (_testDbConnectionCmd =
                                                   new RelayCommand(TestDbConnectionCmdExecuted,
                                                       TestDbConnectionCmdCanExecute));

        /// <summary>
        /// Unlike CreateDbCmd, the SqlCompact case requires the file to exist, because the
        /// SqlCompactFilePath rule fails on a missing file. The SqlExpress case needs the server
        /// and database names.
        /// </summary>
        private bool TestDbConnectionCmdCanExecute(object param)
        {
            if ((DbServerType)ServerType == DbServerType.SqlCompact)
            {
                string[] sqlCompactValidationFields = { "SqlCompactFilePath" };
                return sqlCompactValidationFields.All(validationField => string.IsNullOrEmpty(this[validationField]));
            }
            //DbServerType 1 is SQL Server
            string[] sqlValidationFields = { "SqlExpressServerName", "SqlExpressDbName" };
            return sqlValidationFields.All(validationField => string.IsNullOrEmpty(this[validationField]));
        }
        private void TestDbConnectionCmdExecuted(object param)
        {
            if (DbHelper.CheckDbConnection(false)) MessageBox.Show("Success!", "Test Database Connection");
            else MessageBox.Show("Failed", "Test Database Connection");
        }

        #endregion

        #region Validation

        /// <summary>
        /// Returns null when the field is valid, when the name is unknown, or when the rule does
        /// not apply to the current server type. Each name is checked only by its own block.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;

                if (columnName == "SageDataPath")
                {
                    if (string.IsNullOrEmpty(SageDataPath))
                        result = "Please enter path to Sage Accounts";
                    else
                    {
                        // A data folder counts as valid only if it contains a file named COMPANY.
                        // For example, D:\Accounts passes only when D:\Accounts\COMPANY exists.
                        if (!File.Exists(SageDataPath + @"\COMPANY"))
                            result = "Path to Sage Accounts appears invalid";
                    }
                }
                if (columnName == "SageCompanyName")
                {
                    if (string.IsNullOrEmpty(SageCompanyName))
                        result = "Please select a valid Company";
                }

                if (columnName == "SqlCompactFilePath")
                {
                    // The else pairs with the inner if, so the missing-file check runs only when
                    // the server type is SqlCompact and the path is non-empty.
                    if ((DbServerType)ServerType == DbServerType.SqlCompact)
                        if (string.IsNullOrEmpty(SqlCompactFilePath))
                            result = "Please enter path to local database file";
                        else if (!File.Exists(SqlCompactFilePath))
                            result = "Cannot find Database file. Do you need to create the database?";
                }

                if (columnName == "SqlExpressServerName")
                {
                    if ((DbServerType)ServerType == DbServerType.SqlExpress)
                        if (string.IsNullOrEmpty(SqlExpressServerName))
                            result = "Please enter the server name where the SQL database is located";
                }

                if (columnName == "SqlExpressDbName")
                {
                    if ((DbServerType)ServerType == DbServerType.SqlExpress)
                        if (string.IsNullOrEmpty(SqlExpressDbName))
                            result = "Please enter the name of SQL database";
                }

                return result;
            }
        }
        public string Error { get; private set; }

        /// <summary>
        /// Passes only when all five field rules return no message. The SqlCompact and SqlExpress
        /// rules cancel each other out according to the server type.
        /// </summary>
        private bool ValidationPassed()
        {
            string[] validationFields = { "SageDataPath", "SageCompanyName", "SqlCompactFilePath", "SqlExpressServerName", "SqlExpressDbName" };
            return validationFields.All(validationField => string.IsNullOrEmpty(this[validationField]));
        }

        /// <summary>
        /// Returns false only when errors exist and the user chooses to keep editing. It returns
        /// true when there are no errors or the user answers No.
        /// </summary>
        public bool ValidateOnClose()
        {
            bool result = true;
            string[] validationFields = { "SageDataPath", "SageCompanyName", "SqlCompactFilePath", "SqlExpressServerName", "SqlExpressDbName" };

            // Each message ends with a line break. With two errors the text is "err1\r\nerr2\r\n",
            // and the question is added after a blank line.
            string errors = validationFields.Select(validationField => this[validationField])
                .Where(err => !string.IsNullOrEmpty(err))
                .Aggregate("", (current, err) => current + err + "\r\n");

            if (!string.IsNullOrEmpty(errors))
            {
                errors += "\r\nDo you wish to continue editing Settings?";

                if (MessageBox.Show(errors, "Warning: Errors in Settings", MessageBoxButton.YesNo,
                        MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    result = false;
            }
            return result;
        }

        /// <summary>
        /// Public entry point to the same five-field check used by ValidationPassed, with no
        /// prompt.
        /// </summary>
        public bool CheckSettings()
        {
            return ValidationPassed();
        }

        #endregion

        public ICommand CheckSnoCmd => _checkSnoCmd ?? (_checkSnoCmd =
                                           new RelayCommand(CheckSnoCmdExecuted,
                                               CheckSnoCmdCanExecute));
        private bool CheckSnoCmdCanExecute(object param) => true;
        /// <summary>
        /// Applies the stored key again to refresh the activation state. Success requires both
        /// Activated status and registration for RB.
        /// </summary>
        private void CheckSnoCmdExecuted(object param)
        {
            _bfe.SetActivationKey(ActivationKey);
            if (_bfe.Status == ActivationStatus.Activated && _bfe.RegisteredForRB)
            {
                ExpiryDate = _bfe.ExpiryDate;
                MessageBox.Show(@"Activation succeeded", @"Activation");
            }
            else
            {
                // An expired key still registered for RB updates the shown expiry date, but
                // activation is still reported as failed.
                if (_bfe.Status == ActivationStatus.Expired && _bfe.RegisteredForRB)
                    ExpiryDate = _bfe.ExpiryDate;
                MessageBox.Show(@"Activation failed. Please contact TalteVio to activate", @"Activation",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The RB module passes the full status through, so Expired can be returned. Any other
        /// module in the methods below reports only Activated or NotActivated from its registration
        /// flag, whatever the overall status is.
        /// </summary>
        public ActivationStatus GetActivationStatus()
        {
            return _bfe.RegisteredForRB
                ? _bfe.Status
                : ActivationStatus.NotActivated;
        }
        public ActivationStatus GetPOActivationStatus()
        {
            return _bfe.RegisteredForPO
                ? ActivationStatus.Activated
                : ActivationStatus.NotActivated;
        }
        public ActivationStatus GetITActivationStatus()
        {
            return _bfe.RegisteredForIT
                ? ActivationStatus.Activated
                : ActivationStatus.NotActivated;
        }
        public ActivationStatus GetATActivationStatus()
        {
            return _bfe.RegisteredForAT
                ? ActivationStatus.Activated
                : ActivationStatus.NotActivated;
        }
        public ActivationStatus GetTMActivationStatus()
        {
            return _bfe.RegisteredForTM
                ? ActivationStatus.Activated
                : ActivationStatus.NotActivated;
        }
        public ActivationStatus GetDIActivationStatus()
        {
            return _bfe.RegisteredForDI
                ? ActivationStatus.Activated
                : ActivationStatus.NotActivated;
        }
        public ActivationStatus GetCRActivationStatus()
        {
            return _bfe.RegisteredForCR
                ? ActivationStatus.Activated
                : ActivationStatus.NotActivated;
        }
        public ActivationStatus GetIMActivationStatus()
        {
            return _bfe.RegisteredForIM
                ? ActivationStatus.Activated
                : ActivationStatus.NotActivated;
        }
        public ActivationStatus GetKPActivationStatus()
        {
            return _bfe.RegisteredForKP
                ? ActivationStatus.Activated
                : ActivationStatus.NotActivated;
        }
    }
}
