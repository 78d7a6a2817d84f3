using System.IO;
using System.Linq;
using System.Text;
using SOLVOVIO.Model;
using Xunit;

namespace SOLVOVIO.Tests
{
    public class SdoTests
    {
        /// <summary>
        /// A setup.dta whose first two bytes are the version and whose first line holds the
        /// company name from offset 3.
        /// </summary>
        static void WriteCompany(string folder, string name, byte major, byte minor)
        {
            Directory.CreateDirectory(Path.Combine(folder, "ACCDATA"));
            var line = new StringBuilder().Append((char)major).Append((char)minor).Append('x').Append(name.PadRight(60)).Append("\r\nrest").ToString();
            File.WriteAllText(Path.Combine(folder, "ACCDATA", "setup.dta"), line, Encoding.ASCII);
        }

        [Fact]
        public void CompanyNamesComeFromTheFoldersTheCompanyFileListsThatHoldAccountsData()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string acme = Path.Combine(root, "ACME");
            WriteCompany(acme, "Acme & Sons* Ltd", 26, 1);
            Directory.CreateDirectory(Path.Combine(root, "EMPTY"));
            File.WriteAllLines(Path.Combine(root, "COMPANY"), new[] { acme, Path.Combine(root, "EMPTY") });

            var companies = Sdo.GetCompanyNames(root);

            var company = Assert.Single(companies);
            Assert.Equal("Acme & Sons Ltd", company.Name.Trim());
            Assert.Equal("26.1", company.Version);
            Assert.Equal(acme + "\\ACCDATA", company.Path);
            Directory.Delete(root, true);
        }

        [Fact]
        public void EveryCustomerSearchFieldNamesACustomerProperty()
        {
            var fields = typeof(SOLVOVIO.Properties.Resources).GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Where(p => p.Name.StartsWith("Customer_Search_Field_") && p.Name != "Customer_Search_Field_None").ToList();

            Assert.Equal(17, fields.Count);
            Assert.All(fields, p => Assert.NotNull(typeof(SdoSalesRecord).GetProperty((string)p.GetValue(null, null))));
        }

        [Fact]
        public void AFolderWithoutACompanyFileListsNoCompanies()
        {
            Assert.Empty(Sdo.GetCompanyNames(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        }
    }
}
