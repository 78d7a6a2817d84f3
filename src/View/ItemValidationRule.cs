/*
 * Validates a BindingGroup by taking its first item as a TemplateItemDetailViewModel and deferring
 * to that item's ValidationPassed. It fails with a generic message when the value is not a group,
 * the group is empty, or the first item has another type.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    public class ItemValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var group = value as BindingGroup;
            if(group == null) return new ValidationResult(false, "Error in Validation");

            TemplateItemDetailViewModel item;
            if (group.Items.Count > 0)
                item = group.Items[0] as TemplateItemDetailViewModel;
            else
                return new ValidationResult(false, "Error in Validation");
            if(item == null) return new ValidationResult(false, "Error in Validation");

            // Only the first item in the group is checked; any further items are ignored.
            return item.ValidationPassed() ? ValidationResult.ValidResult : new ValidationResult(false, "Item is Invalid");
        }
    }
}
