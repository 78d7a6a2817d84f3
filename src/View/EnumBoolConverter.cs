using System;
using System.Windows;
using System.Windows.Data;

namespace SOLVOVIO.View
{
	/// <summary>
	/// Enum converter binding
	/// </summary>
	internal class EnumBoolConverter : IValueConverter
	{
		/// <summary>
		/// True when the bound enum equals the member named by the converter parameter; the
		/// parameter must name a member of the value's type or Enum.Parse throws.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// get the enum name for binding to
			string enumString = (parameter as string);

			// ensure an enum string was returned
			if (enumString == null) return DependencyProperty.UnsetValue;

			// ensure enum type is defined
			if (!Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;

			// create enum object
			object enumValue = Enum.Parse(value.GetType(), enumString);

			return enumValue.Equals(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// get the enum name for binding to
			string enumString = parameter as string;

			// ensure an enum string was returned
			if (enumString == null) return DependencyProperty.UnsetValue;

			// Only a check picks the member named by the parameter; a radio button unchecked by
			// its group's new choice leaves the value to that choice.
			if (!true.Equals(value)) return Binding.DoNothing;

			return Enum.Parse(targetType, enumString);
		}

	}
}
