namespace SOLVOVIO.Model
{
    /// <summary>
    /// This class holds data that will be used to apply the Criteria when Stocks Prices are updated on Admin
    /// </summary>
    public class Criterion
    {
        /// <summary>
        /// Identifier of the criterion record; the other members hold database names and a
        /// condition as plain strings, so nothing here checks that DisplayField, CriteriaField or
        /// CriteriaTable name a real column or table.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Holds the Criteria Name which will be diplayed in teh Combo Box on Admin
        /// </summary>
        public string CritertaName { get; set; }

        /// <summary>
        /// Holds the name of the Column in the Database so that it can be added as a Display Column in the Grid
        /// </summary>
        public string DisplayField { get; set; }
        
        /// <summary>
        /// Holds the name of the Column in the Database so that it can be compared to apply the Criteria
        /// </summary>
        public string CriteriaField { get; set; }

        /// <summary>
        /// Holds the name of the Table which has the CriteriaField so that we can use the correct table when applying the Criteria
        /// </summary>
        public string CriteriaTable { get; set; }
        
        /// <summary>
        /// Holds the Condition so that we can use it in where caluse when applying the Criteria
        /// </summary>
        public string WhereCondition { get; set; }
    }

}
