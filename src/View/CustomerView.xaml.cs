using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
	/// <summary>
	/// Interaction logic for CustomerView.xaml
	/// </summary>
	public partial class CustomerView : Window
	{
		/// <summary>
		/// Whitelist for typed account codes; a keystroke whose text contains any character outside
		/// this set is dropped.
		/// </summary>
		private static readonly Regex ValidCode = new Regex(@"^[A-Za-z,0-9-$&$($)$$$%$'$""/]+$");

		public CustomerView()
		{
			InitializeComponent();

			// Tab visibility is decided once here from activation status; the tabs do not change
			// while this window stays open.
			var settings = new SettingsViewModel();
			
			// Collapsed and disabled together, so the tab takes no space and cannot be selected.
			if (settings.GetATActivationStatus() == Model.ActivationStatus.NotActivated)
			{
				TabAuditTrail.Visibility = Visibility.Collapsed;
				TabAuditTrail.IsEnabled = false;
			}
			else
			{
				TabAuditTrail.Visibility = Visibility.Visible;
				TabAuditTrail.IsEnabled = true;
			}

			if (settings.GetTMActivationStatus() == Model.ActivationStatus.NotActivated)
			{
				TabBillingHistory.Visibility = Visibility.Collapsed;
				TabBillingHistory.IsEnabled = false;
			}
			else
			{
				TabBillingHistory.Visibility = Visibility.Visible;
				TabBillingHistory.IsEnabled = true;
			}

			settings.Dispose();
		}

		#region Form Events

		/// <summary>
		/// Handles the loaded event of the window
		/// </summary>
		/// <param name="sender">The sender of the loaded event</param>
		/// <param name="e">The event arguments</param>
		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			// find view model and ensure it was found
			var vm = DataContext as WorkspaceViewModel;

			Debug.Assert(vm != null, "vm == null");

			// The editable text box exists only after the template is applied, so this lookup is
			// done on Loaded, not in the constructor.
			var textBox = AccountPopup.Template.FindName("PART_EditableTextBox", AccountPopup) as TextBox;

			// Forces typed account codes to upper case; skipped if the template has no such part.
			if (textBox != null) textBox.CharacterCasing = CharacterCasing.Upper;

			// Lets the view model close the window; that close still runs WindowClosing, which may
			// cancel it.
			vm.RequestClose += (c, d) => Close();
		}

		#endregion

		#region Window Closing Event

		/// <summary>
		/// Handles the window close event for the view
		/// </summary>
		/// <param name="sender">The owner of the event</param>
		/// <param name="e">The cancel arguments of the event</param>
		private void WindowClosing(object sender, CancelEventArgs e)
		{
			// find view model object and ensure it was found
			var oVM = DataContext as CustomerViewModel;

			// ensure a view model object has been found
			Debug.Assert(oVM != null, "vm == null");

			// cancel the window closing event if users shouldn't be allowed to close the window
			// OR the customer view hasn't been saved
			e.Cancel = oVM.Close();

			// Disposed only when the close goes ahead; a cancelled close keeps the view model for
			// further editing.
			if (!e.Cancel) oVM.Dispose();

		}

		#endregion

		private void AccountPopupPreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Handled = true swallows the input, so only text matching ValidCode reaches the box.
			e.Handled = !ValidCode.IsMatch(e.Text);
		}

		private void PopupControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void PopupControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
		{

		}

		private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
		{
			
		}

		private void Button4_Click(object sender, RoutedEventArgs e)
		{

		}
	}
}
