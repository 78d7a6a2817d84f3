using System.ComponentModel;
using System.Windows;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
	/// <summary>
	/// Interaction logic for GenericPopupDlg.xaml
	/// </summary>
	public partial class GenericPopupDlg
	{
		// A reference to the view model
		private readonly GenericPopupViewModel _vm;
		private GenericPopupTypes _popupType;

		/// <summary>
		/// The current item which is an instance of the type that was last set in PopupType
		/// </summary>
		public object CurrentItem => _vm.Records.CurrentItem;

		/// <summary>
		/// Property indicating view type the generic popup should display.
		/// <remarks>Must be set by the caller</remarks>
		/// </summary>
		public GenericPopupTypes PopupType
		{
			get { return _popupType; }
			set
			{
				_popupType = value;
				genericPopupView1.PopupType = _popupType;
			}
		}

		public GenericPopupDlg()
		{
			{
				InitializeComponent();
			
				// In the designer no view model is created, so _vm stays null and CurrentItem
				// cannot be read there.
				if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;
	
				// create the view model object
				_vm = new GenericPopupViewModel();

				// assign the view model as the view's data context
				DataContext = _vm;

				// subscribe to the CanClose event of the view model
				IPopupView popup = genericPopupView1;
						
				popup.CanClose += (c, d) =>
				{
					// A modal ShowDialog call returns true unless the inner view reports it was
					// cancelled.
					DialogResult = !popup.Cancelled;
					Close();
				};
			}
		}

	}
}
