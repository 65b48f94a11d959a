/*
 * Host control of the portfolio-from-CSV wizard, holding the state both slides read: the optional
 * target broker, the window manipulator and its log. Either Initialize overload stores these and
 * then initializes both slides with this wizard as parent. The overload without a broker leaves
 * TargetBroker null, which makes the second slide create a backtesting portfolio.
 */
using System.Windows.Controls;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.NewPortfolioFromCSV
{
    /// <summary>
    /// Interakční logika pro Wizard.xaml
    /// </summary>
    public partial class Wizard : UserControl
    {
        public Broker TargetBroker { get; set; }
        public MainWindowManipulator WindowManipulator { get; set; }
        public LogMessenger Log { get; set; }

        public Wizard()
        {
            InitializeComponent();
        }

        public void Initialize(MainWindowManipulator windowManipulator)
        {
            WindowManipulator = windowManipulator;
            // The log is taken from the manipulator, so WindowManipulator must be assigned on the
            // line before.
            Log = WindowManipulator.GetLog();
            InitSlides();
        }

        public void Initialize(Broker broker, MainWindowManipulator windowManipulator)
        {
            TargetBroker = broker;
            WindowManipulator = windowManipulator;
            Log = WindowManipulator.GetLog();
            InitSlides();
        }

        private void InitSlides()
        {
            Slide1.Initialize(this);
            Slide2.Initialize(this);
        }
    }
}
