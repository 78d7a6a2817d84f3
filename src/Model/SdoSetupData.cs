/*
 * Holds the values of one setup record. ReadFromSdo copies twelve named fields, sets
 * bPostQuoteToOrder, and raises a single change notification once everything is assigned. The
 * properties have no setters, so these values change only through another ReadFromSdo call.
 */
using SdoEng;


namespace SOLVOVIO.Model
{
    public class SdoSetupData : SdoBase
    {
        // Cache the record locator
        private int _recordNumber;

        // setup!values
        private string _salesAnalysis1;
        private string _salesAnalysis2;
        private string _salesAnalysis3;
        private double _invoiceCarrNet;
        private string _invoiceCarrNom;
        private short _invoiceCarrDept;
        private string _salesNominal;
        private short _salesTaxCode;
        private short _salesDepartment;
        private sbyte _salesCurrency;
        private sbyte _invShowSpecialCodes;

        private short _baseCurrency;
        /// <summary>
        /// False until ReadFromSdo finishes its reads. It is not read from the record, so it tells
        /// an unread object from a loaded one rather than carrying a stored setting.
        /// </summary>
        private bool _bPostQuoteToOrder = false;


        public void ReadFromSdo(SetupData record)
        {
            _recordNumber = record.RecordNumber();

            _salesAnalysis1 = (string)record.Fields.Item("SALES_ANALYSIS_1").Value;
            _salesAnalysis2 = (string)record.Fields.Item("SALES_ANALYSIS_2").Value;
            _salesAnalysis3 = (string)record.Fields.Item("SALES_ANALYSIS_3").Value;
            // Each cast here unboxes, so the stored value must have exactly the cast type; a
            // mismatch throws before the flag and notification below, leaving the object partly
            // updated.
            _invoiceCarrNet = (double)record.Fields.Item("INVOICE_CARR_NET").Value;
            _invoiceCarrNom = (string)record.Fields.Item("INVOICE_CARR_NOMINAL").Value;
            _invoiceCarrDept = (short)record.Fields.Item("INVOICE_CARR_DEPT").Value;
            _salesNominal = (string)record.Fields.Item("SALES_NOMINAL").Value;
            _salesTaxCode = (short)record.Fields.Item("SALES_TAXCODE").Value;
            _salesDepartment = (short)record.Fields.Item("SALES_DEPARTMENT").Value;
            // SALES_CURRENCY and INV_SHOW_SPECIAL_CODES are taken as sbyte, while BASE_CURRENCY
            // below is short, so each field's boxed type has to match its own cast.
            _salesCurrency = (sbyte)record.Fields.Item("SALES_CURRENCY").Value;
            _invShowSpecialCodes = (sbyte)record.Fields.Item("INV_SHOW_SPECIAL_CODES").Value;
            _baseCurrency = (short)record.Fields.Item("BASE_CURRENCY").Value;

            // This is reached only after all twelve reads succeed, so a true value means none of
            // them threw.
            _bPostQuoteToOrder = true;

            // call onproperty changed to update all objects
            OnPropertyChanged(null);
        }

        // properties
        public string SalesAnalysis1
        {
            get { return _salesAnalysis1; }
        }
        public string SalesAnalysis2
        {
            get { return _salesAnalysis2; }
        }
        public string SalesAnalysis3
        {
            get { return _salesAnalysis3; }
        }
        public double InvoiceCarrNet
        {
            get { return _invoiceCarrNet; }
        }
        public string InvoiceCarrNom
        {
            get { return _invoiceCarrNom; }
        }
        public short InvoiceCarrDept
        {
            get { return _invoiceCarrDept; }
        }
        public string SalesNominal
        {
            get { return _salesNominal; }
        }
        public short SalesTaxCode
        {
            get { return _salesTaxCode; }
        }
        /// <summary>
        /// Reports whether ReadFromSdo has completed on this object, not a value from the setup
        /// record.
        /// </summary>
        public bool bPostQuoteToOrder
        {
            get { return _bPostQuoteToOrder; }
        }
        public short SalesDepartment
        {
            get { return _salesDepartment; }
        }
        public sbyte SalesCurrency
        {
            get { return _salesCurrency; }
        }
        public sbyte InvShowSpecialCodes
        {
            get { return _invShowSpecialCodes; }
        }
        public short BaseCurrency
        {
            get { return _baseCurrency; }
        }
    }
}
