using DordeRo.Domain.GlobalUI;
using DordeRo.Domain.Helpers;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardNewDataset
    {
        /// <summary>
        /// Loads the XAML and hands the log to the NewDataset wizard it hosts.
        /// </summary>
        public CardNewDataset(LogMessenger log) { InitializeComponent(); Wizard.Initialize(log); }
    }
}
