/*
 * Holds the PortfolioCreateSettings shared by the new-portfolio slides. One Initialize overload
 * takes no broker, which leads Slide2 to build a file-based backtester portfolio, and the other
 * binds a broker. One of the two must run before the slides are used.
 */
using System.Windows.Controls;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Data;


namespace DordeRo.UX.CustomControls.Wizards.NewPortfolio
{
    public partial class Wizard : UserControl
    {
        public PortfolioCreateSettings Settings { get; set; }

        public Wizard()
        {
            InitializeComponent();
        }

        public void Initialize()
        {
            Settings = new PortfolioCreateSettings();
            InitSlides();
        }

        public void Initialize(Broker broker)
        {
            Settings = new PortfolioCreateSettings(broker);
            InitSlides();
        }

        private void InitSlides()
        {
            Slide1.Initialize(this);
            Slide2.Initialize(this);
        }
    }
}
