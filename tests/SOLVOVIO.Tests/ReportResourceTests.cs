/*
 * Checks each report definition the program loads against the name of the data set its caller
 * hands over.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SOLVOVIO.Model;
using Xunit;

namespace SOLVOVIO.Tests
{
    public class ReportResourceTests
    {
        /// <summary>
        /// Each report the code names, with the data set name its caller hands over.
        /// </summary>
        static readonly string[][] Reports =
        {
            new[] { "TemplateDetailsReport", "TemplateReport" }, new[] { "TemplateSummaryReport", "TemplateReport" },
            new[] { "POReport", "POReport" }, new[] { "AuditTrailReport", "AuditTrailReport" },
            new[] { "ForecastValuesReport", "InvoiceReport" }, new[] { "ForecastByPaymentReport", "InvoiceReport" },
            new[] { "ForecastDetailByPaymentandTemplateReport", "InvoiceReport" }, new[] { "ForecastDetailByPaymentandFrequencyReport", "InvoiceReport" },
            new[] { "ForecastByFrequencyReport", "InvoiceReport" }, new[] { "ForecastByFrequencyWithPieReport", "InvoiceReport" },
            new[] { "ForecastDetailReport", "InvoiceReport" },
            new[] { "YearByYearComparisonReportInvoiceValue", "ComparisonReport" }, new[] { "YearByYearComparisonReportInvoiceDate", "ComparisonReport" },
            new[] { "YearByYearExceptionReportInvoiceValue", "ComparisonReport" }, new[] { "YearByYearExceptionReportInvoiceDate", "ComparisonReport" },
            new[] { "DeferredIncomeReport", "DeferredIncomeReport" }, new[] { "DeferredIncomeReportSummary", "DeferredIncomeReport" },
            new[] { "DeferredIncomeReportSummary24Months", "DeferredIncomeReport" },
            new[] { "TemplateModulesReport", "KSReport" }, new[] { "TemplateUnitsReport", "KSReport" },
            new[] { "PostingErrorsReport", "PostingErrors" }, new[] { "PostingReport", "PostToSageData" },
            new[] { "PrePostToSageReport", "PrePostToSageData" }, new[] { "PrePostToSageReportElberix", "PrePostToSageData" },
            new[] { "PriceUpdatesReport", "PriceUpdatesReport" }
        };

        [Fact]
        public void EveryReportIsEmbeddedAndDeclaresTheDataSetItsCallerPasses()
        {
            // The reports are embedded in the same assembly as the context, so that type's
            // assembly is the one searched.
            var assembly = typeof(RepeatBillingDB).Assembly;
            foreach (var report in Reports)
            {
                // The resource name is built from the report name, e.g.
                // "SOLVOVIO.Reports.POReport.rdlc"; the stream is null when no resource has that
                // name.
                using (Stream stream = assembly.GetManifestResourceStream("SOLVOVIO.Reports." + report[0] + ".rdlc"))
                {
                    Assert.True(stream != null, report[0] + " is not embedded");
                    // Elements are looked up only in the 2008/01 RDL namespace, so a report saved
                    // under another schema would show no data sets and fail the check below.
                    XNamespace rdl = "http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition";
                    var doc = XDocument.Load(stream);
                    var dataSets = doc.Descendants(rdl + "DataSet").Select(ds => (string)ds.Attribute("Name")).ToList();
                    // The report must declare exactly one data set, and it must carry the name the
                    // caller passes.
                    Assert.Equal(new[] { report[1] }, dataSets);
                    // Every table must bind to that same data set; a report with no table passes
                    // this check.
                    Assert.All(doc.Descendants(rdl + "Tablix"), t => Assert.Equal(report[1], (string)t.Element(rdl + "DataSetName")));
                }
            }
        }
    }
}
