using System;
using System.Collections.Generic;
using System.Threading;
using DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers;
using IBApi;

namespace DordeRo.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// Wraps the TWS API client socket: sends the requests the connector needs and raises what
    /// TWS answers as events with message objects. The events are raised on the reader thread.
    /// </summary>
    public class IBClient : EWrapper
    {
        private readonly EReaderSignal signal;
        private readonly EClientSocket clientSocket;
        private readonly object orderIdLock = new object();

        /// <summary>
        /// The next order id TWS accepts; TWS sends it after connecting and order placement
        /// counts it up.
        /// </summary>
        private int nextOrderId;

        public event Action<int, int, string> Error;
        public event Action<PositionMessage> Position;
        public event Action<OpenOrderMessage> OpenOrder;
        public event Action OpenOrderEnd;
        public event Action<AccountSummaryMessage> AccountSummary;
        public event Action<AccountSummaryEndMessage> AccountSummaryEnd;
        public event Action<HistoricalDataMessage> HistoricalData;
        public event Action<HistoricalDataMessage> HistoricalDataUpdate;
        public event Action<HistoricalDataEndMessage> HistoricalDataEnd;
        public event Action<TickPriceMessage> TickPrice;
        public event Action<TickSizeMessage> TickSize;
        public event Action<int, int, double> TickGeneric;
        public event Action<int, int, string> TickString;
        public event Action<ContractDetailsMessage> ContractDetails;
        public event Action<int> ContractDetailsEnd;

        public IBClient()
        {
            signal = new EReaderMonitorSignal();
            clientSocket = new EClientSocket(this, signal);
        }

        /// <summary>
        /// Connects to TWS / IB Gateway and starts the thread that hands incoming messages on
        /// while the connection lasts.
        /// </summary>
        public void Connect(string host, int port, int clientId)
        {
            clientSocket.eConnect(host, port, clientId);
            var reader = new EReader(clientSocket, signal);
            reader.Start();
            new Thread(() =>
            {
                while (clientSocket.IsConnected())
                {
                    signal.waitForSignal();
                    reader.processMsgs();
                }
            }) { IsBackground = true }.Start();
        }

        public bool IsConnected()
        {
            return clientSocket.IsConnected();
        }

        #region Requests

        /// <summary>
        /// Asks for the bars of the given size over durationDays days up to end. Spans over a
        /// year are asked in whole years, as TWS takes at most 365 days; currency pairs have no
        /// trades, so their bars are midpoints.
        /// </summary>
        public void GetHistoricalCandles(int reqId, Contract contract, string barSize, DateTime end, int durationDays)
        {
            string duration = durationDays > 365 ? $"{Math.Ceiling(durationDays / 365.0)} Y" : $"{durationDays} D";
            string whatToShow = contract.SecType == "CASH" ? "MIDPOINT" : "TRADES";
            clientSocket.reqHistoricalData(reqId, contract, end.ToString("yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), duration, barSize, whatToShow, 1, 1, false);
        }

        public void ReqPositions()
        {
            clientSocket.reqPositions();
        }

        public void ReqAllOpenOrders()
        {
            clientSocket.reqAllOpenOrders();
        }

        public void GetAccountInfo(int reqId)
        {
            clientSocket.reqAccountSummary(reqId, "All", "$LEDGER");
        }

        public void SubscribePnL(int reqId, string account)
        {
            clientSocket.reqPnL(reqId, account, "");
        }

        public void CancelPnL(int reqId)
        {
            clientSocket.cancelPnL(reqId);
        }

        public void CancelAccountInfoSubscription(int reqId)
        {
            clientSocket.cancelAccountSummary(reqId);
        }

        public void ReqContractDetails(Contract contract, int reqId)
        {
            clientSocket.reqContractDetails(reqId, contract);
        }

        /// <summary>
        /// Places a parent order and its children. The first order is the parent; every order
        /// gets the next valid order id and the children point to the parent's new id.
        /// </summary>
        public void PlaceBracketOrder(Contract contract, List<Order> orders)
        {
            lock (orderIdLock)
            {
                int parentId = nextOrderId;
                foreach (Order order in orders)
                {
                    order.OrderId = nextOrderId++;
                    if (order.OrderId != parentId)
                    {
                        order.ParentId = parentId;
                    }
                }
            }

            foreach (Order order in orders)
            {
                clientSocket.placeOrder(order.OrderId, contract, order);
            }
        }

        /// <summary>
        /// An order id of 0 places a new order with the next valid id; any other id modifies
        /// that order.
        /// </summary>
        public void PlaceOrder(Contract contract, Order order)
        {
            if (order.OrderId == 0)
            {
                lock (orderIdLock)
                {
                    order.OrderId = nextOrderId++;
                }
            }
            clientSocket.placeOrder(order.OrderId, contract, order);
        }

        public void CancelOrder(int orderId)
        {
            clientSocket.cancelOrder(orderId);
        }

        public void SubscribeRealTimeUpdates(int reqId, Contract contract)
        {
            clientSocket.reqMktData(reqId, contract, "", false, false, null);
        }

        public void UnsubscribeRealTimeUpdates(int reqId)
        {
            clientSocket.cancelMktData(reqId);
        }

        #endregion

        #region EWrapper

        public void error(int id, int errorCode, string errorMsg)
        {
            Error?.Invoke(id, errorCode, errorMsg);
        }

        public void nextValidId(int orderId)
        {
            lock (orderIdLock)
            {
                nextOrderId = orderId;
            }
        }

        public void position(string account, Contract contract, double pos, double avgCost)
        {
            Position?.Invoke(new PositionMessage(account, contract, pos, avgCost));
        }

        public void openOrder(int orderId, Contract contract, Order order, OrderState orderState)
        {
            OpenOrder?.Invoke(new OpenOrderMessage(orderId, contract, order, orderState));
        }

        public void openOrderEnd()
        {
            OpenOrderEnd?.Invoke();
        }

        public void accountSummary(int reqId, string account, string tag, string value, string currency)
        {
            AccountSummary?.Invoke(new AccountSummaryMessage(account, tag, value));
        }

        public void accountSummaryEnd(int reqId)
        {
            AccountSummaryEnd?.Invoke(new AccountSummaryEndMessage());
        }

        public void historicalData(int reqId, string date, double open, double high, double low, double close, long volume)
        {
            HistoricalData?.Invoke(new HistoricalDataMessage(reqId, date, open, high, low, close, volume));
        }

        public void historicalDataUpdate(int reqId, string date, double open, double high, double low, double close, long volume)
        {
            HistoricalDataUpdate?.Invoke(new HistoricalDataMessage(reqId, date, open, high, low, close, volume));
        }

        public void historicalDataEnd(int reqId, string start, string end)
        {
            HistoricalDataEnd?.Invoke(new HistoricalDataEndMessage(reqId));
        }

        public void tickPrice(int tickerId, int field, double price)
        {
            TickPrice?.Invoke(new TickPriceMessage(tickerId, field, price));
        }

        public void tickSize(int tickerId, int field, int size)
        {
            TickSize?.Invoke(new TickSizeMessage(tickerId, field, size));
        }

        public void tickGeneric(int tickerId, int field, double value)
        {
            TickGeneric?.Invoke(tickerId, field, value);
        }

        public void tickString(int tickerId, int field, string value)
        {
            TickString?.Invoke(tickerId, field, value);
        }

        public void contractDetails(int reqId, ContractDetails contractDetails)
        {
            ContractDetails?.Invoke(new ContractDetailsMessage(reqId, contractDetails));
        }

        public void contractDetailsEnd(int reqId)
        {
            ContractDetailsEnd?.Invoke(reqId);
        }

        #endregion
    }
}
