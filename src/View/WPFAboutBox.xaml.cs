using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;
using System.IO;
using System.Reflection;
using System.Xml;

namespace SOLVOVIO.View
{
    public partial class WPFAboutBox : Window
    {
        #region Constants

        private const string propertyNameTitle = "Title";
        private const string propertyNameDescription = "Description";
        private const string propertyNameProduct = "Product";
        private const string propertyNameCopyright = "Copyright";
        private const string propertyNameCompany = "Company";

        private const string xPathRoot = "ApplicationInfo/";
        private const string xPathTitle = "ApplicationInfo/Title";
        private const string xPathVersion = "ApplicationInfo/Version";
        private const string xPathDescription = "ApplicationInfo/Description";

        private const string xPathProduct = "ApplicationInfo/Product";
        private const string xPathCopyright = "ApplicationInfo/Copyright";
        private const string xPathCompany = "ApplicationInfo/Company";

        private const string xPathLink = "ApplicationInfo/Link";
        private const string xPathLinkUri = "ApplicationInfo/Link/@Uri";
        #endregion Constants

        // This xmlDoc holds the application info that should be displayed in the 
        // dialog. The xml content is contained within the resource dictionary.
        // Once the xml doc is created it is cached to improve response performance
        private XmlDocument xmlDoc = null;

        /// <summary>
        /// Protected, so outside code must use the overload that sets an owner window.
        /// </summary>
        protected WPFAboutBox()
        {
            this.InitializeComponent();
        }

        public WPFAboutBox(Window parent) : this()
        {
            this.Owner = parent;
        }

        /// <summary>
        /// Only non-empty URIs are launched and marked handled; anything else is left to the
        /// default link handling.
        /// </summary>
        void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.OriginalString))
            {
                // Obtain the absolute URI path
                string argument = e.Uri.AbsoluteUri;
                // Launch the hyperlink in a browser
                Process.Start(new ProcessStartInfo(argument));
                // Mark the event as handled, so TextBox's native Link Event Handler
                // will not be fired.
                e.Handled = true;
            }
        }

        #region Public Properties

        public string ProductTitle
        {
            get
            {
                // Lookup order: the assembly attribute first, then the XML resource, then the
                // assembly file name.
                string strOut = this.CalculatePropertyValue<System.Reflection.AssemblyTitleAttribute>(propertyNameTitle, xPathTitle);
                // If the title is empty, set the title to the assembly name
                if (string.IsNullOrEmpty(strOut))
                {
                    strOut = System.IO.Path.GetFileNameWithoutExtension(
                        System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                }
                return strOut;
            }
        }

        public string Version
        {
            get
            {
                string strOut = string.Empty;
                // The XML version is read only when the assembly name carries no version.
                System.Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                if (v != null)
                {
                    strOut = v.ToString();
                }
                else
                {
                    strOut = this.GetLogicalResourceString(xPathVersion);
                }
                return strOut;
            }
        }

        public string Description
        {
            get
            {
                string strOut;
                System.Diagnostics.FileVersionInfo myFileVersionInfo;
                //Get assembly info from executable file 
                myFileVersionInfo =
                    System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                strOut = this.CalculatePropertyValue<System.Reflection.AssemblyDescriptionAttribute>(
                    propertyNameDescription, xPathDescription);
                strOut += "\r\nFile Version:";
                strOut += myFileVersionInfo.FileVersion.ToString();
                return strOut;
            }
        }

        public string Product
        {
            get
            {
                return this.CalculatePropertyValue<System.Reflection.AssemblyProductAttribute>(
                    propertyNameProduct, xPathProduct);
            }
        }
        public string Copyright
        {
            get
            {
                return this.CalculatePropertyValue<System.Reflection.AssemblyCopyrightAttribute>(
                    propertyNameCopyright, xPathCopyright);
            }
        }
        public string Company
        {
            get
            {
                return this.CalculatePropertyValue<System.Reflection.AssemblyCompanyAttribute>(
                    propertyNameCompany, xPathCompany);
            }
        }
        public string LinkText
        {
            get
            {
                // LinkText is the element's text, while LinkUri selects the Uri attribute through
                // "@Uri". GetLogicalResourceString reads that attribute's Value.
                return this.GetLogicalResourceString(xPathLink);
            }
        }
        public string LinkUri
        {
            get
            {
                return this.GetLogicalResourceString(xPathLinkUri);
            }
        }

        #endregion Public Properties

        #region Private Methods
        // Calculate the property based on the logic used in AssemblyInfo.cs,
        // if the property and is not defined use the GetLogicalResourceString 
        // to read the approprite attribute of the data collection element.
        private string CalculatePropertyValue<T>(string propertyName, string xpathQuery)
        {
            string strOut = string.Empty;
            // Only the first attribute of type T is used.
            var itemAttributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);

            if (itemAttributes.Length > 0)
            {
                T titleAttribute = (T)itemAttributes[0];
                // If the attribute has the named property, use its value
                PropertyInfo pi = titleAttribute.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
                if (pi != null)
                {
                    strOut = pi.GetValue(itemAttributes[0], null) as string;
                }
            }
            // Falls back to the XML resource when no attribute or named property gave a non-empty
            // value.
            if (strOut == string.Empty)
            {
                strOut = this.GetLogicalResourceString(xpathQuery);
            }
            return strOut;
        }
        #endregion Private Methods

        #region Protected Methods

        /// <summary>
        /// Provides access to the xml content within the resource dictionary.
        /// This function demonstrates how access XAML content within the resource
        /// dictionary. To access the xml contained within the content, navigate
        /// the nodes in the xml document until to find the desired node or attribute.
        /// </summary>
        protected virtual XmlDocument ResourceXmlDocument
        {
            get
            {
                // Cached only once found. A failed lookup leaves the field null, so the next
                // access searches the resources again.
                if (this.xmlDoc == null)
                {
                    // TryFindResource returns null instead of throwing when the key is absent.
                    XmlDataProvider xdp = this.TryFindResource("aboutProvider") as XmlDataProvider;
                    if (xdp != null)
                    {
                        this.xmlDoc = xdp.Document;
                    }
                }
                return this.xmlDoc;
            }
        }
        /// <summary>
        /// This function retrieves the appropriate node/attribute from the xmldocument.
        /// </summary>
        /// <param name="xpathQuery">Path -like syntax to identify the attribute required.</param>
        /// <returns>The value contained within the matched node.</returns>
        protected virtual string GetLogicalResourceString(string xpathQuery)
        {
            // Always returns a string: empty when the document or node is missing.
            string strOut = string.Empty;
            XmlDocument document = this.ResourceXmlDocument;
            if (document != null)
            {
                System.Xml.XmlNode node = document.SelectSingleNode(xpathQuery);
                if (node != null)
                {
                    // An attribute node yields its Value. An element yields InnerText, which joins
                    // the text of all its descendants.
                    if (node is XmlAttribute)
                    {
                        strOut = node.Value;
                    }
                    else
                    {
                        strOut = node.InnerText;
                    }
                }
            }
            return strOut;
        }

        #endregion Protected Methods

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
