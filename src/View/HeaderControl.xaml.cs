/*
 * Wraps a registered dependency property as a string; the HeaderText getter and setter go through
 * GetValue and SetValue on it.
 */
using System.Windows;
using System.Windows.Controls;

namespace SOLVOVIO.View
{
	/// <summary>
	/// Interaction logic for HeaderControl.xaml
	/// </summary>
	public partial class HeaderControl : UserControl
	{
		public string HeaderText
		{
			get { return (string)GetValue(HeaderTextProperty); }
			set { SetValue(HeaderTextProperty, value); }
		}

		public HeaderControl()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			
		}
		/// <summary>
		/// Registered without metadata, so its default is null and no change callback runs.
		/// </summary>
		public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register("HeaderText", typeof(string), typeof(HeaderControl));

	}
}
