/*
 * A WPF login dialog that sends the entered username and password through a DSAPI instance and, on
 * an accepted JSON reply, writes the user, permission tags, theme choice and portfolio limit into
 * App.Config. BtnLogin_Click builds a LoginInfo and hands it to DoLogin, which returns false on
 * any rejected, malformed or failing reply; the click handler then closes with DialogResult true
 * or shows a failure label. The theme combo box is preset from App.Config in the constructor and
 * read back only after a successful login.
 */
using static DordeRo.Domain.Brokers.APIConnectors.APIConnector;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.FundManager;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace DordeRo.UX.Windows
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        DSAPI API { get; set; }
        internal LogMessenger Log = new LogMessenger("Main");

        public LoginWindow()
        {
            InitializeComponent();

            // The API is given the window's own Log, so its messages share the "Main" log.
            API = new DSAPI(Log);
            Activate();

            // Index 1 is selected for dark mode and 0 otherwise; DoLogin later compares
            // SelectedValue to "dark", so the combo box items must keep this order.
            if(App.Config.IsDarkMode)
            {
                CbxVisualMode.SelectedIndex = 1;
            }
            else
            {
                CbxVisualMode.SelectedIndex = 0;
            }
        }

        public void SetVersion(string version)
        {
            // Dispatcher.Invoke lets callers on a non-UI thread set the version label.
            Dispatcher.Invoke(() =>
            {
                LblVersion.Text = version;
            });
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginInfo info = new LoginInfo()
            {
                Username = TbxUsername.Text,
                Password = TbxPassword.Password
            };
            var result = DoLogin(info);
            if(result)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                LblLoadingInfo.Text = "LOGIN FAILED";
                LblLoadingInfo.Visibility = Visibility.Visible;
            }
        }

        public bool DoLogin(LoginInfo info)
        {
            var loginResult = API.Login(info.Username, info.Password);
            // An empty reply or the literal "failed" skips parsing and falls through to return
            // false.
            if (!string.IsNullOrEmpty(loginResult) && loginResult != "failed")
            {
                try
                {
                    JObject jo = JObject.Parse(loginResult);
                    // If bool.Parse cannot read the "success" value, it throws, and the catch
                    // below logs the error before false is returned.
                    var success = bool.Parse(Common.JSONSafeString(jo, "success"));
                    if (success)
                    {
                        var token = Common.JSONSafeString(jo, "token");
                        var permTags = Common.JSONSafeString(jo, "tags");
                        var loginSuccess = $"LOGIN SUCCESSFUL\r\nUser: {info.Username}\r\nTags: {permTags}";
                        Log.AppendSilentInfo(loginSuccess);


                        // The check is a substring test, so tags such as "USER,TRIAL" pass. A
                        // successful reply without DEV or TRIAL still returns false.
                        if (permTags.Contains("DEV") || permTags.Contains("TRIAL"))
                        {
                            if(CkbRemember.IsChecked.HasValue && CkbRemember.IsChecked.Value)
                            {
                                // The password in info is replaced with its encrypted form before
                                // info is saved under "autologin".
                                info.Password = HashingService.TwoWayHashEncrypt(info.Password, "autologin");
                                SettingsService.OverwriteConfig("autologin", info);
                            }                            

                            App.Config.IsDarkMode = CbxVisualMode.SelectedValue.Equals("dark");
                            App.Config.LoggedInUser = info.Username;
                            App.Config.PermissionTags = permTags;

                            // If .Value throws here, the catch returns false, but the theme, user
                            // and tags above have already been written to App.Config.
                            App.Config.MaxPortfolioSize = Common.JSONSafeInt(jo, "maxPortfolioSize").Value;


                            return true;
                        }                            
                    }
                }
                catch (Exception e)
                {
                    var loginError = $"LOGIN ERROR\r\nUser: {info.Username}\r\n{e.ToString()}";
                    Log.AppendSilentError(loginError);
                }
            }            
            return false;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown as a dialog closes it with a false result.
            DialogResult = false;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        }
    }
}
