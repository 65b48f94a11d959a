/*
 * A WPF debug view that places, lists and closes Kraken orders for an account tied to a generated
 * id. Initialize must run first. It creates the account and the database service, picks the Kraken
 * broker and fills the symbol and order-type pickers. The broker API is set up lazily from the key
 * and secret boxes when an order is placed or trades are fetched, and at most once. Placing,
 * fetching and closing each run on a new thread and send UI updates through the application
 * dispatcher, and each ends in SyncTrades, which reloads the positions grid from the account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DordeRo.Domain.Brokers.Kraken;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.Views
{
    public partial class ViewKrakenDebug : UserControl
    {
        private MainWindowManipulator Manipulator { get; set; }
        public LogMessenger Log { get; set; } 
        private SQLService Database { get; set; }
        internal ExecutorSettingsControl ExecutorSettingsView { get; set; }
        public ExecutorSettings Settings { get; set; }
        public ExecutorAccount ExecutorAccount { get; set; }
        public Broker Broker { get; set; }
        private ExecutorTrade DebugTrade { get; set; }
        /// <summary>
        /// Set after the broker API is initialized; InitializeBroker checks it so initialization
        /// happens at most once per view.
        /// </summary>
        private bool BrokerInitialized { get; set; } = false;

        /// <summary>
        /// The account's trades cast to ExecutorTrade, replaced on each successful sync.
        /// </summary>
        private List<ExecutorTrade> AllTrades { get; set; }
        public string ExecutorId { get; set; }
        /// <summary>
        /// Becomes true only at the end of Initialize, so OnVolumeChanged leaves the stop and
        /// target boxes alone while the view is being set up.
        /// </summary>
        bool initialized = false;

        public ViewKrakenDebug()
        {
            InitializeComponent();
            Manipulator = new MainWindowManipulator();
        }

        public void Initialize(LogMessenger log, ExecutorSettingsControl executorSettings)
        {
            // A new id prefixed with "fake" is generated on every call, and the same id is passed
            // to the account and later to the broker settings.
            ExecutorId = "fake"+Guid.NewGuid().ToString();
            Log = log;
            Settings = new ExecutorSettings();
            Database = new SQLService(Log);
            ExecutorSettingsView = executorSettings;
            ExecutorAccount = new ExecutorAccount(Log, ExecutorId);
            // Only the supported broker whose id is Kraken is used.
            Broker = Manipulator.GetSupportedBrokers()
                .SingleOrDefault(x => x.BrokerId == BrokerIds.Kraken);

            AllTrades = new List<ExecutorTrade>();

            // Only instruments whose MaxSellLeverage exceeds 1 are offered, and the first one is
            // preselected.
            CbxSymbols.ItemsSource = Broker.APIInterface.GetInstruments()
                .Where(x=>((IInstrument)x).MaxSellLeverage>1).ToList();
            CbxSymbols.DisplayMemberPath = "DisplayName";
            CbxSymbols.SelectedIndex = 0;

            // These strings must match exactly those tested in CbxOrderType_OnSelectionChanged and
            // in the switch in BtnPlaceOrder_OnClick, or an order type maps to no action.
            CbxOrderType.ItemsSource = new List<string>
            {
                "Buy Limit", "Buy Market", "Sell Limit", "Sell Market", "Buy Stop", "Sell Stop"
            };
            CbxOrderType.SelectedIndex = 0;

            initialized = true;
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher because it reads the key and secret boxes
        /// and is also called from worker threads. It initializes only when not yet done and the
        /// key box holds more than three characters; otherwise BrokerInitialized stays false and
        /// SyncTrades does nothing.
        /// </summary>
        private void InitializeBroker()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (!BrokerInitialized && TbxAPIKey.Text.Length > 3)
                {
                    // This Executor, built from the settings control, carries the view's
                    // ExecutorId into the Kraken broker settings.
                    var json = new Executor(ExecutorSettingsView)
                    {
                        ExecutorId = ExecutorId
                    };

                    var brokerSettings = new BrokerSettingsKraken(TbxAPIKey.Text, TbxAPISecret.Text, json);

                    Broker.APIInterface.Initialize(brokerSettings, Settings, Database);
                    BrokerInitialized = true;
                }
            });
        }

        private void CbxOrderType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Limit and stop types need a price, so the price box is shown; for market types it is
            // hidden, and BtnPlaceOrder_OnClick then uses a price of 0.
            if (CbxOrderType.SelectedItem.ToString() == "Buy Limit"
                || CbxOrderType.SelectedItem.ToString() == "Sell Limit"
                || CbxOrderType.SelectedItem.ToString() == "Buy Stop"
                || CbxOrderType.SelectedItem.ToString() == "Sell Stop")
            {
                TblckLimitLabel.Visibility = Visibility.Visible;
                TbxLimitPrice.Visibility = Visibility.Visible;
            }
            else
            {
                TblckLimitLabel.Visibility = Visibility.Hidden;
                TbxLimitPrice.Visibility = Visibility.Hidden;
            }
        }

        private void BtnPlaceOrder_OnClick(object sender, RoutedEventArgs e)
        {
            // Reads the form on the UI thread, then sends the order on a worker thread that hides
            // the spinner and resyncs trades afterwards.
            InitializeBroker();

            Instrument instrument = (Instrument) CbxSymbols.SelectedItem;
            // Every visible price and volume box must hold a number before an order can be placed;
            // otherwise an error message is shown. The hidden limit price for market orders is not read.
            double volume;
            double price;
            List<LimitClose> stop1 = new List<LimitClose>();
            List<LimitClose> target1 = new List<LimitClose>();

            try
            {
                volume = double.Parse(TbxNewOrderVolume.Text.ToString());
                // Visibility decides whether the price box is parsed; a market order gets price 0.
                price = TbxLimitPrice.Visibility == Visibility.Visible ? double.Parse(TbxLimitPrice.Text.ToString()) : 0;

                // A stop is attached only when its price is non-zero: a stop price of 0 gives an
                // empty stop array, while price 95 with volume 1 gives one LimitClose with
                // ClosePrice 95 and CloseVolume 1.
                if (double.Parse(TbxNewOrderStop1Price.Text.ToString()) != 0)
                {
                    LimitClose limitClose = new LimitClose();
                    limitClose.ClosePrice = double.Parse(TbxNewOrderStop1Price.Text.ToString());
                    limitClose.CloseVolume = double.Parse(TbxNewOrderStop1Volume.Text.ToString());

                    stop1.Add(limitClose);
                }

                // The target follows the same rule as the stop: a zero price means no target.
                if (double.Parse(TbxNewOrderTargetPrice.Text.ToString()) != 0)
                {
                    LimitClose limitClose = new LimitClose();
                    limitClose.ClosePrice = double.Parse(TbxNewOrderTargetPrice.Text.ToString());
                    limitClose.CloseVolume = double.Parse(TbxNewOrderTargetVolume.Text.ToString());

                    target1.Add(limitClose);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                ErrorMsg.Text = "Price and volume fields must hold valid numbers.";
                return;
            }

            // Everything the worker needs is copied into locals here, because WPF controls can
            // only be read on their own thread.
            LimitClose[] stopsFinal = stop1.ToArray();
            LimitClose[] targetsFinal = target1.ToArray();
            string orderType = CbxOrderType.SelectedItem.ToString();
            ExecutorTrade trade = null;

            PlaceOrderSpinner.Visibility = Visibility.Visible;
            // Each API call is waited on through Result, so this thread blocks until the broker
            // answers. The grid is refreshed from the account by SyncTrades, not from the returned
            // trade.
            new Thread(async () =>
            {
                switch (orderType)
                {
                    case "Buy Limit":
                        trade = Broker.APIInterface.OrderBuyLimit(ExecutorAccount, instrument, volume, price, targetsFinal, stopsFinal, false).Result;
                        break;
                    case "Buy Market":
                        trade = Broker.APIInterface.OrderMarketLong(ExecutorAccount, instrument, volume, targetsFinal, stopsFinal, false).Result;
                        break;
                    case "Sell Limit":
                        trade = Broker.APIInterface.OrderSellLimit(ExecutorAccount, instrument, volume, price, targetsFinal, stopsFinal, false).Result;
                        break;
                    case "Sell Market":
                        trade = Broker.APIInterface.OrderMarketShort(ExecutorAccount, instrument, volume, targetsFinal, stopsFinal, false).Result;
                        break;
                    case "Buy Stop":
                        trade = Broker.APIInterface.OrderBuyStop(ExecutorAccount, instrument, volume, price, targetsFinal, stopsFinal, false).Result;
                        break;
                    case "Sell Stop":
                        trade = Broker.APIInterface.OrderSellStop(ExecutorAccount, instrument, volume, price, targetsFinal, stopsFinal, false).Result;
                        break;
                }

                // The spinner belongs to the UI thread, so it is hidden through the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    PlaceOrderSpinner.Visibility = Visibility.Hidden;
                });

                SyncTrades();
            }).Start();
        }

        private void BtnGetTrades_OnClick(object sender, RoutedEventArgs e)
        {
            // Fetching runs on a worker thread so the UI stays responsive while GetTrades blocks.
            new Thread(async () =>
                {
                    SyncTrades();
                })
                .Start();
        }

        private void SyncTrades()
        {
            // Can be called from any thread; every control it touches is reached through the
            // dispatcher.
            InitializeBroker();

            if (BrokerInitialized)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    RefreshSpinner.Visibility = Visibility.Visible;
                });

                // An empty instrument list is passed, and an empty string back means success; any
                // other string is shown as error text in ErrorMsg.
                string tradeResult = Broker.APIInterface.GetTrades(ExecutorAccount, new List<Instrument>()).Result;
                if (tradeResult == string.Empty)
                {
                    // The account keeps trades as key/value pairs; only the values are taken and
                    // cast to ExecutorTrade.
                    AllTrades = ((IAccount)ExecutorAccount).AllTrades.Select(x => x.Value).ToList().ConvertAll(x => (ExecutorTrade)x);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The grid is bound to the account's trade values, and Items.Refresh
                        // redraws rows whose objects may have changed in place.
                        DGPositions.ItemsSource = ((IAccount)ExecutorAccount).AllTrades.Select(x => x.Value);
                        DGPositions.Items.Refresh();
                        RefreshSpinner.Visibility = Visibility.Hidden;
                    });
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ErrorMsg.Text = tradeResult;
                    });
                }
            }
        }

        public void BtnShowHideDetails_OnClick(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree from the clicked button to the enclosing DataGridRow and
            // toggles its details between visible and collapsed; if no row is found, nothing
            // changes.
            Visual item = sender as Visual;
            while (item != null)
            {
                if (item is DataGridRow)
                {
                    var row = (DataGridRow) item;
                    row.DetailsVisibility = row.DetailsVisibility == Visibility.Visible
                            ? Visibility.Collapsed : Visibility.Visible;
                    break;
                }

                item = VisualTreeHelper.GetParent(item) as Visual;
            }
        }

        public void BtnCloseTrade_OnClick(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the row's trade; anything that is not an ExecutorTrade
            // is ignored.
            var item = (sender as Button).DataContext as ExecutorTrade;
            if (item != null)
            {
                new Thread(async () =>
                    {
                        // An open trade is fully closed and a pending one has its limit order
                        // cancelled; the state is read again before the second check.
                        if (((ITrade)item).State == TradeStates.Open)
                        {
                            await Broker.APIInterface.FullClose(ExecutorAccount, item);
                        }

                        if (((ITrade)item).State == TradeStates.PendingExecution)
                        {
                            await Broker.APIInterface.CancelLimitOrder(ExecutorAccount, item);
                        }

                        SyncTrades();
                    })
                    .Start();
            }
        }

        private void OnVolumeChanged(object sender, TextChangedEventArgs e)
        {
            // Copies the main volume into the stop and target volume boxes, so by default a stop
            // or target uses the full order volume.
            if (initialized)
            {
                TbxNewOrderStop1Volume.Text = TbxNewOrderVolume.Text;
                TbxNewOrderTargetVolume.Text = TbxNewOrderVolume.Text;
            }
        }
    }
}
