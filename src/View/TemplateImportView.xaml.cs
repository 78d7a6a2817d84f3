/*
 * Ties the window's lifetime to the TemplateImportViewModel taken from DataContext. On load, the
 * window subscribes to the view model's RequestClose event. Every close then calls the view
 * model's Close with a flag and disposes the view model. The flag is cleared only when the view
 * model asked to close, so closing the window any other way passes true.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
  /// <summary>
  /// Interaction logic for TemplateImportView.xaml
  /// </summary>
  public partial class TemplateImportView : Window
  {
    /// <summary>
    /// Stays true unless the close came from RequestClose.
    /// </summary>
    bool _cancelSave;
    public TemplateImportView()
      : base()
    {
      InitializeComponent();
      _cancelSave = true;
    }

    private void WindowLoaded(object sender, RoutedEventArgs e)
    {
      var vm = DataContext as TemplateImportViewModel;
      Debug.Assert(vm != null, "vm == null");

      vm.RequestClose += (c, d) =>
      {
        // Set before Close(), because Close raises Closing, which reads this flag.
        _cancelSave = false;
        Close();
      };

    }

    private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      var vm = DataContext as TemplateImportViewModel;
      Debug.Assert(vm != null, "vm == null");
      // Runs whatever triggered the close, before Dispose.
      vm.Close(_cancelSave);
      vm.Dispose();
    }

    private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    

    private void BtnBrowse_Click(object sender, RoutedEventArgs e)
    {

    }

    private void textInvorCredit_TextChanged(object sender, TextChangedEventArgs e)
    {

    }

    private void BtnSetNextInvoice_Click(object sender, RoutedEventArgs e)
    {

    }



    private void PopupControl_SelectionChanged_2(object sender, SelectionChangedEventArgs e)
    {

    }


  }

}
