/*
 * Copies a courier record's record number and NAME field into read-only properties. It then calls
 * OnPropertyChanged with null after both are set.
 */
namespace SOLVOVIO.Model
{
    public class SdoCourierWWWData : SdoBase
    {
        private int _recordNumber;

        private string _Name;


        public void ReadFromSdo(SdoEng.CourierWWWData record)
        {
            _recordNumber = record.RecordNumber();

            _Name = (string)record.Fields.Item("NAME").Value;
            OnPropertyChanged(null);

        }

        public string Name
        {
            get { return _Name; }
        }

        public sbyte ID
        {
            // The ID is the record number minus one, cast to sbyte, so record 1 gives ID 0.
            get { return (sbyte)(_recordNumber - 1); }
        }


    }
}
