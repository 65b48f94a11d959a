using System.Windows.Controls;

namespace DordeRo.LogReader.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardLog.xaml
    /// </summary>
    public partial class CardLog : UserControl
    {
        /// <summary>
        /// Loads the card, which holds the read-only, wrapping InfoLog text box.
        /// </summary>
        public CardLog()
        {
            InitializeComponent();
        }
    }
}
