/*
 * Dialog card that hands the investor to its Wizard once InitializeComponent has built it;
 * CardInvestorInfo opens it for withdrawals.
 */
using System.Windows.Controls;
using DordeRo.Domain.Data;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardFundsWithdraw : UserControl
    {
        public CardFundsWithdraw(Investor investor)
        {
            InitializeComponent();
            Wizard.Initialize(investor);
        }
    }
}
