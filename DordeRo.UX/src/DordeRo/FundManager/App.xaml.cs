/*
 * Application startup that runs the splash screen on its own thread, loads the global config,
 * checks for a newer installer, logs the user in and then opens the main window. The startup
 * thread blocks until the splash thread has created the splash screen, since every later step
 * writes progress messages to it. An update check that starts an installer or fails sets
 * ShutdownRequested and ends startup early. Login tries saved automatic credentials first and
 * falls back to the login dialog; only a successful login creates the main window, otherwise the
 * application shuts down.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using static DordeRo.Domain.Brokers.APIConnectors.APIConnector;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Windows;
using static DordeRo.Domain.Helpers.Constants;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Reflection;
using DordeRo.UX;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DordeRo.FundManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : ApplicationDS
    {
        public static ISplashScreen SplashScreen;
        private LogMessenger Log = new LogMessenger("Main");
        public static AppConfig Config;
        /// <summary>
        /// Signalled by the splash thread once SplashScreen and Version are assigned; OnStartUp
        /// waits on it before reading either.
        /// </summary>
        private ManualResetEvent ResetSplashCreated;
        private Thread SplashThread;
        string Version;
        /// <summary>
        /// Set by CheckForUpdates whenever it has called Shutdown, so OnStartUp stops before the
        /// login step.
        /// </summary>
        private bool ShutdownRequested;

        private void OnStartUp(object sender, StartupEventArgs e)
        {
            ResetSplashCreated = new ManualResetEvent(false);
            Log.AppendInfo("Initializing splash screen");

            // Show splash in a new thread
            SplashThread = new Thread(ShowSplash);
            // WPF windows need an STA thread; as a background thread it does not keep the process
            // alive after shutdown.
            SplashThread.SetApartmentState(ApartmentState.STA);
            SplashThread.IsBackground = true;
            SplashThread.Name = "Splash Screen";
            // The wait after this call is what makes the static SplashScreen non-null for the rest
            // of startup.
            SplashThread.Start();
            //Wait for the splash to be created
            ResetSplashCreated.WaitOne();

            // Falls back to a fresh AppConfig when no stored "DSGlobalConfig" is loaded.
            Config = SettingsService.LoadSettingsConfig<AppConfig>("DSGlobalConfig", new AppConfig());

            // Check if update is available
            Log.AppendInfo("Checking for updates");
            var args = Environment.GetCommandLineArgs();
            // Any command-line argument containing "noupdate", in any letter case, skips the
            // update check.
            var existFlag = args.SingleOrDefault(x => x.ToLower().Contains("noupdate"));
            if (string.IsNullOrEmpty(existFlag)) CheckForUpdates();
            if (ShutdownRequested) return;


            // The login dialog is the only window until the main window opens, so closing it must
            // not end the program; OnStartUp decides whether to shut down.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            LoginInfo login = SettingsService.LoadConfig<LoginInfo>("autologin");
            var loggedIn = false;

            // Try the auto login first
            if (login != null)
            {
                Log.AppendInfo("Trying to login automatically");
                // The stored password is kept encrypted under the "autologin" key and is decrypted
                // here before the silent login attempt.
                login.Password = HashingService.TwoWayHashDecrypt(login.Password, "autologin");
                SplashScreen.AddMessage("Attempting to log in automatically");
                var loginWindow = new LoginWindow();
                // DoLogin is used without showing the window; a false result leads to the
                // interactive dialog below.
                loggedIn = loginWindow.DoLogin(login);
            }

            if (!loggedIn)
            {
                SplashScreen.AddMessage("Waiting for user to log in");
                Log.AppendInfo("Waiting for user to log in");
                var version = ("v." + Assembly.GetExecutingAssembly().GetName().Version.ToString(4));
                var f = new LoginWindow();
                f.SetVersion(version);
                // Only an explicit true dialog result counts as logged in; closing the dialog
                // gives false or null.
                loggedIn = f.ShowDialog() == true;
            }

            if (loggedIn)
            {
                SplashScreen.AddMessage("Logged in - DordeRo is preparing to start");
                Log.AppendInfo("Initializing main window");
                var gF = new MainWindow(Log, Config);
                Current.MainWindow = gF;
                // From here on, closing the main window ends the application.
                ShutdownMode = ShutdownMode.OnMainWindowClose;

                // Writes the config back, including the defaults created when none was loaded,
                // before the main window initializes.
                SettingsService.OverwriteConfig("DSGlobalConfig", Config);
                // Initialize runs only if the MainWindow constructor reported success.
                if (gF.InitSuccess) gF.Initialize();
            }
            else
            {
                // Explicit shutdown is required here because the mode set earlier does not end the
                // program when the login dialog closes.
                Shutdown();
            }
        }

        private void ShowSplash()
        {
            // Produces "v." plus the four-part assembly version, e.g. "v.1.2.3.4".
            Version = ("v." + Assembly.GetExecutingAssembly().GetName().Version.ToString(4));
            var splash = new UX.Windows.SplashScreen();
            SplashScreen = splash;
            SplashScreen.SetVersion(Version);
            splash.Show();

            //Allow the Splash Screen object created in the "ShowSplash" method 
            //to run on a seprated thread (will call dispatcher.run).
            ResetSplashCreated.Set();
            // Runs a message loop on this thread so the splash stays responsive while the startup
            // thread is blocked on its own work.
            Dispatcher.Run();
        }

        private void CheckForUpdates()
        {
            SplashScreen.AddMessage("Checking for updates");
            DSAPI api = new DSAPI(new LogMessenger());
            var a = api.GetVersions();
            // Strips the "v." prefix, so "v.1.2.3.4" parses as 1.2.3.4.
            Version thisVersion = new Version(Version.Remove(0, 2));
            Version latestVersion = null;

            // Only version entries whose Key is true are considered; the highest of them, found by
            // sorting and taking the last, is the latest version.
            if (a.Any(x => x.Key))
            {
                latestVersion = a.Where(x => x.Key).Select(y => new Version(y.Value)).OrderBy(z => z).ToList().Last();
            }
            
            if (latestVersion != null && thisVersion.CompareTo(latestVersion) == -1)
            {
                SplashScreen.AddMessage("New version found. Updating DordeRo...");
                string url = @"https://updates.example/setup/latest-d.exe";
                string file = latestVersion.ToString() + @"d.exe";
                string filepath = Path.Combine(Paths.TempDir, file);
                try
                {
                    Process process;
                    if (!File.Exists(filepath))
                    {
                        WebClient client = new WebClient();
                        client.DownloadFile(url, filepath);
                    }
                    process = new Process();
                    process.StartInfo.FileName = filepath;
                    // Starts the installer silently in update mode, then shuts this application
                    // down.
                    process.StartInfo.Arguments = "/SILENT /update=true";
                    process.Start();
                    ShutdownRequested = true;
                    Application.Current.Shutdown();
                }
                catch (Exception x)
                {
                    Log.AppendError($"Error occured while updating DS. Tried to update current version {thisVersion} to {latestVersion}");
                    Log.AppendError(x.Message.ToString());
                    SplashScreen.AddMessage("Error occured while updating DordeRo");
                    // Keeps the error message on the splash screen for three seconds before
                    // shutting down.
                    Thread.Sleep(3000);
                    ShutdownRequested = true;
                    Application.Current.Shutdown();
                }
            }
        }

    }
}
