/*
 * Abstract control contract. Subclasses implement position set-up from an account and broker, a
 * watchlist from instruments, portfolio and BrokerAPI, and updates from trade lists.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using DordeRo.Domain.Brokers.UnifiedData;

namespace DordeRo.Domain.Inheritance
{
    public abstract class ExecutorPositionsControl : UserControl
    {
        public abstract void UpdatePositions(List<ExecutorTrade> allTrades);

        public abstract void InitWatchlist(List<Instrument> additionalData, Portfolio portf, BrokerAPI brokerAPI);

        public abstract void InitPositions(ExecutorAccount acc, Broker broker);
    }


}
