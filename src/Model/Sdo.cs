/*
 * Wraps one shared connection to the Sage Data Objects engine and exposes its ledgers as lazily
 * loaded in-memory collections. GetInstance, or the Instance property using stored default
 * credentials, creates the COM engine, adds a workspace and logs on. On success it also registers
 * version-specific extra fields. The engine and workspace are static, so every caller shares one
 * session counted by _refCount. Each collection property fills itself on first read by walking a
 * recordset from MoveFirst to its end and copying each row into an Sdo* wrapper; Refresh methods
 * refill the same collection object, and the FromCache lookups search those collections. Separate
 * static helpers read company lists from the data folders and locate the default data path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using SOLVOVIO.Properties;
using SOLVOVIO.View;
using SOLVOVIO.ViewModel;
using SdoEng;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.MessageBox;
using SystemInformation = System.Windows.Forms.SystemInformation;

using NLog;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// One logged-on session object. Only GetInstance creates it, through the private constructor.
    /// Disposing it releases one connection reference; the workspace is only disconnected when that
    /// count reaches zero.
    /// </summary>
    public class Sdo : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used as the workspace name, the application name passed to engine registration and the
        /// caption of logon error message boxes.
        /// </summary>
        private const string AppName = "Repeatbilling";

        /// <summary>
        /// The engine and workspace are static, so the Workspace and Engine properties of any Sdo
        /// instance return the same objects. Disconnect clears both once the reference count drops
        /// to zero.
        /// </summary>
        private static ISDOEngine _oSdo;
        private static WorkSpace _oWs;
        private static Sdo _sdoInstance;
        /// <summary>
        /// Incremented by every Connect call and decremented by Disconnect or by GetInstance when a
        /// logon fails. Only the call that raises it to 1 actually creates the engine.
        /// </summary>
        private static int _refCount;
        /// <summary>
        /// Major version parsed from the workspace version string, computed on first read of
        /// Version and then reused.
        /// </summary>
        private int? _ver;

        /// <summary>
        /// Each collection stays null until its property is first read. After that the same
        /// collection object is kept and only cleared and refilled, so UI bindings to it stay valid
        /// across refreshes.
        /// </summary>
        private ObservableCollection<SdoAccountStatusData> _accountStatuses;
        private ObservableCollection<SdoCurrencyData> _currencies;
        private ObservableCollection<SdoCountryCodeData> _countryCodes;
        private ObservableCollection<SdoDepartmentData> _departments;
        private ObservableCollection<SdoNominalRecord> _nominalRecords;
        private ObservableCollection<SdoPriceListRecord> _priceLists;
        private ObservableCollection<SdoTaxCode> _taxCodes;
        private ObservableCollection<SdoSalesRecord> _salesRecords;
        private ObservableCollection<SdoBankRecord> _bankRecords;
        private ObservableCollection<SdoStockRecord> _stockRecords;
        private ObservableCollection<SdoProject> _projects;
        private ObservableCollection<SdoCourierWWWData> _couriers;
        private SdoSetupData _setupData;
        private string _userName;

        /// <summary>
        /// Called by CreateEngine to create the engine COM object directly from the class id
        /// resolved from the configured ProgID.
        /// </summary>
        [DllImport("ole32.Dll")]
        public static extern uint CoCreateInstance(ref Guid clsid,
            [MarshalAs(UnmanagedType.IUnknown)] object inner,
            uint context,
            ref Guid uuid,
            [MarshalAs(UnmanagedType.IUnknown)] out object rReturnedComObject);

        /// <summary>
        /// Resolves the ProgID string held in settings to the class id that CoCreateInstance needs.
        /// </summary>
        [DllImportAttribute("ole32.dll")]
        private static extern int CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out Guid pclsid);

        // LOCK OBJECTS
        private readonly object _salesRecordssLock = new object();
        /// <summary>
        /// Each lock guards the null check and first fill of one collection. This stops the
        /// background PopulateCache task and a UI-thread read from populating the same collection
        /// twice at once.
        /// </summary>
        private readonly object _accountStatusesLock = new object();
        private readonly object _currenciessLock = new object();
        private readonly object _couriersLock = new object();
        private readonly object _countrycodesLock = new object();
        private readonly object _departmentsLock = new object();
        private readonly object _nominalRecordsLock = new object();
        private readonly object _bankRecordsLock = new object();
        private readonly object _stockRecordsLock = new object();

        // CONSTRUCTORS

        private Sdo()
        {
            // Private so instances only come from GetInstance, which decides whether a connected
            // instance is kept.
            Logger.Info("Sdo Constructor");
        }

        // PROPERTIES

        internal static Sdo Instance
        {
            get
            {
                // empty instances to refresh for different companies/users
                // used to be called at a point when instance was not loaded
                if (_sdoInstance == null)
                {
                    // The default user name comes from settings and the password is decrypted
                    // first. If that logon fails, GetInstance leaves _sdoInstance null and this
                    // property returns null.
                    GetInstance(Settings.Default.SageDefaultUserName,
                        Encryption.DecryptString(Settings.Default.SageDefaultPassword));
                }
                return _sdoInstance;
            }
        }

        /// <summary>
        /// When an instance already exists it is returned as is, and the credentials passed here
        /// are ignored. Otherwise a new instance is connected and kept only if the logon set
        /// Connected, so a failed logon returns null.
        /// </summary>
        internal static Sdo GetInstance(string userName, SecureString password)
        {
            if (_sdoInstance == null)
            {
                _sdoInstance = new Sdo();
                try
                {
                    _sdoInstance.Connect(userName, password);
                }
                catch
                {
                    // Connect incremented the count before it threw. The count is wound back and
                    // the half-built instance dropped before the exception reaches the caller.
                    _refCount--;
                    _sdoInstance = null;
                    throw;
                }
                if (!Connected)
                {
                    // Dispose disconnects only when a logon had set NeedsDisconnect. The explicit
                    // decrement here returns the count that Connect took for this failed attempt.
                    _sdoInstance.Dispose();
                    _refCount--;
                    _sdoInstance = null;
                }
                else
                {
                    // Runs only after a successful logon, because Version reads the version string
                    // from the connected workspace.
                    _sdoInstance.CreateVersionAdditions();
                }
            }
            return _sdoInstance;
        }

        /// <summary>
        /// Both are static and set only inside Connect. NeedsDisconnect records that a logon
        /// succeeded, which makes Disconnect release its count.
        /// </summary>
        public static bool Connected { get; private set; }
        public static bool NeedsDisconnect { get; private set; }

        internal WorkSpace Workspace
        {
            get { return _oWs; }
        }
        internal ISDOEngine Engine
        {
            get { return _oSdo; }
        }


        // METHODS

        #region Accessors

        public static DiscountTypeName[] DiscountTypes
        {
            // A new array is built on every read. Codes run from 0 to 6, with 0 meaning no
            // additional discount.
            get
            {
                return new[]
                       {
                           new DiscountTypeName {DiscountType = 0, Name = "No additional"},
                           new DiscountTypeName {DiscountType = 1, Name = "Invoice Value"},
                           new DiscountTypeName {DiscountType = 2, Name = "Discount A"},
                           new DiscountTypeName {DiscountType = 3, Name = "Discount B"},
                           new DiscountTypeName {DiscountType = 4, Name = "Discount C"},
                           new DiscountTypeName {DiscountType = 5, Name = "Discount D"},
                           new DiscountTypeName {DiscountType = 6, Name = "Discount E"},
                       };
            }
        }

        public int Version
        {
            get
            {
                if (!_ver.HasValue)
                {
                    int i;
                    // Get Sage Version
                    string[] v = Workspace.Version.Split('.');
                    // Only the text before the first dot is used: a workspace version of "24.1.2"
                    // gives 24. If that part is not an integer, the value 10 is used instead.
                    _ver = int.TryParse(v[0], out i) ? i : 10;
                }
                return _ver.Value;
            }
        }

        public string UserName
        {
            get { return _userName; }
        }

        public string CompanyName
        {
            get { return _oWs.Name; }
        }

        /// <summary>
        /// The locked getters below share one pattern. On first read, under the collection's own
        /// lock, an empty collection is assigned and then filled from Sage. Later reads return that
        /// same object without querying again; only the Refresh methods refill it.
        /// </summary>
        public ObservableCollection<SdoSalesRecord> SalesRecords
        {
            get
            {
                lock (_salesRecordssLock)
                {
                    if (this._salesRecords == null)
                    {
                        _salesRecords = new ObservableCollection<SdoSalesRecord>();
                        // Uses the light reader, so cached customers hold fewer fields than a
                        // record fetched with GetSalesRecordFromSage.
                        PopulateSalesRecords();
                        Debug.WriteLine(@"SALES RECORDS POPULATED " + System.DateTime.Now);
                    }
                }
                return this._salesRecords;
            }
        }

        public ObservableCollection<SdoAccountStatusData> AccountStatuses
        {
            get
            {
                lock (_accountStatusesLock)
                {
                    if (this._accountStatuses == null)
                    {
                        _accountStatuses = new ObservableCollection<SdoAccountStatusData>();
                        PopulateAccountStatuses();
                        Debug.WriteLine(@"ACCOUNT STATUSES POPULATED " + System.DateTime.Now);
                    }
                }   
                return this._accountStatuses;
            }
        }

        public ObservableCollection<SdoCurrencyData> Currencies
        {
            get
            {
                lock (_currenciessLock)
                {
                    if (this._currencies == null)
                    {
                        _currencies = new ObservableCollection<SdoCurrencyData>();
                        PopulateCurrencies();
                        Debug.WriteLine(@"CURRENCIES POPULATED " + System.DateTime.Now);
                    }
                }
                return this._currencies;
            }
        }

        public ObservableCollection<SdoCourierWWWData> Couriers
        {
            get
            {
                lock (_couriersLock)
                {
                    if (this._couriers == null)
                    {
                        _couriers = new ObservableCollection<SdoCourierWWWData>();
                        PopulateCouriers();
                        Debug.WriteLine(@"COURIERS POPULATED " + System.DateTime.Now);
                    }
                }
                return this._couriers;
            }
        }

        public ObservableCollection<SdoCountryCodeData> CountryCodes
        {
            get
            {
                lock (_countrycodesLock)
                {
                    if (this._countryCodes == null)
                    {
                        _countryCodes = new ObservableCollection<SdoCountryCodeData>();
                        PopulateCountryCodes();
                        Debug.WriteLine(@"COUNTRY CODES POPULATED " + System.DateTime.Now);
                    }
                } 
                return this._countryCodes;
            }
        }

        public ObservableCollection<SdoDepartmentData> Departments
        {
            get
            {
                lock (_departmentsLock)
                {
                    if (this._departments == null)
                    {
                        _departments = new ObservableCollection<SdoDepartmentData>();
                        PopulateDepartments();
                        Debug.WriteLine(@"DEPARTMENTS POPULATED " + System.DateTime.Now);
                    }
                }
                return this._departments;
            }
        }

        public ObservableCollection<SdoNominalRecord> NominalRecords
        {
            get
            {
                lock (_nominalRecordsLock)
                {
                    if (this._nominalRecords == null)
                    {
                        _nominalRecords = new ObservableCollection<SdoNominalRecord>();
                        PopulateNominalRecords();
                        Debug.WriteLine(@"NOMINAL RECORDS POPULATED " + System.DateTime.Now);
                    }
                }   
                return this._nominalRecords;
            }
        }

        public ObservableCollection<SdoBankRecord> BankRecords
        {
            get
            {
                lock (_bankRecordsLock)
                {
                    if (this._bankRecords == null)
                    {
                        _bankRecords = new ObservableCollection<SdoBankRecord>();
                        PopulateBankRecords();
                        Debug.WriteLine(@"BANK RECORDS POPULATED " + System.DateTime.Now);
                    }
                }   
                return this._bankRecords;
            }
        }

        public ObservableCollection<SdoStockRecord> StockRecords
        {
            get
            {
                lock (_stockRecordsLock)
                {
                    if (this._stockRecords == null)
                    {
                        _stockRecords = new ObservableCollection<SdoStockRecord>();
                        PopulateStockRecords();
                        Debug.WriteLine(@"STOCK RECORDS POPULATED " + System.DateTime.Now);
                    }   
                }
                return this._stockRecords;
            }
        }

        /// <summary>
        /// Filled once on first read. No method in this class refills it afterwards.
        /// </summary>
        public ObservableCollection<SdoPriceListRecord> PriceLists
        {
            get
            {
                if (this._priceLists == null)
                {
                    _priceLists = new ObservableCollection<SdoPriceListRecord>();
                    PopulatePriceLists();
                    Debug.WriteLine(@"PRICE LISTS POPULATED " + System.DateTime.Now);
                }
                return this._priceLists;
            }
        }

        public ObservableCollection<SdoProject> Projects
        {
            get
            {
                // Projects are loaded by index through the project objects rather than through a
                // recordset walk; see PopulateProjects.
                if (this._projects == null)
                {
                    this._projects = new ObservableCollection<SdoProject>();
                    PopulateProjects();
                }
                return this._projects;
            }
        }

        public ObservableCollection<SdoTaxCode> TaxCodes
        {
            get
            {
                // The collection is filled by reading tax slots from control data; RefreshTaxCodes
                // refills it later.
                if (this._taxCodes == null)
                {
                    this._taxCodes = new ObservableCollection<SdoTaxCode>();
                    PopulateTaxCodes();
                }
                return this._taxCodes;
            }
        }

        public SdoSetupData SetupData
        {
            get
            {
                // PopulateSageSetupData assigns the field itself, so the getter only needs to
                // trigger it.
                if (this._setupData == null)
                {
                    PopulateSageSetupData();
                }
                return this._setupData;
            }
        }

        /// <summary>
        /// Returns null for a null record and an empty list when no numbered delivery address
        /// loads. Address numbers start at 1.
        /// </summary>
        public ObservableCollection<SdoCustomerAddress> GetCustomerAddressList(SdoSalesRecord record)
        {
            if (record == null) return null;
            // Get existing address list
            CustomerAddress oAdd = (CustomerAddress) _oWs.CreateCustomerAddress();
            var oCustomerAddressList = new ObservableCollection<SdoCustomerAddress>();
            int n = 1;
            object accountRef = record.AccountRef;
            object addrNo = n;
            // The loop runs while address n loads or n is below 100. Gaps below 100 are therefore
            // skipped, while above 99 the first missing number ends the scan. For example, with
            // addresses 1, 2 and 5, all three are added; n then climbs to 100, Load fails and the
            // loop ends.
            while (oAdd.Load(ref accountRef, ref addrNo) || n < 100)
            {
                if (oAdd.Load(ref accountRef, ref addrNo))
                {
                    var sdoCaddr = new SdoCustomerAddress();
                    sdoCaddr.ReadFromSdo(oAdd);
                    // AccountRef is set from the caller's record after ReadFromSdo, so every
                    // returned address carries the requested account.
                    sdoCaddr.AccountRef = record.AccountRef;
                    oCustomerAddressList.Add(sdoCaddr);
                    n++;
                    addrNo = n;
                }
                else
                {
                    n++;
                    addrNo = n;
                }
            }
            return oCustomerAddressList;
        }

        /// <summary>
        /// Scans every delivery record from the first one, keeping those whose ACCOUNT_REF equals
        /// the record's account and whose RECORD_DELETED flag is zero.
        /// </summary>
        public ObservableCollection<SdoSalesDeliveryRecord> OldGetCustomerAddressList(SdoSalesRecord record)
        {
            var oCustomerAddressList = new ObservableCollection<SdoSalesDeliveryRecord>();
            // Get existing address list
            var oSdr = (SalesDeliveryRecord) _oWs.CreateObject("SalesDeliveryRecord");
            oSdr.MoveFirst();
            // The body runs for the record MoveFirst positioned on before MoveNext is first tried.
            do
            {
                if (((string)oSdr.Fields.Item("ACCOUNT_REF").Value) == record.AccountRef)
                {
                    if ((short)oSdr.Fields.Item("RECORD_DELETED").Value == 0)
                    {
                        var sdoAddr = new SdoSalesDeliveryRecord();
                        sdoAddr.ReadFromSdo(oSdr);
                        oCustomerAddressList.Add(sdoAddr);
                    }
                }
            } while (oSdr.MoveNext());
            return oCustomerAddressList;
        }

        /// <summary>
        /// Builds the registered address from the five address lines, the contact name and the
        /// telephone of the record in memory. Sage is not queried for it.
        /// </summary>
        public SdoCustomerAddress GetRegisteredAddress(SdoSalesRecord record)
        {
            // A record without an account reference yields null rather than an address with an
            // empty account.
            if (record == null || record.AccountRef == null) return null;
            SdoCustomerAddress mainAddress = null;
            mainAddress = new SdoCustomerAddress();
            mainAddress.AccountRef = record.AccountRef;
            mainAddress.AddressLine1 = record.Address1;
            mainAddress.AddressLine2 = record.Address2;
            mainAddress.AddressLine3 = record.Address3;
            mainAddress.AddressLine4 = record.Address4;
            mainAddress.AddressLine5 = record.Address5;
            mainAddress.Contact = record.ContactName;
            mainAddress.Telephone = record.Telephone;
            return mainAddress;
        }


        #endregion

        #region Refresh On Demand - i.e. if caller has called sage and made changes

        /// <summary>
        /// Each Refresh method either triggers the lazy first load when nothing is cached yet, or
        /// refills the existing collection in place so bindings keep the same object.
        /// </summary>
        public void RefreshSetupData()
        {
            if (this._setupData == null)
            {
                SdoSetupData setupData = this.SetupData;
            }
            else
            {
                PopulateSageSetupData();
            }
        }

        public void RefreshSalesRecords()
        {
            // The lock is re-entrant for the same thread, so reading SalesRecords inside it, which
            // takes the same lock, does not block.
            lock (_salesRecordssLock)
            {
                if (this._salesRecords == null)
                {
                    ObservableCollection<SdoSalesRecord> salesRecords = this.SalesRecords;
                }
                else
                {
                    PopulateSalesRecords();
                }
            }
        }

        public void RefreshTaxCodes()
        {
            if (this._taxCodes == null)
            {
                ObservableCollection<SdoTaxCode> taxCodes = this.TaxCodes;
            }
            else
            {
                PopulateTaxCodes();
            }
        }

        public void RefreshCountryCodes()
        {
            if (this._countryCodes == null)
            {
                ObservableCollection<SdoCountryCodeData> countryCodes = this.CountryCodes;
            }
            else
            {
                PopulateCountryCodes();
            }
        }

        public void RefreshCouriers()
        {
            if (this._couriers == null)
            {
                ObservableCollection<SdoCourierWWWData> couriers = this.Couriers;
            }
            else
            {
                PopulateCouriers();
            }
        }

        public void RefreshDepartments()
        {
            if (this._departments == null)
            {
                ObservableCollection<SdoDepartmentData> departments = this.Departments;
            }
            else
            {
                PopulateDepartments();
            }
        }

        public void RefreshNominalRecords()
        {
            if (this._nominalRecords == null)
            {
                ObservableCollection<SdoNominalRecord> nominalRecords = this.NominalRecords;
            }
            else
            {
                PopulateNominalRecords();
            }
        }

        public void RefreshStockRecords(bool? specialCodesOverride = null)
        {
            lock (_stockRecordsLock)
            {
                // Unlike the other Refresh methods, this one always refills. It creates the
                // collection directly when missing so the special-codes override can be passed
                // through.
                if (this._stockRecords == null) _stockRecords = new ObservableCollection<SdoStockRecord>();
                PopulateStockRecords(specialCodesOverride);
            }
        }

        #endregion

        #region Cache Methods

        public SdoSalesRecord GetSalesRecordFromSage(string accountRef)
        {
            // Sets the key field and uses Find(false) on it. A match is read with the full
            // ReadFromSdo, not the light reader used by the cache.
            SalesRecord soSalesRecord = (SalesRecord) _oWs.CreateObject("SalesRecord");
            soSalesRecord.Fields.Item("ACCOUNT_REF").Value = accountRef;
            if (soSalesRecord.Find(false))
            {
                var sdoCust = new SdoSalesRecord();
                sdoCust.ReadFromSdo(soSalesRecord);
                return sdoCust;
            }
            return null;
        }

        public SdoSalesRecord GetSalesRecordFromCache(string accountRef)
        {
            SdoSalesRecord record = null;
            // Reading Instance.SalesRecords loads the cache first if it is empty. A record is
            // returned only when exactly one row matches; none or duplicates are logged and give
            // null.
            IEnumerable<SdoSalesRecord> q = from sr in Instance.SalesRecords where sr.AccountRef == accountRef select sr;
            int count = q.Count();
            if (count > 1) Logger.Warn("More than 1 record had AccountRef = " + accountRef);
            if (count == 0) Logger.Warn("Couldnt find customer with AccountRef=" + accountRef);
            if (count == 1) record = q.First();
            return record;
        }

        /// <summary>
        /// Keeps the cache in step with Sage for one account. A record missing in both gives null,
        /// a new Sage record is added, a record gone from Sage is removed from the cache and null
        /// is returned. A record present in both is replaced by the fresh Sage copy.
        /// </summary>
        public SdoSalesRecord UpdateSalesRecordFromSage(string accountRef)
        {
            SdoSalesRecord recordSage = GetSalesRecordFromSage(accountRef);
            SdoSalesRecord recordCache = GetSalesRecordFromCache(accountRef);
            if (recordSage == null && recordCache == null) return null;
            if (recordSage != null && recordCache == null)
            {
                _salesRecords.Add(recordSage);
                return recordSage;
            }
            if (recordSage == null)
            {
                _salesRecords.Remove(recordCache);
                return null;
            }
            _salesRecords.Remove(recordCache);
            _salesRecords.Add(recordSage);
            return recordSage;
        }

        public SdoStockRecord GetStockRecordFromCache(string stockCode)
        {
            SdoStockRecord record = null;
            // The same exactly-one rule as the sales lookup applies: null is returned for zero or
            // duplicate stock codes, and the stock cache loads on first use.
            IEnumerable<SdoStockRecord> q = from sr in Instance.StockRecords where sr.StockCode == stockCode select sr;
            int count = q.Count();
            if (count > 1) Logger.Warn("More than 1 record had StockCode = " + stockCode);
            if (count == 0) Logger.Warn("Couldnt find product with StockCode=" + stockCode);
            if (count == 1) record = q.First();
            return record;
        }

        public SdoNominalRecord GetNominalRecordFromCache(string nominalCode)
        {
            SdoNominalRecord record = null;
            // Nominal records are matched on their AccountRef field. Zero or several matches give
            // null.
            IEnumerable<SdoNominalRecord> q = from nr in Instance.NominalRecords where nr.AccountRef == nominalCode select nr;
            int count = q.Count();
            if (count > 1) Logger.Warn("More than 1 record had NominalCode = " + nominalCode);
            if (count == 0) Logger.Warn("Couldnt find product with NominalCode=" + nominalCode);
            if (count == 1) record = q.First();
            return record;
        }    

        public SdoBankRecord GetBankRecordFromCache(string bankCode)
        {
            SdoBankRecord record = null;
            // Bank records are matched on AccountRef, with the same exactly-one rule.
            IEnumerable<SdoBankRecord> q = from br in Instance.BankRecords where br.AccountRef == bankCode select br;
            int count = q.Count();
            if (count > 1) Logger.Warn("More than 1 record had Bank Code = " + bankCode);
            if (count == 0) Logger.Warn("Couldnt find product with Bank Code=" + bankCode);
            if (count == 1) record = q.First();
            return record;
        }

        public SdoCourierWWWData GetCourierRecordFromCache(string code)
        {
            SdoCourierWWWData record = null;
            // Couriers are matched by Name, not by a code field. Zero or several matches give
            // null.
            IEnumerable<SdoCourierWWWData> q = from tc in Instance.Couriers where tc.Name == code select tc;
            int count = q.Count();
            if (count > 1) Logger.Warn("More than 1 record had Courier Name = " + code);
            if (count == 0) Logger.Warn("Couldnt find Courier record with Name" + code);
            if (count == 1) record = q.First();
            return record;
        }

        public SdoTaxCode GetTaxCodeRecordFromCache(string code)
        {
            SdoTaxCode record = null;
            // Reading TaxCodes fills all 100 slots on first use. Matching is on Code, and only a
            // single match is returned.
            IEnumerable<SdoTaxCode> q = from tc in Instance.TaxCodes where tc.Code == code select tc;
            int count = q.Count();
            if (count > 1) Logger.Warn("More than 1 record had Tax ID = " + code);
            if (count == 0) Logger.Warn("Couldnt find TaxRecord with Tax ID=" + code);
            if (count == 1) record = q.First();
            return record;
        }

        #endregion

        /// <summary>
        /// Starts from LAST_INVOICE in control record 1 plus one and steps upward while an invoice
        /// with that number already exists. If LAST_INVOICE is 41 and invoices 42 and 43 exist, it
        /// tries 42, then 43, and returns 44. Nothing is reserved, so the number is only free at
        /// the moment of the check.
        /// </summary>
        public int GetNextInvoiceNumber()
        {
            // Get last invoice number
            var b = (ControlData) _oWs.CreateObject("ControlData");
            b.Read(1);
            var d = (InvoiceRecord) _oWs.CreateObject("InvoiceRecord");
            int invoiceNumber = (int) b.Fields.Item("LAST_INVOICE").Value + 1;
            d.Write("INVOICE_NUMBER", invoiceNumber);
            while (d.Find(false))
            {
                d.Write("INVOICE_NUMBER", invoiceNumber + 1);
                // Reading the number back after writing it keeps invoiceNumber equal to the value
                // the Find on the next pass will test.
                invoiceNumber = (int) d.Read("INVOICE_NUMBER");
            }
            b = null;
            d = null;
            return invoiceNumber;
        }

        public SdoInvoicePost GetNewInvoicePost()
        {
            // Each factory returns a new posting object bound to the shared workspace. It is only
            // usable while this session is connected.
            return new SdoInvoicePost(_oWs);
        }

        public SdoCreditPost GetNewCreditPost()
        {
            return new SdoCreditPost(_oWs);
        }

        public SdoSOPPost GetNewSopPost()
        {
            return new SdoSOPPost(_oWs);
        }

        public SdoProformaPost GetNewProformaPost()
        {
            return new SdoProformaPost(_oWs);
        }

        public SdoSOPQuotationPost GetNewSOPQuotationPost()
        {
            return new SdoSOPQuotationPost(_oWs);
        }

        public SdoProductQuotationPost GetNewProductQuotationPost()
        {
            return new SdoProductQuotationPost(_oWs);
        }

        /// <summary>
        /// Every call counts a reference. Only the first call creates the engine, adds the
        /// workspace and logs on, and later calls return straight away.
        /// </summary>
        private void Connect(string userName, SecureString password)
        {
            _refCount++;
            Logger.Trace("Connecting to SDO");
            if (_refCount > 1) return;
            CreateEngine();
            _oWs = (WorkSpace) _oSdo.Workspaces.Add(AppName);
            // If the engine reports it is unregistered, the user is asked before registration is
            // attempted. A failed registration returns without logging on, leaving Connected false
            // so GetInstance drops the instance.
            if (!_oSdo.IsRegistered)
            {
                Logger.Fatal("Sdo Is not registered");
                MessageBox.Show("Sage Data Objects are not registered. Press OK to attempt registration", "Sage login");
                if (!RegisterSDO())
                {
                    // Not successful
                    MessageBox.Show("Unable to register Sage Data Objects. Have the right serial and key been entered?",
                        "Sage login");
                    return;
                }
            }
            try
            {
                // The user is checked with IsValidUser before Connect, using the configured
                // company path and a station name of this machine's name plus "_RB". If the check
                // fails, Connected keeps its earlier value and the failure branch below reports
                // LastError.
                if (_oWs.IsValidUser(Settings.Default.SageCompanyPath, userName, Encryption.ToInsecureString(password),
                    SystemInformation.ComputerName + "_RB"))
                    Connected = _oWs.Connect(Settings.Default.SageCompanyPath, userName,
                        Encryption.ToInsecureString(password), SystemInformation.ComputerName + "_RB");
                if (Connected)
                {
                    NeedsDisconnect = true;
                    Logger.Info(userName + " logged on to Sdo");
                    _userName = userName;
                }
                else
                {
                    Logger.Info(userName + " failed login to Sdo." + _oSdo.LastError.Text);
                    MessageBox.Show("Sdo logon failed. " + _oSdo.LastError.Text, AppName, MessageBoxButton.OK);
                }
            }
            catch
            {
                Logger.Warn(userName + " failed Sdo login. " + _oSdo.LastError.Text);
                // Exceptions from the logon calls are not passed on. The engine's last error
                // chooses between a message for a logon name already in use and a general failure
                // message.
                switch (_oSdo.LastError.Code)
                {
                    case ErrorCode.sdoLogonNameInUse:
                        MessageBox.Show(userName + " login in use. Do you want to log this person off?",
                            "Login name in use", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                        break;
                    default:
                        MessageBox.Show("Sdo logon failed. " + _oSdo.LastError.Text, AppName, MessageBoxButton.OK);
                        break;
                }
            }
        }

        /// <summary>
        /// Decrements only when a logon succeeded. When the count reaches zero the shared workspace
        /// is disconnected and both static references are cleared.
        /// </summary>
        private void Disconnect()
        {
            if (NeedsDisconnect) _refCount--;
            if (_refCount == 0)
            {
                _oWs.Disconnect();
                _oWs = null;
                _oSdo = null;
            }
        }

        /// <summary>
        /// Builds the engine through COM rather than a managed constructor, so the installed engine
        /// chosen by the ProgID in settings is used.
        /// </summary>
        private void CreateEngine()
        {
            Guid progId;
            string progIdString = Settings.Default.SageProgID;
            CLSIDFromProgID(progIdString, out progId);
            Guid uuid = new Guid("DE4DA901-EEF8-11D0-9E5F-008048AADD4E");
            object rReturnedComObject;
            // Context 1 requests an in-process server. If the returned object does not implement
            // ISDOEngine, the cast leaves _oSdo null.
            uint retVal = CoCreateInstance(ref progId, null, 1, ref uuid, out rReturnedComObject);
            _oSdo = rReturnedComObject as ISDOEngine;
        }

        /// <summary>
        /// Registers both DLLs from the system directory silently with regsvr32, then registers the
        /// engine with the serial number and activation key. The result is whatever the engine's
        /// Register call returns.
        /// </summary>
        private bool Register(string serno, string actky, string dll1Name, string dll2Name)
        {
            shell("regsvr32", "\"" + Environment.SystemDirectory + "\\" + dll1Name + "\" /s");
            shell("regsvr32", "\"" + Environment.SystemDirectory + "\\" + dll2Name + "\" /s");
            return _oSdo.Register(serno, actky, AppName, "TalteVio", 13);
        }

        /// <summary>
        /// Runs the program hidden, without the shell, and reads its standard output to the end.
        /// That read blocks until the process closes its output.
        /// </summary>
        private bool shell(string fileName, string arguments)
        {
            var processInfo = new ProcessStartInfo(fileName, arguments)
                              {
                                  RedirectStandardOutput = true,
                                  UseShellExecute = false,
                                  CreateNoWindow = true
                              };
            var process = new Process {StartInfo = processInfo};
            process.Start();
            string cmdOut = process.StandardOutput.ReadToEnd();
            return true;
        }

        /// <summary>
        /// using data from settings.settings, ensure Sdo registration.
        /// </summary>     
        /// <returns>True or False</returns>
        private bool RegisterSDO()
        {
            // The engine DLL name is built from the first two characters of the configured
            // version: a setting of "24.0" gives "sg50sdoengine240.dll". A setting shorter than
            // two characters makes Substring throw.
            string dll1 = "sg50sdoengine" + Settings.Default.SageVersion.Substring(0, 2) + "0.dll";
            return Register(Settings.Default.SageSDOSerialNo, Settings.Default.SageSDOActKey, dll1, "Sgregister.dll");
        }

        private void CreateVersionAdditions()
        {
            // Extra sales record fields are registered only for major versions above 18.
            if (Version > 18)
                SdoSalesRecord.AddAdditionalFields();
        }

        /// <summary>
        /// Reads the COMPANY file in the given folder, where each line is a company folder path. A
        /// missing file gives an empty list; each folder with ACCDATA\setup.dta gives one entry.
        /// </summary>
        public static List<CompanyFileInfo> GetCompanyNames(string copath)
        {
            string comFile = copath + "\\COMPANY";
            StreamReader sr;
            var ret = new List<CompanyFileInfo>();
            try
            {
                sr = new StreamReader(comFile);
            }
            catch (Exception ex)
            {
                Logger.InfoException("Error in GetCompanyNames whilst opening COMPANY file", ex);
                return ret;
            }
            while (sr.Peek() != -1)
            {
                string compath = sr.ReadLine();
                if (File.Exists(compath + "\\ACCDATA\\setup.dta"))
                {
                    try
                    {
                        var c = new CompanyFileInfo();
                        StreamReader coSR = new StreamReader(compath + "\\ACCDATA\\setup.dta", Encoding.ASCII);
                        string cRead = coSR.ReadLine();
                        // The name is taken from characters 3 to 62 of setup.dta's first line,
                        // read as ASCII, then cleaned. A shorter line throws, and the catch below
                        // skips that company.
                        c.Name = CleanInput(cRead.Substring(3, 60));
                        c.Path = compath + "\\ACCDATA";
                        coSR.Close();
                        // get version number from floppy number(reclen) & last record written(recmax) from setup.dta
                        var recLen = new byte[2];
                        FileStream s = File.Open(compath + "\\ACCDATA\\setup.dta", FileMode.Open);
                        s.Read(recLen, 0, 2);
                        s.Close();
                        // The version is the first two bytes of setup.dta joined with a dot. Bytes
                        // 24 and 1 give "24.1".
                        c.Version = recLen[0] + "." + recLen[1];
                        ret.Add(c);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one company is logged and that company skipped, so the
                        // remaining lines are still read.
                        Logger.InfoException("Error in GetCompanyNames whilst getting company info", ex);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Removes every character except word characters, whitespace, '.', '@', '&amp;' and '-'.
        /// "Acme (UK) Ltd" becomes "Acme UK Ltd". Any exception from Replace returns the input
        /// unchanged.
        /// </summary>
        private static string CleanInput(string strIn)
        {
            // Replace invalid characters with empty strings.
            try
            {
                return Regex.Replace(strIn, @"[^\w\s\.@\&-]",
                    "",
                    RegexOptions.None);
            }
            catch (Exception)
            {
                return strIn;
            }
        }

        /// <summary>
        /// Scans the subfolders of copath directly instead of reading a COMPANY list. Each
        /// qualifying folder with ACCDATA\setup.dta gives one entry, built the same way as in
        /// GetCompanyNames.
        /// </summary>
        public static List<CompanyFileInfo> GetCompanyName(string copath)
        {
            var ret = new List<CompanyFileInfo>();
            DirectoryInfo di;
            DirectoryInfo[] diArray;
            try
            {
                di = new DirectoryInfo(copath);
                diArray = di.GetDirectories();
            }
            catch (Exception ex)
            {
                Logger.InfoException("Error in GetCompanyName whilst reading directory info", ex);
                return ret;
            }
            foreach (DirectoryInfo d in diArray)
            {
                // A folder qualifies when its name has at most seven characters, or when its first
                // seven characters equal "company" ignoring case. "COMPANY.001" and "Data" pass,
                // but "archives_old" does not.
                if (d.Name.Length <= 7 || string.Compare(d.Name.Substring(0, 7), "company",
                    StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (File.Exists(d.FullName + "\\ACCDATA\\setup.dta"))
                    {
                        try
                        {
                            var c = new CompanyFileInfo();
                            StreamReader coSR = new StreamReader(d.FullName + "\\ACCDATA\\setup.dta");
                            string cRead = coSR.ReadLine();
                            // Here the name starts at character 2, is read with the default
                            // encoding and is only trimmed, not cleaned.
                            c.Name = cRead.Substring(2, 60).Trim();
                            c.Path = d.FullName + "\\ACCDATA";
                            coSR.Close();
                            // get version number from floppy number(reclen) & last record written(recmax) from setup.dta
                            var recLen = new byte[2];
                            FileStream s = File.Open(d.FullName + "\\ACCDATA\\setup.dta", FileMode.Open);
                            s.Read(recLen, 0, 2);
                            s.Close();
                            c.Version = recLen[0] + "." + recLen[1];
                            ret.Add(c);
                        }
                        catch (Exception ex)
                        {
                            Logger.InfoException("Error in GetCompanyName whilst getting company info", ex);
                        }
                    }
                }
            }
            return ret;
        }

        public static string GetDefaultSagePath()
        {
            string path;
            // Windows major version 6 or later uses the ProgramData location; older systems use
            // the All Users application data folder.
            if (Environment.OSVersion.Version.Major >= 6)
                path = "C:\\programdata\\sage\\accounts";
            else
                path = "C:\\documents and settings\\all users\\application data\\sage\\accounts";
            try
            {
                var di = new DirectoryInfo(path);
                DirectoryInfo[] diArray = di.GetDirectories();
                string version = "";
                foreach (DirectoryInfo d in diArray)
                {
                    // Picks the subfolder whose name sorts highest by ordinal comparison, ignoring
                    // "logs". The comparison is character by character, so "9" beats "30". With no
                    // subfolders the result ends in a bare backslash, and on an error the base
                    // path is returned unchanged.
                    if (d.Name != "logs")
                        if (string.Compare(d.Name, version, StringComparison.Ordinal) > 0) version = d.Name;
                }
                path = path + "\\" + version;
            }
            catch (Exception ex)
            {
                Logger.InfoException("Error in GetDefaultSagePath whilst getting most recent version", ex);
            }
            return path;
        }

        /// <summary>
        /// Holds the task started by PopulateDataInBackground, so callers can wait on it. It is
        /// null until that method runs.
        /// </summary>
        public Task[] Tasks { get; private set; }

        public void PopulateDataInBackground()
        {
            Tasks = new Task[1];
            // PopulateCache runs on a thread-pool task. The lazy getters' locks keep it from
            // filling a collection at the same time as a UI read.
            Tasks[0] = Task.Factory.StartNew(PopulateCache);
        }

        /// <summary>
        /// Loads the customer, stock, nominal, department and bank caches in that order by reading
        /// each lazy property, updating the progress report before each step. Collections already
        /// loaded are not reloaded.
        /// </summary>
        public void PopulateCache()
        {
            IProgressReporter progress = ViewController.StartProgressReport("Populate data", "Starting process");
            progress.Max = 8;
            Debug.WriteLine(@"BACKGROUND DATA LOAD STARTED " + System.DateTime.Now);
            progress.Progress = 0;
            progress.ProgressText = "Loading Data";
            // SALES RECORD CACHE
            progress.Progress += 1;
            progress.ProgressText = "Customers";
            var sr = SalesRecords;
            // STOCK CACHE
            progress.Progress += 1;
            progress.ProgressText = "Products";
            var skr = this.StockRecords;
            // NOMINAL RECORD CACHE
            progress.Progress += 1;
            progress.ProgressText = "Nominal";
            var naR = this.NominalRecords;
            // DEPARTMENTS
            progress.Progress += 1;
            progress.ProgressText = "Departments";
            var dep = this.Departments;
            progress.Progress += 1;
            progress.ProgressText = "Banks";
            var bnk = this.BankRecords;
            progress.Progress += 1;
            progress.ProgressText = "Completed";
            // Pumps pending Windows messages before the progress window is closed.
            Application.DoEvents();
            progress.Close();
            Debug.WriteLine(@"BACKGROUND DATA LOAD FINISHED " + System.DateTime.Now);
        }

        /// <summary>
        /// The Populate methods share one shape: create the recordset object, clear the target
        /// collection, move to the first row, and copy rows with a do-while until MoveNext returns
        /// false. They rely on the caller having created the collection.
        /// </summary>
        private void PopulateSalesRecords()
        {
            var soSalesRecord = (SalesRecord) _oWs.CreateObject("SALESRECORD"); // IRecordset only
            _salesRecords.Clear();
            soSalesRecord.MoveFirst();
            do
            {
                var sdoCust = new SdoSalesRecord();
                sdoCust.ReadFromSdoLight(soSalesRecord);
                _salesRecords.Add(sdoCust);
            } while (soSalesRecord.MoveNext());
        }

        private void PopulateAccountStatuses()
        {
            var soAccountStatus = (AccountStatusData) _oWs.CreateObject("AccountStatusData"); // IRecordset only
            _accountStatuses.Clear();
            soAccountStatus.MoveFirst();
            do
            {
                var sdoAccStatus = new SdoAccountStatusData();
                sdoAccStatus.ReadFromSdo(soAccountStatus);
                // Only add good entries
                if (sdoAccStatus.Status.Length != 0)
                {
                    _accountStatuses.Add(sdoAccStatus);
                }
            } while (soAccountStatus.MoveNext());
            soAccountStatus.Close();
        }

        private void PopulateCouriers()
        {
            var soCourier = (CourierWWWData) _oWs.CreateObject("CourierWWWData"); // IRecordset only
            _couriers.Clear();
            soCourier.MoveFirst();
            do
            {
                var sdoCourier = new SdoCourierWWWData();
                sdoCourier.ReadFromSdo(soCourier);
                // Only add good entries
                if (sdoCourier.Name.Length != 0)
                {
                    _couriers.Add(sdoCourier);
                }
            } while (soCourier.MoveNext());
            soCourier.Close();
        }

        private void PopulateCurrencies()
        {
            var soCur = (CurrencyData) _oWs.CreateObject("CurrencyData"); // IRecordset only
            _currencies.Clear();
            soCur.MoveFirst();
            do
            {
                var sdoCur = new SdoCurrencyData();
                sdoCur.ReadFromSdo(soCur);
                _currencies.Add(sdoCur);
            } while (soCur.MoveNext());
            soCur.Close();
        }

        private void PopulateCountryCodes()
        {
            var soCountry = (CountryCodeData) _oWs.CreateObject("CountryCodeData"); // IRecordset only
            _countryCodes.Clear();
            soCountry.MoveFirst();
            do
            {
                var sdoCountry = new SdoCountryCodeData();
                sdoCountry.ReadFromSdo(soCountry);
                _countryCodes.Add(sdoCountry);
            } while (soCountry.MoveNext());
            soCountry.Close();
        }

        private void PopulateDepartments()
        {
            var soDepts = (DepartmentData) _oWs.CreateObject("DepartmentData"); // IRecordset only
            _departments.Clear();
            soDepts.MoveFirst();
            do
            {
                var sdoDept = new SdoDepartmentData();
                sdoDept.ReadFromSdo(soDepts);
                _departments.Add(sdoDept);
            } while (soDepts.MoveNext());
            soDepts.Close();
        }

        private void PopulateNominalRecords()
        {
            var soNomRec = (NominalRecord) _oWs.CreateObject("NominalRecord");
            _nominalRecords.Clear();
            soNomRec.MoveFirst();
            do
            {
                var sdoNr = new SdoNominalRecord();
                sdoNr.ReadFromSdo(soNomRec);
                _nominalRecords.Add(sdoNr);
            } while (soNomRec.MoveNext());
        }

        private void PopulateBankRecords()
        {
            var soBankRecord = (BankRecord) _oWs.CreateObject("BankRecord");
            _bankRecords.Clear();
            soBankRecord.MoveFirst();
            do
            {
                var sdoBr = new SdoBankRecord();
                sdoBr.ReadFromSdo(soBankRecord);
                _bankRecords.Add(sdoBr);
            } while (soBankRecord.MoveNext());
        }

        private void PopulateStockRecords(bool? specialCodesOverride = null)
        {
            var soStockRecord = (StockRecord) _oWs.CreateObject("StockRecord");
            _stockRecords.Clear();
            // Populate special records if need be
            if (specialCodesOverride ?? SetupData.InvShowSpecialCodes == 1)
            {
                // The special codes M, S1, S2 and S3 are added before the real stock rows, so they
                // always head the list when shown.
                _stockRecords.Add(new SdoStockRecord
                                {
                                    StockCode = "M",
                                    Description = "Message line",
                                    ItemType = 1
                                });
                _stockRecords.Add(new SdoStockRecord
                                {
                                    StockCode = "S1",
                                    Description = "Special Product Item, Tax chargeable",
                                    ItemType = 1,
                                    TaxCode = 1
                                });
                _stockRecords.Add(new SdoStockRecord
                                {
                                    StockCode = "S2",
                                    Description = "Special Product Item, Tax zero rated",
                                    ItemType = 1,
                                    TaxCode = 0
                                });
                _stockRecords.Add(new SdoStockRecord
                                {
                                    StockCode = "S3",
                                    Description = "Special Service Item, Tax chargeable",
                                    ItemType = 2,
                                    TaxCode = 1
                                });
            }
            soStockRecord.MoveFirst();
            do
            {
                var sdoSr = new SdoStockRecord();
                sdoSr.ReadFromSdo(soStockRecord);
                _stockRecords.Add(sdoSr);
            } while (soStockRecord.MoveNext());
        }

        private void PopulatePriceLists()
        {
            var soPriceListRecord = (PriceListRecord) _oWs.CreateObject("PriceListRecord");
            _priceLists.Clear();
            soPriceListRecord.MoveFirst();
            do
            {
                var sdoPr = new SdoPriceListRecord();
                sdoPr.ReadFromSdo(soPriceListRecord);
                _priceLists.Add(sdoPr);
            } while (soPriceListRecord.MoveNext());
        }

        private void PopulateProjects()
        {
            var soProj = (Project) _oWs.CreateProject();
            var projects = (Projects) _oWs.CreateProjects();
            // Loop through projects, i.e. objects
            _projects.Clear();
            // Loads projects by index from 1 to Count inclusive, using one project loader object.
            // A Count of 3 loads indexes 1, 2 and 3, and each SdoProject is read from the loader
            // right after its load.
            for (int i = projects.Count + 1, k = 1; k < i; k++)
            {
                object index = k;
                soProj.Load(ref index);
                var project = new SdoProject();
                project.ReadFromSdo(soProj);
                _projects.Add(project);
            }
        }

        private void PopulateTaxCodes()
        {
            var tax = (ControlData) _oWs.CreateObject("ControlData");
            _taxCodes.Clear();
            tax.Read(1);
            // Reads 100 tax slots, numbered 0 to 99, from control record 1. Every slot is added,
            // and each tax code is given this session.
            for (short t = 0; t < 100; t++)
            {
                var sdoTax = new SdoTaxCode(this);
                sdoTax.ReadFromSdo(tax, t);
                _taxCodes.Add(sdoTax);
            }
            tax.Close();
        }

        private void PopulateSageSetupData()
        {
            // Setup data is read from record 1, and a new SdoSetupData replaces the cached one on
            // every call.
            var soSetup = (SetupData) _oWs.CreateObject("SetupData");
            soSetup.Read(1);
            _setupData = new SdoSetupData();
            _setupData.ReadFromSdo(soSetup);
            soSetup.Close();
        }

        public void Dispose()
        {
            // Only a session that logged on releases a reference; a failed instance leaves the
            // count alone here.
            if (NeedsDisconnect) Disconnect();
        }

        ~Sdo()
        {
            // The finalizer only logs a warning when the shared engine is still referenced; it
            // releases nothing.
            if (_oSdo != null) Logger.Warn("Sdo closed without full disconnect. Check dispose methods have been called");
        }
    }
}
