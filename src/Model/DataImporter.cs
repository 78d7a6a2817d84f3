/*
 * Copies billing data from an older Access database into the current Repeat Billing database
 * through Entity Framework contexts obtained from DbHelper. ImportAccessData drives the run in a
 * fixed order: it checks the target database, opens the Access file over Jet OLE DB, counts the
 * source templates, and asks the user to map any unknown frequency names. It then opens one
 * progress report, clears the existing user data, and imports held text followed by templates.
 * Each template pulls in its detail lines and posted invoices, and each posted invoice pulls in
 * its own detail lines, all over the one shared OleDbConnection. The frequency map and the running
 * template count are instance state, so BuildFrequencyMapping must finish before any template or
 * invoice is read.
 */
using SOLVOVIO.View;
using SOLVOVIO.ViewModel;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace SOLVOVIO.Model
{
    /// <summary>
    /// Holds the state of one import run. BuildFrequencyMapping and each Import method report
    /// failure by logging, showing a message and returning false. Their callers stop at the first
    /// false.
    /// </summary>
    class DataImporter
    {
        /// <summary>
        /// Class-level NLog logger. Every catch block in this class writes its exception here
        /// before showing a message box.
        /// </summary>
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Incremented once for each template whose details and invoices were read, just before
        /// that template is saved. It is never reset, so it keeps counting across repeated calls on
        /// the same instance.
        /// </summary>
        int _templateCount;
        /// <summary>
        /// Maps each Access frequency name that has no match in the target Frequencies table to the
        /// name the user picked. Names that already exist in the target are not stored and pass
        /// through unchanged. Entries stay for the life of the instance.
        /// </summary>
        readonly Dictionary<string,string> _frequencyMap = new Dictionary<string,string>(); 
        /// <summary>
        /// Runs the whole import. A failure with the target database, the Access file, the count or
        /// the frequency mapping returns before the target is touched. Once the progress report
        /// opens, existing data is cleared first. A later failure therefore leaves the target
        /// cleared and holding only what was imported and saved up to that point.
        /// </summary>
        public void ImportAccessData(string accessDbPath)
        {
            // The check is called with true. A false result stops here, before any Access
            // connection exists.
            if (!DbHelper.CheckDbConnection(true))
            {
                MessageBox.Show("Unable to connect to Repeat Billing DB, please create this before attempting data import");
                Logger.Error("Unable to connect to Repeat Billing DB");
                return;
            }
            OleDbConnection conn;
            int itemCount;
            try
            {
                // Uses the Jet 4.0 OLE DB provider with the given file path as the data source.
                // Any failure to build or open the connection is reported and ends the import.
                conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + accessDbPath);
                conn.Open();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to open Access database path");
                Logger.ErrorException("Error whilst attempting open Access database", ex);
                return;
            }

            try
            {
                // The tblTemplateMst row count is taken up front. It sets the size of each
                // progress step in the template import and is the "of N" total in the messages.
                // ExecuteScalar's result is cast directly to int.
                var cmdCounter = new OleDbCommand("Select count(*) from tblTemplateMst", conn);
                itemCount = (int)cmdCounter.ExecuteScalar();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error obtaining record counts");
                Logger.ErrorException("Error whilst attempting to count records in Access database", ex);
                // The connection is closed on this path, and the import ends before any frequency
                // mapping dialog is shown.
                conn.Close();
                return;
            }
            // Frequency mapping runs before the progress report opens and before anything is
            // cleared. Cancelling a mapping dialog therefore leaves the target database as it was.
            if (!BuildFrequencyMapping(conn))
                return;

            // The steps inside run in order: clear, then held text, then templates. A failed step
            // closes the report and returns, which skips the completion message.
            using (var report = ViewController.StartProgressReport("Import data from earlier version", "Clear existing data"))
            {
                report.Progress = 0;
                report.ProgressText = "Clear existing data";
                // ClearUserData has no failure result. An exception from it is not caught here and
                // leaves this method through the using block.
                ClearUserData(report);
                report.ProgressText = "Import Held Text";
                // Held text goes in before templates. If this step fails, the cleared target holds
                // no templates at all.
                if (!ImportHeldTextFromAccess(conn, report))
                {
                    report.Close();
                    return;
                }
                report.ProgressText = "Import Templates";
                if (!ImportTemplateMstsFromAccess(conn, report, itemCount))
                {
                    report.Close();
                    return;
                }
                report.Close();
            }
            // Waits two seconds after the report closes, then shows the summary. After a full run
            // of 40 source rows it reads "Imported 40 templates of 40". A second run on the same
            // instance would show 80 of 40, because the counter is never reset.
            System.Threading.Thread.Sleep(2000);
            MessageBox.Show("Import complete. \r\n\nImported " + _templateCount + " templates of " + itemCount, "Import Access data", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Reads every row of the Access Frequency table. For each name with no matching
        /// FrequencyName in the target, it opens FrequencyMappingView so the user can choose a
        /// replacement. It returns false if a dialog returns false or if anything throws. Two
        /// target rows with the same name make SingleOrDefault throw. An unmapped name listed twice
        /// in Access reaches Add a second time and throws for the duplicate key. Both cases are
        /// reported as a mapping error.
        /// </summary>
        bool BuildFrequencyMapping(OleDbConnection conn)
        {
            try
            {
                var cmdFreq = new OleDbCommand("Select * from Frequency", conn);
                var reader = cmdFreq.ExecuteReader();
                var db = DbHelper.GetDb();
                while (reader.Read())
                {
                    // Column index 1, the second column, holds the name. It must be a non-null
                    // string, or GetString throws.
                    var frequencyName = reader.GetString(1);
                    if (db.Frequencies.SingleOrDefault(fr => fr.FrequencyName == frequencyName) == null)
                    {
                        var freqForm = new FrequencyMappingView(frequencyName);
                        // ShowDialog returns a nullable bool. Only an explicit false cancels the
                        // import; a null result goes on to record the dialog's NewFrequencyName.
                        if (freqForm.ShowDialog() == false)
                            return false;
                        _frequencyMap.Add(frequencyName, freqForm.NewFrequencyName);
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error mapping Frequency");
                Logger.ErrorException("Error reading Frequency from Access database", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds one HeldTxt for each tblHeldTxt row, taking the reason text from column index 1.
        /// All rows are saved by a single SaveChanges after the loop. A throw part way through,
        /// such as a null reason, reaches the catch before that save.
        /// </summary>
        bool ImportHeldTextFromAccess(OleDbConnection conn, IProgressReporter report)
        {
            try
            {
                var cmdFreq = new OleDbCommand("Select * from tblHeldTxt", conn);
                var reader = cmdFreq.ExecuteReader();
                var db = DbHelper.GetDb();
                while (reader.Read())
                {
                    var heldTxt = new HeldTxt();
                    db.HeldTxts.Add(heldTxt);
                    heldTxt.ReasonTxt = reader.GetString(1);
                }
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                report.ProgressText = "Error reading Held Text";
                Logger.ErrorException("Error reading HeldTxt from Access database", ex);
                MessageBox.Show("Error importing data: " + ex.Message, "Data import error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Imports templates in TempNumber order, using a new context for each template. Each
        /// template and everything attached to it is written by its own SaveChanges. A failure on
        /// one template returns false, while the templates before it stay saved. progressPcnt is
        /// one template's share of the bar: 40 source rows give 100.0 / 40 = 2.5 per template.
        /// </summary>
        bool ImportTemplateMstsFromAccess(OleDbConnection conn,IProgressReporter report,int recordCount)
        {
            double progressPcnt = 100.0/recordCount;
            try
            {
                var cmdTemplateMst = new OleDbCommand("Select * from tblTemplateMst order by TempNumber", conn);
                var reader = cmdTemplateMst.ExecuteReader();
               
                while (reader.Read())
                {
                    // The context is disposed when this template is done. This also happens when
                    // an early return false skips its SaveChanges, so a failed template is never
                    // written.
                    using (var db = DbHelper.GetDb())
                    {
                        // The seed is moved before the insert so the new row takes this same
                        // number. On SqlExpress, RESEED to templateNo - 1 makes the next generated
                        // value templateNo, so TempNumber 57 reseeds to 56 and the insert gets 57.
                        // Otherwise the column's IDENTITY is reset to start at templateNo with
                        // step 1. Both statements need rights to alter the table, hence the
                        // db_owner note in the error message.
                        var templateNo = reader.GetInt32(reader.GetOrdinal("TempNumber"));
                        //control primary key value
                        //without this ID always count up
                        // use next number as you have a delete to tidy any orphaned detail records up
                        if (Properties.Settings.Default.RBDBType == "SqlExpress")
                            db.Database.ExecuteSqlCommand("DBCC CHECKIDENT('TemplateMsts', RESEED, " + (templateNo - 1) + ")");
                        else
                            db.Database.ExecuteSqlCommand("ALTER TABLE TemplateMsts alter column TempNumber IDENTITY (" + templateNo + ",1)");

                        // The template joins the context before its fields are set. Nothing
                        // reaches the database until SaveChanges below.
                        var template = new TemplateMst();
                        db.TemplateMsts.Add(template);
                        // Required columns use typed getters with no null check, so a null or
                        // differently typed value throws and ends the whole template import
                        // through the catch. Optional columns go through ReadString or an IsDBNull
                        // test and stay unset when null.
                        template.TempName = reader.GetString(reader.GetOrdinal("TempName"));
                        template.DateCreated = reader.GetDateTime(reader.GetOrdinal("DateCreated"));
                        template.AccountID = reader.GetString(reader.GetOrdinal("AccountID"));
                        // A name chosen in BuildFrequencyMapping replaces the Access frequency
                        // name. Names not in the map are copied as they are.
                        var frequency = reader.GetString(reader.GetOrdinal("Frequency"));
                        if (_frequencyMap.ContainsKey(frequency))
                            frequency = _frequencyMap[frequency];
                        template.Frequency = frequency;
                        template.FirstInvoiceDate = reader.GetDateTime(reader.GetOrdinal("FirstinvoiceDate"));
                        template.NoOfInv = reader.GetInt32(reader.GetOrdinal("NoOfInv"));
                        template.NoOfInvPosted = reader.GetInt32(reader.GetOrdinal("NoOfInvPosted"));
                        
                        // NextInvoiceDate is set only when the value is present and its year is
                        // not 1899. Any date in 1899 is left unset.
                        if(!reader.IsDBNull(reader.GetOrdinal("NextInvoiceDate")) && reader.GetDateTime(reader.GetOrdinal("NextInvoiceDate")).Year != 1899)
                            template.NextInvoiceDate = reader.GetDateTime(reader.GetOrdinal("NextInvoiceDate"));
                        if(!reader.IsDBNull(reader.GetOrdinal("FinalInvoiceDate")))
                            template.FinalInvoiceDate = reader.GetDateTime(reader.GetOrdinal("FinalInvoiceDate"));
                        if(!reader.IsDBNull(reader.GetOrdinal("LastInvoiceDate")))
                            template.LastInvoiceDate = reader.GetDateTime(reader.GetOrdinal("LastInvoiceDate"));
                        template.Completed = (bool)reader.GetBoolean(reader.GetOrdinal("Completed"));
                        template.Held = (bool)reader.GetBoolean(reader.GetOrdinal("Held"));
                        // INVOICE_TYPE_CODE and CARR_DEPT_NUMBER are read as Int16 and
                        // PAYMENT_TYPE as a byte. The Access column types must match these
                        // getters, or the read throws.
                        template.INVOICE_TYPE_CODE = reader.GetInt16(reader.GetOrdinal("INVOICE_TYPE_CODE"));
                        template.INVOICE_TYPE = reader.GetString(reader.GetOrdinal("INVOICE_TYPE"));
                        template.LAST_INVOICE_NO = reader.GetInt32(reader.GetOrdinal("LAST_INVOICE_NO"));
                        template.NAME = reader.GetString(reader.GetOrdinal("NAME"));
                        template.ADDRESS_1 = ReadString(reader, "ADDRESS_1");
                        template.ADDRESS_2 = ReadString(reader, "ADDRESS_2");
                        template.ADDRESS_3 = ReadString(reader, "ADDRESS_3");
                        template.ADDRESS_4 = ReadString(reader, "ADDRESS_4");
                        template.ADDRESS_5 = ReadString(reader, "ADDRESS_5");
                        template.C_ADDRESS_1 = ReadString(reader, "C_ADDRESS_1");
                        template.C_ADDRESS_2 = ReadString(reader, "C_ADDRESS_2");
                        template.C_ADDRESS_3 = ReadString(reader, "C_ADDRESS_3");
                        template.C_ADDRESS_4 = ReadString(reader, "C_ADDRESS_4");
                        template.C_ADDRESS_5 = ReadString(reader, "C_ADDRESS_5");
                        template.DEL_ADDRESS_1 = ReadString(reader, "DEL_ADDRESS_1");
                        template.DEL_ADDRESS_2 = ReadString(reader, "DEL_ADDRESS_2");
                        template.DEL_ADDRESS_3 = ReadString(reader, "DEL_ADDRESS_3");
                        template.DEL_ADDRESS_4 = ReadString(reader, "DEL_ADDRESS_4");
                        template.DEL_ADDRESS_5 = ReadString(reader, "DEL_ADDRESS_5");
                        template.NOTES_1 = ReadString(reader, "NOTES_1");
                        template.NOTES_2 = ReadString(reader, "NOTES_2");
                        template.NOTES_3 = ReadString(reader, "NOTES_3");
                        template.ORDER_NUMBER = ReadString(reader, "ORDER_NUMBER");
                        template.CONTACT_NAME = ReadString(reader, "CONTACT_NAME");
                        template.TAKEN_BY = ReadString(reader, "TAKEN_BY");
                        template.CUST_TEL_NUMBER = ReadString(reader, "CUST_TEL_NUMBER");
                        // Money columns are read as doubles. Among them only CARR_GROSS may be
                        // null, and it is left unset in that case.
                        template.ITEMS_NET = reader.GetDouble(reader.GetOrdinal("ITEMS_NET"));
                        template.ITEMS_TAX = reader.GetDouble(reader.GetOrdinal("ITEMS_TAX"));
                        template.CARR_TAX_CODE = reader.GetString(reader.GetOrdinal("CARR_TAX_CODE"));
                        template.CARR_DEPT_NUMBER = reader.GetInt16(reader.GetOrdinal("CARR_DEPT_NUMBER"));
                        if(!reader.IsDBNull( reader.GetOrdinal("CARR_DEPT_NAME")))
                            template.CARR_DEPT_NAME = reader.GetString(reader.GetOrdinal("CARR_DEPT_NAME"));
                        template.CARR_NET = reader.GetDouble(reader.GetOrdinal("CARR_NET"));
                        template.CARR_TAX = reader.GetDouble(reader.GetOrdinal("CARR_TAX"));
                        if (!reader.IsDBNull(reader.GetOrdinal("CARR_GROSS")))
                            template.CARR_GROSS = reader.GetDouble(reader.GetOrdinal("CARR_GROSS"));
                        template.INVOICE_NET = reader.GetDouble(reader.GetOrdinal("INVOICE_NET"));
                        template.INVOICE_TAX = reader.GetDouble(reader.GetOrdinal("INVOICE_TAX"));
                        template.INVOICE_GROSS = reader.GetDouble(reader.GetOrdinal("INVOICE_GROSS"));
                        template.AMOUNT_PREPAID = reader.GetDouble(reader.GetOrdinal("AMOUNT_PREPAID"));
                        template.PAYMENT_REF = ReadString(reader,"PAYMENT_REF");
                        if (!reader.IsDBNull(reader.GetOrdinal("PAYMENT_TYPE")))
                            template.PAYMENT_TYPE = reader.GetByte(reader.GetOrdinal("PAYMENT_TYPE"));
                        template.BANK_ACCOUNT = ReadString(reader, "BANK_ACCOUNT");
                        template.POSTED = ReadString(reader, "POSTED");
                        // StockPriceUpdate is only assigned when the Access value is not null.
                        if(!reader.IsDBNull(reader.GetOrdinal("StockPriceUpdate")))
                            template.StockPriceUpdate = reader.GetBoolean(reader.GetOrdinal("StockPriceUpdate"));



                        // Details and posted invoices are read by this row's TempNumber and
                        // attached to this template's collections, so they are inserted with it at
                        // SaveChanges. If either returns false, the method returns before this
                        // template is saved.
                        if (!ImportTemplateDtlsFromAccess(conn, reader.GetInt32(reader.GetOrdinal("TempNumber")), template, report))
                            return false;
                        if (!ImportPostedInvoiceMstsFromAccess(conn, reader.GetInt32(reader.GetOrdinal("TempNumber")), template, report))
                            return false;

                        // _templateCount is pre-incremented inside the text, so the first template
                        // shows "(1 of 40)". The bar then moves one step and the template is
                        // saved.
                        report.ProgressText = "Template No. " + reader.GetInt32(reader.GetOrdinal("TempNumber")) + " (" + ++_templateCount + " of " + recordCount + ")";
                        report.Progress += progressPcnt;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                report.ProgressText = "Error reading Template Master";
                Logger.ErrorException("Error reading tblTemplateMst from Access database", ex);
                // Every failure in this method ends here, including the identity statements and
                // the row reads. The message adds the db_owner hint.
                MessageBox.Show("Error importing data: " + ex.Message + "\r\n\nPlease note: You may need db_owner permission to run this command", "Data import error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the named column as a string, or null when its value is DBNull. A column name
        /// missing from the result set makes GetOrdinal throw.
        /// </summary>
        private string ReadString(OleDbDataReader reader, string sourceName)
        {
            int i = reader.GetOrdinal(sourceName);

            if (!reader.IsDBNull(i))
                return reader.GetString(i);
            return null;
        }

        /// <summary>
        /// Builds a TemplateDtl for each tblTemplateDtl row with the given TempNumber, in
        /// ITEM_NUMBER order, and adds it to the master's TemplateDtls. Nothing is saved here; the
        /// caller's SaveChanges writes them. The int TempNumber is placed directly into the query
        /// text.
        /// </summary>
        bool ImportTemplateDtlsFromAccess(OleDbConnection conn,int tempNumber, TemplateMst master, IProgressReporter report)
        {
            try
            {
                var cmdTemplateMst = new OleDbCommand("Select * from tblTemplateDtl where TempNumber=" + tempNumber + " order by ITEM_NUMBER", conn);
                var reader = cmdTemplateMst.ExecuteReader();
                while (reader.Read())
                {
                    var templateDtl = new TemplateDtl();
                    // TempNumber comes from the argument rather than the row. The query filter
                    // makes the two equal.
                    templateDtl.TempNumber = tempNumber;

                    templateDtl.ITEM_NUMBER = reader.GetInt16(reader.GetOrdinal("ITEM_NUMBER"));
                    templateDtl.SERVICE_FLAG = reader.GetInt16(reader.GetOrdinal("SERVICE_FLAG"));
                    templateDtl.STOCK_CODE = reader.GetString(reader.GetOrdinal("STOCK_CODE"));
                    templateDtl.UNIT_OF_SALE = reader.GetString(reader.GetOrdinal("UNIT_OF_SALE"));
                    templateDtl.DESCRIPTION = reader.GetString(reader.GetOrdinal("DESCRIPTION"));
                    //somehow a memo has managed to take the place of the field do a runtime type check
                    string txt = "";
                    // GetValue plus Convert.ToString accepts whatever type the TEXT column holds.
                    // A DBNull value becomes an empty string instead of throwing, unlike the
                    // GetString calls around it.
                    txt = Convert.ToString(reader.GetValue(reader.GetOrdinal("TEXT")));

                    templateDtl.TEXT = txt;


                    templateDtl.COMMENT_1 = reader.GetString(reader.GetOrdinal("COMMENT_1"));
                    templateDtl.COMMENT_2 = reader.GetString(reader.GetOrdinal("COMMENT_2"));
                    templateDtl.QUANTITY = reader.GetDouble(reader.GetOrdinal("QUANTITY"));
                    templateDtl.UNIT_PRICE = reader.GetDouble(reader.GetOrdinal("UNIT_PRICE"));
                    templateDtl.DISCOUNT_RATE = reader.GetDouble(reader.GetOrdinal("DISCOUNT_RATE"));
                    templateDtl.DISCOUNT_AMOUNT = reader.GetDouble(reader.GetOrdinal("DISCOUNT_AMOUNT"));
                    templateDtl.NET_AMOUNT = reader.GetDouble(reader.GetOrdinal("NET_AMOUNT"));
                    templateDtl.TAX_CODE = reader.GetString(reader.GetOrdinal("TAX_CODE"));
                    templateDtl.TAX_RATE = reader.GetDouble(reader.GetOrdinal("TAX_RATE"));
                    templateDtl.TAX_AMOUNT = reader.GetDouble(reader.GetOrdinal("TAX_AMOUNT"));
                    templateDtl.NOMINAL_CODE = reader.GetString(reader.GetOrdinal("NOMINAL_CODE"));
                    templateDtl.DEPT_NUMBER = reader.GetInt16(reader.GetOrdinal("DEPT_NUMBER"));
                    templateDtl.DEPT_NAME = reader.GetString(reader.GetOrdinal("DEPT_NAME"));
                    // JOB_NUMBER fills both JOB_NUMBER and JobReference on the new detail.
                    templateDtl.JOB_NUMBER = reader.GetString(reader.GetOrdinal("JOB_NUMBER"));
                    templateDtl.JobReference = reader.GetString(reader.GetOrdinal("JOB_NUMBER"));
                    templateDtl.FULL_NET_AMOUNT = reader.GetDouble(reader.GetOrdinal("FULL_NET_AMOUNT"));
                    templateDtl.GROSS_AMOUNT = reader.GetDouble(reader.GetOrdinal("GROSS_AMOUNT"));
                    templateDtl.DateCreated = (DateTime)reader.GetDateTime(reader.GetOrdinal("DateCreated"));
                    master.TemplateDtls.Add(templateDtl);
                }
            }
            catch (Exception ex)
            {
                report.ProgressText = "Error reading Template detail record";
                Logger.ErrorException("Error reading tblTemplateDtl from Access database", ex);
                // This path shows the bare exception text in a Windows Forms message box rather
                // than the Xceed one used by the other steps.
                System.Windows.Forms.MessageBox.Show(ex.Message.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Imports the posted invoices of one template and, for each invoice, its detail lines.
        /// Every invoice is attached to the master's PostedInvoiceMsts, so the caller's SaveChanges
        /// writes it along with the template. A failure in any invoice or its details returns false
        /// at once.
        /// </summary>
        bool ImportPostedInvoiceMstsFromAccess(OleDbConnection conn, int tempNumber, TemplateMst master, IProgressReporter report)
        {
            try
            {
                // No ORDER BY is used, so invoices arrive in whatever order Access returns them.
                var cmdTemplateMst = new OleDbCommand("Select * from tblPostedInvoiceMst where TempNumber=" + tempNumber, conn);
                var reader = cmdTemplateMst.ExecuteReader();
                var db = DbHelper.GetDb();
                while (reader.Read())
                {
                    var invoice = new PostedInvoiceMst();
                    // The invoice is attached to the template before its fields are set. Its
                    // Frequency is renamed through the same map as the templates.
                    master.PostedInvoiceMsts.Add(invoice);
                    invoice.TempNumber = tempNumber;
                    invoice.Post_Number = reader.GetInt32(reader.GetOrdinal("Post_Number"));
                    invoice.TempName = reader.GetString(reader.GetOrdinal("TempName"));
                    invoice.InvoiceNo = reader.GetInt32(reader.GetOrdinal("InvoiceNo"));
                    invoice.INVOICE_DATE = reader.GetDateTime(reader.GetOrdinal("INVOICE_DATE"));
                    invoice.DateCreated = reader.GetDateTime(reader.GetOrdinal("DateCreated"));
                    invoice.AccountID = reader.GetString(reader.GetOrdinal("AccountID"));
                    var frequency = reader.GetString(reader.GetOrdinal("Frequency"));
                    if (_frequencyMap.ContainsKey(frequency))
                        frequency = _frequencyMap[frequency];
                    invoice.Frequency = frequency;
                    invoice.FirstInvoiceDate = reader.GetDateTime(reader.GetOrdinal("DateCreated"));
                    invoice.NoOfPosting = reader.GetInt32(reader.GetOrdinal("NoOfPosting"));
                    // Each of the three optional dates is set whenever it is not null. Unlike the
                    // template import, there is no check on the 1899 year here.
                    if (!reader.IsDBNull(reader.GetOrdinal("NextInvoiceDate")))
                        invoice.NextInvoiceDate = reader.GetDateTime(reader.GetOrdinal("NextInvoiceDate"));
                    if(!reader.IsDBNull(reader.GetOrdinal("FinalInvoiceDate")))
                        invoice.FinalInvoiceDate = reader.GetDateTime(reader.GetOrdinal("FinalInvoiceDate"));
                    if (!reader.IsDBNull(reader.GetOrdinal("LastInvoiceDate")))
                        invoice.LastInvoiceDate = reader.GetDateTime(reader.GetOrdinal("LastInvoiceDate"));
                    // POSTED is read as a Boolean here, while the template import reads its POSTED
                    // column as a string.
                    invoice.POSTED = reader.GetBoolean(reader.GetOrdinal("POSTED"));
                    invoice.Held = reader.GetBoolean(reader.GetOrdinal("Held"));
                    invoice.INVOICE_TYPE_CODE = reader.GetInt16(reader.GetOrdinal("INVOICE_TYPE_CODE"));
                    invoice.INVOICE_TYPE = reader.GetString(reader.GetOrdinal("INVOICE_TYPE"));
                    invoice.NAME = reader.GetString(reader.GetOrdinal("NAME"));
                    invoice.ADDRESS_1 = ReadString(reader, "ADDRESS_1");
                    invoice.ADDRESS_2 = ReadString(reader, "ADDRESS_2");
                    invoice.ADDRESS_3 = ReadString(reader, "ADDRESS_3");
                    invoice.ADDRESS_4 = ReadString(reader, "ADDRESS_4");
                    invoice.ADDRESS_5 = ReadString(reader, "ADDRESS_5");
                    invoice.C_ADDRESS_1 = ReadString(reader, "C_ADDRESS_1");
                    invoice.C_ADDRESS_2 = ReadString(reader, "C_ADDRESS_2");
                    invoice.C_ADDRESS_3 = ReadString(reader, "C_ADDRESS_3");
                    invoice.C_ADDRESS_4 = ReadString(reader, "C_ADDRESS_4");
                    invoice.C_ADDRESS_5 = ReadString(reader, "C_ADDRESS_5");
                    invoice.CONTACT_NAME = ReadString(reader, "CONTACT_NAME");
                    invoice.TAKEN_BY = ReadString(reader, "TAKEN_BY");
                    invoice.CUST_TEL_NUMBER = ReadString(reader, "CUST_TEL_NUMBER");
                    invoice.ITEMS_NET = reader.GetDouble(reader.GetOrdinal("ITEMS_NET"));
                    invoice.ITEMS_TAX = reader.GetDouble(reader.GetOrdinal("ITEMS_TAX"));
                    invoice.CARR_TAX_CODE = reader.GetString(reader.GetOrdinal("CARR_TAX_CODE"));
                    invoice.CARR_DEPT_NUMBER = reader.GetInt16(reader.GetOrdinal("CARR_DEPT_NUMBER"));
                    if (!reader.IsDBNull(reader.GetOrdinal("CARR_DEPT_NAME")))
                        invoice.CARR_DEPT_NAME = reader.GetString(reader.GetOrdinal("CARR_DEPT_NAME"));
                    invoice.CARR_NET = reader.GetDouble(reader.GetOrdinal("CARR_NET"));
                    invoice.CARR_TAX = reader.GetDouble(reader.GetOrdinal("CARR_TAX"));
                    if (!reader.IsDBNull(reader.GetOrdinal("CARR_GROSS")))
                        invoice.CARR_GROSS = reader.GetDouble(reader.GetOrdinal("CARR_GROSS"));
                    invoice.INVOICE_NET = reader.GetDouble(reader.GetOrdinal("INVOICE_NET"));
                    invoice.INVOICE_TAX = reader.GetDouble(reader.GetOrdinal("INVOICE_TAX"));
                    invoice.INVOICE_GROSS = reader.GetDouble(reader.GetOrdinal("INVOICE_GROSS"));
                    invoice.AMOUNT_PREPAID = reader.GetDouble(reader.GetOrdinal("AMOUNT_PREPAID"));
                    if(!reader.IsDBNull(reader.GetOrdinal("PAYMENT_REF")))
                        invoice.PAYMENT_REF = reader.GetString(reader.GetOrdinal("PAYMENT_REF"));
                    if (!reader.IsDBNull(reader.GetOrdinal("PAYMENT_TYPE")))
                        invoice.PAYMENT_TYPE = reader.GetByte(reader.GetOrdinal("PAYMENT_TYPE"));
                    if (!reader.IsDBNull(reader.GetOrdinal("BANK_ACCOUNT")))
                        invoice.BANK_ACCOUNT = reader.GetString(reader.GetOrdinal("BANK_ACCOUNT"));
                    if (!reader.IsDBNull(reader.GetOrdinal("HELD_REASON")))
                        invoice.HELD_REASON = reader.GetString(reader.GetOrdinal("HELD_REASON"));
                    if (!reader.IsDBNull(reader.GetOrdinal("HELD_TXT")))
                        invoice.HELD_TXT = reader.GetString(reader.GetOrdinal("HELD_TXT"));
                    // Detail lines are found by this invoice's Post_Number together with the
                    // TempNumber. A false result stops the invoice loop, and with it the whole
                    // template.
                    if (!ImportInvoiceDtlsFromAccess(conn, tempNumber,reader.GetInt32(reader.GetOrdinal("Post_Number")), invoice, report))
                        return false;
                }
                db.SaveChanges();
            }
            catch (Exception ex)
            {
                report.ProgressText = "Error reading Posted Invoice Master";
                Logger.ErrorException("Error reading tblPostedInvoiceMst from Access database", ex);
                MessageBox.Show("Error importing data: " + ex.Message, "Data import error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a PostedInvoiceDtl to the invoice's PostedInvoiceDtls for each tblPostedInvoiceDtl
        /// row matching both numbers. Each row keeps the Post_Number, TempNumber and INVOICE_NO
        /// read from Access. Nothing is saved here.
        /// </summary>
        bool ImportInvoiceDtlsFromAccess(OleDbConnection conn, int tempNumber, int postNumber, PostedInvoiceMst master, IProgressReporter report)
        {
            try
            {
                var cmdTemplateMst = new OleDbCommand("Select * from tblPostedInvoiceDtl where Post_Number=" + postNumber 
                    + " and TempNumber=" + tempNumber, conn);
                var reader = cmdTemplateMst.ExecuteReader();
                while (reader.Read())
                {
                    var invoiceDtl = new PostedInvoiceDtl();
                    invoiceDtl.Post_Number = reader.GetInt32(reader.GetOrdinal("Post_Number"));
                    invoiceDtl.TempNumber = reader.GetInt32(reader.GetOrdinal("TempNumber"));
                    invoiceDtl.INVOICE_NO = reader.GetInt32(reader.GetOrdinal("INVOICE_NO"));
                    invoiceDtl.ITEM_NUMBER = reader.GetInt16(reader.GetOrdinal("ITEM_NUMBER"));
                    invoiceDtl.SERVICE_FLAG = reader.GetInt16(reader.GetOrdinal("SERVICE_FLAG"));
                    invoiceDtl.STOCK_CODE = reader.GetString(reader.GetOrdinal("STOCK_CODE"));
                    invoiceDtl.UNIT_OF_SALE = reader.GetString(reader.GetOrdinal("UNIT_OF_SALE"));
                    invoiceDtl.DESCRIPTION = reader.GetString(reader.GetOrdinal("DESCRIPTION"));
                    // TEXT is read with GetString. Unlike the template detail import, a null or
                    // non-string TEXT throws here and fails the whole template.
                    invoiceDtl.TEXT = reader.GetString(reader.GetOrdinal("TEXT"));
                    invoiceDtl.COMMENT_1 = reader.GetString(reader.GetOrdinal("COMMENT_1"));
                    invoiceDtl.COMMENT_2 = reader.GetString(reader.GetOrdinal("COMMENT_2"));
                    invoiceDtl.QUANTITY = reader.GetDouble(reader.GetOrdinal("QUANTITY"));
                    invoiceDtl.UNIT_PRICE = reader.GetDouble(reader.GetOrdinal("UNIT_PRICE"));
                    invoiceDtl.DISCOUNT_RATE = reader.GetDouble(reader.GetOrdinal("DISCOUNT_RATE"));
                    invoiceDtl.DISCOUNT_AMOUNT = reader.GetDouble(reader.GetOrdinal("DISCOUNT_AMOUNT"));
                    invoiceDtl.NET_AMOUNT = reader.GetDouble(reader.GetOrdinal("NET_AMOUNT"));
                    invoiceDtl.TAX_CODE = reader.GetString(reader.GetOrdinal("TAX_CODE"));
                    invoiceDtl.TAX_RATE = reader.GetDouble(reader.GetOrdinal("TAX_RATE"));
                    invoiceDtl.TAX_AMOUNT = reader.GetDouble(reader.GetOrdinal("TAX_AMOUNT"));
                    invoiceDtl.NOMINAL_CODE = reader.GetString(reader.GetOrdinal("NOMINAL_CODE"));
                    invoiceDtl.DEPT_NUMBER = reader.GetInt16(reader.GetOrdinal("DEPT_NUMBER"));
                    invoiceDtl.DEPT_NAME = reader.GetString(reader.GetOrdinal("DEPT_NAME"));
                    invoiceDtl.JOB_NUMBER = reader.GetString(reader.GetOrdinal("JOB_NUMBER"));
                    invoiceDtl.FULL_NET_AMOUNT = reader.GetDouble(reader.GetOrdinal("FULL_NET_AMOUNT"));
                    invoiceDtl.GROSS_AMOUNT = reader.GetDouble(reader.GetOrdinal("GROSS_AMOUNT"));
                    invoiceDtl.DateCreated = (DateTime)reader.GetDateTime(reader.GetOrdinal("DateCreated"));
                    // Status is the only optional column in this table. Every other column must be
                    // non-null and of the type its getter expects.
                    if(!reader.IsDBNull(reader.GetOrdinal("Status")))
                        invoiceDtl.Status = reader.GetString(reader.GetOrdinal("Status"));
                    master.PostedInvoiceDtls.Add(invoiceDtl);
                }
            }
            catch (Exception ex)
            {
                report.ProgressText = "Error reading Invoice detail record";
                Logger.ErrorException("Error reading tblPostedInvoiceDtl from Access database", ex);
                MessageBox.Show("Error importing data: " + ex.Message, "Data import error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empties the user tables of the target before an import. Posted invoices and templates
        /// are removed in batches of 20, each batch through a fresh context with its own
        /// SaveChanges. Price updates, price selects, held text and report criteria are then
        /// removed through one context that is saved once at the end. Each table restarts the bar
        /// at 0 and advances it by 100 / count per row.
        /// </summary>
        public void ClearUserData(IProgressReporter report)
        {
            RepeatBillingDB db = DbHelper.GetDb();
            report.Progress = 0;
            //need to remove records in smallar chunks, tooo many overload EF
            int recordCount = db.PostedInvoiceMsts.Count();
            // The step per invoice: 45 invoices give about 2.22 per row. The count comes from the
            // long-lived db context, while the deletes below use short-lived ones.
            double progressPcnt = 100.0 / recordCount;
            int deleted = 0;
            var aborted = false;

            // Each pass removes up to 20 invoices and saves them. The loop ends on the first pass
            // that finds none, which still calls SaveChanges with nothing pending. With 45
            // invoices the passes remove 20, 20 and 5, and a fourth pass ends the loop.
            while (!aborted)
            {
                int commitCount = 0;
                using (RepeatBillingDB context = DbHelper.GetDb())
                {
                    if (context.PostedInvoiceMsts.Any())
                    {
                        foreach (var item in context.PostedInvoiceMsts)
                        {
                            context.PostedInvoiceMsts.Remove(item);
                            report.Progress += progressPcnt;
                            report.ProgressText = "Removing Invoice " + ++deleted + " of " + recordCount;
                            // The check follows the Remove, so a full batch removes exactly 20
                            // rows before breaking out of the enumeration.
                            if (++commitCount >= 20)
                                break;
                        }
                    }
                    else
                    { aborted = true; }
                    context.SaveChanges();
                }
            }
            report.Progress = 0;

            // Templates are cleared in the same batched way, after posted invoices. TemplateMst
            // holds a PostedInvoiceMsts collection, so the invoices are already gone when their
            // templates are removed.
            recordCount = db.TemplateMsts.Count();
            progressPcnt = 100.0 / recordCount;
            deleted = 0;
            aborted = false;
            while (!aborted)
            {
                int commitCount = 0;
                using (RepeatBillingDB context = DbHelper.GetDb())
                {
                    if (context.TemplateMsts.Any())
                    {
                        foreach (var item in context.TemplateMsts)
                        {
                            context.TemplateMsts.Remove(item);
                            report.Progress += progressPcnt;
                            report.ProgressText = "Removing Template " + ++deleted + " of " + recordCount;
                            if (++commitCount >= 20)
                                break;
                        }
                    }
                    else
                    { aborted = true; }
                    context.SaveChanges();
                }
            }

            // The remaining tables go through the db context from the start of the method, with no
            // batching. None of these removals is written until the single SaveChanges at the end.
            report.Progress = 0;
            recordCount = db.PriceUpdates.Count();
            progressPcnt = 100.0 / recordCount;
            deleted = 0;
            foreach (var item in db.PriceUpdates)
            {
                db.PriceUpdates.Remove(item);
                report.Progress += progressPcnt;
                report.ProgressText = "Removing Price Update " + ++deleted + " of " + recordCount;
            }

            report.Progress = 0;
            recordCount = db.PriceUpdateSelects.Count();
            progressPcnt = 100.0 / recordCount;
            deleted = 0;
            foreach (var item in db.PriceUpdateSelects)
            {
                db.PriceUpdateSelects.Remove(item);
                report.Progress += progressPcnt;
                report.ProgressText = "Removing Price Select " + ++deleted + " of " + recordCount;
            }
            
            report.Progress = 0;
            recordCount = db.HeldTxts.Count();
            progressPcnt = 100.0 / recordCount;
            deleted = 0;
            foreach (var item in db.HeldTxts)
            {
                db.HeldTxts.Remove(item);
                report.Progress += progressPcnt;
                report.ProgressText = "Removing Held Text " + ++deleted + " of " + recordCount;
            }

            report.Progress = 0;
            recordCount = db.ReportDefCriterias.Count();
            progressPcnt = 100.0 / recordCount;
            deleted = 0;
            foreach (var item in db.ReportDefCriterias)
            {
                db.ReportDefCriterias.Remove(item);
                report.Progress += progressPcnt;
                report.ProgressText = "Removing Report Criteria " + ++deleted + " of " + recordCount;
            }
            // One SaveChanges writes the price update, price select, held text and report criteria
            // removals together.
            db.SaveChanges();
        }
    }
}
