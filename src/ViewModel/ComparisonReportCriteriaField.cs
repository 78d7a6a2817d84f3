/*
 * Criteria fields for a comparison report: two years, Year1 and Year2.
 */
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    public enum ComparisonReportCriteriaField
    {
        Year1,
        Year2
    }
}
