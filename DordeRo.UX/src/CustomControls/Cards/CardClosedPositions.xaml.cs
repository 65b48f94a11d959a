/*
 * Hands this card to a MainWindowManipulator's ObserverMainData when Initialize runs; Update, from
 * IObserver, then resets the closed-positions grid just as Initialize does.
 */
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardClosedPositions : UserControl, IObserver
    {
        private MainWindowManipulator windowManipulator;

        public CardClosedPositions()
        {
            InitializeComponent();

            windowManipulator = new MainWindowManipulator();
        }

        public void Initialize()
        {
            windowManipulator.ObserverMainData(this);

            RefreshGrid();
        }

        public void RefreshGrid()
        {
            // Nulling ItemsSource leaves the grid empty until something rebinds it; Refresh then
            // redraws the now-empty items.
            DGClosedPositions.ItemsSource = null;
            DGClosedPositions.Items.Refresh();
        }

        public void Update()
        {
            RefreshGrid();
        }
    }
}
