/*
 * Audit trail report criteria fields, including both DATE_CHANGE_MADE and ChangeDate.
 */
using SOLVOVIO.Model;

namespace SOLVOVIO.ViewModel
{
    public enum AuditTrailReportCriteriaField
    {
        TEMPLATE_NUMBER,
        CUSTOMER_ACCOUNT,
        USER,
        DATE_CHANGE_MADE,
        ChangeDate,

    }

}
