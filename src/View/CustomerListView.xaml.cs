/*
 * Code-behind for a customer list control that turns a double-click on its data grid into the view
 * model's edit command.
 */
namespace SOLVOVIO.View
{
    #region

    using SOLVOVIO.ViewModel;
    using System.Windows.Controls;
    using System.Windows.Input;

    #endregion

    /// <summary>
    /// Interaction logic for CustomerListView.xaml
    /// </summary>
    public partial class CustomerListView : UserControl
    {
        #region Constructors and Destructors

        public CustomerListView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        private void DataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // When the DataContext is not a CustomerListViewModel, the double-click is ignored.
            // The command is executed with a null parameter.
            var vm = this.DataContext as CustomerListViewModel;
            if (vm != null)
            {
                vm.EditCustomerCmd.Execute(null);
            }
        }

        #endregion
    }
}
