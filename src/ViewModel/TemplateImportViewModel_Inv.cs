/*
 * Imports invoice and credit note history from a comma-separated file into posted invoice headers
 * and lines. The one command handler runs only when the last validation was for invoices and found
 * no errors, the user confirms a backup, and no posted invoices exist yet. It reads the file
 * twice: once to count lines for the progress window, and once to build records. In the second
 * pass, consecutive rows that share an invoice number and template ID form one header, with one
 * line per row. Each header is saved when the next group begins, or after the loop for the last
 * group, and each invoice gets a fresh database context. Column positions come from TemplateImport
 * entries that hold 1-based column numbers, and looked-up account, stock, courier and tax records
 * fill in what the file leaves out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Reporting.WinForms;
using SOLVOVIO.Model;
using SOLVOVIO.Properties;
using SOLVOVIO.View;
using Xceed.Wpf.Toolkit;
namespace SOLVOVIO.ViewModel
{
    using Environment = System.Environment;

    partial class TemplateImportViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        // Methods
        private void BtnImportInvOrCdtCommandExecuted(object obj)
        {
            // Two parallel tables track postings made during this run. A slot in newempIin holds a
            // template number, and the same slot in newempDin counts the non-credit headers
            // created for it. A zero template number marks a free slot, so slots fill from the
            // front and the search ends at the first free one. With 6000 slots, at most 6000
            // distinct templates get a run count.
            var newempIin = new int[6000];
            var newempDin = new int[6000];
            bool doImport;

            // Every slot starts at zero, which means free with a count of zero.
            for (int indx = 0; indx < 6000; indx++)
            {
                newempIin[indx] = 0;
                newempDin[indx] = 0;
            }

            // doImport gathers the outcome of the checks below. After the first step sets it, any
            // later check can set it to false, and none sets it back to true after a refusal.
            doImport = false;
            // A null validation list is treated the same as an empty one, so an import can go
            // ahead even when no list was ever built.
            if (this._ValidationList == null)
            {
                doImport = true;
            }
            else
            {
                if (this._ValidationList.Count() == 0)
                {
                    doImport = true;
                }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Cannot import with validation errors");
                    doImport = false;
                }
            }

            // The import is refused whenever this flag is false, even if the validation list is
            // empty.
            if (!bInvoiceImport)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Last validation was not for invoice import");
                doImport = false;
            }

            // The backup question is asked only when the earlier checks passed, and answering No
            // stops the import.
            if (doImport)
            {
                if (Xceed.Wpf.Toolkit.MessageBox.Show("Have you taken a backup of the SOLVOVIO database?",
                                "Import : backup required", System.Windows.MessageBoxButton.YesNo,
                                System.Windows.MessageBoxImage.Exclamation) == System.Windows.MessageBoxResult.No)
                {
                    doImport = false;
                }
            }

            // This query runs whatever the earlier outcome was, so its message can appear after
            // another refusal. Any existing posted invoice blocks the import. As a result, every
            // invoice the full-credit lookup below can find was saved earlier in this same run.
            if (Context.PostedInvoiceMsts.Count() > 0)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show("Cannot import invoice history, invoices already exist in SOLVOVIO");
                doImport = false;
            }

            if (doImport)
            {
                // A new list collects one summary entry for each header inserted during this run.
                this._ImportList = new List<ImportedTemplate>();

                IProgressReporter progressView = ViewController.StartProgressReport("Inv/Cdt Import", "Importing");
                string line;
                // First pass: the file is read only to count its lines, which gives the progress
                // bar its maximum. The count includes the header line, so a file with a header and
                // 10 data rows gives Max 11, while Progress moves once per data row.
                StreamReader input_file = new StreamReader(_StrFileName);
                long C = 0;

                while ((line=input_file.ReadLine())!=null) C++;
                progressView.Max = C;

                // Closing the first reader releases the file before the build pass opens it again.
                input_file.Close(); 
                input_file.Dispose();

                // itemNo numbers the lines within the current invoice and restarts for each new
                // header. rowLine counts data rows, both for the progress text and for validation
                // errors.
                long itemNo = 0;
                Int64 rowLine = 0;
                // outi only receives TryParse output. Each mapped column number is parsed again
                // with Convert.ToInt32 when its field is read.
                int outi = 0;
                // lastID and lastInvoice hold the grouping key of the header being built. Both
                // start empty, so a first row with a non-empty invoice number or template ID
                // always starts a header.
                string lastID = "";
                string lastInvoice = "";

                // The file is opened again for the build pass.
                StreamReader textFile = new StreamReader(_StrFileName);
                // The first line is the header that Validate skips.
                textFile.ReadLine();
                string textLine;
                // Second pass: each data row becomes one invoice line. A row whose key differs
                // from the previous row first starts a new header, and its line is then added to
                // that header.
                while ((textLine = textFile.ReadLine()) != null)
                {
                    // A quoted field may hold commas, as in validation.
                    string[] data = SplitCsvLine(textLine);
                    // rowLine is 1 for the first data row after the header line.
                    rowLine++;                    
                    progressView.Progress++;
                    // The text sets the data row against a count that includes the header line,
                    // for example "Importing 10 of 11".
                    progressView.ProgressText = "Importing " + rowLine + " of " + progressView.Max;

                    // Only if a new invoice do we write the header first then we write the 6 items
                    if (lastInvoice != data[Convert.ToInt32(TemplateImport.InvoiceOrCreditNoteNumber) -1] ||
                            lastID != data[Convert.ToInt32(TemplateImport.TempID) -1])
                    {
                        // Grouping compares a row only with the row before it, so rows must be
                        // sorted by key. Rows keyed (T1, 100), (T1, 100), (T2, 100), (T1, 100)
                        // produce three headers, and the last is a second header for T1 and
                        // invoice 100.
                        itemNo = 0;
                        // This saves the header and lines built for the previous invoice before a
                        // new header is started. On the first row there is no previous invoice.
                        // A failure in this block, including the rethrown validation message, is
                        // shown for that invoice and the import carries on.
                        try {
                            // Null name and address fields on the previous header become empty
                            // strings, so none of them is saved as null. If no header has been
                            // built yet and the field is still null, this dereference throws, and
                            // the catch stays silent because of its null check.
                            if (_postedInvoiceMst.NAME == null) _postedInvoiceMst.NAME = "";
                            if (_postedInvoiceMst.ADDRESS_1 == null) _postedInvoiceMst.ADDRESS_1 = "";
                            if (_postedInvoiceMst.ADDRESS_2 == null) _postedInvoiceMst.ADDRESS_2 = "";
                            if (_postedInvoiceMst.ADDRESS_3 == null) _postedInvoiceMst.ADDRESS_3 = "";
                            if (_postedInvoiceMst.ADDRESS_4 == null) _postedInvoiceMst.ADDRESS_4 = "";
                            if (_postedInvoiceMst.ADDRESS_5 == null) _postedInvoiceMst.ADDRESS_5 = "";
                            if (_postedInvoiceMst.C_ADDRESS_1 == null) _postedInvoiceMst.C_ADDRESS_1 = "";
                            if (_postedInvoiceMst.C_ADDRESS_2 == null) _postedInvoiceMst.C_ADDRESS_2 = "";
                            if (_postedInvoiceMst.C_ADDRESS_3 == null) _postedInvoiceMst.C_ADDRESS_3 = "";
                            if (_postedInvoiceMst.C_ADDRESS_4 == null) _postedInvoiceMst.C_ADDRESS_4 = "";
                            if (_postedInvoiceMst.C_ADDRESS_5 == null) _postedInvoiceMst.C_ADDRESS_5 = "";

                            try
                            {
                                // The header being finished was already inserted when it was
                                // built. This save stores its later changes, such as totals, and
                                // inserts the lines attached to its PostedInvoiceDtls collection.
                                _context.SaveChanges();
                            }
                            catch (DbEntityValidationException dbEx)
                            {
                                // Every property-level message across all failing entities is
                                // flattened and joined with "; ", so two failures give "first;
                                // second" after the exception text. The new exception keeps the
                                // same error collection and is caught by the outer catch, which
                                // shows its message.
                                var errorMessages = dbEx.EntityValidationErrors
                                        .SelectMany(x => x.ValidationErrors)
                                        .Select(x => x.ErrorMessage);

                                var fullErrorMessage = string.Join("; ", errorMessages);
                                var exceptionMessage = dbEx.Message + " The validation errors are: " + fullErrorMessage;
                                throw new DbEntityValidationException(exceptionMessage, dbEx.EntityValidationErrors);
                            }
                            // The row view models are cleared only after a successful save. When
                            // the save fails, they are kept.
                            this._invoiceRows.Clear();
                        } catch (Exception ex)
                        {
                            // A rejected invoice still has its header in the database, from the
                            // save made when the header was built. Only its later changes and its
                            // lines are lost.
                            if (_postedInvoiceMst != null) Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Invoice not imported");
                        }

                        // Each invoice gets a fresh context. Entities that failed to save stay in
                        // the old context and are not retried by later saves.
                        _context = DbHelper.GetDb();

                        // Do the header
                        // Do the fields
                        _accountRef = data[Convert.ToInt32(TemplateImport.AccountID) - 1];
                        // The account reference is upper-cased before it is passed to the refresh
                        // below, so "abc01" and "ABC01" in the file reach the same account.
                        _accountRef = _accountRef.ToUpper();

                        // Get the latest account data from Sage in case its new or amended                           
                        Sdo.Instance.UpdateSalesRecordFromSage(_accountRef);

                        // Create the header record in the template
                        _postedInvoiceMst = new PostedInvoiceMst();
                        // Create returns an entity built by the context, which replaces the plain
                        // object made on the line before. Add then marks it for insertion, so the
                        // save at the end of this block inserts it.
                        _postedInvoiceMst = _context.PostedInvoiceMsts.Create();
                        _context.PostedInvoiceMsts.Add(_postedInvoiceMst);

                        // AccountID is read and upper-cased again on the header itself, so it
                        // matches _accountRef.
                        _postedInvoiceMst.AccountID = data[Convert.ToInt32(TemplateImport.AccountID) - 1];
                        _postedInvoiceMst.AccountID = _postedInvoiceMst.AccountID.ToUpper();
                        // The grouping key is updated as soon as a header starts, so the following
                        // rows with the same key only add lines.
                        lastID = data[Convert.ToInt32(TemplateImport.TempID) - 1];
                        lastInvoice = data[Convert.ToInt32(TemplateImport.InvoiceOrCreditNoteNumber) - 1];

                        // This causes the setup details to be refreshed, may be obsolete in time
                        Sdo.Instance.RefreshSetupData();
                        // Addresses and flags start empty or false. The account's addresses
                        // replace them if a sales record is found, and mapped file columns can
                        // replace them after that.
                        _postedInvoiceMst.ADDRESS_1 = "";
                        _postedInvoiceMst.ADDRESS_2 = "";
                        _postedInvoiceMst.ADDRESS_3 = "";
                        _postedInvoiceMst.ADDRESS_4 = "";
                        _postedInvoiceMst.ADDRESS_5 = "";
                        _postedInvoiceMst.C_ADDRESS_1 = "";
                        _postedInvoiceMst.C_ADDRESS_2 = "";
                        _postedInvoiceMst.C_ADDRESS_3 = "";
                        _postedInvoiceMst.C_ADDRESS_4 = "";
                        _postedInvoiceMst.C_ADDRESS_5 = "";
                        _postedInvoiceMst.InvCreditedInFull = false;
                        _postedInvoiceMst.CreditFromInv = false;
                        InvoiceGetSalesRecord();

                        // The invoice address set and the C_ address set are both filled from the
                        // same account address lines. Only the invoice address set can be
                        // overridden by file columns below.
                        if (SalesRecord != null)
                        {
                            _postedInvoiceMst.ADDRESS_1 = SalesRecord.Address1;
                            _postedInvoiceMst.ADDRESS_2 = SalesRecord.Address2;
                            _postedInvoiceMst.ADDRESS_3 = SalesRecord.Address3;
                            _postedInvoiceMst.ADDRESS_4 = SalesRecord.Address4;
                            _postedInvoiceMst.ADDRESS_5 = SalesRecord.Address5;
                            _postedInvoiceMst.C_ADDRESS_1 = SalesRecord.Address1;
                            _postedInvoiceMst.C_ADDRESS_2 = SalesRecord.Address2;
                            _postedInvoiceMst.C_ADDRESS_3 = SalesRecord.Address3;
                            _postedInvoiceMst.C_ADDRESS_4 = SalesRecord.Address4;
                            _postedInvoiceMst.C_ADDRESS_5 = SalesRecord.Address5;
                        }

                        //default empty strings
                        _postedInvoiceMst.LicencePORef = "";
                        _postedInvoiceMst.PRICEUPDATECODE = "";
                        _postedInvoiceMst.PO_NO = "";
                        // Every imported header is marked as posted.
                        _postedInvoiceMst.POSTED = true;

                        // these can be overriden by the import
                        InvoiceCopyFromSdoToTemplate();

                        // --------------------------------------------------------------------------------
                        // Fill in the details from the spreadsheet into the structure created
                        // Date fields first
                        // --------------------------------------------------------------------------------
                        _postedInvoiceMst.DateCreated = System.DateTime.Today;

                        // The current user is only a default; a mapped TAKEN_BY column replaces
                        // it.
                        _postedInvoiceMst.TAKEN_BY = Sdo.Instance.UserName;

                        // The type chosen here is always replaced near the end of this block,
                        // based on TransactionType. If the setting names a type that is not in
                        // InvoiceTypes, Array.IndexOf returns -1, and the code stays -1 until that
                        // point.
                        if (string.IsNullOrEmpty(Settings.Default.DefaultInvoiceType))
                        {
                            _postedInvoiceMst.INVOICE_TYPE_CODE = 0;
                            _postedInvoiceMst.INVOICE_TYPE = InvoiceTypes[0];
                        }
                        else
                        {
                            _postedInvoiceMst.INVOICE_TYPE = Settings.Default.DefaultInvoiceType;
                            _postedInvoiceMst.INVOICE_TYPE_CODE = (short)Array.IndexOf(InvoiceTypes, Settings.Default.DefaultInvoiceType);
                        }

                        // Frequency and payment type 3 are defaults that mapped columns replace.
                        _postedInvoiceMst.Frequency = Settings.Default.DefaultFrequency;
                        _postedInvoiceMst.PAYMENT_TYPE = 3;

                        // Each TemplateImport entry is a string holding a 1-based column number.
                        // TryParse tells whether the column is mapped, and the value is read at
                        // that number minus one, so "7" reads data[6]. An entry that is not a
                        // number leaves the header's default in place.
                        if (Int32.TryParse(TemplateImport.Frequency, out outi) == true)
                        {
                            _postedInvoiceMst.Frequency = data[Convert.ToInt32(TemplateImport.Frequency) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.FirstInvoiceDate, out outi) == true)
                        {
                            // Convert.ToDateTime parses with the current culture. An empty or
                            // unparsable cell throws out of this method, because this part of the
                            // loop has no catch. Empty cells are skipped only where the code
                            // checks for them first.
                            _postedInvoiceMst.FirstInvoiceDate = Convert.ToDateTime((data[Convert.ToInt32(TemplateImport.FirstInvoiceDate) - 1]));
                        }

                        if (Int32.TryParse(TemplateImport.ADDRESS_1, out outi) == true)
                        {
                            _postedInvoiceMst.ADDRESS_1 = data[Convert.ToInt32(TemplateImport.ADDRESS_1) - 1];
                            _postedInvoiceMst.ADDRESS_2 = "";
                            _postedInvoiceMst.ADDRESS_3 = "";
                            _postedInvoiceMst.ADDRESS_4 = "";
                            _postedInvoiceMst.ADDRESS_5 = "";
                        }
                        if (Int32.TryParse(TemplateImport.ADDRESS_2, out outi) == true)
                        {
                            _postedInvoiceMst.ADDRESS_2 = data[Convert.ToInt32(TemplateImport.ADDRESS_2) - 1];
                            _postedInvoiceMst.ADDRESS_3 = "";
                            _postedInvoiceMst.ADDRESS_4 = "";
                            _postedInvoiceMst.ADDRESS_5 = "";
                        }
                        if (Int32.TryParse(TemplateImport.ADDRESS_3, out outi) == true)
                        {
                            _postedInvoiceMst.ADDRESS_3 = data[Convert.ToInt32(TemplateImport.ADDRESS_3) - 1];
                            _postedInvoiceMst.ADDRESS_4 = "";
                            _postedInvoiceMst.ADDRESS_5 = "";
                        }
                        if (Int32.TryParse(TemplateImport.ADDRESS_4, out outi) == true)
                        {
                            _postedInvoiceMst.ADDRESS_4 = data[Convert.ToInt32(TemplateImport.ADDRESS_4) - 1];
                            _postedInvoiceMst.ADDRESS_5 = "";
                        }
                        if (Int32.TryParse(TemplateImport.ADDRESS_5, out outi) == true)
                        {
                            _postedInvoiceMst.ADDRESS_5 = data[Convert.ToInt32(TemplateImport.ADDRESS_5) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.CONTACT_NAME, out outi) == true)
                        {
                            _postedInvoiceMst.CONTACT_NAME = data[Convert.ToInt32(TemplateImport.CONTACT_NAME) - 1];
                        }
                        // Delivery address lines follow the same rule: each mapped line clears the
                        // lines after it.
                        if (Int32.TryParse(TemplateImport.DEL_ADDRESS_1, out outi) == true)
                        {
                            _postedInvoiceMst.DEL_ADDRESS_1 = data[Convert.ToInt32(TemplateImport.DEL_ADDRESS_1) - 1];
                            _postedInvoiceMst.DEL_ADDRESS_2 = "";
                            _postedInvoiceMst.DEL_ADDRESS_3 = "";
                            _postedInvoiceMst.DEL_ADDRESS_4 = "";
                            _postedInvoiceMst.DEL_ADDRESS_5 = "";
                        }
                        if (Int32.TryParse(TemplateImport.DEL_ADDRESS_2, out outi) == true)
                        {
                            _postedInvoiceMst.DEL_ADDRESS_2 = data[Convert.ToInt32(TemplateImport.DEL_ADDRESS_2) - 1];
                            _postedInvoiceMst.DEL_ADDRESS_3 = "";
                            _postedInvoiceMst.DEL_ADDRESS_4 = "";
                            _postedInvoiceMst.DEL_ADDRESS_5 = "";
                        }
                        if (Int32.TryParse(TemplateImport.DEL_ADDRESS_3, out outi) == true)
                        {
                            _postedInvoiceMst.DEL_ADDRESS_3 = data[Convert.ToInt32(TemplateImport.DEL_ADDRESS_3) - 1];
                            _postedInvoiceMst.DEL_ADDRESS_4 = "";
                            _postedInvoiceMst.DEL_ADDRESS_5 = "";
                        }
                        if (Int32.TryParse(TemplateImport.DEL_ADDRESS_4, out outi) == true)
                        {
                            _postedInvoiceMst.DEL_ADDRESS_4 = data[Convert.ToInt32(TemplateImport.DEL_ADDRESS_4) - 1];
                            _postedInvoiceMst.DEL_ADDRESS_5 = "";
                        }
                        if (Int32.TryParse(TemplateImport.DEL_ADDRESS_5, out outi) == true)
                        {
                            _postedInvoiceMst.DEL_ADDRESS_5 = data[Convert.ToInt32(TemplateImport.DEL_ADDRESS_5) - 1];
                        }

                        if (Int32.TryParse(TemplateImport.Analysis_1, out outi) == true)
                        {
                            _postedInvoiceMst.Analysis_1 = data[Convert.ToInt32(TemplateImport.Analysis_1) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.Analysis_2, out outi) == true)
                        {
                            _postedInvoiceMst.Analysis_2 = data[Convert.ToInt32(TemplateImport.Analysis_2) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.Analysis_3, out outi) == true)
                        {
                            _postedInvoiceMst.Analysis_3 = data[Convert.ToInt32(TemplateImport.Analysis_3) - 1];
                        }

                        // An empty licence PO date leaves the field unset instead of reaching
                        // Convert.ToDateTime.
                        if (Int32.TryParse(TemplateImport.LicencePODate, out outi) == true)
                        {
                            if (data[Convert.ToInt32(TemplateImport.LicencePODate) - 1] == "")
                            {
                            }
                            else
                            {
                                _postedInvoiceMst.LicencePODate = Convert.ToDateTime(data[Convert.ToInt32(TemplateImport.LicencePODate) - 1]);
                            }
                        }
                        if (Int32.TryParse(TemplateImport.LicencePORef, out outi) == true)
                        {
                            _postedInvoiceMst.LicencePORef = data[Convert.ToInt32(TemplateImport.LicencePORef) - 1];
                        }
                        // An empty price update code becomes null, replacing the empty-string
                        // default set above.
                        if (Int32.TryParse(TemplateImport.PRICEUPDATECODE, out outi) == true)
                        {
                            if (data[Convert.ToInt32(TemplateImport.PRICEUPDATECODE) - 1] == "")
                            {
                                _postedInvoiceMst.PRICEUPDATECODE = null;
                            }
                            else
                            {
                                _postedInvoiceMst.PRICEUPDATECODE = data[Convert.ToInt32(TemplateImport.PRICEUPDATECODE) - 1];
                            }
                        }

                        if (Int32.TryParse(TemplateImport.Analysis_3, out outi) == true)
                        {
                            _postedInvoiceMst.Analysis_3 = data[Convert.ToInt32(TemplateImport.Analysis_3) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.NOTES_1, out outi) == true)
                        {
                            _postedInvoiceMst.NOTES_1 = data[Convert.ToInt32(TemplateImport.NOTES_1) - 1];
                        }

                        if (Int32.TryParse(TemplateImport.NOTES_2, out outi) == true)
                        {
                            _postedInvoiceMst.NOTES_2 = data[Convert.ToInt32(TemplateImport.NOTES_2) - 1];
                        }

                        if (Int32.TryParse(TemplateImport.NOTES_3, out outi) == true)
                        {
                            _postedInvoiceMst.NOTES_3 = data[Convert.ToInt32(TemplateImport.NOTES_3) - 1];
                        }

                        if (Int32.TryParse(TemplateImport.CONSIGNMENT, out outi) == true)
                        {
                            _postedInvoiceMst.CONSIGNMENT = data[Convert.ToInt32(TemplateImport.CONSIGNMENT) - 1];
                        }

                        // Courier number, currency, payment type, invoice type code and carriage
                        // department all go through Convert.ToInt16. It throws on an empty cell or
                        // on a value outside -32768 to 32767.
                        if (Int32.TryParse(TemplateImport.COURIER_NUMBER, out outi) == true)
                        {
                            _postedInvoiceMst.COURIER_NUMBER = Convert.ToInt16(data[Convert.ToInt32(TemplateImport.COURIER_NUMBER) - 1]);
                        }
                        // The courier name is looked up in the courier cache. When a record is
                        // found, COURIER_NUMBER and COURIER_NAME both take its ID, so a courier
                        // with ID 4 is stored as number 4 and name "4", replacing any mapped
                        // courier number. If the lookup throws or gives no record, the catch
                        // leaves the raw name from the file and the earlier number.
                        if (Int32.TryParse(TemplateImport.COURIER_NAME, out outi) == true)
                        {
                            if (data[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1] == "")
                            {
                                _postedInvoiceMst.COURIER_NAME = null;
                            }
                            else
                            {
                                try
                                {
                                    _postedInvoiceMst.COURIER_NAME = data[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1];
                                    _courierRecord = Sdo.Instance.GetCourierRecordFromCache(data[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1]);
                                    _postedInvoiceMst.COURIER_NUMBER = (short)_courierRecord.ID;
                                    _postedInvoiceMst.COURIER_NAME = Convert.ToString(_courierRecord.ID);
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (Int32.TryParse(TemplateImport.AMOUNT_PREPAID, out outi) == true)
                        {
                            _postedInvoiceMst.AMOUNT_PREPAID = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.AMOUNT_PREPAID) - 1]);
                        }
                        if (Int32.TryParse(TemplateImport.BANK_ACCOUNT, out outi) == true)
                        {
                            _postedInvoiceMst.BANK_ACCOUNT = data[Convert.ToInt32(TemplateImport.BANK_ACCOUNT) - 1];
                        }

                        // CARR_TAX and CARR_GROSS read from the file are recalculated below
                        // whenever a carriage tax code and a positive carriage net are present.
                        if (Int32.TryParse(TemplateImport.CARR_DEPT_NUMBER, out outi) == true)
                        {
                            _postedInvoiceMst.CARR_DEPT_NUMBER = Convert.ToInt16(data[Convert.ToInt32(TemplateImport.CARR_DEPT_NUMBER) - 1]);
                        }
                        if (Int32.TryParse(TemplateImport.CARR_GROSS, out outi) == true)
                        {
                            _postedInvoiceMst.CARR_GROSS = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.CARR_GROSS) - 1]);
                        }
                        if (Int32.TryParse(TemplateImport.CARR_NET, out outi) == true)
                        {
                            _postedInvoiceMst.CARR_NET = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.CARR_NET) - 1]);
                        }
                        if (Int32.TryParse(TemplateImport.CARR_NOM_CODE, out outi) == true)
                        {
                            _postedInvoiceMst.CARR_NOM_CODE = data[Convert.ToInt32(TemplateImport.CARR_NOM_CODE) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.CARR_TAX, out outi) == true)
                        {
                            _postedInvoiceMst.CARR_TAX = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.CARR_TAX) - 1]);

                        }
                        if (Int32.TryParse(TemplateImport.CARR_TAX_CODE, out outi) == true)
                        {
                            _postedInvoiceMst.CARR_TAX_CODE = data[Convert.ToInt32(TemplateImport.CARR_TAX_CODE) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.CURRENCY, out outi) == true)
                        {
                            _postedInvoiceMst.CURRENCY = Convert.ToInt16(data[Convert.ToInt32(TemplateImport.CURRENCY) - 1]);
                        }               
                        if (Int32.TryParse(TemplateImport.CUST_ORDER_NUMBER, out outi) == true)
                        {
                            _postedInvoiceMst.CUST_ORDER_NUMBER = data[Convert.ToInt32(TemplateImport.CUST_ORDER_NUMBER) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.CUST_TEL_NUMBER, out outi) == true)
                        {
                            _postedInvoiceMst.CUST_TEL_NUMBER = data[Convert.ToInt32(TemplateImport.CUST_TEL_NUMBER) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.DEL_NAME, out outi) == true)
                        {
                            _postedInvoiceMst.DEL_NAME = data[Convert.ToInt32(TemplateImport.DEL_NAME) - 1];
                        }
                        // A mapped invoice type code is replaced near the end of this block, based
                        // on TransactionType.
                        if (Int32.TryParse(TemplateImport.INVOICE_TYPE_CODE, out outi) == true)
                        {
                            _postedInvoiceMst.INVOICE_TYPE_CODE = Convert.ToInt16(data[Convert.ToInt32(TemplateImport.INVOICE_TYPE_CODE) - 1]);
                        }
                        if (Int32.TryParse(TemplateImport.NAME, out outi) == true)
                        {
                            _postedInvoiceMst.NAME = data[Convert.ToInt32(TemplateImport.NAME) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.PAYMENT_REF, out outi) == true)
                        {
                            _postedInvoiceMst.PAYMENT_REF = data[Convert.ToInt32(TemplateImport.PAYMENT_REF) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.PAYMENT_TYPE, out outi) == true)
                        {
                            _postedInvoiceMst.PAYMENT_TYPE = Convert.ToInt16(data[Convert.ToInt32(TemplateImport.PAYMENT_TYPE) - 1]);
                        }
                        if (Int32.TryParse(TemplateImport.ORDER_NUMBER, out outi) == true)
                        {
                            _postedInvoiceMst.ORDER_NUMBER = data[Convert.ToInt32(TemplateImport.ORDER_NUMBER) - 1];
                        }

                        if (Int32.TryParse(TemplateImport.CUST_ORDER_NUMBER, out outi) == true)
                        {
                            _postedInvoiceMst.CUST_ORDER_NUMBER = data[Convert.ToInt32(TemplateImport.CUST_ORDER_NUMBER) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.CUST_TEL_NUMBER, out outi) == true)
                        {
                            _postedInvoiceMst.CUST_TEL_NUMBER = data[Convert.ToInt32(TemplateImport.CUST_TEL_NUMBER) - 1];
                        }

                        // we don't use it in the template, but we use it here
                        if (Int32.TryParse(TemplateImport.InvoiceOrCreditNote, out outi) == true)
                        {
                            // Only the exact value "C" makes the header a credit note below. Any
                            // other value, including "c" or an empty cell, gives an invoice.
                            _postedInvoiceMst.TransactionType = data[Convert.ToInt32(TemplateImport.InvoiceOrCreditNote) - 1];
                        }

                        // This should actually be in the template, because it will need to be created
                        if (Int32.TryParse(TemplateImport.InvoiceOrCreditNoteNumber, out outi) == true)
                        {
                            // InvoiceNo must parse as a whole number. The same text is also half
                            // of the grouping key compared on every row.
                            _postedInvoiceMst.InvoiceNo = Convert.ToInt32(data[Convert.ToInt32(TemplateImport.InvoiceOrCreditNoteNumber) - 1]);
                        }

                        if (Int32.TryParse(TemplateImport.InvoiceOrCreditNotesDate, out outi) == true)
                        {
                            _postedInvoiceMst.INVOICE_DATE = Convert.ToDateTime(data[Convert.ToInt32(TemplateImport.InvoiceOrCreditNotesDate) - 1]);
                        }

                        // This should actually be in the template, because it will need to be created
                        if (Int32.TryParse(TemplateImport.CreditFromDate, out outi) == true)
                        {
                            // An empty credit period date leaves the field unset.
                            if (data[Convert.ToInt32(TemplateImport.CreditFromDate) - 1] == "")
                            { }
                            else
                            {
                                _postedInvoiceMst.CreditNoteStartDate = Convert.ToDateTime(data[Convert.ToInt32(TemplateImport.CreditFromDate) - 1]);
                            }
                        }

                        // This should actually be in the template, because it will need to be created
                        if (Int32.TryParse(TemplateImport.CreditToDate, out outi) == true)
                        {
                            if (data[Convert.ToInt32(TemplateImport.CreditToDate) - 1] == "")
                            { }
                            else
                            {
                                _postedInvoiceMst.CreditNoteEndDate = Convert.ToDateTime(data[Convert.ToInt32(TemplateImport.CreditToDate) - 1]);
                            }
                        }

                        // This should actually be in the template, because it will need to be created
                        if (Int32.TryParse(TemplateImport.PO_END_DATE, out outi) == true)
                        {
                            // Unlike the licence PO and credit dates, the three PO date columns
                            // are converted without an empty check.
                            _postedInvoiceMst.PO_END_DATE = Convert.ToDateTime(data[Convert.ToInt32(TemplateImport.PO_END_DATE) - 1]);
                        }

                        if (Int32.TryParse(TemplateImport.PO_START_DATE, out outi) == true)
                        {
                            _postedInvoiceMst.PO_START_DATE = Convert.ToDateTime(data[Convert.ToInt32(TemplateImport.PO_START_DATE) - 1]);
                        }
                        if (Int32.TryParse(TemplateImport.PO_RECEIVED_DATE, out outi) == true)
                        {
                            _postedInvoiceMst.PO_RECEIVED_DATE = Convert.ToDateTime(data[Convert.ToInt32(TemplateImport.PO_RECEIVED_DATE) - 1]); 
                        }

                        if (Int32.TryParse(TemplateImport.PO_REQUIRED, out outi) == true)
                        {
                            // Matching is exact and case-sensitive. "1", "Y", "T" and "Yes" give
                            // true, while "y", "yes" or any unlisted text falls to the default of
                            // false. A mapped PO_NO column later forces true regardless.
                            switch (data[Convert.ToInt32(TemplateImport.PO_REQUIRED) - 1])
                            {
                                case "0":
                                    _postedInvoiceMst.PO_REQUIRED = false;
                                    break;
                                case "1":
                                    _postedInvoiceMst.PO_REQUIRED = true;
                                    break;

                                case "Y":
                                    _postedInvoiceMst.PO_REQUIRED = true;
                                    break;
                                case "N":
                                    _postedInvoiceMst.PO_REQUIRED = false;
                                    break;
                                case "T":
                                    _postedInvoiceMst.PO_REQUIRED = true;
                                    break;
                                case "F":
                                    _postedInvoiceMst.PO_REQUIRED = false;
                                    break;
                                case "Yes":
                                    _postedInvoiceMst.PO_REQUIRED = true;
                                    break;
                                case "No":
                                    _postedInvoiceMst.PO_REQUIRED = false;
                                    break;

                                default:
                                    _postedInvoiceMst.PO_REQUIRED = false;
                                    break;
                            }
                        }

                        // This should actually be in the template, because it will need to be created
                        if (Int32.TryParse(TemplateImport.PartofFullCredit, out outi) == true)
                        {
                            // Only "Full" or "FULL" changes anything. "Part", "PART" and an empty
                            // cell are accepted with no change, and any other text is logged as a
                            // validation error.
                            switch (data[Convert.ToInt32(TemplateImport.PartofFullCredit) - 1])
                            {
                                case "Full":
                                case "FULL":
                                    if (Int32.TryParse(TemplateImport.CreditInvoiceNo, out outi) == true)
                                    {
                                        // A full credit needs the credited invoice's number
                                        // column. The credit header is flagged here. Through
                                        // separate contexts, the original header is then marked as
                                        // credited in full, and its template's posted count is
                                        // lowered by one.
                                        _postedInvoiceMst.CreditFromInv = true;

                                        // invDB reads without tracking, and upDB loads tracked
                                        // copies by key so that their changes can be saved. Only
                                        // originals already in the database are found, which means
                                        // invoices saved earlier in this run. If the original
                                        // appears later in the file, the loop body does not run,
                                        // but CreditFromInv stays true.
                                        var invDB = DbHelper.GetDb();
                                        int IntInvNo = Convert.ToInt32(data[Convert.ToInt32(TemplateImport.CreditInvoiceNo) - 1]);
                                        var invData = invDB.PostedInvoiceMsts.Where(tm => tm.InvoiceNo == IntInvNo).AsNoTracking();

                                        // There will only be one invoice in this set. Use it to get key for T & PIH tables
                                        var upDB = DbHelper.GetDb();

                                        foreach (var invoice in invData)
                                        {
                                            // The credit header keeps the original's posting
                                            // number in OriginalPostingNo.
                                            _postedInvoiceMst.OriginalPostingNo = invoice.Post_Number;

                                            // Get a writeable PostedInvoice since postedinvoice is readonly
                                            var invHeader = upDB.PostedInvoiceMsts.Find(invoice.Post_Number);
                                            invHeader.InvCreditedInFull = true;

                                            var tempDetails = upDB.TemplateMsts.Find(invoice.TempNumber);
                                            tempDetails.NoOfInvPosted = tempDetails.NoOfInvPosted - 1;
                                        }

                                        // These updates are saved at once on their own context,
                                        // whether or not the credit note itself saves later.
                                        upDB.SaveChanges();

                                        upDB.Dispose();

                                        invDB.Dispose();
                                    }

                                    break;
                                case "Part":
                                case "PART":
                                    break;
                                case "":
                                    break;

                                default:
                                    // The error goes into the same validation list checked at the
                                    // start. The header is still built and saved.
                                    _ValidationList.Add(new ValidationError()
                                    {
                                        ImportRow = Convert.ToString(rowLine),
                                        ImportColumn = TemplateImport.InvoiceOrCreditNote,
                                        ImportError = "Part or full Credit must be Part, Full or left empty"
                                    });
                                    break;
                            }
                        }

                        if (Int32.TryParse(TemplateImport.PO_NO, out outi) == true)
                        {
                            // A PO required is enough
                            _postedInvoiceMst.PO_NO = data[Convert.ToInt32(TemplateImport.PO_NO) - 1];
                            // Mapping the PO number column sets PO_REQUIRED to true even when the
                            // cell is empty, overriding the PO_REQUIRED column.
                            _postedInvoiceMst.PO_REQUIRED = true;
                        }
                        if (Int32.TryParse(TemplateImport.TAKEN_BY, out outi) == true)
                        {
                            // A mapped TAKEN_BY replaces the current-user default set above.
                            _postedInvoiceMst.TAKEN_BY = data[Convert.ToInt32(TemplateImport.TAKEN_BY) - 1];
                        }
                        if (Int32.TryParse(TemplateImport.TempName, out outi) == true)
                        {
                            // TempName is the only link to a template; the template is looked up
                            // by this name below.
                            _postedInvoiceMst.TempName = data[Convert.ToInt32(TemplateImport.TempName) - 1];
                        }

                        if (_postedInvoiceMst.TransactionType == "C")
                        {
                            // Credits get type code 3 and invoices get code 0, each with the
                            // matching InvoiceTypes entry. This overrides the settings default and
                            // any mapped INVOICE_TYPE_CODE.
                            _postedInvoiceMst.INVOICE_OR_CREDIT = "C";
                            _postedInvoiceMst.INVOICE_TYPE_CODE = 3;
                            _postedInvoiceMst.INVOICE_TYPE = InvoiceTypes[3];
                        }
                        else
                        {
                            _postedInvoiceMst.INVOICE_OR_CREDIT = "I";
                            _postedInvoiceMst.INVOICE_TYPE_CODE = 0;
                            _postedInvoiceMst.INVOICE_TYPE = InvoiceTypes[0];
                        }

                        // These will be calculated once all the items are added. Do not set net, gross on consecutive records                        
                        _postedInvoiceMst.ITEMS_GROSS = 0;
                        // INVOICE_NET and INVOICE_TAX are not reset with these fields, but they
                        // are copied from the item totals after each line is added.
                        _postedInvoiceMst.ITEMS_NET = 0;
                        _postedInvoiceMst.ITEMS_TAX = 0;
                        _postedInvoiceMst.NET_AMOUNT_1 = 0;
                        _postedInvoiceMst.NET_AMOUNT_2 = 0;
                        _postedInvoiceMst.NET_AMOUNT_3 = 0;
                        _postedInvoiceMst.NET_AMOUNT_4 = 0;
                        _postedInvoiceMst.NET_AMOUNT_5 = 0;
                        _postedInvoiceMst.TAX_AMOUNT_1 = 0;
                        _postedInvoiceMst.TAX_AMOUNT_2 = 0;
                        _postedInvoiceMst.TAX_AMOUNT_3 = 0;
                        _postedInvoiceMst.TAX_AMOUNT_4 = 0;
                        _postedInvoiceMst.TAX_AMOUNT_5 = 0;
                        _postedInvoiceMst.TAX_RATE_1 = 0;
                        _postedInvoiceMst.TAX_RATE_2 = 0;
                        _postedInvoiceMst.TAX_RATE_3 = 0;
                        _postedInvoiceMst.TAX_RATE_4 = 0;
                        _postedInvoiceMst.TAX_RATE_5 = 0;
                        _postedInvoiceMst.INVOICE_GROSS = 0;


                        // --------------------------------------------------------------------------------
                        // Count up the number of postings we have made on this template
                        // --------------------------------------------------------------------------------

                        var db = DbHelper.GetDb();

                        // The template is found by exact name in a separate, untracked query. If
                        // several templates share the name, the last one read supplies the number.
                        // If none matches, TempNumber and NoOfPosting are not set here.
                        string StrTempName;

                        StrTempName = _postedInvoiceMst.TempName;
                        var tm1 = db.TemplateMsts.Where(tm => tm.TempName == StrTempName).AsNoTracking();

                        foreach (var t in tm1)
                        {
                            _postedInvoiceMst.TempNumber = t.TempNumber;

                            // A non-credit's posting number is the template's stored count plus
                            // one, with a null count treated as zero. A credit gets 0.
                            if (_postedInvoiceMst.TransactionType != "C")
                            {
                                if (t.NoOfInvPosted==null)
                                    {
                                    _postedInvoiceMst.NoOfPosting = 1;
                                }
                            else
                                {
                                    _postedInvoiceMst.NoOfPosting = t.NoOfInvPosted + 1;
                                }
                            }
                            else
                            {                               
                                _postedInvoiceMst.NoOfPosting = 0;
                            }
                        }

                        db.Dispose();

                        // For non-credits, the in-run tables then replace that number: the first
                        // header for a template in this run gets 1, the next gets 2, and so on.
                        // With templates 12, 12, 15 in that order, slot 0 becomes 12 with counts 1
                        // then 2, and slot 1 becomes 15 with count 1, giving NoOfPosting 1, 2, 1.
                        // The database-based number stays only when all 6000 slots hold other
                        // templates.
                        if (_postedInvoiceMst.TransactionType != "C")
                        {
                            for (int indx = 0; indx < 6000; indx++)
                            {
                                if (_postedInvoiceMst.TempNumber == newempIin[indx])
                                {
                                    newempDin[indx]++;
                                    _postedInvoiceMst.NoOfPosting = newempDin[indx];
                                    break;
                                }
                                else 
                                    {
                                    if (newempIin[indx] == 0)
                                        {
                                            newempIin[indx] = Convert.ToInt32(_postedInvoiceMst.TempNumber);
                                            newempDin[indx]++;
                                            _postedInvoiceMst.NoOfPosting = newempDin[indx];
                                            break;
                                        }
                                    }
                            }
                        }
                        // --------------------------------------------------------------------------------
                        // Carriage Tax first
                        // --------------------------------------------------------------------------------
                        if (!string.IsNullOrEmpty((_postedInvoiceMst.CARR_TAX_CODE)) &&
                            (_postedInvoiceMst.CARR_NET != null && _postedInvoiceMst.CARR_NET > 0))
                        {
                            // Carriage tax is recomputed from the cached rate, replacing any
                            // imported CARR_TAX and CARR_GROSS. Net 50 at rate 20 gives tax 10 and
                            // gross 60. The pair is then passed to AddTaxAnalysis, as each line's
                            // tax is below.
                            _postedInvoiceMst.CARR_TAX = ((_postedInvoiceMst.CARR_NET*
                                                           (Sdo.Instance.GetTaxCodeRecordFromCache(_postedInvoiceMst.CARR_TAX_CODE).Rate))/
                                                          100);
                            _postedInvoiceMst.CARR_GROSS = _postedInvoiceMst.CARR_NET + _postedInvoiceMst.CARR_TAX;

                            AddTaxAnalysis(_postedInvoiceMst.CARR_TAX_CODE, _postedInvoiceMst.CARR_NET,
                                           _postedInvoiceMst.CARR_TAX);
                        }

                        // This save inserts the new header; any full-credit changes were already
                        // saved before it. The save makes the header's Post_Number available for
                        // its lines to copy. It sits outside the try block, so a failure here ends
                        // the whole method.
                        _context.SaveChanges();
                        // The summary entry names the header as TempNumber and InvoiceNo joined by
                        // a colon, for example "12:100".
                        ImportList.Add(new ImportedTemplate()
                        {
                            ImportedTemplateNumber = Convert.ToString(_postedInvoiceMst.TempNumber) + ":" +
                                                     Convert.ToString(_postedInvoiceMst.InvoiceNo),
                            ImportedTemplateName = _postedInvoiceMst.TempName,
                            ImportedTemplateAccount = _postedInvoiceMst.AccountID
                        });
                    }
                    // Each row is one line, and the first line of an invoice gets ITEM_NUMBER 1.
                    // Convert.ToInt16 throws if one invoice has more than 32767 lines.
                    itemNo++;
                    // Add the item details to this context. Need to be able to find the header id to add as FK
                    _postedInvoiceDtl = new PostedInvoiceDtl();
                    // The header keys copied onto the line are the values after the header was
                    // saved.
                    _postedInvoiceDtl.TempNumber = _postedInvoiceMst.TempNumber;
                    _postedInvoiceDtl.Post_Number = _postedInvoiceMst.Post_Number;
                    _postedInvoiceDtl.INVOICE_NO = _postedInvoiceMst.InvoiceNo;
                    _postedInvoiceDtl.ITEM_NUMBER = Convert.ToInt16(itemNo);
                    // The line starts with unit "Each", no discount and tax rate 0. The stock
                    // record and mapped columns below may replace these.
                    _postedInvoiceDtl.UNIT_OF_SALE = "Each";
                    _postedInvoiceDtl.SERVICE_FLAG = 0;
                    _postedInvoiceDtl.DISCOUNT_AMOUNT = 0;
                    _postedInvoiceDtl.DISCOUNT_RATE = 0;
                    _postedInvoiceDtl.TAX_RATE = 0;

                    if (Int32.TryParse(TemplateImport.STOCK_CODE, out outi) == true)
                    {
                        // The stock code is tried as written, then upper-cased. A match on the
                        // upper-cased form also stores the code upper-cased, so "abc" found as
                        // "ABC" is saved as "ABC".
                        _postedInvoiceDtl.STOCK_CODE = data[Convert.ToInt32(TemplateImport.STOCK_CODE) - 1];
                        _stockRecord = Sdo.Instance.GetStockRecordFromCache(_postedInvoiceDtl.STOCK_CODE);
                        if (_stockRecord == null)
                        {
                            _stockCode = _postedInvoiceDtl.STOCK_CODE;
                            _stockCode = _stockCode.ToUpper();
                            _stockRecord = Sdo.Instance.GetStockRecordFromCache(_stockCode);
                            if (_stockRecord == null)
                            {
                                // With no stock record, the line has no description, price 0 and
                                // service flag 0. The exact code "S3" is the one exception and
                                // gets service flag 2. The unit of sale stays "Each".
                                _postedInvoiceDtl.DESCRIPTION = "";
                                _postedInvoiceDtl.UNIT_PRICE = 0;
                                _postedInvoiceDtl.SERVICE_FLAG = 0;
                                _postedInvoiceDtl.SERVICE_FLAG = 0;

                                if (_postedInvoiceDtl.STOCK_CODE == "S3") _postedInvoiceDtl.SERVICE_FLAG = 2;
                                // Do not take default unit of sale, set to Each as invoices have an Each default
                            }
                            else
                            {
                                _postedInvoiceDtl.STOCK_CODE = _stockCode;
                                _postedInvoiceDtl.DESCRIPTION = _stockRecord.Description;
                                _postedInvoiceDtl.DEPT_NUMBER = _stockRecord.DeptNumber;
                                _postedInvoiceDtl.NOMINAL_CODE = _stockRecord.NominalCode;
                                // Tax codes are stored with a "T" prefix, so a stock tax code of 1
                                // becomes "T1".
                                _postedInvoiceDtl.TAX_CODE = "T" + _stockRecord.TaxCode;
                                _postedInvoiceDtl.UNIT_OF_SALE = _stockRecord.UnitofSale;
                                _postedInvoiceDtl.SERVICE_FLAG = (short)_stockRecord.ItemType;
                            }
                        }
                        else
                        {
                            _postedInvoiceDtl.DESCRIPTION = _stockRecord.Description;
                            _postedInvoiceDtl.DEPT_NUMBER = _stockRecord.DeptNumber;
                            _postedInvoiceDtl.NOMINAL_CODE = _stockRecord.NominalCode;
                            _postedInvoiceDtl.TAX_CODE = "T" + _stockRecord.TaxCode;
                            _postedInvoiceDtl.UNIT_OF_SALE = _stockRecord.UnitofSale;
                            // This was dropped - must pick it up
                            _postedInvoiceDtl.SERVICE_FLAG = (short)_stockRecord.ItemType;
                        }
                    }
                    // Quantity defaults to 1 when no quantity column is mapped.
                    _postedInvoiceDtl.QUANTITY = 1;
                    if (Int32.TryParse(TemplateImport.QUANTITY, out outi) == true)
                    {
                        // Negative quantities, prices, discount amounts, net amounts and tax
                        // amounts are stored as their positive values, so -3 becomes 3. Discount
                        // and tax rates are taken as given.
                        if (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.QUANTITY) - 1]) < 0)
                        {
                            _postedInvoiceDtl.QUANTITY = (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.QUANTITY) - 1]) * -1);
                        }
                        else
                        {
                            _postedInvoiceDtl.QUANTITY = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.QUANTITY) - 1]);
                        }
                    }

                    if (Int32.TryParse(TemplateImport.UNIT_PRICE, out outi) == true)
                    {
                        if (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.UNIT_PRICE) - 1]) < 0)
                        {
                            _postedInvoiceDtl.UNIT_PRICE = (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.UNIT_PRICE) - 1]) * -1);
                        }
                        else
                        {
                            _postedInvoiceDtl.UNIT_PRICE = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.UNIT_PRICE) - 1]);
                        }
                    }

                    if (Int32.TryParse(TemplateImport.DISCOUNT_AMOUNT, out outi) == true)
                    {
                        if (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.DISCOUNT_AMOUNT) - 1]) < 0)
                        {
                            _postedInvoiceDtl.DISCOUNT_AMOUNT = (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.DISCOUNT_AMOUNT) - 1]) * -1);
                        }
                        else
                        {
                            _postedInvoiceDtl.DISCOUNT_AMOUNT = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.DISCOUNT_AMOUNT) - 1]);
                        }
                    }
                    if (Int32.TryParse(TemplateImport.DISCOUNT_RATE, out outi) == true)
                    {
                        _postedInvoiceDtl.DISCOUNT_RATE = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.DISCOUNT_RATE) - 1]);
                    }
                    // A mapped tax code replaces the stock one, and the account override below may
                    // then replace it. The same column is read again after the override, so a
                    // mapped tax code column has the final say.
                    if (Int32.TryParse(TemplateImport.TAX_CODE, out outi) == true)
                    {
                        _postedInvoiceDtl.TAX_CODE = data[Convert.ToInt32(TemplateImport.TAX_CODE) - 1];
                    }

                    // When the account's tax override is 1, the line takes "T" plus the account's
                    // default tax code formatted with the invariant culture, for example "T1".
                    if (SalesRecord.OverrideProductTax==1)
                    {
                        _postedInvoiceDtl.TAX_CODE = "T" + SalesRecord.DefTaxCode.ToString(CultureInfo.InvariantCulture);
                    }

                    // The account's default nominal code likewise replaces the stock one, but a
                    // mapped NOMINAL_CODE column read later wins.
                    if (SalesRecord.OverrideProductNom==1)
                    {
                        _postedInvoiceDtl.NOMINAL_CODE = SalesRecord.DefNomCode;
                    }
                    // Calculate the net amount. Should not be imported
                    _postedInvoiceDtl.NET_AMOUNT = _postedInvoiceDtl.QUANTITY * _postedInvoiceDtl.UNIT_PRICE;

                    // Net is quantity times price, less the discount. For example, 2 at 50 is 100.
                    // A discount amount of 5 gives 95; with no amount, a rate of 10 gives a
                    // discount of 10 and a net of 90. A mapped NET_AMOUNT column later replaces
                    // this result, but not the discount fields.
                    if (_postedInvoiceDtl.DISCOUNT_AMOUNT > 0)
                    {
                        // The discount amount has priority over the discount rate. When both are provided, do not use rate
                        _postedInvoiceDtl.NET_AMOUNT = _postedInvoiceDtl.NET_AMOUNT - _postedInvoiceDtl.DISCOUNT_AMOUNT;
                    }
                    else
                    {
                        if (_postedInvoiceDtl.DISCOUNT_RATE > 0)
                        {
                            _postedInvoiceDtl.DISCOUNT_AMOUNT = (_postedInvoiceDtl.NET_AMOUNT * _postedInvoiceDtl.DISCOUNT_RATE) / 100;
                            _postedInvoiceDtl.NET_AMOUNT = _postedInvoiceDtl.NET_AMOUNT - _postedInvoiceDtl.DISCOUNT_AMOUNT;
                        }
                    }
                    
                    if (Int32.TryParse(TemplateImport.COMMENT_1, out outi) == true)
                    {
                        _postedInvoiceDtl.COMMENT_1 = data[Convert.ToInt32(TemplateImport.COMMENT_1) - 1];
                    }
                    if (Int32.TryParse(TemplateImport.COMMENT_2, out outi) == true)
                    {
                        _postedInvoiceDtl.COMMENT_2 = data[Convert.ToInt32(TemplateImport.COMMENT_2) - 1];
                    }

                    if (Int32.TryParse(TemplateImport.DESCRIPTION, out outi) == true)
                    {
                        // A mapped description replaces the stock description, or the empty one
                        // set when no stock record was found.
                        _postedInvoiceDtl.DESCRIPTION = data[Convert.ToInt32(TemplateImport.DESCRIPTION) - 1];
                    }
                    if (Int32.TryParse(TemplateImport.DEPARTMENT_NUMBER, out outi) == true)
                    {
                        _postedInvoiceDtl.DEPT_NUMBER = Convert.ToInt16(data[Convert.ToInt32(TemplateImport.DEPARTMENT_NUMBER) - 1]);
                    }
                    if (Int32.TryParse(TemplateImport.JOB_NUMBER, out outi) == true)
                    {
                        _postedInvoiceDtl.JOB_NUMBER = data[Convert.ToInt32(TemplateImport.JOB_NUMBER) - 1];
                    }
                    if (Int32.TryParse(TemplateImport.JobReference, out outi) == true)
                    {
                        _postedInvoiceDtl.JobReference = data[Convert.ToInt32(TemplateImport.JobReference) - 1];
                    }

                    if (Int32.TryParse(TemplateImport.NET_AMOUNT, out outi) == true)
                    {
                        // When mapped, the file's net amount overrides the computed net, and the
                        // tax below is based on it.
                        if (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.NET_AMOUNT) - 1]) < 0)
                        {
                            _postedInvoiceDtl.NET_AMOUNT = (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.NET_AMOUNT) - 1]) * -1);
                        }
                        else
                        {
                            _postedInvoiceDtl.NET_AMOUNT = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.NET_AMOUNT) - 1]);
                        }
                    }
                    if (Int32.TryParse(TemplateImport.NOMINAL_CODE, out outi) == true)
                    {
                        _postedInvoiceDtl.NOMINAL_CODE = data[Convert.ToInt32(TemplateImport.NOMINAL_CODE) - 1];
                    }
                    if (Int32.TryParse(TemplateImport.TAX_CODE, out outi) == true)
                    {
                        _postedInvoiceDtl.TAX_CODE = data[Convert.ToInt32(TemplateImport.TAX_CODE) - 1];
                    }
                    if (Int32.TryParse(TemplateImport.TAX_AMOUNT, out outi) == true)
                    {
                        // An imported tax amount survives only when the line has no tax code or no
                        // positive net. Otherwise it is recomputed below.
                        if (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.TAX_AMOUNT) - 1]) < 0)
                        {
                            _postedInvoiceDtl.TAX_AMOUNT = (Convert.ToDouble(data[Convert.ToInt32(TemplateImport.TAX_AMOUNT) - 1]) * -1);
                        }
                        else
                        {
                            _postedInvoiceDtl.TAX_AMOUNT = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.TAX_AMOUNT) - 1]);
                        }
                    }

                    if (Int32.TryParse(TemplateImport.TAX_RATE, out outi) == true)
                    {
                        _postedInvoiceDtl.TAX_RATE = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.TAX_RATE) - 1]);
                    }

                    // With no rate from the file, the rate is taken from the cached tax code
                    // record. The tax amount below uses that record's rate directly, not TAX_RATE.
                    if (_postedInvoiceDtl.TAX_RATE == 0)
                    {
                        // Caters to timing problem in code. Tax_Amount is calculated after initial TAX_RATE update. Only calculate if NET_AMOUNT > 0
                        if (!string.IsNullOrEmpty(_postedInvoiceDtl.TAX_CODE))
                        {
                            _postedInvoiceDtl.TAX_RATE = Sdo.Instance.GetTaxCodeRecordFromCache(_postedInvoiceDtl.TAX_CODE).Rate;
                        }
                    }

                        if (Int32.TryParse(TemplateImport.TEXT, out outi) == true)
                    {
                        _postedInvoiceDtl.TEXT = data[Convert.ToInt32(TemplateImport.TEXT) - 1];
                    }
                    if (Int32.TryParse(TemplateImport.UNIT_OF_SALE, out outi) == true)
                    {
                        _postedInvoiceDtl.UNIT_OF_SALE = data[Convert.ToInt32(TemplateImport.UNIT_OF_SALE) - 1];
                    }
                    if (Int32.TryParse(TemplateImport.UNITS, out outi) == true)
                    {
                        // An unparsable units value is ignored, and UNITS is left unset.
                        try
                        {
                            _postedInvoiceDtl.UNITS = Convert.ToDouble(data[Convert.ToInt32(TemplateImport.UNITS) - 1]);
                        }
                        catch
                        {
                        }
                    }
                    if (Int32.TryParse(TemplateImport.MODULE, out outi) == true)
                    {
                        // An empty module cell is stored as null.
                        if (data[Convert.ToInt32(TemplateImport.MODULE) - 1] == "")
                        {
                            _postedInvoiceDtl.MODULE = null;
                        }
                        else
                        {
                            _postedInvoiceDtl.MODULE = data[Convert.ToInt32(TemplateImport.MODULE) - 1];
                        }
                    }

                    // --------------------------------------------------------------------------------
                    // Once the net is available, calculate tax and gross
                    // --------------------------------------------------------------------------------
                    // M1646 Fix 
                    if (!string.IsNullOrEmpty((_postedInvoiceDtl.TAX_CODE)) && (_postedInvoiceDtl.NET_AMOUNT > 0))
                    {
                        // Tax is net times the cached rate over 100, so net 90 at rate 20 gives
                        // tax 18 and gross 108. Only lines with a tax code and a positive net
                        // reach this point. Other lines add nothing to the header totals and get
                        // no GROSS_AMOUNT here.
                        _postedInvoiceDtl.TAX_AMOUNT = (_postedInvoiceDtl.NET_AMOUNT * Sdo.Instance.GetTaxCodeRecordFromCache(_postedInvoiceDtl.TAX_CODE).Rate) / 100;                            
                        _postedInvoiceDtl.GROSS_AMOUNT = _postedInvoiceDtl.NET_AMOUNT + _postedInvoiceDtl.TAX_AMOUNT;
                        AddTaxAnalysis(_postedInvoiceDtl.TAX_CODE, _postedInvoiceDtl.NET_AMOUNT, _postedInvoiceDtl.TAX_AMOUNT);
                        // The line is added to the header's item totals. For lines of 90/18/108
                        // and 50/10/60, the totals reach net 140, tax 28 and gross 168.
                        _postedInvoiceMst.ITEMS_GROSS = _postedInvoiceMst.ITEMS_GROSS + _postedInvoiceDtl.GROSS_AMOUNT;
                        _postedInvoiceMst.ITEMS_NET = _postedInvoiceMst.ITEMS_NET + _postedInvoiceDtl.NET_AMOUNT;
                        _postedInvoiceMst.ITEMS_TAX = _postedInvoiceMst.ITEMS_TAX + _postedInvoiceDtl.TAX_AMOUNT;
                        _postedInvoiceMst.INVOICE_NET = _postedInvoiceMst.INVOICE_NET + _postedInvoiceDtl.NET_AMOUNT;
                        _postedInvoiceMst.INVOICE_TAX = _postedInvoiceMst.INVOICE_TAX + _postedInvoiceDtl.TAX_AMOUNT;
                        _postedInvoiceMst.INVOICE_GROSS = _postedInvoiceMst.INVOICE_GROSS + _postedInvoiceDtl.TAX_AMOUNT +
                                                          _postedInvoiceMst.INVOICE_NET;
                    }

                    // The invoice totals are reset from the item totals after every line. Whatever
                    // the running additions above produced, they equal the item sums after the
                    // group's last line.
                    _postedInvoiceMst.INVOICE_NET = _postedInvoiceMst.ITEMS_NET;
                    _postedInvoiceMst.INVOICE_GROSS = _postedInvoiceMst.ITEMS_GROSS;
                    _postedInvoiceMst.INVOICE_TAX = _postedInvoiceMst.ITEMS_TAX;

                    // The line is wrapped in a view model bound to the current context and
                    // attached to the header's PostedInvoiceDtls. It is inserted by the next save
                    // of this context, either when the next group starts or after the loop.
                    var invoiceItemDetailViewModel = new InvoiceItemDetailViewModel( _postedInvoiceDtl);
                    invoiceItemDetailViewModel.Context = _context;
                    this._invoiceRows.Add(invoiceItemDetailViewModel);
                    _postedInvoiceMst.PostedInvoiceDtls.Add(invoiceItemDetailViewModel.InvoiceDtl);
                }

                // Final save for the last invoice in the file. A failure here is shown.
                try
                {
                    // The last header gets the same null-to-empty filling as a header finished at
                    // the start of a new group. If the file had no data rows and the header field
                    // is null, this throws and the catch stays silent.
                    if (_postedInvoiceMst.NAME == null) _postedInvoiceMst.NAME = "";
                    if (_postedInvoiceMst.ADDRESS_1 == null) _postedInvoiceMst.ADDRESS_1 = "";
                    if (_postedInvoiceMst.ADDRESS_2 == null) _postedInvoiceMst.ADDRESS_2 = "";
                    if (_postedInvoiceMst.ADDRESS_3 == null) _postedInvoiceMst.ADDRESS_3 = "";
                    if (_postedInvoiceMst.ADDRESS_4 == null) _postedInvoiceMst.ADDRESS_4 = "";
                    if (_postedInvoiceMst.ADDRESS_5 == null) _postedInvoiceMst.ADDRESS_5 = "";
                    if (_postedInvoiceMst.C_ADDRESS_1 == null) _postedInvoiceMst.C_ADDRESS_1 = "";
                    if (_postedInvoiceMst.C_ADDRESS_2 == null) _postedInvoiceMst.C_ADDRESS_2 = "";
                    if (_postedInvoiceMst.C_ADDRESS_3 == null) _postedInvoiceMst.C_ADDRESS_3 = "";
                    if (_postedInvoiceMst.C_ADDRESS_4 == null) _postedInvoiceMst.C_ADDRESS_4 = "";
                    if (_postedInvoiceMst.C_ADDRESS_5 == null) _postedInvoiceMst.C_ADDRESS_5 = "";
                    _context.SaveChanges();
                }
                catch (Exception ex)
                {
                    if (_postedInvoiceMst != null) Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Invoice not imported");
                }
                // The second reader is closed after the final save.
                textFile.Close();

                // The progress window is closed and disposed once all rows are processed.
                progressView.ProgressText = "Import Processiong completed";
                progressView.Close();
                progressView.Dispose();

                // updateTemplateLasts runs once after all invoices, even when the final save
                // failed.
                this.updateTemplateLasts();
            }
         
            // These lines run whether or not the import went ahead. The list is assigned to
            // ImportList, and the selection moves to index 3 in both cases.
            ImportList = _ImportList;
            _selectedIndex = 3;
            SelectedIndex = _selectedIndex;
        }
    }
}
