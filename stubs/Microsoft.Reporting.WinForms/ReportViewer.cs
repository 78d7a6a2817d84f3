// Stand-in for the report renderer's WinForms viewer: it holds the report name and the data
// handed to it, and renders nothing. The renderer is not rebuilt here.
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : Control
    {
        public ReportViewer()
        {
            LocalReport = new LocalReport();
        }

        public LocalReport LocalReport { get; private set; }

        /// <summary>
        /// Renders nothing, so it raises nothing either.
        /// </summary>
        public void RefreshReport()
        {
        }
    }

    public class LocalReport
    {
        public LocalReport()
        {
            DataSources = new ReportDataSourceCollection();
        }

        public string ReportEmbeddedResource { get; set; }

        public ReportDataSourceCollection DataSources { get; private set; }

        /// <summary>
        /// Raised by a renderer for each sub-report, to be given its data; this one renders none.
        /// </summary>
        public event SubreportProcessingEventHandler SubreportProcessing
        {
            add { }
            remove { }
        }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class SubreportProcessingEventArgs
    {
        public SubreportProcessingEventArgs()
        {
            DataSources = new ReportDataSourceCollection();
        }

        public ReportDataSourceCollection DataSources { get; private set; }
    }
}
