/*
 * Checks how company folders, tax codes and customer search fields are read from the accounts data
 * engine. The company tests write a COMPANY file and setup.dta files into a random temporary
 * folder. The tax-code test stands in for the engine's control record with small classes that keep
 * field values in a dictionary and throw once the record is closed.
 */
using System;
using System.Collections.Generic;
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
            // A major of 26 and a minor of 1 become the characters at offsets 0 and 1, and the
            // test expects them back as the version "26.1".
            var line = new StringBuilder().Append((char)major).Append((char)minor).Append('x').Append(name.PadRight(60)).Append("\r\nrest").ToString();
            File.WriteAllText(Path.Combine(folder, "ACCDATA", "setup.dta"), line, Encoding.ASCII);
        }

        [Fact]
        public void CompanyNamesComeFromTheFoldersTheCompanyFileListsThatHoldAccountsData()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string acme = Path.Combine(root, "ACME");
            // The '*' in the name is expected to be gone from the company name, and Trim is needed
            // because the name was padded to 60 characters.
            WriteCompany(acme, "Acme & Sons* Ltd", 26, 1);
            Directory.CreateDirectory(Path.Combine(root, "EMPTY"));
            // The COMPANY file lists two folders, but EMPTY has no ACCDATA\setup.dta, so only ACME
            // is expected back.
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
            // The generated resource properties are static and not public, hence the binding
            // flags; the value of each one must be the name of a property on SdoSalesRecord.
            var fields = typeof(SOLVOVIO.Properties.Resources).GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Where(p => p.Name.StartsWith("Customer_Search_Field_") && p.Name != "Customer_Search_Field_None").ToList();

            // The count of 17 fails the test as soon as a search field is added or removed, so
            // this number must change with the resources.
            Assert.Equal(17, fields.Count);
            Assert.All(fields, p => Assert.NotNull(typeof(SdoSalesRecord).GetProperty((string)p.GetValue(null, null))));
        }

        /// <summary>
        /// The engine's control record: its tax table's fields by name, unreadable once closed.
        /// </summary>
        sealed class ControlRecord : SdoEng.ControlData
        {
            public readonly TableFields Table = new TableFields();

            public SdoEng.Fields Fields { get { return Table; } }
            public bool Read(int RecordNumber) { return true; }
            /// <summary>
            /// Closing marks the table, so any later field read throws; a tax code that closed the
            /// shared record would break the reads of the codes after it.
            /// </summary>
            public void Close() { Table.Closed = true; }
        }

        sealed class TableFields : SdoEng.Fields
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public bool Closed;

            /// <summary>
            /// Both Item overloads and the indexer end in the same lookup, so the closed check
            /// holds on every path.
            /// </summary>
            public SdoEng.Field Item(object Index) { return Item(ref Index); }
            public SdoEng.Field Item(ref object Index)
            {
                if (Closed) throw new InvalidOperationException("The control record is closed");
                return new FieldValue { Value = Values[(string)Index] };
            }
            [System.Runtime.CompilerServices.IndexerName("Fields")]
            public SdoEng.Field this[object Index] { get { return Item(ref Index); } }
        }

        sealed class FieldValue : SdoEng.Field
        {
            public dynamic Value { get; set; }
        }

        [Fact]
        public void EveryTaxCodeIsReadFromTheOneControlRecordInTurn()
        {
            var control = new ControlRecord();
            for (int t = 0; t < 3; t++)
            {
                // INUSE is stored as an sbyte, 1 for T0 and T1 and 0 for T2, which is not in use.
                control.Table.Values["T" + t + "_INUSE"] = (sbyte)(t == 2 ? 0 : 1);
                control.Table.Values["T" + t + "_DESCRIPTION"] = "Rate " + t;
                // Rates come out as 0, 10 and 20.
                control.Table.Values["T" + t + "_RATE"] = t * 10.0;
            }

            var codes = Enumerable.Range(0, 3).Select(t =>
            {
                var code = new SdoTaxCode(null);
                // The same control record is handed to all three tax codes in turn.
                code.ReadFromSdo(control, (short)t);
                return code;
            }).ToList();

            Assert.Equal(new[] { "T0", "T1", "T2" }, codes.Select(c => c.Code));
            // T2 is stored with a rate of 20 but is expected to read 0, because it is not in use.
            Assert.Equal(new[] { 0.0, 10.0, 0.0 }, codes.Select(c => c.Rate));
            Assert.Equal("Rate 1", codes[1].Description);
            Assert.False(codes[2].InUse);
        }

        [Fact]
        public void AFolderWithoutACompanyFileListsNoCompanies()
        {
            // The random folder is never created, so it has no COMPANY file and the list comes
            // back empty instead of an error being raised.
            Assert.Empty(Sdo.GetCompanyNames(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
        }
    }
}
