using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SOLVOVIO.ViewModel;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Interaction logic for TemplateItemDetailView.xaml
    /// </summary>
    public partial class TemplateItemDetailView : Window
    {
        public TemplateItemDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set once OK or Cancel has been handled, so closing the window does not undo it.
        /// </summary>
        private bool _done;

        private void OkClick(object sender, RoutedEventArgs e)
        {
            _done = true;
            ((TemplateItemDetailViewModel)DataContext).Close(false);
            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Tells the view model which description box has the focus and where its caret is, so that
        /// the auto-text goes there.
        /// </summary>
        private void DescBoxCaret(object sender, RoutedEventArgs e)
        {
            var box = (TextBox)sender;
            if (!box.IsKeyboardFocusWithin) return;
            var vm = (TemplateItemDetailViewModel)DataContext;
            vm.DescFocus = BindingOperations.GetBinding(box, TextBox.TextProperty).Path.Path;
            vm.DescPos = box.CaretIndex;
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Closing without OK restores the line as it was.
            if (!_done)
                ((TemplateItemDetailViewModel)DataContext).Close(true);
            _done = true;
        }
    }
}
