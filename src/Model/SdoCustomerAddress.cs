/*
 * Represents one customer address as editable fields that record which properties changed, and
 * saves new addresses through a nested wrapper around the engine's customer address record.
 * Setters store the value and call PropertyUpdated with the property's name. CreateNewRecord later
 * walks those names and copies each value by reflection onto the wrapper property of the same name
 * before calling Update. Refresh goes the other way, copying the engine record into the fields and
 * clearing edit state. The wrapper's Load finds a record by account reference and address number
 * together.
 */
#region Using Directives

using System.Diagnostics;

#endregion

namespace SOLVOVIO.Model
{
    #region SdoCustomer
    public class SdoCustomerAddress : SdoBusObBase
    {
        #region lifecycle

        #endregion 

        #region properties

        private string _addressLine1;
        private string _addressLine2;
        private string _addressLine3;
        private string _addressLine4;
        private string _addressLine5;
        private string _vatNumber;
        private SdoEng.AddressTypes _addressType;
        private int _addressNumber;
        /// <summary>
        /// Not assigned in ReadFromSdo, so it keeps whatever value the caller last set.
        /// </summary>
        private string _accountRef;
        private string _contact;
        private string _description;
        private string _eMail;
        private string _fax;
        private string _telephone;
        private string _telephone2;
        private string _name;

        #endregion

        #region public interface

        public override string SdoRecordType
        {
            get { return "CustomerAddress"; }
        }

        public override string RecordKey
        {
            get { return "AddressNumber"; }
        }

        public override ISdoBusObWrapper CreateSdoWrapper()
        {
            return new SdoCustomerAddressWrapper();
        }

