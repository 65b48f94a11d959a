using System.Windows;

namespace DordeRo.UX.Windows
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window, ISplashScreen
    {
        public SplashScreen()
        {
            InitializeComponent();

        }
        
        public void AddMessage(string message)
        {
            // Dispatcher.Invoke runs the update on the thread that owns the window and blocks
            // until it finishes, so loader threads can call this directly.
            Dispatcher.Invoke(new System.Action(() =>
            {
                LblLoadingInfo.Text = message;
            }));
        }

        public void SetVersion(string version)
        {
            Dispatcher.Invoke(new System.Action(() =>
            {
                LblVersion.Text = version;
            }));
        }

        public void LoadComplete()
        {
            // Shuts down the dispatcher of this window's thread, which ends its message loop
            // instead of calling Close.
            Dispatcher.InvokeShutdown();
        }
    }
}
