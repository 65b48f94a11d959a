/*
 * Hosts a Wizard, initialized with a supplied Broker or without one; InitializeComponent runs
 * first because it creates the Wizard element.
 */
using DordeRo.Domain.Inheritance;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardNewPortfolio : UserControl
    {
        public CardNewPortfolio(Broker broker)
        {
            InitializeComponent();

            Wizard.Initialize(broker);
        }

        public CardNewPortfolio()
        {
            InitializeComponent();

            Wizard.Initialize();
        }
    }
}
