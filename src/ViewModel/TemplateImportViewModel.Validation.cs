/*
 * Validates a comma-separated import file against the column mapping in TemplateImport before a
 * template import, and collects every problem it finds in _ValidationList for the wizard's error
 * page. BtnValidateCommandExecuted first asks whether the run is for invoice history or
 * backorders. It then checks that each mapping names a whole-number column position, and keeps the
 * highest position in iMax. Only a clean mapping lets it read the file to confirm that every data
 * row has at least iMax fields, and only a clean file lets it read the file again to test each
 * mapped cell for format, range, length and presence in the caches behind Sdo.Instance or in
 * database tables. SplitCsvLine turns each physical line into fields for both reads, and each of
 * the method's three outcomes leaves the wizard on page index 2 with the progress report closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using SOLVOVIO.Model;
using SOLVOVIO.View;
using Xceed.Wpf.Toolkit;

namespace SOLVOVIO.ViewModel
{
    /// <summary>
    /// The ViewModel for the Job Template Import Wizard.
    /// </summary>
    internal partial class TemplateImportViewModel : WorkspaceViewModel, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Runs the whole validation synchronously, with no awaits, and reports only through
        /// _ValidationList and the ValidationList property. Entries with ImportRow "0" concern the
        /// mapping. Other entries carry the 1-based data row and the mapped position text. The
        /// stages run in a fixed order: mapping checks, the column-count pass, the counting pass,
        /// then the row checks. A failure in an early stage hides everything a later stage would
        /// have found. bInvoiceImport, _priceUpdatePercentages and _modules keep their values after
        /// the method returns, and the two lists are reused by later runs.
        /// </summary>
        private void BtnValidateCommandExecuted(object obj)
        {
            // bHaveErrors decides whether the later file passes run. Any mapping error skips both
            // the column-count pass and the data checks.
            bool bHaveErrors = false;
            // Set only by the second question, which is asked only on non-invoice runs. When it is
            // true, missing PO start and end date mappings are excused and the per-row PO start,
            // end and received date errors are not raised. Nothing else reads it.
            bool bBackOrderImport = false;
            // Only ever grows. Every numeric mapping larger than the current value raises it,
            // whether the mapping is mandatory, optional, or checked only in the row loop. Its
            // final value is the minimum field count a data row must have to pass the column-count
            // pass.
            int iMax = 0;
            bool bQuantityNot0;
            // Reused for both questions, so after the backorder question it no longer holds the
            // invoice answer. bInvoiceImport keeps that answer instead.
            System.Windows.MessageBoxResult Result;
            // InvoiceNumbersSeen records invoice numbers seen in the InvoiceOrCreditNoteNumber
            // column, indexed by the number itself (1 to 999999).
            int[] InvoiceNumbersSeen = new int[1000000];
            // Only the success of each decimal.TryParse into this variable is used. The
            // comparisons that follow convert the same cell again with Convert.ToDecimal, which
            // uses the same current culture and number style, so a cell that parsed here converts
            // there without throwing.
            decimal OutValueDec;
            // The first answer sets the bInvoiceImport field. It turns on the invoice number and
            // date mappings and the per-row template name match.
            Result = Xceed.Wpf.Toolkit.MessageBox.Show("Is this import for Invoice/Cdt History?", "Import Type", System.Windows.MessageBoxButton.YesNo);
            // Any result other than Yes sets bInvoiceImport to false.
            if (Result == System.Windows.MessageBoxResult.Yes)
            {
                bInvoiceImport = true;
            }
            else
            {
                // bInvoiceImport is a field that is assigned on every run, so an answer from an
                // earlier run never carries into this one.
                bInvoiceImport = false;
            }
            // The backorder question is asked only for non-invoice imports. An invoice import
            // leaves bBackOrderImport false.
            if(!bInvoiceImport)
            {
                // Asked only after a No to the first question, so an invoice-history run never
                // sees it.
                Result = Xceed.Wpf.Toolkit.MessageBox.Show("Is this import for backorders?", "Import Type", System.Windows.MessageBoxButton.YesNo);
                if (Result == System.Windows.MessageBoxResult.Yes)
                {
                    bBackOrderImport = true;
                }
                else
                {
                    bBackOrderImport = false;
                }
            }
            // 1) validate mandatory fields from map are filled out
            // 2) check numbers and dates are valid where mapped
            // check stockcodes valid where mapped
            // check accounts valid where mapped
            // check currency valid
            _ValidationList = new List<ValidationError>();
            // The list is new, so Clear has nothing to remove. ValidationList is bound to the same
            // instance, which fills as checks run.
            _ValidationList.Clear();
            ValidationList = _ValidationList;
            // Receives every int.TryParse result in the method, for mapping positions and cell
            // values alike. Its value means something only directly after the parse that set it.
            int OutValue;
            // Mandatory mappings are checked against empty here and against null below. Either
            // state means the column has not been chosen.
            if (TemplateImport.AccountID == "") 
            { 
                // Mapping errors use "0" for both row and column. That sets them apart from row
                // errors, whose row numbers start at 1 and whose column is the mapping text of the
                // field at fault.
                _ValidationList.Add(new ValidationError {ImportRow = "0", ImportColumn = "0", ImportError = "Customer Account Location has not been specified" }); 
                bHaveErrors = true; 
            }
            // Frequency is mandatory, but no row check reads its cells. Its position matters only
            // through iMax, so every data row must be at least that wide.
            if (TemplateImport.Frequency == "") 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Frequency Location has not been specified" });
                bHaveErrors = true;
            }
            // This test catches only a blank entry. The position parse further down is what
            // rejects text such as "x" in the same mapping.
            if (TemplateImport.NoOfInv == "") 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "No of Inv Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.FirstInvoiceDate == "") 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "First Invoice Date Location has not been specified" });
                bHaveErrors = true;
            }
            // The stock code mapping is mandatory on every run. When its cells are read later,
            // codes are limited to 30 characters before any lookup.
            if (TemplateImport.STOCK_CODE == "") 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Stock Code Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.QUANTITY == "") 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Quantity Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.UNIT_PRICE == "") 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Unit Price Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.TempID == "") 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Template ID Location has not been specified" });
                bHaveErrors = true;
            }
            // Invoice number and invoice date mappings are mandatory only for invoice history
            // imports.
            if (bInvoiceImport)
            {
                if (TemplateImport.InvoiceOrCreditNoteNumber == "")
                {
                    // Reported only on invoice-history runs. On other runs an empty Invoice No
                    // mapping is neither reported nor counted toward iMax.
                    _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Invoice No Location has not been specified" });
                    bHaveErrors = true;
                }
                if (TemplateImport.InvoiceOrCreditNotesDate == "")
                {
                    _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Invoice Date Location has not been specified" });
                    bHaveErrors = true;
                }
            }
            // A string cannot be both empty and null, so together the two blocks add at most one
            // "not specified" entry per mandatory field.
            if (TemplateImport.AccountID == null) 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Customer Account Location has not been specified" });
                bHaveErrors = true;
            }
            // Both states of a mandatory mapping give the same message, so the user sees no
            // difference between a value that was never set and one set to empty text.
            if (TemplateImport.Frequency == null) 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Frequency Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.NoOfInv == null) 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "No of Inv Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.FirstInvoiceDate == null) 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "First Invoice Date Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.STOCK_CODE == null) 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Stock Code Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.QUANTITY == null) 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Quantity Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.UNIT_PRICE == null) 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Unit Price Location has not been specified" });
                bHaveErrors = true;
            }
            if (TemplateImport.TempID == null) 
            { 
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Template ID Location has not been specified" });
                bHaveErrors = true;
            }
            if (bInvoiceImport)
            {
                if (TemplateImport.InvoiceOrCreditNoteNumber == null) 
                { 
                    _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Invoice No Location has not been specified" });
                bHaveErrors = true;
            }
                if (TemplateImport.InvoiceOrCreditNotesDate == null) 
                { 
                    _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Invoice Date Location has not been specified" });
                bHaveErrors = true;
            }
            }
            // Each mapping holds a column position as text. A mandatory one must parse as an int.
            // Empty or null mappings fail here too, so they get both a "not specified" and a "must
            // be numeric" entry.
            if (!int.TryParse(TemplateImport.AccountID, out OutValue)) 
            {
                // Only a mapping that parses can raise iMax, so a failed one leaves the maximum
                // untouched. The column-count pass does not run in that case anyway, because
                // bHaveErrors is already set.
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Customer Account Location must be numeric" });
                bHaveErrors = true; 
            }
            else
            {
                // iMax keeps the highest column number used by any mapping. Each data row must
                // have at least this many fields. For example, mappings 3, 7 and 12 give iMax =
                // 12, and a row with 10 fields is reported.
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // int.TryParse accepts surrounding white space and a leading sign, so a mapping of "
            // 7" is read as column 7.
            if (!int.TryParse(TemplateImport.Frequency, out OutValue))
            {
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Frequency Location must be numeric" });
                bHaveErrors = true;
            }
            else
            {
                // Nothing checks that two mappings differ. If Frequency and NoOfInv both name
                // column 4, the row checks read that same cell for each of them.
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.NoOfInv, out OutValue))
            {
                // A mapping of "4.0" fails here, because int.TryParse rejects a decimal point even
                // though the value names a whole column.
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "No of Inv Location must be numeric" });
                bHaveErrors = true;
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.FirstInvoiceDate, out OutValue))
            {
                // A mapping larger than the file's width is not caught here. The column-count pass
                // reports it later, once for each row that is too short.
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "First Invoice Date Location must be numeric" });
                bHaveErrors = true;
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.STOCK_CODE, out OutValue))
            {
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Stock Code Location must be numeric" });
                bHaveErrors = true;
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.QUANTITY, out OutValue))
            {
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Quantity Location must be numeric" });
                bHaveErrors = true;
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.UNIT_PRICE, out OutValue))
            {
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Unit Price Location must be numeric" });
                bHaveErrors = true;
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.TempID, out OutValue))
            {
                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Template ID Location must be numeric" });
                bHaveErrors = true;
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (bInvoiceImport)
            {
                if (!int.TryParse(TemplateImport.InvoiceOrCreditNoteNumber, out OutValue))
                {
                    // These two positions count toward iMax only on invoice-history runs, because
                    // the whole block is skipped otherwise.
                    _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Invoice No Location must be numeric" });
                    bHaveErrors = true;
                }
                else
                {
                    if (OutValue > iMax) { iMax = OutValue; }
                }
                if (!int.TryParse(TemplateImport.InvoiceOrCreditNotesDate, out OutValue))
                {
                    _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Invoice Date Location must be numeric" });
                    bHaveErrors = true;
                }
                else
                {
                    if (OutValue > iMax) { iMax = OutValue; }
                }
            }
            // Optional mappings: empty or null means the column is not used and is not an error.
            // Any other non-integer text is reported. A valid position still counts toward iMax.
            if (!int.TryParse(TemplateImport.ADDRESS_1, out OutValue))
            {
                // int.TryParse returns false for null and empty as well as for text such as "B" or
                // "3a". These two comparisons therefore tell an unused field apart from a badly
                // typed position.
                if (TemplateImport.ADDRESS_1 == "") { }
                else
                {
                    if (TemplateImport.ADDRESS_1 == null) { }
                    else
                    {
                        // A column letter such as "C" lands here, because positions must be
                        // written as numbers, with 1 for the first field.
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Address 1 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                // Unmapped optional fields never reach this branch, so they add nothing to iMax
                // and never make rows need extra columns.
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.ADDRESS_2, out OutValue))
            {
                if (TemplateImport.ADDRESS_2 == "") { }
                else
                {
                    if (TemplateImport.ADDRESS_2 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Address 2 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.ADDRESS_3, out OutValue))
            {
                if (TemplateImport.ADDRESS_3 == "") { }
                else
                {
                    if (TemplateImport.ADDRESS_3 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Address 3 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.ADDRESS_4, out OutValue))
            {
                if (TemplateImport.ADDRESS_4 == "") { }
                else
                {
                    if (TemplateImport.ADDRESS_4 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Address 4 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.ADDRESS_5, out OutValue))
            {
                if (TemplateImport.ADDRESS_5 == "") { }
                else
                {
                    if (TemplateImport.ADDRESS_5 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Address 5 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.AMOUNT_PREPAID, out OutValue))
            {
                if (TemplateImport.AMOUNT_PREPAID == "") { }
                else
                {
                    if (TemplateImport.AMOUNT_PREPAID == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Amount prepaid Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.Analysis_1, out OutValue))
            {
                if (TemplateImport.Analysis_1 == "") { }
                else
                {
                    if (TemplateImport.Analysis_1 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Analysis 1 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.Analysis_2, out OutValue))
            {
                if (TemplateImport.Analysis_2 == "") { }
                else
                {
                    if (TemplateImport.Analysis_2 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Analysis 2 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.Analysis_3, out OutValue))
            {
                if (TemplateImport.Analysis_3 == "") { }
                else
                {
                    if (TemplateImport.Analysis_3 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Analysis 3 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // When this column is mapped, every data row consults the bank cache once, unless its
            // code is longer than 8 characters.
            if (!int.TryParse(TemplateImport.BANK_ACCOUNT, out OutValue))
            {
                if (TemplateImport.BANK_ACCOUNT == "") { }
                else
                {
                    if (TemplateImport.BANK_ACCOUNT == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Bank Account Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CARR_DEPT_NUMBER, out OutValue))
            {
                if (TemplateImport.CARR_DEPT_NUMBER == "") { }
                else
                {
                    if (TemplateImport.CARR_DEPT_NUMBER == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Carriage Dept Number Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CARR_GROSS, out OutValue))
            {
                if (TemplateImport.CARR_GROSS == "") { }
                else
                {
                    if (TemplateImport.CARR_GROSS == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Carriage Gross Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CARR_NET, out OutValue))
            {
                if (TemplateImport.CARR_NET == "") { }
                else
                {
                    if (TemplateImport.CARR_NET == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Carriage Nett Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CARR_NOM_CODE, out OutValue))
            {
                if (TemplateImport.CARR_NOM_CODE == "") { }
                else
                {
                    if (TemplateImport.CARR_NOM_CODE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Carriage Nominal Code Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CARR_TAX, out OutValue))
            {
                if (TemplateImport.CARR_TAX == "") { }
                else
                {
                    if (TemplateImport.CARR_TAX == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Carriage Tax Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CARR_TAX_CODE, out OutValue))
            {
                if (TemplateImport.CARR_TAX_CODE == "") { }
                else
                {
                    if (TemplateImport.CARR_TAX_CODE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Carriage Tax Code Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.COMMENT_1, out OutValue))
            {
                if (TemplateImport.COMMENT_1 == "") { }
                else
                {
                    if (TemplateImport.COMMENT_1 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Comment 1 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.COMMENT_2, out OutValue))
            {
                if (TemplateImport.COMMENT_2 == "") { }
                else
                {
                    if (TemplateImport.COMMENT_2 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Comment 2 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CONSIGNMENT, out OutValue))
            {
                if (TemplateImport.CONSIGNMENT == "") { }
                else
                {
                    if (TemplateImport.CONSIGNMENT == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Consignment Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // A mapped courier name is checked on each row against both the _Couriers list and the
            // courier cache, so a name can pass one test and fail the other.
            if (!int.TryParse(TemplateImport.COURIER_NAME, out OutValue))
            {
                if (TemplateImport.COURIER_NAME == "") { }
                else
                {
                    if (TemplateImport.COURIER_NAME == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Courier Name Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.COURIER_NUMBER, out OutValue))
            {
                if (TemplateImport.COURIER_NUMBER == "") { }
                else
                {
                    if (TemplateImport.COURIER_NUMBER == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Courier No Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CURRENCY, out OutValue))
            {
                if (TemplateImport.CURRENCY == "") { }
                else
                {
                    if (TemplateImport.CURRENCY == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Currency Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CURRENCY_TYPE, out OutValue))
            {
                if (TemplateImport.CURRENCY_TYPE == "") { }
                else
                {
                    if (TemplateImport.CURRENCY_TYPE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Currency Type Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CUST_ORDER_NUMBER, out OutValue))
            {
                if (TemplateImport.CUST_ORDER_NUMBER == "") { }
                else
                {
                    if (TemplateImport.CUST_ORDER_NUMBER == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Customer order no Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CUST_TEL_NUMBER, out OutValue))
            {
                if (TemplateImport.CUST_TEL_NUMBER == "") { }
                else
                {
                    if (TemplateImport.CUST_TEL_NUMBER == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Customer telephone Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DEL_ADDRESS_1, out OutValue))
            {
                if (TemplateImport.DEL_ADDRESS_1 == "") { }
                else
                {
                    if (TemplateImport.DEL_ADDRESS_1 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Delivery address 1 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DEL_ADDRESS_2, out OutValue))
            {
                if (TemplateImport.DEL_ADDRESS_2 == "") { }
                else
                {
                    if (TemplateImport.DEL_ADDRESS_2 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Delivery address 2 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DEL_ADDRESS_3, out OutValue))
            {
                if (TemplateImport.DEL_ADDRESS_3 == "") { }
                else
                {
                    if (TemplateImport.DEL_ADDRESS_3 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Delivery address 3 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DEL_ADDRESS_4, out OutValue))
            {
                if (TemplateImport.DEL_ADDRESS_4 == "") { }
                else
                {
                    if (TemplateImport.DEL_ADDRESS_4 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Delivery address 4 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DEL_ADDRESS_5, out OutValue))
            {
                if (TemplateImport.DEL_ADDRESS_5 == "") { }
                else
                {
                    if (TemplateImport.DEL_ADDRESS_5 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Delivery address 5 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DEL_NAME, out OutValue))
            {
                if (TemplateImport.DEL_NAME == "") { }
                else
                {
                    if (TemplateImport.DEL_NAME == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Delivery name Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DEPARTMENT_NUMBER, out OutValue))
            {
                if (TemplateImport.DEPARTMENT_NUMBER == "") { }
                else
                {
                    if (TemplateImport.DEPARTMENT_NUMBER == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Department No Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DISCOUNT_AMOUNT, out OutValue))
            {
                if (TemplateImport.DISCOUNT_AMOUNT == "") { }
                else
                {
                    if (TemplateImport.DISCOUNT_AMOUNT == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Discount Amount Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.DISCOUNT_RATE, out OutValue))
            {
                if (TemplateImport.DISCOUNT_RATE == "") { }
                else
                {
                    if (TemplateImport.DISCOUNT_RATE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Discount Rate Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.INVOICE_TYPE_CODE, out OutValue))
            {
                if (TemplateImport.INVOICE_TYPE_CODE == "") { }
                else
                {
                    if (TemplateImport.INVOICE_TYPE_CODE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Invoice type code Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.JOB_NUMBER, out OutValue))
            {
                if (TemplateImport.JOB_NUMBER == "") { }
                else
                {
                    if (TemplateImport.JOB_NUMBER == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Job Number Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.JobReference, out OutValue))
            {
                if (TemplateImport.JobReference == "") { }
                else
                {
                    if (TemplateImport.JobReference == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Job reference Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.NAME, out OutValue))
            {
                if (TemplateImport.NAME == "") { }
                else
                {
                    if (TemplateImport.NAME == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Name Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.NET_AMOUNT, out OutValue))
            {
                if (TemplateImport.NET_AMOUNT == "") { }
                else
                {
                    if (TemplateImport.NET_AMOUNT == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Net Amount Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.NOMINAL_CODE, out OutValue))
            {
                if (TemplateImport.NOMINAL_CODE == "") { }
                else
                {
                    if (TemplateImport.NOMINAL_CODE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Nominal Code Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.NOTES_1, out OutValue))
            {
                if (TemplateImport.NOTES_1 == "") { }
                else
                {
                    if (TemplateImport.NOTES_1 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Notes 1 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.LicencePODate, out OutValue))
            {
                if (TemplateImport.LicencePODate == "") { }
                else
                {
                    if (TemplateImport.LicencePODate == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Licence PO Date Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.LicencePORef, out OutValue))
            {
                if (TemplateImport.LicencePORef == "") { }
                else
                {
                    if (TemplateImport.LicencePORef == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Licence PO Ref Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // Mapping this column is what triggers the one-time load of price update codes from
            // the database during the row checks.
            if (!int.TryParse(TemplateImport.PRICEUPDATECODE, out OutValue))
            {
                if (TemplateImport.PRICEUPDATECODE == "") { }
                else
                {
                    if (TemplateImport.PRICEUPDATECODE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Price Update code Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.TemplateStatus, out OutValue))
            {
                if (TemplateImport.TemplateStatus == "") { }
                else
                {
                    if (TemplateImport.TemplateStatus == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Template Status Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.NOTES_2, out OutValue))
            {
                if (TemplateImport.NOTES_2 == "") { }
                else
                {
                    if (TemplateImport.NOTES_2 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Notes 2 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.NOTES_3, out OutValue))
            {
                if (TemplateImport.NOTES_3 == "") { }
                else
                {
                    if (TemplateImport.NOTES_3 == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Notes 3 Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.ORDER_NUMBER, out OutValue))
            {
                if (TemplateImport.ORDER_NUMBER == "") { }
                else
                {
                    if (TemplateImport.ORDER_NUMBER == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Order number Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.PAYMENT_REF, out OutValue))
            {
                if (TemplateImport.PAYMENT_REF == "") { }
                else
                {
                    if (TemplateImport.PAYMENT_REF == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Payment Ref Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.PAYMENT_TYPE, out OutValue))
            {
                if (TemplateImport.PAYMENT_TYPE == "") { }
                else
                {
                    if (TemplateImport.PAYMENT_TYPE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Payment Type Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // The PO end date mapping is required only when bKPRegistered is set. An empty or null
            // mapping is also excused for backorder imports.
            if (!int.TryParse(TemplateImport.PO_END_DATE, out OutValue))
            {
                // The empty and null cases are handled separately here because, unlike the other
                // optional fields, this mapping may still be required.
                if (TemplateImport.PO_END_DATE == "")
                {
                    if (bKPRegistered)
                    {
                        if (!bBackOrderImport)
                        {
                            // For example, with bKPRegistered true and a No to the backorder
                            // question, an empty PO End Date mapping adds this entry. Answering
                            // Yes, or bKPRegistered being false, adds nothing.
                            _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO End Date Location must be supplied" });
                            bHaveErrors = true;
                        }
                    }
                    else
                    {
                    }
                }
                else
                {
                    // The null branch applies the same two conditions as the empty branch,
                    // combined in one test instead of nested.
                    if (TemplateImport.PO_END_DATE == null)
                    {
                        if (bKPRegistered && !bBackOrderImport)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO End Date Location must be supplied" });
                            bHaveErrors = true;
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                        // Text that is present but is not a whole number is reported whatever the
                        // value of bKPRegistered or the import type.
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO End Date Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // Unlike the start and end dates, the received date mapping is optional on every run.
            // A mapped column is still date-checked on each row of a non-backorder run.
            if (!int.TryParse(TemplateImport.PO_RECEIVED_DATE, out OutValue))
            {
                if (TemplateImport.PO_RECEIVED_DATE == "") { }
                else
                {
                    if (TemplateImport.PO_RECEIVED_DATE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO Received Date Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // The PO start date mapping is required only when bKPRegistered is set and the import
            // is not for backorders. This holds whether the mapping is empty or null.
            if (!int.TryParse(TemplateImport.PO_START_DATE, out OutValue))
            {
                if (TemplateImport.PO_START_DATE == "")
                {
                    if (bKPRegistered)
                    {
                        if (!bBackOrderImport)
                        {
                            // The PO start date follows the same decision as the PO end date: the
                            // entry appears only for bKPRegistered on a non-backorder run.
                            _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO Start Date Location must be supplied" });
                            bHaveErrors = true;
                        }
                    }
                    else
                    {
                    }
                }
                else
                {
                    if (TemplateImport.PO_START_DATE == null)
                    {
                        if (bKPRegistered)
                        {
                            if (!bBackOrderImport)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO Start Date Location must be supplied" });
                                bHaveErrors = true;
                            }
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                        // As with the end date, any text that is present but not numeric is
                        // reported on every run.
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO Start Date Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.PO_NO, out OutValue))
            {
                if (TemplateImport.PO_NO == "") { }
                else
                {
                    if (TemplateImport.PO_NO == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO No Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.PO_REQUIRED, out OutValue))
            {
                if (TemplateImport.PO_REQUIRED == "") { }
                else
                {
                    if (TemplateImport.PO_REQUIRED == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "PO Required Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.TAKEN_BY, out OutValue))
            {
                if (TemplateImport.TAKEN_BY == "") { }
                else
                {
                    if (TemplateImport.TAKEN_BY == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Taken by Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.TAX_AMOUNT, out OutValue))
            {
                if (TemplateImport.TAX_AMOUNT == "") { }
                else
                {
                    if (TemplateImport.TAX_AMOUNT == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Tax Amount Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // Apart from raising iMax, a mapped tax code gets no cell check in the row loop.
            if (!int.TryParse(TemplateImport.TAX_CODE, out OutValue))
            {
                if (TemplateImport.TAX_CODE == "") { }
                else
                {
                    if (TemplateImport.TAX_CODE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Tax Code Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.TAX_RATE, out OutValue))
            {
                if (TemplateImport.TAX_RATE == "") { }
                else
                {
                    if (TemplateImport.TAX_RATE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Tax Rate Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // On invoice-history runs, a mapped template name also triggers one database query set
            // per data row.
            if (!int.TryParse(TemplateImport.TempName, out OutValue))
            {
                if (TemplateImport.TempName == "") { }
                else
                {
                    if (TemplateImport.TempName == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Temp Name Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.TEXT, out OutValue))
            {
                if (TemplateImport.TEXT == "") { }
                else
                {
                    if (TemplateImport.TEXT == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Text Location must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.UNIT_OF_SALE, out OutValue))
            {
                if (TemplateImport.UNIT_OF_SALE == "") { }
                else
                {
                    if (TemplateImport.UNIT_OF_SALE == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Unit of Sale must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.UNITS, out OutValue))
            {
                if (TemplateImport.UNITS == "") { }
                else
                {
                    if (TemplateImport.UNITS == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Units must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // InvoiceOrCreditNote is optional. When it is unmapped, every row is treated as an
            // invoice.
            if (!int.TryParse(TemplateImport.InvoiceOrCreditNote, out OutValue))
            {
                if (TemplateImport.InvoiceOrCreditNote == "") { }
                else
                {
                    if (TemplateImport.InvoiceOrCreditNote == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Invoice or Credit Note must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // Credit from and to dates are optional mappings. When they are mapped, credit-note
            // rows must fill them.
            if (!int.TryParse(TemplateImport.CreditFromDate, out OutValue))
            {
                if (TemplateImport.CreditFromDate == "") { }
                else
                {
                    if (TemplateImport.CreditFromDate == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Credit Note from date must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            if (!int.TryParse(TemplateImport.CreditToDate, out OutValue))
            {
                if (TemplateImport.CreditToDate == "") { }
                else
                {
                    if (TemplateImport.CreditToDate == null) { }
                    else
                    {
                        _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Credit Note to date must be numeric" });
                        bHaveErrors = true;
                    }
                }
            }
            else
            {
                if (OutValue > iMax) { iMax = OutValue; }
            }
            // Mappings that are checked only in the row loop still count toward iMax.
            if (int.TryParse(TemplateImport.DESCRIPTION, out OutValue) && OutValue > iMax) { iMax = OutValue; }
            // A non-numeric value in any of these eight mappings is not reported. The row loop
            // then skips that field, because each of its checks starts with the same int.TryParse
            // on the mapping.
            if (int.TryParse(TemplateImport.MODULE, out OutValue) && OutValue > iMax) { iMax = OutValue; }
            if (int.TryParse(TemplateImport.CONTACT_NAME, out OutValue) && OutValue > iMax) { iMax = OutValue; }
            if (int.TryParse(TemplateImport.TERMINATION_DATE, out OutValue) && OutValue > iMax) { iMax = OutValue; }
            if (int.TryParse(TemplateImport.TERMINATION_REASON, out OutValue) && OutValue > iMax) { iMax = OutValue; }
            if (int.TryParse(TemplateImport.LastPriceUpdateDate, out OutValue) && OutValue > iMax) { iMax = OutValue; }
            if (int.TryParse(TemplateImport.PartofFullCredit, out OutValue) && OutValue > iMax) { iMax = OutValue; }
            // This mapping counts toward iMax on every run. Its numeric cell check runs only on
            // invoice-history runs, but the Full credit lookup reads the same cell on any run.
            if (int.TryParse(TemplateImport.CreditInvoiceNo, out OutValue) && OutValue > iMax) { iMax = OutValue; }
            // check number of columns in file correnponds to highest position in mapping file
            long lLine;
            // strLine receives each line from ReadLine without its line terminator. The value null
            // ends each loop.
            string strLine;
            // Holds the fields of the current row, 0-based. Mapping position n reads sColumns[n -
            // 1].
            string[] sColumns;
            // Row data is indexed by the mapped column numbers, so these passes run only when
            // every mapping is present and numeric. A bad mapping would otherwise make every row
            // fail or throw.
            if (!bHaveErrors)
            {
                // lLine counts data rows only, so the header gets no number and the first data row
                // is row 1.
                lLine = 0;
                // StreamReader(path) reads UTF-8 unless a byte order mark at the start of the file
                // names another encoding.
                StreamReader fileCheck = new StreamReader(_StrFileName);
                // The first line is read and discarded as the header. Data rows are numbered from
                // 1 after it, which matches the ImportRow values reported.
                fileCheck.ReadLine();
                // read one row at a time
                while ((strLine = fileCheck.ReadLine()) != null)
                {
                    // A blank line, such as a trailing one, still counts as a row. SplitCsvLine
                    // returns one empty field for it, so it is reported whenever iMax is above 1.
                    lLine = lLine + 1;
                    // A quoted field may hold commas; see SplitCsvLine.
                    sColumns = SplitCsvLine(strLine);
                    // Mapped positions are 1-based and sColumns is 0-based, so a row needs Count
                    // >= iMax for index iMax - 1 to exist. A row with exactly iMax fields passes.
                    if (sColumns.Count() < iMax) 
                    {
                        // The message carries the actual count and iMax, for example "Columns in
                        // row count are 10 max column specified is 12". ImportColumn stays "0"
                        // because no single column is at fault. Extra fields beyond iMax are never
                        // reported.
                        _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = "0", ImportError = "Columns in row count are " + Convert.ToString(sColumns.Count()) + " max column specified is " + Convert.ToString(iMax) });
                        bHaveErrors = true;
                    }              
                }
                // Close and Dispose release the same file handle. The reader is done with before
                // the next pass opens the file again.
                fileCheck.Close();
                fileCheck.Dispose();
            }
            // Ready file for data checks
            IProgressReporter numReport = ViewController.StartProgressReport("Validating", "Reading Import File");
            // This pass only counts data rows to set the progress maximum. It runs even when
            // earlier errors mean the data checks are skipped.
            StreamReader fileCount = new StreamReader(_StrFileName);
            // lLine is reused from the column-count pass. This loop leaves it equal to the number
            // of data rows, which then becomes the progress maximum.
            lLine = 0;
            // The header is skipped here too, so the count equals the number of rows the row
            // checks will number.
            fileCount.ReadLine();
            while ((strLine = fileCount.ReadLine()) != null)
            {
                lLine++;
            }
            // Set before any progress is reported. A file with a header and 250 data rows gives a
            // maximum of 250.
            numReport.Max = lLine;
            fileCount.Close();
            fileCount.Dispose();
            // start number checks
            StreamReader fileData;
            // Per-row data checks. Every error is collected and none stops the loop, so one row
            // can produce several entries.
            if (!bHaveErrors)
            {
                // Reaching this loop means every row had at least iMax fields. A lookup by any
                // position counted in iMax therefore falls inside the row.
                lLine = 0;
                // A third reader on the same file. The two earlier readers are closed by this
                // point.
                fileData = new StreamReader(_StrFileName);
                // Skipping the header here keeps row numbers in step with the column-count pass,
                // so the same physical line gets the same number in both.
                fileData.ReadLine();
                // read one row at a time
                while ((strLine = fileData.ReadLine()) != null)
                {
                    // start report progress and split file into columns
                    sColumns = SplitCsvLine(strLine);
                    // The progress maximum comes from the counting pass, so the text reads
                    // "Reading line n of total".
                    lLine = lLine + 1; numReport.Progress = numReport.Progress + 1; numReport.ProgressText = "Reading line " + lLine + " of " + numReport.Max;
                    // check mapped colunms are valid for data rules
                    // check customer account is on file and length is ok
                    if (int.TryParse(TemplateImport.AccountID, out OutValue))
                    {
                        // Position value 1 maps to sColumns[0]. The same "- 1" appears in every
                        // lookup below.
                        if (sColumns[Convert.ToInt32(TemplateImport.AccountID) - 1].Length > 8)
                        {
                            // Length is measured on the raw cell, before upper-casing. A
                            // 9-character reference such as "ABCDEFGHI" is reported here and never
                            // looked up, so one row never gets both account errors.
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.AccountID, ImportError = "Customer Account Length cannot be more than 8 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // _accountRef and _salesRecord are fields. After the loop they hold
                            // the values from the last row whose reference passed the length test.
                            _accountRef = sColumns[Convert.ToInt32(TemplateImport.AccountID) - 1];
                            // The account reference is upper-cased before the lookup, so
                            // lower-case references in the file are accepted if they match in
                            // upper case.
                            _accountRef = _accountRef.ToUpper();
                            // look up customer account
                            _salesRecord = SOLVOVIO.Model.Sdo.Instance.GetSalesRecordFromSage(_accountRef);
                            // The lookup runs once per row even when many rows share an account.
                            // No result is reused between rows.
                            if (_salesRecord == null )
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.AccountID, ImportError = "Customer Account not found" });
                                bHaveErrors = true;         
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.InvoiceOrCreditNote, out OutValue))
                    {
                        // Only the exact strings "I" and "C" are accepted. Lower case or
                        // surrounding spaces fail. The same test is repeated below, where it also
                        // sets bQuantityNot0, so a bad value is listed twice for the row.
                        switch (sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNote) - 1]) 
                        {
                            case "I": break;
                            case "C": break;
                            default:
                                // ImportColumn is the mapping text itself, for example "5" when
                                // the type sits in the fifth field. That points the user at the
                                // file column holding the bad value.
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNote, ImportError = "Invoice Or Credit note must be I or C" });
                                bHaveErrors = true;
                                break;
                        }
                    }
                    // The invoice-to-credit number is checked as numeric only on invoice history imports.
                    if (bInvoiceImport)
                    {
                        // Runs only on invoice-history runs. On other runs the cell is not tested
                        // here, though a Full credit still reads it.
                        if (int.TryParse(TemplateImport.CreditInvoiceNo, out OutValue))
                        {
                            try
                            {
                                // An empty invoice-to-credit cell is allowed here. It is rejected
                                // later only when the row is a Full credit.
                                if (sColumns[Convert.ToInt32(TemplateImport.CreditInvoiceNo) - 1] == "") { }
                                else
                                {
                                    // A non-numeric value throws here, and the catch below
                                    // reports it as the numeric error.
                                    int i = Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.CreditInvoiceNo) - 1]);
                                }
                            }
                            catch
                            {
                                // Convert.ToInt32 throws FormatException for text such as "12a"
                                // and OverflowException for "99999999999". The bare catch turns
                                // either into this single entry.
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CreditInvoiceNo, ImportError = "Invoice to  Credit  no must be numeric or left blank" });
                                bHaveErrors = true;
                            }

                        }
                    }
                    if (int.TryParse(TemplateImport.PartofFullCredit, out OutValue))
                    {
                        // Credit type is matched case-sensitively. Only "Full", "FULL", "Part",
                        // "PART" and empty pass, so "full" or "Partial" is reported.
                        switch (sColumns[Convert.ToInt32(TemplateImport.PartofFullCredit) - 1])
                        {
                            // "Full" and "FULL" run identical code. Both need a numeric
                            // CreditInvoiceNo mapping, a non-empty cell, and an invoice number
                            // already recorded on an earlier row.
                            case "Full":
                                if (int.TryParse(TemplateImport.CreditInvoiceNo, out OutValue))
                                {
                                    // A Full credit must name the invoice it credits. The error is
                                    // reported against the FirstInvoiceDate column value.
                                    if (sColumns[Convert.ToInt32(TemplateImport.CreditInvoiceNo) - 1] == "")
                                    {
                                        _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.FirstInvoiceDate, ImportError = "Invoice to credit must be supplied if Full credit" });
                                        bHaveErrors = true;
                                    }
                                    else
                                    {
                                        // The conditions are ordered so that InvoiceNumbersSeen is
                                        // indexed only once i is known to lie from 1 to 999999.
                                        // Any earlier failure short-circuits to the error.
                                        int i;
                                        // Checks that the invoice number to credit was recorded in
                                        // InvoiceNumbersSeen. Recording happens in the invoice number
                                        // check, so the invoice must be on an earlier row.
                                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.CreditInvoiceNo) - 1], out i) || i < 1 || i >= InvoiceNumbersSeen.Length || InvoiceNumbersSeen[i] != i)
                                        {
                                            // For example, a credit cell of "1042" passes only if
                                            // an earlier row held 1042 in the invoice number
                                            // column. The values "0", "1000000" and "ABC" are
                                            // always reported as not found.
                                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.FirstInvoiceDate, ImportError = "Invoice no to credit not found" });
                                            bHaveErrors = true;
                                        }
                                    }
                                }
                                else
                                {
                                    // This branch is reached when the CreditInvoiceNo mapping is
                                    // not numeric.
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CreditInvoiceNo, ImportError = "More than one matching invoice for credit found" });
                                    bHaveErrors = true;
                                }
                                break;
                            case "FULL":
                                if (int.TryParse(TemplateImport.CreditInvoiceNo, out OutValue))
                                {
                                    if (sColumns[Convert.ToInt32(TemplateImport.CreditInvoiceNo) - 1] == "")
                                    {
                                        _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.FirstInvoiceDate, ImportError = "Invoice to credit must be supplied if Full credit" });
                                        bHaveErrors = true;
                                    }
                                    else
                                    {
                                        int i;
                                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.CreditInvoiceNo) - 1], out i) || i < 1 || i >= InvoiceNumbersSeen.Length || InvoiceNumbersSeen[i] != i)
                                        {
                                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.FirstInvoiceDate, ImportError = "Invoice no to credit not found" });
                                            bHaveErrors = true;
                                        }
                                    }
                                }
                                else
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CreditInvoiceNo, ImportError = "More than one matching invoice for credit found" });
                                    bHaveErrors = true;
                                }
                                break;
                            // A part credit is accepted with no reference to an invoice. Its
                            // credit invoice cell is not read in this switch.
                            case "Part": break;
                            case "PART": break;
                            // An empty cell passes with no further checks, whatever the row's
                            // invoice or credit type.
                            case "": break;
                            default:
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNote, ImportError = "Part or full Credit must be Part, Full or left empty" });
                                bHaveErrors = true;
                                break;
                        }
                    }
                    if (int.TryParse(TemplateImport.TemplateStatus, out OutValue))
                    {
                        // Status is matched case-sensitively against exact title-case or
                        // upper-case spellings. Both "Complete" and "Completed" are accepted, and
                        // empty is allowed. The same switch runs again below, so an invalid status
                        // is listed twice for the row.
                        switch (sColumns[Convert.ToInt32(TemplateImport.TemplateStatus) - 1])
                        {
                            case "Held":
                                break;
                            case "":
                                break;
                            case "Terminated":
                                break;
                            case "Complete":
                                break;
                            case "Completed":
                                break;
                            case "Live":
                                break;
                            case "HELD":
                                break;
                            case "TERMINATED":
                                break;
                            case "COMPLETE":
                                break;
                            case "COMPLETED":
                                break;
                            case "LIVE":
                                break;
                            default:
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TemplateStatus, ImportError = "Status must be Held, Live, Terminated, Complete or empty" });
                                bHaveErrors = true;
                                break;
                        }
                    }
                    // Reset for each row. It becomes true when any entry in _Couriers has a
                    // matching name.
                    bool bMatchingCourier = false;
                    if (int.TryParse(TemplateImport.COURIER_NAME, out OutValue))
                    {
                        // An empty courier cell is always allowed. A non-empty one must match a
                        // courier name exactly, with case and spacing counting.
                        if (sColumns[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1] == "")
                        {
                            // allow this null value as no couriers set  up in Sage
                        }
                        else
                        {
                            // When _Couriers is null, the name-list check is skipped. The courier
                            // cache lookup further down still applies.
                            if (_Couriers != null)
                            {
                                // Every courier is compared even after a match. One match is
                                // enough to set the flag, and it is never cleared inside the loop.
                                foreach (SdoCourierWWWData courier in _Couriers)
                                {
                                    // The comparison is exact. SplitCsvLine keeps spaces, so a
                                    // cell "Express " with a trailing space does not match a
                                    // courier named "Express".
                                    if (sColumns[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1] == courier.Name)
                                    {
                                        bMatchingCourier = true;
                                    }
                                }
                                // Reached only for a non-empty cell when _Couriers is not null. If
                                // the list is empty, every non-empty courier name is reported.
                                if (!bMatchingCourier)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.COURIER_NAME, ImportError = "Courier name must exist in Sage " });
                                    bHaveErrors = true;
                                }
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.TemplateStatus, out OutValue))
                    {
                        switch (sColumns[Convert.ToInt32(TemplateImport.TemplateStatus) - 1])
                        {
                            case "Held":
                                break;
                            case "":
                                break;
                            case "Terminated":
                                break;
                            case "Complete":
                                break;
                            case "Completed":
                                break;
                            case "Live":
                                break;
                            case "HELD":
                                break;
                            case "TERMINATED":
                                break;
                            case "COMPLETE":
                                break;
                            case "COMPLETED":
                                break;
                            case "LIVE":
                                break;
                            default:
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TemplateStatus, ImportError = "Status must be Held, Live, Terminated, Complete or empty" });
                                bHaveErrors = true;
                                break;
                        }
                    }
                    if (int.TryParse(TemplateImport.NoOfInv, out OutValue))
                    {
                        // The accepted range is 1 to 999. Zero, values over 999 and negatives each
                        // give their own message. The three tests are exclusive, so each row gets
                        // at most one of them.
                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.NoOfInv) - 1], out OutValue))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NoOfInv, ImportError = "No of Inv must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // Convert.ToInt32 reads the cell again. It cannot throw here because
                            // int.TryParse has just accepted the same text under the same rules.
                            if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.NoOfInv) - 1]) == 0)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NoOfInv, ImportError = "No of Inv cannot be zero " });
                                bHaveErrors = true;
                            }
                            else
                            {
                                if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.NoOfInv) - 1]) > 999)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NoOfInv, ImportError = "No of Inv cannot be greater than 999 " });
                                    bHaveErrors = true;
                                }
                                else
                                {
                                    // A negative value reaches this last test because it is
                                    // neither 0 nor above 999. "-3" gets the negative message, "0"
                                    // the zero one and "1000" the upper-limit one.
                                    if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.NoOfInv) - 1]) < 0)
                                    {
                                        _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NoOfInv, ImportError = "No of Inv cannot be negative " });
                                        bHaveErrors = true;
                                    }
                                }
                            }
                        }
                    }
                    // This check, and the recording of numbers for credit matching, runs whenever
                    // the mapping is numeric, whatever answer was given to the invoice question.
                    if (int.TryParse(TemplateImport.InvoiceOrCreditNoteNumber, out OutValue))
                    {
                        // The accepted range is 1 to 999999. Because zero is caught first, the "<
                        // 1" branch can only report negatives.
                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNoteNumber) - 1], out OutValue))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNoteNumber, ImportError = "Invoice No must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNoteNumber) - 1]) == 0)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNoteNumber, ImportError = "Inv No cannot be zero " });
                                bHaveErrors = true;
                            }
                            else
                            {
                                // A value such as 1000000 is reported here and never stored, so
                                // every stored number fits inside InvoiceNumbersSeen.
                                if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNoteNumber) - 1]) > 999999)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNoteNumber, ImportError = "Inv No cannot be greater than 999999 " });
                                    bHaveErrors = true;
                                }
                                else
                                {
                                    if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNoteNumber) - 1]) < 1)
                                    {
                                        _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNoteNumber, ImportError = "Inv No cannot be 0 or negative " });
                                        bHaveErrors = true;
                                    }
                                    else
                                    {
                                        // Marks the invoice number as seen by storing it at its own
                                        // index. An unused slot holds 0, so InvoiceNumbersSeen[n] == n
                                        // means n was recorded.
                                        InvoiceNumbersSeen[OutValue] = OutValue;
                                    }
                                }
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.FirstInvoiceDate, out OutValue))
                    {
                        // CheckDate decides what counts as a valid date. An empty First Invoice
                        // Date is passed to it directly rather than being skipped.
                        if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.FirstInvoiceDate) - 1]))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.FirstInvoiceDate, ImportError = "First Invoice Date is not a valid date" });
                            bHaveErrors = true;
                        }
                    }

                    // The same test runs at two later points in the row, so an invalid invoice
                    // date adds three identical entries.
                    if (int.TryParse(TemplateImport.InvoiceOrCreditNotesDate, out OutValue))
                    {
                        if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNotesDate) - 1]))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNotesDate, ImportError = "Invoice Date is not a valid date" });
                            bHaveErrors = true;
                        }
                    }
                    // Reset for each row. Rows default to being treated as invoices when the
                    // InvoiceOrCreditNote column is not mapped.
                    bQuantityNot0 = true;
                    if (int.TryParse(TemplateImport.InvoiceOrCreditNote, out OutValue))
                    {
                        switch (sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNote) - 1])
                        {
                            case "I":
                                bQuantityNot0 = true;
                                break;
                            case "C":
                                // On a credit note, bQuantityNot0 is false. That allows a zero or
                                // negative unit price and requires the credit from and to dates.
                                bQuantityNot0 = false;
                                break;
                            default:
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNote, ImportError = "Invoice Or Credit note must be I or C" });
                                bHaveErrors = true;
                                break;
                        }
                    }
                    if (int.TryParse(TemplateImport.UNIT_PRICE, out OutValue))
                    {
                        // decimal.TryParse uses the current culture, so the decimal and group
                        // separators follow the machine's settings.
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.UNIT_PRICE) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.UNIT_PRICE, ImportError = "Unit Price must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // Only a strictly positive price passes for invoices. A price of 0.00
                            // is rejected unless the row is a credit note.
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.UNIT_PRICE) - 1]) > 0)
                            {
                            }
                            else
                            {
                                // For example, "0" or "-5.00" passes on a "C" row. It is reported
                                // on an "I" row, on a row whose type value is invalid, and on
                                // every row when the type column is unmapped.
                                if (bQuantityNot0)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.UNIT_PRICE, ImportError = "Unit Price must be greater than zero " });
                                    bHaveErrors = true;
                                }
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.InvoiceOrCreditNotesDate, out OutValue))
                    {
                        if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNotesDate) - 1]))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNotesDate, ImportError = "Invoice Date is not a valid date" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.CreditFromDate, out OutValue))
                    {
                        // An empty Credit From date is allowed for invoices and required for
                        // credit notes. A non-empty value must always be a valid date.
                        if (sColumns[Convert.ToInt32(TemplateImport.CreditFromDate) - 1] == "")
                        {
                            // An empty branch means the case passes. Here that is an invoice row,
                            // or any row when the type column is unmapped.
                            if (bQuantityNot0)
                            {
                            }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CreditFromDate, ImportError = "Credit From date must be provided for credit notes" });
                                bHaveErrors = true;
                            }
                        }
                        else
                        {
                            if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.CreditFromDate) - 1]))
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CreditFromDate, ImportError = "Credit From Date is not a valid date" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.CreditToDate, out OutValue))
                    {
                        // This check applies the same rule as Credit From to the Credit To date.
                        if (sColumns[Convert.ToInt32(TemplateImport.CreditToDate) - 1] == "")
                        {
                            if (bQuantityNot0) { }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CreditToDate, ImportError = "Credit to date must be provided for credit notes" });
                                bHaveErrors = true;
                            }
                        }
                        else
                        {
                            if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.CreditToDate) - 1]))
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CreditToDate, ImportError = "Credit From Date is not a valid date" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.InvoiceOrCreditNotesDate, out OutValue))
                    {
                        if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.InvoiceOrCreditNotesDate) - 1]))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.InvoiceOrCreditNotesDate, ImportError = "Invoice Date is not a valid date" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.LicencePODate, out OutValue))
                    {
                        // An empty Licence PO date is allowed. Only a non-empty value is
                        // date-checked.
                        if (sColumns[Convert.ToInt32(TemplateImport.LicencePODate) - 1] == "")
                        {
                        }
                        else
                        {
                            if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.LicencePODate) - 1]))
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.LicencePODate, ImportError = "Licence PO Date is not a valid date" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.TERMINATION_DATE, out OutValue))
                    {
                        // An empty Termination date is allowed. Only a non-empty value is
                        // date-checked.
                        if (sColumns[Convert.ToInt32(TemplateImport.TERMINATION_DATE) - 1] == "")
                        {
                        }
                        else
                        {
                            if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.TERMINATION_DATE) - 1]))
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TERMINATION_DATE, ImportError = "Termination Date is not a valid date" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // A code longer than 30 characters is reported without any lookup, so it never
                    // also gets a not-found entry.
                    if (int.TryParse(TemplateImport.STOCK_CODE, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.STOCK_CODE) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.STOCK_CODE, ImportError = "Stock code Length can not be greater than 30 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // The codes M, S1, S2 and S3 skip the stock lookup entirely and are
                            // accepted as they are.
                            switch (sColumns[Convert.ToInt32(TemplateImport.STOCK_CODE) - 1])
                            {
                                case "M": break;
                                case "S1": break;
                                case "S2": break;
                                case "S3": break;
                                default:
                                    // _stockCode and _stockRecord are fields. After the loop they
                                    // hold whatever the last lookup used and returned.
                                    _stockCode = sColumns[Convert.ToInt32(TemplateImport.STOCK_CODE) - 1];
                                    // The stock code is looked up first exactly as typed, then in
                                    // upper case. It is reported only when both lookups miss.
                                    _stockRecord = SOLVOVIO.Model.Sdo.Instance.GetStockRecordFromCache(_stockCode);
                                    if (_stockRecord == null)
                                    {
                                        // try upper case
                                        _stockCode = sColumns[Convert.ToInt32(TemplateImport.STOCK_CODE) - 1];
                                        // ToUpper uses the current culture. A cell "ab12" misses
                                        // as typed, and then "AB12" is tried.
                                        _stockCode = _stockCode.ToUpper();
                                        _stockRecord = SOLVOVIO.Model.Sdo.Instance.GetStockRecordFromCache(_stockCode);
                                        if (_stockRecord == null)
                                        {
                                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.STOCK_CODE, ImportError = "Stock Code not found" });
                                            bHaveErrors = true;
                                        }
                                    }
                                    break;
                            }
                        }

                    }

                    if (int.TryParse(TemplateImport.QUANTITY, out OutValue))
                    {
                        // A blank quantity fails this parse, so it gets the numeric message rather
                        // than the greater-than-zero one.
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.QUANTITY) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.QUANTITY, ImportError = "Quantity must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // Quantity must be strictly positive on every row, credit notes
                            // included.
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.QUANTITY) - 1]) > 0)
                            {
                            }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.QUANTITY, ImportError = "Quantity must be greater than zero " });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.TempID, out OutValue))
                    {
                        // Only emptiness is checked. The Template ID may hold any text of any
                        // length.
                        if (sColumns[Convert.ToInt32(TemplateImport.TempID) - 1] == "")
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TempID, ImportError = "Temp ID cannot be empty" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.LicencePORef, out OutValue))
                    {
                        // MaxCommentLen sets the limit. The message text assumes a limit of 60.
                        if (sColumns[Convert.ToInt32(TemplateImport.LicencePORef) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.LicencePORef, ImportError = "Licence PO Ref Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // The length test runs first, so a code longer than 30 characters is never
                    // compared with the database list.
                    if (int.TryParse(TemplateImport.PRICEUPDATECODE, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.PRICEUPDATECODE) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PRICEUPDATECODE, ImportError = "Price update code Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            bool bMatchingPrice = false;
                            // Price update codes are loaded from the database once and kept in
                            // _priceUpdatePercentages for later rows and later runs. Load fills
                            // Local, so the code list reflects the table at first use.
                            if (_priceUpdatePercentages == null)
                            {
                                // _context is a field shared with the module load below, and it is
                                // disposed in the cleanup at the end of the method.
                                _context = DbHelper.GetDb();
                                _context.PriceUpdatePercentages.Load();
                                _priceUpdatePercentages = _context.PriceUpdatePercentages.Local;
                            }

                            // Local is not null after Load, so this branch and the later "not
                            // setup" message are reached only if the collection is null.
                            if (_priceUpdatePercentages == null)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PRICEUPDATECODE, ImportError = "Price updates percentage not setup SOLVOVIO" });
                                bHaveErrors = true;
                            }
                            else
                            {
                                // A linear scan on every mapped row. With 50 codes loaded, each
                                // row makes 50 comparisons, because the loop does not stop at a
                                // match.
                                foreach (PriceUpdatePercentage priceUpdate in _priceUpdatePercentages)
                                {
                                    // Price update codes are compared exactly, with case counting.
                                    if (priceUpdate.PriceUpdateCode == sColumns[Convert.ToInt32(TemplateImport.PRICEUPDATECODE) - 1])
                                    {
                                        bMatchingPrice = true;
                                    }
                                }
                                if (!bMatchingPrice)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PRICEUPDATECODE, ImportError = "Price update does not exist in SOLVOVIO" });
                                    bHaveErrors = true;
                                }
                            }
                        }
                    }
                      // Contact names longer than 30 characters are reported. Exactly 30 passes,
                      // and the content is not otherwise checked.
                      if (int.TryParse(TemplateImport.CONTACT_NAME, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.CONTACT_NAME) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CONTACT_NAME, ImportError = "Contact Name Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Like the price update code, the module code must fit in 30 characters before
                    // it is compared with the table.
                    if (int.TryParse(TemplateImport.MODULE, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.MODULE) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.MODULE, ImportError = "Module code Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // Modules are loaded once and cached in _modules, in the same way as
                            // the price update codes above.
                            if (_modules == null)
                            {
                                _context = DbHelper.GetDb();
                                _context.Modules.Load();
                                _modules = _context.Modules.Local;
                            }
                            // Local is not null after Load, so this branch is reached only if the
                            // collection is null. Its error is filed against the PRICEUPDATECODE
                            // column value.
                            if (_modules == null)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PRICEUPDATECODE, ImportError = "Modules not setup SOLVOVIO" });
                                bHaveErrors = true;
                            }
                            else
                            {
                                bool bMatchingModule = false;
                                // Every module is compared. The flag stays true once any code
                                // matches.
                                foreach (Module modules in _modules)
                                {
                                    // Module codes are compared exactly, with case counting.
                                    if (modules.Code == sColumns[Convert.ToInt32(TemplateImport.MODULE) - 1])
                                    {
                                        bMatchingModule = true;
                                    }
                                }
                                if (!bMatchingModule)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.MODULE, ImportError = "Module does not exist in SOLVOVIO" });
                                    bHaveErrors = true;
                                }
                            }
                        }
                    }

                    // Address lines are limited to MaxCommentLen. The message text assumes a limit
                    // of 60.
                    if (int.TryParse(TemplateImport.ADDRESS_1, out OutValue))
                    {
                        // The test is strictly greater than, so a line of exactly MaxCommentLen
                        // characters passes. Length counts UTF-16 code units, as string.Length
                        // does.
                        if (sColumns[Convert.ToInt32(TemplateImport.ADDRESS_1) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.ADDRESS_1, ImportError = "Address 1 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.ADDRESS_2, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.ADDRESS_2) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.ADDRESS_2, ImportError = "Address 2 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.ADDRESS_3, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.ADDRESS_3) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.ADDRESS_3, ImportError = "Address 3 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.ADDRESS_4, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.ADDRESS_4) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.ADDRESS_4, ImportError = "Address 4 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.ADDRESS_5, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.ADDRESS_5) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.ADDRESS_5, ImportError = "Address 5 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Amount prepaid only has to parse as a decimal. Zero and negatives pass, and
                    // an empty cell fails.
                    if (int.TryParse(TemplateImport.AMOUNT_PREPAID, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.AMOUNT_PREPAID) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.AMOUNT_PREPAID, ImportError = "Amount Prepaid must be numeric" });
                            bHaveErrors = true;
                        }
                    }
                    // Each analysis field is limited to 30 characters. The cells are not compared
                    // with any list, and an empty cell passes.
                    if (int.TryParse(TemplateImport.Analysis_1, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.Analysis_1) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.Analysis_1, ImportError = "Analysis 1 Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.Analysis_2, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.Analysis_2) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.Analysis_2, ImportError = "Analysis 2 Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.Analysis_3, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.Analysis_3) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.Analysis_3, ImportError = "Analysis 3 Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // References longer than 8 characters are reported without a lookup, so a row
                    // gets at most one bank entry.
                    if (int.TryParse(TemplateImport.BANK_ACCOUNT, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.BANK_ACCOUNT) - 1].Length > 8)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.BANK_ACCOUNT, ImportError = "Bank Account Length cannot be more than 8 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // The bank code is looked up as typed, with no upper-casing.
                            _bankCode = sColumns[Convert.ToInt32(TemplateImport.BANK_ACCOUNT) - 1];
                            // _bankCode and _bankRecord are fields, and after the loop they hold
                            // the last looked-up values.
                            _bankRecord = SOLVOVIO.Model.Sdo.Instance.GetBankRecordFromCache(_bankCode);
                            if (_bankRecord == null)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.BANK_ACCOUNT, ImportError = "BAnk Account not found" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.CARR_DEPT_NUMBER, out OutValue))
                    {
                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.CARR_DEPT_NUMBER) - 1], out OutValue))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_DEPT_NUMBER, ImportError = "Department must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // The accepted range is 1 to 999, checked in the same way as No of
                            // Inv.
                            if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.CARR_DEPT_NUMBER) - 1]) == 0)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_DEPT_NUMBER, ImportError = "Department cannot be zero " });
                                bHaveErrors = true;
                            }
                            else
                            {
                                // The tests are exclusive, so a value such as 1000 gets only the
                                // upper-limit entry and no other department entry.
                                if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.CARR_DEPT_NUMBER) - 1]) > 999)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_DEPT_NUMBER, ImportError = "Department cannot be greater than 999 " });
                                    bHaveErrors = true;
                                }
                                else
                                {
                                    if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.CARR_DEPT_NUMBER) - 1]) < 0)
                                    {
                                        _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_DEPT_NUMBER, ImportError = "Department cannot be negative " });
                                        bHaveErrors = true;
                                    }
                                }
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.CARR_GROSS, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.CARR_GROSS) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_GROSS, ImportError = "Carriage gross must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // Carriage gross must be strictly positive whenever the column is
                            // mapped. An empty or 0 value is reported.
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.CARR_GROSS) - 1]) > 0)
                            {
                            }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_GROSS, ImportError = "Carriage gross must be greater than zero " });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // Carriage net follows the same positive-only rule as carriage gross. "0",
                    // "0.00" and negatives are reported, and a blank cell fails the numeric test
                    // first.
                    if (int.TryParse(TemplateImport.CARR_NET, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.CARR_NET) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_NET, ImportError = "Carriage NET must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.CARR_NET) - 1]) > 0)
                            {
                            }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_NET, ImportError = "Carriage NET must be greater than zero " });
                                bHaveErrors = true;
                            }
                        }
                    }

                    // Codes longer than 8 characters are reported without a lookup.
                    if (int.TryParse(TemplateImport.CARR_NOM_CODE, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.CARR_NOM_CODE) - 1].Length > 8)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_NOM_CODE, ImportError = "Carriage Nominal code Length cannot be more than 8 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // The nominal code is looked up as typed, with no upper-casing.
                            _nominalCode = sColumns[Convert.ToInt32(TemplateImport.CARR_NOM_CODE) - 1];
                            // _nominalCode and _nominalRecord are also set by the line nominal
                            // check later in the row, which overwrites these values.
                            _nominalRecord = SOLVOVIO.Model.Sdo.Instance.GetNominalRecordFromCache(_nominalCode);
                            if (_nominalRecord == null)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_NOM_CODE, ImportError = "Carriage Nominal Code not found" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // Carriage tax must also be strictly positive, so a carriage value with zero
                    // tax is reported.
                    if (int.TryParse(TemplateImport.CARR_TAX, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.CARR_TAX) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_TAX, ImportError = "Carriage TAX must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.CARR_TAX) - 1]) > 0)
                            {
                            }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_TAX, ImportError = "Carriage TAX must be greater than zero " });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.CARR_TAX_CODE, out OutValue))
                    {
                        // The tax code must be at most 3 characters, must begin with an upper-case
                        // "T", and the rest must parse as an int. That allows T0 to T99, given the
                        // length limit.
                        if (sColumns[Convert.ToInt32(TemplateImport.CARR_TAX_CODE) - 1].Length > 3)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_TAX_CODE, ImportError = "Tax code Length cannot be more than 3 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // The ordinal comparison is case-sensitive, so "t5" falls to the else
                            // branch below.
                            if (sColumns[Convert.ToInt32(TemplateImport.CARR_TAX_CODE) - 1].StartsWith("T", StringComparison.Ordinal))
                            {
                                // The text after "T" goes to int.TryParse, which accepts a sign.
                                // For example, "T-1" fits in 3 characters and passes.
                                if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.CARR_TAX_CODE) - 1].Substring(1), out OutValue))
                                {
                                    // For example, "TAX" passes the length and prefix tests but
                                    // "AX" does not parse. A lone "T" gives an empty Substring(1),
                                    // which also fails. "T1" and "T99" pass.
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_TAX_CODE, ImportError = "Tax code must be in range T0 to T99" });
                                    bHaveErrors = true;

                                }
                            }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CARR_TAX_CODE, ImportError = "Tax code must start with T be more than 3 characters" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // Descriptions are limited to MaxCommentLen characters, and an empty
                    // description passes.
                    if (int.TryParse(TemplateImport.DESCRIPTION, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.DESCRIPTION) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DESCRIPTION, ImportError = "Description Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Comment lines allow up to 150 characters, a fixed limit rather than
                    // MaxCommentLen.
                    if (int.TryParse(TemplateImport.COMMENT_1, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.COMMENT_1) - 1].Length > 150)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.COMMENT_1, ImportError = "Comment 1 Length cannot be more than 150 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.COMMENT_2, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.COMMENT_2) - 1].Length > 150)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.COMMENT_2, ImportError = "Comment 2 Length cannot be more than 150 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Consignment references longer than 30 characters are reported. No other
                    // check applies to them.
                    if (int.TryParse(TemplateImport.CONSIGNMENT, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.CONSIGNMENT) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CONSIGNMENT, ImportError = "Consignment Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.COURIER_NAME, out OutValue))
                    {
                        // The length test uses 30. The message says 60.
                        if (sColumns[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.COURIER_NAME, ImportError = "Courier Name Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // The courier is looked up in the courier cache as well as in
                            // _Couriers above. An empty name is exempt from both.
                            _courierRecord = SOLVOVIO.Model.Sdo.Instance.GetCourierRecordFromCache(sColumns[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1]);
                            if (_courierRecord == null)
                            {
                                // The cache is queried even for an empty name. The empty test only
                                // stops the entry from being added.
                                if (sColumns[Convert.ToInt32(TemplateImport.COURIER_NAME) - 1] != "")
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.COURIER_NAME, ImportError = "Couriers not setup in Sage 50" });
                                    bHaveErrors = true;
                                }
                            }

                        }
                    }

                    // Courier numbers must be whole numbers, so "1.0" and blank cells are both
                    // reported.
                    if (int.TryParse(TemplateImport.COURIER_NUMBER, out OutValue))
                    {
                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.COURIER_NUMBER) - 1], out OutValue))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.COURIER_NUMBER, ImportError = "Courier number must be numeric" });
                            bHaveErrors = true;
                        }
                    }
                    // Any whole number passes, including 0 and negatives, and the value is not
                    // looked up anywhere.
                    if (int.TryParse(TemplateImport.CURRENCY, out OutValue))
                    {
                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.CURRENCY) - 1], out OutValue))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CURRENCY, ImportError = "Currency must be numeric" });
                            bHaveErrors = true;
                        }
                    }
                    // Customer order numbers allow up to 30 characters of any content.
                    if (int.TryParse(TemplateImport.CUST_ORDER_NUMBER, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.CUST_ORDER_NUMBER) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CUST_ORDER_NUMBER, ImportError = "Customer order number Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Telephone numbers are checked for length only, so letters and symbols are
                    // accepted.
                    if (int.TryParse(TemplateImport.CUST_TEL_NUMBER, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.CUST_TEL_NUMBER) - 1].Length > 30)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.CUST_TEL_NUMBER, ImportError = "Customer Telephone number Length cannot be more than 30 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // The five delivery address lines and the delivery name all share the
                    // MaxCommentLen limit.
                    if (int.TryParse(TemplateImport.DEL_ADDRESS_1, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.DEL_ADDRESS_1) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEL_ADDRESS_1, ImportError = "Delivery Address 1 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.DEL_ADDRESS_2, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.DEL_ADDRESS_2) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEL_ADDRESS_2, ImportError = "Delivery Address 2 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.DEL_ADDRESS_3, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.DEL_ADDRESS_3) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEL_ADDRESS_3, ImportError = "Delivery Address 3 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.DEL_ADDRESS_4, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.DEL_ADDRESS_4) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEL_ADDRESS_4, ImportError = "Delivery Address 4 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.DEL_ADDRESS_5, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.DEL_ADDRESS_5) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEL_ADDRESS_5, ImportError = "Delivery Address 5 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.DEL_NAME, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.DEL_NAME) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEL_NAME, ImportError = "Delivery name Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // This uses the same numeric test, the same 1 to 999 range and the same
                    // messages as the carriage department.
                    if (int.TryParse(TemplateImport.DEPARTMENT_NUMBER, out OutValue))
                    {
                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.DEPARTMENT_NUMBER) - 1], out OutValue))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEPARTMENT_NUMBER, ImportError = "Department must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.DEPARTMENT_NUMBER) - 1]) == 0)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEPARTMENT_NUMBER, ImportError = "Department cannot be zero " });
                                bHaveErrors = true;
                            }
                            else
                            {
                                if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.DEPARTMENT_NUMBER) - 1]) > 999)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEPARTMENT_NUMBER, ImportError = "Department cannot be greater than 999 " });
                                    bHaveErrors = true;
                                }
                                else
                                {
                                    if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.DEPARTMENT_NUMBER) - 1]) < 0)
                                    {
                                        _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DEPARTMENT_NUMBER, ImportError = "Department cannot be negative " });
                                        bHaveErrors = true;
                                    }
                                }
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.DISCOUNT_AMOUNT, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.DISCOUNT_AMOUNT) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DISCOUNT_AMOUNT, ImportError = "Discount Amount must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // Discount amount may be zero. Only negatives are rejected.
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.DISCOUNT_AMOUNT) - 1]) < 0)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DISCOUNT_AMOUNT, ImportError = "Discount Amount cannot be less than zero " });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.DISCOUNT_RATE, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.DISCOUNT_RATE) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DISCOUNT_RATE, ImportError = "Discount RATE must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // The discount rate must lie from 0 to 99.99 inclusive.
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.DISCOUNT_RATE) - 1]) < 0)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DISCOUNT_RATE, ImportError = "Discount Rate cannot be less than zero " });
                                bHaveErrors = true;
                            }
                            else
                            {
                                // The upper bound is inclusive: 99.99 passes, while 99.991 is
                                // above 99.99M and is reported.
                                if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.DISCOUNT_RATE) - 1]) > 99.99M)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DISCOUNT_RATE, ImportError = "Discount Rate cannot be greater than 99.99 " });
                                    bHaveErrors = true;
                                }
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.INVOICE_TYPE_CODE, out OutValue))
                    {
                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.INVOICE_TYPE_CODE) - 1], out OutValue))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.INVOICE_TYPE_CODE, ImportError = "Invoice type code must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // The invoice type code must lie from 1 to 4.
                            if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.INVOICE_TYPE_CODE) - 1]) == 0)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.INVOICE_TYPE_CODE, ImportError = "Invoice tyep code cannot be zero " });
                                bHaveErrors = true;
                            }
                            else
                            {
                                // For example, "5" is reported here, while "-1" passes this test
                                // and reaches the negative test below.
                                if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.INVOICE_TYPE_CODE) - 1]) > 4)
                                {
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.INVOICE_TYPE_CODE, ImportError = "Invoice type code cannot be greater than 4 " });
                                    bHaveErrors = true;
                                }
                                else
                                {
                                    if (Convert.ToInt32(sColumns[Convert.ToInt32(TemplateImport.INVOICE_TYPE_CODE) - 1]) < 0)
                                    {
                                        _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.INVOICE_TYPE_CODE, ImportError = "Invoice type code cannot be negative " });
                                        bHaveErrors = true;
                                    }
                                }
                            }
                        }
                    }
                    // Job numbers allow up to 20 characters.
                    if (int.TryParse(TemplateImport.JOB_NUMBER, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.JOB_NUMBER) - 1].Length > 20)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.JOB_NUMBER, ImportError = "Job Number Length cannot be more than 20 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.JobReference, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.JobReference) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.JobReference, ImportError = "Job Reference Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Names share the MaxCommentLen limit with the address fields.
                    if (int.TryParse(TemplateImport.NAME, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.NAME) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NAME, ImportError = "Name Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // A net amount of zero passes. Only negatives are reported.
                    if (int.TryParse(TemplateImport.NET_AMOUNT, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.NET_AMOUNT) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NET_AMOUNT, ImportError = "Net Amount must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.NET_AMOUNT) - 1]) < 0)
                            {
                                // This error is reported against the DISCOUNT_AMOUNT column value.
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.DISCOUNT_AMOUNT, ImportError = "Net Amount cannot be less than zero " });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // This lookup overwrites _nominalCode and _nominalRecord set by the carriage
                    // nominal check earlier in the same row.
                    if (int.TryParse(TemplateImport.NOMINAL_CODE, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.NOMINAL_CODE) - 1].Length > 8)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NOMINAL_CODE, ImportError = "Nominal code Length cannot be more than 8 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            _nominalCode = sColumns[Convert.ToInt32(TemplateImport.NOMINAL_CODE) - 1];
                            _nominalRecord = SOLVOVIO.Model.Sdo.Instance.GetNominalRecordFromCache(_nominalCode);
                            if (_nominalRecord == null)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NOMINAL_CODE, ImportError = "Line Nominal Code not found" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // Notes 1 to 3 share the MaxCommentLen limit.
                    if (int.TryParse(TemplateImport.NOTES_1, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.NOTES_1) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NOTES_1, ImportError = "Notes 1 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.TERMINATION_REASON, out OutValue))
                    {
                        // The test allows up to 254 characters. The message says 255.
                        if (sColumns[Convert.ToInt32(TemplateImport.TERMINATION_REASON) - 1].Length > 254)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TERMINATION_REASON, ImportError = "Termination reason Length cannot be more than 255 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.NOTES_2, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.NOTES_2) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NOTES_2, ImportError = "Notes 2 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.NOTES_3, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.NOTES_3) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.NOTES_3, ImportError = "Notes 3 Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.ORDER_NUMBER, out OutValue))
                    {
                        // Order numbers allow at most 7 characters.
                        if (sColumns[Convert.ToInt32(TemplateImport.ORDER_NUMBER) - 1].Length > 7)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.ORDER_NUMBER, ImportError = "Order No Length cannot be more than 7 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Payment references allow up to 8 characters.
                    if (int.TryParse(TemplateImport.PAYMENT_REF, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.PAYMENT_REF) - 1].Length > 8)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PAYMENT_REF, ImportError = "Payment Ref Length cannot be more than 8 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Payment types must be whole numbers, with no range check.
                    if (int.TryParse(TemplateImport.PAYMENT_TYPE, out OutValue))
                    {
                        if (!int.TryParse(sColumns[Convert.ToInt32(TemplateImport.PAYMENT_TYPE) - 1], out OutValue))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PAYMENT_TYPE, ImportError = "Payment type must be numeric" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.PO_START_DATE, out OutValue))
                    {
                        // For backorder imports an invalid PO start date is ignored. Otherwise a
                        // value that fails CheckDate, including an empty one, is reported.
                        if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.PO_START_DATE) - 1]))
                        {
                            if (!bBackOrderImport)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PO_START_DATE, ImportError = "PO start Date is not a valid date" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.PO_END_DATE, out OutValue))
                    {
                        // For backorder imports an invalid PO end date is ignored, in the same way
                        // as the start date.
                        if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.PO_END_DATE) - 1]))
                        {
                            if (!bBackOrderImport)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PO_END_DATE, ImportError = "PO End Date is not a valid date" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // Unlike the PO dates, an empty last price update date is accepted on every
                    // run, and backorder runs do not excuse a bad one.
                    if (int.TryParse(TemplateImport.LastPriceUpdateDate, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.LastPriceUpdateDate) - 1] == "")
                        {
                        }
                        else
                        {
                            if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.LastPriceUpdateDate) - 1]))
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.LastPriceUpdateDate, ImportError = "Last Price update date is not a valid date" });
                                bHaveErrors = true;
                            }
                        }
                    }

                    if (int.TryParse(TemplateImport.PO_RECEIVED_DATE, out OutValue))
                    {
                        // For backorder imports an invalid PO received date is ignored, as the
                        // start and end dates are.
                        if (!CheckDate(sColumns[Convert.ToInt32(TemplateImport.PO_RECEIVED_DATE) - 1]))
                        {
                            if (!bBackOrderImport)
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PO_RECEIVED_DATE, ImportError = "PO Received Date is not a valid date" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // PO numbers share the MaxCommentLen limit.
                    if (int.TryParse(TemplateImport.PO_NO, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.PO_NO) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PO_NO, ImportError = "PO No Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.PO_REQUIRED, out OutValue))
                    {
                        // The length test runs first, so "True" is reported as too long rather
                        // than as an unknown token.
                        if (sColumns[Convert.ToInt32(TemplateImport.PO_REQUIRED) - 1].Length > 3)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.PO_REQUIRED, ImportError = "PO required Length cannot be more than 3 characters" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // PO required is matched case-sensitively against the listed tokens.
                            // Empty is not among them, so an empty cell is reported. The error is
                            // filed against the Frequency column value.
                            switch (sColumns[Convert.ToInt32(TemplateImport.PO_REQUIRED) - 1])
                            {
                                case "0": break;
                                case "1": break;
                                case "Y": break;
                                case "N": break;
                                case "T": break;
                                case "F": break;
                                // Only the listed spellings pass, so "yes", "y" and "t" are
                                // reported.
                                case "Yes": break;
                                case "No": break;
                                default:
                                    _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.Frequency, ImportError = "Required must 0/1 , Y/N or T/F " });
                                    bHaveErrors = true;
                                    break;
                            }
                        }
                    }
                    if (int.TryParse(TemplateImport.TAKEN_BY, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.TAKEN_BY) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TAKEN_BY, ImportError = "Taken by Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // Tax amount must be strictly positive. A blank cell gets the numeric message
                    // and "0" gets the greater-than-zero one.
                    if (int.TryParse(TemplateImport.TAX_AMOUNT, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.TAX_AMOUNT) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TAX_AMOUNT, ImportError = "Tax Amount must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.TAX_AMOUNT) - 1]) > 0)
                            {
                            }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TAX_AMOUNT, ImportError = "Tax Amount must be greater than zero " });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // This repeats the mapping-level Tax Code test inside the row loop. It uses
                    // row "0", so a bad mapping adds one entry per data row.
                    if (!int.TryParse(TemplateImport.TAX_CODE, out OutValue))
                    {
                        if (TemplateImport.TAX_CODE == "") { }
                        else
                        {
                            if (TemplateImport.TAX_CODE == null) { }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = "0", ImportColumn = "0", ImportError = "Tax Code Location must be numeric" });
                                bHaveErrors = true;
                            }
                        }
                            }
                    if (int.TryParse(TemplateImport.TAX_RATE, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.TAX_RATE) - 1], out OutValueDec))
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TAX_RATE, ImportError = "Tax Rate must be numeric" });
                            bHaveErrors = true;
                        }
                        else
                        {
                            // Tax rate must be strictly positive. Zero-rated lines are reported.
                            if (Convert.ToDecimal(sColumns[Convert.ToInt32(TemplateImport.TAX_RATE) - 1]) > 0)
                            {
                            }
                            else
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TAX_RATE, ImportError = "Tax Rate must be greater than zero " });
                                bHaveErrors = true;
                            }
                        }
                    }
                    // Template names are limited to MaxCommentLen characters on every run. The
                    // template match below applies only to invoice-history runs.
                    if (int.TryParse(TemplateImport.TempName, out OutValue))
                    {
                        if (sColumns[Convert.ToInt32(TemplateImport.TempName) - 1].Length > MaxCommentLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TempName, ImportError = "Taken by Length cannot be more than 60 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.TEXT, out OutValue))
                    {
                        // MaxDetailLen sets the limit for Text. The message assumes 4000.
                        if (sColumns[Convert.ToInt32(TemplateImport.TEXT) - 1].Length > MaxDetailLen)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TEXT, ImportError = "Text Length cannot be more than 4000 characters" });
                            bHaveErrors = true;
                        }
                    }
                    if (int.TryParse(TemplateImport.UNIT_OF_SALE, out OutValue))
                    {
                        // The length test uses 8. The message says 4000.
                        if (sColumns[Convert.ToInt32(TemplateImport.UNIT_OF_SALE) - 1].Length > 8)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.UNIT_OF_SALE, ImportError = "Unit of sale Length cannot be more than 4000 characters" });
                            bHaveErrors = true;
                        }
                    }
                    // A cell that parses is accepted whatever its sign or size.
                    if (int.TryParse(TemplateImport.UNITS, out OutValue))
                    {
                        if (!decimal.TryParse(sColumns[Convert.ToInt32(TemplateImport.UNITS) - 1], out OutValueDec))
                        {
                            // An empty Units cell is allowed. A non-empty value must parse as a
                            // decimal.
                            if (sColumns[Convert.ToInt32(TemplateImport.UNITS) - 1] != "")
                            {
                                _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.UNITS, ImportError = "Units must be numeric" });
                                bHaveErrors = true;
                            }
                        }
                    }
                    if (bInvoiceImport && int.TryParse(TemplateImport.TempName, out OutValue))
                    {
                        // Runs only for invoice history imports. It opens a fresh context for each
                        // row and disposes it at the end of the block.
                        RepeatBillingDB _tempContextforscanning = DbHelper.GetDb();
                        // TempName is indexed only when its mapping is numeric.
                        string matchingTemp = sColumns[Convert.ToInt32(TemplateImport.TempName) - 1];
                        // Where never returns null, so the match rests on Any and Count. Each of
                        // those sends its own query.
                        var results = _tempContextforscanning.TemplateMsts.AsNoTracking().Where(tm => tm.TempName == matchingTemp);
                        if (results == null)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TempName, ImportError = "Matching template number not found" });
                            bHaveErrors = true;
                        }
                        if (!results.Any())
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TempName, ImportError = "Matching template number not found" });
                            bHaveErrors = true;
                        }
                        // Template names must be unique. Two or more matches are reported, so the
                        // imported row maps to exactly one template.
                        if (results.Count() > 1)
                        {
                            _ValidationList.Add(new ValidationError { ImportRow = Convert.ToString(lLine), ImportColumn = TemplateImport.TempName, ImportError = "More than one matching template name found" });
                            bHaveErrors = true;
                        }
                        _tempContextforscanning.Dispose();
                    }
                }
                // fileData is closed here but not disposed.
                fileData.Close();
                // bHaveErrors is never reset. Mapping or column-count errors would have kept this
                // branch from running, so here it reflects row errors only.
                if (!bHaveErrors)
                {
                    numReport.ProgressText = "Validation complete - no errors found";
                    // Both outcomes move the wizard to page index 2, where the error list
                    // (possibly empty) is shown.
                    _selectedIndex = 2;
                    SelectedIndex = _selectedIndex;
                    numReport.Close();
                    numReport.Dispose();
                }
                else
                {
                    // For instance, seven entries give the text "Validation complete 7 errors
                    // found".
                    numReport.ProgressText = "Validation complete " + Convert.ToString(_ValidationList.Count()) + " errors found";
                    _selectedIndex = 2;
                    SelectedIndex = _selectedIndex;
                    // Assigned again so that the view sees the list filled during the row checks.
                    ValidationList = _ValidationList;
                    numReport.Close();
                    numReport.Dispose();
                }
            }
            else
            {
                // Reached when mapping or column-count errors kept the row checks from running.
                // The count covers only those entries.
                numReport.ProgressText = "Validation failed before file data checks " + Convert.ToString(_ValidationList.Count()) + " errors found";
                _selectedIndex = 2;
                SelectedIndex = _selectedIndex;
                ValidationList = _ValidationList;
                numReport.Close();
                numReport.Dispose();
            }
            // Clean up all mess
            try
            {
                // _context is set only when price updates or modules were loaded. When it is null,
                // Dispose throws and the empty catch swallows the exception.
                _context.Dispose();
            }
            catch { }
            try
            {
                // Every branch above has already closed numReport. This second close sits in a try
                // so that an exception from closing it again is ignored.
                numReport.Close();
                numReport.Dispose();
            }
            catch { }

        }

        /// <summary>
        /// Splits one CSV line on the commas outside double quotes. The quotes around a field are
        /// dropped and a doubled quote inside one stands for a single quote.
        /// </summary>
        private static string[] SplitCsvLine(string line)
        {
            // fields collects finished fields in order, and field builds the current one.
            var fields = new List<string>();
            var field = new System.Text.StringBuilder();
            // quoted is true between an opening quote and its closing quote. A comma met while it
            // is true stays in the field.
            bool quoted = false;
            // Walks the line one character at a time, so each character is either appended, used
            // as a separator, or used to toggle quoting.
            for (int i = 0; i < line.Length; i++)
            {
                // Quotes are recognised anywhere, not only at the start of a field. The text
                // x"y,z" yields the single field xy,z.
                if (line[i] == '"')
                {
                    // Inside a quoted section a doubled quote adds one quote and skips the second
                    // through ++i. The quoted text a""b therefore yields a"b.
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"')
                        field.Append(line[++i]);
                    else
                        quoted = !quoted;
                }
                else if (line[i] == ',' && !quoted)
                {
                    // Field text is kept exactly, with no trimming, so spaces around commas stay
                    // part of the value: "a, b" gives "a" and " b".
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(line[i]);
            }
            // The last field is added after the loop, so every line yields at least one field. ""
            // gives one empty field, and "a," gives "a" and an empty one.
            fields.Add(field.ToString());
            // An unclosed quote does not throw. Everything after it, commas included, goes into
            // the last field.
            return fields.ToArray();
        }
    }
}
