using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardOpenPositions : IObserver
    {
        private ExecutorAccount Account { get; set; }
        private Broker BrokerAPI { get; set; }

        public CardOpenPositions() { InitializeComponent(); }

        /// <summary>
        /// Registers this card as an observer of the account, so the account's notifications call
        /// Update.
        /// </summary>
        public void Initialize(ExecutorAccount acc, Broker broker)
        {
            Account = acc;
            BrokerAPI = broker;
            Account.Attach(this);
        }

        public void Update()
        {
           
        }


        /// <summary>
        /// The button is disabled before any broker call, so a second click cannot send a second
        /// request. Nothing here enables it again.
        /// </summary>
        public void BtnCloseTrade_OnClick(object sender, RoutedEventArgs e)
        {
            ExecutorTrade trade = (sender as Button).DataContext as ExecutorTrade;
            (sender as Button).IsEnabled = false;
            if (trade != null)
            {
                // The broker calls run off the UI thread. Open trades are fully closed and pending
                // trades are cancelled. A trade in any other state gets no call. A failed call is
                // logged, as nothing else would catch it on this thread.
                LogMessenger log = new MainWindowManipulator().GetLog();
                Thread t = new Thread(async () =>
                {
                    try
                    {
                        if (trade.State == TradeStates.Open)
                            await BrokerAPI.APIInterface.FullClose(Account, trade);
                        if (trade.State == TradeStates.PendingExecution)
                            await BrokerAPI.APIInterface.CancelLimitOrder(Account, trade);
                    }
                    catch (Exception x)
                    {
                        log.AppendError(x.Message);
                    }
                });
                t.Start();
            }
        }
    }
      
}
