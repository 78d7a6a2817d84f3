/*
 * Acts as the main window's view model: it builds the navigation command list from the activation
 * status of several modules, owns the collection of open workspace tabs, and exposes menu commands
 * for settings, maintenance tools and dialogs. Each Show method for a list finds the existing
 * workspace of that type or creates one, then makes it current through the collection's default
 * view. Changing the current item feeds WorkspaceTitle through OnWorkspaceGotFocus, and a
 * workspace's RequestClose event disposes it and removes it from the collection. Disposing waits
 * for the tasks on Sdo.Instance, then disposes and clears every open workspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SOLVOVIO.Model;
using SOLVOVIO.Properties;
using SOLVOVIO.View;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Is itself a workspace, so it carries a DisplayName and the OnDispose override; its
    /// constructor creates the Workspaces collection as a side effect of opening the welcome
    /// workspace.
    /// </summary>
    class MainWindowViewModel : WorkspaceViewModel
    {
        #region Private members

        /// <summary>
        /// Filled once, on the first read of Commands, and never rebuilt, so a later change in
        /// activation status does not alter the navigation list.
        /// </summary>
        private ReadOnlyCollection<CommandViewModel> _commands;
        /// <summary>
        /// Created lazily by the Workspaces getter, which also attaches the change and focus
        /// handlers; read it through that property rather than this field.
        /// </summary>
        private ObservableCollection<WorkspaceViewModel> _workspaces;
        /// <summary>
        /// Each command field below is filled the first time its property is read and then reused,
        /// so bindings always get the same instance.
        /// </summary>
        private RelayCommand _clearPhantomLocksCmd;
        private RelayCommand _ImportTemplatesCmd;
        private RelayCommand _settingsCmd;
        private RelayCommand _priceUpdatePercentagesCmd;
        private RelayCommand _modulesCmd;
        private RelayCommand _welcomePageCmd;
        private RelayCommand _aboutBoxCmd;
        private RelayCommand _recalcVATCmd;        
        private RelayCommand _resetAddressCmd;
        private RelayCommand _ClearAuditTrailCmd;
        private RelayCommand _resetDeptNomTaxCodeCmd;
        private RelayCommand _importTemplatesCmd;

        //Get the Activation status
        public bool bATRegistered
        {
            // Builds a throwaway SettingsViewModel on every read and disposes it before returning,
            // so each access queries the status again. Any status other than NotActivated counts
            // as registered.
            get {
                    SettingsViewModel svm = new SettingsViewModel();
                    if (svm.GetATActivationStatus() == ActivationStatus.NotActivated)
                    {
                        svm.Dispose();
                        return false;
                    }
                    else
                    {
                        svm.Dispose();
                        return true;
                    }
            }
        }

        /// <summary>
        /// Same pattern as bATRegistered, using the IM activation status.
        /// </summary>
        public bool bIMRegistered
        {
            get
            {
                SettingsViewModel svm = new SettingsViewModel();
                if (svm.GetIMActivationStatus() == ActivationStatus.NotActivated)
                {
                    svm.Dispose();
                    return false;
                }
                else
                {
                    svm.Dispose();
                    return true;
                }
            }
        }

        /// <summary>
        /// Same pattern, using the KP status; CreateCommands checks this one first.
        /// </summary>
        public bool bKPRegistered
        {
            get
            {
                SettingsViewModel svm = new SettingsViewModel();
                if (svm.GetKPActivationStatus() == ActivationStatus.NotActivated)
                {
                    svm.Dispose();
                    return false;
                }
                else
                {
                    svm.Dispose();
                    return true;
                }
            }
        }

        /// <summary>
        /// Same pattern, using the CR activation status.
        /// </summary>
        public bool bCRRegistered
        {
            get
            {
                SettingsViewModel svm = new SettingsViewModel();
                if (svm.GetCRActivationStatus() == ActivationStatus.NotActivated)
                {
                    svm.Dispose();
                    return false;
                }
                else
                {
                    svm.Dispose();
                    return true;
                }
            }
        }

        /// <summary>
        /// Same pattern, using the TM activation status.
        /// </summary>
        public bool bTMRegistered
        {
            get
            {
                SettingsViewModel svm = new SettingsViewModel();
                if (svm.GetTMActivationStatus() == ActivationStatus.NotActivated)
                {
                    svm.Dispose();
                    return false;
                }
                else
                {
                    svm.Dispose();
                    return true;
                }
            }
        }
      
        //Workspace title in window title.
        public string WorkspaceTitle
        {
            // Bound as the window's current workspace title; OnWorkspaceGotFocus rewrites it
            // whenever the current workspace changes.
            get
            {
            return _workspaceTitle;
            }
            set
            {
            _workspaceTitle = value;
            OnPropertyChanged("WorkspaceTitle");
            }
        }
        /// <summary>
        /// Initial value only; the constructor opens the welcome workspace, which replaces it with
        /// that workspace's DisplayName.
        /// </summary>
        private string _workspaceTitle = "Test";
        #endregion

        #region Constructor

        /// <summary>
        /// Opening the welcome workspace here also creates the Workspaces collection and hooks its
        /// events before any binding reads it.
        /// </summary>
        public MainWindowViewModel()
        {
            //Show the Welcome VM as soon as program starts
            ShowWelcomeView(this);
        }
        #endregion // Constructor


        // Set the Window title-bar display name.(Done like this so that it picks up the culture display name after settign the culture.
        public void SetDisplayName()
        {           
            // Gets the Sage Company Name for the window title
            SettingsViewModel svm = new SettingsViewModel();
            // Takes the first ten characters of the string form of the stored system date setting
            // for the title bar.
            string sDate = Convert.ToString(Settings.Default.RB50SystemDate).Substring(0, 10);
            // Joins the localized display name, the trimmed company name from settings and the
            // date with " - " separators.
            this.DisplayName = Resources.MainWindowViewModel_DisplayName + " - " + svm.SageCompanyName.Trim() + " - " + sDate;
        }

        // Returns the Current Sage User
        public string SageUser
        {
            get
            {
                // Returns an empty string when Sdo.Instance is null.
                if (Sdo.Instance != null) return "Sage User: " + Sdo.Instance.UserName ?? "";
                else
                    return "";
            }
        }
        // Returns the Current workstation name
        public string Workstation
        {
            get
            {
                // Reads the machine name through the Windows Forms SystemInformation class.
                return "Workstation: " + System.Windows.Forms.SystemInformation.ComputerName;
            }
        }

        #region Commands 

        /// <summary>
        /// Returns a read-only list of commands 
        /// that the UI can display and execute.
        /// </summary>
        public ReadOnlyCollection<CommandViewModel> Commands
        {
            get
            {
                // Built on first read and cached; CreateCommands is only run once per instance.
                if (_commands == null)
                {
                    List<CommandViewModel> cmds = CreateCommands();
                    _commands = new ReadOnlyCollection<CommandViewModel>(cmds);
                }
                return _commands;
            }
        }

        /// <summary>
        /// Picks one of five fixed command lists by activation status, checked in order: KP first,
        /// then AT with TM, then TM alone, then AT alone, otherwise a base list. Each status check
        /// builds and disposes its own SettingsViewModel, so with only AT active the calls go KP
        /// false, AT true, TM false, TM false, AT true, which is five checks ending in the six-item
        /// AT list.
        /// </summary>
        List<CommandViewModel> CreateCommands()
        {
            // KP takes precedence over every other status; its list has nine commands, adding
            // price update percentages and modules to all seven items of the AT and TM list.
            if (bKPRegistered)
            {
                return new List<CommandViewModel>
                {
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewCustomerList, new Uri("pack://application:,,,/Images/user.png"), new RelayCommand(param => this.ShowCustomerList() 
                                                                                                                     )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewTemplateList, new Uri("pack://application:,,,/Images/form.png"), new RelayCommand(param => this.ShowTemplateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewInvoiceList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowInvoiceList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewInvoiceHistoryList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowInvoiceHistoryList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewAuditTrailList,new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowAuditTrailList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewPriceUpdateList, new Uri("pack://application:,,,/Images/calculator.png"), new RelayCommand(param => this.ShowPriceUpdateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewReporting,new Uri("pack://application:,,,/Images/report.png"), new RelayCommand(param => this.ShowReporting() 
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewPriceUpdatePercentageList, new Uri("pack://application:,,,/Images/form.png"), new RelayCommand(param => ShowPriceUpdatePercentages()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewModulesList, new Uri("pack://application:,,,/Images/form.png"), new RelayCommand(param => this.ShowModules()
                                                                                                                    ))

                };
            }
            else if (bATRegistered && bTMRegistered)
            {
                // Seven commands: the base five plus both invoice history and audit trail.
                return new List<CommandViewModel>
                {
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewCustomerList, new Uri("pack://application:,,,/Images/user.png"), new RelayCommand(param => this.ShowCustomerList() 
                                                                                                                     )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewTemplateList, new Uri("pack://application:,,,/Images/form.png"), new RelayCommand(param => this.ShowTemplateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewInvoiceList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowInvoiceList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewInvoiceHistoryList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowInvoiceHistoryList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewAuditTrailList,new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowAuditTrailList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewPriceUpdateList, new Uri("pack://application:,,,/Images/calculator.png"), new RelayCommand(param => this.ShowPriceUpdateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewReporting,new Uri("pack://application:,,,/Images/report.png"), new RelayCommand(param => this.ShowReporting() 
                                                                                                                    ))

                };
            }
            else if (bTMRegistered)
            {
                // Six commands: the base five plus invoice history, without the audit trail.
                return new List<CommandViewModel>
                {
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewCustomerList, new Uri("pack://application:,,,/Images/user.png"), new RelayCommand(param => this.ShowCustomerList() 
                                                                                                                     )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewTemplateList, new Uri("pack://application:,,,/Images/form.png"), new RelayCommand(param => this.ShowTemplateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewInvoiceList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowInvoiceList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewInvoiceHistoryList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowInvoiceHistoryList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewPriceUpdateList, new Uri("pack://application:,,,/Images/calculator.png"), new RelayCommand(param => this.ShowPriceUpdateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewReporting,new Uri("pack://application:,,,/Images/report.png"), new RelayCommand(param => this.ShowReporting() 
                                                                                                                    ))

                };
            }
            else if (bATRegistered)
            {
                // Six commands: the base five plus the audit trail, without invoice history.
                return new List<CommandViewModel>
                {
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewCustomerList, new Uri("pack://application:,,,/Images/user.png"), new RelayCommand(param => this.ShowCustomerList() 
                                                                                                                     )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewTemplateList, new Uri("pack://application:,,,/Images/form.png"), new RelayCommand(param => this.ShowTemplateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewInvoiceList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowInvoiceList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewAuditTrailList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowAuditTrailList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewPriceUpdateList, new Uri("pack://application:,,,/Images/calculator.png"), new RelayCommand(param => this.ShowPriceUpdateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewReporting,new Uri("pack://application:,,,/Images/report.png"), new RelayCommand(param => this.ShowReporting() 
                                                                                                                    ))

                };
            }
            else
            {
                // Base list of five commands: customers, templates, invoices, price updates and
                // reporting.
                return new List<CommandViewModel>
                {
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewCustomerList, new Uri("pack://application:,,,/Images/user.png"), new RelayCommand(param => this.ShowCustomerList() 
                                                                                                                     )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewTemplateList, new Uri("pack://application:,,,/Images/form.png"), new RelayCommand(param => this.ShowTemplateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewInvoiceList, new Uri("pack://application:,,,/Images/table.png"), new RelayCommand(param => this.ShowInvoiceList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewPriceUpdateList, new Uri("pack://application:,,,/Images/calculator.png"), new RelayCommand(param => this.ShowPriceUpdateList()
                                                                                                                    )),
                    new CommandViewModel(Resources.MainWindowViewModel_Command_ViewReporting,new Uri("pack://application:,,,/Images/report.png"), new RelayCommand(param => this.ShowReporting() 
                                                                                                                    ))
                };
            }
        }

        public ICommand SettingsCmd
        {
            // No CanExecute delegate is supplied here, unlike ClearPhantomLocksCmd, which passes
            // one.
            get { return _settingsCmd ?? (_settingsCmd = new RelayCommand(param => this.ShowSettings() 
                                                          )); }
        }

        public ICommand PriceUpdatePercentagesCmd
        {
            get { return _priceUpdatePercentagesCmd ?? (_priceUpdatePercentagesCmd = new RelayCommand(param => ShowPriceUpdatePercentages() 
                                                          )); }
        }

        public ICommand ModulesCmd
        {
            get { return _modulesCmd ?? (_modulesCmd = new RelayCommand(param => ShowModules() 
                                                          )); }
         
        }

        public ICommand WelcomePageCmd
        {
            // Passes this view model so a newly created welcome workspace gets a reference to the
            // main window view model.
            get { return _welcomePageCmd ?? (_welcomePageCmd = new RelayCommand(param => this.ShowWelcomeView(this) 
                                               )); }
        }

        public ICommand AboutBoxCmd
        {
            get { return _aboutBoxCmd ?? (_aboutBoxCmd = new RelayCommand(param => this.ShowAboutBox() 
                                               )); }
        }

        public ICommand RecalcVATCmd
        {
            get { return _recalcVATCmd ?? (_recalcVATCmd = new RelayCommand(param => this.ShowRecalcVAT() 
                                              )); }
        }

        public ICommand ResetAddressCmd
        {
            get { return _resetAddressCmd ?? (_resetAddressCmd = new RelayCommand(param => this.ShowResetAddress()
                                              )); }
        }

        public ICommand ClearAuditTrailCmd
        {
            get { return _ClearAuditTrailCmd ?? (_ClearAuditTrailCmd = new RelayCommand(param => this.ShowClearAuditTrail()
                                              )); }
        }

        public ICommand ResetDeptNomTaxCodeCmd
        {
            get { return _resetDeptNomTaxCodeCmd ?? (_resetDeptNomTaxCodeCmd = new RelayCommand(param => this.ShowResetDeptNomTaxCode()
                                              )); }
        }

        public ICommand ImportTemplatesCmd
        {
            // Backs its lazy instance with _importTemplatesCmd, the lower-case field, not
            // _ImportTemplatesCmd.
            get { return _importTemplatesCmd ?? (_importTemplatesCmd = new RelayCommand(param => this.ShowImportTemplates())); }
        }
        #region ClearDBLocks()

        public ICommand ClearPhantomLocksCmd
        {
            // Built with a separate CanExecute method, which always returns true, so the command
            // is always enabled.
            get { return _clearPhantomLocksCmd ?? (_clearPhantomLocksCmd = new RelayCommand(ClearPhantomLocksCmdExecuted,
                                                                                     ClearPhantomLocksCmdCanExecute)); }
            
        }

        private bool ClearPhantomLocksCmdCanExecute(object param)
        {
            return true;
        }

        private void ClearPhantomLocksCmdExecuted(object param)
        {

            // Stops quietly when the database connection check fails, before any prompt is shown.
            if (!DbHelper.CheckDbConnection(false)) return;

            // Requires an explicit OK; Cancel or closing the box leaves every lock untouched.
            if(MessageBox.Show("This command will clear phantom locks (locks that have been left in the database and are no longer required). \r\n" +
                "\nInappropriate use could cause data loss or corruption." +
                "\r\n\n Please ensure no other users are in the system and no other commands are running before proceeding. \r\n" +
                "\nPress Ok to proceed.", "Clear Phantom locks", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                {
                    // Runs only after OK, and a plain confirmation message follows the clear.
                    DbLock.ClearAllLocks();
                    MessageBox.Show("Locks cleared");
                }

        }
        #endregion
        #endregion

        #region Workspaces

        /// <summary>
        /// Returns the collection of available workspaces to display.
        /// A 'workspace' is a ViewModel that can request to be closed.
        /// </summary>
        public ObservableCollection<WorkspaceViewModel> Workspaces
        {
            get
            {
                // First access creates the collection and wires its handlers exactly once, so the
                // handlers are never attached twice.
                if (_workspaces == null)
                {
                    _workspaces = new ObservableCollection<WorkspaceViewModel>();
                    // Keeps the RequestClose subscriptions in step with membership as workspaces
                    // are added and removed.
                    _workspaces.CollectionChanged += OnWorkspacesChanged;

                    // WPF hands back the same default view for a given collection, so the tab
                    // control and SetActiveWorkspace share this current-item position and its
                    // CurrentChanged event.
                    ICollectionView view = CollectionViewSource.GetDefaultView(_workspaces);
                    view.CurrentChanged += OnWorkspaceGotFocus;
                }
                return _workspaces;
            }
        }

        // For a new workspace we need to set the Workspace Title
        public void OnWorkspaceGotFocus(object sender, EventArgs e)
        {
            // Reads the current item from the shared default view rather than from the event
            // arguments, which may be null when called directly.
            ICollectionView view = CollectionViewSource.GetDefaultView(Workspaces);
            WorkspaceViewModel workspace = view.CurrentItem as WorkspaceViewModel;
            if (workspace != null)
            {
                // Shows the focused workspace's display name.
                WorkspaceTitle = workspace.DisplayName;
            }
            else
            {
                // With no current item, for example after the last tab closes, falls back to the
                // localized application display name.
                WorkspaceTitle = Resources.MainWindowViewModel_DisplayName;
            }
        }

        void OnWorkspacesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Hooks RequestClose on each added workspace so the workspace can ask to be closed.
            if (e.NewItems != null && e.NewItems.Count != 0)
                foreach (WorkspaceViewModel workspace in e.NewItems)
                    workspace.RequestClose += OnWorkspaceRequestClose;

            // Unhooks removed workspaces, which also happens when Clear is called during disposal.
            if (e.OldItems != null && e.OldItems.Count != 0)
                foreach (WorkspaceViewModel workspace in e.OldItems)
                    workspace.RequestClose -= OnWorkspaceRequestClose;
        }

        void OnWorkspaceRequestClose(object sender, EventArgs e)
        {
            WorkspaceViewModel workspace = sender as WorkspaceViewModel;
            if (workspace != null)
            {
                // Disposes before removing; the removal then fires OnWorkspacesChanged, which
                // detaches this handler from that workspace.
                workspace.Dispose();
                // Removing the current tab moves the view's current item, and that change updates
                // WorkspaceTitle.
                this.Workspaces.Remove(workspace);
            }
        }

        #endregion // Workspaces


        #region Attach Form functionality.
        // Shows modeless about box.
        void ShowAboutBox()
        {
            // Creates a new modeless about box owned by the main window on each call, so repeated
            // clicks can open several.
            WPFAboutBox winAbout = new WPFAboutBox(Application.Current.MainWindow);
            winAbout.Show();
        }

        void ShowWelcomeView(MainWindowViewModel mwvm)
        {

            // Only one workspace of each type is kept; an existing one is reused and simply
            // brought forward.
            WelcomeViewModel workspace =
                this.Workspaces.FirstOrDefault(vm => vm is WelcomeViewModel) as WelcomeViewModel;
            if (workspace == null)
            {
                // The wait cursor covers only the construction of a new workspace and its addition
                // to the collection, not reuse of an existing one.
                ViewController.WaitCursor();
                workspace = new WelcomeViewModel(mwvm);
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            // Runs in both branches, so a reused workspace is focused and the title refreshed.
            SetActiveWorkspace(workspace);
        }

        public void ShowCustomerList()
        {
            // Same find-or-create pattern as ShowWelcomeView, keyed on the CustomerListViewModel
            // type.
            CustomerListViewModel workspace =
                this.Workspaces.FirstOrDefault(vm => vm is CustomerListViewModel) as CustomerListViewModel;
            if (workspace == null)
            {
                ViewController.WaitCursor();
                workspace = new CustomerListViewModel();
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            SetActiveWorkspace(workspace);
        }

        public void ShowInvoiceList()
        {
            // Same find-or-create pattern, keyed on InvoiceListViewModel.
            InvoiceListViewModel workspace =
                this.Workspaces.FirstOrDefault(vm => vm is InvoiceListViewModel) as InvoiceListViewModel;
            if (workspace == null)
            {
                ViewController.WaitCursor();
                workspace = new InvoiceListViewModel();
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            SetActiveWorkspace(workspace);
        }

        public void ShowInvoiceHistoryList()
        {
            // Same find-or-create pattern, keyed on InvoiceHistoryListViewModel.
            InvoiceHistoryListViewModel workspace =
                this.Workspaces.FirstOrDefault(vm => vm is InvoiceHistoryListViewModel) as InvoiceHistoryListViewModel;
            if (workspace == null)
            {
                ViewController.WaitCursor();
                workspace = new InvoiceHistoryListViewModel();
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            SetActiveWorkspace(workspace);
        }

        public void ShowAuditTrailList()
        {
            // Same find-or-create pattern, keyed on AuditTrailListViewModel.
            AuditTrailListViewModel workspace =
                this.Workspaces.FirstOrDefault(vm => vm is AuditTrailListViewModel) as AuditTrailListViewModel;
            if (workspace == null)
            {
                ViewController.WaitCursor();
                workspace = new AuditTrailListViewModel();
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            SetActiveWorkspace(workspace);
        }

        public void ShowTemplateList()
        {
            // Same find-or-create pattern, keyed on TemplateListViewModel.
            TemplateListViewModel workspace =
                this.Workspaces.FirstOrDefault(vm => vm is TemplateListViewModel) as TemplateListViewModel;
            if (workspace == null)
            {
                ViewController.WaitCursor();
                workspace = new TemplateListViewModel();
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            SetActiveWorkspace(workspace);
        }


        void ShowPriceUpdateList()
        {
            // Same find-or-create pattern, keyed on PriceUpdateListViewModel.
            PriceUpdateListViewModel workspace =
                this.Workspaces.FirstOrDefault(vm => vm is PriceUpdateListViewModel) as PriceUpdateListViewModel;
            if (workspace == null)
            {
                ViewController.WaitCursor();
                workspace = new PriceUpdateListViewModel();
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            SetActiveWorkspace(workspace);
        }

        void ShowSettings()
        {
            // Open Settings Window
            SettingsViewModel svm = ViewController.ShowSettings();

            // The view controller returns the settings view model after the settings window is
            // done; NeedRestart set there triggers the shutdown path.
            if (svm.NeedRestart)
            {
                MessageBox.Show("Connection details have changed. Please restart after Repeat Billing closes");
                // Closing the main window ends the session after the message box is dismissed.
                Application.Current.MainWindow.Close();
            }
        }

        void ShowPriceUpdatePercentages()
        {
            // Same find-or-create pattern, keyed on PriceUpdatePercentageListViewModel.
            PriceUpdatePercentageListViewModel workspace =
            this.Workspaces.FirstOrDefault(vm => vm is PriceUpdatePercentageListViewModel) as PriceUpdatePercentageListViewModel;
            if (workspace == null)
            {
                ViewController.WaitCursor();
                workspace = new PriceUpdatePercentageListViewModel();
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            SetActiveWorkspace(workspace);
        }

        void ShowModules()
        {
            // Same find-or-create pattern, keyed on ModuleListViewModel.
            ModuleListViewModel workspace =
            this.Workspaces.FirstOrDefault(vm => vm is ModuleListViewModel) as ModuleListViewModel;
            if (workspace == null)
            {
                ViewController.WaitCursor();
                workspace = new ModuleListViewModel();
                this.Workspaces.Add(workspace);
                ViewController.UnWaitCursor();
            }
            SetActiveWorkspace(workspace);
        }

        void ShowReporting()
        {
            // Reporting and the maintenance dialogs below open through ViewController and are not
            // added to Workspaces.
            ViewController.ViewReporting();
        }

        void ShowRecalcVAT()
        {
            ViewController.ShowRecalcVAT();
        }

        void ShowResetAddress()
        {
            ViewController.ShowResetAddress();
        }

        void ShowClearAuditTrail()
        {
            ViewController.ShowClearAuditTrail();
        }

        void ShowResetDeptNomTaxCode()
        {
            ViewController.ShowResetDeptNomTaxCode();
        }

        void ShowImportTemplates()
        {
            TemplateImport ti;
            TemplateImportViewModel vm;
            using (RepeatBillingDB db = DbHelper.GetDb())
            {
                // Looks up the import template record with key 1.
                ti = db.TemplateImports.Find(1);
                if (ti == null)
                {
                    // When no record exists, a new entity is created with ID 1 and import template
                    // ID "Template1" and added to the set of this short-lived context.
                    ti = db.TemplateImports.Create();
                    ti.ID = 1;
                    ti.ImportTemplateID = "Template1";
                    db.TemplateImports.Add(ti);
                }                
            }
            // Runs after the using block has disposed the context, so the entity handed to the
            // editor is no longer tracked by it.
            vm = TemplateImportViewModel.EditImportTemplate(ti);

            ViewController.EditImportTemplate(vm);
        }
        #endregion

        #region Private Helpers

        void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            // Checked in debug builds only; every caller adds the workspace to the collection
            // before calling this.
            Debug.Assert(this.Workspaces.Contains(workspace));

            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Workspaces);
            // MoveCurrentTo raises CurrentChanged when the current item changes, which runs
            // OnWorkspaceGotFocus through the handler hooked in Workspaces.
            if (collectionView != null)
                collectionView.MoveCurrentTo(workspace);

            // Called directly as well, because MoveCurrentTo on the item that is already current
            // raises no CurrentChanged, so the title would otherwise not refresh.
            OnWorkspaceGotFocus(null, null);
        }

        #endregion Private Helpers

        #region IDisposable Overrides

        protected override void OnDispose()
        {
            // The wait cursor stays up through the task wait and the disposal of every workspace.
            ViewController.WaitCursor();
            // Blocks until every task in Sdo.Instance.Tasks has finished, and only when Sdo
            // reports a connection and the task list is not null.
            if (Sdo.Connected && Sdo.Instance.Tasks != null) Task.WaitAll(Sdo.Instance.Tasks);
            // Base disposal runs before the child workspaces are disposed.
            base.OnDispose();

            // Disposes each open workspace in turn; the collection is not modified inside the
            // loop, so enumeration stays valid.
            foreach (var workspace in this.Workspaces)
            {
                workspace.Dispose();
            }

            // Clearing the collection detaches the RequestClose handlers through
            // OnWorkspacesChanged.
            this.Workspaces.Clear();
            ViewController.UnWaitCursor();
        }

        #endregion
    }
}
