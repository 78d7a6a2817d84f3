/*
 * Holds one country record: ReadFromSdo copies each named field into a private field and then
 * raises one change notification, and the read-only properties return those copies. Until
 * ReadFromSdo runs, the strings are null and EUMember is 0.
 */
using SdoEng;


namespace SOLVOVIO.Model
{
    public class SdoCountryCodeData : SdoBase
    {
        // Cache the record locator
        private int _recordNumber;

        private string _code;
        private string _name;
        private short _eumember;
        private string _vatformat;

        public void ReadFromSdo(CountryCodeData record)
        {
            _recordNumber = record.RecordNumber();

            // Each cast unboxes the field value, so a stored type that is not exactly the cast
            // type throws InvalidCastException, leaving earlier fields overwritten and no
            // notification raised.
            _code = (string)record.Fields.Item("COUNTRY_CODE").Value;
            _name = (string)record.Fields.Item("COUNTRY_NAME").Value;
            _eumember = (short)record.Fields.Item("EU_MEMBER").Value;
            _vatformat = (string)record.Fields.Item("VAT_FORMAT").Value;

            // call onproperty changed to update all objects
            OnPropertyChanged(null);
        }
        public string Code
        {
            get { return _code; }
        }
        public string Name
        {
            get { return _name; }
        }
        public short EUMember
        {
            get { return _eumember; }
        }
        public string VATFormat
        {
            get { return _vatformat; }
        }
    }
}
