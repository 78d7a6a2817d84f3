/*
 * Backs a WPF list of TemplateMst records, offering commands to create, edit, delete, copy and
 * export templates and working out a PO expiry label for the selected row. The new, edit, delete
 * and copy commands each take a DbLock on the template first and stop with the lock's own user
 * message when it is not granted. The list is rebuilt by dropping the cached _templatesView and
 * raising TemplatesView, either from RefreshList (also wired to ViewController.TemplatesChange) or
 * from the contract date setters. Module flags such as bKPRegistered are read from a new
 * SettingsViewModel on every access and decide read-only editing and the CSV layout.
 */
using SOLVOVIO.Model;
using SOLVOVIO.Properties;
using SOLVOVIO.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.IO;
using Microsoft.Win32;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;


namespace SOLVOVIO.ViewModel
{
    internal partial class TemplateListViewModel : WorkspaceViewModel
    {
        public const string LockName = "Templates";

        /// <summary>
        /// Used only inside the edit command to read back the stored template after the editor
        /// returns. The context is disposed straight after that read, so neither field is fit for
        /// reuse later.
        /// </summary>
        private RepeatBillingDB _contextCredit;
        private TemplateMst _templateMstCredit;

        /// <summary>
        /// The view whose CurrentItem drives edit, delete, copy, export and ExpiryMessage. Setting
        /// it to null is how this class asks for a rebuild.
        /// </summary>
        ListCollectionView _templatesView;
        /// <summary>
        /// New and copied templates are appended here directly, and only while the collection is
        /// loaded (non-null).
        /// </summary>
        ObservableCollection<TemplateMst> _templates;
        /// <summary>
        /// Command fields are created lazily on first read of their property and then kept, so
        /// bindings always see the same instance.
        /// </summary>
        RelayCommand _newTemplateCmd;
        RelayCommand _editTemplateCmd;
        RelayCommand _deleteTemplateCmd;
        RelayCommand _clearFilterCmd;
        RelayCommand _filterCmd;
        RelayCommand _clearDatesCmd;
        RelayCommand _DatesCmd;
        RelayCommand _refreshCmd;
        RelayCommand _copyTemplateCmd;
        RelayCommand _ExportToCSVCmd;

        /// <summary>
        /// When set, the new command uses this account and skips the customer picker.
        /// </summary>
        private string
            _singleCustModeAccountRef;

        private string[] _templateSearchFields;
        private string[] _templateRowSearchFields;
        
        private string _templateSearchText;
        /// <summary>
        /// Contract date range. Assigning either end discards the current view.
        /// </summary>
        private DateTime _ContractDateFrom;
        private DateTime _ContractDateTo;

        /// <summary>
        /// Compared with GetLatestTimeStamp in ListOutOfDate. Any difference, in either direction,
        /// counts as stale.
        /// </summary>
        private ulong _lastRefreshStamp;
        /// <summary>
        /// Sort descriptions captured by RefreshList before it drops the view.
        /// </summary>
        private List<SortDescription> _sorts;
        private int _currentPos;





        private bool _OutstandingOnly;
        private bool _ExcludeHeld;
        private bool _ExcludeExpired;
        private bool _ExcludeTerminated;
        private bool _POExpiredOnly;
        private bool _PORequiredOnly;
        private bool _heldOnly;



        /// <summary>
        /// Last computed PO expiry label. It keeps its earlier value when the current row does not
        /// require a PO.
        /// </summary>
        private string _ExpiryMessage;

        /// <summary>
        /// Subscribing here means any template change reported through ViewController calls
        /// RefreshList on this instance.
        /// </summary>
        public TemplateListViewModel()
        {

            DisplayName = Resources.TemplatesListViewModel_DisplayName;

            ViewController.TemplatesChange += RefreshList;
            
        }

        /// <summary>
        /// Chains to the default constructor so the display name and the TemplatesChange
        /// subscription are set up in this mode too.
        /// </summary>
        public TemplateListViewModel(string accountRef) : this()
        {
            _singleCustModeAccountRef = accountRef;
        }


