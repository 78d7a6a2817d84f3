/*
 * Holds one currency record: ReadFromSdo copies its fields and record number and then raises one
 * change notification. The properties return the copies, with ID derived from the record number.
 */
using System;
using SdoEng;


namespace SOLVOVIO.Model
{
    public class SdoCurrencyData : SdoBase
    {
        // Cache the record locator
        private int _recordNumber;

        // currency data
        private string _code;
        private double _exchangeRate;
        private string _name;
        private string _symbol;

        public void ReadFromSdo(CurrencyData record)
        {
            _recordNumber = record.RecordNumber();

            _code = (string)record.Fields.Item("CODE").Value;
            // The value must come back boxed as exactly double, or the unboxing cast throws before
            // the notification, leaving the fields above already replaced.
            _exchangeRate = (double)record.Fields.Item("EXCHANGE_RATE").Value;
            _name = (string)record.Fields.Item("NAME").Value;
            _symbol = (string)record.Fields.Item("SYMBOL").Value;

            // call onproperty changed to update all objects
            OnPropertyChanged(null);
        }
        public string Code
        {
            get { return _code; }
        }
        public double ExchangeRate
        {
            get { return _exchangeRate; }
        }
        public string Name
        {
            get { return _name; }
        }
        public string Symbol
        {
            get { return _symbol; }
        }
        public SByte ID
        {
            // ID is the record number less one, so record 1 gives ID 0 and record 3 gives 2. Only
            // record numbers 1 to 128 fit the sbyte range, and before ReadFromSdo the ID reads -1.
            get { return (sbyte)(_recordNumber - 1); }
        }
    }
}
