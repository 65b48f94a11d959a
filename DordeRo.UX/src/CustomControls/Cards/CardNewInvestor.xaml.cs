namespace DordeRo.UX.CustomControls.Cards
{
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for CardNewInvestor.xaml
    /// </summary>
    public partial class CardNewInvestor : UserControl
    {
        /// <summary>
        ///     Constructor
        /// </summary>
        public CardNewInvestor()
        {
            // The NewInvestor wizard in the XAML sets itself up; the card has no logic of its own.
            this.InitializeComponent();
        }
    }
}
