/*
 * Shows an executor account's trades in two grids, one for pending trades and one for open trades,
 * and passes watchlist setup on to a third grid. InitPositions, through Initialize, wires the
 * account and broker into both position grids and starts a five-second timer. On every tick the
 * Update handler rebuilds both grids from Account.AllTrades. UpdatePositions does the same rebuild
 * from a list the caller passes in. Both paths write a silent debug log entry whenever trades are
 * pending, through the MainWindowManipulator created in Initialize, so Initialize must run before
 * either rebuild.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardPositionMonitor.xaml
    /// </summary>
    public partial class CardPositionMonitor : DordeRo.Domain.Inheritance.ExecutorPositionsControl
    {
        private ExecutorAccount Account { get; set; }
        /// <summary>
        /// Used only for logging and created in Initialize, so calling UpdatePositions before
        /// Initialize fails at the log call when any trade is pending.
        /// </summary>
        private MainWindowManipulator MainWindow { get; set; }

        public Broker BrokerAPI { get; set; }

        public CardPositionMonitor()
        {
            InitializeComponent();
        }



        public void Initialize(ExecutorAccount acc, Broker broker)
        {
            MainWindow = new MainWindowManipulator();
            BrokerAPI = broker;
            Account = acc;

            DGOpenPositions.Initialize(acc, BrokerAPI);
            DGPendingPositions.Initialize(acc, BrokerAPI);

            // Only this local holds the timer, and each call to Initialize starts another one, so
            // a second call makes Update run twice per interval. A Windows Forms timer raises Tick
            // on the thread that created it, which lets Update set the grids' ItemsSource
            // directly.
            var timer = new Timer();
            // Interval is in milliseconds, so the grids are rebuilt every five seconds.
            timer.Interval = 5000;
            timer.Tick += Update;
            timer.Start();
        }

        private void Update(object sender, EventArgs e)
        {
               
            try
            { 
                var pendingBuy = Account.AllTrades.Where(x => x.Value.Side == TradeSides.Long && x.Value.State == TradeStates.PendingExecution).Select(x => x.Value).ToList();
                var executedBuy = Account.AllTrades.Where(x => x.Value.Side == TradeSides.Long && x.Value.State == TradeStates.Open).Select(x => x.Value).ToList();
                var pendingSell = Account.AllTrades.Where(x => x.Value.Side == TradeSides.Short && x.Value.State == TradeStates.PendingExecution).Select(x => x.Value).ToList();
                var executedSell = Account.AllTrades.Where(x => x.Value.Side == TradeSides.Short && x.Value.State == TradeStates.Open).Select(x => x.Value).ToList();
                // AllTrades is enumerated as key/value pairs and only the trade values are kept.
                // The grids take lists split only by state, so a trade in any state other than
                // PendingExecution or Open appears in neither grid.
                var pending = Account.AllTrades.Where(x => x.Value.State == TradeStates.PendingExecution).Select(x => x.Value).ToList();
                var executed = Account.AllTrades.Where(x => x.Value.State == TradeStates.Open).Select(x => x.Value).ToList();

                // Pending trades go to DGPendingPositions, in row 0. Executed trades go to
                // DGOpenPositions, in row 1.
                DGOpenPositions.DGPositions.ItemsSource = executed;
                DGPendingPositions.DGPositions.ItemsSource = pending;

                string str = string.Empty;
                string str2 = string.Empty;
                foreach (ExecutorTrade t in pending)
                {
                    // Each pending trade gets one summary line, and Split('.').Last() keeps only
                    // the text after the last dot of the side's name. For example, symbol ABC,
                    // side Long and volume 100 give "ABC - Long - 100 shares" followed by CRLF.
                    str += $"{t.Symbol} - {t.Side.ToString().Split('.').Last()} - {t.Volume} shares \r\n";

                    // A second block gathers each trade's full ToString text, which is logged
                    // after the summaries and a dashed separator.
                    str2 += t.ToString() + "\r\n";

                }

                // Nothing is logged when no trade is pending.
                if (pending.Any())
                {
                    string debugStr = 
                     str + "\r\n \r\n \r\n --------------------------------------------------- \r\n \r\n \r\n" + str2;
                    MainWindow.GetLog().AppendSilentDebug(debugStr);


                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception ec)
            {
                // The InvalidOperationException handler above drops that exception without
                // logging, and that tick's work simply stops. Any other exception is written to
                // the log as an error, and the timer keeps running, so the next tick tries again.
                MainWindow.GetLog().AppendError(ec.ToString());
            }
        }
        /// <summary>
        /// Hands watchlist setup straight to DGWatchlist, which takes a BrokerAPI rather than the
        /// Broker used for positions.
        /// </summary>
        public override void InitWatchlist(List<DordeRo.Domain.Brokers.UnifiedData.Instrument> additionalData, Portfolio portf, BrokerAPI brokerAPI)
        {
            DGWatchlist.Initialize(additionalData, portf, brokerAPI);
        }

        /// <summary>
        /// Counterpart of the timer's Update, but the caller supplies the trades. It keeps the same
        /// state split and logging, but has no exception handling, so any failure reaches the
        /// caller.
        /// </summary>
        public override void UpdatePositions(List<ExecutorTrade> allTrades)
        {


            var pendingBuy = allTrades.Where(x => x.Side == TradeSides.Long && x.State == TradeStates.PendingExecution).ToList();
            var executedBuy = allTrades.Where(x => x.Side == TradeSides.Long && x.State == TradeStates.Open).ToList();
            var pendingSell = allTrades.Where(x => x.Side == TradeSides.Short && x.State == TradeStates.PendingExecution).ToList();
            var executedSell = allTrades.Where(x => x.Side == TradeSides.Short && x.State == TradeStates.Open).ToList();
            var pending = allTrades.Where(x => x.State == TradeStates.PendingExecution).ToList();
            var executed = allTrades.Where(x => x.State == TradeStates.Open).ToList();
            DGOpenPositions.DGPositions.ItemsSource = executed;

            DGPendingPositions.DGPositions.ItemsSource = pending;

            // Refresh makes each grid's view re-read its items after the new lists are assigned.
            DGOpenPositions.DGPositions.Items.Refresh();
            DGPendingPositions.DGPositions.Items.Refresh();

            string str = string.Empty;

            string str2 = string.Empty;
            foreach (ExecutorTrade t in pending)
            {
                str += $"{t.Symbol} - {t.Side.ToString().Split('.').Last()} - {t.Volume} shares \r\n";
                str2 += t.ToString() + "\r\n";
            }

            if (pending.Any())
            {
                string debugStr =
                    str + "\r\n \r\n \r\n --------------------------------------------------- \r\n \r\n \r\n" + str2;
               
                MainWindow.GetLog().AppendSilentDebug(debugStr);
            }
        }

        /// <summary>
        /// The base class calls this to set up positions, and it does everything Initialize does,
        /// including starting a new timer.
        /// </summary>
        public override void InitPositions(ExecutorAccount acc, Broker broker)
        {
            Initialize(acc, broker);
        }
    }
}
