/*
 * Final slide of the new-portfolio wizard. It builds a Portfolio from the wizard's settings and
 * registers it with both the main window and its database. With a broker, the label is the name
 * followed by the broker's display name in parentheses, and the initialization depends on the
 * broker id. Without a broker, it builds a file-based backtester portfolio labelled as the name
 * followed by "(File)".
 */
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Data;
using DordeRo.UX.Helpers;


namespace DordeRo.UX.CustomControls.Wizards.NewPortfolio
{
    public partial class Slide2_Create : UserControl
    {
        private Wizard ParentWizard { get; set; }

        public Slide2_Create()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            ParentWizard = parent;
        }

        internal void CreatePortfolio()
        {
            // Settings is null only if neither wizard Initialize overload has run.
            PortfolioCreateSettings settings = (PortfolioCreateSettings)ParentWizard.Settings;
            BtnFinish.IsEnabled = false;
            BtnBack.Visibility = Visibility.Visible;

            if (settings != null)
            {
                LblInfo.Text = "Creating Portfolio";
                LblError.Text = string.Empty;
                ProgressSpinner.Value = 0;

                Portfolio portfolio = null;
                if (settings.Broker != null)
                {
                    // For example, a name "Main" with a broker display name "Acme" gives the label
                    // "Main (Acme)".
                    string label = $"{settings.Name} ({settings.Broker.DisplayName})";
                    portfolio = new Portfolio();

                    // Each broker id gets a default contract from that broker's own
                    // CommonContracts config.
                    if (settings.Broker.BrokerId == DordeRo.Domain.Enums.BrokerIds.InteractiveBrokers)
                    {
                        portfolio.Initialize(settings.Broker.BrokerId, settings.Name, label, DordeRo.Domain.Brokers.InteractiveBrokers.Config.CommonContracts.ETFs.SPY);
                    }
                    if (settings.Broker.BrokerId == DordeRo.Domain.Enums.BrokerIds.OANDA)
                    {
                        portfolio.Initialize(settings.Broker.BrokerId, settings.Name, label, DordeRo.Domain.Brokers.Oanda.Config.CommonContracts.Indices.SPX);
                    }
                    if (settings.Broker.BrokerId == DordeRo.Domain.Enums.BrokerIds.Kraken)
                    {
                        // Kraken gets no default contract.
                        portfolio.Initialize(settings.Broker.BrokerId, settings.Name, label);
                    }
                }
                else
                {
                    string label = $@"{settings.Name} ({"File"})";
                    portfolio = new Portfolio();
                    portfolio.Initialize(settings.Name, label);
                    // Marks the portfolio created without a broker as a backtester portfolio.
                    portfolio.PortfolioBacktester = true;
                }


                if (portfolio != null)
                {
                    MainWindowManipulator mainWindowManipulator = new MainWindowManipulator();
                    // Added to the main window's collection and also to its database.
                    mainWindowManipulator.AddPortfolio(portfolio);
                    mainWindowManipulator.GetDatabase().AddPortfolio(portfolio);
                }

                // Success is reported whenever settings exist, since both branches above build a
                // portfolio.
                ProgressSpinner.Value = 100;
                LblInfo.Text = @"Portfolio successfully created";
                BtnFinish.IsEnabled = true;
                BtnBack.Visibility = Visibility.Hidden;
            }
            else
            {
                LblInfo.Text = @"FAILED - There seems to be an error with the settings";
                LblError.Text = "Settings undefined";
            }
        }
    }
}
