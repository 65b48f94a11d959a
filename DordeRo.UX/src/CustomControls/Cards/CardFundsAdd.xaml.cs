/*
 * Dialog card whose only logic passes the investor to its Wizard element after InitializeComponent
 * creates it; CardInvestorInfo shows it for deposits.
 */
using System.Windows.Controls;
using DordeRo.Domain.Data;


namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardFundsAdd : UserControl
    {
        public CardFundsAdd(Investor investor)
        {
            InitializeComponent();
            Wizard.Initialize(investor);
        }

    }
}
