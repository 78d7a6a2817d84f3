using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Lists posted invoices and credit notes, optionally narrowed to one customer account or one
    /// template number, within an invoice date range. A posted invoice can be viewed or credited.
    /// </summary>
    internal class InvoiceHistoryListViewModel : WorkspaceViewModel
    {
        private readonly ObservableCollection<PostedInvoiceMst> _postedInvoices = new ObservableCollection<PostedInvoiceMst>();
        private ListCollectionView _postedInvoicesView;

        // set when invoked in Customer Single Use Mode Window
        private readonly string _singleCustModeAccountRef;

        // set when invoked in Template Single User Mode
        private readonly int _singleTemplate;

        // The range starts 20 years either side of today, so the full history shows until the
        // user narrows it.
        private DateTime _dateFrom = DateTime.Today.AddYears(-20);
        private DateTime _dateTo = DateTime.Today.AddYears(20);

        private RelayCommand _viewInvoiceCmd;
        private RelayCommand _creditNoteCmd;
        private RelayCommand _creditInFullCmd;
        private RelayCommand _datesCmd;
        private RelayCommand _clearDatesCmd;

        public InvoiceHistoryListViewModel()
        {
            base.DisplayName = SOLVOVIO.Properties.Resources.InvoiceHistoryListViewModel_DisplayName;
            RefreshList();
        }

        public InvoiceHistoryListViewModel(string accountRef)
        {
            base.DisplayName = SOLVOVIO.Properties.Resources.InvoiceHistoryListViewModel_DisplayName;
            _singleCustModeAccountRef = accountRef;
            RefreshList();
        }

        public InvoiceHistoryListViewModel(int templateNumber)
        {
            base.DisplayName = SOLVOVIO.Properties.Resources.InvoiceHistoryListViewModel_DisplayName;
            _singleTemplate = templateNumber;
            RefreshList();
        }

        public ListCollectionView PostedInvoicesView
        {
            get { return _postedInvoicesView ?? (_postedInvoicesView = new ListCollectionView(_postedInvoices)); }
        }

        public IList SelectedPostedInvoices { get; set; }

        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set
            {
                _dateFrom = value;
                OnPropertyChanged("DateFrom");
            }
        }

        public DateTime DateTo
        {
            get { return _dateTo; }
            set
            {
                _dateTo = value;
                OnPropertyChanged("DateTo");
            }
        }

        /// <summary>
        /// Reloads the posted invoices of the account or template, dated within the range, newest
        /// first.
        /// </summary>
        private void RefreshList()
        {
            _postedInvoices.Clear();
            using (var context = DbHelper.GetDb())
            {
                var q = context.PostedInvoiceMsts.Where(pim => pim.POSTED && pim.INVOICE_DATE >= _dateFrom && pim.INVOICE_DATE <= _dateTo);
                if (!string.IsNullOrEmpty(_singleCustModeAccountRef))
                    q = q.Where(pim => pim.AccountID == _singleCustModeAccountRef);
                if (_singleTemplate > 0)
                    q = q.Where(pim => pim.TempNumber == _singleTemplate);
                foreach (var pim in q.OrderByDescending(pim => pim.INVOICE_DATE).ThenByDescending(pim => pim.InvoiceNo).AsNoTracking())
                    _postedInvoices.Add(pim);
            }
            OnPropertyChanged("PostedInvoicesView");
        }

        private PostedInvoiceMst CurrentInvoice
        {
            get { return PostedInvoicesView.CurrentItem as PostedInvoiceMst; }
        }

        #region Commands

        public ICommand DatesCmd
        {
            get { return _datesCmd ?? (_datesCmd = new RelayCommand(param => RefreshList())); }
        }

        public ICommand ClearDatesCmd
        {
            get
            {
                return _clearDatesCmd ?? (_clearDatesCmd = new RelayCommand(param =>
                {
                    DateFrom = DateTime.Today.AddYears(-20);
                    DateTo = DateTime.Today.AddYears(20);
                    RefreshList();
                }));
            }
        }

        /// <summary>
        /// Opens the current row read-only, as a credit note or as an invoice.
        /// </summary>
        public ICommand ViewInvoiceCmd
        {
            get { return _viewInvoiceCmd ?? (_viewInvoiceCmd = new RelayCommand(param => ViewInvoiceCmdExecuted(), param => CurrentInvoice != null)); }
        }

        private void ViewInvoiceCmdExecuted()
        {
            var pim = CurrentInvoice;
            if (pim == null)
                return;
            if (pim.TransactionType == "C")
                ViewController.ViewCreditNote(new PostedCreditNoteViewModel(pim));
            else
                ViewController.ViewInvoice(new postedInvoiceViewModel(pim));
        }

        /// <summary>
        /// Raises a credit note for some lines of the current invoice.
        /// </summary>
        public ICommand CreditNoteCmd
        {
            get
            {
                return _creditNoteCmd ?? (_creditNoteCmd = new RelayCommand(param =>
                {
                    ViewController.NewCreditNote(CurrentInvoice.Post_Number);
                    RefreshList();
                }, param => CanCredit()));
            }
        }

        /// <summary>
        /// Raises a credit note for the whole of the current invoice.
        /// </summary>
        public ICommand CreditInFullCmd
        {
            get
            {
                return _creditInFullCmd ?? (_creditInFullCmd = new RelayCommand(param =>
                {
                    ViewController.NewCreditNote(CurrentInvoice.Post_Number, true);
                    RefreshList();
                }, param => CanCredit()));
            }
        }

        /// <summary>
        /// Only an invoice not yet credited in full can be credited, and only with the credit
        /// module activated.
        /// </summary>
        private bool CanCredit()
        {
            var pim = CurrentInvoice;
            if (pim == null || pim.TransactionType == "C" || pim.InvCreditedInFull)
                return false;
            using (var settings = new SettingsViewModel())
                return settings.GetCRActivationStatus() != ActivationStatus.NotActivated;
        }

        #endregion
    }
}
