using DordeRo.Domain.GlobalUI;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardNewDataset
    {
        /// <summary>
        /// Loads the XAML only. This card has no behaviour of its own.
        /// </summary>
        public CardNewDataset() { InitializeComponent(); }
    }
}
