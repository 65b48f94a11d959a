/*
 * Shows a portfolio's instruments in a data grid and repaints the grid every five seconds.
 * Initialize stores its arguments, binds the grid to Portfolio.Instruments and starts a WinForms
 * timer whose ticks refresh the grid. The refresh-all button is hidden unless the broker is the
 * InteractiveBrokers connector, because only that connector's realtime updates are reconnected by
 * the button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using Microsoft.Win32;
using DordeRo.Domain;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;


namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardWatchlist.xaml
    /// </summary>
    public partial class CardWatchlist : System.Windows.Controls.UserControl
    {

        private List<Instrument> AdditionalData { get; set; }
        private Portfolio Portfolio { get; set; }
        private BrokerAPI BrokerAPI { get; set; }

        public CardWatchlist()
        {
            InitializeComponent();

        }
        public void Initialize(List<DordeRo.Domain.Brokers.UnifiedData.Instrument> additionalData, Portfolio portf, BrokerAPI brokerAPI)
        {
            this.BrokerAPI = brokerAPI;
            this.AdditionalData = additionalData;
            this.Portfolio = portf;
            this.DGPositions.ItemsSource = this.Portfolio.Instruments;

            // Interval is in milliseconds, so 5000 gives one tick every five seconds. This timer
            // raises Tick on the thread that created it, so the handler can touch the grid
            // directly. Each call to Initialize starts another timer.
            var TMR = new System.Windows.Forms.Timer()
            {
                Interval = 5000
            };
            TMR.Tick += Update;
            TMR.Start();

            var obj = this.BrokerAPI as DordeRo.Domain.Brokers.APIConnectors.APIConnector.InteractiveBrokers;
            if (obj == null)
            {
                this.BtnRefreshAll.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void Update(Object sender, EventArgs e)
        {
            // Regenerates the grid from the bound collection, so changed instrument values appear
            // even if they raise no change notifications.
            DGPositions.Items.Refresh();

        }
        public void Update()
        {
        }

        private void BtnRefreshAll_Click(object sender, RoutedEventArgs e)
        {

            // This is the same type test Initialize uses to hide the button. For any other broker,
            // the cast gives null and the click does nothing.
            var obj = this.BrokerAPI as DordeRo.Domain.Brokers.APIConnectors.APIConnector.InteractiveBrokers;
            if (obj != null)
            {
                obj.ReconnectAllRealtimeUpdates();
            }

        }
    }
}
