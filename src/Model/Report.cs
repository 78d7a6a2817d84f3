/*
 * Holds one report definition as plain auto-properties with no logic: name and description, a file
 * name, a table list, SQL text and a where clause, a tree-node name and key, seventeen boolean
 * Combo switches and a byte array.
 */
namespace SOLVOVIO.Model
{
    public class Report
    {
        public int ReportNo { get; set; }
        /// <summary>
        /// Nullable, unlike ReportNo, so a row can carry no flag value at all.
        /// </summary>
        public int? ReportFlag { get; set; }
        public string ReportName { get; set; }
        public string ReportDesc { get; set; }
        public string FileName { get; set; }
        public string Tables { get; set; }
        public string SqlQuery { get; set; }
        public string WhereClause { get; set; }
        public int? ReportDefNo { get; set; }
        public string NodeName { get; set; }
        public string NodeKey { get; set; }
        /// <summary>
        /// Combo1 to Combo17 are independent booleans, and nothing in this class ties them
        /// together.
        /// </summary>
        public bool Combo1 { get; set; }
        public bool Combo2 { get; set; }
        public bool Combo3 { get; set; }
        public bool Combo4 { get; set; }
        public bool Combo5 { get; set; }
        public bool Combo6 { get; set; }
        public bool Combo7 { get; set; }
        public bool Combo8 { get; set; }
        public bool Combo9 { get; set; }
        public bool Combo10 { get; set; }
        public bool Combo11 { get; set; }
        public bool Combo12 { get; set; }
        public bool Combo13 { get; set; }
        public bool Combo14 { get; set; }
        public bool Combo15 { get; set; }
        public bool Combo16 { get; set; }
        public bool Combo17 { get; set; }
        public byte[] upsize_ts { get; set; }
    }
}
