/*
 * Repairs imported template data through three commands: numbering each template's posted
 * invoices, moving each template's first invoice date back to its earliest posted invoice, and
 * working out each template's next invoice date. Each of these commands opens a new database
 * context from DbHelper and loads TemplateMsts into a cached field only while that field is null.
 * It then walks the templates with a progress window and saves after each row. The next-date
 * calculation reads the NoOfPosting values and FirstInvoiceDate that the other two commands write.
 * It also reads the current template from the shared _templateMst field, which the caller must set
 * first.
 */
namespace SOLVOVIO.ViewModel
{
    using System.Collections.ObjectModel;
    using System.Data.Entity;
    using System.Data.Entity.Validation;
    using System.Linq;
    using System.Windows.Input;

    using SOLVOVIO.Model;
    using SOLVOVIO.View;
    using System;

    internal partial class TemplateImportViewModel : WorkspaceViewModel, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Checks whether a date from the old RB data can be parsed
        /// as a valid datetime.
        /// </summary>
        protected bool CheckDate(string date)
        {
            // Any exception from DateTime.Parse, including one for a null or badly formatted
            // string, is caught and turned into false. Parsing follows the current culture, so the
            // same text can pass on one machine and fail on another.
            try
            {
                System.DateTime.Parse(date);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region BtnSetNextInvoiceCommand

        /// <summary>
        /// BtnSetNextInvoiceCommand Command
        /// </summary>
        public ICommand BtnSetNextInvoice
        {
            get
            {
                // The RelayCommand is built on first access and cached in _BtnSetNextInvoice, so
                // every binding shares one instance.
                return _BtnSetNextInvoice ?? (_BtnSetNextInvoice = new RelayCommand(this.BtnSetNextInvoiceExecuted, this.BtnSetNextInvoiceCanExecute));
            }
        }

        /// <summary>
        /// BtnSetNextInvoiceCommand QueryEnabled
        /// </summary>
        private bool BtnSetNextInvoiceCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// BtnSetNextInvoiceCommand Execute
        /// </summary>
        private void BtnSetNextInvoiceExecuted(object obj)
        {
            updateTemplateLasts();
            var ContractExists = false;
            var NoOfInvoice = 0;

            // A new context replaces any earlier one on every run, and it is disposed near the end
            // of this method.
            _contextNextDate = DbHelper.GetDb();

            var no_of_post = 0;

            // The template collection is loaded only while the field is null. On later runs the
            // collection cached from an earlier context is iterated, and each row is re-read
            // through Find on the new context, so the edits land on entities that this context
            // tracks and saves.
            if (_templatesNextDate == null)
            {
                // This is the first time the method is called.
                _contextNextDate.TemplateMsts.Load();

                // Binding the ObservableCollection
                _templatesNextDate = _contextNextDate.TemplateMsts.Local;
            }

            DateTime? n;
            var progress = ViewController.StartProgressReport("Inv/Cdt Import", "Importing");
            // The progress maximum is the template count, and the bar moves one step per template.
            progress.Max = _templatesNextDate.Count;
            long i = 0;
            foreach (var item in _templatesNextDate)
            {
                i++;
                progress.Progress++;
                progress.ProgressText = "Setting dates " + i + " of " + progress.Max;
                _templateMst = _contextNextDate.TemplateMsts.Find(item.TempNumber);

                var tempNumber = System.Convert.ToInt32(_templateMst.TempNumber);
                var firstInvDate = System.Convert.ToDateTime(_templateMst.FirstInvoiceDate);
                var noOfInvoices = System.Convert.ToInt32(_templateMst.NoOfInv);
                var frequency = System.Convert.ToString(_templateMst.Frequency);

                // A null posted count marks a template that has never been processed. It gets a
                // count of 0, and its next invoice date is simply its first invoice date, without
                // looking at posted invoices.
                if (_templateMst.NoOfInvPosted == null)
                {
                    _templateMst.NoOfInvPosted = 0;

                    _templateMst.NextInvoiceDate = _templateMst.FirstInvoiceDate;
                }
                else
                {
                    // Otherwise the date comes from the posted invoices. _templateMst has just
                    // been set to this row, and GetNextInvoiceDateForTemplate relies on that.
                    n = this.GetNextInvoiceDateForTemplate(tempNumber, firstInvDate, noOfInvoices, frequency);
                    _templateMst.NextInvoiceDate = n;
                }

                // Saving inside the loop writes each template on its own, so a failure part way
                // through leaves the earlier templates already updated.
                _contextNextDate.SaveChanges();
            }

            

            try
            {
                _contextNextDate.Dispose();
            }
            catch (DbEntityValidationException ex)
            {
                // Every validation message is flattened into one string joined with "; " and
                // rethrown with the original error list, so the message shows which values failed.
                var errorMessages =
                    ex.EntityValidationErrors.SelectMany(x => x.ValidationErrors).Select(x => x.ErrorMessage);

                // Join the list to a single string.
                var fullErrorMessage = string.Join("; ", errorMessages);

                // Combine the original exception message with the new one.
                var exceptionMessage = ex.Message + " The validation errors are: "
                                       + fullErrorMessage;

                // Throw a new DbEntityValidationException with the improved exception message.
                throw new DbEntityValidationException(exceptionMessage, ex.EntityValidationErrors);
            }

            progress.ProgressText = "Next Invoice Dates Set";
            progress.Close();
            progress.Dispose();
        }

        /// <summary>
        /// Works out a next invoice date from the first invoice date, the allowed invoice count and
        /// a frequency name. The posted invoices and the Completed and TERMINATED flags are read
        /// from the _templateMst field, not looked up by template number.
        /// </summary>
        protected DateTime? GetNextInvoiceDateForTemplate(
            int tempNo,
            DateTime firstInvDate,
            int noOfInvoices,
            string freqName)
        {
            var NoOfInvoice = 0;
            DateTime? result = null;
            bool contractExists = false;

            // This is the highest posting number written by the posting-numbers command. Null or
            // zero means no invoice of this template has been numbered.
            int? maxNoOfPost = _templateMst.PostedInvoiceMsts.Max(p => p.NoOfPosting);
            
            
            // The order of the checks matters: a template with no numbered postings gets its first
            // invoice date even if it is marked completed or terminated.
            if (maxNoOfPost == null || maxNoOfPost == 0)
            {
                // the template has not posted any invoices, there is no need to change the first invoice date.
                result = firstInvDate;
            } else if (this._templateMst.Completed)
            {
                // the contract has completed and should not have a scheduled next invoice date.
                result = null;
            } else if (Convert.ToBoolean(this._templateMst.TERMINATED))
            {
                // the conttract has been terminated and should not have a scheduled next inovoice date.
                result = null;
            }
            else
            {
                // Sorting by posting number keeps countInvPosting in step with NoOfPosting while
                // the invoices are walked.
                var postedInvoices = _templateMst.PostedInvoiceMsts.OrderBy(p => p.NoOfPosting).ToList();

                if (maxNoOfPost > 0)
                {
                    // This template is eligible for repeat posting and has posted at least one invoice
                    int countInvPosting = 1;
                    // Credit rows ("C") are skipped and do not advance countInvPosting. The loop
                    // stops at the uncredited row whose count equals maxNoOfPost. If no row
                    // matches, for example when that row was credited in full, result stays null.
                    foreach (var item in postedInvoices)
                    {
                        if (item.TransactionType != "C")
                        {
                            // Example: three uncredited invoices numbered 1 to 3 give maxNoOfPost
                            // 3. The third row is reached with countInvPosting 3, so for
                            // "Quarterly" the date is asked for as 9 monthly steps from
                            // firstInvDate. That is the fourth invoice's date, since the first
                            // invoice sits at step 0.
                            if (item.InvCreditedInFull == false && countInvPosting == maxNoOfPost)
                            {
                                // NoOfInvoice stays 0 in this method, so this test passes whenever
                                // noOfInvoices is positive.
                                if (NoOfInvoice < noOfInvoices)
                                {
                                    // Each frequency name maps to one of three base units with a
                                    // multiplier. A name not listed here leaves result null but
                                    // still ends the loop.
                                    switch (freqName)
                                    {
                                        case "Weekly":
                                            result = FrequencyInterval.AddInterval(firstInvDate, "Weekly", countInvPosting);
                                            break;
                                        case "Fortnightly":
                                            result = FrequencyInterval.AddInterval(firstInvDate, "Weekly", countInvPosting * 2);
                                            break;
                                        case "Monthly":
                                            result = FrequencyInterval.AddInterval(firstInvDate, "Monthly", countInvPosting);
                                            break;
                                        case "Quarterly":
                                            result = FrequencyInterval.AddInterval(firstInvDate, "Monthly", countInvPosting * 3);
                                            break;
                                        case "Six Months":

                                            result = FrequencyInterval.AddInterval(firstInvDate, "Monthly", countInvPosting * 6);

                                            break;
                                        case "Yearly":
                                            result = FrequencyInterval.AddInterval(firstInvDate, "Yearly", countInvPosting);
                                            break;
                                        case "Two Years":
                                            result = FrequencyInterval.AddInterval(firstInvDate, "Yearly", countInvPosting * 2);
                                            break;
                                        case "Three Years":

                                            result = FrequencyInterval.AddInterval(firstInvDate, "Yearly", countInvPosting * 3);

                                            break;

                                    }
                                    // This break leaves the foreach, not the switch, so the first
                                    // matching row decides the result.
                                    break;
                                }
                            }

                            if (item.NoOfPosting > maxNoOfPost)
                            {
                                maxNoOfPost = item.NoOfPosting;
                            }

                            if (item.TransactionType != "C")
                            {
                                countInvPosting++;
                            }
                        }
                    }
                }
            }


            return result;
        }

        #endregion BtnSetNextInvoiceCommand

        #region BtnSetPostingNumbersCommand

        /// <summary>
        /// BtnSetPostingNumbersCommand Command
        /// </summary>
        public ICommand BtnSetPostingNumbers
        {
            get
            {
                // Built once and cached in _BtnSetPostingNumbers, like the other commands.
                return _BtnSetPostingNumbers
                       ?? (_BtnSetPostingNumbers = new RelayCommand(this.BtnSetPostingNumbersExecuted,
                                                                    this.BtnSetPostingNumbersCanExecute));
            }
        }

        /// <summary>
        /// BtnSetPostingNumbersCommand QueryEnabled
        /// </summary>
        private bool BtnSetPostingNumbersCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// BtnSetPostingNumbersCommand Execute
        /// </summary>
        private void BtnSetPostingNumbersExecuted(object obj)
        {
            var ContractExists = false;
            var NoOfInvoice = 0;

            // A new context is created on every run. The template collection below is loaded only
            // the first time and cached in _templatePostingNumbers.
            _contextPostingNumbers = DbHelper.GetDb();

            int no_of_post = 0;
            if (_templatePostingNumbers == null)
            {
                // This is the first time the method is called.
                _contextPostingNumbers.TemplateMsts.Load();

                // Binding the ObservableCollection.
                _templatePostingNumbers = _contextPostingNumbers.TemplateMsts.Local;
            }
            var progress = ViewController.StartProgressReport("Inv/Cdt Import", "Setting Posting Numbers");
            progress.Max = _templatePostingNumbers.Count();
            long i = 0;
            foreach (var item in _templatePostingNumbers)
            {
                // Numbering restarts at 1 for each template.
                var postingnumber = 1;
                i++;
                progress.Progress++;
                progress.ProgressText = "Setting posting numbers  " + i + " of " + progress.Max;
                _templateMst = _contextPostingNumbers.TemplateMsts.Find(item.TempNumber);
                var TempNumber = System.Convert.ToInt32(_templateMst.TempNumber);
                // Invoices are numbered in the order the navigation collection returns them, not
                // sorted by date or post number.
                foreach (var post in _templateMst.PostedInvoiceMsts)
                {
                    // Credit transactions ("C") get no posting number.
                    if (post.TransactionType == "C")
                        {}
                    else
                    {
                        // The row is fetched by Post_Number through the context and saved at once,
                        // so there is one database write per numbered invoice.
                        var posted =_contextPostingNumbers.PostedInvoiceMsts.Find(post.Post_Number);
                        posted.NoOfPosting = postingnumber;
                        _contextPostingNumbers.SaveChanges();
                        // An invoice credited in full does not use up a number, so the next
                        // invoice gets the same one: A (credited in full), B and C are numbered 1,
                        // 1 and 2.
                        if (post.InvCreditedInFull == false)
                        {
                            postingnumber++;
                        }
                    }
                }
            }
            progress.ProgressText = "Posting Numbers set";
            progress.Close();
            progress.Dispose();
        }

        #endregion BtnSetPostingNumbersCommand

        #region BtnSetFirstInvoiceDateCommand

        /// <summary>
        /// BtnSetFirstInvoiceDateCommand Command
        /// </summary>
        public ICommand BtnSetFirstInvoiceDate
        {
            get
            {
                return _BtnSetFirstInvoiceDate
                       ?? (_BtnSetFirstInvoiceDate = new RelayCommand(this.BtnSetFirstInvoiceDateExecuted,
                                                                      this.BtnSetFirstInvoiceDateCanExecute));
            }
        }

        /// <summary>
        /// BtnSetFirstInvoiceDateCommand QueryEnabled
        /// </summary>
        private bool BtnSetFirstInvoiceDateCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// BtnSetFirstInvoiceDateCommand Execute
        /// </summary>
        private void BtnSetFirstInvoiceDateExecuted(object obj)
        {
            var ContractExists = false;
            var NoOfInvoice = 0;

            // Shares the context and collection fields with the next-invoice command and replaces
            // that command's context.
            _contextNextDate = DbHelper.GetDb();

            int no_of_post = 0;
            if (_templatesNextDate == null)
            {
                // This is the first time the method is called.
                _contextNextDate.TemplateMsts.Load();

                // Binding the ObservableCollection.
                _templatesNextDate = _contextNextDate.TemplateMsts.Local;
            }
            DateTime? firstInvoiceDate;
            var progress = ViewController.StartProgressReport("Inv/Cdt Import", "Importing");
            progress.Max = _templatesNextDate.Count;
            long i = 0;
            foreach (var item in _templatesNextDate)
            {
                i++;
                progress.Progress++;
                progress.ProgressText = "Setting dates " + i + " of " + progress.Max;
                _templateMst = _contextNextDate.TemplateMsts.Find(item.TempNumber);
                var tempNumber = System.Convert.ToInt32(_templateMst.TempNumber);
                foreach (var inv in _templateMst.PostedInvoiceMsts)
                {
                    // Only posted invoices count, and the first invoice date only ever moves
                    // earlier. The result is the earlier of its current value and the oldest
                    // posted INVOICE_DATE.
                    if (inv.POSTED)
                    {
                        // Next invoice dates are counted from FirstInvoiceDate, so running this
                        // before the next-invoice command changes the dates that command produces.
                        if (_templateMst.FirstInvoiceDate > inv.INVOICE_DATE)
                        {
                            _templateMst.FirstInvoiceDate = inv.INVOICE_DATE;
                            _contextNextDate.SaveChanges();
                        }
                    }
                }
            }
            progress.ProgressText = "first invoice dates set";
            progress.Close();
            progress.Dispose();
        }

        #endregion BtnSetFirstInvoiceDateCommand

        #region BtnImportCommand

        /// <summary>
        /// BtnImportCommand Command
        /// </summary>
        public ICommand BtnImportCommand
        {
            get
            {
                // Cached like the other commands. Its can-execute check always returns true, so
                // the import button is never disabled.
                return _BtnImportCommand
                       ?? (_BtnImportCommand = new RelayCommand(this.BtnImportCommandExecuted, this.BtnImportCommandCanExecute));
            }
        }

        /// <summary>
        /// BtnImportCommand QueryEnabled
        /// </summary>
        private bool BtnImportCommandCanExecute(object obj)
        {
            return true;
        }

        #endregion
    }
}
