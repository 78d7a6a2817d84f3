namespace SOLVOVIO.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SOLVOVIO.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AuditTrailListViewModel_DisplayName {
            get {
                return ResourceManager.GetString("AuditTrailListViewModel_DisplayName", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap customer_32 {
            get {
                object obj = ResourceManager.GetObject("customer_32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string Customer_Search_Field_Account_Ref {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Account_Ref", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Address_1 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Address_1", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Address_2 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Address_2", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Address_3 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Address_3", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Address_4 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Address_4", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Address_5 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Address_5", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Analysis_1 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Analysis_1", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Analysis_2 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Analysis_2", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Analysis_3 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Analysis_3", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Contact_Name {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Contact_Name", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_E_Mail {
            get {
                return ResourceManager.GetString("Customer_Search_Field_E_Mail", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Fax {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Fax", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Name {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Name", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_None {
            get {
                return ResourceManager.GetString("Customer_Search_Field_None", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Status_Text {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Status_Text", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Telephone {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Telephone", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Telephone_2 {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Telephone_2", resourceCulture);
            }
        }
        
        internal static string Customer_Search_Field_Trade_Contact {
            get {
                return ResourceManager.GetString("Customer_Search_Field_Trade_Contact", resourceCulture);
            }
        }
        
        internal static string CustomerListViewModel_DisplayName {
            get {
                return ResourceManager.GetString("CustomerListViewModel_DisplayName", resourceCulture);
            }
        }
        
        internal static string InvoiceHistoryListViewModel_DisplayName {
            get {
                return ResourceManager.GetString("InvoiceHistoryListViewModel_DisplayName", resourceCulture);
            }
        }
        
        internal static string InvoiceListViewModel_DiaplyName {
            get {
                return ResourceManager.GetString("InvoiceListViewModel_DiaplyName", resourceCulture);
            }
        }
        
        internal static string InvoiceListViewModel_DisplayName {
            get {
                return ResourceManager.GetString("InvoiceListViewModel_DisplayName", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewAuditTrailList {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewAuditTrailList", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewCustomerList {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewCustomerList", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewInvoiceHistoryList {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewInvoiceHistoryList", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewInvoiceList {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewInvoiceList", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewModulesList {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewModulesList", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewPriceUpdateList {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewPriceUpdateList", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewPriceUpdatePercentageList {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewPriceUpdatePercentageList", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewReporting {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewReporting", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_Command_ViewTemplateList {
            get {
                return ResourceManager.GetString("MainWindowViewModel_Command_ViewTemplateList", resourceCulture);
            }
        }
        
        internal static string MainWindowViewModel_DisplayName {
            get {
                return ResourceManager.GetString("MainWindowViewModel_DisplayName", resourceCulture);
            }
        }
        
        internal static string ModuleListViewModel_DisplayName {
            get {
                return ResourceManager.GetString("ModuleListViewModel_DisplayName", resourceCulture);
            }
        }
        
        internal static string NominalCodeViewModel_DisplayName {
            get {
                return ResourceManager.GetString("NominalCodeViewModel_DisplayName", resourceCulture);
            }
        }
        
        internal static string PriceUpdatePercentageListViewModel_DisplayName {
            get {
                return ResourceManager.GetString("PriceUpdatePercentageListViewModel_DisplayName", resourceCulture);
            }
        }
        
        internal static string PriceUpdateTypes {
            get {
                return ResourceManager.GetString("PriceUpdateTypes", resourceCulture);
            }
        }
        
        internal static string SearchforSageFolderDlgTitle {
            get {
                return ResourceManager.GetString("SearchforSageFolderDlgTitle", resourceCulture);
            }
        }
        
        internal static string TemplatesListViewModel_DisplayName {
            get {
                return ResourceManager.GetString("TemplatesListViewModel_DisplayName", resourceCulture);
            }
        }
    }
}
