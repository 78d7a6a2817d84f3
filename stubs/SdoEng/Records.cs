// Stand-in for the accounts engine's record objects: declarations only, with the members the
// program calls. The shared shapes below are the stand-in's own grouping of those members.
namespace SdoEng
{
    public interface Recordset
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
    }

    public interface EditableRecordset : Recordset
    {
        bool Edit();
        bool Update();
        bool Find(bool Partial);
        bool AddNew();
    }

    public interface LookupRecordset : Recordset
    {
        void Close();
    }

    public interface SalesRecord : EditableRecordset { }
    public interface StockRecord : EditableRecordset { }
    public interface PriceListRecord : EditableRecordset { }
    public interface NominalRecord : EditableRecordset { }
    public interface BankRecord : EditableRecordset { }
    public interface SalesDeliveryRecord : EditableRecordset { }

    public interface AccountStatusData : LookupRecordset { }
    public interface CourierWWWData : LookupRecordset { }
    public interface CurrencyData : LookupRecordset { }
    public interface CountryCodeData : LookupRecordset { }
    public interface DepartmentData : LookupRecordset { }

    public interface SetupData
    {
        Fields Fields { get; }
        int RecordNumber();
        bool Read(int RecordNumber);
        void Close();
    }

    public interface ControlData
    {
        Fields Fields { get; }
        bool Read(int RecordNumber);
        void Close();
    }

    public interface InvoiceRecord
    {
        void Write(string FieldName, object Value);
        object Read(string FieldName);
        bool Find(bool Partial);
    }
}
