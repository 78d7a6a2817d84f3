using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
	/// <summary>
	/// Interaction logic for HoldView.xaml
	/// </summary>
	public partial class HoldView
	{
		public HoldView()
		{
			InitializeComponent();
		}
		#region Form Events

		/// <summary>
		/// Handles the loaded event of the window
		/// </summary>
		/// <param name="sender">The sender of the loaded event</param>
		/// <param name="e">The event arguments</param>
		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as WorkspaceViewModel;

			Debug.Assert(vm != null, "vm == null");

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
			var oVM = DataContext as HeldViewModel;

			// ensure a view model object has been found
			Debug.Assert(oVM != null, "vm == null");

			// The result of Close is ignored here, so this window always closes.
			oVM.Close();

			// Returns focus to the owner; Owner must be set by the caller, or this throws.
			Owner.Activate();

			// Disposed after Close so the view model finishes its close step first.
			oVM.Dispose();
		}

		#endregion

	}
}
