// Stand-in for the accounts engine's record objects: declarations only, with the members the
// program calls.
namespace SdoEng
{
    public interface SalesRecord
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        bool Edit();
        bool Update();
        bool Find(bool Partial);
        bool AddNew();
    }

    public interface StockRecord
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        bool Edit();
        bool Update();
        bool Find(bool Partial);
        bool AddNew();
    }

    public interface PriceListRecord
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        bool Edit();
        bool Update();
        bool Find(bool Partial);
        bool AddNew();
    }

    public interface NominalRecord
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        bool Edit();
        bool Update();
        bool Find(bool Partial);
        bool AddNew();
    }

    public interface BankRecord
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        bool Edit();
        bool Update();
        bool Find(bool Partial);
        bool AddNew();
    }

    public interface SalesDeliveryRecord
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        bool Edit();
        bool Update();
        bool Find(bool Partial);
        bool AddNew();
    }

    public interface AccountStatusData
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        void Close();
    }

    public interface CourierWWWData
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        void Close();
    }

    public interface CurrencyData
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        void Close();
    }

    public interface CountryCodeData
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        void Close();
    }

    public interface DepartmentData
    {
        Fields Fields { get; }
        int RecordNumber();
        bool MoveFirst();
        bool MoveNext();
        void Close();
    }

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
