/*
 * Card hosting a wizard; the constructor builds the XAML content first, then passes the instrument
 * and log messenger to the wizard.
 */
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Helpers;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardImportIndicator : UserControl
    {
        public CardImportIndicator(Instrument instrument, LogMessenger log)
        {
            InitializeComponent();
            this.Wizard.Initialize(instrument, log);
        }
    }
}
