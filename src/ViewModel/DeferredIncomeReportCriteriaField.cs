/*
 * Deferred income report criteria: a single field, Date1.
 */
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    public enum DeferredIncomeReportCriteriaField
    {
        Date1,
    }
}
