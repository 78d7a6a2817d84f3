/*
 * Workspace view model that holds one SdoCustomerAddress for display and exposes it read-only
 * through Address; Close does nothing.
 */
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    class AddressViewModel : WorkspaceViewModel
    {
        #region Fields

        private readonly SdoCustomerAddress _address;

        #endregion // Fields

        public AddressViewModel(SdoCustomerAddress address)
        {
            _address = address;
        }
        // Address
        public SdoCustomerAddress Address
        {
            get { return _address; }
        }

        public void Close()
        {
            // nothing to do
        }
    }
}
