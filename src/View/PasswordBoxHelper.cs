using System.Windows;
using System.Windows.Controls;

namespace SOLVOVIO.View
{
    /// <summary>
    /// Lets a PasswordBox take part in data binding: BindPassword turns the link on and
    /// BoundPassword carries the text both ways. BindPassword must be set before BoundPassword, or
    /// the first bound value is ignored.
    /// </summary>
    class PasswordBoxHelper
    {

        // BoundPassword
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxHelper), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        // BindPassword
        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached(
        "BindPassword", typeof(bool), typeof(PasswordBoxHelper),
        new PropertyMetadata(false, OnBindPasswordChanged));

        // UpdatingPassword
        private static readonly DependencyProperty UpdatingPassword =
                DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false));


        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (box == null || !GetBindPassword(d))
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;

            // The handler is detached while writing so that setting box.Password does not echo
            // back into BoundPassword. Removing before adding keeps exactly one subscription.
            string newPassword = (string)e.NewValue;

            // This is skipped when the change came from the box itself, so typing is never written
            // back into the box.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            // now, look for changes
            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var box = dp as PasswordBox;

            // only handle attached property changes if the attached dependency property is on a password box
            if (box == null)
            {
                return;
            }

            // Removing on the old value and adding on the new keeps a single handler when the flag
            // is toggled.
            var wasBound = (bool)(e.OldValue);
            var needToBind = (bool)(e.NewValue);

            // handle the change only if new value means that the value is different from the current one
            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }


        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            // The flag is cleared after the write so that later changes from the source reach the
            // box again.
            SetUpdatingPassword(box, false);
        }


        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }



        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }


        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
    
}
