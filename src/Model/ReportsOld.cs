/*
 * Describes one report definition: its name, description, file, table list, an SQL query with a
 * separate where clause, seventeen boolean combo flags, a raw upsize_ts byte array, and the
 * ReportDefCriteria sets linked to it. The constructor gives the criteria collection an empty
 * HashSet, so it is not null on a new instance.
 */
namespace SOLVOVIO.Model
{
    using System;
    using System.Collections.Generic;
    
    public class ReportsOld
    {
        public ReportsOld()
        {
            // ReportDefCriteria overrides neither Equals nor GetHashCode, so this set compares by
            // reference. Adding the same instance twice keeps one entry, while two instances with
            // equal values are both kept.
            this.ReportDefCriterias = new HashSet<ReportDefCriteria>();
        }
    
        public int ReportNo { get; set; }
        public Nullable<int> ReportFlag { get; set; }
        public string ReportName { get; set; }
        public string ReportDesc { get; set; }
        public string FileName { get; set; }
        public string Tables { get; set; }
        /// <summary>
        /// SqlQuery and WhereClause are separate strings, and nothing in this class joins them.
        /// </summary>
        public string SqlQuery { get; set; }
        public string WhereClause { get; set; }
        public Nullable<int> ReportDefNo { get; set; }
        public string NodeName { get; set; }
        public string NodeKey { get; set; }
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
    
        public virtual ICollection<ReportDefCriteria> ReportDefCriterias { get; set; }
    }
}
