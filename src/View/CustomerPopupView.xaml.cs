/*
 * Code-behind for a customer popup that reports OK and Cancel to its host through the CanClose
 * event, and runs its view model's close command when unloaded. Each button first records in
 * Cancelled which one was pressed, then raises CanClose, so a handler can read Cancelled to tell
 * the two apart.
 */
namespace SOLVOVIO.View
{
    #region

    using SOLVOVIO.ViewModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Interaction logic for CustomerPopupView.xaml
    /// </summary>
    public partial class CustomerPopupView : UserControl, IPopupView
    {
        #region Constructors and Destructors

        public CustomerPopupView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Events

        public event RoutedEventHandler CanClose;

        #endregion

        #region Public Properties

        public bool Cancelled { get; private set; }

        #endregion

        #region Methods

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click is ignored and Cancelled keeps its previous value.
            if (this.CanClose == null)
            {
                return;
            }

            this.Cancelled = true;
            this.CanClose(this, e);
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (this.CanClose == null)
            {
                return;
            }

            this.Cancelled = false;
            this.CanClose(this, e);
        }

        private void UserControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Unloading executes the WorkspaceViewModel's CloseCommand, so removing the control
            // from the visual tree also closes its workspace.
            var vm = this.DataContext as WorkspaceViewModel;
            Debug.Assert(vm != null, "vm != null");
            vm.CloseCommand.Execute(null);
        }

        #endregion
    }
}
