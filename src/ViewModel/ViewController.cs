/*
 * Opens the application's dialogs and relays change notifications between view models, as a static
 * helper that needs no instance. Most methods follow one sequence: push a wait cursor, build or
 * take a view model, create the matching window with that view model as its DataContext and an
 * owner window, restore the cursor, then block in ShowDialog until the user closes it. Exceptions
 * inside each try block are logged and shown in a message box instead of being passed on. The
 * creating methods return their view model, or null after a caught exception, so callers can read
 * what the dialog changed. The cursor stack is the only shared state, so WaitCursor and
 * UnWaitCursor must be called in matched pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using SOLVOVIO.Model;
using SOLVOVIO.View;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// Every member is static, so callers use the class directly and any state here lasts for the
    /// whole application run.
    /// </summary>
    class ViewController
    {
        /// <summary>
        /// Saved override cursors, newest on top; WaitCursor pushes the cursor it replaces and
        /// UnWaitCursor pops it back, so nested waits unwind in reverse order. For example, if an
        /// outer call pushes null and an inner call pushes Wait, the inner UnWaitCursor restores
        /// Wait and the outer one restores null.
        /// </summary>
        static readonly Stack<Cursor> Cursors = new Stack<Cursor>();
        /// <summary>
        /// NLog logger named after this class; each catch block below writes the failing step and
        /// its exception here before telling the user.
        /// </summary>
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		#region "Template Audit Trail"

		/// <summary>
		/// Each region pairs a parameterless delegate, a static event and a raise method, so a view
		/// model that changes templates, percentages or modules can tell other open views to
		/// refresh without holding references to them. Because the events are static, subscribers
		/// stay referenced until they unsubscribe.
		/// </summary>
		public delegate void UpdateOnTemplateAuditTrailChange();
		public static event UpdateOnTemplateAuditTrailChange TemplateAuditTrailsChange;
		public static void OnChangedTemplateAuditTrail()
		{
			// Invoking an event with no subscribers would throw a NullReferenceException, so it is
			// only raised when something has attached.
			if (TemplateAuditTrailsChange != null)
				TemplateAuditTrailsChange();
		}
		#endregion

		#region "PriceUpdatePercentage"

		public delegate void UpdateOnPriceUpdatePercentageChange();
		public static event UpdateOnPriceUpdatePercentageChange PriceUpdatePercentagesChange;
		/// <summary>
		/// Same pattern as the audit trail notification: handlers listening for price update
		/// percentage changes run in subscription order, on the caller's thread, before this method
		/// returns.
		/// </summary>
		public static void OnChangedPriceUpdatePercentages()
		{
			if (PriceUpdatePercentagesChange != null)
				PriceUpdatePercentagesChange();
		}
		#endregion

		#region "Module"

		public delegate void UpdateOnModuleChange();
		public static event UpdateOnModuleChange ModulesChange;
		/// <summary>
		/// Raises ModulesChange synchronously; a handler that throws stops the remaining handlers,
		/// and the exception reaches the caller.
		/// </summary>
		public static void OnChangedModules()
		{
			if (ModulesChange != null)
				ModulesChange();
		}
		#endregion

		#region "Template"

		public delegate void UpdateOnTemplateChange();
		public static event UpdateOnTemplateChange TemplatesChange;
		/// <summary>
		/// Does nothing when no handler is attached; otherwise each handler runs before this method
		/// returns.
		/// </summary>
		public static void OnChangedTemplates()
		{
			if (TemplatesChange != null)
				TemplatesChange();
		}

		#endregion


		/// <summary>
		/// Shows the busy cursor across the whole application by setting Mouse.OverrideCursor. It
		/// first saves the previous override, which may be null (meaning no override), so it can be
		/// restored. Every call must be balanced by exactly one UnWaitCursor.
		/// </summary>
		public static void WaitCursor()
		{
			Cursors.Push(Mouse.OverrideCursor);
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
		}

		/// <summary>
		/// Restores the override cursor saved by the matching WaitCursor. Calling it more times
		/// than WaitCursor empties the stack, and Stack.Pop then throws InvalidOperationException.
		/// </summary>
		public static void UnWaitCursor() { Mouse.OverrideCursor = Cursors.Pop(); }

        /// <summary>
        /// Opens the customer editor for an existing account and passes the lock object straight to
        /// the view model. The other dialog methods use the same steps: wait cursor on, view model
        /// and window built, cursor off, then a modal ShowDialog that returns only when the window
        /// closes.
        /// </summary>
        public static void EditCustomer(string accountRef,IDbLock dbLock)
		{
			// Tracks whether this method still owes an UnWaitCursor, so the catch block pops the
			// cursor stack only if the failure happened before the cursor was restored. Example:
			// if the CustomerViewModel constructor throws, waiting is true and the catch restores
			// the cursor; if ShowDialog throws, waiting is already false and the stack is left
			// alone.
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var cvm = new CustomerViewModel(accountRef, dbLock);
				// Setting Owner to the main window keeps the dialog above it and closes or
				// minimizes the dialog along with it.
				var cv = new CustomerView
				{
					Owner = Application.Current.MainWindow,
					DataContext = cvm
        };

				// The cursor is restored before ShowDialog because ShowDialog blocks until the
				// dialog closes; otherwise the busy cursor would stay over the dialog the user is
				// working in.
				UnWaitCursor();
				waiting = false;
				cv.ShowDialog();
			}
			catch (Exception e)
			{
				// Exceptions from anywhere in the try block end here, including ones raised while
				// the dialog is open. They are logged and reported in a message box and are not
				// rethrown, so the caller cannot tell success from failure.
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting EditCustomer", e);
				MessageBox.Show("There was a problem starting Edit Customer. Please refresh and try again.");
			}
		}

        /// <summary>
        /// Same sequence as EditCustomer, but uses the parameterless CustomerViewModel constructor,
        /// with no account reference or lock passed in.
        /// </summary>
        public static void NewCustomer()
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var cvm = new CustomerViewModel();
                var cv = new CustomerView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = cvm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting NewCustomer", e);
                MessageBox.Show("There was a problem starting New Customer. Please refresh and try again.");
            }
        }

		/// <summary>
		/// Shows the settings dialog and returns its view model after the dialog closes, so the
		/// caller can read the values left in it. Returns null if anything in the try block threw.
		/// </summary>
		public static SettingsViewModel ShowSettings()
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var cvm = new SettingsViewModel();
				// Unlike most dialogs here, the owner is whichever application window is currently
				// active. If no window is active, the owner is null and the dialog is unowned. If
				// more than one window reported IsActive, SingleOrDefault would throw and the
				// catch block would report the failure.
				var sw = new SettingsView
				{
					DataContext = cvm,
					Owner = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive)
				};

				UnWaitCursor();
				waiting = false;
				sw.ShowDialog();

				return cvm;
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting ShowSettings", e);
				MessageBox.Show("There was a problem starting Show Settings. Please refresh and try again.");
			}
			// Reached only after an exception, so a null result tells the caller that the dialog
			// did not complete normally.
			return null;
		}


		/// <summary>
		/// Opens a new template import dialog owned by the active window and returns its view model
		/// once the dialog closes, or null after a failure.
		/// </summary>
		public static TemplateImportViewModel ShowTemplateImport()
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var cvm = new TemplateImportViewModel();
				var tw = new TemplateImportView
				{
					DataContext = cvm,
					Owner = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive)
				};

				UnWaitCursor();
				waiting = false;
				tw.ShowDialog();

				return cvm;
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting Import templates", e);
				MessageBox.Show("There was a problem starting Import Templates. Please refresh and try again.");
			}
			return null;
		}


		/// <summary>
		/// Creates the view model through TemplateViewModel.NewTemplate for the account. It returns
		/// that same object after the modal editor closes, so the caller sees whatever state the
		/// dialog left it in.
		/// </summary>
		public static TemplateViewModel NewTemplate(string accountRef)
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var vm = TemplateViewModel.NewTemplate(accountRef);
				var tv = new TemplateView
				{
					Owner = Application.Current.MainWindow,
					DataContext = vm
        };

				UnWaitCursor();
				waiting = false;
				tv.ShowDialog();

				return vm;
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting NewTemplate", e);
				MessageBox.Show("There was a problem starting New Template. Please refresh and try again.");
			}
			return null;
		}


        /// <summary>
        /// Same pattern as NewTemplate for a price update percentage. The returned view model is
        /// the one bound to the dialog, or null if creating or showing it threw.
        /// </summary>
        public static PriceUpdatePercentageViewModel NewPriceUpdatePercentage(string accountref)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var vm = PriceUpdatePercentageViewModel.NewPriceUpdatePercentage(accountref);
                var tv = new PriceUpdatePercentageView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                tv.ShowDialog();

                return vm;
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting NewPriceUpdate percentage", e);
                MessageBox.Show("There was a problem starting New Price Update percentage Type. Please refresh and try again.");
            }
            return null;
        }


        /// <summary>
        /// Builds a module view model for the account via ModuleViewModel.NewModule and shows it
        /// modally; a null return means an exception was caught and reported.
        /// </summary>
        public static ModuleViewModel NewModule(string accountRef)
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var vm = ModuleViewModel.NewModule(accountRef);
				var tv = new ModuleView
				{
					Owner = Application.Current.MainWindow,
					DataContext = vm
        };

				UnWaitCursor();
				waiting = false;
				tv.ShowDialog();

				return vm;
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting NewModule", e);
				MessageBox.Show("There was a problem starting New Module. Please refresh and try again.");
			}
			return null;
		}

        /// <summary>
        /// The three NewCreditNote overloads differ only in which CreateNewCredit call builds the
        /// view model. Showing, error handling and the returned view model are the same in all
        /// three.
        /// </summary>
        public static CreditNoteViewModel NewCreditNote(int ThisInvoicePostingNo)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var cvm = CreditNoteViewModel.CreateNewCredit(ThisInvoicePostingNo);
                var cv = new CreditNoteView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = cvm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();

                return cvm;
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting NewCreditNote", e);
                MessageBox.Show("There was a problem starting New Credit Note. Please refresh and try again.");
            }
            return null;
        }

        /// <summary>
        /// Passes the credit-in-full flag to CreateNewCredit along with the invoice posting number.
        /// </summary>
        public static CreditNoteViewModel NewCreditNote(int ThisInvoicePostingNo,bool bCreditInFull)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var cvm = CreditNoteViewModel.CreateNewCredit(ThisInvoicePostingNo, bCreditInFull);
                var cv = new CreditNoteView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = cvm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();

                return cvm;
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting NewCreditNote", e);
                MessageBox.Show("There was a problem starting New Credit Note. Please refresh and try again.");
            }
            return null;
        }

        /// <summary>
        /// Calls CreateNewCredit with the template number and a string argument; the argument
        /// types, an int and a string, decide which overload is used.
        /// </summary>
        public static CreditNoteViewModel NewCreditNote(int ThisTemplateNumber, string Strtemplate)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var cvm = CreditNoteViewModel.CreateNewCredit(ThisTemplateNumber, "template");
                var cv = new CreditNoteView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = cvm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();

                return cvm;
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting NewCreditNote", e);
                MessageBox.Show("There was a problem starting New Credit Note. Please refresh and try again.");
            }
            return null;
        }

        /// <summary>
        /// Shows an existing import view model in a new window owned by the main window rather than
        /// the active one. It returns nothing because the caller already holds the view model.
        /// </summary>
        public static void EditImportTemplate(TemplateImportViewModel vm)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var tv = new TemplateImportView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                tv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem in ImportTemplate", e);
                MessageBox.Show("There was a problem editing the Import Template. Please refresh and try again.");
            }
        }


		/// <summary>
		/// Read-only counterpart of EditTemplate: the caller supplies the view model, and the
		/// window binds to it without this method changing it.
		/// </summary>
		public static void ViewTemplate(TemplateReadOnlyViewModel vm)
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var tv = new TemplateReadOnlyView
				{
					Owner = Application.Current.MainWindow,
					DataContext = vm
        };

				UnWaitCursor();
				waiting = false;
				tv.ShowDialog();
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem in ViewTemplate", e);
				MessageBox.Show("There was a problem editing the Template. Please refresh and try again.");
			}
		}


		/// <summary>
		/// Edits a template view model the caller already holds; whatever the dialog changes on it
		/// is visible through that same object afterwards.
		/// </summary>
		public static void EditTemplate(TemplateViewModel vm)
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var tv = new TemplateView
				{
					Owner = Application.Current.MainWindow,
					DataContext = vm
        };

				UnWaitCursor();
				waiting = false;
				tv.ShowDialog();
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem in EditTemplate", e);
				MessageBox.Show("There was a problem editing the Template. Please refresh and try again.");
			}
		}


        /// <summary>
        /// Same shape as EditTemplate, for an existing price update percentage view model.
        /// </summary>
        public static void EditPriceUpdatePercentage(PriceUpdatePercentageViewModel vm)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var tv = new PriceUpdatePercentageView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                tv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem in EditPriceUpdatePecentage", e);
                MessageBox.Show("There was a problem editing the PriceUpdate Percentage. Please refresh and try again.");
            }
        }

        /// <summary>
        /// Shows an existing module view model modally; errors are logged and reported, never
        /// rethrown.
        /// </summary>
        public static void EditModule(ModuleViewModel vm)
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var tv = new ModuleView
				{
					Owner = Application.Current.MainWindow,
					DataContext = vm
        };

				UnWaitCursor();
				waiting = false;
				tv.ShowDialog();
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem in EditModule", e);
				MessageBox.Show("There was a problem editing the Module. Please refresh and try again.");
			}
		}

        /// <summary>
        /// Opens the template item detail editor, bound to the view model passed in.
        /// </summary>
        public static void EditTemplateItemDetail(TemplateItemDetailViewModel tid)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var tv = new TemplateItemDetailView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = tid
                };

                UnWaitCursor();
                waiting = false;
                tv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting EditTemplateItemDetail", e);
                MessageBox.Show("There was a problem starting Edit Template Detail. Please refresh and try again.");
            }
        }

        /// <summary>
        /// Lets the user pick one of the account's addresses from a list built for that account
        /// reference.
        /// </summary>
        public static SdoCustomerAddress SelectDeliveryAddress(string accountRef)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new AddressListViewModel(accountRef);
                var sw = new AddressListView
                {
                    DataContext = vm,
                    Owner = Application.Current.MainWindow
                };
                UnWaitCursor();
                waiting = false;
                var r = sw.ShowDialog();
                // ShowDialog returns a nullable bool, and only an explicit true returns the
                // selected address. Any other result yields null, the same value a caught
                // exception produces, so callers cannot tell a cancel from a failure.
                return r == true ? vm.SelectedAddress : null;
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting SelectDeliveryAddress", e);
                MessageBox.Show("There was a problem starting Select Delivery Address. Please refresh and try again.");
            }
            return null;
        }

        /// <summary>
        /// Shows a single address through a new AddressViewModel built from it; nothing is
        /// returned.
        /// </summary>
        public static void ViewCustomerAddress(SdoCustomerAddress address)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new AddressViewModel(address);
                var sw = new AddressView
                {
                    DataContext = vm,
                    Owner = Application.Current.MainWindow
                };
                UnWaitCursor();
                waiting = false;
                sw.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting ViewCustomerAddress", e);
                MessageBox.Show("There was a problem starting View Customer Address. Please refresh and try again.");
            }
        }


        /// <summary>
        /// Opens a progress window without blocking and returns it as the IProgressReporter, so the
        /// caller can keep working while it reports progress. This method has no try block and no
        /// wait cursor, so an exception reaches the caller. That includes SingleOrDefault throwing
        /// when more than one window is active.
        /// </summary>
        public static IProgressReporter StartProgressReport(string title, string progressText)
        {
            var progressView = new ProgressView
            {
                Title = title,
                ProgressText = progressText,
                Owner = Application.Current.Windows.Cast<Window>().SingleOrDefault(x => x.IsActive)
            };
            // Show, unlike ShowDialog, returns at once and leaves the window open until something
            // closes it.
            progressView.Show();
            return progressView;
        }

        /// <summary>
        /// Wraps all the given invoices in one HeldViewModel and shows it in the hold dialog.
        /// </summary>
        public static void HoldInvoices(IEnumerable<InvoiceViewModel> invoices)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new HeldViewModel(invoices);
                var hv = new HoldView
                {
                    DataContext = vm,
                    Owner = Application.Current.MainWindow
                };
                UnWaitCursor();
                waiting = false;
                hv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting HoldInvoices", e);
                MessageBox.Show("There was a problem starting Hold Invoices. Please refresh and try again.");
            }
        }

		/// <summary>
		/// Opens the held reasons list with a new view model; nothing is returned.
		/// </summary>
		public static void HeldReasons()
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;
				var vm = new HeldReasonsViewModel();
				var hr = new HeldReasonsListview
				{
					DataContext = vm,
					Owner = Application.Current.MainWindow
				};
				UnWaitCursor();
				waiting = false;
				hr.ShowDialog();
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting Held Reasons", e);
				MessageBox.Show("There was a problem starting Held Reasons. Please close your eyes and try again.");
			}
		}


        /// <summary>
        /// Shows no window: it builds a HeldViewModel over the invoices and calls its UnHold method
        /// directly.
        /// </summary>
        public static void UnHoldInvoices(IEnumerable<InvoiceViewModel> invoices)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new HeldViewModel(invoices);
                // The cursor is restored before UnHold runs, so no busy cursor shows while UnHold
                // works. An exception from UnHold still reaches the catch block, which then skips
                // the cursor pop.
                UnWaitCursor();
                waiting = false;
                vm.UnHold();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting UnHoldInvoices", e);
                MessageBox.Show("There was a problem starting UnHold Invoices. Please refresh and try again.");
            }
        }

        /// <summary>
        /// Opens the invoice item detail editor, bound to the given view model.
        /// </summary>
        public static void EditInvoiceItemDetail(InvoiceItemDetailViewModel iid)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var tv = new InvoiceItemDetailView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = iid
                };

                UnWaitCursor();
                waiting = false;
                tv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting EditInvoiceItemDetail", e);
                MessageBox.Show("There was a problem starting Edit Invoice Item Detail. Please refresh and try again.");
            }
        }

        public static void EditCreditNoteItemDetail(CreditNoteItemDetailViewModel iid)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var tv = new CreditNoteItemDetailView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = iid
                };

                UnWaitCursor();
                waiting = false;
                tv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting EditCreditNoteItemDetail", e);
                MessageBox.Show("There was a problem starting Edit CreditNote Item Detail. Please refresh and try again.");
            }
        }

        /// <summary>
        /// Edits an existing invoice view model in place, in a modal window owned by the main
        /// window.
        /// </summary>
        public static void EditInvoice(InvoiceViewModel ivm)
        {

            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var tv = new InvoiceView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = ivm
                };

                UnWaitCursor();
                waiting = false;
                tv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting EditInvoice", e);
                MessageBox.Show("There was a problem starting Edit Invoice. Please refresh and try again.");
            }
        }

		/// <summary>
		/// Shows a posted invoice bound to the view model the caller supplies.
		/// </summary>
		public static void ViewInvoice(postedInvoiceViewModel ivm)
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var tv = new postedInvoiceView
				{
					Owner = Application.Current.MainWindow,
					DataContext = ivm
				};

				UnWaitCursor();
				waiting = false;
				tv.ShowDialog();
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting View Invoice", e);
				MessageBox.Show("There was a problem starting View Invoice. Please refresh and try again.");
			}
		}

		public static void ViewCreditNote(PostedCreditNoteViewModel ivm)
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var tv = new PostedCreditNoteView
				{
					Owner = Application.Current.MainWindow,
					DataContext = ivm
				};

				UnWaitCursor();
				waiting = false;
				tv.ShowDialog();
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting View cReditNote", e);
				MessageBox.Show("There was a problem starting View CreditNote. Please refresh and try again.");
			}
		}

        /// <summary>
        /// Builds a ReportViewer and prepares it with the data, report name and data set name while
        /// the wait cursor is still shown, then displays it modally. No Owner is set on this
        /// window.
        /// </summary>
        public static void ViewReport(object reportData, string reportName, string dataSetName)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var rv = new ReportViewer();
                // Preparation runs before the window appears, so it happens under the wait cursor.
                // An exception here is caught below, and the viewer is never shown.
                rv.PrepareReport(reportData, reportName, dataSetName);

                UnWaitCursor();
                waiting = false;
                rv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting ViewReport", e);
                MessageBox.Show("There was a problem starting View Report. Please refresh and try again.");
            }
        }

        /// <summary>
        /// Same as ViewReport, but also prepares a second data set for a sub-report through
        /// PrepareReportWithSubReport before the viewer is shown.
        /// </summary>
        public static void ViewReportWithSubReport(object reportData, string reportName, string dataSetName, object subReportData, string subDataSetName)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;

                var rv = new ReportViewer();
                rv.PrepareReportWithSubReport(reportData, reportName, dataSetName, subReportData, subDataSetName);

                UnWaitCursor();
                waiting = false;
                rv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting ViewReportWithSubReport", e);
                MessageBox.Show("There was a problem starting ViewReportWithSubReport. Please refresh and try again.");
            }
        }

        /// <summary>
        /// Opens the price update criteria dialog with a new view model; nothing is passed in or
        /// returned.
        /// </summary>
        public static void NewPriceUpdate()
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new PriceUpdateCriteriaViewModel();
                var cv = new PriceUpdateCriteriaView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting NewPriceUpdate", e);
                MessageBox.Show("There was a problem starting New Price Update. Please refresh and try again.");
            }
        }

        /// <summary>
        /// Shows the price update selection window with a new view model each time.
        /// </summary>
        public static void ViewPriceUpdateSelect()
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new PriceUpdateSelectViewModel();
                var vw = new PriceUpdateSelectView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                vw.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting ViewPriceUpdateSelect", e);
                MessageBox.Show("There was a problem starting View Price Update Select. Please refresh and try again.");
            }
        }

        /// <summary>
        /// Wraps the given PriceUpdate in a new EditPriceUpdateViewModel and edits it in a modal
        /// window.
        /// </summary>
        public static void EditPriceUpdate(PriceUpdate update)
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new EditPriceUpdateViewModel(update);
                var cv = new EditPriceUpdateView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting EditPriceUpdate", e);
                MessageBox.Show("There was a problem starting Edit Price Update. Please refresh and try again.");
            }
        }

        /// <summary>
        /// ShowRecalcVAT, ShowResetAddress, ShowClearAuditTrail and ShowResetDeptNomTaxCode all
        /// follow the same parameterless pattern. Each builds a new view model, puts it in a window
        /// owned by the main window and shows it modally, and logs and reports any errors.
        /// </summary>
        public static void ShowRecalcVAT()
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new RecalcVATViewModel();
                var cv = new RecalcVATView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting ShowRecalcVAT", e);
                MessageBox.Show("There was a problem starting Recalc VAT. Please refresh and try again.");
            }
        }

        public static void ShowResetAddress()
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new ResetAddressViewModel();
                var cv = new ResetAddressView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting ShowResetAddress", e);
                MessageBox.Show("There was a problem starting Reset Address. Please refresh and try again.");
            }
        }

        public static void ShowClearAuditTrail()
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new ClearAuditTrailViewModel();
                var cv = new ClearAuditTrailView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting clear audit trail", e);
                MessageBox.Show("There was a problem starting clear audit trail. Please refresh and try again.");
            }
        }


        public static void ShowResetDeptNomTaxCode()
        {
            var waiting = false;
            try
            {
                WaitCursor();
                waiting = true;
                var vm = new ResetDeptNomTaxCodeViewModel();
                var cv = new ResetDeptNomTaxCodeView
                {
                    Owner = Application.Current.MainWindow,
                    DataContext = vm
                };

                UnWaitCursor();
                waiting = false;
                cv.ShowDialog();
            }
            catch (Exception e)
            {
                if (waiting) UnWaitCursor();
                Logger.ErrorException("Problem starting ShowResetDeptNomTaxCode", e);
                MessageBox.Show("There was a problem starting Reset Dept, Nom, Tax Code. Please refresh and try again.");
            }
        }


		/// <summary>
		/// Opens the reporting window with a new ReportingViewModel and returns after the user
		/// closes it.
		/// </summary>
		public static void ViewReporting()
		{
			var waiting = false;
			try
			{
				WaitCursor();
				waiting = true;

				var ivm = new ReportingViewModel();
				var iv = new ReportingView
				{
					DataContext = ivm,
					Owner = Application.Current.MainWindow
				};

				UnWaitCursor();
				waiting = false;
				iv.ShowDialog();
			}
			catch (Exception e)
			{
				if (waiting) UnWaitCursor();
				Logger.ErrorException("Problem starting ViewReporting", e);
				MessageBox.Show("There was a problem starting View Reporting. Please refresh and try again.");
			}
		}
    }
}