        /// <summary>
        /// Reads the largest row Timestamp across all TemplateMsts and turns it into a number. A
        /// null or empty array gives 0, and so does any exception, including arrays shorter than
        /// the 8 bytes ToUInt64 needs.
        /// </summary>
        private ulong GetLatestTimeStamp()
        {
            using (var db = DbHelper.GetDb())
            {
                try
                {
                    var timestamp = db.TemplateMsts.Max(tm => tm.Timestamp);
                    // The bytes are reversed because BitConverter reads in machine order. On
                    // little-endian hardware, stored bytes 00 00 00 00 00 00 01 02 become 02 01 00
                    // 00 00 00 00 00, which reads as 0x0102 = 258.
                    return timestamp == null || timestamp.Length == 0 ? 0ul : BitConverter.ToUInt64(timestamp.Reverse().ToArray(), 0);
                }
                catch (Exception)
                {
                    return 0ul;
                }
            }
        }


        /// <summary>
        /// Shows the refresh prompt itself and returns true when the database stamp differs from
        /// _lastRefreshStamp. A failed stamp read returns 0, so it counts as stale whenever
        /// _lastRefreshStamp is non-zero.
        /// </summary>
        bool ListOutOfDate()
        {
            ulong timeStamp = this.GetLatestTimeStamp();
            bool outOfDate = _lastRefreshStamp != timeStamp;
            if (outOfDate) MessageBox.Show("Other users have updated Templates, please refresh your view");
            return outOfDate;
        }
















