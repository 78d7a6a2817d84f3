using System.Windows;
using Microsoft.Reporting.WinForms;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Shows one of the program's embedded reports with the rows handed to it.
    /// </summary>
    public partial class ReportViewer : Window
    {
        public ReportViewer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The data set name must be the one the report declares, or the report shows no rows.
        /// </summary>
        public void PrepareReport(object data, string reportName, string dataSetName)
        {
            reportViewer.LocalReport.ReportEmbeddedResource = reportName;
            reportViewer.LocalReport.DataSources.Add(new ReportDataSource(dataSetName, data));
            reportViewer.RefreshReport();
        }

        public void PrepareReportWithSubReport(object data, string reportName, string dataSetName, object subReportData, string subDataSetName)
        {
            reportViewer.LocalReport.SubreportProcessing += (sender, e) => e.DataSources.Add(new ReportDataSource(subDataSetName, subReportData));
            PrepareReport(data, reportName, dataSetName);
        }
    }
}
