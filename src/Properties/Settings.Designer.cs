namespace SOLVOVIO.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.5.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
        }
        
        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }
        
        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Manager")]
        public string SageDefaultUserName {
            get {
                return ((string)(this["SageDefaultUserName"]));
            }
            set {
                this["SageDefaultUserName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SageDefaultPassword {
            get {
                return ((string)(this["SageDefaultPassword"]));
            }
            set {
                this["SageDefaultPassword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SageDataPath {
            get {
                return ((string)(this["SageDataPath"]));
            }
            set {
                this["SageDataPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SqlCompact")]
        public string RBDBType {
            get {
                return ((string)(this["RBDBType"]));
            }
            set {
                this["RBDBType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RBDBSqlCompactFilePath {
            get {
                return ((string)(this["RBDBSqlCompactFilePath"]));
            }
            set {
                this["RBDBSqlCompactFilePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RBDBSqlExpressServerName {
            get {
                return ((string)(this["RBDBSqlExpressServerName"]));
            }
            set {
                this["RBDBSqlExpressServerName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("RepeatBillingDB")]
        public string RBDBSqlExpressDBName {
            get {
                return ((string)(this["RBDBSqlExpressDBName"]));
            }
            set {
                this["RBDBSqlExpressDBName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RBDBSqlExpressUserName {
            get {
                return ((string)(this["RBDBSqlExpressUserName"]));
            }
            set {
                this["RBDBSqlExpressUserName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RBDBSqlExpressPassword {
            get {
                return ((string)(this["RBDBSqlExpressPassword"]));
            }
            set {
                this["RBDBSqlExpressPassword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SageRememberLoginDetails {
            get {
                return ((bool)(this["SageRememberLoginDetails"]));
            }
            set {
                this["SageRememberLoginDetails"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SageAutoLogin {
            get {
                return ((bool)(this["SageAutoLogin"]));
            }
            set {
                this["SageAutoLogin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SageCompanyPath {
            get {
                return ((string)(this["SageCompanyPath"]));
            }
            set {
                this["SageCompanyPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int IgnoreInvoiceLessThanDays {
            get {
                return ((int)(this["IgnoreInvoiceLessThanDays"]));
            }
            set {
                this["IgnoreInvoiceLessThanDays"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int IgnoreInvoiceGreaterThanDays {
            get {
                return ((int)(this["IgnoreInvoiceGreaterThanDays"]));
            }
            set {
                this["IgnoreInvoiceGreaterThanDays"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POWarningDays {
            get {
                return ((int)(this["POWarningDays"]));
            }
            set {
                this["POWarningDays"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultFrequency {
            get {
                return ((string)(this["DefaultFrequency"]));
            }
            set {
                this["DefaultFrequency"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DefaultInvoiceType {
            get {
                return ((string)(this["DefaultInvoiceType"]));
            }
            set {
                this["DefaultInvoiceType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DeaultBillingToSystemDate {
            get {
                return ((bool)(this["DeaultBillingToSystemDate"]));
            }
            set {
                this["DeaultBillingToSystemDate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("18")]
        public string SageVersion {
            get {
                return ((string)(this["SageVersion"]));
            }
            set {
                this["SageVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SDOEngine.19")]
        public string SageProgID {
            get {
                return ((string)(this["SageProgID"]));
            }
            set {
                this["SageProgID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_SDO_SERIAL_NO")]
        public string SageSDOSerialNo {
            get {
                return ((string)(this["SageSDOSerialNo"]));
            }
            set {
                this["SageSDOSerialNo"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_SDO_ACTIVATION_KEY")]
        public string SageSDOActKey {
            get {
                return ((string)(this["SageSDOActKey"]));
            }
            set {
                this["SageSDOActKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string QualaTixActivationKey {
            get {
                return ((string)(this["QualaTixActivationKey"]));
            }
            set {
                this["QualaTixActivationKey"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RBDBSqlExpressSqlAuth {
            get {
                return ((bool)(this["RBDBSqlExpressSqlAuth"]));
            }
            set {
                this["RBDBSqlExpressSqlAuth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ActivateQualatixButton {
            get {
                return ((bool)(this["ActivateQualatixButton"]));
            }
            set {
                this["ActivateQualatixButton"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Persist Security Info=False;Integrated Security=true;Initial Catalog=Qualatix" +
            ";server=.\\sqlexpress")]
        public string QualatixConnectionString {
            get {
                return ((string)(this["QualatixConnectionString"]));
            }
            set {
                this["QualatixConnectionString"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int POAlertMonths {
            get {
                return ((int)(this["POAlertMonths"]));
            }
            set {
                this["POAlertMonths"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DefaultInvoiceToSystemDate {
            get {
                return ((bool)(this["DefaultInvoiceToSystemDate"]));
            }
            set {
                this["DefaultInvoiceToSystemDate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.DateTime RB50SystemDate {
            get {
                return ((global::System.DateTime)(this["RB50SystemDate"]));
            }
            set {
                this["RB50SystemDate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SageQuotePostsTo {
            get {
                return ((string)(this["SageQuotePostsTo"]));
            }
            set {
                this["SageQuotePostsTo"] = value;
            }
        }
    }
}
