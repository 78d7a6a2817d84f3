/*
 * Workspace view model listing the customer addresses for one account reference. The constructor
 * looks up the cached sales record, fetches its address list and wraps it in a ListCollectionView.
 * The view's current item drives SelectedAddress and ViewCmd. ViewCmd is enabled only while a
 * current item exists, and it hands that address to ViewController.ViewCustomerAddress.
 */
using System.Windows.Data;
using System.Windows.Input;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    class AddressListViewModel : WorkspaceViewModel
    {
        

        #region Fields

        private readonly string _accountRef;
        private readonly SdoSalesRecord _salesRecord;
        /// <summary>
        /// A single fixed entry, exposed through AddressTypes.
        /// </summary>
        private readonly string[] _addressTypes = { "Customer Addresses" };
        private readonly System.Collections.ObjectModel.ObservableCollection<SdoCustomerAddress> _addressList;
        private readonly ListCollectionView _addressListView;
        
        #endregion

        public AddressListViewModel(string accountRef)
        {
            _accountRef = accountRef;
            // When the account is not in the cache, the user sees a message and the constructor
            // returns early, leaving the sales record, address list and view unset.
            _salesRecord = Sdo.Instance.GetSalesRecordFromCache(_accountRef);
            if (_salesRecord == null)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Customer not found");
                return;
            }
        _addressList = Sdo.Instance.GetCustomerAddressList(_salesRecord);
            _addressListView = new ListCollectionView(_addressList);



        }

        #region public properties
        public void Close()
        {
           // nothing to do
        }

        public string AccountRef { get { return _accountRef; } }

        /// <summary>
        /// Reads through the sales record found in the constructor.
        /// </summary>
        public string Name
        { get { return _salesRecord.Name; } }

        public string[] AddressTypes { get { return _addressTypes; } }

        public ListCollectionView AddressListView
        {
            get { return _addressListView; }
        }


        public SdoCustomerAddress SelectedAddress
        {
            get
            {
                // Null when the view has no current item or that item is not an
                // SdoCustomerAddress.
                return AddressListView.CurrentItem as SdoCustomerAddress;    
            }
        }

        #endregion

        #region ViewCmd

        RelayCommand _viewCmd;
        public ICommand ViewCmd
        {
            get
            {
                // The command is created on first access and reused afterwards.
                return _viewCmd ??
                       (_viewCmd = new RelayCommand(param => ViewCmdExecuted(), param => ViewCmdCanExecute()));
            }
        }

        private bool ViewCmdCanExecute()
        {
            return AddressListView.CurrentItem != null;
        }

        private void ViewCmdExecuted()
        {
            ViewController.ViewCustomerAddress(SelectedAddress);
        }

        #endregion

    }
}
