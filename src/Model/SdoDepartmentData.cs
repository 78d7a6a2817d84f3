/*
 * Holds one department record: ReadFromSdo copies the reference, name and number plus the record
 * number, then raises one change notification. The properties return the copies, and ID is derived
 * from the record number.
 */
using System;
using SdoEng;


namespace SOLVOVIO.Model
{
    public class SdoDepartmentData : SdoBase
    {
        // Cache the record locator
        private int _recordNumber;

        private string _deptRef;
        private string _name;
        private short _number;

        public void ReadFromSdo(DepartmentData record)
        {
            _recordNumber = record.RecordNumber();

            _deptRef = (string)record.Fields.Item("DEPT_REF").Value;
            _name = (string)record.Fields.Item("NAME").Value;
            _number = (short)record.Fields.Item("NUMBER").Value;

            // call onproperty changed to update all objects
            OnPropertyChanged(null);
        }

        public string DeptRef
        {
            get { return _deptRef; }
        }
        public string Name
        {
            get { return _name; }
        }
        public short Number
        {
            get { return _number; }
        }
        public Int16 ID
        {
            // ID is the record number less one, so record 1 gives 0 and record 10 gives 9. Only
            // record numbers 1 to 32768 fit Int16, and an unread object reports -1.
            get { return (Int16)(_recordNumber - 1); }
        }

    }
}
