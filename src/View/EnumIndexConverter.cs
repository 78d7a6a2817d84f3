using System;
using System.Windows;
using System.Windows.Data;

namespace SOLVOVIO.View
{
	/// <summary>
	/// Binds an enum to a selector's SelectedIndex, where the list names the members in the order
	/// of their values (as TemplateViewModel.InvoiceTypes does for InvoiceType).
	/// </summary>
	internal class EnumIndexConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value == null ? -1 : System.Convert.ToInt32(value);
		}

		/// <summary>
		/// No selection (-1) leaves the bound value as it is.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (int)value < 0 ? DependencyProperty.UnsetValue : Enum.ToObject(targetType, value);
		}
	}
}
