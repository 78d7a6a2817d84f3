/*
 * Expands angle-bracketed tokens in a template string into dates, month names, quarter month lists
 * and an invoice number. Convert scans the text for each '<', and ConvertAutoTextField tries the
 * AutoTextFields table at that position. The matching entry's handler rewrites the whole string
 * through a ref parameter and returns the position where scanning resumes. The date handlers shift
 * the single date passed to Convert by the entry's Inc and format it with the entry's FormatText.
 * Only the invoice handler reads the posted-invoice count, and a '<' that starts no known token is
 * left as it is.
 */
using System;

namespace SOLVOVIO.ViewModel
{ // This class provides a system of substitution auto text
  // can substitute <ThisInvoiceNo> <MONTH> <DATE> etc

    // This is a very primitive implementation. I am assuming no other special field codes are present and 
    // that slower performance is not going to cause a problem
    internal class AutoText
    {
        /// <summary>
        /// One table entry: Text is the exact token including its angle brackets, Method is the
        /// handler that expands it, FormatText is passed to ToString, and Inc is an offset whose
        /// unit depends on the handler (months, days, years or quarters).
        /// </summary>
        internal struct AutoTextField         {
            public string Text;
            public FieldMethod Method;
            public string FormatText;
            public int Inc;
            /// <summary>
            /// Returning the token text lets an entry show as its token wherever it is displayed as
            /// a string.
            /// </summary>
            public override string ToString() { return Text; }
        }
        /// <summary>
        /// A handler replaces its token in text, which is passed by ref so the caller sees the new
        /// string, and returns the index just past the inserted value so the scan continues after
        /// it.
        /// </summary>
        internal delegate int FieldMethod(AutoTextField field, ref string text,
                                          int startPos, DateTime date, int? NoOfInvPosted);
        /// <summary>
        /// Matching is a linear scan in array order and the first hit wins; because each Text ends
        /// with '&gt;', a short token such as &lt;MONTH&gt; cannot match the start of
        /// &lt;MONTHSTARTDATE&gt;.
        /// </summary>
        internal static readonly AutoTextField[] AutoTextFields =
        { 
          new AutoTextField { Text = "<ThisInvoiceNo>", Method = GetThisInvoiceNo, FormatText = "##########" },
          new AutoTextField { Text = "<MONTH>", Method = ConvertStdDateField, FormatText = "MMMM" },
          new AutoTextField { Text = "<MONTH+1>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=1 },
          new AutoTextField { Text = "<MONTH+2>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=2 },
          new AutoTextField { Text = "<MONTH+3>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=3 },
          new AutoTextField { Text = "<MONTH+4>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=4 },
          new AutoTextField { Text = "<MONTH+5>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=5 },
          new AutoTextField { Text = "<MONTH-1>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=-1 },
          new AutoTextField { Text = "<MONTH-2>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=-2 },
          new AutoTextField { Text = "<MONTH-3>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=-3 },
          new AutoTextField { Text = "<MONTH-4>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=-4 },
          new AutoTextField { Text = "<MONTH-5>",Method = ConvertMonthIncField, FormatText="MMMM",Inc=-5 },
          new AutoTextField { Text = "<YEAR>", Method = ConvertStdDateField, FormatText = "yyy" },
          new AutoTextField { Text = "<YEAR+1>", Method = ConvertYearIncField, FormatText = "yyy",Inc=1 },
          new AutoTextField { Text = "<YEAR-1>", Method = ConvertYearIncField, FormatText = "yyy",Inc=-1 },
          new AutoTextField { Text = "<DATE>", Method = ConvertStdDateField, FormatText = "d" },
          new AutoTextField { Text = "<DATE+1>", Method = ConvertDateIncField, FormatText = "d",Inc=1 },
          new AutoTextField { Text = "<DATE-1>", Method = ConvertDateIncField, FormatText = "d",Inc=-1 },
          new AutoTextField { Text = "<MONTHSTARTDATE>", Method = ConvertStdDateField, FormatText = "d" },
          new AutoTextField { Text = "<MONTHSTARTDATE+1>", Method = ConvertMonthIncField, FormatText = "d",Inc=1 },
          new AutoTextField { Text = "<MONTHSTARTDATE+2>", Method = ConvertMonthIncField, FormatText = "d",Inc=2 },
          new AutoTextField { Text = "<MONTHSTARTDATE+3>", Method = ConvertMonthIncField, FormatText = "d",Inc=3 },
          new AutoTextField { Text = "<MONTHSTARTDATE+4>", Method = ConvertMonthIncField, FormatText = "d",Inc=4 },
          new AutoTextField { Text = "<MONTHSTARTDATE+5>", Method = ConvertMonthIncField, FormatText = "d",Inc=5 },
          new AutoTextField { Text = "<MONTHSTARTDATE-1>", Method = ConvertMonthIncField, FormatText = "d",Inc=-1 },
          new AutoTextField { Text = "<MONTHSTARTDATE-2>", Method = ConvertMonthIncField, FormatText = "d",Inc=-2 },
          new AutoTextField { Text = "<MONTHSTARTDATE-3>", Method = ConvertMonthIncField, FormatText = "d",Inc=-3 },
          new AutoTextField { Text = "<MONTHSTARTDATE-4>", Method = ConvertMonthIncField, FormatText = "d",Inc=-4 },
          new AutoTextField { Text = "<MONTHSTARTDATE-5>", Method = ConvertMonthIncField, FormatText = "d",Inc=-5 },
          new AutoTextField { Text = "<MONTHENDDATE>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=1 },
          new AutoTextField { Text = "<MONTHENDDATE+1>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=2 },
          new AutoTextField { Text = "<MONTHENDDATE+2>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=3 },
          new AutoTextField { Text = "<MONTHENDDATE+3>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=4 },
          new AutoTextField { Text = "<MONTHENDDATE+4>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=5 },
          new AutoTextField { Text = "<MONTHENDDATE+5>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=6 },
          new AutoTextField { Text = "<MONTHENDDATE-1>", Method = ConvertMonthEndIncField, FormatText = "d"},
          new AutoTextField { Text = "<MONTHENDDATE-2>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=-1 },
          new AutoTextField { Text = "<MONTHENDDATE-3>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=-2 },
          new AutoTextField { Text = "<MONTHENDDATE-4>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=-3 },
          new AutoTextField { Text = "<MONTHENDDATE-5>", Method = ConvertMonthEndIncField, FormatText = "d",Inc=-4 },
          new AutoTextField { Text = "<QTRSTARTDATE>",Method=ConvertStdDateField,FormatText="d"}, 
          new AutoTextField { Text = "<QTRSTARTDATE-1>",Method=ConvertMonthIncField,FormatText="d",Inc=-3}, 
          new AutoTextField { Text = "<QTRSTARTDATE+1>",Method=ConvertMonthIncField,FormatText="d",Inc=3}, 
          new AutoTextField { Text = "<QTRENDDATE>",Method=ConvertMonthEndIncField,FormatText="d",Inc=3}, 
          new AutoTextField { Text = "<QTRENDDATE+1>",Method=ConvertMonthEndIncField,FormatText="d",Inc=6},
          new AutoTextField { Text = "<QTRENDDATE-1>",Method=ConvertMonthEndIncField,FormatText="d",Inc=0}, 
          new AutoTextField { Text = "<FORTNIGHTSTARTDATE>",Method=ConvertStdDateField,FormatText="d"}, 
          new AutoTextField { Text = "<FORTNIGHTSTARTDATE+1>",Method=ConvertDateIncField,FormatText="d",Inc=14}, 
          new AutoTextField { Text = "<FORTNIGHTSTARTDATE-1>",Method=ConvertDateIncField,FormatText="d",Inc=-14}, 
          new AutoTextField { Text = "<FORTNIGHTENDDATE>",Method=ConvertDateIncField,FormatText="d",Inc=13}, 
          new AutoTextField { Text = "<FORTNIGHTENDDATE+1>",Method=ConvertDateIncField,FormatText="d",Inc=27}, 
          new AutoTextField { Text = "<FORTNIGHTENDDATE-1>",Method=ConvertDateIncField,FormatText="d",Inc=-1}, 
          new AutoTextField { Text = "<FORTNIGHTENDSTARTDATE-1>",Method=ConvertDateIncField,FormatText="d",Inc=-27}, 
          new AutoTextField { Text = "<WEEKSTARTDATE>",Method=ConvertStdDateField,FormatText="d"}, 
          new AutoTextField { Text = "<WEEKSTARTDATE+1>",Method=ConvertDateIncField,FormatText="d",Inc=7}, 
          new AutoTextField { Text = "<WEEKSTARTDATE-1>",Method=ConvertDateIncField,FormatText="d",Inc=-7}, 
          new AutoTextField { Text = "<WEEKENDDATE>",Method=ConvertDateIncField,FormatText="d",Inc=6}, 
          new AutoTextField { Text = "<WEEKENDDATE+1>",Method=ConvertDateIncField,FormatText="d",Inc=13}, 
          new AutoTextField { Text = "<WEEKENDDATE-1>",Method=ConvertDateIncField,FormatText="d",Inc=-1}, 
          new AutoTextField { Text = "<QTR>",Method=ConvertQtrIncField,FormatText="MMMM",Inc=0}, 
          new AutoTextField { Text = "<QTR+1>",Method=ConvertQtrIncField,FormatText="MMMM",Inc=1}, 
          new AutoTextField { Text = "<QTR-1>",Method=ConvertQtrIncField,FormatText="MMMM",Inc=-1}, 
       };
      
      // Takes field and converts its using passed  parameters text, date and noofinvposted
        public static string Convert(string templatetext, DateTime date, int? NoOfInvPosted)
        {
            // Null and empty templates both produce an empty string rather than null.
            if (string.IsNullOrEmpty(templatetext)) return "";
            var pos = 0;
            // Ordinal search so only a literal '<' character starts a candidate token.
            pos = templatetext.IndexOf("<", pos, StringComparison.Ordinal);
            while (pos != -1)
            {
                // Returns either the position after an inserted value or one past an unmatched
                // '<', so each pass moves forward.
                pos = ConvertAutoTextField(ref templatetext, pos, date, NoOfInvPosted);
                // IndexOf throws when its start index is beyond the string's length, so the loop
                // stops once the position reaches the end.
                if (pos >= templatetext.Length) pos = -1;
                else
                    pos = templatetext.IndexOf("<", pos, StringComparison.Ordinal);
            }
            return templatetext;
        }
        // Method to convert and item <MONTH> etc
        public static int ConvertAutoTextField(ref string text, int startPos, DateTime date, int? NoOfInvPosted)
        {            bool found = false;
            // Each entry is tried at the same start position until one matches.
            foreach (var field in AutoTextFields)
            {
                // Skips tokens that would run past the end of the text, which would otherwise make
                // Substring throw.
                if (startPos + field.Text.Length > text.Length) continue;
                // CompareTo is a culture-sensitive comparison; a result of 0 counts as a match.
                if (text.Substring(startPos, field.Text.Length).CompareTo(field.Text) == 0)
                {
                    startPos = field.Method(field, ref text, startPos, date, NoOfInvPosted);
                    found = true;
                    break;
                }

            }
            // No token matched, so the scan steps over this '<' and searches for the next one.
            if (!found) startPos++;
            return startPos;
        }

        private static int ConvertStdDateField(AutoTextField field, ref string text,
                                              int startPos, DateTime date, int? NoOfInvPosted)
        {
            // Formats the unshifted date, for example "MMMM" gives the full month name in the
            // current culture and "d" the short date pattern.
            var newText = date.ToString(field.FormatText);
            // Replace swaps every occurrence of the token in the whole text, so later copies are
            // already expanded when the scan reaches them.
            text = text.Replace(field.Text,newText);
            return startPos + newText.Length;
        }

        private static int ConvertMonthIncField(AutoTextField field, ref string text,
                                                int startPos, DateTime date, int? NoOfInvPosted)
        {
            // AddMonths clamps to the last valid day, so 31 January plus one month gives the last
            // day of February.
            var	 newDate = date.AddMonths(field.Inc);
            var newText = newDate.ToString(field.FormatText);
            text = text.Replace(field.Text, newText);
            return startPos + newText.Length;
        }

        /// <summary>
        /// Produces the next invoice number: a posted count of 41 becomes 42, formatted with the
        /// entry's digit-placeholder pattern.
        /// </summary>
        private static int GetThisInvoiceNo(AutoTextField field, ref string text,
                                             int startPos, DateTime date, int? NoOfInvPosted)
        {
            var invpostedno = 0;

            var newText = "";
            // Without a count the token is still removed, but it is replaced by an empty string.
            if (!NoOfInvPosted.HasValue) {
                invpostedno = 0;
            }
            else {
                invpostedno = NoOfInvPosted.Value + 1;
                newText = invpostedno.ToString(field.FormatText);
            }
            text = text.Replace(field.Text, newText);
            return startPos + newText.Length;
        }

        private static int ConvertMonthEndIncField(AutoTextField field, ref string text,
                                                   int startPos, DateTime date, int? NoOfInvPosted)
        {
            // Moves forward Inc months and then back one day, so with a date of 1 January, Inc 3
            // (QTRENDDATE) gives 1 April minus a day, which is 31 March, and Inc 0 gives 31
            // December.
            var newDate = date.AddMonths(field.Inc );
            newDate = newDate.AddDays(-1);
            var newText = newDate.ToString(field.FormatText);
            text = text.Replace(field.Text, newText);
            return startPos + newText.Length;
        }

        private static int ConvertYearIncField(AutoTextField field, ref string text,
                                               int startPos, DateTime date, int? NoOfInvPosted)
        {
            // AddYears also clamps, so 29 February 2024 plus one year becomes 28 February 2025.
            var newDate = date.AddYears(field.Inc);
            var newText = newDate.ToString(field.FormatText);
            text = text.Replace(field.Text, newText);
            return startPos + newText.Length ;

        }
        private static int ConvertDateIncField(AutoTextField field, ref string text,
                                               int startPos, DateTime date, int? NoOfInvPosted)
        {
            // Day offsets come straight from the table, for example WEEKENDDATE uses 6, so a date
            // of the 1st yields the 7th.
            var newDate = date.AddDays(field.Inc);
            var newText = newDate.ToString(field.FormatText);
            text = text.Replace(field.Text, newText);
            return startPos + newText.Length;

        }		// gets quarter months field

        /// <summary>
        /// Builds a list of three consecutive month names starting Inc quarters from the date, with
        /// a year written after a month whenever the next month falls in a new year and once more
        /// at the end.
        /// </summary>
        private static int ConvertQtrIncField(AutoTextField field, ref string text,
                                              int startPos, DateTime date, int? NoOfInvPosted)
        {
            // Inc counts quarters, so it is multiplied by three to get a month offset.
            var newDate = date.AddMonths(field.Inc*3);
            var newText = "";
            for (var n = 0; n < 3; n++) { 

                newText = newText + newDate.ToString(field.FormatText);
                // Only the first two months are followed by a separator and an advance. Tracing
                // from November 2023 gives "November, ", then "December 2023, " because January is
                // in 2024, then "January".
                if ((n < 2 ) && (newDate.Year != newDate.AddMonths(1).Year)) { 
                    newText = newText + " " + newDate.Year + ", ";
                    newDate = newDate.AddMonths(1);
                }
                else if ( n < 2 ) {
                    newText = newText + ", ";
                    newDate = newDate.AddMonths(1);
                }
            }
            // The year of the third month closes the list, completing the example as "November,
            // December 2023, January 2024".
            newText = newText + " " + newDate.Year;
            text = text.Replace(field.Text, newText);
            return startPos + newText.Length;
        }

    }
}
