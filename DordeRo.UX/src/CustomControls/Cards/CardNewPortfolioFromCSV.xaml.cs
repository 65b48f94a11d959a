/*
 * A card that builds its XAML-declared wizard, then hands that wizard the window manipulator and,
 * in one constructor, a broker as well.
 */
using System.Windows.Controls;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardNewPortfolioFromCSV.xaml
    /// </summary>
    public partial class CardNewPortfolioFromCSV : UserControl
    {
        public CardNewPortfolioFromCSV(MainWindowManipulator windowManipulator)
        {
            InitializeComponent();
            // InitializeComponent must run first, because Wizard exists only once the XAML has
            // loaded.
            Wizard.Initialize(windowManipulator);
        }

        public CardNewPortfolioFromCSV(Broker broker, MainWindowManipulator windowManipulator)
        {
            InitializeComponent();
            // Same order as the other constructor.
            Wizard.Initialize(broker, windowManipulator);
        }
    }
}
