/*
 * Pairs a report criteria field with a database column name and type.
 */
using System;

namespace SOLVOVIO.ViewModel
{
    public struct CriteriaMap
    {
        public ReportCriteriaField Field;
        public string DbColName;
        public Type FieldType;
    }
}
