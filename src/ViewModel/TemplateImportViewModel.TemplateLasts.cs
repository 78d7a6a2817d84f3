/*
 * Keeps recurring-invoice templates in step with their posted invoices and fills templates or
 * posted invoices with customer details from the accounting link. updateTemplateLasts walks each
 * template's posted invoices, records the last invoice and credit note, and asks
 * GetNextInvoiceDate for the next due date. GetNextInvoiceDate reads the shared _templateMst
 * field, so that field must point at the right template before the call. The copy methods read
 * _salesRecord and _registeredAddress, which GetSalesRecord or InvoiceGetSalesRecord set for the
 * current _accountRef. Tax totals build up per code in _taxAnalyses, and audit rows are saved at
 * once through their own context.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Linq;
using System.Data;
using System.ComponentModel;
using System.Windows.Automation.Peers;
using System.Data.Entity;
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Our Template Import ViewModel.
    /// </summary>
    partial class TemplateImportViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// Holds a single module code as a string.
        /// </summary>
        public class ModuleData
        {
            public string Code { get; set; }
        }

        /// <summary>
        /// Holds a single price update code as a string.
        /// </summary>
        public class PriceUpdateData
        {
            public string PriceUpdateCode { get; set; }
        }

        /// <summary>
        /// Describes one import problem by row, column and message, all kept as strings.
        /// </summary>
        public class ValidationError
        {
            public string ImportRow { get; set; }
            public string ImportColumn { get; set; }
            public string ImportError { get; set; }
        }

        /// <summary>
        /// Identifies an imported template by its number, name and account, all as strings.
        /// </summary>
        public class ImportedTemplate
        {
            public string ImportedTemplateNumber { get; set; }
            public string ImportedTemplateName { get; set; }
            public string ImportedTemplateAccount { get; set; }
        }

        #endregion
        /// <summary>
        /// Display names of invoice types; the array is public, static and writable, so a change to
        /// its items is seen by every instance.
        /// </summary>
        public static string[] InvoiceTypes = {
            "Product Invoice",
            "SOP Invoice",
            "Service Invoice",
            "Product Credit Note",
            "Service Credit Note",
            "Product Proforma",
            "Quotation",
            "Service Proforma",
            "Service Quotation",
            "Quotation",
            "Product Sales Order",
            "SOP Proforma",
        };

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        #region Methods

        private void updateTemplateLasts()
        {
            //This is going to update all templates with their last 
            //Posted invoice dates, numbers etc        
            RepeatBillingDB workingDb = DbHelper.GetDb();
            // Templates are read without change tracking, so edits to these objects are never
            // saved directly; their values are copied onto the tracked entity from Find further
            // down.
            var templates = workingDb.TemplateMsts.Where(tm => tm.TempNumber > 0).AsNoTracking();


            if (!templates.Any())
                return;

            foreach (var template in templates)
            {
                var noOfInvoices = 0;

                var tempNumber = template.TempNumber;

                // The reset only reaches the database through the copy inside the inner loop, so a
                // template with no posted invoices is skipped and keeps its stored count.
                template.NoOfInvPosted = 0;


                //Get invoices with this template number
                var postedInvoices = workingDb.PostedInvoiceMsts.Where(tm => tm.TempNumber == tempNumber).AsNoTracking();

                if (!postedInvoices.Any())
                    continue;

                //loop on these invoices to get the last now...
                foreach (var postedInvoice in postedInvoices)
                {
                    // The query has no ordering, so the last credit note or invoice kept is the
                    // last row the database returns for this template.
                    if (postedInvoice.TransactionType == "C")
                    {
                        template.LASTCREDITNOTEDATE = postedInvoice.INVOICE_DATE;
                        template.LAST_CREDITNOTE_NO = postedInvoice.InvoiceNo;
                    }
                    else
                    {
                        // Invoices credited in full are neither counted nor used as the last
                        // invoice; for invoices A, B (credited in full) and C, the count is 2 and
                        // C is kept as last.
                        if (postedInvoice.InvCreditedInFull == false)
                        {
                            noOfInvoices++;
                            template.LastInvoiceDate = postedInvoice.INVOICE_DATE;
                            template.LAST_INVOICE_NO = postedInvoice.InvoiceNo;
                            template.NoOfInvPosted = noOfInvoices;
                        }
                    }

                    TemplateMst origTemplate = workingDb.TemplateMsts.Find(template.TempNumber);
                    PostedInvoiceMst postedInv = workingDb.PostedInvoiceMsts.Find(postedInvoice.Post_Number);

                    // _templateMst has to be set before GetNextInvoiceDate, which reads this field
                    // and not its tempNo argument; adding the posted invoice to the tracked
                    // collection lets that method see it.
                    _templateMst = workingDb.TemplateMsts.Find(template.TempNumber);
                    _templateMst.PostedInvoiceMsts.Add(postedInv);
                    // A template with no final invoice date gets no next invoice date; a null
                    // NoOfInv is passed as 0.
                    template.NextInvoiceDate = template.FinalInvoiceDate.HasValue ? GetNextInvoiceDate(template.TempNumber,
                        template.FinalInvoiceDate.Value, template.NoOfInv ?? 0, template.Frequency) : null;

                    // These copies onto the tracked entity are what SaveChanges writes; they run
                    // on every inner pass, so the values left after the last invoice are the ones
                    // saved.
                    _templateMst.NextInvoiceDate = template.NextInvoiceDate;
                    _templateMst.LastInvoiceDate = template.LastInvoiceDate;
                    _templateMst.LAST_INVOICE_NO = template.LAST_INVOICE_NO;
                    _templateMst.LASTCREDITNOTEDATE = template.LASTCREDITNOTEDATE;
                    _templateMst.LAST_CREDITNOTE_NO = template.LAST_CREDITNOTE_NO;
                    _templateMst.NoOfInvPosted = template.NoOfInvPosted;
                }
            }

            //Save changes into Database
            workingDb.SaveChanges();
        }

        #region UserCommands
        /// <summary>
        /// If the sales record can't be found, the template keeps its current name and address.
        /// </summary>
        public void ResetNameandAddress()
        {
            //get registered address for this sales ledger account
            GetSalesRecord();
            if (_salesRecord == null)
                return;

            //copy ledger name and registered address to the template...
            CopyNameandAddress();
        }
        #endregion
        #region Properties

        /// <summary>
        /// getter for the sdo sales record from the patch
        /// </summary>
        private SdoSalesRecord SalesRecord
        {
            // Each read fetches the record from the cache again for _accountRef and stores it in
            // _salesRecord, so reading this property also refreshes that field.
            get
            {
                _salesRecord = Sdo.Instance.GetSalesRecordFromCache(_accountRef);
                return _salesRecord ?? (_salesRecord = Sdo.Instance.GetSalesRecordFromCache(_accountRef));
            }
        }

        /// <summary>
        /// _registeredAddress is only updated when a record is found; otherwise the value from an
        /// earlier account stays in place.
        /// </summary>
        private void GetSalesRecord()
        {
            //set the sdo record for the selected customer account
            if (SalesRecord != null)
                //get details of the customer's registered address
                _registeredAddress = Sdo.Instance.GetRegisteredAddress(_salesRecord);
        }

        /// <summary>
        /// Needs _salesRecord to be set first, as GetSalesRecord does; carriage department, nominal
        /// code and net come from the shared setup data and not from the customer.
        /// </summary>
        private void CopyFromSdoToTemplate()
        {
            _templateMst.AccountID = _salesRecord.AccountRef;
            _templateMst.CURRENCY = (short)_salesRecord.Currency;

            //take name and address details from registered address...
            CopyNameandAddress();
            _templateMst.CARR_DEPT_NUMBER = (short)Sdo.Instance.SetupData.InvoiceCarrDept;
            _templateMst.CARR_NOM_CODE = Sdo.Instance.SetupData.InvoiceCarrNom;
            _templateMst.CARR_NET = Sdo.Instance.SetupData.InvoiceCarrNet;
        }

        /// <summary>
        /// Reading SalesRecord here fetches the record again and stores it in _salesRecord.
        /// </summary>
        private void CopyNameandAddress()
        {
            //get the account name and currency from sales ledger
            _templateMst.NAME = _salesRecord.Name;
            _templateMst.CURRENCY = (short)SalesRecord.Currency;

            //get details of the customer's registered address which will 
            //be prefilled in delivery and bill to
            if (_registeredAddress != null)
            {
                // The same registered address fills both the ADDRESS and C_ADDRESS sets, so both
                // start out equal.
                _templateMst.ADDRESS_1 = _registeredAddress.AddressLine1;
                _templateMst.ADDRESS_2 = _registeredAddress.AddressLine2;
                _templateMst.ADDRESS_3 = _registeredAddress.AddressLine3;
                _templateMst.ADDRESS_4 = _registeredAddress.AddressLine4;
                _templateMst.ADDRESS_5 = _registeredAddress.AddressLine5;
                _templateMst.C_ADDRESS_1 = _registeredAddress.AddressLine1;
                _templateMst.C_ADDRESS_2 = _registeredAddress.AddressLine2;
                _templateMst.C_ADDRESS_3 = _registeredAddress.AddressLine3;
                _templateMst.C_ADDRESS_4 = _registeredAddress.AddressLine4;
                _templateMst.C_ADDRESS_5 = _registeredAddress.AddressLine5;
                _templateMst.CONTACT_NAME = _registeredAddress.Contact;
                _templateMst.CUST_TEL_NUMBER = _registeredAddress.Telephone;
            }
        }

        #endregion

        #region PostedInvoice

        //Getter for the sdo sales record from the patch
        private void InvoiceGetSalesRecord()
        {
            //set the sdo record for the selected customer account
            if (SalesRecord != null)
                //get details of the customer's registered address
                _registeredAddress = Sdo.Instance.GetRegisteredAddress(_salesRecord);
        }

        /// <summary>
        /// Same steps as CopyFromSdoToTemplate, but aimed at _postedInvoiceMst; needs _salesRecord
        /// to be set first.
        /// </summary>
        private void InvoiceCopyFromSdoToTemplate()
        {
            _postedInvoiceMst.AccountID = _salesRecord.AccountRef;
            _postedInvoiceMst.CURRENCY = (short)_salesRecord.Currency;

            //take name and address details from registered address...
            InvoiceCopyNameandAddress();
            _postedInvoiceMst.CARR_DEPT_NUMBER = (short)Sdo.Instance.SetupData.InvoiceCarrDept;
            _postedInvoiceMst.CARR_NOM_CODE = Sdo.Instance.SetupData.InvoiceCarrNom;
            _postedInvoiceMst.CARR_NET = Sdo.Instance.SetupData.InvoiceCarrNet;
        }

        private void InvoiceCopyNameandAddress()
        {
            //get the account name and currency from sales ledger
            _postedInvoiceMst.NAME = _salesRecord.Name;
            _postedInvoiceMst.CURRENCY = (short)SalesRecord.Currency;

            //get details of the customer's registered address which will 
            //be prefilled in delivery and bill to
            if (_registeredAddress != null)
            {
                // As for templates, one registered address fills both address sets of the posted
                // invoice.
                _postedInvoiceMst.ADDRESS_1 = _registeredAddress.AddressLine1;
                _postedInvoiceMst.ADDRESS_2 = _registeredAddress.AddressLine2;
                _postedInvoiceMst.ADDRESS_3 = _registeredAddress.AddressLine3;
                _postedInvoiceMst.ADDRESS_4 = _registeredAddress.AddressLine4;
                _postedInvoiceMst.ADDRESS_5 = _registeredAddress.AddressLine5;
                _postedInvoiceMst.C_ADDRESS_1 = _registeredAddress.AddressLine1;
                _postedInvoiceMst.C_ADDRESS_2 = _registeredAddress.AddressLine2;
                _postedInvoiceMst.C_ADDRESS_3 = _registeredAddress.AddressLine3;
                _postedInvoiceMst.C_ADDRESS_4 = _registeredAddress.AddressLine4;
                _postedInvoiceMst.C_ADDRESS_5 = _registeredAddress.AddressLine5;
                _postedInvoiceMst.CONTACT_NAME = _registeredAddress.Contact;
                _postedInvoiceMst.CUST_TEL_NUMBER = _registeredAddress.Telephone;
            }
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Totals build up per tax code; the first call for a code creates its entry, and a null
        /// amount counts as 0. Calls for "T1" with 100/20 and then 50/null leave net 150 and VAT
        /// 20.
        /// </summary>
        private void AddTaxAnalysis(string code, double? net, double? vat)
        {
            TaxAnalysis statement;
            if (!_taxAnalyses.TryGetValue(code, out statement))
                _taxAnalyses[code] = statement = new TaxAnalysis(code);

            statement.TotalNet += net ?? 0;
            statement.TotalVat += vat ?? 0;
        }

        /// <summary>
        /// Get the next date that an invoice is set to print this sets in the template record
        /// </summary>
        /// <returns></returns>
        protected DateTime? GetNextInvoiceDate(int tempNo, DateTime firstInvDate, int noOfInvoices, string freqName)
        {
            DateTime? NewDate = null;

            var NoOfPstd = 0;

            // Works on the shared _templateMst; there is no result without a posted invoice
            // collection.
            if (_templateMst.PostedInvoiceMsts == null)
            {

                return null;
            }

            // The highest posting number stands for how many postings have been made; Max over an
            // empty collection of nullable values gives null, which leads to the null return
            // below.
            var currNoOfPosted = _templateMst.PostedInvoiceMsts.Max(p => p.NoOfPosting);

            //if there are no invoices posted then no need for this
            if ((currNoOfPosted == null) || (currNoOfPosted == 0))
            {
                return null;
            }

            //if template is completed then no need for this
            if (_templateMst.Completed)
            {
                return null;
            }

            // Sorting by posting number lets the counter below number eligible invoices in posting
            // order.
            var postedInvoicesInvND = _templateMst.PostedInvoiceMsts.OrderBy(p => p.NoOfPosting).ToList();


            //calc the new date as per frequence... first make sure there is a currNoOfPosted
            if (currNoOfPosted > 0)
            {
                // Counts eligible invoices from 1; the next date comes from the invoice whose
                // count equals the highest posting number.
                int currInvNoonFile = 1;

                var complete = false;

                foreach (var y in postedInvoicesInvND)
                {
                    // Credit notes are passed over and don't move the counter.
                    if (y.TransactionType == "C")
                    {
                        continue;
                    }

                    if (y.InvCreditedInFull == false)
                    {
                        // complete stops a second date from being worked out once the matching
                        // invoice has been used.
                        if ((currInvNoonFile == currNoOfPosted) && (!complete))
                        {
                            // Once the count goes past the template's allowed number of invoices
                            // no date is worked out; continue also skips the increment, so later
                            // invoices land here too and the result stays null.
                            if (currInvNoonFile > noOfInvoices)
                                continue;

                            // Each frequency turns into a base unit and a multiple of the count;
                            // with Quarterly and a count of 2 the call is AddInterval(date,
                            // "Monthly", 6). An unknown name gives null.
                            switch (freqName)
                            {
                                case "Weekly":

                                    NewDate = FrequencyInterval.AddInterval(firstInvDate, "Weekly", currInvNoonFile);
                                    break;
                                case "Fortnightly":

                                    NewDate = FrequencyInterval.AddInterval(firstInvDate, "Weekly", currInvNoonFile * 2);
                                    break;
                                case "Monthly":

                                    NewDate = FrequencyInterval.AddInterval(firstInvDate, "Monthly", currInvNoonFile);
                                    break;
                                case "Quarterly":

                                    NewDate = FrequencyInterval.AddInterval(firstInvDate, "Monthly", currInvNoonFile * 3);
                                    break;
                                case "Six Months":

                                    NewDate = FrequencyInterval.AddInterval(firstInvDate, "Monthly", currInvNoonFile * 6);
                                    break;
                                case "Yearly":

                                    NewDate = FrequencyInterval.AddInterval(firstInvDate, "Yearly", currInvNoonFile);
                                    break;
                                case "Two Years":

                                    NewDate = FrequencyInterval.AddInterval(firstInvDate, "Yearly", currInvNoonFile * 2);
                                    break;
                                case "Three Years":

                                    NewDate = FrequencyInterval.AddInterval(firstInvDate, "Yearly", currInvNoonFile * 3);
                                    break;
                                default:
                                    NewDate = null;
                                    break;
                            }

                            complete = true;
                        }

                        if (y.NoOfPosting != null)
                        {
                            NoOfPstd = y.NoOfPosting.Value;
                        }

                        if (y.TransactionType != "C")
                        {
                            // Only invoices that are not credited in full reach this point, so
                            // with fewer of them than the highest posting number no date is found.
                            ++currInvNoonFile;
                        }
                    }
                }
            }
            // Null when no invoice matched, when the frequency is unknown, or when the count went
            // past the allowed number.
            return NewDate;
        }

        /// <summary>
        /// Each call opens a new context in _contextAudit and saves the audit row at once, apart
        /// from any changes waiting on other contexts.
        /// </summary>
        public void NewAuditRecord(int TempNumber, string AccountID, string Details, string user, DateTime TimeChanged)
        {

            //update audit data
            _contextAudit = SOLVOVIO.Model.DbHelper.GetDb();
            _templateAuditTrail = _contextAudit.TemplateAuditTrails.Create();

            _templateAuditTrail.CUSTOMER_ACCOUNT = AccountID;
            _templateAuditTrail.DATE_CHANGE_MADE = TimeChanged;
            _templateAuditTrail.USER = user;
            _templateAuditTrail.TEMPLATE_NUMBER = TempNumber;
            _templateAuditTrail.DETAILS = Details;

            _contextAudit.TemplateAuditTrails.Add(_templateAuditTrail);
            _contextAudit.SaveChanges();

        }

        #endregion

        #endregion
    }

}
