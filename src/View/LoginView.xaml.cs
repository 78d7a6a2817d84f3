using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using SOLVOVIO.ViewModel;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace SOLVOVIO.View
{
    public partial class LoginView : Window
    {
        private string _userName;
        /// <summary>
        /// This is never null: it starts empty and is only replaced by decrypted or bound values.
        /// </summary>
        private SecureString _password;
        private DateTime _RB50SystemDate;
        public LoginView()
        {
            //Set the interface layout
            InitializeComponent();
            //Preset the username which has to be a string, not in secure string, otherwise it wont work, there is implicit conversion thats why "" works
            _password = new SecureString();
            //if remember me on and some strings are in settings assign them to text fields
            if (RememberLoginDetails)
            {
                _userName = Properties.Settings.Default.SageDefaultUserName;
                //in settings its encrypted, have to decrypt it into secure string
                _password = Model.Encryption.DecryptString(Properties.Settings.Default.SageDefaultPassword);
            }

            var setts = new SettingsViewModel();
            _RB50SystemDate = DateTime.Today;
            // Auto-login loads the stored credentials whether or not remember-me is on.
            if (setts.SageAutoLogin)
            {
                _userName = Properties.Settings.Default.SageDefaultUserName;
                _password = Model.Encryption.DecryptString(Properties.Settings.Default.SageDefaultPassword);
            }

            // Activation status only produces a warning; login continues either way.
            if (setts.GetActivationStatus() == Model.ActivationStatus.NotActivated)
                MessageBox.Show("Activation has failed, please contact TalteVio. \n\r Repeat Billing will run, but you will not be able to post Invoices", "Repeat Billing Login", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            else if (setts.GetActivationStatus() == Model.ActivationStatus.Expired)
                MessageBox.Show("Activation has expired, please contact TalteVio. \n\r Repeat Billing will run, but you will not be able to post Invoices", "Repeat Billing Login", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

            // The result is not used here. OkClick runs the same checks again before connecting.
            CheckSettings(setts);
        }

        /// <summary>
        /// Checks run in order: settings filled in, database reachable, then schema version, since
        /// each needs the one before it. The first failure opens the settings dialog and returns
        /// false.
        /// </summary>
        bool CheckSettings(SettingsViewModel setts=null)
        {
            if (setts == null) setts = new SettingsViewModel();
            if (!setts.CheckSettings())
            {
                MessageBox.Show("Settings must be completed. \n\rPlease use the Settings dialog to enter Sage and Repeat Billing Database details", "Repeat Billing Login", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                ViewController.ShowSettings();
                return false;
            }
            if (!Model.DbHelper.CheckDbConnection(true))
            {
                MessageBox.Show("Unable to connect to the Repeat Billing Database. \n\rPlease use the Settings dialog to enter Sage and Repeat Billing Database details", "Repeat Billing Login", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                ViewController.ShowSettings();
                return false;
            }
            if (!Model.DbHelper.CheckDbVersion())
            {
                MessageBox.Show("The Repeat Billing Database is out of date. \n\rPlease use the Settings dialog to create a new database", "Repeat Billing Login", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                ViewController.ShowSettings();
                return false;
            }
            return true;
        }


        //to bind username from interface into viewmodel
        public string UserName { get { return _userName; } set { _userName = value; } }
        //password binding
        public string Password { get { return Model.Encryption.ToInsecureString(_password); } set { _password = Model.Encryption.ToSecureString(value); } }

        public DateTime RB50SystemDate
        {
            get
            { return _RB50SystemDate; }
            set
            { 
                _RB50SystemDate = value;
                // This writes the setting in memory only; Save happens in OkClick.
                Properties.Settings.Default.RB50SystemDate = _RB50SystemDate;
            }
        }
        
            

        public bool RememberLoginDetails { get { return Properties.Settings.Default.SageRememberLoginDetails; } set { Properties.Settings.Default.SageRememberLoginDetails = value; } }

        //ok button clicked
        private void OkClick(object sender, RoutedEventArgs e)
        {
           if (!CheckSettings()) return;
           // If no connection results, nothing is saved and the window stays open for another
           // attempt.
           var sdo = Model.Sdo.GetInstance(_userName, _password); //check sdo is correctly created before doing anything
            if (Model.Sdo.Connected)                        //if no exception was thrown while sdo instance was crated, close this login view
            {
                // The system date is saved only after a successful connection; the RB50SystemDate
                // setter alone does not persist it.
                Properties.Settings.Default.RB50SystemDate = _RB50SystemDate;
                Properties.Settings.Default.Save();
                ViewController.WaitCursor();
                if (RememberLoginDetails)
                {
                    Properties.Settings.Default.SageDefaultUserName = _userName;
                    // Credentials are written, encrypted, only when remember-me is on; otherwise
                    // the stored ones are left as they were.
                    Properties.Settings.Default.SageDefaultPassword = Model.Encryption.EncryptString(_password);
                    Properties.Settings.Default.Save();
                }

                //create the cache here as it takes a long time
                Model.Sdo.Instance.PopulateCache();
                ViewController.UnWaitCursor();
                // Setting DialogResult tells the caller of ShowDialog that login succeeded.
                DialogResult = true;
                Close();
            }
        }

        //auto login if needed
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Auto-login goes through the same checks as pressing OK.
            if (Properties.Settings.Default.SageAutoLogin) OkClick(sender, e);
        }    

        //display settings
        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            ViewController.ShowSettings();
        }

        #region make window topmost

        /// <summary>
        /// Topmost follows activation and focus, so the window stays above others only while it is
        /// in use.
        /// </summary>
        private void MakeTopmost(object sender, EventArgs e)
        {
            Topmost = true;
        }

        private void RemoveTopmost(object sender, EventArgs e)
        {
            Topmost = false;
        }

        private void WindowGotFocus(object sender, RoutedEventArgs e)
        {
            MakeTopmost(sender, e);
        }

        private void WindowLostFocus(object sender, RoutedEventArgs e)
        {
            RemoveTopmost(sender, e);
        }

        #endregion


        private void DatePickerTextChanged(object sender, TextChangedEventArgs e)
        {
            DateTime d;
            var dp = (sender as DatePicker);
            var txtDate = (e.OriginalSource as TextBox).Text;

            // Text that does not parse normally is read as eight digits, day then month then year:
            // characters 0-1 are the day, 2-3 the month and 4-7 the year. Partly typed input is
            // left as it is until eight characters are present.
            if (txtDate.Length > 0 && txtDate.Length < 8)
                return;
            if (!DateTime.TryParse(txtDate, out d))
            {
                try
                {
                    String sMonth = txtDate.Substring(2, 2);
                    String sDay = txtDate.Substring(0, 2);

                    String sYear = txtDate.Substring(4, 4);


                    d = new DateTime(int.Parse(sYear), int.Parse(sMonth), int.Parse(sDay));

                    dp.SelectedDate = d;
                    RB50SystemDate = d;

                }
                 catch (Exception)
                {
                    // Empty text or an impossible date throws. The picker is then cleared and
                    // RB50SystemDate keeps its last value.
                    dp.SelectedDate = null;
                }
                
            }
        
        }
    }
}
