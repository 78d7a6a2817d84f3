/*
 * Copies an account status record's record number and STATUS field into read-only properties. It
 * then calls OnPropertyChanged with null once both are stored.
 */
namespace SOLVOVIO.Model
{
    public class SdoAccountStatusData : SdoBase
    {
        private int _recordNumber;

        private string _status;


        public void ReadFromSdo(SdoEng.AccountStatusData record)
        {
            _recordNumber = record.RecordNumber();

            _status = (string)record.Fields.Item("STATUS").Value;
            OnPropertyChanged(null);
        }

        public string Status 
        {
            get { return _status; }
        }

        public short ID
        {
            // The ID is the record number minus one, so record 1 gives ID 0.
            get { return (short)(_recordNumber - 1); } 
        }

    }
}
