// Stand-in for the WPF toolkit's MessageBox: the overloads the program calls, handed on to
// System.Windows.MessageBox.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Each overload opens the system dialog rather than the styled window that the toolkit's own
    /// MessageBox shows.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }

        public static MessageBoxResult Show(string messageText, string caption)
        {
            return System.Windows.MessageBox.Show(messageText, caption);
        }

        public static MessageBoxResult Show(Window owner, string messageText)
        {
            return System.Windows.MessageBox.Show(owner, messageText);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon, defaultResult);
        }
    }
}
