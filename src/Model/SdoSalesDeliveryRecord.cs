/*
 * Models a sales delivery address as a read-only snapshot of the SDO SalesDeliveryRecord object.
 * The nested wrapper owns the live engine object and gives the base class editing, lookup and
 * saving through ISdoRecordWrapper. Refresh gets that object through the base class. ReadFromSdo
 * then copies each engine field into a private field, and the get-only properties expose those
 * copies. FieldMap links property names to engine field names, and Reference is named as the
 * record key.
 */
namespace SOLVOVIO.Model
{
    public class SdoSalesDeliveryRecord : SdoRecordBase
    {
        public class SdoSalesDeliveryRecordWrapper : ISdoRecordWrapper
        {
            /// <summary>
            /// Each wrapper creates its own engine object from the shared workspace when it is
            /// constructed.
            /// </summary>
            internal readonly SdoEng.SalesDeliveryRecord Record = Sdo.Instance.Workspace.CreateObject("SalesDeliveryRecord");

            public bool Edit() => Record.Edit();
            public SdoEng.Fields Fields => Record.Fields;
            /// <summary>
            /// Exceptions do not reach the caller. The error is shown in a message box and logged,
            /// and the caller gets false, the same as for an unsuccessful update.
            /// </summary>
            public bool Update() { try { return Record.Update(); } catch (System.Exception e) { System.Windows.MessageBox.Show("Problem updating SalesDeliveryRecord - " + e.Message); NLog.LogManager.GetCurrentClassLogger().ErrorException("Error updating SalesDeliveryRecord", e); } return false; }
            public bool Find(bool partial)=>Record.Find(partial);
            public bool AddNew() => Record.AddNew();
        }

        #region Field names

        // ReSharper disable once RedundantDefaultMemberInitializer
        private int _recordNumber = 0;
        private string _addressLine1 = null;
        private string _addressLine2 = null;
        private string _addressLine3 = null;
        private string _addressLine4 = null;
        private string _addressLine5 = null;
        private string _vatNumber = null;
        // ReSharper disable once RedundantDefaultMemberInitializer
        private sbyte _addressType = 0;
        // ReSharper disable once RedundantDefaultMemberInitializer
        private short _addressRef = 0;
        // ReSharper disable once RedundantDefaultMemberInitializer
        private short _recordDeleted = 0;
        private string _reference = null;

        /// <summary>
        /// Keys are property names and values are engine field names. RecordNumber has no entry, so
        /// SdoFieldName throws KeyNotFoundException for it or for any other unlisted name.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> FieldMap =
        new System.Collections.Generic.Dictionary<string, string>
        {
            {"AddressLine1","ADDRESS_1"},
            {"AddressLine2","ADDRESS_2"},
            {"AddressLine3","ADDRESS_3"},
            {"AddressLine4","ADDRESS_4"},
            {"AddressLine5","ADDRESS_5"},
            {"VatNumber","VAT_NUMBER"},
            {"AddressType","ADDRESS_TYPE"},
            {"AddressRef","ADDRESS_REF"},
            {"RecordDeleted","RECORD_DELETED"},
            {"Reference","REFERENCE"},
            };

        #endregion

        public override string SdoRecordType => "SalesDeliveryRecord";

        /// <summary>
        /// This is a property name, which FieldMap resolves to REFERENCE.
        /// </summary>
        public override string RecordKey => "Reference";

        public override ISdoRecordWrapper CreateSdoWrapper() => new SdoSalesDeliveryRecordWrapper();

        public override string SdoFieldName(string propertyName) => FieldMap[propertyName];

        /// <summary>
        /// These casts unbox, so each engine value must be boxed as exactly the target type. For
        /// example, an ADDRESS_TYPE boxed as short would throw InvalidCastException rather than
        /// convert.
        /// </summary>
        public void ReadFromSdo(SdoEng.SalesDeliveryRecord record)
        {
            _recordNumber = record.RecordNumber();
            _addressLine1 = (string)(record.Fields.Item("ADDRESS_1").Value);
            _addressLine2 = (string)(record.Fields.Item("ADDRESS_2").Value);
            _addressLine3 = (string)(record.Fields.Item("ADDRESS_3").Value);
            _addressLine4 = (string)(record.Fields.Item("ADDRESS_4").Value);
            _addressLine5 = (string)(record.Fields.Item("ADDRESS_5").Value);
            _vatNumber = (string)(record.Fields.Item("VAT_NUMBER").Value);
            _addressType = (sbyte)(record.Fields.Item("ADDRESS_TYPE").Value);
            _addressRef = (short)(record.Fields.Item("ADDRESS_REF").Value);
            _recordDeleted = (short)(record.Fields.Item("RECORD_DELETED").Value);
            _reference = (string)(record.Fields.Item("REFERENCE").Value);

            // The status is set and a single notification is raised only after every field is set.
            // Passing null in place of a property name tells WPF bindings that all properties
            // changed.
            ReadStatus = SdoReadStatus.ReadFromSage;
            OnPropertyChanged(null);
        }

        public override void Refresh()
        {
            var record = GetSdoObject() as SdoSalesDeliveryRecordWrapper;
            System.Diagnostics.Debug.Assert(record != null, "record == null");
            ReadFromSdo(record.Record);
            // This runs after ReadFromSdo, so the cleared state matches the reloaded values.
            ClearEditStatus();
        }

        /// <summary>
        /// These properties are get-only, and their values change only through ReadFromSdo.
        /// </summary>
        public string AddressLine1 => _addressLine1;
        public string AddressLine2 => _addressLine2;
        public string AddressLine3 => _addressLine3;
        public string AddressLine4 => _addressLine4;
        public string AddressLine5 => _addressLine5;
        public string VatNumber => _vatNumber;
        public sbyte AddressType => _addressType;
        public short AddressRef => _addressRef;
        public short RecordDeleted => _recordDeleted;
        public string Reference => _reference;



    }
}
