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
            // This card has no content or logic beyond loading its XAML.
            this.InitializeComponent();
        }
    }
}