        /// <summary>
        /// Copies the engine record's fields, sets ReadStatus, then raises one change notification
        /// with a null property name; AccountRef is not among the copied fields and is left
        /// unchanged.
        /// </summary>
        public void ReadFromSdo(SdoEng.CustomerAddress record)
        {
            _addressLine1 = record.AddressLine1;
            _addressLine2= record.AddressLine2;
            _addressLine3 = record.AddressLine3;
            _addressLine4 = record.AddressLine4;
            _addressLine5 = record.AddressLine5;
            _vatNumber = record.VatNumber;
            _addressType = record.AddressType;
            _addressNumber = record.AddressNumber;
            _contact = record.Contact;
            _description = record.Description;
            _eMail = record.EMail;
            _fax = record.Fax;
            _telephone = record.Telephone;
            _telephone2 = record.Telephone2;
            _name = record.Name;

            ReadStatus = SdoReadStatus.ReadFromSage;
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Fields are reloaded before ClearEditStatus so the object ends matching the engine with
        /// no pending edits; a wrong wrapper type gives null from the as cast, caught only by the
        /// debug assert.
        /// </summary>
        public override void Refresh()
        {
            SdoCustomerAddressWrapper w = GetSdoObject() as SdoCustomerAddressWrapper;
            Debug.Assert(w != null, "record == null");
            ReadFromSdo(w.Record);
            ClearEditStatus();
        }

        /// <summary>
        /// Each setter stores the value and then records the property name with PropertyUpdated;
        /// the string must equal the property name, because CreateNewRecord uses it to find both
        /// this property and the wrapper's by reflection.
        /// </summary>
        public string AddressLine1
        {
            get { return _addressLine1; }
            set
            {
                _addressLine1 = value;
                PropertyUpdated("AddressLine1");
            }
        }

        public string AddressLine2
        {
            get { return _addressLine2; }
            set
            {
                _addressLine2 = value;
                PropertyUpdated("AddressLine2");
            }
        }

        public string AddressLine3
        {
            get { return _addressLine3; }
            set
            {
                _addressLine3 = value;
                PropertyUpdated("AddressLine3");
            }
        }

        public string AddressLine4
        {
            get { return _addressLine4; }
            set
            {
                _addressLine4 = value;
                PropertyUpdated("AddressLine4");
            }
        }

        public string AddressLine5
        {
            get { return _addressLine5; }
            set
            {
                _addressLine5 = value;
                PropertyUpdated("AddressLine5");
            }
        }

        public string VatNumber
        {
            get { return _vatNumber; }
            set
            {
                _vatNumber = value;
                PropertyUpdated("VatNumber");
            }
        }

        public SdoEng.AddressTypes AddressType
        {
            get { return _addressType; }
            set
            {
                _addressType = value;
                PropertyUpdated("AddressType");
            }
        }

        public int AddressNumber
        {
            get { return _addressNumber; }
            set
            {
                _addressNumber = value;
                PropertyUpdated("AddressNumber");
            }
        }

        /// <summary>
        /// Unlike the other setters this one does not call PropertyUpdated, so AccountRef is never
        /// copied in CreateNewRecord, and the wrapper has no AccountRef property to receive it. It
        /// reaches the engine instead as the first argument of Load.
        /// </summary>
        public string AccountRef
        {
            get { return _accountRef; }
            set { _accountRef = value; }
        }

        public string Contact
        {
            get { return _contact; }
            set
            {
                _contact = value;
                PropertyUpdated("Contact");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                PropertyUpdated("Description");
            }
        }

        public string EMail
        {
            get { return _eMail; }
            set
            {
                _eMail = value;
                PropertyUpdated("EMail");
            }
        }

        public string Fax
        {
            get { return _fax; }
            set
            {
                _fax = value;
                PropertyUpdated("Fax");
            }
        }

        public string Telephone
        {
            get { return _telephone; }
            set
            {
                _telephone = value;
                PropertyUpdated("Telephone");
            }
        }

        public string Telephone2
        {
            get { return _telephone2; }
            set
            {
                _telephone2 = value;
                PropertyUpdated("Telephone2");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                PropertyUpdated("Name");
            }
        }

        /// <summary>
        /// Maps the three listed address types to display labels; any other AddressTypes value
        /// yields an empty string rather than an exception.
        /// </summary>
        public string AddressTypeName
        {
            get
            {
                switch (AddressType)
                {
                    case SdoEng.AddressTypes.sdoDeliveryAddress:
                        return "Delivery Address";
                    case SdoEng.AddressTypes.sdoRegisteredAddress:
                        return "Registered Address";
                    case SdoEng.AddressTypes.sdoContactAddress:
                        return "Contact Address";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Pass-through over one engine customer address record whose property names mirror the
        /// outer class, so the reflection copy in CreateNewRecord can match them by name; VatNumber
        /// is included here, AccountRef is not.
        /// </summary>
        public class SdoCustomerAddressWrapper: ISdoBusObWrapper
        {
            internal readonly SdoEng.CustomerAddress Record;

            public string AddressLine1
            {
                get { return Record.AddressLine1; }
                set { Record.AddressLine1 = value; }
            }


            public string AddressLine2
            {
                get { return Record.AddressLine2; }
                set { Record.AddressLine2 = value; }
            }


            public string AddressLine3
            {
                get { return Record.AddressLine3; }
                set { Record.AddressLine3 = value; }
            }


            public string AddressLine4
            {
                get { return Record.AddressLine4; }
                set { Record.AddressLine4 = value; }
            }


            public string AddressLine5
            {
                get { return Record.AddressLine5; }
                set { Record.AddressLine5 = value; }
            }


            public string VatNumber
            {
                get { return Record.VatNumber; }
                set { Record.VatNumber = value; }
            }


            public SdoEng.AddressTypes AddressType
            {
                get { return Record.AddressType; }
                set { Record.AddressType = value; }
            }


            public int AddressNumber
            {
                get { return Record.AddressNumber; }
                set { Record.AddressNumber = value; }
            }

            public string Contact
            {
                get { return Record.Contact; }
                set { Record.Contact = value; }
            }

            public string Description
            {
                get { return Record.Description; }
                set { Record.Description = value; }
            }

            public string EMail
            {
                get { return Record.EMail; }
                set { Record.EMail = value; }
            }

            public string Fax
            {
                get { return Record.Fax; }
                set { Record.Fax = value; }
            }

            public string Telephone
            {
                get { return Record.Telephone; }
                set { Record.Telephone = value; }
            }

            public string Telephone2
            {
                get { return Record.Telephone2; }
                set { Record.Telephone2 = value; }
            }

            public string Name
            {
                get { return Record.Name; }
                set { Record.Name = value; }
            }


            public SdoCustomerAddressWrapper()
            {
                // The explicit cast throws InvalidCastException if the workspace returns a
                // different type.
                Record = (SdoEng.CustomerAddress) Sdo.Instance.Workspace.CreateCustomerAddress();
            }

            public bool Update()
            {
                return Record.Update();
            }

            /// <summary>
            /// Casting to SdoCustomerAddress means any other SdoBusObBase throws
            /// InvalidCastException. The lookup uses two values instead of RecordKey alone; for
            /// AccountRef "A1" and AddressNumber 2 it calls Record.Load("A1", 2).
            /// </summary>
            public bool Load(SdoBusObBase dataRecord)
            {
                SdoCustomerAddress record = (SdoCustomerAddress) dataRecord;
                return Record.Load(record.AccountRef, record.AddressNumber);
            }
        }

        #endregion

        #region implementation

        /// <summary>
        /// Saves a new address by taking the next address number from a fresh addresses collection,
        /// loading a new wrapper's record on that key, copying each changed property onto it and
        /// calling Update. It returns true only when Update succeeds; otherwise SaveError holds the
        /// reason and it returns false.
        /// </summary>
        protected override bool CreateNewRecord()
        {
            bool success = false;
            SdoEng.CustomerAddresses t = Sdo.Instance.Workspace.CreateCustomerAddresses() as SdoEng.CustomerAddresses;
            SdoCustomerAddressWrapper w = CreateSdoWrapper() as SdoCustomerAddressWrapper;
            // The new number is one past the collection's count, so with 3 addresses counted the
            // record is loaded with number 4.
            int ordinal = t.Count + 1;
            w.Record.Load(AccountRef, ordinal);
            if (w != null)
            {
                // Only names in UpdatedProperties are copied; each must exist as a public property
                // on both this class and the wrapper, or GetProperty returns null and the copy
                // throws.
                foreach (string s in UpdatedProperties)
                {
                    w.GetType().GetProperty(s).SetValue(
                        w, GetType().GetProperty(s).GetValue(this, null), null);
                }
                // Edit status is cleared only after a successful Update, so on failure it is left
                // as it was.
                if (w.Update())
                {
                    success = true;
                    ClearEditStatus();
                }
                else
                {
                    // Error text joins the record type label with the engine's last error message.
                    SaveError = (SdoRecordType + " update error " + Sdo.Instance.Engine.LastError.Text);
                }
            }
            else
            {
                // Reports the current value of the key property, found by reflection through
                // RecordKey.
                SaveError = (SdoRecordType + " could not create record " +
                GetType().GetProperty(RecordKey).GetValue(this, null));
            }
        
            return success;
        }

        #endregion

    }
    #endregion
}
