/*
 * Imports recurring-invoice templates from a CSV file into the database, after checking that
 * validation found no errors and that the user confirms a backup was taken. Data rows are grouped
 * by consecutive TempID: the row that starts a group builds and saves a TemplateMst header from
 * the sales record, application settings and mapped columns, and every row, including that first
 * one, adds a TemplateDtl line whose net, tax and gross feed the header's totals. A group is saved
 * again, with its detail lines, when the next TempID appears or the file ends. TemplateImport
 * holds 1-based column positions as strings, and a field is read only when its entry parses as an
 * integer. The state carried from row to row lives in _context, _templateMst, _templateRows and
 * SalesRecord, and any exception stops the import with a message box, keeping whatever was saved
 * before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.CompilerServices;
using System.IO;
using System.Data.SqlServerCe;
using SOLVOVIO.Model;
using SOLVOVIO.Properties;
using NLog;
using Xceed.Wpf.Toolkit;

using SOLVOVIO.View;



namespace SOLVOVIO.ViewModel
{
    partial class TemplateImportViewModel : WorkspaceViewModel, IDataErrorInfo
    {



        #region private 
        /// <summary>
        /// Runs the whole import on the calling thread: gatekeeping, a counting pass for the
        /// progress bar, the import pass, and finally a switch of SelectedIndex that happens
        /// whether or not anything was imported.
        /// </summary>
        private void BtnImportCommandExecuted(object obj)
        {
            // lSave decides whether the import runs at all; lOK is set only after a header save
            // succeeds and decides whether rows add detail lines.
            Boolean lSave = false;
            Boolean lOK = false;

            // A null or empty _ValidationList allows the import; any entry in it blocks the import
            // and shows a message instead.
            if (_ValidationList == null) { lSave = true; }
            else
            {
                if (_ValidationList.Count() == 0) { lSave = true; }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Cannot import with validation errors");
                    lSave = false;
                }
            }

            // Answering No to the backup question cancels the import; only Yes lets it go on.
            if (lSave)
            {
                //check to see if user has taken a backup
                if (Xceed.Wpf.Toolkit.MessageBox.Show("Have you taken a backup of the SOLVOVIO database?", "Import backup required",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No) lSave = false;
            }

            if (lSave)
            {
                // A fresh list collects one ImportedTemplate entry for each header saved in this
                // run.
                _ImportList = new List<ImportedTemplate>();
                IProgressReporter lProgress = ViewController.StartProgressReport("Template Import", "Importing");
                // First pass only counts the lines, so the progress bar has a maximum before any
                // row is imported.
                StreamReader sr = new StreamReader(_StrFileName);
                string fline;
                long lRecords=0;
                while ((fline = sr.ReadLine()) != null)
                {
                    lRecords +=1;
                }
                // The count includes the header line, so a file with a header and 10 data rows
                // gives Max 11 while Progress ends at 10.
                lProgress.Max = lRecords;
                sr.Close();
                sr.Dispose();

                // Every exception raised while importing, including rethrown validation errors and
                // bad conversions, lands in the catch at the end and stops the import at that row.
                try
                {
                    // lHeaderRow numbers the detail lines within the current template; it is reset
                    // to 0 whenever a new TempID starts, giving items 1, 2, 3 and so on.
                    long lHeaderRow=0;
                    long lRows = 0;
                    int lTest=0;
                    // Starting from an empty string means that leading rows whose TempID is also
                    // empty match it, so they neither start a template nor add detail lines,
                    // because lOK is still false.
                    string lLastTempID = "";
                    StreamReader sr1 = new StreamReader(_StrFileName);
                    // The first line is the header that Validate skips.
                    sr1.ReadLine();
                    // Each row is read as fields, and every mapped column is looked up as
                    // Row[position - 1], so a position past the end of a row throws and stops the
                    // import.
                    while ((fline = sr1.ReadLine()) != null)
                    {
                        // Fields are split on the commas outside quotes, as in validation.
                        string[] Row = SplitCsvLine(fline);
                        lRows += 1;
                        lProgress.Progress += 1;
                        lProgress.ProgressText = "Importing " + lRows + " of " + lProgress.Max;
                        // A new template starts only when TempID differs from the previous row's,
                        // so rows for one template must be adjacent; for example TempIDs A, A, B,
                        // A give three templates, the last A being separate.
                        if (lLastTempID != Row[Convert.ToInt32(TemplateImport.TempID) -1])
                        {
                            lHeaderRow = 0;
                            // No template is open before the first group, so the save of the
                            // previous template is skipped on the first change.
                            if (lLastTempID != "")
                            {
                                //save previous template change made
                                try
                                {
                                    // The name, address and copy-address fields are set to empty
                                    // strings where null, so none of them is written as null.
                                    if (_templateMst.NAME == null) _templateMst.NAME = "";
                                    if (_templateMst.ADDRESS_1 == null) _templateMst.ADDRESS_1 = "";
                                    if (_templateMst.ADDRESS_2 == null) _templateMst.ADDRESS_2 = "";
                                    if (_templateMst.ADDRESS_3 == null) _templateMst.ADDRESS_3 = "";
                                    if (_templateMst.ADDRESS_4 == null) _templateMst.ADDRESS_4 = "";
                                    if (_templateMst.ADDRESS_5 == null) _templateMst.ADDRESS_5 = "";
                                    if (_templateMst.C_ADDRESS_1 == null) _templateMst.C_ADDRESS_1 = "";
                                    if (_templateMst.C_ADDRESS_2 == null) _templateMst.C_ADDRESS_2 = "";
                                    if (_templateMst.C_ADDRESS_3 == null) _templateMst.C_ADDRESS_3 = "";
                                    if (_templateMst.C_ADDRESS_4 == null) _templateMst.C_ADDRESS_4 = "";
                                    if (_templateMst.C_ADDRESS_5 == null) _templateMst.C_ADDRESS_5 = "";
                                    // This SaveChanges writes the detail lines attached to the
                                    // previous header since its own save; each call commits on its
                                    // own, so a later failure does not undo templates already
                                    // saved.
                                    _context.SaveChanges();
                                    // Add audit record for template import changes
                                    NewAuditRecord(_templateMst.TempNumber, _templateMst.AccountID, "Template Imported ",
                                    Sdo.Instance.UserName, DateTime.Now);
                                    // The detail view models belong to the template just saved and
                                    // are dropped before the next template begins.
                                    _templateRows.Clear();
                                }
                                catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                                {
                                    // All entity validation messages are joined into the exception
                                    // text; for example errors "A" and "B" give "... The
                                    // validation errors are: A; B", and the rethrow ends the
                                    // import.
                                    var validationErrors = dbEx.EntityValidationErrors.SelectMany(x => x.ValidationErrors).Select(x => x.ErrorMessage);
                                    var fullErrorMessage = string.Join("; ", validationErrors);
                                    var exceptionMessage = dbEx.Message + " The validation errors are: " + fullErrorMessage;
                                    throw new System.Data.Entity.Validation.DbEntityValidationException(exceptionMessage, dbEx.EntityValidationErrors);
                                }
                            }
                            // get a new record
                            _context = DbHelper.GetDb();
                            // get account reference
                            _accountRef = Row[Convert.ToInt32(TemplateImport.AccountID) - 1];
                            // _accountRef holds the upper-cased account reference, while the
                            // template's AccountID below keeps the column text exactly as written.
                            _accountRef = _accountRef.ToUpper();
                            // Get Sage Record
                            Sdo.Instance.UpdateSalesRecordFromSage(Row[Convert.ToInt32(TemplateImport.AccountID) - 1]);
                            _templateMst = new TemplateMst();

                            // The header comes from the new context's Create and is added at once,
                            // so the next SaveChanges on this context inserts it.
                            _templateMst = _context.TemplateMsts.Create();
                            _context.TemplateMsts.Add(_templateMst);
                            lLastTempID = Row[Convert.ToInt32(TemplateImport.TempID) - 1];
                            Sdo.Instance.RefreshSetupData();
                            //default values
                            _templateMst.AccountID = Row[Convert.ToInt32(TemplateImport.AccountID) - 1];
                            _templateMst.ADDRESS_1 = "";
                            _templateMst.ADDRESS_2 = "";
                            _templateMst.ADDRESS_3 = "";
                            _templateMst.ADDRESS_4 = "";
                            _templateMst.ADDRESS_5 = "";
                            _templateMst.C_ADDRESS_1 = "";
                            _templateMst.C_ADDRESS_2 = "";
                            _templateMst.C_ADDRESS_3 = "";
                            _templateMst.C_ADDRESS_4 = "";
                            _templateMst.C_ADDRESS_5 = "";
                            _templateMst.Held = false;
                            _templateMst.Completed = false;
                            _templateMst.TERMINATED = false;

                            // GetSalesRecord is called before SalesRecord's address fields are
                            // read below; the copy-address fields keep these sales record values
                            // because no column mapping touches them.
                            GetSalesRecord();
                            // Get Sales Record
                            _templateMst.ADDRESS_1 = SalesRecord.Address1;
                            _templateMst.ADDRESS_2 = SalesRecord.Address2;
                            _templateMst.ADDRESS_3 = SalesRecord.Address3;
                            _templateMst.ADDRESS_4 = SalesRecord.Address4;
                            _templateMst.ADDRESS_5 = SalesRecord.Address5;
                            _templateMst.C_ADDRESS_1 = SalesRecord.Address1;
                            _templateMst.C_ADDRESS_2 = SalesRecord.Address2;
                            _templateMst.C_ADDRESS_3 = SalesRecord.Address3;
                            _templateMst.C_ADDRESS_4 = SalesRecord.Address4;
                            _templateMst.C_ADDRESS_5 = SalesRecord.Address5;
                            // These three default to empty strings; PO_NO and LicencePORef are
                            // replaced only when their columns are mapped, and PRICEUPDATECODE may
                            // become null below.
                            _templateMst.LicencePORef = "";
                            _templateMst.PRICEUPDATECODE = "";
                            _templateMst.PO_NO = "";
                            // Every assignment after this call overrides whatever it copied into
                            // the header.
                            CopyFromSdoToTemplate();

                            // The creation date is today and TAKEN_BY defaults to the current
                            // user, which a mapped TAKEN_BY column replaces later.
                            _templateMst.DateCreated = DateTime.Today;
                            _templateMst.TAKEN_BY = Sdo.Instance.UserName;
                            // last price update date
                            if (int.TryParse(TemplateImport.LastPriceUpdateDate, out lTest))
                            {
                                //Template Date
                                //Valid Date in spread sheet
                                if (CheckDate(Row[Convert.ToInt32(TemplateImport.LastPriceUpdateDate) - 1]) == false)
                                {
                                }
                                else
                                {
                                    // The last price update date is set only when CheckDate
                                    // accepts the text; otherwise it stays unset and may be filled
                                    // from FirstInvoiceDate further down.
                                    _templateMst.LASTKPPRICEUPDATE = Convert.ToDateTime(Row[Convert.ToInt32(TemplateImport.LastPriceUpdateDate) - 1]);
                                }
                            }
                            // default invoice type from setup
                            if (string.IsNullOrEmpty(Settings.Default.DefaultInvoiceType))
                            {
                                // With no default invoice type in settings, the first entry of
                                // InvoiceTypes and code 0 are used.
                                _templateMst.INVOICE_TYPE_CODE = 0;
                                _templateMst.INVOICE_TYPE = InvoiceTypes[0];
                            }
                            else
                            {
                                _templateMst.INVOICE_TYPE = Settings.Default.DefaultInvoiceType;
                                // The code is the setting's position in InvoiceTypes; a setting
                                // not found there gives Array.IndexOf's -1 as the code.
                                _templateMst.INVOICE_TYPE_CODE = (short)Array.IndexOf(InvoiceTypes, Settings.Default.DefaultInvoiceType);
                            }
                            // default frequencies from setup
                            _templateMst.Frequency = Settings.Default.DefaultFrequency;
                            // Payment type defaults to 3 and frequency to the setting, and mapped
                            // columns replace both.
                            _templateMst.PAYMENT_TYPE = 3;
                            // Each block below follows the same rule: if TemplateImport's entry
                            // parses as an integer, say "4", the field is read from Row[3]; an
                            // entry that does not parse leaves the default in place.
                            if (int.TryParse(TemplateImport.Frequency, out lTest))
                            {
                                _templateMst.Frequency = Row[Convert.ToInt32(TemplateImport.Frequency) - 1];
                            }
                            if (int.TryParse(TemplateImport.NoOfInv, out lTest))
                            {
                                // Numeric and date columns use Convert, so text that does not
                                // convert throws and stops the whole import at this row.
                                _templateMst.NoOfInv = Convert.ToInt32(Row[Convert.ToInt32(TemplateImport.NoOfInv) - 1]);
                            }
                            if (int.TryParse(TemplateImport.FirstInvoiceDate, out lTest))
                            {
                                _templateMst.FirstInvoiceDate = Convert.ToDateTime(Row[Convert.ToInt32(TemplateImport.FirstInvoiceDate) - 1]);
                            }
                            if (int.TryParse(TemplateImport.ADDRESS_1, out lTest))
                            {
                                _templateMst.ADDRESS_1 = Row[Convert.ToInt32(TemplateImport.ADDRESS_1) - 1];
                                _templateMst.ADDRESS_2 = "";
                                _templateMst.ADDRESS_3 = "";
                                _templateMst.ADDRESS_4 = "";
                                _templateMst.ADDRESS_5 = "";
                            }
                            if (int.TryParse(TemplateImport.ADDRESS_2, out lTest))
                            {
                                _templateMst.ADDRESS_2 = Row[Convert.ToInt32(TemplateImport.ADDRESS_2) - 1];
                                _templateMst.ADDRESS_3 = "";
                                _templateMst.ADDRESS_4 = "";
                                _templateMst.ADDRESS_5 = "";
                            }
                            if (int.TryParse(TemplateImport.ADDRESS_3, out lTest))
                            {
                                _templateMst.ADDRESS_3 = Row[Convert.ToInt32(TemplateImport.ADDRESS_3) - 1];
                                _templateMst.ADDRESS_4 = "";
                                _templateMst.ADDRESS_5 = "";
                            }
                            if (int.TryParse(TemplateImport.ADDRESS_4, out lTest))
                            {
                                _templateMst.ADDRESS_4 = Row[Convert.ToInt32(TemplateImport.ADDRESS_4) - 1];
                                _templateMst.ADDRESS_5 = "";
                            }
                            if (int.TryParse(TemplateImport.ADDRESS_5, out lTest))
                            {
                                _templateMst.ADDRESS_5 = Row[Convert.ToInt32(TemplateImport.ADDRESS_5) - 1];
                            }
                            if (int.TryParse(TemplateImport.CONTACT_NAME, out lTest))
                            {
                                _templateMst.CONTACT_NAME = Row[Convert.ToInt32(TemplateImport.CONTACT_NAME) - 1];
                            }
                            if (int.TryParse(TemplateImport.DEL_ADDRESS_1, out lTest))
                            {
                                // Delivery address lines follow the same cascade: each mapped line
                                // clears the lines after it until their own columns set them.
                                _templateMst.DEL_ADDRESS_1 = Row[Convert.ToInt32(TemplateImport.DEL_ADDRESS_1) - 1];
                                _templateMst.DEL_ADDRESS_2 = "";
                                _templateMst.DEL_ADDRESS_3 = "";
                                _templateMst.DEL_ADDRESS_4 = "";
                                _templateMst.DEL_ADDRESS_5 = "";
                            }
                            if (int.TryParse(TemplateImport.DEL_ADDRESS_2, out lTest))
                            {
                                _templateMst.DEL_ADDRESS_2 = Row[Convert.ToInt32(TemplateImport.DEL_ADDRESS_2) - 1];
                                _templateMst.DEL_ADDRESS_3 = "";
                                _templateMst.DEL_ADDRESS_4 = "";
                                _templateMst.DEL_ADDRESS_5 = "";
                            }
                            if (int.TryParse(TemplateImport.DEL_ADDRESS_3, out lTest))
                            {
                                _templateMst.DEL_ADDRESS_3 = Row[Convert.ToInt32(TemplateImport.DEL_ADDRESS_3) - 1];
                                _templateMst.DEL_ADDRESS_4 = "";
                                _templateMst.DEL_ADDRESS_5 = "";
                            }
                            if (int.TryParse(TemplateImport.DEL_ADDRESS_4, out lTest))
                            {
                                _templateMst.DEL_ADDRESS_4 = Row[Convert.ToInt32(TemplateImport.DEL_ADDRESS_4) - 1];
                                _templateMst.DEL_ADDRESS_5 = "";
                            }
                            if (int.TryParse(TemplateImport.DEL_ADDRESS_5, out lTest))
                            {
                                _templateMst.DEL_ADDRESS_5 = Row[Convert.ToInt32(TemplateImport.DEL_ADDRESS_5) - 1];
                            }
                            if (int.TryParse(TemplateImport.Analysis_1, out lTest))
                            {
                                _templateMst.Analysis_1 = Row[Convert.ToInt32(TemplateImport.Analysis_1) - 1];
                            }
                            if (int.TryParse(TemplateImport.Analysis_2, out lTest))
                            {
                                _templateMst.Analysis_2 = Row[Convert.ToInt32(TemplateImport.Analysis_2) - 1];
                            }
                            if (int.TryParse(TemplateImport.Analysis_3, out lTest))
                            {
                                _templateMst.Analysis_3 = Row[Convert.ToInt32(TemplateImport.Analysis_3) - 1];
                            }
                            if (int.TryParse(TemplateImport.LicencePODate, out lTest))
                            {
                                // An empty licence PO date cell is skipped so the property keeps
                                // its existing value instead of failing to convert.
                                if (Row[Convert.ToInt32(TemplateImport.LicencePODate) - 1] == "")
                                {
                                }
                                else
                                {
                                    _templateMst.LicencePODate = Convert.ToDateTime(Row[Convert.ToInt32(TemplateImport.LicencePODate) - 1]);
                                }
                            }
                            if (int.TryParse(TemplateImport.TERMINATION_DATE, out lTest))
                            {
                                if (Row[Convert.ToInt32(TemplateImport.TERMINATION_DATE) - 1] == "")
                                {
                                }
                                else
                                {
                                    _templateMst.TERMINATION_DATE = Convert.ToDateTime(Row[Convert.ToInt32(TemplateImport.TERMINATION_DATE) - 1]);
                                }
                            }
                            if (int.TryParse(TemplateImport.TERMINATION_REASON, out lTest))
                            {
                                _templateMst.TERMINATION_REASON = Row[Convert.ToInt32(TemplateImport.TERMINATION_REASON) - 1];
                            }
                            if (int.TryParse(TemplateImport.LicencePORef, out lTest))
                            {
                                _templateMst.LicencePORef = Row[Convert.ToInt32(TemplateImport.LicencePORef) - 1];
                            }
                            if (int.TryParse(TemplateImport.PRICEUPDATECODE, out lTest))
                            {
                                // An empty price update code cell makes the field null; when the
                                // column is not mapped it stays as the empty string set above.
                                if (Row[Convert.ToInt32(TemplateImport.PRICEUPDATECODE) - 1] == "")
                                {
                                    _templateMst.PRICEUPDATECODE = null;
                                }
                                else
                                {
                                    _templateMst.PRICEUPDATECODE = Row[Convert.ToInt32(TemplateImport.PRICEUPDATECODE) - 1];
                                }
                            }
                            // The status flags are cleared again before the status column is read,
                            // so only that column can set one of them.
                            _templateMst.Held = false;
                            _templateMst.TERMINATED = false;
                            _templateMst.Completed = false;
                            if (int.TryParse(TemplateImport.TemplateStatus, out lTest))
                            {
                                // Matching is exact and case-sensitive: Held or HELD sets Held,
                                // Terminated or TERMINATED sets TERMINATED, and Completed,
                                // Complete, COMPLETED or COMPLETE set Completed; empty, Live, LIVE
                                // and any other text leave all three false.
                                switch (Row[Convert.ToInt32(TemplateImport.TemplateStatus) - 1])
                                {
                                    case "Held":
                                        _templateMst.Held = true;
                                        break;
                                    case "":
                                        break;
                                    case "Terminated":
                                        _templateMst.TERMINATED = true;
                                        break;
                                    case "Completed":
                                        _templateMst.Completed = true;
                                        break;
                                    case "Complete":
                                        _templateMst.Completed = true;
                                        break;
                                    case "Live":
                                        break;
                                    case "HELD":
                                        _templateMst.Held = true;
                                        break;
                                    case "TERMINATED":
                                        _templateMst.TERMINATED = true;
                                        break;
                                    case "COMPLETED":
                                        _templateMst.Completed = true;
                                        break;
                                    case "COMPLETE":
                                        _templateMst.Completed = true;
                                        break;
                                    case "LIVE":
                                        break;
                                }
                            }
                            if (int.TryParse(TemplateImport.Analysis_3, out lTest))
                            {
                                _templateMst.Analysis_3 = Row[Convert.ToInt32(TemplateImport.Analysis_3) - 1];
                            }
                            if (int.TryParse(TemplateImport.NOTES_1, out lTest))
                            {
                                _templateMst.NOTES_1 = Row[Convert.ToInt32(TemplateImport.NOTES_1) - 1];
                            }
                            if (int.TryParse(TemplateImport.NOTES_2, out lTest))
                            {
                                _templateMst.NOTES_2 = Row[Convert.ToInt32(TemplateImport.NOTES_2) - 1];
                            }
                            if (int.TryParse(TemplateImport.NOTES_3, out lTest))
                            {
                                _templateMst.NOTES_3 = Row[Convert.ToInt32(TemplateImport.NOTES_3) - 1];
                            }
                            if (int.TryParse(TemplateImport.CONSIGNMENT, out lTest))
                            {
                                _templateMst.CONSIGNMENT = Row[Convert.ToInt32(TemplateImport.CONSIGNMENT) - 1];
                            }
                            if (int.TryParse(TemplateImport.COURIER_NUMBER, out lTest))
                            {
                                // The courier number column is applied first; the courier name
                                // handling below can replace it.
                                _templateMst.COURIER_NUMBER = Convert.ToInt16(Row[Convert.ToInt32(TemplateImport.COURIER_NUMBER) - 1]);
                            }
                            if (int.TryParse(TemplateImport.COURIER_NAME, out lTest))
                            {
                                // Get a Courier Number
                                // If courier name has been sent then check the courier name against the courier details
                                // if there is a match then set the courier number
                                if (Row[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1] == "")
                                {
                                    // An empty courier name cell stores null in COURIER_NAME, but
                                    // the cache lookup below still runs.
                                    _templateMst.COURIER_NAME = null;
                                }
                                else
                                {
                                    _templateMst.COURIER_NAME = Row[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1];
                                    if (_Couriers == null) { }
                                    else
                                    {
                                        // The courier list is searched by exact name; if several
                                        // entries share the name, the last one's ID is the one
                                        // kept.
                                        foreach(SdoCourierWWWData lCourierWWWData in _Couriers)
                                        {
                                            if (Row[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1] == lCourierWWWData.Name)
                                            {
                                                _templateMst.COURIER_NUMBER = (short)lCourierWWWData.ID;
                                            }
                                        }
                                    }
                                }
                                // A successful cache lookup by name overrides both fields, storing
                                // the courier's ID as the number and also as text in COURIER_NAME;
                                // if the lookup throws, or returns null so reading ID throws, the
                                // values set above stay.
                                try
                                {
                                    _courierRecord = Sdo.Instance.GetCourierRecordFromCache(
                                    Row[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1]);
                                    _templateMst.COURIER_NUMBER = (short)_courierRecord.ID;
                                    _templateMst.COURIER_NAME = Convert.ToString(_courierRecord.ID);
                                }
                                catch
                                {
                                    // courier record not found - Courier reference has already been populated with the courier name
                                }
                            }
                            if (int.TryParse(TemplateImport.AMOUNT_PREPAID, out lTest))
                            {
                                // Amount and carriage values are converted straight from the cell,
                                // so an empty or non-numeric cell throws and stops the import.
                                _templateMst.AMOUNT_PREPAID = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.AMOUNT_PREPAID) - 1]);
                            }
                            if (int.TryParse(TemplateImport.BANK_ACCOUNT, out lTest))
                            {
                                _templateMst.BANK_ACCOUNT = Row[Convert.ToInt32(TemplateImport.BANK_ACCOUNT) - 1];
                            }
                            if (int.TryParse(TemplateImport.CARR_DEPT_NUMBER, out lTest))
                            {
                                _templateMst.CARR_DEPT_NUMBER = Convert.ToInt16(Row[Convert.ToInt32(TemplateImport.CARR_DEPT_NUMBER) - 1]);
                            }
                            if (int.TryParse(TemplateImport.CARR_GROSS, out lTest))
                            {
                                _templateMst.CARR_GROSS = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.CARR_GROSS) - 1]);
                            }
                            if (int.TryParse(TemplateImport.CARR_NET, out lTest))
                            {
                                _templateMst.CARR_NET = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.CARR_NET) - 1]);
                            }
                            if (int.TryParse(TemplateImport.CARR_NOM_CODE, out lTest))
                            {
                                _templateMst.CARR_NOM_CODE = Row[Convert.ToInt32(TemplateImport.CARR_NOM_CODE) - 1];
                            }
                            if (int.TryParse(TemplateImport.CARR_TAX, out lTest))
                            {
                                _templateMst.CARR_TAX = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.CARR_TAX) - 1]);
                            }
                            if (int.TryParse(TemplateImport.CARR_TAX_CODE, out lTest))
                            {
                                _templateMst.CARR_TAX_CODE = Row[Convert.ToInt32(TemplateImport.CARR_TAX_CODE) - 1];
                            }
                            if (int.TryParse(TemplateImport.CURRENCY, out lTest))
                            {
                                _templateMst.CURRENCY = Convert.ToInt16(Row[Convert.ToInt32(TemplateImport.CURRENCY) - 1]);
                            }
                            if (int.TryParse(TemplateImport.CUST_ORDER_NUMBER, out lTest))
                            {
                                _templateMst.CUST_ORDER_NUMBER = Row[Convert.ToInt32(TemplateImport.CUST_ORDER_NUMBER) - 1];
                            }
                            if (int.TryParse(TemplateImport.CUST_TEL_NUMBER, out lTest))
                            {
                                _templateMst.CUST_TEL_NUMBER = Row[Convert.ToInt32(TemplateImport.CUST_TEL_NUMBER) - 1];
                            }
                            if (int.TryParse(TemplateImport.DEL_NAME, out lTest))
                            {
                                _templateMst.DEL_NAME = Row[Convert.ToInt32(TemplateImport.DEL_NAME) - 1];
                            }
                            if (int.TryParse(TemplateImport.INVOICE_TYPE_CODE, out lTest))
                            {
                                // A mapped invoice type code replaces the code taken from
                                // settings, while INVOICE_TYPE keeps the text set earlier.
                                _templateMst.INVOICE_TYPE_CODE = Convert.ToInt16(Row[Convert.ToInt32(TemplateImport.INVOICE_TYPE_CODE) - 1]);
                            }
                            if (int.TryParse(TemplateImport.NAME, out lTest))
                            {
                                _templateMst.NAME = Row[Convert.ToInt32(TemplateImport.NAME) - 1];
                            }
                            if (int.TryParse(TemplateImport.PAYMENT_REF, out lTest))
                            {
                                _templateMst.PAYMENT_REF = Row[Convert.ToInt32(TemplateImport.PAYMENT_REF) - 1];
                            }
                            if (int.TryParse(TemplateImport.PAYMENT_TYPE, out lTest))
                            {
                                // A mapped payment type replaces the default of 3.
                                _templateMst.PAYMENT_TYPE = Convert.ToInt16(Row[Convert.ToInt32(TemplateImport.PAYMENT_TYPE) - 1]);
                            }
                            if (int.TryParse(TemplateImport.ORDER_NUMBER, out lTest))
                            {
                                _templateMst.ORDER_NUMBER = Row[Convert.ToInt32(TemplateImport.ORDER_NUMBER) - 1];
                            }
                            if (int.TryParse(TemplateImport.CUST_ORDER_NUMBER, out lTest))
                            {
                                _templateMst.CUST_ORDER_NUMBER = Row[Convert.ToInt32(TemplateImport.CUST_ORDER_NUMBER) - 1];
                            }
                            if (int.TryParse(TemplateImport.CUST_TEL_NUMBER, out lTest))
                            {
                                _templateMst.CUST_TEL_NUMBER = Row[Convert.ToInt32(TemplateImport.CUST_TEL_NUMBER) - 1];
                            }
                            if (int.TryParse(TemplateImport.PO_END_DATE, out lTest))
                            {
                                try
                                {
                                    // PO dates are the only header dates whose conversion errors
                                    // are swallowed: a bad cell leaves the property unset and the
                                    // import goes on.
                                    _templateMst.PO_END_DATE = Convert.ToDateTime(Row[Convert.ToInt32(TemplateImport.PO_END_DATE) - 1]);
                                }
                                catch
                                {
                                }
                            }
                            if (int.TryParse(TemplateImport.PO_START_DATE, out lTest))
                            {
                                try
                                {
                                    _templateMst.PO_START_DATE = Convert.ToDateTime(Row[Convert.ToInt32(TemplateImport.PO_START_DATE) - 1]);
                                }
                                catch
                                {
                                }
                            }
                            if (int.TryParse(TemplateImport.PO_RECEIVED_DATE, out lTest))
                            {
                                try
                                {
                                    _templateMst.PO_RECEIVED_DATE = Convert.ToDateTime(Row[Convert.ToInt32(TemplateImport.PO_RECEIVED_DATE) - 1]);
                                }
                                catch
                                {
                                }
                            }
                            if (int.TryParse(TemplateImport.PO_REQUIRED, out lTest))
                            {
                                // Yes/No text is matched exactly: 1, Y, T and Yes give true; 0, N,
                                // F, No and any other text, lower-case yes included, give false.
                                switch (Row[Convert.ToInt32(TemplateImport.PO_REQUIRED) - 1])
                                {
                                    case "0":
                                        _templateMst.PO_REQUIRED = false;
                                        break;
                                    case "1":
                                        _templateMst.PO_REQUIRED = true;
                                        break;
                                    case "Y":
                                        _templateMst.PO_REQUIRED = true;
                                        break;
                                    case "N":
                                        _templateMst.PO_REQUIRED = false;
                                        break;
                                    case "T":
                                        _templateMst.PO_REQUIRED = true;
                                        break;
                                    case "F":
                                        _templateMst.PO_REQUIRED = false;
                                        break;
                                    case "Yes":
                                        _templateMst.PO_REQUIRED = true;
                                        break;
                                    case "No":
                                        _templateMst.PO_REQUIRED = false;
                                        break;
                                    default:
                                        _templateMst.PO_REQUIRED = false;
                                        break;
                                }
                            }
                            if (int.TryParse(TemplateImport.PO_NO, out lTest))
                            {
                                _templateMst.PO_NO = Row[Convert.ToInt32(TemplateImport.PO_NO) - 1];
                            }
                            if (int.TryParse(TemplateImport.TAKEN_BY, out lTest))
                            {
                                // A mapped TAKEN_BY column replaces the current user name set
                                // earlier.
                                _templateMst.TAKEN_BY = Row[Convert.ToInt32(TemplateImport.TAKEN_BY) - 1];
                            }
                            if (int.TryParse(TemplateImport.TempName, out lTest))
                            {
                                _templateMst.TempName = Row[Convert.ToInt32(TemplateImport.TempName) - 1];
                            }
                            // Header totals are cleared here; the ITEMS totals are built up from
                            // zero as detail lines are added, and the numbered net, tax and rate
                            // fields are cleared before AddTaxAnalysis is first called for this
                            // template.
                            _templateMst.ITEMS_GROSS = 0;
                            _templateMst.ITEMS_NET = 0;
                            _templateMst.ITEMS_TAX = 0;
                            _templateMst.NET_AMOUNT_1 = 0;
                            _templateMst.NET_AMOUNT_2 = 0;
                            _templateMst.NET_AMOUNT_3 = 0;
                            _templateMst.NET_AMOUNT_4 = 0;
                            _templateMst.NET_AMOUNT_5 = 0;
                            _templateMst.TAX_AMOUNT_1 = 0;
                            _templateMst.TAX_AMOUNT_2 = 0;
                            _templateMst.TAX_AMOUNT_3 = 0;
                            _templateMst.TAX_AMOUNT_4 = 0;
                            _templateMst.TAX_AMOUNT_5 = 0;
                            _templateMst.TAX_RATE_1 = 0;
                            _templateMst.TAX_RATE_2 = 0;
                            _templateMst.TAX_RATE_3 = 0;
                            _templateMst.TAX_RATE_4 = 0;
                            _templateMst.TAX_RATE_5 = 0;
                            _templateMst.INVOICE_GROSS = 0;
                            // Carriage tax is worked out only with a tax code and a positive net;
                            // for example net 10 at a rate of 20 gives tax 10 * 20 / 100 = 2 and
                            // gross 12, replacing any mapped CARR_TAX or CARR_GROSS.
                            if ((!string.IsNullOrEmpty(_templateMst.CARR_TAX_CODE)) && (_templateMst.CARR_NET > 0))
                            {
                                _templateMst.CARR_TAX = (_templateMst.CARR_NET *
                                Sdo.Instance.GetTaxCodeRecordFromCache(_templateMst.CARR_TAX_CODE).Rate) / 100;
                                _templateMst.CARR_GROSS = _templateMst.CARR_NET + _templateMst.CARR_TAX;
                                AddTaxAnalysis(_templateMst.CARR_TAX_CODE, _templateMst.CARR_NET, _templateMst.CARR_TAX);
                            }
                            int lNoOfInv = 0;
                            int lMaxNoOfInv = 0;
                            // The schedule is built only for a positive invoice count;
                            // Convert.ToInt32 turns a null count into 0, which takes the else
                            // branch.
                            if ((Convert.ToInt32(_templateMst.NoOfInv) > 0))
                            {

                                lNoOfInv = 0;
                                if (_templateMst.NoOfInv != null) lMaxNoOfInv = Convert.ToInt32(_templateMst.NoOfInv);
                                if ((_templateMst.FirstInvoiceDate != null) && (!string.IsNullOrEmpty(_templateMst.Frequency))
                                            && (_templateMst.NoOfInv > 0))
                                {
                                    // The final date is the first date moved on by one fewer
                                    // interval than the invoice count; for 12 invoices the offset
                                    // passed is 11.
                                    _templateMst.FinalInvoiceDate = FrequencyInterval.AddInterval(
                                        (DateTime)_templateMst.FirstInvoiceDate, _templateMst.Frequency, lMaxNoOfInv - 1);
                                    // If no valid last price update date came from the file, it
                                    // defaults to the first invoice date.
                                    if (_templateMst.LASTKPPRICEUPDATE == null) _templateMst.LASTKPPRICEUPDATE = _templateMst.FirstInvoiceDate;
                                    // lNoOfInv is 0 at this point, so the next invoice date comes
                                    // from AddInterval with an offset of 0 from the first invoice
                                    // date.
                                    if (lNoOfInv == 0)
                                    {
                                        _templateMst.NextInvoiceDate = FrequencyInterval.AddInterval(
                                                   (DateTime)_templateMst.FirstInvoiceDate, _templateMst.Frequency, lNoOfInv);
                                    }
                                    else
                                    {
                                        _templateMst.NextInvoiceDate = GetNextInvoiceDate(
                                        _templateMst.TempNumber, (DateTime)_templateMst.FinalInvoiceDate,
                                        (int)_templateMst.NoOfInv, _templateMst.Frequency);
                                    }
                                }
                            }
                            else
                            {
                                // Without a positive invoice count the next and final invoice
                                // dates are cleared.
                                _templateMst.NextInvoiceDate = null;
                                lNoOfInv = 0;
                                _templateMst.FinalInvoiceDate = null;
                            }

                            
                            // save template header
                            try
                            {
                                // The header is saved before any detail line is attached, and lOK
                                // turns true only after this save succeeds.
                                _context.SaveChanges();
                                lOK = true;
                                // TempNumber is read after the save, so the import list shows the
                                // value the header holds once stored.
                                ImportList.Add(new ImportedTemplate
                                {
                                    ImportedTemplateNumber = Convert.ToString(_templateMst.TempNumber),
                                    ImportedTemplateName = _templateMst.TempName,
                                    ImportedTemplateAccount = _templateMst.AccountID
                                });
                            }
                            catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                            {
                                // A failed header save rethrows with the joined validation
                                // messages, which stops the import rather than going on without a
                                // header.
                                lOK = false;
                                var validationErrors = dbEx.EntityValidationErrors.SelectMany(x => x.ValidationErrors).Select(x => x.ErrorMessage);
                                var fullErrorMessage = string.Join("; ", validationErrors);
                                var exceptionMessage = dbEx.Message + " The validation errors are: " + fullErrorMessage;
                                throw new System.Data.Entity.Validation.DbEntityValidationException(exceptionMessage, dbEx.EntityValidationErrors);
                            }
                            lLastTempID = Row[Convert.ToInt32(TemplateImport.TempID) - 1]; 
                        }
                        // Every row, the one that started the template included, becomes one
                        // detail line, but only while the current header has been saved.
                        if (lOK == true)
                        {
                            //Child Rows
                            lHeaderRow += 1;
                            // Each detail line starts with defaults: one of "Each", service flag
                            // 0, zero discounts and tax rate, and empty texts and tax code.
                            _templateDtl = new TemplateDtl();
                            _templateDtl.TempNumber = _templateMst.TempNumber;
                            // The line number is the row's position within its template;
                            // Convert.ToInt16 throws once a template passes 32767 lines.
                            _templateDtl.ITEM_NUMBER = Convert.ToInt16(lHeaderRow);
                            _templateDtl.UNIT_OF_SALE = "Each";
                            _templateDtl.SERVICE_FLAG = 0;
                            _templateDtl.DISCOUNT_AMOUNT = 0;
                            _templateDtl.DISCOUNT_RATE = 0;
                            _templateDtl.TAX_RATE = 0;
                            _templateDtl.DESCRIPTION = "";
                            _templateDtl.COMMENT_1 = "";
                            _templateDtl.COMMENT_2 = "";
                            _templateDtl.TEXT = "";
                            _templateDtl.TAX_CODE = "";
                            if (int.TryParse(TemplateImport.STOCK_CODE, out lTest))
                            {
                                // The stock code is looked up as written first, then upper-cased;
                                // a match on the upper-cased form also replaces the stored code
                                // with it.
                                _templateDtl.STOCK_CODE = Row[Convert.ToInt32(TemplateImport.STOCK_CODE) - 1];
                                _stockRecord = Sdo.Instance.GetStockRecordFromCache(_templateDtl.STOCK_CODE);
                                if (_stockRecord == null)
                                {
                                    _stockCode = _templateDtl.STOCK_CODE;
                                    _stockCode = _stockCode.ToUpper();
                                    _stockRecord = Sdo.Instance.GetStockRecordFromCache(_stockCode);
                                    if (_stockRecord == null)
                                    {
                                        _templateDtl.DESCRIPTION = "";
                                        _templateDtl.UNIT_PRICE = 0;
                                        _templateDtl.SERVICE_FLAG = _templateDtl.SERVICE_FLAG = 0;
                                        // An unknown stock code gives an empty description, a
                                        // price of 0 and service flag 0, except that the exact
                                        // code "S3" gets service flag 2.
                                        if (_templateDtl.STOCK_CODE == "S3")
                                        {
                                            _templateDtl.SERVICE_FLAG = 2;
                                        }
                                    }
                                    else
                                    {
                                        _templateDtl.STOCK_CODE = _stockCode;
                                        _templateDtl.DESCRIPTION = _stockRecord.Description;
                                        _templateDtl.DEPT_NUMBER = _stockRecord.DeptNumber;
                                        _templateDtl.NOMINAL_CODE = _stockRecord.NominalCode;
                                        // The line's tax code is "T" followed by the stock
                                        // record's tax code, so a tax code of 1 becomes "T1".
                                        _templateDtl.TAX_CODE = "T" + _stockRecord.TaxCode;
                                        _templateDtl.UNIT_OF_SALE = _stockRecord.UnitofSale;
                                        _templateDtl.SERVICE_FLAG = (short)_stockRecord.ItemType;
                                    }
                                }
                                else
                                {
                                    _templateDtl.DESCRIPTION = _stockRecord.Description;
                                    _templateDtl.DEPT_NUMBER = _stockRecord.DeptNumber;
                                    _templateDtl.NOMINAL_CODE = _stockRecord.NominalCode;
                                    _templateDtl.TAX_CODE = "T" + _stockRecord.TaxCode;
                                    _templateDtl.UNIT_OF_SALE = _stockRecord.UnitofSale;
                                    _templateDtl.SERVICE_FLAG = (short)_stockRecord.ItemType;
                                }
                            }
                            // Quantity defaults to 1 when the column is not mapped.
                            _templateDtl.QUANTITY = 1;
                            if (int.TryParse(TemplateImport.QUANTITY, out lTest))
                            {
                                _templateDtl.QUANTITY = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.QUANTITY) - 1]);
                            }
                            if (int.TryParse(TemplateImport.UNIT_PRICE, out lTest))
                            {
                                _templateDtl.UNIT_PRICE = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.UNIT_PRICE) - 1]);
                                // Negative unit prices and discount amounts are turned positive,
                                // so -5 becomes 5; the discount rate is kept with its sign.
                                if (_templateDtl.UNIT_PRICE < 0)
                                {
                                    _templateDtl.UNIT_PRICE = _templateDtl.UNIT_PRICE * -1;
                                }
                            }
                            if (int.TryParse(TemplateImport.DISCOUNT_AMOUNT, out lTest))
                            {
                                _templateDtl.DISCOUNT_AMOUNT = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.DISCOUNT_AMOUNT) - 1]);
                                if (_templateDtl.DISCOUNT_AMOUNT < 0)
                                {
                                    _templateDtl.DISCOUNT_AMOUNT = _templateDtl.DISCOUNT_AMOUNT * -1;
                                }
                            }
                            if (int.TryParse(TemplateImport.DISCOUNT_RATE, out lTest))
                            {
                                _templateDtl.DISCOUNT_RATE = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.DISCOUNT_RATE) - 1]);
                            }
                            if (int.TryParse(TemplateImport.TAX_CODE, out lTest))
                            {
                                _templateDtl.TAX_CODE = Row[Convert.ToInt32(TemplateImport.TAX_CODE) - 1];
                            }

                            // An override flag of 1 on the sales record replaces the line's tax
                            // code with "T" plus the account's default tax code, and the nominal
                            // code with the account's default.
                            if (SalesRecord.OverrideProductTax == 1)
                            {
                                _templateDtl.TAX_CODE = "T" + SalesRecord.DefTaxCode.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                            if (SalesRecord.OverrideProductNom == 1)
                            {
                                _templateDtl.NOMINAL_CODE = SalesRecord.DefNomCode;
                            }
                            // Net is quantity times price less discount; a discount amount above 0
                            // is used as is, otherwise a positive rate sets it; for example 2 at
                            // 50 is 100, and a 10 percent rate gives a discount of 10 and a net of
                            // 90.
                            _templateDtl.NET_AMOUNT = _templateDtl.QUANTITY * _templateDtl.UNIT_PRICE;
                            if (_templateDtl.DISCOUNT_AMOUNT > 0) //using discount amount
                            {
                                _templateDtl.NET_AMOUNT = _templateDtl.NET_AMOUNT - _templateDtl.DISCOUNT_AMOUNT;
                            }
                            else
                            {
                                if (_templateDtl.DISCOUNT_RATE > 0) //use discount rate as no discount amount
                                {
                                    _templateDtl.DISCOUNT_AMOUNT = (_templateDtl.NET_AMOUNT * _templateDtl.DISCOUNT_RATE) / 100;
                                    _templateDtl.NET_AMOUNT = _templateDtl.NET_AMOUNT - _templateDtl.DISCOUNT_AMOUNT;
                                }
                            }
                            if (int.TryParse(TemplateImport.COMMENT_1, out lTest))
                            {
                                _templateDtl.COMMENT_1 = Row[Convert.ToInt32(TemplateImport.COMMENT_1) - 1];
                            }
                            if (int.TryParse(TemplateImport.COMMENT_2, out lTest))
                            {
                                _templateDtl.COMMENT_2 = Row[Convert.ToInt32(TemplateImport.COMMENT_2) - 1];
                            }
                            if (int.TryParse(TemplateImport.DESCRIPTION, out lTest))
                            {
                                _templateDtl.DESCRIPTION = Row[Convert.ToInt32(TemplateImport.DESCRIPTION) - 1];
                            }
                            if (int.TryParse(TemplateImport.DEPARTMENT_NUMBER, out lTest))
                            {
                                _templateDtl.DEPT_NUMBER = Convert.ToInt16(Row[Convert.ToInt32(TemplateImport.DEPARTMENT_NUMBER) - 1]);
                            }
                            if (int.TryParse(TemplateImport.JOB_NUMBER, out lTest))
                            {
                                _templateDtl.JOB_NUMBER = Row[Convert.ToInt32(TemplateImport.JOB_NUMBER) - 1];
                            }
                            if (int.TryParse(TemplateImport.JobReference, out lTest))
                            {
                                _templateDtl.JobReference = Row[Convert.ToInt32(TemplateImport.JobReference) - 1];
                            }
                            if (int.TryParse(TemplateImport.NET_AMOUNT, out lTest))
                            {
                                // A mapped net amount column replaces the net worked out above,
                                // discounts included.
                                _templateDtl.NET_AMOUNT = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.NET_AMOUNT) - 1]);
                            }
                            if (int.TryParse(TemplateImport.NOMINAL_CODE, out lTest))
                            {
                                _templateDtl.NOMINAL_CODE = Row[Convert.ToInt32(TemplateImport.NOMINAL_CODE) - 1];
                            }
                            // A mapped tax code column is applied again here, after the account
                            // override, so when it is mapped its value is the one kept.
                            if (int.TryParse(TemplateImport.TAX_CODE, out lTest))
                            {
                                _templateDtl.TAX_CODE = Row[Convert.ToInt32(TemplateImport.TAX_CODE) - 1];
                            }
                            if (int.TryParse(TemplateImport.TAX_AMOUNT, out lTest))
                            {
                                _templateDtl.TAX_AMOUNT = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.TAX_AMOUNT) - 1]);
                            }
                            if (int.TryParse(TemplateImport.TAX_RATE, out lTest))
                            {
                                _templateDtl.TAX_RATE = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.TAX_RATE) - 1]);
                            }
                            if (int.TryParse(TemplateImport.TEXT, out lTest))
                            {
                                _templateDtl.TEXT = Row[Convert.ToInt32(TemplateImport.TEXT) - 1];
                            }
                            if (int.TryParse(TemplateImport.UNIT_OF_SALE, out lTest))
                            {
                                _templateDtl.UNIT_OF_SALE = Row[Convert.ToInt32(TemplateImport.UNIT_OF_SALE) - 1];
                            }
                            if (int.TryParse(TemplateImport.UNITS, out lTest))
                            {
                                try
                                {
                                    // A units cell that does not convert is ignored, leaving UNITS
                                    // unset.
                                    _templateDtl.UNITS = Convert.ToDouble(Row[Convert.ToInt32(TemplateImport.UNITS) - 1]);
                                }
                                catch
                                {
                                }
                            }
                            if (int.TryParse(TemplateImport.MODULE, out lTest))
                            {
                                // An empty module cell stores null; otherwise the text is kept as
                                // written.
                                if (Row[Convert.ToInt32(TemplateImport.MODULE) - 1] == "")
                                {
                                    _templateDtl.MODULE = null;
                                }
                                else
                                {
                                    _templateDtl.MODULE = Row[Convert.ToInt32(TemplateImport.MODULE) - 1];
                                }
                            }
                            // Tax is worked out only for a line with a tax code and a positive
                            // net; for example net 90 at a rate of 20 gives tax 18 and gross 108,
                            // and lines without these add nothing to the header totals.
                            if ((!string.IsNullOrEmpty(_templateDtl.TAX_CODE)) && (_templateDtl.NET_AMOUNT > 0))
                            {
                                _templateDtl.TAX_AMOUNT = (_templateDtl.NET_AMOUNT *
                                Sdo.Instance.GetTaxCodeRecordFromCache(_templateDtl.TAX_CODE).Rate) / 100;
                                _templateDtl.GROSS_AMOUNT = _templateDtl.NET_AMOUNT + _templateDtl.TAX_AMOUNT;
                                AddTaxAnalysis(_templateDtl.TAX_CODE, _templateDtl.NET_AMOUNT, _templateDtl.TAX_AMOUNT);
                                _templateMst.ITEMS_GROSS = _templateMst.ITEMS_GROSS + _templateDtl.GROSS_AMOUNT;
                                _templateMst.ITEMS_NET = _templateMst.ITEMS_NET + _templateDtl.NET_AMOUNT;
                                _templateMst.ITEMS_TAX = _templateMst.ITEMS_TAX + _templateDtl.TAX_AMOUNT;
                                // The invoice totals mirror the item totals, so carriage amounts
                                // are not part of INVOICE_NET, INVOICE_GROSS or INVOICE_TAX here.
                                _templateMst.INVOICE_NET = _templateMst.ITEMS_NET;
                                _templateMst.INVOICE_GROSS = _templateMst.ITEMS_GROSS;
                                _templateMst.INVOICE_TAX = _templateMst.ITEMS_TAX;
                            }
                            if (_templateDtl.TAX_RATE == 0)
                            {
                                // A line whose tax rate is still 0 takes the rate of its tax code
                                // from the cache, if it has a tax code.
                                if (!string.IsNullOrEmpty(_templateDtl.TAX_CODE)) _templateDtl.TAX_RATE = Sdo.Instance.GetTaxCodeRecordFromCache(_templateDtl.TAX_CODE).Rate;
                            }
                            // The line is wrapped in a view model that shares the current context,
                            // and it is attached to the header's collection, so the next
                            // SaveChanges on this context stores it.
                            TemplateItemDetailViewModel lTemplateDtlViewModel = new TemplateItemDetailViewModel(_templateDtl);
                            lTemplateDtlViewModel.Context = _context;
                            _templateRows.Add(lTemplateDtlViewModel);
                            _templateMst.TemplateDtls.Add(lTemplateDtlViewModel.TemplateDtl);
                            //Child Insert Ends here
                        }
                    }
                    // Save Last Template made
                    try
                    {
                        // The last template's detail lines are still unsaved when the loop ends,
                        // so this block gives it the same null-to-empty step, save and audit
                        // record as a template saved on a TempID change.
                        if (_templateMst.NAME == null) _templateMst.NAME = "";
                        if (_templateMst.ADDRESS_1 == null) _templateMst.ADDRESS_1 = "";
                        if (_templateMst.ADDRESS_2 == null) _templateMst.ADDRESS_2 = "";
                        if (_templateMst.ADDRESS_3 == null) _templateMst.ADDRESS_3 = "";
                        if (_templateMst.ADDRESS_4 == null) _templateMst.ADDRESS_4 = "";
                        if (_templateMst.ADDRESS_5 == null) _templateMst.ADDRESS_5 = "";
                        if (_templateMst.C_ADDRESS_1 == null) _templateMst.C_ADDRESS_1 = "";
                        if (_templateMst.C_ADDRESS_2 == null) _templateMst.C_ADDRESS_2 = "";
                        if (_templateMst.C_ADDRESS_3 == null) _templateMst.C_ADDRESS_3 = "";
                        if (_templateMst.C_ADDRESS_4 == null) _templateMst.C_ADDRESS_4 = "";
                        if (_templateMst.C_ADDRESS_5 == null) _templateMst.C_ADDRESS_5 = "";
                        _context.SaveChanges();
                        // Add audit record for template import changes
                        NewAuditRecord(_templateMst.TempNumber, _templateMst.AccountID, "Template Imported ",
                                    Sdo.Instance.UserName, DateTime.Today);
                    }
                    catch (System.Data.Entity.Validation.DbEntityValidationException dbEx)
                    {
                        var validationErrors = dbEx.EntityValidationErrors.SelectMany(x => x.ValidationErrors).Select(x => x.ErrorMessage);
                        var fullErrorMessage = string.Join("; ", validationErrors);
                        var exceptionMessage = dbEx.Message + " The validation errors are: " + fullErrorMessage;
                        throw new System.Data.Entity.Validation.DbEntityValidationException(exceptionMessage, dbEx.EntityValidationErrors);
                    }
                    sr1.Close();
                }

                catch (Exception ex)
                {
                    // Any exception from either pass is shown with its message under "Import
                    // stopped"; the templates saved up to that point stay in the database.
                    Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Import stopped");
                }
                // The progress report is closed and the current context disposed on both the
                // success and the failure path.
                lProgress.ProgressText = "Import Processing completed";
                lProgress.Close();
                lProgress.Dispose();
                _context.Dispose();

            }
            // ImportList is assigned even when the import was cancelled, and the view then moves
            // to index 3.
            ImportList = _ImportList;
            _selectedIndex = 3;
            SelectedIndex = _selectedIndex;
        }









        #endregion


    }
}
