/*
 * Wraps one customer account of the accounts engine's SalesRecord as a bindable object. Its base
 * class drives loading and saving through four overrides: SdoRecordType, RecordKey,
 * CreateSdoWrapper and SdoFieldName. A load copies engine fields straight into the backing fields
 * and raises one change notice, while each property setter reports its name to PropertyUpdated.
 * FieldMap is static and shared by all instances, so AddAdditionalFields changes, for every record
 * at once, which names SdoFieldName resolves and whether ReadFromSdo reads the two extra override
 * fields. MEMO is in neither the map nor the properties; it goes only through GetMemo and
 * SaveMemo.
 */
using System.Collections.Generic;
using System.Linq;
using SdoEng;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// A customer account of the accounts engine, read from and saved to its SalesRecord.
    /// </summary>
    public class SdoSalesRecord : SdoRecordBase
    {
        //----------------------------------------------------------------------
        #region Private Members

        private int _recordNumber;
        private string _accountRef;
        private string _name;
        private string _address1;
        private string _address2;
        private string _address3;
        private string _address4;
        private string _address5;
        private string _contactName;
        private string _tradeContact;
        private string _analysis1;
        private string _analysis2;
        private string _analysis3;
        private string _fax;
        private string _eMail;
        private string _telephone;
        private string _telephone2;
        /// <summary>
        /// Its value picks the entry of Sdo.Instance.AccountStatuses that StatusText shows.
        /// </summary>
        private short _accountStatus;
        private sbyte _currency;
        private string _defNomCode;
        private short _defTaxCode;
        private short _deptNumber;
        /// <summary>
        /// The two override fields are filled only by ReadAdditionalFields, so they stay 0 after a
        /// light read or on a version without them.
        /// </summary>
        private sbyte _overrideProductTax;
        private sbyte _overrideProductNom;

        /// <summary>
        /// Maps each public property name to its data-object field name. The fields of newer
        /// versions join the map through AddAdditionalFields.
        /// </summary>
        static readonly Dictionary<string, string> FieldMap = new Dictionary<string, string>
        {
            {"AccountRef", "ACCOUNT_REF"},
            {"Name", "NAME"},
            {"Address1", "ADDRESS_1"},
            {"Address2", "ADDRESS_2"},
            {"Address3", "ADDRESS_3"},
            {"Address4", "ADDRESS_4"},
            {"Address5", "ADDRESS_5"},
            {"ContactName", "CONTACT_NAME"},
            {"TradeContact", "TRADE_CONTACT"},
            {"Analysis1", "ANALYSIS_1"},
            {"Analysis2", "ANALYSIS_2"},
            {"Analysis3", "ANALYSIS_3"},
            {"Fax", "FAX"},
            {"EMail", "E_MAIL"},
            {"Telephone", "TELEPHONE"},
            {"Telephone2", "TELEPHONE_2"},
            {"AccountStatus", "ACCOUNT_STATUS"},
            {"Currency", "CURRENCY"},
            {"DefNomCode", "DEF_NOM_CODE"},
            {"DefTaxCode", "DEF_TAX_CODE"},
            {"DeptNumber", "DEPT_NUMBER"},
        };

        /// <summary>
        /// The fields that only versions above 18 hold.
        /// </summary>
        static readonly Dictionary<string, string> AdditionalFieldMap = new Dictionary<string, string>
        {
            {"OverrideProductTax", "OVERRIDE_PRODUCT_TAX"},
            {"OverrideProductNom", "OVERRIDE_PRODUCT_NOM"},
        };

        #endregion

        //----------------------------------------------------------------------
        #region Sdo Wrapper

        /// <summary>
        /// Wraps one SalesRecord data object created from the shared workspace.
        /// </summary>
        public class SdoSalesRecordWrapper : ISdoRecordWrapper
        {
            /// <summary>
            /// Internal so that Refresh can hand the typed SalesRecord to ReadFromSdo, which needs
            /// RecordNumber(); the interface exposes only Fields.
            /// </summary>
            internal readonly SalesRecord Record;

            public SdoSalesRecordWrapper()
            {
                // Built in the constructor, so creating a wrapper already needs
                // Sdo.Instance.Workspace; the cast throws InvalidCastException if the workspace
                // hands back another type.
                Record = (SalesRecord)Sdo.Instance.Workspace.CreateObject("SalesRecord");
            }

            public bool Edit()
            {
                // Each member forwards to Record and returns the engine's bool unchanged; SaveMemo
                // relies on a false from Edit to stop before writing.
                return Record.Edit();
            }

            public Fields Fields
            {
                get { return Record.Fields; }
            }

            public bool Update()
            {
                return Record.Update();
            }

            public bool Find(bool partial)
            {
                return Record.Find(partial);
            }

            public bool AddNew()
            {
                return Record.AddNew();
            }
        }

        #endregion
        //----------------------------------------------------------------------

        public override string SdoRecordType { get { return "SalesRecord"; } }
        /// <summary>
        /// A property name, not an engine field; SdoFieldName turns it into ACCOUNT_REF.
        /// </summary>
        public override string RecordKey { get { return "AccountRef"; } }

        public override ISdoRecordWrapper CreateSdoWrapper()
        {
            // A new wrapper, and so a new data object, on every call.
            return new SdoSalesRecordWrapper();
        }

        public override string SdoFieldName(string propertyName)
        {
            // The indexer throws KeyNotFoundException for a name with no entry, for example
            // StatusText, or OverrideProductTax before AddAdditionalFields has run.
            return FieldMap[propertyName];
        }

        /// <summary>
        /// Called once the engine's version is known to be above 18: from then on its extra fields
        /// are read with the full record and saved.
        /// </summary>
        public static void AddAdditionalFields()
        {
            // Uses the indexer, not Add, so a second call rewrites the same two entries instead of
            // throwing; records already loaded see the change too, since the map is static.
            foreach (var field in AdditionalFieldMap)
                FieldMap[field.Key] = field.Value;
        }

        private static bool HasAdditionalFields
        {
            // One key answers for both, since AddAdditionalFields adds the two together.
            get { return FieldMap.ContainsKey("OverrideProductTax"); }
        }

        /// <summary>
        /// Reads the fields that the customer lists and the cache need, straight into the backing
        /// fields, so that loading does not mark properties as edited.
        /// </summary>
        public void ReadFromSdoLight(SalesRecord record)
        {
            // Taken from the record itself, not from a field, and kept out of FieldMap; no public
            // property here exposes it.
            _recordNumber = record.RecordNumber();
            _accountRef = (string)record.Fields.Item("ACCOUNT_REF").Value;
            _name = (string)record.Fields.Item("NAME").Value;
            _address1 = (string)record.Fields.Item("ADDRESS_1").Value;
            _address2 = (string)record.Fields.Item("ADDRESS_2").Value;
            _address3 = (string)record.Fields.Item("ADDRESS_3").Value;
            _address4 = (string)record.Fields.Item("ADDRESS_4").Value;
            _address5 = (string)record.Fields.Item("ADDRESS_5").Value;
            _contactName = (string)record.Fields.Item("CONTACT_NAME").Value;
            _tradeContact = (string)record.Fields.Item("TRADE_CONTACT").Value;
            _analysis1 = (string)record.Fields.Item("ANALYSIS_1").Value;
            _analysis2 = (string)record.Fields.Item("ANALYSIS_2").Value;
            _analysis3 = (string)record.Fields.Item("ANALYSIS_3").Value;
            _fax = (string)record.Fields.Item("FAX").Value;
            _eMail = (string)record.Fields.Item("E_MAIL").Value;
            _telephone = (string)record.Fields.Item("TELEPHONE").Value;
            _telephone2 = (string)record.Fields.Item("TELEPHONE_2").Value;
            // Value types unbox by exact type: ACCOUNT_STATUS must come back as a boxed short and
            // CURRENCY as an sbyte, or the cast throws InvalidCastException; the string casts give
            // null for a null value.
            _accountStatus = (short)record.Fields.Item("ACCOUNT_STATUS").Value;
            _currency = (sbyte)record.Fields.Item("CURRENCY").Value;
            _defNomCode = (string)record.Fields.Item("DEF_NOM_CODE").Value;
            _defTaxCode = (short)record.Fields.Item("DEF_TAX_CODE").Value;
            _deptNumber = (short)record.Fields.Item("DEPT_NUMBER").Value;

            // ReadStatus is set after every field is in place and before the notice, so anything
            // that reacts to the notice already sees ReadFromSage.
            ReadStatus = SdoReadStatus.ReadFromSage;
            // A null name, which WPF bindings read as every property changed, refreshes all the
            // fields above with one notice, StatusText included.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Reads the whole record, with the extra fields where the version holds them.
        /// </summary>
        public void ReadFromSdo(SalesRecord record)
        {
            ReadFromSdoLight(record);
            // The extras are read only once AddAdditionalFields has run, so on versions up to 18
            // the engine is never asked for OVERRIDE_PRODUCT_TAX.
            if (HasAdditionalFields)
                ReadAdditionalFields(record.Fields);
        }

        /// <summary>
        /// Reads the extra fields of a record that came from the cache, which holds the light read.
        /// </summary>
        public void ReadAddidiotnalFieldsFromSdo()
        {
            // Needs AddAdditionalFields to have run, since it reads the two extra fields without
            // checking HasAdditionalFields; with no record it does nothing.
            var wrapper = GetSdoObject();
            if (wrapper != null)
                ReadAdditionalFields(wrapper.Fields);
        }

        /// <summary>
        /// Writes the backing fields without PropertyUpdated, as the light read does, so these
        /// values do not count as edits.
        /// </summary>
        private void ReadAdditionalFields(Fields fields)
        {
            _overrideProductTax = (sbyte)fields.Item("OVERRIDE_PRODUCT_TAX").Value;
            _overrideProductNom = (sbyte)fields.Item("OVERRIDE_PRODUCT_NOM").Value;
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Throws away local edits: the backing fields are overwritten from the engine record, and
        /// then ClearEditStatus runs.
        /// </summary>
        public override void Refresh()
        {
            // The blank record that Save and Discard leave behind has nothing to read.
            var wrapper = GetSdoObject() as SdoSalesRecordWrapper;
            if (wrapper == null) return;

            // Passes the typed Record, not the interface, because the read needs RecordNumber().
            ReadFromSdo(wrapper.Record);

            ClearEditStatus();
        }

        /// <summary>
        /// The account's memo; empty for an account that is not yet in the accounts data.
        /// </summary>
        public string GetMemo()
        {
            var wrapper = GetSdoObject();
            // Read from the engine on every call; the memo is not kept in this object.
            return wrapper == null ? string.Empty : (string)wrapper.Fields.Item("MEMO").Value;
        }

        public bool SaveMemo(string memo)
        {
            var wrapper = GetSdoObject();
            // Returns false, writing nothing, when there is no record or Edit fails; otherwise the
            // result is Update's.
            if (wrapper == null || !wrapper.Edit()) return false;
            wrapper.Fields.Item("MEMO").Value = memo;
            return wrapper.Update();
        }

        #region Public Properties

        /// <summary>
        /// Each setter records its property name through PropertyUpdated, so that Save writes it.
        /// </summary>
        public string AccountRef
        {
            // Setters do not compare old and new values, so assigning the current value still
            // reports the name to PropertyUpdated.
            get { return _accountRef; }
            set
            {
                _accountRef = value;
                PropertyUpdated("AccountRef");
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

        public string Address1
        {
            get { return _address1; }
            set
            {
                _address1 = value;
                PropertyUpdated("Address1");
            }
        }

        public string Address2
        {
            get { return _address2; }
            set
            {
                _address2 = value;
                PropertyUpdated("Address2");
            }
        }

        public string Address3
        {
            get { return _address3; }
            set
            {
                _address3 = value;
                PropertyUpdated("Address3");
            }
        }

        public string Address4
        {
            get { return _address4; }
            set
            {
                _address4 = value;
                PropertyUpdated("Address4");
            }
        }

        public string Address5
        {
            get { return _address5; }
            set
            {
                _address5 = value;
                PropertyUpdated("Address5");
            }
        }

        public string ContactName
        {
            get { return _contactName; }
            set
            {
                _contactName = value;
                PropertyUpdated("ContactName");
            }
        }

        public string TradeContact
        {
            get { return _tradeContact; }
            set
            {
                _tradeContact = value;
                PropertyUpdated("TradeContact");
            }
        }

        public string Analysis1
        {
            get { return _analysis1; }
            set
            {
                _analysis1 = value;
                PropertyUpdated("Analysis1");
            }
        }

        public string Analysis2
        {
            get { return _analysis2; }
            set
            {
                _analysis2 = value;
                PropertyUpdated("Analysis2");
            }
        }

        public string Analysis3
        {
            get { return _analysis3; }
            set
            {
                _analysis3 = value;
                PropertyUpdated("Analysis3");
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

        public string EMail
        {
            get { return _eMail; }
            set
            {
                _eMail = value;
                PropertyUpdated("EMail");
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

        public short AccountStatus
        {
            // StatusText reads _accountStatus directly, so it follows each change, though only
            // AccountStatus is named to PropertyUpdated.
            get { return _accountStatus; }
            set
            {
                _accountStatus = value;
                PropertyUpdated("AccountStatus");
            }
        }

        public sbyte Currency
        {
            // An sbyte, which widens to the short? CURRENCY of TemplateMst and PostedInvoiceMst
            // without a cast.
            get { return _currency; }
            set
            {
                _currency = value;
                PropertyUpdated("Currency");
            }
        }

        public string DefNomCode
        {
            get { return _defNomCode; }
            set
            {
                _defNomCode = value;
                PropertyUpdated("DefNomCode");
            }
        }

        public short DefTaxCode
        {
            get { return _defTaxCode; }
            set
            {
                _defTaxCode = value;
                PropertyUpdated("DefTaxCode");
            }
        }

        public short DeptNumber
        {
            get { return _deptNumber; }
            set
            {
                _deptNumber = value;
                PropertyUpdated("DeptNumber");
            }
        }

        public sbyte OverrideProductTax
        {
            // Can be set before AddAdditionalFields has run, yet SdoFieldName has no entry for it
            // until then.
            get { return _overrideProductTax; }
            set
            {
                _overrideProductTax = value;
                PropertyUpdated("OverrideProductTax");
            }
        }

        public sbyte OverrideProductNom
        {
            get { return _overrideProductNom; }
            set
            {
                _overrideProductNom = value;
                PropertyUpdated("OverrideProductNom");
            }
        }

        /// <summary>
        /// The text of the account's status, from the engine's list of statuses.
        /// </summary>
        public string StatusText
        {
            get
            {
                // Searches Sdo.Instance.AccountStatuses on every get; a status with no matching
                // ID, such as 7 in a list without an ID 7, gives empty text rather than throwing.
                var status = Sdo.Instance.AccountStatuses.FirstOrDefault(s => s.ID == _accountStatus);
                return status == null ? string.Empty : status.Status;
            }
        }

        #endregion
    }
}
