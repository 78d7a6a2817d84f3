/*
 * Loads unposted invoice masters from the billing database into one shared collection, which two
 * lazily built views split into pending and held rows by each invoice's Held flag. Commands act on
 * the selected rows: they generate new invoices from live templates up to InvoiceTill, and they
 * hold, release, edit, delete, post, flag as posted, report and export. Most of them first call
 * ListOutOfDate, then take a DbLock, then act, and finally re-read the latest row timestamp into
 * _lastRefreshStamp so this session's own changes aren't taken for another user's. Two filter
 * slots each pick an entry of FilterFieldsData by index plus a value, and GetFilteredSet chains
 * their queries over the unposted set. After posting or flagging, template counters are recomputed
 * from the stored invoices, and a template whose invoices are all accounted for is marked
 * completed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NLog;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Calls DisplayName and OnPropertyChanged without declaring them, and raises names such as
    /// PendingInvoicesCount itself after every change to the rows, because nothing else tells the
    /// view that the count moved.
    /// </summary>
    internal class InvoiceListViewModel : WorkspaceViewModel
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region commands

        /// <summary>
        /// Each command field is filled on the first read of its ICommand property and reused after
        /// that, so the view binds to one RelayCommand instance per command.
        /// </summary>
        private RelayCommand _generateCmd;
        private RelayCommand _postCmd;
        private RelayCommand _postToQualatixCmd;
        private RelayCommand _holdCmd;
        private RelayCommand _unHoldCmd;
        private RelayCommand _editInvoiceCmd;
        private RelayCommand _EditHeldInvoiceCmd;
        private RelayCommand _viewTemplateCmd;
        private RelayCommand _deletInvoiceCmd;
        private RelayCommand _filterCmd;
        private RelayCommand _clearFilterCmd;
        private RelayCommand _postingReportCmd;
        private RelayCommand _refreshCmd;
        private RelayCommand _flagAsPostedCmd;
        private RelayCommand _HeldReasonsCmd;
        /// <summary>
        /// Backing value for InvoiceTill, the cut-off for generating invoices; SetBillingDate
        /// writes it both through the property and directly.
        /// </summary>
        private DateTime _invoiceTill;
        /// <summary>
        /// Backing value for SageUpdateToDate, the lower bound that GenerateInvoices applies to
        /// invoice dates when bITRegistered is true.
        /// </summary>
        private DateTime _SageUpdateToDate;
        private RelayCommand _ExportToCSVHeldCmd;
        private RelayCommand _ExportToCSVPendingCmd;

        #endregion commands

        /// <summary>
        /// Single source for both list views. Every reload clears and refills it in place rather
        /// than replacing it, so the views built over it stay attached.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<InvoiceViewModel> _invoices;
        private ObservableCollection<SdoCurrencyData> _Currencies;
        private ObservableCollection<SdoCourierWWWData> _Couriers;
        /// <summary>
        /// Created on the first read of PendinginvoicesView; several commands read this field
        /// directly and so depend on that first read having happened.
        /// </summary>
        private System.Windows.Data.ListCollectionView _pendingInvoicesView;
        private System.Windows.Data.ListCollectionView _heldInvoicesView;
        /// <summary>
        /// Highest row Timestamp of the invoice table, as a number, taken when this instance last
        /// loaded or changed the list. ListOutOfDate compares it with a fresh read to spot changes
        /// made by other sessions.
        /// </summary>
        private ulong _lastRefreshStamp;
        private bool _HideQualatixButton;

        /// <summary>
        /// Every list query and every filter value list compares POSTED to this value, which stays
        /// false, so only unposted invoices are ever listed or offered.
        /// </summary>
        private static bool _notPosted = false;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True only when the IT activation is present and the KP activation is not. IT activated
        /// with KP not activated gives true; IT activated with KP activated gives false; IT not
        /// activated gives false whatever KP is. A new SettingsViewModel is built and disposed on
        /// every read.
        /// </summary>
        public bool bITRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetITActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    if (settings.GetKPActivationStatus() == ActivationStatus.NotActivated)
                    {
                        settings.Dispose();
                        return true;
                    }
                    settings.Dispose();
                    return false;
                }
            }
        }
        /// <summary>
        /// True unless the PO activation status is NotActivated, so any other status, Expired
        /// included, counts as registered. Like the other flags, it queries the settings afresh on
        /// each read.
        /// </summary>
        public bool bPORegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetPOActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }
        /// <summary>
        /// Order matters here. _invoices must exist before ClearFilterCmdExecuted, whose ResetView
        /// fills it and records the row timestamp. SetBillingDate then sets the date pickers and
        /// may read the database again.
        /// </summary>
        public InvoiceListViewModel()
        {

            DisplayName = SOLVOVIO.Properties.Resources.InvoiceListViewModel_DiaplyName;
            _invoices = new ObservableCollection<InvoiceViewModel>();
            ClearFilterCmdExecuted(null);
            SetBillingDate();
            
           // Copied from the ActivateQualatixButton setting as it stands, through the property so
           // that the binding is notified.
           HideQualatixButton = Properties.Settings.Default.ActivateQualatixButton;
        }
        public bool HideQualatixButton
        {
            get { return _HideQualatixButton; }
            set
            {
                _HideQualatixButton = value;
                OnPropertyChanged("HideQualatixButton");
            }
        }
       
        /// <summary>
        /// Invoice date given to every generated invoice when DefaultInvoiceToSystemDate is on. It
        /// comes from the RB50SystemDate setting and keeps default(DateTime) when neither branch of
        /// SetBillingDate assigns it.
        /// </summary>
        private DateTime _InvoiceDate;
        /// <summary>
        /// Picks the generation cut-off: today when DeaultBillingToSystemDate is set, otherwise the
        /// latest DateCreated of any stored invoice. SageUpdateToDate always lands three months
        /// before it; AddMonths clamps to the month end, so a cut-off on the 31st gives the 30th
        /// when the target month has 30 days.
        /// </summary>
        private void SetBillingDate()
        {
            if (Properties.Settings.Default.DeaultBillingToSystemDate)
            {
                InvoiceTill = DateTime.Today;
                _invoiceTill = InvoiceTill;
                SageUpdateToDate = InvoiceTill.AddMonths(-3);
               _SageUpdateToDate = SageUpdateToDate;
               
            }
            else
            {
                using (RepeatBillingDB context = DbHelper.GetDb())
                {
                    // Max over this nullable column returns null on an empty table or when every
                    // value is null, and the next line maps that case to today.
                    var postedToDate = context.PostedInvoiceMsts.Max(pim => pim.DateCreated);
                    InvoiceTill = postedToDate.HasValue ? postedToDate.Value : DateTime.Today;
                    _invoiceTill = InvoiceTill;
                    SageUpdateToDate = InvoiceTill.AddMonths(-3);
                    _SageUpdateToDate = SageUpdateToDate;
                    // In this branch the invoice date is taken from RB50SystemDate whatever
                    // DefaultInvoiceToSystemDate says.
                    _InvoiceDate = SOLVOVIO.Properties.Settings.Default.RB50SystemDate;
                }
            }
            // Applies after either branch, so when billing follows the system date, this is the
            // only place the invoice date is set.
            if (Properties.Settings.Default.DefaultInvoiceToSystemDate)
            {
                _InvoiceDate = SOLVOVIO.Properties.Settings.Default.RB50SystemDate;
            }
        }

        /// <summary>
        /// True unless the AT activation is NotActivated; it builds and disposes a settings object
        /// on each read.
        /// </summary>
        public bool bATRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetATActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }
        /// <summary>
        /// True unless the KP activation is NotActivated. It switches the yearly price rise in
        /// GenerateInvoices, the pre-post report layout and the CSV column set. Each read queries
        /// the settings again, so a loop that tests it pays that cost per pass.
        /// </summary>
        public bool bKPRegistered
        {
            get
            {
                SettingsViewModel settings = new SettingsViewModel();
                if (settings.GetKPActivationStatus() == ActivationStatus.NotActivated)
                {
                    settings.Dispose();
                    return false;
                }
                else
                {
                    settings.Dispose();
                    return true;
                }
            }
        }
        /// <summary>
        /// Built on the first read over the shared _invoices with FilterPending, so it shows the
        /// rows whose Held is false. Callers that use the field rather than this property rely on
        /// the binding having read it once.
        /// </summary>
        public System.Windows.Data.ListCollectionView PendinginvoicesView
        {
            get
            {
                if (_pendingInvoicesView == null)
                {
                    _pendingInvoicesView = new System.Windows.Data.ListCollectionView(_invoices);
                    _pendingInvoicesView.Filter += FilterPending;
                }
                return _pendingInvoicesView;
            }
        }

        /// <summary>
        /// Count of the filtered pending view, not of _invoices. Nothing recalculates it by itself,
        /// so every method that changes rows raises PendingInvoicesCount by name.
        /// </summary>
        public int PendingInvoicesCount
        {
            get
            {
                return PendinginvoicesView.Count;
            }
        }

        /// <summary>
        /// Same source as the pending view, but with FilterHeld, so each InvoiceViewModel appears
        /// in exactly one of the two views.
        /// </summary>
        public System.Windows.Data.ListCollectionView HeldinvoicesView
        {
            get
            {
                if (_heldInvoicesView == null)
                {
                    _heldInvoicesView = new System.Windows.Data.ListCollectionView(_invoices);
                    _heldInvoicesView.Filter += FilterHeld;
                }
                return _heldInvoicesView;
            }
        }

        public DateTime InvoiceTill
        {
            get { return _invoiceTill; }
            set
            {
                _invoiceTill = value;
                // Changing InvoiceTill moves SageUpdateToDate to three months earlier, through
                // its property so the picker shows it.
                SageUpdateToDate = _invoiceTill.AddMonths(-3);
                OnPropertyChanged("InvoiceTill");
            }
        }
        /// <summary>
        /// GenerateInvoices moves any earlier invoice date to the day after this value when
        /// bITRegistered is true. Setting it directly leaves InvoiceTill as it is, while setting
        /// InvoiceTill overwrites it.
        /// </summary>
        public DateTime SageUpdateToDate
        {
            get { return _SageUpdateToDate; }
            set
            {
                _SageUpdateToDate = value;
                OnPropertyChanged("SageUpdateToDate");
            }
        }
        /// <summary>
        /// Bound date that replaces every generated invoice date when the
        /// DefaultInvoiceToSystemDate setting is on.
        /// </summary>
        public DateTime InvoiceDate
        {
            get { return _InvoiceDate; }
            set
            {
                _InvoiceDate = value;
                OnPropertyChanged("InvoiceDate");
            }
        }
        /// <summary>
        /// Assigned by the view with the rows picked in each grid. It may be null until the first
        /// selection, and its items are cast to InvoiceViewModel where used.
        /// </summary>
        public System.Collections.IList SelectedPendingInvoices { get; set; }
        public System.Collections.IList SelectedHeldInvoices { get; set; }
        public System.Collections.IList HeldReasons { get; set; }

        #region FilterField

        /// <summary>
        /// One choice in the filter combo boxes. ToString gives the text shown, ValuesMethod lists
        /// the values offered for the field, and QueryMethod narrows a set of masters to those
        /// matching a picked or typed value.
        /// </summary>
        internal struct FilterField
        {
            public string DisplayText;
            public ValidValuesMethod ValuesMethod;
            public Query QueryMethod;

            public override string ToString()
            {
                return DisplayText;
            }
           
        }

        /// <summary>
        /// Receives the open context for lookups in detail rows, the value as picked or typed, and
        /// the set narrowed so far, and returns the narrower set. Most entries test exact equality.
        /// Customer Name and Notes 1 to 3 instead keep rows whose text, with null read as empty,
        /// contains the value ignoring case. Numeric and date entries convert the value text only
        /// when the rows are enumerated.
        /// </summary>
        internal delegate IEnumerable<PostedInvoiceMst> Query(RepeatBillingDB context, object value, IEnumerable<PostedInvoiceMst> mstSet);
        /// <summary>
        /// Returns the distinct values of a field over unposted invoices for the value list.
        /// Entries over nullable numbers and dates switch to AsEnumerable, so nulls become 0 or
        /// DateTime.MinValue in memory before boxing to object.
        /// </summary>
        internal delegate IEnumerable<object> ValidValuesMethod(RepeatBillingDB context);

        #endregion

        #region filter fields

        /// <summary>
        /// Position in this array is the FilterIdx the view binds, and GetFilteredSet tests some
        /// positions by number. Entries 15, 17, 18 and 20 are DateCreated, Final Invoice Date,
        /// First Invoice Date and Invoice Date, and 34 is TempNumber, so inserting or moving an
        /// entry shifts those checks. Entry 0 is blank and means no filter, and index -1 means
        /// nothing chosen.
        /// </summary>
        internal static readonly FilterField[] FilterFieldsData =
        {
            new FilterField(),
            new FilterField
            {
                DisplayText = "Account ID",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.AccountID).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.AccountID == (string)value)
            },
            new FilterField
            {
                DisplayText = "Contact Name",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.CONTACT_NAME).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.CONTACT_NAME == (string)value)
            },
            new FilterField
            {
                DisplayText = "Address 1",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.ADDRESS_1).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.ADDRESS_1 == (string)value)
            },
            new FilterField
            {
                DisplayText = "Address 2",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.ADDRESS_2).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.ADDRESS_2 == (string)value)
            },
            new FilterField
            {
                DisplayText = "Address 3",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.ADDRESS_3).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.ADDRESS_3 == (string)value)
            },
            new FilterField
            {
                DisplayText = "Address 4",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.ADDRESS_4).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.ADDRESS_4 == (string)value)
            },
            new FilterField
            {
                DisplayText = "Address 5",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.ADDRESS_5).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.ADDRESS_5 == (string)value)
            },
            new FilterField
            {
                DisplayText = "Amount PrePaid",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.AMOUNT_PREPAID)
                                              .AsEnumerable().Distinct().Select(p => (object)(p ?? 0D)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.AMOUNT_PREPAID ?? 0D) == Convert.ToDouble(value))
            },
            new FilterField
            {
                DisplayText = "Bank Account",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.BANK_ACCOUNT).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.BANK_ACCOUNT == (string)value)
            },
            new FilterField
            {
                DisplayText = "Comment 1",
                ValuesMethod = context => (from pid in context.PostedInvoiceDtls
                                           join pim in context.PostedInvoiceMsts on pid.Post_Number equals (int?)pim.Post_Number
                                           where pim.POSTED == _notPosted
                                           select pid.COMMENT_1).Distinct(),
                QueryMethod = (context, value, mstSet) =>
                {
                    // Looks up detail lines whose COMMENT_1 equals the value exactly and keeps the
                    // masters in mstSet whose Post_Number is among them. ToList runs the lookup at
                    // once, while the context is open, so a failure is raised inside
                    // GetFilteredSet's try block.
                    var postNumbers = (from pid in context.PostedInvoiceDtls
                                       where pid.COMMENT_1 == (string)value
                                       select pid.Post_Number).ToList();
                    // Contains runs against the in-memory list of post numbers; each master is
                    // tested once, so one with several matching lines is still kept only once.
                    return mstSet.Where(pim => postNumbers.Contains(pim.Post_Number));
                }
            },
            new FilterField
            {
                DisplayText = "Comment 2",
                ValuesMethod = context => (from pid in context.PostedInvoiceDtls
                                           join pim in context.PostedInvoiceMsts on pid.Post_Number equals (int?)pim.Post_Number
                                           where pim.POSTED == _notPosted
                                           select pid.COMMENT_2).Distinct(),
                QueryMethod = (context, value, mstSet) =>
                {
                    // Same lookup as Comment 1, on COMMENT_2.
                    var postNumbers = (from pid in context.PostedInvoiceDtls
                                       where pid.COMMENT_2 == (string)value
                                       select pid.Post_Number).ToList();
                    return mstSet.Where(pim => postNumbers.Contains(pim.Post_Number));
                }
            },
            new FilterField
            {
                DisplayText = "Contact Name",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.CONTACT_NAME).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.CONTACT_NAME == (string)value)
            },
            new FilterField
            {
                DisplayText = "Customer Name",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.NAME).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.NAME ?? "").ToLower().Contains(value.ToString().ToLower()))
            },
            new FilterField
            {
                DisplayText = "Customer Tel Number",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.CUST_TEL_NUMBER).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.CUST_TEL_NUMBER == (string)value)
            },
            new FilterField
            {
                DisplayText = "DateCreated",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.DateCreated).Distinct()
                                              .AsEnumerable().Select(d => (object)(d ?? DateTime.MinValue)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.DateCreated == Convert.ToDateTime(value))
            },
            new FilterField
            {
                DisplayText = "Delivery Name",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.DEL_NAME).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.DEL_NAME == (string)value)
            },
            new FilterField
            {
                DisplayText = "Final Invoice Date",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.FinalInvoiceDate).Distinct()
                                              .AsEnumerable().Select(d => (object)(d ?? DateTime.MinValue)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.FinalInvoiceDate == Convert.ToDateTime(value))
            },
            new FilterField
            {
                DisplayText = "First Invoice Date",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.FirstInvoiceDate).Distinct()
                                              .AsEnumerable().Select(d => (object)(d ?? DateTime.MinValue)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.FirstInvoiceDate == Convert.ToDateTime(value))
            },
            new FilterField
            {
                DisplayText = "Frequency",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.Frequency).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.Frequency == (string)value)
            },
            new FilterField
            {
                DisplayText = "Invoice Date",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.INVOICE_DATE).Distinct()
                                              .AsEnumerable().Select(d => (object)(d ?? DateTime.MinValue)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.INVOICE_DATE == Convert.ToDateTime(value))
            },
            new FilterField
            {
                DisplayText = "Invoice Gross Amount",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.INVOICE_GROSS)
                                              .AsEnumerable().Distinct().Select(p => (object)(p ?? 0D)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.INVOICE_GROSS ?? 0D) == Convert.ToDouble(value))
            },
            new FilterField
            {
                DisplayText = "Invoice Net Amount",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.INVOICE_NET)
                                              .AsEnumerable().Distinct().Select(p => (object)(p ?? 0D)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.INVOICE_NET ?? 0D) == Convert.ToDouble(value))
            },
            new FilterField
            {
                DisplayText = "Invoice Tax Amount",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.INVOICE_TAX)
                                              .AsEnumerable().Distinct().Select(p => (object)(p ?? 0D)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.INVOICE_TAX ?? 0D) == Convert.ToDouble(value))
            },
            new FilterField
            {
                DisplayText = "Invoice Type",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.INVOICE_TYPE).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.INVOICE_TYPE == (string)value)
            },
            new FilterField
            {
                DisplayText = "Notes 1",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.NOTES_1).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.NOTES_1 ?? "").ToLower().Contains(value.ToString().ToLower()))
            },
            new FilterField
            {
                DisplayText = "Notes 2",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.NOTES_2).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.NOTES_2 ?? "").ToLower().Contains(value.ToString().ToLower()))
            },
            new FilterField
            {
                DisplayText = "Notes 3",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.NOTES_3).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.NOTES_3 ?? "").ToLower().Contains(value.ToString().ToLower()))
            },
            new FilterField
            {
                DisplayText = "Payment Ref",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.PAYMENT_REF).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.PAYMENT_REF == (string)value)
            },
            new FilterField
            {
                DisplayText = "Payment Type",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.PAYMENT_TYPE)
                                              .AsEnumerable().Distinct().Select(p => (object)(p ?? (short)0)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.PAYMENT_TYPE ?? 0) == Convert.ToInt32(value))
            },
            new FilterField
            {
                DisplayText = "Stock Code",
                ValuesMethod = context => context.PostedInvoiceDtls.Where(pid => pid.PostedInvoiceMst.POSTED == _notPosted)
                                              .Select(pid => pid.STOCK_CODE).AsNoTracking().Distinct(),
                QueryMethod = (context, value, mstSet) =>
                {
                    // Matches part of the text rather than the whole value: detail lines whose
                    // lower-cased STOCK_CODE contains the value, with the value compared as typed.
                    // The post numbers are fetched at once, as in the comment filters.
                    var postNumbers = (from pid in context.PostedInvoiceDtls
                                       where pid.STOCK_CODE.ToLower().Contains((string)value)
                                       select pid.Post_Number).ToList();
                    return mstSet.Where(pim => postNumbers.Contains(pim.Post_Number));
                }
            },
            new FilterField
            {
                DisplayText = "Module",
                ValuesMethod = context => context.PostedInvoiceDtls.Where(pid => pid.PostedInvoiceMst.POSTED == _notPosted)
                                              .Select(pid => pid.MODULE).AsNoTracking().Distinct(),
                QueryMethod = (context, value, mstSet) =>
                {
                    // Same partial match as Stock Code, on the lower-cased MODULE of each detail
                    // line.
                    var postNumbers = (from pid in context.PostedInvoiceDtls
                                       where pid.MODULE.ToLower().Contains((string)value)
                                       select pid.Post_Number).ToList();
                    return mstSet.Where(pim => postNumbers.Contains(pim.Post_Number));
                }
            },
            new FilterField
            {
                DisplayText = "Taken By",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.TAKEN_BY).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.TAKEN_BY == (string)value)
            },
            new FilterField
            {
                DisplayText = "TempName",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.TempName).Distinct(),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => pim.TempName == (string)value)
            },
            new FilterField
            {
                DisplayText = "TempNumber",
                ValuesMethod = context => context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).Select(pim => pim.TempNumber)
                                              .AsEnumerable().Distinct().Select(p => (object)(p ?? 0)),
                QueryMethod = (context, value, mstSet) => mstSet.Where(pim => (pim.TempNumber ?? 0) == Convert.ToInt32(value))
            }
        };

        private static readonly string[] FilterFiledsXX = { "**BILLING RUN", "**TEXT" };

        /// <summary>
        /// Exposes the static table to the combo boxes; all instances share the same array.
        /// </summary>
        public FilterField[] FilterFields
        {
            get { return FilterFieldsData; }
        }

        /// <summary>
        /// Text of the chosen field entry. Setting it triggers the value-list load, but that load
        /// reads FilterIdx1 or FilterIdx2, not this text.
        /// </summary>
        private string _filterField1;
        private string _filterField2;
        private int _filterIdx1;
        private int _filterIdx2;
        /// <summary>
        /// Value lists offered for slot 1 and slot 2, replaced whole by GetValidValuesforFilter.
        /// </summary>
        private object[] _filterValidValues1;
        private object[] _filterValidValues2;
        /// <summary>
        /// Value text picked or typed for each slot. A null or empty text leaves that slot out of
        /// GetFilteredSet.
        /// </summary>
        private string _filterValue1;
        private string _filterValue2;
        private int _filterValueIdx1;
        private int _filterValueIdx2;

        /// <summary>
        /// The value list loaded here follows whatever FilterIdx1 holds at that moment, so the
        /// index has to be set before this text for the list to match the chosen field.
        /// </summary>
        public string FilterField1
        {
            get
            {
                return (_filterField1);
            }
            set
            {
                _filterField1 = value;
                GetValidValuesforFilter(1);
                OnPropertyChanged("FilterField1");
            }
        }
        /// <summary>
        /// Same as FilterField1 for slot 2, reading FilterIdx2.
        /// </summary>
        public string FilterField2
        {
            get
            {
                return (_filterField2);

            }
            set
            {
                _filterField2 = value;
                GetValidValuesforFilter(2);
                OnPropertyChanged("FilterField2");
            }
        }
        /// <summary>
        /// Position of the chosen entry in FilterFieldsData; -1 after a clear, and 0 selects the
        /// blank entry, which applies no filter.
        /// </summary>
        public int FilterIdx1
        {
            get
            {
                return _filterIdx1;
            }
            set
            {
                _filterIdx1 = value;
                OnPropertyChanged("FilterIdx1");
            }
        }
        public int FilterIdx2
        {
            get
            {
                return _filterIdx2;
            }
            set
            {
                _filterIdx2 = value;
                OnPropertyChanged("FilterIdx2");
            }
        }

        /// <summary>
        /// A value that parses as a date is cut to its first 10 characters, so a picked date
        /// followed by a time keeps only a ten-character date part such as dd/MM/yyyy. The cut is
        /// stored back into the field. Text that isn't a date, or has 10 characters or fewer, is
        /// returned unchanged.
        /// </summary>
        public string FilterValue1
        {
            get
            {
                DateTime d;
                if (DateTime.TryParse(_filterValue1, out d))
                {
                    if (_filterValue1.Length > 10)
                    {
                        _filterValue1 = _filterValue1.Substring(0, 10);
                    }
                }
                return _filterValue1;
            }
            set
            {
                _filterValue1 = value;
                OnPropertyChanged("FilterValue1");
            }
        }
        /// <summary>
        /// Same date trimming as FilterValue1, for slot 2.
        /// </summary>
        public string FilterValue2
        {
            get
            {
                DateTime d;
                if (DateTime.TryParse(_filterValue2, out d))
                {
                    if (_filterValue2.Length > 10)
                    {
                        _filterValue2 = _filterValue2.Substring(0, 10);
                    }
                }
                return _filterValue2;
            }
            set
            {
                _filterValue2 = value;
                OnPropertyChanged("FilterValue2");
            }
        }

        /// <summary>
        /// Bound as the slot 1 value list and replaced as a whole array, so raising the name is
        /// enough for the combo box to show the new list.
        /// </summary>
        public object[] FilterValidValues1
        {
            get
            {
                return _filterValidValues1;
            }
            set
            {
                _filterValidValues1 = value;
                OnPropertyChanged("FilterValidValues1");
            }
        }
        public object[] FilterValidValues2
        {
            get
            {
                return _filterValidValues2;
            }
            set
            {
                _filterValidValues2 = value;
                OnPropertyChanged("FilterValidValues2");
            }
        }


        /// <summary>
        /// Position in the value list; ClearFilterCmdExecuted sets -1 to deselect the picked value.
        /// </summary>
        public int FilterValueIdx1
        {
            get
            {
                return _filterValueIdx1;
            }
            set
            {
                _filterValueIdx1 = value;
                OnPropertyChanged("FilterValueIdx1");
            }
        }
        public int FilterValueIdx2
        {
            get
            {
                return _filterValueIdx2;
            }
            set
            {
                _filterValueIdx2 = value;
                OnPropertyChanged("FilterValueIdx2");
            }
        }
        /// <summary>
        /// Loads the value list for slot 1 or 2 from the entry at its current FilterIdx, turning
        /// the lazy query into an array while the context is still open. An index of 0 (the blank
        /// entry) or -1 loads nothing, and the previous list stays.
        /// </summary>
        private void GetValidValuesforFilter(int filter)
        {
            ViewController.WaitCursor();
            using (var context = DbHelper.GetDb())
            {
                // Testing the slot number and its index together means a call for one slot never
                // replaces the other slot's list.
                if (filter == 1 && FilterIdx1 > 0)
                    FilterValidValues1 = FilterFieldsData[FilterIdx1].ValuesMethod(context).ToArray();
                if (filter == 2 && FilterIdx2 > 0)
                    FilterValidValues2 = FilterFieldsData[FilterIdx2].ValuesMethod(context).ToArray();
            }
            ViewController.UnWaitCursor();
        }

        #endregion

        #region ClearFilter

        public ICommand ClearFilterCmd
        {
            get
            {
                return _clearFilterCmd ?? (_clearFilterCmd = new RelayCommand(ClearFilterCmdExecuted, ClearFilterCmdCanExecute));
            }
        }
        /// <summary>
        /// Enabled while either value text is non-empty; this is the same test FilterCmdCanExecute
        /// uses.
        /// </summary>
        private bool ClearFilterCmdCanExecute(object obj)
        {
            return !string.IsNullOrEmpty(FilterValue1) || !string.IsNullOrEmpty(FilterValue2);
        }
        /// <summary>
        /// Sets both value indexes and both field indexes to -1, meaning nothing selected, and
        /// reloads every unposted invoice; the value texts are not cleared here. The constructor,
        /// RefreshCmd and the end of generation also use it to reload the list.
        /// </summary>
        private void ClearFilterCmdExecuted(object obj)
        {
            ViewController.WaitCursor();
            FilterValueIdx1 = -1;
            FilterValueIdx2 = -1;
            FilterIdx1 = -1;
            FilterIdx2 = -1;
            ResetView();
            ViewController.UnWaitCursor();
        }
        #endregion ClearFilter
         
        /// <summary>
        /// Reloads every unposted invoice. The stamp is read before the rows, so a change that
        /// lands between the two reads makes the next ListOutOfDate see a newer stamp rather than
        /// miss the change.
        /// </summary>
        private void ResetView()
        {
            using (var context = DbHelper.GetDb())
            {
                IQueryable<PostedInvoiceMst> q =  context.PostedInvoiceMsts.Where(tm => tm.POSTED == _notPosted).AsNoTracking();
                _lastRefreshStamp = GetLatestTimeStamp();
                // The query is enumerated inside UpdateInvoiceRows, which must finish before the
                // context is disposed at the end of this using block.
                UpdateInvoiceRows(q);
            }
        }

        /// <summary>
        /// Turns the highest Timestamp byte array into a comparable number. The bytes are reversed
        /// before BitConverter.ToUInt64, so the last stored byte becomes the least significant on a
        /// little-endian machine; stored bytes 0,0,0,0,0,0,1,0 give 256. An empty table, a null or
        /// empty array, or any exception gives 0, and an array shorter than 8 bytes throws inside
        /// the try and so also gives 0.
        /// </summary>
        private ulong GetLatestTimeStamp()
        {
            using (var context = DbHelper.GetDb())
            {
                try
                {
                    byte[] timeStamp =
                        context.PostedInvoiceMsts.Max(pim => pim.Timestamp);
                    return timeStamp == null || timeStamp.Length == 0
                        ? 0
                        : BitConverter.ToUInt64(timeStamp.Reverse().ToArray(), 0);

                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Returns true, after telling the user to refresh, when the number of rows that should be
        /// listed differs from the count in _invoices, or when the table's latest stamp differs
        /// from _lastRefreshStamp. GetFilteredSet, called here, can show its own numeric or date
        /// warning before that.
        /// </summary>
        private bool ListOutOfDate()
        {
            using (var context = DbHelper.GetDb())
            {
                int postedCount;
                ulong timeStamp = GetLatestTimeStamp();
                IEnumerable<PostedInvoiceMst> filteredSet;

                // A value text left with no filter field chosen (after Clear) or a refused value
                // gives no set, and the unfiltered rows are counted instead.
                if (FilterCmdCanExecute(null) && (filteredSet = GetFilteredSet(context)) != null)
                {
                    // Count() enumerates the filtered set now, running its in-memory tests over
                    // all unposted rows. With a filter active the expected count is the filtered
                    // one, so a filtered list of 5 rows is compared with 5, not with every
                    // unposted row.
                    postedCount = filteredSet.Count();
                }
                else
                {
                    postedCount = context.PostedInvoiceMsts.Count(tm => tm.POSTED == _notPosted);
                } 
                // Any change by anyone raises the stamp, so each command that changes rows
                // re-reads the stamp afterwards to keep its own change from tripping this check
                // next time.
                bool outOfDate = _invoices.Count() != postedCount ||
                                 !(_lastRefreshStamp == timeStamp);
                if (outOfDate)
                    MessageBox.Show("Other users have updated Invoices, please refresh your view");

                return outOfDate;
            }
        }
        public ICommand FilterCmd
        {
            get
            {
                return _filterCmd ?? (_filterCmd = new RelayCommand(FilterCmdExecuted, FilterCmdCanExecute));
            }
        }
        
        /// <summary>
        /// Only asks for some value text; whether a field index goes with it is decided later, in
        /// GetFilteredSet.
        /// </summary>
        private bool FilterCmdCanExecute(object obj)
        {
            return !string.IsNullOrEmpty(FilterValue1) || !string.IsNullOrEmpty(FilterValue2);
        }

        /// <summary>
        /// Replaces the rows with the filtered set. When GetFilteredSet returns null (no field
        /// chosen or a value refused), UpdateInvoiceRows keeps the current rows, and the edit
        /// commands rely on this when they call it with no filter set.
        /// </summary>
        private void FilterCmdExecuted(object obj)
        {
            ViewController.WaitCursor();
            using (var context = DbHelper.GetDb())
            {
                UpdateInvoiceRows(GetFilteredSet(context));
            }
            ViewController.UnWaitCursor();
        }
        


        /// <summary>
        /// Builds the set for both slots in three passes over the unposted masters. TempNumber
        /// values (index 34) must convert to int, values for the four date entries must parse as
        /// dates, and then every chosen slot is applied in the general pass. A refused value shows
        /// a warning and returns whatever was built so far. For example, Account ID in slot 1 and
        /// "ab" as Customer Name in slot 2 yield that account's rows whose name contains "ab".
        /// </summary>
        private IEnumerable<PostedInvoiceMst> GetFilteredSet(RepeatBillingDB context)
        {
            IEnumerable<SOLVOVIO.Model.PostedInvoiceMst> filteredSet = null;
            // Typed as IEnumerable although the source is a database query, so every Where a
            // QueryMethod adds is the in-memory LINQ one: all unposted rows are fetched and then
            // tested.
            IEnumerable<SOLVOVIO.Model.PostedInvoiceMst> unfilteredSet = context.PostedInvoiceMsts.Where(pim => pim.POSTED == _notPosted).AsNoTracking();
            // Index 34 is TempNumber. Converting first lets non-numeric text be refused with a
            // message before the lazy query, whose own Convert.ToInt32 would only run during
            // enumeration.
            if (FilterIdx1 == 34)
            {
                if (!string.IsNullOrEmpty(FilterValue1))
                {
                    try
                    {
                        int x = Convert.ToInt32(FilterValue1);
                        filteredSet = FilterFieldsData[FilterIdx1].QueryMethod(context, FilterValue1, unfilteredSet);
                        if (filteredSet != null)
                            unfilteredSet = filteredSet;
                    }
                    catch
                    {
                        MessageBox.Show("Value to search for must be numeric.", "Repeat Billing", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        // Returns the set built so far: null when slot 1 fails here, and possibly
                        // slot 1's result when slot 2 fails in the matching block below.
                        return filteredSet;
                    }
                }
            }

            if (FilterIdx2 == 34)
            {
                if (!string.IsNullOrEmpty(FilterValue2))
                {
                    try
                    {
                        int x = Convert.ToInt32(FilterValue2);
                        filteredSet = FilterFieldsData[FilterIdx2].QueryMethod(context, FilterValue2, unfilteredSet);
                        if (filteredSet != null)
                            unfilteredSet = filteredSet;
                    }
                    catch
                    {
                        MessageBox.Show("Value to search for must be numeric.", "Repeat Billing", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        return filteredSet;
                    }
                }
            }


            // Entries 15, 17, 18 and 20 are the date fields. DateTime.Parse and the lambda's
            // Convert.ToDateTime both use the current culture, so they read the text the same way.
            if (FilterIdx1 == 20 || FilterIdx1 == 18 || FilterIdx1 == 17 || FilterIdx1 == 15)
            {
                if (!string.IsNullOrEmpty(FilterValue1))
                {
                    try
                    {
                        DateTime x = DateTime.Parse(FilterValue1);
                        filteredSet = FilterFieldsData[FilterIdx1].QueryMethod(context, FilterValue1, unfilteredSet);
                        if (filteredSet != null)
                            unfilteredSet = filteredSet;
                    }
                    catch
                    {
                        MessageBox.Show("Value to search for must be a date.", "Repeat Billing", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        return filteredSet;
                    }
                }
            }

            if (FilterIdx2 == 20 || FilterIdx2 == 18 || FilterIdx2 == 17 || FilterIdx2 == 15)
            {
                if (!string.IsNullOrEmpty(FilterValue2))
                    try
                    {
                        DateTime x = DateTime.Parse(FilterValue2);
                        filteredSet = FilterFieldsData[FilterIdx2].QueryMethod(context, FilterValue2, unfilteredSet);
                        if (filteredSet != null)
                            unfilteredSet = filteredSet;
                    }
                    catch
                    {
                        MessageBox.Show("Value to search for must be a date.", "Repeat Billing", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        return filteredSet;
                    }
            }


            // General pass over every chosen slot 1 field, including one already applied above;
            // repeating an equality filter over a set it has already narrowed returns the same
            // rows. An exception while building the query is swallowed, and the slot is skipped.
            if (FilterIdx1 > 0)
            {
                try
                {
                    if (!string.IsNullOrEmpty(FilterValue1))
                    {
                        filteredSet = FilterFieldsData[FilterIdx1].QueryMethod(context, FilterValue1, unfilteredSet);
                        if (filteredSet != null)
                            unfilteredSet = filteredSet;
                    }
                }
                catch
                {
                }
            }
            // Slot 2 is applied to whatever slot 1 left, giving rows that match both, and its
            // result is returned without updating unfilteredSet.
            if (FilterIdx2 > 0)
            {
                try
                {
                    if (!string.IsNullOrEmpty(FilterValue2))
                        filteredSet = FilterFieldsData[FilterIdx2].QueryMethod(context, FilterValue2, unfilteredSet);
                }
                catch
                {
                }
            }
            // Null when neither slot has a field index above 0 together with a value, and
            // ListOutOfDate and FilterCmdExecuted both treat null as "no filter".
            return filteredSet;
        }


        /// <summary>
        /// Replaces the contents of _invoices with one InvoiceViewModel per row of q, enumerating q
        /// here, then marks the affected pending rows and raises PendingInvoicesCount. A null q
        /// leaves the current rows untouched.
        /// </summary>
        private void UpdateInvoiceRows(IEnumerable<PostedInvoiceMst> q)
        {
            if (q == null) { return; }
           _invoices.Clear();
         
                foreach (var pim in q)
                    _invoices.Add(InvoiceViewModel.View(pim));

           // The rows just added are marked from the held rows just loaded, since the view models
           // are new objects.
           HighlightHeldInvoices();
            OnPropertyChanged("PendingInvoicesCount");
        }



        /// <summary>
        /// Predicate for the pending view: items that aren't InvoiceViewModel are excluded, and the
        /// rest are shown when Held is false.
        /// </summary>
        public bool FilterPending(object record)
        {
            if (!(record is InvoiceViewModel))
                return false;

            InvoiceViewModel _record = record as InvoiceViewModel;
            return (!_record.Held);
        }

        /// <summary>
        /// Predicate for the held view, the mirror of FilterPending.
        /// </summary>
        public bool FilterHeld(object record)
        {
            if (!(record is InvoiceViewModel))
                return false;

            InvoiceViewModel _record = record as InvoiceViewModel;
            return (_record.Held);
        }

        #region Generate
        public ICommand GenerateCmd
        {
            get
            {
                return _generateCmd ?? (_generateCmd = new RelayCommand(GenerateCmdExecuted, GenerateCmdCanExecute));
            }
        }
        /// <summary>
        /// Refuses only while InvoiceTill still holds the default DateTime.
        /// </summary>
        private bool GenerateCmdCanExecute(object param)
        {
            return (InvoiceTill != DateTime.MinValue);
        }
        /// <summary>
        /// Steps in order: the stale-list check, then the Billing run lock on entity id 0, then
        /// generation, an explicit release and a fresh stamp, so the new rows aren't taken for
        /// another user's change. When the lock is held elsewhere, its own message is shown and
        /// nothing is generated.
        /// </summary>
        private void GenerateCmdExecuted(object param)
        {
            if (ListOutOfDate())
                return;

            using (var billingLock = DbLock.GetLock(LockEntity.Billing, 0, EntityAction.Run))
            {
                if (billingLock.LockState == LockState.Locked)
                {
                    GenerateInvoices();
                    billingLock.Release();
                    _lastRefreshStamp = GetLatestTimeStamp();
                }
                else
                    billingLock.ShowUserMessage();

            }
        }

        /// <summary>
        /// Percentage rows loaded by the first generation run and kept after their context is
        /// disposed. Later runs on this instance reuse them, so a change to that table is seen only
        /// by a new instance.
        /// </summary>
        private ObservableCollection<Model.PriceUpdatePercentage> _PriceUpdatePercentages;
        /// <summary>
        /// Two passes over the live templates (not Completed, not Held, not TERMINATED). The first
        /// applies price changes: a yearly percentage rise when bKPRegistered, then pending
        /// PriceUpdates rows that are due by the cut-off. The second re-reads the templates, works
        /// out each one's due invoice dates, creates the invoices not yet raised, saves them per
        /// template, and lets TemplateViewModel save any template fields that changed. The list is
        /// reloaded at the end.
        /// </summary>
        private void GenerateInvoices()
        {
            bool savePU = false;
            using (RepeatBillingDB context = DbHelper.GetDb())
            {
                using (var progressReporter = ViewController.StartProgressReport("Generate Invoices", "Processing..."))
                {

                    var templateSet = context.TemplateMsts.Where(
                        tm => tm.Completed == false && tm.Held == false
                              && tm.TERMINATED == false).AsNoTracking();

                    // With no live templates the progress box is closed and nothing else runs, so
                    // the list isn't reloaded either.
                    if (!templateSet.Any())
                    {
                        progressReporter.ProgressText = "No live templates found";
                        progressReporter.Progress = 100;
                        progressReporter.Close();
                        return;
                    }

                    if (_PriceUpdatePercentages == null)
                    {
                        context.PriceUpdatePercentages.Load();
                        _PriceUpdatePercentages = context.PriceUpdatePercentages.Local;
                    }
                    // i counts checks and moves by two per template, so with 3 templates the text
                    // reads 1, 3 and 5 of 6.
                    int i = 1;
                    // Share of the progress bar per template; 4 templates give 25. This pass moves
                    // Progress by 1 per template, and the second pass adds its shares on top of
                    // that.
                    double percentIncrement = 100D / templateSet.Count();


                    #region PU

                    foreach (var tm in templateSet)
                    {
                        progressReporter.ProgressText = "Checking Price Updates - check " + i++ + " of " + templateSet.Count()*2;
                        i++;

                        //new price update code based on elberix new model
                        if (bKPRegistered)
                        {
                            // Only templates with a non-empty PRICEUPDATECODE and at least one
                            // posted invoice qualify for the yearly rise.
                            if (tm.PRICEUPDATECODE != null && tm.PRICEUPDATECODE != "")
                            {
                                if (tm.NoOfInvPosted > 0)
                                {
                                    savePU = false;
                                    // savePU is reset for each template. It becomes true when no
                                    // KP price update was ever recorded, or when LASTKPPRICEUPDATE
                                    // lies more than 364 days before PO_START_DATE: a gap of 365
                                    // days qualifies and 364 doesn't. A last update on or after
                                    // PO_START_DATE, or a null PO_START_DATE, never qualifies.
                                    if (tm.LASTKPPRICEUPDATE == null)
                                    {
                                        savePU = true;
                                    }
                                    else {
                                        if (tm.LASTKPPRICEUPDATE < tm.PO_START_DATE)
                                        {
                                            TimeSpan diff = Convert.ToDateTime(tm.PO_START_DATE) - Convert.ToDateTime(tm.LASTKPPRICEUPDATE);
                                            int diffdays = diff.Days;
                                            if (diffdays > 364)
                                            {
                                                savePU = true;
                                            }
                                        }

                                    }


                                    if (savePU)
                                    {
                                        // Any exception while applying the rise is swallowed, and
                                        // generation carries on with the next step.
                                        try
                                        {
                                            // Only the first percentage row whose code matches is
                                            // used; the break after it ends the search whether or
                                            // not a rise was applied.
                                            foreach (PriceUpdatePercentage row in _PriceUpdatePercentages)
                                            {
                                                if (row.PriceUpdateCode == tm.PRICEUPDATECODE)
                                                {
                                                    double x = Convert.ToDouble(row.Percentage);

                                                    double UpPrice = 0;
                                                    double NewPrice = 0;
                                                    int ItemNumber = 0;
                                                    // A zero or negative percentage changes nothing.
                                                    if (x > 0)
                                                    {
                                                        foreach (Model.TemplateDtl TD in tm.TemplateDtls)
                                                        {
                                                            if (TD.UNIT_PRICE != null)
                                                            {
                                                                UpPrice = TD.UNIT_PRICE.Value;
                                                                // A separate TemplateViewModel is made and disposed
                                                                // for each priced line, and the new price is saved
                                                                // against the line's item number, dated
                                                                // PO_START_DATE.
                                                                TemplateViewModel TUp = new TemplateViewModel(tm, "FromInvoicePriceUpdate");
                                                                ItemNumber = Convert.ToInt32(TD.ITEM_NUMBER);
                                                                // The rise is price plus price × percent / 100,
                                                                // rounded to 2 places with Math.Round's default
                                                                // to-even rule at exact midpoints. For example,
                                                                // 12.50 at 4% gives 13.00, and 9.99 at 2.5% gives
                                                                // 10.23975, which rounds to 10.24.
                                                                NewPrice = UpPrice + ((UpPrice * x) / 100);
                                                                NewPrice = Math.Round(NewPrice, 2);
                                                                TUp.SavePriceUpdate(ItemNumber, NewPrice, Convert.ToDateTime(tm.PO_START_DATE));
                                                                TUp.Dispose();
                                                            }

                                                        }
                                                    }
                                                    break;

                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }

                        // This query sits inside the per-template loop, so the unapplied price
                        // updates are gathered again, grouped by template number, once for every
                        // live template.
                        var PUGrps = context.PriceUpdates.Where(pu => pu.updateappliedtotemplate == false)
                                    .GroupBy(pu => pu.templatenumber);
                        foreach (var priceUpdateGroup in PUGrps)
                        {
                            var tempate = context.TemplateMsts.Find(priceUpdateGroup.Key);
                            // A group whose template no longer exists is skipped.
                            if (tempate == null)
                            {

                                continue;
                            }
                            var templateViewModel = new TemplateViewModel(tempate, "Invoice PU");
                            foreach (var priceUpdate in priceUpdateGroup)
                            {
                                // Only updates effective on or before the cut-off are written,
                                // dated at the cut-off, with a null new price written as 0. Later
                                // updates stay unapplied for a later run.
                                if (priceUpdate.updateeffectivedate <= _invoiceTill)
                                {
                                    var epuvm = new EditPriceUpdateViewModel(priceUpdate);
                                    System.Diagnostics.Debug.Assert(priceUpdate.ItemNumber != null, "priceUpdate.ItemNumber == null");
                                    templateViewModel.SavePriceUpdate(priceUpdate.ItemNumber.Value,
                                        priceUpdate.newprice ?? 0D, _invoiceTill);
                                    epuvm.SavePriceCompleted();
                                }
                            }
                        }
                        // One step per template in the price pass, whatever was applied.
                        progressReporter.Progress++;
                    }
                    #endregion PU

                    templateSet = context.TemplateMsts.Where(
                        tm => tm.Completed == false && tm.Held == false
                              && tm.TERMINATED == false).AsNoTracking();// re-read as price updates will be updated just records
                    percentIncrement = 100D / templateSet.Count();
                    var dates = new List<DateTime>();
                    i = 1;
                    foreach (SOLVOVIO.Model.TemplateMst templateMst in templateSet)
                    {
                        // i restarts at 1 for this pass, so the text reads plainly "n of count".
                        progressReporter.ProgressText = "Processing template " + i++ + " of " + templateSet.Count();
                        
                        double percentIncrementPerInvoice;

                        // The list is reused for each template, so it must be cleared first.
                        dates.Clear();
                        //determine invoice dates
                        for (int invoiceNo = 0; invoiceNo < templateMst.NoOfInv; invoiceNo++)
                        {
                            // Date n (counting from 0) is FirstInvoiceDate advanced by n frequency
                            // intervals. The loop stops after adding the first date past
                            // InvoiceTill, so the list holds every due date plus at most one later
                            // date. For example, 12 monthly invoices with the cut-off between the
                            // 4th and 5th dates give 5 entries.
                            dates.Add(FrequencyInterval.AddInterval(templateMst.FirstInvoiceDate.Value,
                                                                    templateMst.Frequency, invoiceNo));
                            if (dates.Last() > InvoiceTill)
                                break;
                        }

                        //determine the amount each processed invoice is worth in the progress bar
                        percentIncrementPerInvoice = percentIncrement / dates.Count;
                        // Invoices already raised for this template, leaving out credits and fully
                        // credited invoices; their NoOfPosting values tell which posting numbers
                        // already exist.
                        var processedInvoices = context.PostedInvoiceMsts.Where(
                            inv => inv.TempNumber == templateMst.TempNumber
                                   && inv.InvCreditedInFull == false
                                   && inv.TransactionType != "C").AsNoTracking().ToList();
                        bool templateModified = false;
                        // A separate context collects the new invoices. Validation on save is off
                        // for it, and SaveChanges runs once, after all of the template's dates are
                        // handled.
                        using (RepeatBillingDB repeatBillingDB = DbHelper.GetDb())
                        {
                            repeatBillingDB.Configuration.ValidateOnSaveEnabled = false;
                            // Walks posting numbers from the last down to 1; i1 is the 1-based
                            // posting number and dates[i1 - 1] is its date. In the example above,
                            // with postings 1 and 2 already raised, 5 is skipped as future, 4 and
                            // then 3 are created, and 2 and 1 are skipped.
                            for (int i1 = dates.Count; i1 > 0; i1--)
                            {
                                if (dates[i1 - 1] > InvoiceTill)
                                {
                                    progressReporter.Progress += percentIncrementPerInvoice;
                                    continue;
                                }

                                // A posting that was credited, or credited in full, doesn't count
                                // here, so that posting number is raised again.
                                if (processedInvoices.Any(inv => inv.NoOfPosting == i1))
                                {
                                    progressReporter.Progress += percentIncrementPerInvoice;
                                    continue;
                                }
                                // Date adjustments apply only when bITRegistered is true, and each
                                // flag read builds a settings object, here once per invoice. With
                                // bPORegistered the date is first raised to PO_RECEIVED_DATE when
                                // it is earlier; in both cases it is then raised to the day after
                                // SageUpdateToDate. A null PO_RECEIVED_DATE compares false and
                                // leaves the date alone.
                                if (bITRegistered)
                                {
                                    if (bPORegistered)
                                    {
                                        if (dates[i1 - 1] < templateMst.PO_RECEIVED_DATE)
                                        {
                                            dates[i1 - 1] = Convert.ToDateTime(templateMst.PO_RECEIVED_DATE);
                                        }
                                        if (dates[i1 - 1] < SageUpdateToDate.AddDays(1))
                                        {
                                            dates[i1 - 1] = SageUpdateToDate.AddDays(1);
                                        }
                                    }
                                    else {
                                        if (dates[i1 - 1] < SageUpdateToDate.AddDays(1))
                                        {
                                            dates[i1 - 1] = SageUpdateToDate.AddDays(1);
                                        }
                                    }
                                }

                                // DefaultInvoiceToSystemDate overrides every adjustment above with
                                // _InvoiceDate, so all invoices in the run share one date.
                                if (Properties.Settings.Default.DefaultInvoiceToSystemDate)
                                {
                                    dates[i1 - 1] = _InvoiceDate;
                                }
                                // CreateNew receives repeatBillingDB, which is saved once below if
                                // any invoice was created for this template.
                                InvoiceViewModel invoiceViewModel =
                                    InvoiceViewModel.CreateNew(templateMst, dates[i1 - 1], i1, repeatBillingDB);
                                progressReporter.Progress += percentIncrementPerInvoice;
                                templateModified = true;
                            }
                            if (templateModified)
                                repeatBillingDB.SaveChanges();
                        }

                        // The untracked template entity is loaded into a TemplateViewModel, which
                        // is saved, with retry, only when it reports SaveNeeded.
                        if (templateModified)
                        {
                            var tvm = new TemplateViewModel(templateMst, "From Invoice - update dates");
                            if (tvm.SaveNeeded)
                                tvm.SaveWithRetry();
                            tvm.Dispose();
                        }
                    }

                    // Progress is forced to 100 because the shares added per invoice needn't sum
                    // exactly to it.
                    progressReporter.Progress = 100;
                    progressReporter.ProgressText = "Complete";
                    // Resets the filters and reloads all unposted invoices so that the new ones
                    // show; ViewController.OnChangedTemplates follows because template data may
                    // have changed.
                    ClearFilterCmdExecuted(null);
                    progressReporter.Close();
                    ViewController.OnChangedTemplates();
                    OnPropertyChanged("PendingInvoicesCount");
                }
            }
        }
        #endregion Generate

        #region Hold

        public ICommand HoldCmd
        {
            get
            {
                return _holdCmd ?? (_holdCmd = new RelayCommand(HoldCmdExecuted, HoldCmdCanExecute));
            }
        }

        /// <summary>
        /// Re-reads the stamp even when Hold returned early, for example after an out-of-date
        /// warning, so a second try passes the stamp part of ListOutOfDate; the row-count part
        /// still applies.
        /// </summary>
        private void HoldCmdExecuted(object param)
        {
            Hold(param);
            _lastRefreshStamp = GetLatestTimeStamp();
        }

        /// <summary>
        /// param names the grid, Pending or Held. That grid's selected rows go to
        /// ViewController.HoldInvoices under the InvoiceList edit lock on entity id 0. Any other
        /// text, an empty selection, a stale list or a refused lock ends with no change.
        /// </summary>
        private void Hold(object param)
        {
            var holdPending = param as string;
            if (string.IsNullOrEmpty(holdPending))
                return;

            if (ListOutOfDate())
                return;

            IList<InvoiceViewModel> selectedInvoices = null;
            switch (holdPending)
            {
                case "Pending":
                    if (SelectedPendingInvoices != null)
                        selectedInvoices = SelectedPendingInvoices.Cast<object>().Select(invoice => invoice as InvoiceViewModel).ToList();
                    break;
                case "Held":
                    if (SelectedHeldInvoices != null)
                        selectedInvoices = SelectedHeldInvoices.Cast<object>().Select(invoice => invoice as InvoiceViewModel).ToList();
                    break;
            }
            if (selectedInvoices == null || selectedInvoices.Count < 1)
                return;
            using (var billingLock = DbLock.GetLock(LockEntity.InvoiceList, 0, EntityAction.Edit))
            {
                if (billingLock.LockState == LockState.Locked)
                {
                    ViewController.HoldInvoices(selectedInvoices);
                }
                else
                {
                    billingLock.ShowUserMessage();
                    return;
                }
            }
            // Assigning the filters again makes both views re-evaluate Held, so rows whose flag
            // changed move between the grids without a reload.
            HeldinvoicesView.Filter = FilterHeld;
            PendinginvoicesView.Filter = FilterPending;
            // Marks the pending rows of templates that now have a held invoice; existing marks
            // aren't cleared here.
            HighlightHeldInvoices();
            _lastRefreshStamp = GetLatestTimeStamp();
            OnPropertyChanged("PendingInvoicesCount");
        }
        /// <summary>
        /// Mirrors Hold's choice of grid: enabled only for Pending or Held with a non-empty
        /// selection in that grid.
        /// </summary>
        private bool HoldCmdCanExecute(object param)
        {
            var holdPending = param as string;
            if (string.IsNullOrEmpty(holdPending))
                return false;
            switch (holdPending)
            {
                case "Pending":
                    if (SelectedPendingInvoices != null)
                        return SelectedPendingInvoices.Count > 0;
                    break;
                case "Held":
                    if (SelectedHeldInvoices != null)
                        return SelectedHeldInvoices.Count > 0;
                    break;
            }
            return false;
        }

        #endregion Hold

        #region UnHold

        public ICommand UnHoldCmd
        {
            get { return _unHoldCmd ?? (_unHoldCmd = new RelayCommand(param => UnHoldCmdExecuted(),
                                                                      param => UnHoldCmdCanExecute()));}
        }

        private void UnHoldCmdExecuted()
        {
            UnHold();
        }

        /// <summary>
        /// Releases every selected held invoice after a Yes/No confirmation, under the same
        /// InvoiceList lock as Hold. Unlike Hold, it always works on the held grid and takes no
        /// parameter.
        /// </summary>
        private void UnHold()
        {
            if (SelectedHeldInvoices == null)
                return;
            if (ListOutOfDate())
                return;

            if (MessageBox.Show("Release held invoice", "Unhold invoice", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                MessageBoxResult.No)
            {
                return;
            }
            // The selection is copied into a list before the lock is taken, so the rows released
            // are those selected at confirmation time.
            var selectedInvoices = SelectedHeldInvoices.Cast<object>().Select(invoice => invoice as InvoiceViewModel).ToList();
            using (var billingLock = DbLock.GetLock(LockEntity.InvoiceList, 0, EntityAction.Edit))
            {
                if (billingLock.LockState == LockState.Locked)
                {
                    ViewController.UnHoldInvoices(selectedInvoices);
                }
                else
                {
                    billingLock.ShowUserMessage();
                    return;
                }
            }


            HeldinvoicesView.Filter = FilterHeld;
            PendinginvoicesView.Filter = FilterPending;
            // Marks are cleared first and then rebuilt from the held rows, because a template may
            // have no held invoice left after the release.
            UnHighlightAllInvoices();
            HighlightHeldInvoices();
            _lastRefreshStamp = GetLatestTimeStamp();
            OnPropertyChanged("PendingInvoicesCount");
        }

        private bool UnHoldCmdCanExecute()
        {
            return (SelectedHeldInvoices != null) && (SelectedHeldInvoices.Count > 0);
        }

        /// <summary>
        /// Sets TemplateHasOtherHeldInvoice on every pending row whose TempNumber matches that of
        /// any held row; held rows of templates 7 and 9 mark all pending rows of 7 and 9. It never
        /// clears a mark.
        /// </summary>
        private void HighlightHeldInvoices()
        {
            foreach (int? templateNo in HeldinvoicesView.Cast<InvoiceViewModel>().Select(invoiceViewModel => invoiceViewModel.InvoiceMst.TempNumber).Distinct())
            {
                int? no = templateNo;
                foreach (InvoiceViewModel iViewModel in PendinginvoicesView.Cast<InvoiceViewModel>().Where(iViewModel => iViewModel.InvoiceMst.TempNumber == no))
                    iViewModel.TemplateHasOtherHeldInvoice = true;
            }
        }

        /// <summary>
        /// Clears the mark on every pending row, so that HighlightHeldInvoices can rebuild it from
        /// scratch.
        /// </summary>
        private void UnHighlightAllInvoices()
        {
            foreach (InvoiceViewModel invoiceViewModel in PendinginvoicesView.Cast<InvoiceViewModel>())
                invoiceViewModel.TemplateHasOtherHeldInvoice = false;
        }

        #endregion UnHold

        #region Edit

        public ICommand EditInvoiceCmd
        {
            get { return _editInvoiceCmd ?? 
                        (_editInvoiceCmd = new RelayCommand(param => EditInvoiceCmdExecuted(),
                                                                     param => EditInvoiceCmdCanExecute()));}
        }

        /// <summary>
        /// Edits the pending view's CurrentItem, not the whole selection, under that invoice's own
        /// lock keyed by Post_Number. Edit is called on the row before the editor opens. Afterwards
        /// the filter is re-run, which reloads the rows only when a filter field and value are set,
        /// and the stamp is re-read.
        /// </summary>
        private void EditInvoiceCmdExecuted()
        {
            if (ListOutOfDate())
                return;

            // Reads the field directly, so the pending view must already have been built through
            // its property.
            var invoiceView = _pendingInvoicesView.CurrentItem as InvoiceViewModel;
            if (invoiceView == null)
                return;
            using (var invoiceLock = DbLock.GetLock(LockEntity.Invoice, invoiceView.InvoiceMst.Post_Number,
                                                    EntityAction.Edit))
            {
                if (invoiceLock.LockState == LockState.Locked)
                {
                    invoiceView.Edit();
                    ViewController.EditInvoice(invoiceView);
                    FilterCmdExecuted(null);
                    _lastRefreshStamp = GetLatestTimeStamp();
                }
                else
                {
                    invoiceLock.ShowUserMessage();
                }
            }
        }

        /// <summary>
        /// Enabled by a non-empty selection, although the edit works on CurrentItem.
        /// </summary>
        private bool EditInvoiceCmdCanExecute()
        {
            return (SelectedPendingInvoices != null) && (SelectedPendingInvoices.Count > 0);
        }

        #endregion Edit

        #region EditHeld

        public ICommand EditHeldInvoiceCmd
        {
            get
            {
                return _EditHeldInvoiceCmd ??
                        (_EditHeldInvoiceCmd = new RelayCommand(param => EditHeldInvoiceCmdExecuted(),
                                                                     param => EditHeldInvoiceCmdCanExecute()));
            }
        }

        /// <summary>
        /// Same flow as EditInvoiceCmdExecuted, for the held grid's current row.
        /// </summary>
        private void EditHeldInvoiceCmdExecuted()
        {
            if (ListOutOfDate())
                return;

            var invoiceView = _heldInvoicesView.CurrentItem as InvoiceViewModel;
            if (invoiceView == null)
                return;
            using (var invoiceLock = DbLock.GetLock(LockEntity.Invoice, invoiceView.InvoiceMst.Post_Number,
                                                    EntityAction.Edit))
            {
                if (invoiceLock.LockState == LockState.Locked)
                {
                    invoiceView.Edit();
                    ViewController.EditInvoice(invoiceView);
                    FilterCmdExecuted(null);
                    _lastRefreshStamp = GetLatestTimeStamp();
                }
                else
                {
                    invoiceLock.ShowUserMessage();
                }
            }
        }

        private bool EditHeldInvoiceCmdCanExecute()
        {
            return (SelectedHeldInvoices != null) && (SelectedHeldInvoices.Count > 0);
        }

        #endregion EditHeld

        #region ViewTemplate

        public ICommand ViewTemplateCmd
        {
            get
            {
                return _viewTemplateCmd ?? (_viewTemplateCmd = new RelayCommand(ViewTemplateCmdExecuted, 
                                                                                 ViewTemplateCmdCanExecute));
            }
        }

        /// <summary>
        /// Opens the template of the current row in the named grid. The template is read in a
        /// short-lived context and then edited under the Template edit lock for its TempNumber; the
        /// lock's using block ends only after EditTemplate returns.
        /// </summary>
        private void ViewTemplateCmdExecuted(object sourceText)
        {
            string displayType = sourceText as string;
            if (string.IsNullOrEmpty(displayType))
                return;
            InvoiceViewModel currentViewItem = null;
            switch (displayType)
            {
                case "Pending":
                    currentViewItem = PendinginvoicesView.CurrentItem as InvoiceViewModel;
                    break;
                case "Held":
                    currentViewItem = HeldinvoicesView.CurrentItem as InvoiceViewModel;
                    break;
            }

            if (currentViewItem == null)
                return;

            Model.TemplateMst templateMst;
            using (var dataRepeatBillingDB = DbHelper.GetDb())
            {
                // Find returns null when no template has that number, and that ends the command
                // quietly.
                templateMst = dataRepeatBillingDB.TemplateMsts.Find(currentViewItem.InvoiceMst.TempNumber);
            }
            if (templateMst == null)
                return;

            using (var billingLock = DbLock.GetLock(LockEntity.Template, templateMst.TempNumber, EntityAction.Edit))
            {
                if (billingLock.LockState != LockState.Locked)
                {
                    billingLock.ShowUserMessage();
                    return;
                }
                var tvm = new TemplateViewModel(templateMst, "Invoice lock");
                ViewController.EditTemplate(tvm);
            }
        }

        /// <summary>
        /// Enabled only when the named grid has a current row, the same condition the command
        /// itself checks.
        /// </summary>
        private bool ViewTemplateCmdCanExecute(object sourceText)
        {
            string displayType = sourceText as string;
            if (string.IsNullOrEmpty(displayType))
                return false;
            InvoiceViewModel currentViewItem = null;
            switch (displayType)
            {
                case "Pending":
                    currentViewItem = PendinginvoicesView.CurrentItem as InvoiceViewModel;
                    break;
                case "Held":
                    currentViewItem = HeldinvoicesView.CurrentItem as InvoiceViewModel;
                    break;
            }
            return (currentViewItem != null); 
        }

        #endregion ViewTemplate

        #region Delet

        public ICommand DeleteInvoiceCmd
        {
            get
            {
                return _deletInvoiceCmd ?? (_deletInvoiceCmd = new RelayCommand(DeleteInvoiceCmdExecuted,
                                                                                DeleteInvoiceCmdCanExecute));
            }
        }

        /// <summary>
        /// After the stale-list check, asks to confirm the count ("Delete 1 invoice?" or "Delete 3
        /// invoices?"). For the pending grid it then offers Hold instead, and Yes there hands over
        /// to HoldCmdExecuted without deleting anything. Deletion itself runs under the InvoiceList
        /// edit lock.
        /// </summary>
        private void DeleteInvoiceCmdExecuted(object sourceText)
        {
            string displayType = sourceText as string;
            if (string.IsNullOrEmpty(displayType))
                return;

            if (ListOutOfDate())
                return;

            System.Collections.IList selectedInvoices = null;
            switch (displayType)
            {
                case "Pending":
                    if (SelectedPendingInvoices != null)
                        selectedInvoices = SelectedPendingInvoices;
                    break;
                case "Held":
                    if (SelectedHeldInvoices != null)
                        selectedInvoices = SelectedHeldInvoices;
                    break;
            }
            if (selectedInvoices != null)
            {
                if (selectedInvoices.Count > 0)
                {
                    string message = "Delete " + selectedInvoices.Count;
                    if (selectedInvoices.Count > 1)
                        message += " invoices?";
                    else
                        message += " invoice?";
                    if (MessageBox.Show(message, "Delete invoices", MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                        MessageBoxResult.Yes)
                    {
                        if (displayType == "Pending")
                        {
                            if (MessageBox.Show("Do you wish to Hold the Pending Invoices rather than deleting them?",
                                                "Delete invoices", MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                                MessageBoxResult.Yes)
                            {
                                // HoldCmdExecuted repeats the stale-list check and takes its own
                                // lock.
                                HoldCmdExecuted(sourceText);
                                return;
                            }
                        }
                    }
                    else
                        return;
                }
            }

            // Also reached when the selection is null or empty, since the confirmation is skipped
            // in that case; DeleteInvoices then has no rows to delete.
            using (var deleteLock = DbLock.GetLock(LockEntity.InvoiceList, 0, EntityAction.Edit))
            {
                if (deleteLock.LockState == LockState.Locked)
                {
                    DeleteInvoices(sourceText);
                    _lastRefreshStamp = GetLatestTimeStamp();
                }
                else
                    deleteLock.ShowUserMessage();
            }
        }

        /// <summary>
        /// Deletes each selected invoice, then reloads each affected template in its own context
        /// and saves it when TemplateViewModel reports SaveNeeded, and finally removes the rows
        /// from the view, showing progress throughout.
        /// </summary>
        private void DeleteInvoices(object sourceText)
        {
            var waitScrean = ViewController.StartProgressReport("Billing", "Removing Invoices");
            var displayType = sourceText as string;
            System.Collections.IList selectedInvoices = null;
            switch (displayType)
            {
                case "Pending":
                    if (SelectedPendingInvoices != null)
                        selectedInvoices = SelectedPendingInvoices;
                    break;
                case "Held":
                    if (SelectedHeldInvoices != null)
                        selectedInvoices = SelectedHeldInvoices;
                    break;
            }
            if (selectedInvoices == null)
                return;
            // Template numbers are gathered before deleting, while the rows still hold their
            // masters; Distinct means a template with several deleted invoices is saved only once.
            var templatesToBeUpdated = selectedInvoices.Cast<InvoiceViewModel>()
                                                       .Select(inv => inv.InvoiceMst.TempNumber).Distinct().ToArray();


            // Max is the row count, so Progress counts rows; it is reset to 0 for the template
            // pass.
            waitScrean.Max = selectedInvoices.Count;
            int n = 1;
            foreach (InvoiceViewModel invoice in selectedInvoices)
            {
                invoice.Delete();
                waitScrean.Progress++;
                waitScrean.ProgressText = "Deleting invoice " + n++ + " of " + selectedInvoices.Count;
            }


            waitScrean.ProgressText = "Updating Templates";
            waitScrean.Progress = 0;
            waitScrean.Max = templatesToBeUpdated.Count();
            foreach (var template in templatesToBeUpdated)
            {
                TemplateMst tempRecord;
                using( var context = DbHelper.GetDb())
                {
                    tempRecord = context.TemplateMsts.Find(template);
                }
                // A template that is gone by now is skipped and doesn't advance the progress bar.
                if (tempRecord == null)
                {
                   continue;
                }
                var templateVm = new TemplateViewModel(tempRecord, "Invoice update template");
                if (templateVm.SaveNeeded)
                    templateVm.SaveWithRetry();
                waitScrean.Progress++;
                waitScrean.ProgressText = "Updating template " + waitScrean.Progress + " of " + templatesToBeUpdated.Count();
            }

            waitScrean.ProgressText = "Updating View";

            // Removing through the view also removes the item from _invoices, the source both
            // views share, so the count and the other view follow. The walk runs from the last
            // selected index down to 0.
            int removeNo = selectedInvoices.Count - 1;
            switch (displayType)
            {
                case "Pending":
                    while (removeNo >= 0)
                    {
                        PendinginvoicesView.Remove(selectedInvoices[removeNo]);
                        removeNo--;
                    }
                    break;
                case "Held":
                    while (removeNo >= 0)
                    {
                        HeldinvoicesView.Remove(selectedInvoices[removeNo]);
                        removeNo--;
                    }
                    break;
            }
            ViewController.OnChangedTemplates();
            waitScrean.Close();
            OnPropertyChanged("PendingInvoicesCount");
        }
        /// <summary>
        /// Enabled only for Pending or Held with a non-empty selection in that grid.
        /// </summary>
        private bool DeleteInvoiceCmdCanExecute(object sourceText)
        {
            string displayType = sourceText as string;
            if (string.IsNullOrEmpty(displayType))
                return false;
            bool result = false;
            switch (displayType)
            {
                case "Pending":
                    if (SelectedPendingInvoices != null)
                        if (SelectedPendingInvoices.Count > 0)
                            result = true;
                    break;
                case "Held":
                    if (SelectedHeldInvoices != null)
                        if (SelectedHeldInvoices.Count > 0)
                            result = true;
                    break;
            }

            return result;
        }

        #endregion Delet

        #region post

        public ICommand PostCmd
        {
            get { return _postCmd ?? 
                        (_postCmd = new RelayCommand(param => PostCmdExecuted(),
                                                     param => PostCmdCanExecute())); }
        }

        /// <summary>
        /// Posting needs an activation that is neither NotActivated nor Expired, a Yes to the count
        /// shown, a current list, and the Posting run lock. The selected pending invoices are
        /// posted one by one, each adding a PostReport. Templates are then recounted, the list is
        /// reloaded with the filters as they stand, and the reports are shown.
        /// </summary>
        private void PostCmdExecuted()
        {
            SettingsViewModel settings = new SettingsViewModel();
            if (settings.GetActivationStatus() == ActivationStatus.NotActivated)
            {
                MessageBox.Show("Activation has failed, you cannot post invoices, please contact TalteVio.", "Repeat Billing", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            if (settings.GetActivationStatus() == ActivationStatus.Expired)
            {
                MessageBox.Show("Activation has expired, you cannot post invoices, please contact TalteVio.", "Repeat Billing", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }
            if (MessageBox.Show("Are you sure you want to post " + SelectedPendingInvoices.Count + " selected Pending Invoice(s) to Sage?", "Post Invoices(s)",
                                                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (ListOutOfDate())
                    return;

                using (var postLock = DbLock.GetLock(LockEntity.Posting, 0, EntityAction.Run))
                {
                    if (postLock.LockState != LockState.Locked)
                    {
                        postLock.ShowUserMessage();
                        return;
                    }

                    List<PostReport> postReports = new List<PostReport>();
                    List<InvoiceViewModel> invoices;
                    using (var progressReporter = ViewController.StartProgressReport("Post Invoices", "Processing..."))
                    {
                        // Sorted once by INVOICE_TYPE, PAYMENT_REF, INVOICE_DATE, AccountID and
                        // Post_Number, so the posting order, the progress text and the report rows
                        // all follow the same key.
                        invoices = SelectedPendingInvoices.Cast<object>().Select(invoice => invoice as InvoiceViewModel).
                            OrderBy(invoice => invoice.InvoiceMst.INVOICE_TYPE).
                            ThenBy(invoice => invoice.InvoiceMst.PAYMENT_REF).
                            ThenBy(invoice => invoice.InvoiceMst.INVOICE_DATE).
                                ThenBy(invoice => invoice.InvoiceMst.AccountID).
                                ThenBy(invoice => invoice.InvoiceMst.Post_Number).ToList();
                        // Max is the number of selected invoices; invoices skipped by the date
                        // checks don't advance Progress.
                        progressReporter.Max = invoices.Count;
                        foreach (InvoiceViewModel invoice in invoices)
                        {
                            // Checks the process working set before each invoice. WorkingSet64 /
                            // 1048576 is whole megabytes, so 420,000,000 bytes count as 400 and
                            // posting continues, while anything above 400 stops it; the rest of
                            // the selection gets no report row and stays unposted.
                            System.Diagnostics.Process CurrentProcess = System.Diagnostics.Process.GetCurrentProcess();
                            if (CurrentProcess.WorkingSet64/1048576 > 400)
                            {
                                progressReporter.Close();
                                MessageBox.Show(Application.Current.MainWindow, "Session posting limit reached. Please continue after exiting the application");
                                break;
                            }

                            // Each invoice view model is disposed after its turn, including when
                            // continue skips it; the list is rebuilt with new objects afterwards.
                            using (invoice)
                            {

                                PostReport postReport = new PostReport()
                                {
                                    TempNumber = invoice.InvoiceMst.TempNumber ?? 0,
                                    PostNumber = invoice.InvoiceMst.Post_Number,
                                    InvoiceDate = invoice.InvoiceDate,
                                    AccountRef = invoice.InvoiceMst.AccountID
                                };
                                postReports.Add(postReport);

                                // A positive IgnoreInvoiceGreaterThanDays skips invoices dated
                                // later than today plus that many days, so 30 skips one dated 31
                                // days ahead; 0 or less turns the check off. Skipped invoices get
                                // a Not Posted report with the reason.
                                if (Properties.Settings.Default.IgnoreInvoiceGreaterThanDays > 0)
                                {
                                    if (invoice.InvoiceDate > DateTime.Today.AddDays(Properties.Settings.Default.IgnoreInvoiceGreaterThanDays))
                                    {
                                        postReport.Posted = false;
                                        postReport.StatusText = "Not Posted";
                                        postReport.ErrorText = "Invoice " + invoice.InvoiceMst.Post_Number + " was not posted as the invoice date " + invoice.InvoiceDate.ToShortDateString() + " is greater than "
                                            + Properties.Settings.Default.IgnoreInvoiceGreaterThanDays + " days from the system date";
                                        continue;
                                    }
                                }
                                // Likewise, a positive IgnoreInvoiceLessThanDays skips invoices
                                // dated earlier than today minus that many days.
                                if (Properties.Settings.Default.IgnoreInvoiceLessThanDays > 0)
                                {
                                    if (invoice.InvoiceDate < DateTime.Today.AddDays(Properties.Settings.Default.IgnoreInvoiceLessThanDays * -1))
                                    {
                                        postReport.Posted = false;
                                        postReport.StatusText = "Not Posted";
                                        postReport.ErrorText = "Invoice " + invoice.InvoiceMst.Post_Number + " will not be posted as the invoice date " + invoice.InvoiceDate.ToShortDateString() + " is less than "
                                            + Properties.Settings.Default.IgnoreInvoiceLessThanDays + " days from the system date";
                                        continue;
                                    }
                                }

                                // The report is passed by ref for the call to fill in; its Posted
                                // value decides the template recount and which report lists the
                                // invoice.
                                invoice.PostToSage(ref postReport);
                                progressReporter.Progress++;
                                progressReporter.ProgressText = ("Posted invoice " + postReport.PostNumber +
                                                                 "  " + progressReporter.Progress + " of " +
                                                                 progressReporter.Max + " processed");
                            }

                        }
                    }

                    // Templates are recounted only when at least one invoice posted, but then for
                    // every template in the reports, posted or skipped.
                    if (postReports.Count(pr => pr.Posted) > 0)
                    {
                        using (var progressReporter = ViewController.StartProgressReport("Update Template totals", "Processing..."))
                        {
                            // Max is the number of distinct template numbers, so each
                            // UpdateTemplateTotals call is one step.
                            progressReporter.Max = postReports.Select(pr => pr.TempNumber).Distinct().Count();
                            foreach (var tempNumber in postReports.Select(pr => pr.TempNumber).Distinct())
                            {

                                UpdateTemplateTotals(tempNumber);
                                progressReporter.ProgressText = "Processed Template " + tempNumber;
                                progressReporter.Progress++;
                            }
                        }
                    }



                    // Reloads all unposted rows when both value texts are empty, otherwise re-runs
                    // the filter; both queries ask for unposted rows, so the invoices just posted
                    // no longer match.
                    if (string.IsNullOrEmpty(FilterValue1) && string.IsNullOrEmpty(FilterValue2))
                        ResetView();
                    else
                        FilterCmdExecuted(null);
                    _lastRefreshStamp = GetLatestTimeStamp();
                    ShowPostingReports(postReports);
                }
            }
        }

        /// <summary>
        /// Shows the error report only when some invoice wasn't posted, then shows the posted
        /// masters read back from the database in posting order. Load fills the context's Local
        /// collection, which is kept after the context is disposed and passed to the viewer.
        /// </summary>
        private void ShowPostingReports(IEnumerable<PostReport> postReports)
        {
            if (postReports.Count(pr => !pr.Posted) > 0)
                ViewController.ViewReport(postReports, "SOLVOVIO.Reports.PostingErrorsReport.rdlc", "PostingErrors");

            ObservableCollection<PostedInvoiceMst> allPosted;
            using (var dataRepeatBillingDB = DbHelper.GetDb())
            {
                // Post numbers are put into a list so that the query can test them with Contains.
                var posts = postReports.Where(postReport => postReport.Posted).Select(postReport => postReport.PostNumber).
                    ToList();
                dataRepeatBillingDB.PostedInvoiceMsts.
                    Where(pim => posts.Contains(pim.Post_Number)).OrderBy(pim => pim.INVOICE_TYPE).
                    ThenBy(pim => pim.PAYMENT_REF).
                    ThenBy(pim => pim.INVOICE_DATE).
                    ThenBy(pim => pim.AccountID).
                    ThenBy(pim => pim.Post_Number)
                    .Load();
                allPosted = dataRepeatBillingDB.PostedInvoiceMsts.Local;
            }

            ViewController.ViewReport(allPosted, "SOLVOVIO.Reports.PostingReport.rdlc", "PostToSageData");
        }

        /// <summary>
        /// Needs only a current row in the pending view, not a selection count.
        /// </summary>
        private bool PostCmdCanExecute()
        {
            if (PendinginvoicesView == null)
                return false;
            return (PendinginvoicesView.CurrentItem != null);
        }
        #endregion post

        /// <summary>
        /// Works out the template's posted, held and pending counts and its last invoice and credit
        /// note from the stored invoices, and saves them on the template; a template whose invoices
        /// are all accounted for is marked completed.
        /// </summary>
        internal static void UpdateTemplateTotals(int tempNumber)
        {
            // One context serves every count, every Max and the Find below, so all of them read
            // the same database.
            using (var context = DbHelper.GetDb())
            {
                // postCount takes posted invoices that are neither credits nor fully credited,
                // heldCount takes any held row, and RejectCount takes non-credit rows that are
                // neither posted, held nor fully credited.
                int postCount = context.PostedInvoiceMsts.Count(pim => pim.TempNumber == tempNumber && pim.POSTED && pim.TransactionType != "C" && pim.InvCreditedInFull == false);
                int heldCount = context.PostedInvoiceMsts.Count(pim => pim.TempNumber == tempNumber && pim.Held);
                int RejectCount = context.PostedInvoiceMsts.Count(pim => pim.TempNumber == tempNumber && !pim.POSTED && !pim.Held && pim.TransactionType != "C" && pim.InvCreditedInFull == false);
                DateTime? lstInvDate =
                    context.PostedInvoiceMsts.Where(
                        pim =>
                        pim.TempNumber == tempNumber && pim.POSTED && pim.TransactionType != "C").
                        Max(pim => pim.INVOICE_DATE);
                // The last invoice number is the highest one among posted
                // invoices (not credits) carrying the latest posted date. Both values are
                // null when the template has nothing posted.
                int? lstInvNo =
                    context.PostedInvoiceMsts.Where(
                        pim =>
                        pim.TempNumber == tempNumber && pim.POSTED && pim.INVOICE_DATE == lstInvDate && pim.TransactionType != "C").
                        Max(pim => pim.InvoiceNo);

                // Credit notes (TransactionType "C") get the same latest-date-then-highest-number
                // rule as invoices, and both values are null when none is posted.
                DateTime? lstCdtDate =
                    context.PostedInvoiceMsts.Where(
                        pim => pim.TempNumber == tempNumber && pim.POSTED && pim.TransactionType == "C").
                        Max(pim => pim.INVOICE_DATE);
                int? lstCdtNo =
                    context.PostedInvoiceMsts.Where(
                        pim =>
                        pim.TempNumber == tempNumber && pim.POSTED && pim.INVOICE_DATE == lstCdtDate && pim.TransactionType == "C").
                        Max(pim => pim.InvoiceNo);


                TemplateMst tmplate = context.TemplateMsts.Find(tempNumber);
                // TemplateViewModel wraps the template read by this context, and SaveInvoiceTotals
                // below stores the counts through it.
                var templateViewModel = new TemplateViewModel(tmplate, "Invoice Post");

                // The template is complete when the three counts add up to NoOfInv; 12 invoices
                // with 10 posted, 1 held and 1 pending give 12. Only the first time, while
                // Completed is still false, is it saved as completed with a message; otherwise the
                // totals are saved with Completed unchanged, so completion is never reset here.
                if ((postCount + heldCount + RejectCount) == tmplate.NoOfInv)
                {
                    if (!tmplate.Completed)
                    {
                        templateViewModel.SaveInvoiceTotals(true, lstInvNo, postCount, lstInvDate,
                                                            lstCdtNo, lstCdtDate, heldCount, RejectCount);
                        MessageBox.Show("The Billing Cycle for the Template No. " + tempNumber + " is over and is marked as Completed");
                    }
                    else
                    {
                        templateViewModel.SaveInvoiceTotals(tmplate.Completed, lstInvNo, postCount, lstInvDate,
                                                            lstCdtNo, lstCdtDate, heldCount, RejectCount);
                    }
                }
                else
                {
                    templateViewModel.SaveInvoiceTotals(tmplate.Completed, lstInvNo, postCount, lstInvDate,
                                                            lstCdtNo, lstCdtDate, heldCount, RejectCount);
                }
            }
        }

        #region FlagAsPosted

        public ICommand FlagAsPostedCmd
        {
            get
            {
                return _flagAsPostedCmd ?? (_flagAsPostedCmd = new RelayCommand(FlagAsPostedCmdExecuted, 
                                                                          FlagAsPostedCmdCanExecute));
            }
        }

        /// <summary>
        /// Needs a current row in the held view.
        /// </summary>
        private bool FlagAsPostedCmdCanExecute(object param)
        {
            if (HeldinvoicesView == null)
                return false;
            return (HeldinvoicesView.CurrentItem != null);
        }

        /// <summary>
        /// Marks the selected held invoices as posted without posting them, under the Posting run
        /// lock and in the same sort order as posting, then recounts their templates inline and
        /// reloads the list.
        /// </summary>
        private void FlagAsPostedCmdExecuted(object param)
        {
            if (MessageBox.Show("Are you sure you want to flag " + SelectedHeldInvoices.Count + " selected Held Invoice(s) as Posted?",
                                "Flag as Posted",
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (ListOutOfDate())
                    return;

                using (var postLock = DbLock.GetLock(LockEntity.Posting, 0, EntityAction.Run))
                {
                    if (postLock.LockState != LockState.Locked)
                    {
                        postLock.ShowUserMessage();
                        return;
                    }

                    List<PostReport> postReports = new List<PostReport>();

                    var invoices = SelectedHeldInvoices.Cast<object>().
                        Select(invoice => invoice as InvoiceViewModel).
                        OrderBy(invoice => invoice.InvoiceMst.INVOICE_TYPE).
                        ThenBy(invoice => invoice.InvoiceMst.PAYMENT_REF).
                        ThenBy(invoice => invoice.InvoiceMst.INVOICE_DATE).
                            ThenBy(invoice => invoice.InvoiceMst.AccountID).
                            ThenBy(invoice => invoice.InvoiceMst.Post_Number).ToList();
                    foreach (InvoiceViewModel invoice in invoices)
                    {
                        PostReport postReport = new PostReport()
                        {
                            TempNumber = invoice.InvoiceMst.TempNumber ?? 0,
                            PostNumber = invoice.InvoiceMst.Post_Number,
                            InvoiceDate = invoice.InvoiceDate,
                            AccountRef = invoice.InvoiceMst.AccountID
                        };
                        postReports.Add(postReport);
                       
                        // The report is passed by ref, and its Posted value decides whether the
                        // templates are recounted.
                        invoice.FlagAsPosted(ref postReport, invoice.InvoiceMst.Post_Number, 0);
                    }

                    if (postReports.Count(pr => pr.Posted) > 0)
                    {
                        using (var context = DbHelper.GetDb())
                        {
                            foreach (var tempNumber in postReports.Select(pr => pr.TempNumber).Distinct())
                            {
                                // The counts here differ from UpdateTemplateTotals. postCount also
                                // includes fully credited invoices, RejectCount counts every
                                // unposted non-credit row including held ones, and the completion
                                // test below compares posted plus held, without RejectCount, to
                                // NoOfInv.
                                int postCount = context.PostedInvoiceMsts.Count(pim => pim.TempNumber == tempNumber && pim.POSTED && pim.TransactionType != "C");
                                int heldCount = context.PostedInvoiceMsts.Count(pim => pim.TempNumber == tempNumber && pim.Held);
                                int RejectCount = context.PostedInvoiceMsts.Count(pim => pim.TempNumber == tempNumber && !pim.POSTED && pim.TransactionType != "C");
                                DateTime? lstInvDate =
                                    context.PostedInvoiceMsts.Where(
                                        pim =>
                                        pim.TempNumber == tempNumber && pim.POSTED && pim.TransactionType != "C").
                                        Max(pim => pim.INVOICE_DATE);
                                int? lstInvNo =
                                    context.PostedInvoiceMsts.Where(
                                        pim =>
                                        pim.TempNumber == tempNumber && pim.POSTED && pim.INVOICE_DATE == lstInvDate && pim.TransactionType != "C").
                                        Max(pim => pim.InvoiceNo);

                                DateTime? lstCdtDate =
                                    context.PostedInvoiceMsts.Where(
                                        pim => pim.TempNumber == tempNumber && pim.POSTED && pim.TransactionType == "C").
                                        Max(pim => pim.INVOICE_DATE);
                                int? lstCdtNo =
                                    context.PostedInvoiceMsts.Where(
                                        pim =>
                                        pim.TempNumber == tempNumber && pim.POSTED && pim.INVOICE_DATE == lstCdtDate && pim.TransactionType == "C").
                                        Max(pim => pim.InvoiceNo);


                                TemplateMst tmplate = context.TemplateMsts.Find(tempNumber);
                                var templateViewModel = new TemplateViewModel(tmplate, "Invoice flag as posted");

                                // NoOfInv 12 with 11 posted and 1 held completes the template,
                                // while a pending row left unposted keeps it open.
                                if ((postCount + heldCount) == tmplate.NoOfInv)
                                {
                                    if (!tmplate.Completed)
                                    {
                                        templateViewModel.SaveInvoiceTotals(true, lstInvNo, postCount, lstInvDate,
                                                                            lstCdtNo, lstCdtDate, heldCount, RejectCount);
                                        MessageBox.Show("The Billing Cycle for the Template No. " + tempNumber + " is over and is marked as Completed");
                                    }
                                    else
                                    {
                                        templateViewModel.SaveInvoiceTotals(tmplate.Completed, lstInvNo, postCount, lstInvDate,
                                                                            lstCdtNo, lstCdtDate, heldCount, RejectCount);
                                    }
                                }
                                else
                                {
                                    templateViewModel.SaveInvoiceTotals(tmplate.Completed, lstInvNo, postCount, lstInvDate,
                                                                            lstCdtNo, lstCdtDate, heldCount, RejectCount);
                                }
                            }
                        }
                    }
                    // Same reload as after posting; no posting report is shown for flagged
                    // invoices.
                    if (string.IsNullOrEmpty(FilterValue1) && string.IsNullOrEmpty(FilterValue2))
                        ResetView();
                    else
                        FilterCmdExecuted(null);
                    _lastRefreshStamp = GetLatestTimeStamp();
                }
            }
        }

        #endregion FlagAsPosted

        #region posting report

        public ICommand PostingReportCmd
        {
            get { return _postingReportCmd ?? (_postingReportCmd = new RelayCommand(PostingReportCmdExecuted, PostingReportCmdCanExecute)); }
        }
        /// <summary>
        /// Needs a current row in the pending view.
        /// </summary>
        private bool PostingReportCmdCanExecute(object obj)
        {
            if (PendinginvoicesView == null)
                return false;
            return (PendinginvoicesView.CurrentItem != null);
        }

        /// <summary>
        /// Previews the selected pending invoices in posting order. The layout depends on
        /// bKPRegistered, and both layouts use the data set name PrePostToSageData. The rows are
        /// loaded into this context's Local and viewed before the context is disposed.
        /// </summary>
        private void PostingReportCmdExecuted(object obj)
        {
            using (var dataRepeatBillingDB = DbHelper.GetDb())
            {
                var invoiceNos = SelectedPendingInvoices.Cast<object>().Select(invoice => invoice as InvoiceViewModel).Select(invoice => invoice.InvoiceMst.Post_Number).ToList();
                dataRepeatBillingDB.PostedInvoiceMsts.
                    Where(pim => invoiceNos.Contains(pim.Post_Number)).
                   OrderBy(pim => pim.INVOICE_TYPE).
                    ThenBy(pim => pim.PAYMENT_REF).
                   ThenBy(pim => pim.INVOICE_DATE).
                    ThenBy(pim => pim.AccountID).
                    ThenBy(pim => pim.Post_Number).Load();
                if (bKPRegistered)
                {
                    ViewController.ViewReport(dataRepeatBillingDB.PostedInvoiceMsts.Local,
                   "SOLVOVIO.Reports.PrePostToSageReportElberix.rdlc", "PrePostToSageData");
                }
                else {
                    ViewController.ViewReport(dataRepeatBillingDB.PostedInvoiceMsts.Local,
                   "SOLVOVIO.Reports.PrePostToSageReport.rdlc", "PrePostToSageData");
                }
            }
        }

        #endregion posting report

 


        #region Export
        public ICommand ExportToCSVHeldCmd
        {
            get
            {
                return _ExportToCSVHeldCmd ?? (_ExportToCSVHeldCmd = new RelayCommand(param => ExportToCSVHeldCmdExecuted(),
                                                                                      param => ExportToCSVHeldCmdCanExecute()));
            }
        }

        /// <summary>
        /// The held view must exist and have a current row; the export then writes every row of the
        /// view, not just that one.
        /// </summary>
        private bool ExportToCSVHeldCmdCanExecute()
        {
            if (_heldInvoicesView == null)
                return false;
            return (_heldInvoicesView.CurrentItem != null);
        }

        /// <summary>
        /// Writes the rows of the held view, in its current order and filter, to the chosen file
        /// after a header line; with bKPRegistered each row has 20 columns, otherwise the first 11.
        /// StreamWriter creates or overwrites the file, and a failure after opening closes it and
        /// shows the message.
        /// </summary>
        private void ExportToCSVHeldCmdExecuted()
        {
            string headerStr = "";
            string FirstInvDate = "";
            string e = "";
            string PoSDate = "";
            string PoEDate = "";
            string Licencedt = "";
            string terminationdt = "";
            string podt = "";
            string invdt = "";

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".csv";
            dlg.Filter = "CSV Files (*.csv)|*.CSV|TXT Files (*.txt)|*.txt";
            // A cancelled dialog returns false or null, and nothing is written.
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    headerStr = "";
                    String StCSVFile = dlg.FileName;

                    System.IO.StreamWriter file = new System.IO.StreamWriter(StCSVFile);
                    try
                    {

                            // Each header must list the same columns, in the same order, as the
                            // matching row format below.
                            if (bKPRegistered)
                        {
                            headerStr = "TemplateNo,TemplateName,Account ID,Account Name,Delivery Name,Invoice Date, First Invoice Date, Next Invoice Date, Held, Held Reason,Net Value, PO Required, PO No, PO date received, PO From, PO To, Licence PO, Licence PO Date,  Terminated Date, Terminated Reason";
                        }
                        else
                        {
                            headerStr = "TemplateNo, TemplateName, Account ID, Account Name, Delivery Name,Invoice Date, First Invoice Date, Next Invoice Date,  Held, Held Reason,Net Value";
                        }

                        file.WriteLine(headerStr);

                        // Each item of the view is cast to InvoiceViewModel; _invoices holds only
                        // that type.
                        foreach (InvoiceViewModel record in (System.Collections.IEnumerable)_heldInvoicesView)
                        {
                            headerStr = "";
                            FirstInvDate = "";
                            e = "";
                            terminationdt = "";
                            PoSDate = "";
                            PoEDate = "";
                            podt = "";
                            invdt = "";

                            // Dates become text through Convert.ToString in the current culture
                            // and are cut to their first 10 characters when longer than 9, which
                            // drops a time part; a null date gives an empty string and stays
                            // empty.
                            FirstInvDate = Convert.ToString(record.FirstInvoiceDate);
                            if (FirstInvDate.Length > 9)
                            {
                                FirstInvDate = FirstInvDate.Substring(0, 10);
                            }

                            invdt = Convert.ToString(record.InvoiceDate);
                            if (invdt.Length > 9)
                            {
                                invdt = invdt.Substring(0, 10);
                            }
                            e = Convert.ToString(record.NextInvoiceDate);
                            if (e.Length > 9)
                            {
                                e = e.Substring(0, 10);
                            }
                            PoSDate = Convert.ToString(record.PO_START_DATE);
                            if (PoSDate.Length > 9)
                            {
                                PoSDate = PoSDate.Substring(0, 10);
                            }

                            PoEDate = Convert.ToString(record.PO_END_DATE);
                            if (PoEDate.Length > 9)
                            {
                                PoEDate = PoEDate.Substring(0, 10);
                            }

                            Licencedt = Convert.ToString(record.LicencePODate);
                            if (Licencedt.Length > 9)
                            {
                                Licencedt = Licencedt.Substring(0, 10);
                            }

                            podt = Convert.ToString(record.PO_RECEIVED_DATE);
                            if (podt.Length > 9)
                            {
                                podt = podt.Substring(0, 10);
                            }

                            terminationdt = Convert.ToString(record.TERMINATION_DATE);
                            if (terminationdt.Length > 9)
                            {
                                terminationdt = terminationdt.Substring(0, 10);
                            }
                            // Held is written as True or False through bool.ToString, and ItemsNet
                            // as its default text.
                            if (bKPRegistered)
                            {
                                headerStr = Convert.ToString(record.templateNumber) + "," + record.TempName + "," + record.accountID + "," + record.Name + "," + record.DEL_NAME + "," + invdt + "," + FirstInvDate + "," + e + "," + record.Held.ToString() + "," + record.HeldReason + "," + record.ItemsNet + "," + record.PO_REQUIRED + "," + record.PO_NO + "," + podt + "," + PoSDate + "," + PoEDate + "," + record.LicencePORef + "," + Licencedt + "," + terminationdt + "," + record.TERMINATION_REASON;
                            }
                            else
                            {
                                headerStr = Convert.ToString(record.templateNumber) + "," + record.TempName + "," + record.accountID + "," + record.Name + "," + record.DEL_NAME + "," + invdt + "," + FirstInvDate + "," + e + "," + record.Held.ToString() + "," + record.HeldReason + "," + record.ItemsNet;
                            }

                            file.WriteLine(headerStr);
                        }

                        file.Close();
                    }

                    catch (Exception str)
                    {
                        file.Close();
                        MessageBox.Show(str.Message);
                    }
                }
                catch (Exception SX)
                {
                    MessageBox.Show(SX.Message);
                }
            }

        }
        public ICommand ExportToCSVPendingCmd
        {
            get
            {
                return _ExportToCSVPendingCmd ?? (_ExportToCSVPendingCmd = new RelayCommand(param => ExportToCSVPendingCmdExecuted(),
                                                                                      param => ExportToCSVPendingCmdCanExecute()));
            }
        }

        private bool ExportToCSVPendingCmdCanExecute()
        {
            if (_pendingInvoicesView == null)
                return false;
            return (_pendingInvoicesView.CurrentItem != null);
        }

        /// <summary>
        /// Same export as ExportToCSVHeldCmdExecuted, over the pending view.
        /// </summary>
        private void ExportToCSVPendingCmdExecuted()
        {
            string headerStr = "";
            string FirstInvDate = "";
            string e = "";
            string PoSDate = "";
            string PoEDate = "";
            string Licencedt = "";
            string terminationdt = "";
            string podt = "";
            string invdt = "";
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".csv";
            dlg.Filter = "CSV Files (*.csv)|*.CSV|TXT Files (*.txt)|*.txt";
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                try
                {
                    headerStr = "";
                    String CSVFile = dlg.FileName;

                    System.IO.StreamWriter file = new System.IO.StreamWriter(CSVFile);
                    try
                    {

                      
                        if (bKPRegistered)
                        {
                            headerStr = "TemplateNo,TemplateName,Account ID,Account Name,Delivery Name,Invoice Date, First Invoice Date, Next Invoice Date, Held, Held Reason,Net Value, PO Required, PO No, PO date received, PO From, PO To, Licence PO, Licence PO Date,  Terminated Date, Terminated Reason";
                        }
                        else
                        {
                            headerStr = "TemplateNo, TemplateName, Account ID, Account Name, Delivery Name,Invoice Date, First Invoice Date, Next Invoice Date,  Held, Held Reason,Net Value";
                        }
                        file.WriteLine(headerStr);

                        // Reads _pendingInvoicesView directly; the CanExecute check above ensures
                        // it has been built.
                        foreach (InvoiceViewModel record in (System.Collections.IEnumerable)_pendingInvoicesView)
                        {

                            headerStr = "";
                            FirstInvDate = "";
                            e = "";
                            terminationdt = "";
                            PoSDate = "";
                            PoEDate = "";
                            podt = "";
                            invdt = "";
                            FirstInvDate = Convert.ToString(record.FirstInvoiceDate);
                            if (FirstInvDate.Length > 9)
                            {
                                FirstInvDate = FirstInvDate.Substring(0, 10);
                            }

                            invdt = Convert.ToString(record.InvoiceDate);
                            if (invdt.Length > 9)
                            {
                                invdt = invdt.Substring(0, 10);
                            }
                            e = Convert.ToString(record.NextInvoiceDate);
                            if (e.Length > 9)
                            {
                                e = e.Substring(0, 10);
                            }
                            PoSDate = Convert.ToString(record.PO_START_DATE);
                            if (PoSDate.Length > 9)
                            {
                                PoSDate = PoSDate.Substring(0, 10);
                            }

                            PoEDate = Convert.ToString(record.PO_END_DATE);
                            if (PoEDate.Length > 9)
                            {
                                PoEDate = PoEDate.Substring(0, 10);
                            }

                            Licencedt = Convert.ToString(record.LicencePODate);
                            if (Licencedt.Length > 9)
                            {
                                Licencedt = Licencedt.Substring(0, 10);
                            }

                            podt = Convert.ToString(record.PO_RECEIVED_DATE);
                            if (podt.Length > 9)
                            {
                                podt = podt.Substring(0, 10);
                            }

                            terminationdt = Convert.ToString(record.TERMINATION_DATE);
                            if (terminationdt.Length > 9)
                            {
                                terminationdt = terminationdt.Substring(0, 10);
                            }
                            if (bKPRegistered)
                            {
                                headerStr = Convert.ToString(record.templateNumber) + "," + record.TempName + "," + record.accountID + "," + record.Name + "," + record.DEL_NAME + "," + invdt + "," + FirstInvDate + "," + e + "," + record.Held.ToString() + "," + record.HeldReason + "," + record.ItemsNet + "," + record.PO_REQUIRED + "," + record.PO_NO + "," + podt + "," + PoSDate + "," + PoEDate + "," + record.LicencePORef + "," + Licencedt + "," + terminationdt + "," + record.TERMINATION_REASON;
                            }
                            else
                            {
                                headerStr = Convert.ToString(record.templateNumber) + "," + record.TempName + "," + record.accountID + "," + record.Name + "," + record.DEL_NAME + "," + invdt + "," + FirstInvDate + "," + e + "," + record.Held.ToString() + "," + record.HeldReason + "," + record.ItemsNet;
                            }

                            file.WriteLine(headerStr);
                        }

                        file.Close();
                    }

                    catch (Exception str)
                    {
                        file.Close();
                        MessageBox.Show(str.Message);
                    }
                }
                catch (Exception SX)
                {
                    MessageBox.Show(SX.Message);
                }
            }

        }

        #endregion


        #region Refresh

        public ICommand RefreshCmd
        {
            get { return _refreshCmd ?? (_refreshCmd = new RelayCommand(RefreshCmdExecuted, RefreshCmdCanExecute)); }
        }
        private bool RefreshCmdCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// A refresh is a filter clear: the indexes are reset, every unposted invoice is reloaded
        /// and a fresh stamp is taken.
        /// </summary>
        private void RefreshCmdExecuted(object param)
        {
            ClearFilterCmdExecuted(null);
        }

        #endregion Refresh

        #region Held Reasons

        public ICommand HeldReasonsCmd
        {
            get { return _HeldReasonsCmd ?? 
                        (_HeldReasonsCmd = new RelayCommand(HeldReasonsCmdExecuted, HeldReasonsCmdCanExecute)); }
        }
        private bool HeldReasonsCmdCanExecute(object param)
        {
            return true;
        }

        /// <summary>
        /// Opens the held-reasons screen through ViewController; the list of invoices isn't
        /// reloaded afterwards.
        /// </summary>
        private void HeldReasonsCmdExecuted(object param)
        {
            RepeatBillingDB context = DbHelper.GetDb();
            ViewController.HeldReasons();
        }


        #endregion Held Reasons
    }


}
