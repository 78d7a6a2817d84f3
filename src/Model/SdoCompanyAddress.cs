/*
 * Holds a read-only copy of a company address and pairs it with a nested wrapper that reads and
 * writes the engine's company address record directly. CreateSdoWrapper makes the wrapper. Refresh
 * gets the wrapper through the base class, copies each field of its record into the private fields
 * via ReadFromSdo, and then clears edit state. The outer class has getters only, while the
 * wrapper's properties pass straight through to the engine record. The wrapper's Load finds a
 * record by the value of the property named in RecordKey.
 */
#region Using Directives

using System.Diagnostics;

#endregion

namespace SOLVOVIO.Model
{
    #region SdoCompanyAddress

    public class SdoCompanyAddress : SdoBusObBase
    {
        #region lifecycle

        #endregion

        #region properties

        /// <summary>
        /// Private copies of the engine record's values, assigned only in ReadFromSdo; with no
        /// setters on this class they change only when a record is read.
        /// </summary>
        private string _addressLine1;
        private string _addressLine2;
        private string _addressLine3;
        private string _addressLine4;
        private string _addressLine5;
        private SdoEng.AddressTypes _addressType;
        private int _addressNumber;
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
            get { return "CompanyAddress"; }
        }

        /// <summary>
        /// Names the property whose value identifies the record; the wrapper's Load looks it up by
        /// reflection, so it must match a public property name here exactly.
        /// </summary>
        public override string RecordKey
        {
            get { return "AddressNumber"; }
        }

        public override ISdoBusObWrapper CreateSdoWrapper()
        {
            return new SdoCompanyAddressWrapper();
        }

        /// <summary>
        /// Copies each field from the engine record, sets ReadStatus, then raises a single change
        /// notification with a null property name instead of one per field.
        /// </summary>
        public void ReadFromSdo(SdoEng.CompanyAddress record)
        {
            _addressLine1 = record.AddressLine1;
            _addressLine2 = record.AddressLine2;
            _addressLine3 = record.AddressLine3;
            _addressLine4 = record.AddressLine4;
            _addressLine5 = record.AddressLine5;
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
        /// Fields are refilled from the wrapper's record before ClearEditStatus, so the object ends
        /// up matching the engine with no pending edits. The as cast yields null for any other
        /// wrapper type, and the assert fires only in debug builds; in release a null w fails at
        /// w.Record.
        /// </summary>
        public override void Refresh()
        {
            SdoCompanyAddressWrapper w = GetSdoObject() as SdoCompanyAddressWrapper;
            Debug.Assert(w != null, "record == null");
            ReadFromSdo(w.Record);
            ClearEditStatus();
        }

        public string AddressLine1
        {
            get { return _addressLine1; }
        }

        public string AddressLine2
        {
            get { return _addressLine2; }
        }

        public string AddressLine3
        {
            get { return _addressLine3; }
        }

        public string AddressLine4
        {
            get { return _addressLine4; }
        }

        public string AddressLine5
        {
            get { return _addressLine5; }
        }

        public SdoEng.AddressTypes AddressType
        {
            get { return _addressType; }
        }

        public int AddressNumber
        {
            get { return _addressNumber; }
        }

        public string Contact
        {
            get { return _contact; }
        }

        public string Description
        {
            get { return _description; }
        }

        public string EMail
        {
            get { return _eMail; }
        }

        public string Fax
        {
            get { return _fax; }
        }

        public string Telephone
        {
            get { return _telephone; }
        }

        public string Telephone2
        {
            get { return _telephone2; }
        }

        public string Name
        {
            get { return _name; }
        }

        #region wrapper

        /// <summary>
        /// Every property reads or writes Record directly, so values set here are not seen by the
        /// outer object until Refresh or ReadFromSdo copies them back.
        /// </summary>
        public class SdoCompanyAddressWrapper : ISdoBusObWrapper
        {
            /// <summary>
            /// Assigned once in the constructor and kept for the wrapper's whole lifetime.
            /// </summary>
            internal readonly SdoEng.CompanyAddress Record;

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


            public SdoCompanyAddressWrapper()
            {
                // The explicit cast throws InvalidCastException if the workspace returns a
                // different type.
                Record = (SdoEng.CompanyAddress) Sdo.Instance.Workspace.CreateCompanyAddress();
            }

            /// <summary>
            /// Returns whatever the engine record's Update reports; no error text is set here.
            /// </summary>
            public bool Update()
            {
                return Record.Update();
            }

            public bool Load(SdoBusObBase dataRecord)
            {
                // RecordKey names the key property (AddressNumber here), whose value is read by
                // reflection, boxed and passed to Record.Load, so an AddressNumber of 3 becomes
                // Record.Load(3). A RecordKey with no matching property makes GetProperty return
                // null and this line throw NullReferenceException.
                return Record.Load(dataRecord.GetType().GetProperty(dataRecord.RecordKey).GetValue(dataRecord, null));
            }
        }

        #endregion

        #region implementation

        #endregion

    #endregion
    }
    #endregion
}