        /// <summary>
        /// Only ActivationStatus.NotActivated yields false; every other status counts as
        /// registered. Each read builds and disposes a SettingsViewModel, and the DI, TM, AT, IM,
        /// KP and CR flags below follow the same pattern with their own status call.
        /// </summary>
        public bool bPORegistered
        {
            get
            {
                SettingsViewModel svm =  new SettingsViewModel();
                if (svm.GetPOActivationStatus() == ActivationStatus.NotActivated)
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

        public string StrCourierName
        {
            get;
            set;
        }


        public bool bDIRegistered
        {
            get
            {
                SettingsViewModel svm =  new SettingsViewModel();
                if (svm.GetDIActivationStatus() == ActivationStatus.NotActivated)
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

        public bool bTMRegistered
        {
            get
            {
                SettingsViewModel svm =  new SettingsViewModel();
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

        public bool bATRegistered
        {
            get
            {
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
        /// This flag decides whether completed or terminated templates open read-only in the edit
        /// command, and which column layout the CSV export writes.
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


        public DateTime ContractDateFrom
        {
            get
            {
                return _ContractDateFrom;
            }
            
            // Requires _templatesView to be non-null, since it is unhooked without a check.
            // CurrentChanged is detached before the view is dropped so the old view no longer
            // calls back. Unlike RefreshList, the current sort descriptions are not saved into
            // _sorts first.
            set
            {
                _ContractDateFrom = value;
                OnPropertyChanged("ContractDateFrom");

                _templatesView.CurrentChanged -= TemplatesViewOnCurrentChanged;
                _templates = null;
                _templatesView = null;

                OnPropertyChanged("TemplatesView");

                ApplyGridSorting();

            }
        }

        public DateTime ContractDateTo
        {
            get
            {
                return _ContractDateTo;
            }

            // Same reset sequence as ContractDateFrom: store, notify, detach CurrentChanged from
            // the non-null view, clear both collections, raise TemplatesView, then
            // ApplyGridSorting.
            set
            {
                _ContractDateTo = value;
                OnPropertyChanged("ContractDateTo");

                _templatesView.CurrentChanged -= TemplatesViewOnCurrentChanged;
                _templates = null;
                _templatesView = null;

                OnPropertyChanged("TemplatesView");
                ApplyGridSorting();

            }
        }

        /// <summary>
        /// Requires a current TemplateMst in _templatesView. Reading the value also raises change
        /// notifications for ExpiryMessage, PO_REQUIRED and PO_END_DATE each time.
        /// </summary>
        public String ExpiryMessage
        {
            get
            {
                SettingsViewModel svm =  new SettingsViewModel();

                var POWarningDays = svm.POWarningDays;
                svm.Dispose();

                TemplateMst TempRecord = _templatesView.CurrentItem as TemplateMst;
                if (TempRecord.PO_REQUIRED == true)
                {
                    // Lifted subtraction gives null when PO_END_DATE is null, and ?? turns that
                    // into zero. A null end date is also not "less than" today, so it falls
                    // through to the warning-days test.
                    var RecElapseDays = (DateTime.Today - TempRecord.PO_END_DATE) ?? TimeSpan.Zero;

                    if (TempRecord.PO_END_DATE < DateTime.Today)
                    {
                        // An end date before today always gives "Expired".
                        _ExpiryMessage = "Expired";
                    }
                    else if (RecElapseDays.TotalDays.CompareTo(Convert.ToDouble(POWarningDays)) < 0)
                    {
                        // The difference is today minus the end date, so for an end date not yet
                        // passed it is zero or negative. For example, with POWarningDays 30 and an
                        // end date 10 days ahead, -10 is below 30 and the label is "Days".
                        _ExpiryMessage = "Days";
                    }
                    else
                    {
                        _ExpiryMessage = "OK";
                    }
                }

                OnPropertyChanged("ExpiryMessage");
                OnPropertyChanged("PO_REQUIRED");
                OnPropertyChanged("PO_END_DATE");

                return _ExpiryMessage;

            }
            // The assigned value is ignored. The setter repeats the getter's classification and
            // notifications, with the same precondition that a current item exists.
            set
            {
                SettingsViewModel svm =  new SettingsViewModel();

                var POWarningDays = svm.POWarningDays;
                svm.Dispose();

                TemplateMst TempRecord = _templatesView.CurrentItem as TemplateMst;
                if (TempRecord.PO_REQUIRED == true)
                {
                    var RecElapseDays = (DateTime.Today - TempRecord.PO_END_DATE) ?? TimeSpan.Zero;

                    if (TempRecord.PO_END_DATE < DateTime.Today)
                    {
                        _ExpiryMessage = "Expired";
                    }
                    else if (RecElapseDays.TotalDays.CompareTo(Convert.ToDouble(POWarningDays)) < 0)
                    {
                        _ExpiryMessage = "Days";
                    }
                    else
                    {
                        _ExpiryMessage = "OK";
                    }
                }


                OnPropertyChanged("ExpiryMessage");
                OnPropertyChanged("PO_REQUIRED");
                OnPropertyChanged("PO_END_DATE");


            }
        }



        // New Template Command
        public ICommand NewTemplateCmd
        {
            get
            {
                return _newTemplateCmd ?? (_newTemplateCmd =new RelayCommand(param => NewTemplateCmdExecuted(),  param => NewTemplateCmdCanExecute()));
            }
        }

        /// <summary>
        /// New templates can always be started. The lock and the customer choice are checked when
        /// the command runs.
        /// </summary>
        bool NewTemplateCmdCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Gives a lock id for EntityAction.New, where there is no existing template number to lock
        /// on. Random.Next excludes its upper bound, so int.MaxValue itself is never returned.
        /// </summary>
        private static int GetRandomId() { return Rand.Next(1073741823, int.MaxValue); }

        void NewTemplateCmdExecuted()
        {
            string accountId = null;

            // The lock is held until the end of this block, covering the customer dialog and the
            // template editor.
            using (var lck = DbLock.GetLock(LockEntity.Template, GetRandomId(), EntityAction.New))
            {
                if (lck.LockState != LockState.Locked)
                {
                    lck.ShowUserMessage();
                    return;
                }
                // Without a fixed account the user picks a customer. Cancelling leaves accountId
                // null, and the method returns below.
                if (string.IsNullOrEmpty(_singleCustModeAccountRef))
                {
                    GenericPopupDlg dlg = new GenericPopupDlg()
                    {
                        PopupType = GenericPopupTypes.SdoCustomer, 
                        Owner = Application.Current.MainWindow
                    };
                    var result = dlg.ShowDialog();
                    if (result == true)
                    {
                        SdoSalesRecord cust = dlg.CurrentItem as SdoSalesRecord;
                        // Debug.Assert only checks in debug builds. In a release build a null item
                        // fails on the next line instead.
                        Debug.Assert(cust != null, "cust == null");
                        accountId = cust.AccountRef;
                    }
                }
                else accountId = _singleCustModeAccountRef;

                if (string.IsNullOrEmpty(accountId)) return;

                var templateMst = ViewController.NewTemplate(accountId);
                // A template whose TempNumber is still 0 is not added to the list.
                if (templateMst.TemplateMst.TempNumber != 0)
                {

                    if (_templates != null)
                    {
                        _templates.Add(templateMst.TemplateMst);
                    }

                }
            }
        }

        // Create the TemplateListCommand
        public ICommand EditTemplateCmd
        {
            get
            {
                return _editTemplateCmd ?? (_editTemplateCmd = new RelayCommand(param => EditTemplateCmdExecuted(), param => EditTemplateCmdCanExecute()));
            }
        }

        /// <summary>
        /// Also serves as the can-execute test for the delete and copy commands.
        /// </summary>
        bool EditTemplateCmdCanExecute()
        {
            return _templatesView != null && _templatesView.CurrentItem != null;
        }


        /// <summary>
        /// Opens the selected template under an edit lock. After the editor returns it re-reads the
        /// stored row and offers a credit note when the template has just become terminated, then
        /// refreshes the list. Any failure, including a row deleted meanwhile (Find returns null
        /// and the next access throws), ends in the "could not open" message.
        /// </summary>
        void EditTemplateCmdExecuted()
        {

            bool? bOldTerminated = false;
            bool? bNewTerminated = false;
            bool? bActualTerminated = false;


            try
            {


                TemplateMst templateMst = _templatesView.CurrentItem as TemplateMst;
                if (templateMst == null) return;

                using (var lck = DbLock.GetLock(LockEntity.Template, templateMst.TempNumber, EntityAction.Edit))
                {
                    if (lck.LockState != LockState.Locked)
                    {
                        lck.ShowUserMessage();
                        return;
                    }

                    // With the KP module, completed or terminated templates open read-only and
                    // skip the termination check. Without it, every template opens in the full
                    // editor.
                    if (bKPRegistered == true )
                    {
                        if (templateMst.Completed == true || templateMst.TERMINATED == true)
                        {
                            TemplateReadOnlyViewModel tvm = TemplateReadOnlyViewModel.EditTemplate(templateMst);
                            ViewController.ViewTemplate(tvm);
                        }
                        else
                        {
                            // The flag is captured before editing so it can be compared with the
                            // stored value afterwards.
                            bOldTerminated = templateMst.TERMINATED;

                            TemplateViewModel tvm = TemplateViewModel.EditTemplate(templateMst);
                            CheckForPriceUpdates(tvm.TemplateMst.TempNumber);
                            ViewController.EditTemplate(tvm);

                            
                            // A fresh context is used so the value read is what the editor saved,
                            // not the in-memory copy held by the list.
                            _contextCredit = DbHelper.GetDb();
                            _templateMstCredit = _contextCredit.TemplateMsts.Find(tvm.TemplateMst.TempNumber);
                            bActualTerminated = _templateMstCredit.TERMINATED;
                            int iActualTempNo = _templateMstCredit.TempNumber;
                            _contextCredit.Dispose();


                            // Only a change from not-terminated (false or null) to true triggers
                            // the credit note prompt.
                            if (bActualTerminated == true && (bOldTerminated != true))
                            {
                                if (MessageBox.Show("Template is newly terminated - would like to raise a credit note",  "Save Record",MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                                {
                                    CreditNoteViewModel cvm = ViewController.NewCreditNote(iActualTempNo, "Template");

                                }
                            }
                        }
                    }
                    else
                    {
                        // Same edit, re-read and credit-note sequence as the non-read-only KP
                        // branch above.
                        bOldTerminated = templateMst.TERMINATED;

                        TemplateViewModel tvm = TemplateViewModel.EditTemplate(templateMst);
                        CheckForPriceUpdates(tvm.TemplateMst.TempNumber);
                        ViewController.EditTemplate(tvm);

                        _contextCredit = DbHelper.GetDb();
                        _templateMstCredit = _contextCredit.TemplateMsts.Find(tvm.TemplateMst.TempNumber);
                        bActualTerminated = _templateMstCredit.TERMINATED;
                        int iActualTempNo = _templateMstCredit.TempNumber;
                        _contextCredit.Dispose();


                        if (bActualTerminated == true && (bOldTerminated != true))
                        {
                            if (MessageBox.Show("Template is newly terminated - would like to raise a credit note", "Save Record", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                CreditNoteViewModel cvm = ViewController.NewCreditNote(iActualTempNo, "Template");

                            }
                        }
                    }
                            

                    // Runs after either branch, so the list is rebuilt whether the template was
                    // edited or only viewed.
                    RefreshList();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Could not open Template. It may have been deleted. \r\nPlease refresh and try again", "Open Template");

            }

            // After the rebuild, FilterTemplate is reapplied when search text is present, and only
            // when TemplatesView holds more than one row.
            if (TemplateSearchText != null && TemplateSearchText != "")
            {
                if (TemplatesView != null)
                {
                    if (TemplatesView.Count > 1)
                    {
                        TemplatesView.Filter = FilterTemplate;
                    }
                }
            }



        }

        /// <summary>
        /// Only warns when any PriceUpdates row for this template has updateappliedtotemplate
        /// false. The edit still goes ahead.
        /// </summary>
        private void CheckForPriceUpdates(int tempNumber)
        {

            using (RepeatBillingDB _context = DbHelper.GetDb())
            {
                if (_context.PriceUpdates.Any(pu => pu.templatenumber == tempNumber && pu.updateappliedtotemplate == false))
                    MessageBox.Show("This Template has Price Updates pending which may be invalidated if detail rows are changed", "Template Edit", MessageBoxButton.OK, MessageBoxImage.Warning);

            }

        }

        public ICommand ExportToCSVCmd
        {
            get
            {
                return _ExportToCSVCmd ?? (_ExportToCSVCmd = new RelayCommand(param => ExportToCSVCmdExecuted(), param => ExportToCSVCmdCanExecute()));
            }
        }

        /// <summary>
        /// Needs a selected row even though the export writes every row in the view.
        /// </summary>
        bool ExportToCSVCmdCanExecute()
        {
            return _templatesView != null && _templatesView.CurrentItem != null;
        }


        /// <summary>
        /// Writes a header and then one comma-separated line per template, in the view's current
        /// filter and sort order. Values are joined as plain text without quoting.
        /// </summary>
        void ExportToCSVCmdExecuted()
        {
            String line = "";
            String start = "";
            String end = "";
            String POS_CCD = "";
            String I_CCD = "";
            String LPOD_CCD = "";
            String PO_CCD = "";
            String TD_CCD = "";

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = "CSV Files (*.csv)|*.CSV|TXT Files (*.txt)|*.txt";


            var result = saveFileDialog.ShowDialog();



            if (result == true)
            {
                try
                {
                    line = "";
                    string fileName = saveFileDialog.FileName;
                    StreamWriter file = new System.IO.StreamWriter(fileName);
                    try
                    {

                        // The header layout and the row layout are chosen by separate reads of
                        // bKPRegistered, so both branches must keep the same column count: 22 with
                        // KP, 12 without.
                        if (bKPRegistered == true)
                        {
                            line = "TemplateNo,TemplateName,Account ID,Account Nam,Delivery Name,First Invoice Date,NoOfInvPosted, Next Invoice Date, Net AMount, Held, Completed, PO Required, PO No, PO date received, PO From, PO To, Licence PO, Licence PO Date, Terminated, Terminated Date, Terminated Reason,Net Value";
                        }
                        else
                        {
                            line = "TemplateNo, TemplateName, Account ID, Account Name, Delivery Name, First Invoice Date,NoOFInvPosted, Next Invoice Date, Net AMount, Held, Completed, Net Value";
                        }
                        file.WriteLine(line);

                        // bKPRegistered is read again for every row, building a new
                        // SettingsViewModel each time.
                        foreach (TemplateMst item in _templatesView)
                        {
 
                            line = "";
                            start = "";
                            end = "";
                            LPOD_CCD = "";
                            POS_CCD = "";
                            I_CCD = "";

                            TemplateMst templateMst = item as TemplateMst;
                            
                            
                            
                                // Each date is converted with the current culture and cut to its
                                // first 10 characters. A 19-character value keeps 10, text of 9
                                // characters or fewer is kept whole, and a null date gives an
                                // empty string.
                                start = Convert.ToString(templateMst.FirstInvoiceDate);
                                if (start.Length > 9)
                                {
                                    start = start.Substring(0, 10);
                                }

                                I_CCD = Convert.ToString(templateMst.NextInvoiceDate);
                                if (I_CCD.Length > 9)
                                {
                                    I_CCD = I_CCD.Substring(0, 10);
                                }

                                POS_CCD = Convert.ToString(templateMst.PO_START_DATE);
                                if (POS_CCD.Length > 9)
                                {
                                    POS_CCD = POS_CCD.Substring(0, 10);
                                }

                                end = Convert.ToString(templateMst.PO_END_DATE);
                                if (end.Length > 9)
                                {
                                    end = end.Substring(0, 10);
                                }

                                LPOD_CCD = Convert.ToString(templateMst.LicencePODate);
                                if (LPOD_CCD.Length > 9)
                                {
                                    LPOD_CCD = LPOD_CCD.Substring(0, 10);
                                }

                                PO_CCD = Convert.ToString(templateMst.PO_RECEIVED_DATE);
                                if (PO_CCD.Length > 9)
                                {
                                    PO_CCD = PO_CCD.Substring(0, 10);
                                }

                                TD_CCD = Convert.ToString(templateMst.TERMINATION_DATE);
                                if (TD_CCD.Length > 9)
                                {
                                    TD_CCD = TD_CCD.Substring(0, 10);
                                }


                            if (bKPRegistered == true)
                            {

                                // ITEMS_NET fills both the Net AMount and the Net Value columns.
                                line = Convert.ToString(templateMst.TempNumber) + "," + templateMst.TempName + "," + templateMst.AccountID + "," + templateMst.NAME + "," + templateMst.DEL_NAME + "," +
                                        start + "," + templateMst.NoOfInvPosted + "," + I_CCD + "," +
                                    templateMst.ITEMS_NET + "," + templateMst.Held.ToString() + "," + templateMst.Completed.ToString() + "," + templateMst.PO_REQUIRED + "," +
                                    templateMst.PO_NO + "," + PO_CCD + "," + POS_CCD + "," +
                                    end + "," + templateMst.LicencePORef + "," + LPOD_CCD + "," +
                                    templateMst.TERMINATED + "," + TD_CCD + "," + templateMst.TERMINATION_REASON + "," + Convert.ToString(templateMst.ITEMS_NET);
                            }
                            else
                            {
                                // The same fields as the KP line, without the PO, licence and
                                // termination columns, with ITEMS_NET written twice again.
                                line = Convert.ToString(templateMst.TempNumber) + "," +
                                    templateMst.TempName + "," +
                                    templateMst.AccountID + "," +
                                    templateMst.NAME + "," +
                                    templateMst.DEL_NAME + "," +
                                    start + "," +
                                    templateMst.NoOfInvPosted + "," +
                                    I_CCD + "," +
                                    templateMst.ITEMS_NET + "," +
                                    templateMst.Held.ToString() + "," +
                                    templateMst.Completed.ToString() + "," +
                                    templateMst.ITEMS_NET;

                            }


                            file.WriteLine(line);

                        }

                        // The writer is closed on both the success path and the error path. The
                        // outer catch handles failures before it exists, such as the file not
                        // opening.
                        file.Close();
                    }
                    catch (Exception Ex)
                    {
                        file.Close();
                        MessageBox.Show(Ex.Message);
                    }

                }
                catch (Exception Ex)
                {
                    MessageBox.Show(Ex.Message);
                }
            }
        }








    // Create the DeleteTemplateCommand
    public ICommand DeleteTemplateCmd
        {
            get
            {
                // Uses the edit command's test: a view with a current item.
                return _deleteTemplateCmd ?? (_deleteTemplateCmd = new RelayCommand(param => DeleteTemplateCmdExecuted(), param => EditTemplateCmdCanExecute()));
            }
        }

        /// <summary>
        /// Checks staleness first and asks twice before taking a delete lock. The current item is
        /// read only after both confirmations.
        /// </summary>
        void DeleteTemplateCmdExecuted()
        {
            if (ListOutOfDate()) return;

            if (MessageBox.Show("Are you sure you want to delete this template?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;
            if (MessageBox.Show("Are you positive you want to delete all posted, pending, held and future transactions of this template?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

            TemplateMst templateMst = _templatesView.CurrentItem as TemplateMst;
            if (templateMst == null) return;


            using (var lck = DbLock.GetLock(LockEntity.Template, templateMst.TempNumber, EntityAction.Delete))
            {
                if (lck.LockState != LockState.Locked)
                {
                    lck.ShowUserMessage();
                    return;
                }
                try
                {
                    TemplateViewModel tvm = TemplateViewModel.EditTemplate(templateMst);
                    // Removing through the ListCollectionView also removes the row from its source
                    // collection. It happens only when DeleteTemplate reports success.
                    if (tvm.DeleteTemplate()) _templatesView.Remove(templateMst);
                }
                catch (Exception ex)
                {
                    // This exact message is matched as text. Any other error is shown and the row
                    // stays in the list.
                    if (ex.Message == "Template Master not found in Template:EditRecord")
                    {
                        _templatesView.Remove(templateMst);         // hack to delete broken templates that dont meet the spec

                    }
                    else
                    {
                        MessageBox.Show(ex.Message, "Delete Template");

                    }
                }
            }
        }


        // Create the CopyTemplateCommand
        public ICommand CopyTemplateCmd
        {
            get
            {
                // Uses the edit command's test: a view with a current item.
                return _copyTemplateCmd ?? (_copyTemplateCmd = new RelayCommand(param => CopyTemplateCmdExecuted(), param => EditTemplateCmdCanExecute()));
            }
        }

        /// <summary>
        /// Copies the selected template to a customer chosen in a dialog, holding an edit lock on
        /// the source. Cancelling the dialog, or a customer whose currency differs from the
        /// source's CURRENCY, ends without copying.
        /// </summary>
        void CopyTemplateCmdExecuted()
        {
            TemplateMst sourceRecord = _templatesView.CurrentItem as TemplateMst;
            if (sourceRecord == null) return;

            using (var lck = DbLock.GetLock(LockEntity.Template, sourceRecord.TempNumber, EntityAction.Edit))
            {
                if (lck.LockState != LockState.Locked)
                {
                    lck.ShowUserMessage();
                    return;
                }

                string newAccountId = null;

                GenericPopupDlg dlg = new GenericPopupDlg()
                {
                    PopupType = GenericPopupTypes.SdoCustomer,
                    Owner = Application.Current.MainWindow
                };
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    SdoSalesRecord cust = dlg.CurrentItem as SdoSalesRecord;
                    Debug.Assert(cust != null, "cust == null");
                    newAccountId = cust.AccountRef;
                    if (cust.Currency != sourceRecord.CURRENCY)
                    {
                        MessageBox.Show("Customer is not the same currency as the template", "Template Copy", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                else
                {
                    return;
                }


                // The source is loaded through the copy variant of EditTemplate, and CopyTemplate
                // returns null on failure.
                TemplateViewModel source = TemplateViewModel.EditTemplate(sourceRecord, "CopyTemplate");
                TemplateViewModel target = source.CopyTemplate(newAccountId);
                if (target == null) MessageBox.Show("Failed to copy Template");
                else
                {
                    // The copy is appended and the list refreshed only while _templates is loaded.
                    // Otherwise neither happens.
                    if (_templates != null)
                    {
                        _templates.Add(target.TemplateMst);
                        this.RefreshList();
                    }

                }
            }
        }


        /// <summary>
        /// Drops the view without raising TemplatesView, saving sorts or detaching CurrentChanged,
        /// unlike RefreshList and the date setters.
        /// </summary>
        public void SetSingleCustModeAccountRef(string accountRef)
        {
            _singleCustModeAccountRef = accountRef;
            _templatesView = null;
        }

        /// <summary>
        /// Saves the current sort descriptions into _sorts before dropping the view, then raises
        /// TemplatesView and calls ApplyGridSorting. It leaves _templates in place, unlike the date
        /// setters.
        /// </summary>
        void RefreshList()
        {
            if (_templatesView != null) _sorts = _templatesView.SortDescriptions.ToList();
            _templatesView = null;

            OnPropertyChanged("TemplatesView");
            ApplyGridSorting();
        }

    }
}
