/*
 * Checks how a pending invoice is built from a repeat-billing template and how it is later flagged
 * as posted. Each test builds a fresh template and an in-memory TestDb, then calls
 * InvoiceViewModel.CreateNew. That call copies the template's header and lines, replaces the tags
 * in the descriptions and adds the invoice to the context's PostedInvoiceMsts set. FlagAsPosted
 * finds the invoice again through that set by its posting number, so a test must set Post_Number
 * to the number it passes.
 */
using System;
using System.Linq;
using SOLVOVIO.Model;
using SOLVOVIO.ViewModel;
using Xunit;

namespace SOLVOVIO.Tests
{
    public class InvoiceTests
    {
        /// <summary>
        /// The lines are added with item number 2 first, so the order checked later shows that the
        /// invoice sorts its lines by ITEM_NUMBER. Held and Timestamp are set so that the tests can
        /// show the invoice does not take them over.
        /// </summary>
        static TemplateMst Template()
        {
            var template = new TemplateMst
            {
                TempNumber = 7, TempName = "Support", AccountID = "ACME01", NAME = "Acme Ltd", Frequency = "Monthly",
                NoOfInv = 12, NoOfInvPosted = 2, INVOICE_TYPE = "Product Invoice", INVOICE_TYPE_CODE = 0,
                ITEMS_NET = 150, ITEMS_TAX = 30, INVOICE_NET = 150, INVOICE_TAX = 30, INVOICE_GROSS = 180,
                PO_REQUIRED = false, Held = true, Completed = false, Timestamp = new byte[] { 1 }
            };
            template.TemplateDtls.Add(new TemplateDtl { TempNumber = 7, ITEM_NUMBER = 2, STOCK_CODE = "HOURS", DESCRIPTION = "Hours for <MONTH>", QUANTITY = 5, UNIT_PRICE = 10, NET_AMOUNT = 50, TAX_CODE = "T1", TAX_AMOUNT = 10 });
            template.TemplateDtls.Add(new TemplateDtl { TempNumber = 7, ITEM_NUMBER = 1, STOCK_CODE = "SUPPORT", DESCRIPTION = "Support", QUANTITY = 1, UNIT_PRICE = 100, NET_AMOUNT = 100, TAX_CODE = "T1", TAX_AMOUNT = 20 });
            return template;
        }

        [Fact]
        public void CreateNewBuildsAPendingInvoiceFromTheTemplateAndAddsItToTheContext()
        {
            var db = TestDb.Create();
            var date = new DateTime(2024, 3, 1);

            var invoice = InvoiceViewModel.CreateNew(Template(), date, 3, db);

            var mst = invoice.InvoiceMst;
            // Assert.Same proves that the invoice object itself went into the context's set, not a
            // copy of it.
            Assert.Same(mst, ((TestSet<PostedInvoiceMst>)db.PostedInvoiceMsts).Items.Single());
            Assert.Equal(7, mst.TempNumber);
            Assert.Equal("ACME01", mst.AccountID);
            Assert.Equal("Acme Ltd", mst.NAME);
            Assert.Equal(date, mst.INVOICE_DATE);
            Assert.Equal(3, mst.NoOfPosting);
            Assert.False(mst.POSTED);
            // The template is held, but the new invoice is not, and its null Timestamp marks it as
            // a row that has not been saved.
            Assert.False(mst.Held);
            Assert.Equal("I", mst.TransactionType);
            Assert.Null(mst.Timestamp);
            Assert.Equal(150, mst.INVOICE_NET);
            Assert.Equal(180, mst.INVOICE_GROSS);
            Assert.Equal(new[] { "SUPPORT", "HOURS" }, mst.PostedInvoiceDtls.Select(pid => pid.STOCK_CODE));
            // The invoice date of 1 March 2024 turns the <MONTH> tag into "Hours for March".
            Assert.Equal("Hours for March", mst.PostedInvoiceDtls.Last().DESCRIPTION);
            Assert.Equal(150, mst.PostedInvoiceDtls.Sum(pid => pid.NET_AMOUNT));
        }

        [Fact]
        public void TheInvoiceNumberTagShowsWhichInvoiceOfTheTemplateThisIs()
        {
            var template = Template();
            // First() is the HOURS line, item 2, which sorts last on the invoice; that is why the
            // check reads Last().
            template.TemplateDtls.First().DESCRIPTION = "Visit <ThisInvoiceNo> of 12";

            var invoice = InvoiceViewModel.CreateNew(template, new DateTime(2024, 3, 1), 3, TestDb.Create());

            // The posting number 3 passed to CreateNew stands in for <ThisInvoiceNo>.
            Assert.Equal("Visit 3 of 12", invoice.InvoiceMst.PostedInvoiceDtls.Last().DESCRIPTION);
        }

        [Fact]
        public void ATemplateThatNeedsAPurchaseOrderGetsAMessageLineForItsPeriod()
        {
            var template = Template();
            template.PO_REQUIRED = true;
            template.PO_NO = "PO-1";

            var invoice = InvoiceViewModel.CreateNew(template, new DateTime(2024, 3, 1), 1, TestDb.Create());

            // The purchase-order line is added after the template's lines, with stock code "M" and
            // a zero net amount, so the invoice total stays the same.
            var message = invoice.InvoiceMst.PostedInvoiceDtls.Last();
            Assert.Equal("M", message.STOCK_CODE);
            Assert.StartsWith("Purchase order PO-1", message.DESCRIPTION);
            Assert.Equal(0, message.NET_AMOUNT);
        }

        [Fact]
        public void FlagAsPostedMarksTheInvoicePostedWithoutSendingIt()
        {
            var db = TestDb.Create();
            var invoice = InvoiceViewModel.CreateNew(Template(), new DateTime(2024, 3, 1), 1, db);
            // The TestSet keys invoices on Post_Number, so setting 41 here is what lets
            // FlagAsPosted(…, 41, …) find this invoice.
            invoice.InvoiceMst.Post_Number = 41;
            invoice.InvoiceMst.Held = true;
            var report = new PostReport();

            invoice.FlagAsPosted(ref report, 41, 0);

            Assert.True(invoice.InvoiceMst.POSTED);
            Assert.False(invoice.InvoiceMst.Held);
            Assert.True(invoice.InvoiceMst.Flaggedasposted);
            Assert.Equal(0, invoice.InvoiceMst.InvoiceNo);
            // The flag is saved through a single SaveChanges call, which the TestDb counts.
            Assert.Equal(1, db.Saves);
            Assert.True(report.Posted);
        }

        [Fact]
        public void FlaggingAnInvoiceThatIsGoneReportsItNotPosted()
        {
            var db = TestDb.Create();
            var invoice = InvoiceViewModel.CreateNew(Template(), new DateTime(2024, 3, 1), 1, db);
            var report = new PostReport();

            // No invoice has posting number 99, so Find returns null; the report names the missing
            // number and nothing is saved.
            invoice.FlagAsPosted(ref report, 99, 0);

            Assert.False(report.Posted);
            Assert.Contains("99", report.ErrorText);
            Assert.Equal(0, db.Saves);
        }
    }
}
