/*
 * Card that shows fund figures read from the main application data: assets including floating
 * profit/loss, disposable funds, floating profit/loss, invested total and investor count.
 * Initialize fills the labels and then passes the card as an IObserver to the window manipulator.
 * After that, Update repeats the same read, so all labels reflect the latest data.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardFundAssetsOverview : UserControl, IObserver
    {
        private MainWindowManipulator windowManipulator;

        public CardFundAssetsOverview()
        {
            InitializeComponent();
            windowManipulator = new MainWindowManipulator();
        }

        /// <summary>
        /// Inicializa el componente
        /// </summary>
        public void Initialize()
        {
            SetValues();
            windowManipulator.ObserverMainData(this);
        }

        /// <summary>
        /// Establece los campos a mostrar
        /// </summary>
        private void SetValues()
        {
            MainApplicationData mData = windowManipulator.GetMainData();
            FundAssets assets = mData.FundAssets;
            // Shown assets are TotalFunds plus ProfitLoss; for example 1000 invested with -50
            // floating profit/loss displays 950.
            LblAssets.Text = (assets.TotalFunds+assets.ProfitLoss).ToString();
            LblDisposableMoney.Text = assets.DisposableFunds.ToString();
            LblFloatingPL.Text = assets.ProfitLoss.ToString();
            LblInvested.Text = assets.TotalFunds.ToString();
            LblInvestorCount.Text = mData.Investors.Count.ToString();
        }

        /// <summary>
        /// Update
        /// </summary>
        public void Update()
        {
            // Rereads the main data in full rather than applying a change.
            SetValues();
        }
    }
}
