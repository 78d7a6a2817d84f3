/*
 * Shows a data grid of records that the user picks from, and reports the choice through the
 * CanClose event. Setting PopupType, or the data-context handler firing, passes the type to the
 * GenericPopupViewModel in DataContext and rebuilds the grid columns from that view model's
 * ListDef. OK, Cancel and double-click all raise CanClose, with Cancelled set first so listeners
 * can tell the outcomes apart. Unloading runs the data context's CloseCommand.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    public partial class GenericPopupControl : IPopupView
    {
        public GenericPopupControl()
        {
            InitializeComponent();
        }

        //this is set in design time
        public GenericPopupTypes PopupType
        {
            get { return (GenericPopupTypes)GetValue(PopupTypeProperty); }
            set { SetValue(PopupTypeProperty, value); }
        }
        /// <summary>
        /// WPF calls the change callback only when the effective value changes, so leaving the
        /// default SdoTaxCode does not by itself run SetViewModelPopupType.
        /// </summary>
        public static readonly DependencyProperty PopupTypeProperty = DependencyProperty.Register("PopupType",
                                                                                            typeof(GenericPopupTypes), typeof(GenericPopupControl),
                                                                                            new FrameworkPropertyMetadata(GenericPopupTypes.SdoTaxCode,
                                                                                            OnPopupTypePropertyChanged));

        

        public event RoutedEventHandler CanClose;
        /// <summary>
        /// Assigned before CanClose is raised, so listeners read the outcome of the click that
        /// raised the event.
        /// </summary>
        public bool Cancelled { get; private set; }

        public static void OnPopupTypePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as GenericPopupControl;
            var newPopupType = (GenericPopupTypes)e.NewValue;

            // A fresh DependencyObject is enough to ask whether the process is running in the
            // designer, where no view model exists.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                return;

            Debug.Assert(control != null, "control != null");
            control.SetViewModelPopupType();
        }

        #region Event Handlers

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Cancelled = true;
            // The delegate is copied to a local first, so it cannot become null between the check
            // and the call.
            RoutedEventHandler handler = CanClose;
            if (handler != null) handler(this, e);
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Without a selected row, OK does nothing and no CanClose event is raised.
            if (dataGrid.SelectedItem!=null)
                UserCloseOk(e);
        }

        private void UserCloseOk(RoutedEventArgs e)
        {
            Cancelled = false;
            RoutedEventHandler handler = CanClose;
            if (handler != null) handler(this, e);
        }

        private void UserControlUnloaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) return;

            var vm = DataContext as WorkspaceViewModel;
            Debug.Assert(vm != null, "vm != null");

            // The data context must be a WorkspaceViewModel here; anything else fails the
            // assertion and then throws on the null reference.
            vm.CloseCommand.Execute(null);
        }

        private void SetViewModelPopupType()
        {
            var vm = DataContext as GenericPopupViewModel;
            Debug.Assert(vm != null, "vm == null");

            // The view model gets the new type before ListDef is read, so the columns come from
            // the definition it exposes afterwards.
            vm.PopupType = (GenericPopupTypes)GetValue(PopupTypeProperty);

            // Clearing first keeps repeated calls from adding the same columns twice.
            dataGrid.Columns.Clear();
            foreach (GenericPopupColumnDef column in vm.ListDef.Columns)
            { 
                var c= new System.Windows.Controls.DataGridTextColumn
                 {
                 Header = column.Header,
                Binding = new System.Windows.Data.Binding(column.BindingCol)
                 };
                // A column headed "-CONTROL-" stays bound but is hidden, and it switches the whole
                // grid's CellStyle to the HighlightStyle resource, not just this column's.
                if (column.Header == "-CONTROL-")
                {
                    dataGrid.CellStyle = this.Resources["HighlightStyle"] as Style; ;
                    c.Visibility = Visibility.Collapsed;
                }
                dataGrid.Columns.Add(c);
            }
        }

        private void UserControlDataContextChanging(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetViewModelPopupType();
        }

        private void DataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops further processing of the double-click after the
            // popup is closed.
            e.Handled = true;
            UserCloseOk(e);
        }

        #endregion

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            textBox1.Focus();
        }

        private void DataGridSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Keeps the OK button in step with the rule in OkClick that a row must be selected.
            OKBtn.IsEnabled = dataGrid.SelectedItem != null;
        }

        private void TextBoxPreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

    }
}
