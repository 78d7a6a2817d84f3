// Stand-in for the accounts engine's posting and business objects: declarations only, with the
// members the program calls.
namespace SdoEng
{
    public enum InvoiceType
    {
        SalesInvoices,
        InvoiceTypeCreditNote,
        PT_SALESQUOTE,
        SDO_DT_CT_PROFORMA_INVOICE
    }

    public interface SDOFile
    {
    }

    public interface SDOCollection
    {
        int Count { get; }
        object Item(short Index);
    }

    public interface InvoicePost
    {
        object Header { get; }
        object Items { get; }
        InvoiceType Type { set; }
        bool Update();
        int GetNextNumber();
    }

    public interface SopPost
    {
        object Header { get; }
        object Items { get; }
        bool Update();
        int GetNextNumber();
    }

    public interface InvoiceItem
    {
        string Text { get; set; }
    }

    public interface SopItem
    {
    }

    public interface Project
    {
        int ProjectID { get; set; }
        string Name { get; set; }
        string Reference { get; set; }
        bool Update();
        bool Load(object Index);
        bool Load(ref object Index);
    }

    public interface Projects
    {
        int Count { get; }
    }

    public interface CustomerAddress
    {
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string AddressLine3 { get; set; }
        string AddressLine4 { get; set; }
        string AddressLine5 { get; set; }
        string VatNumber { get; set; }
        string Contact { get; set; }
        string Description { get; set; }
        string EMail { get; set; }
        string Fax { get; set; }
        string Telephone { get; set; }
        string Telephone2 { get; set; }
        string Name { get; set; }
        AddressTypes AddressType { get; set; }
        int AddressNumber { get; set; }
        bool Update();
        bool Load(object AccountRef, object AddressNumber);
        bool Load(ref object AccountRef, ref object AddressNumber);
    }

    public interface CustomerAddresses
    {
        int Count { get; }
    }

    public interface CompanyAddress
    {
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string AddressLine3 { get; set; }
        string AddressLine4 { get; set; }
        string AddressLine5 { get; set; }
        string Contact { get; set; }
        string Description { get; set; }
        string EMail { get; set; }
        string Fax { get; set; }
        string Telephone { get; set; }
        string Telephone2 { get; set; }
        string Name { get; set; }
        AddressTypes AddressType { get; set; }
        int AddressNumber { get; set; }
        bool Update();
        bool Load(object Index);
    }
}
