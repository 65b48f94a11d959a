// Stand-in for the Interactive Brokers TWS API client library (IBApi, not served here): the client socket, its reader
// and signal. TWS / IB Gateway is a trading host program that cannot be had, so this socket never connects: eConnect
// reports the failed connection through EWrapper.error (code 502, as the library does) and leaves IsConnected false;
// requests made while not connected send nothing, and the reader has no messages to hand on.
using System.Collections.Generic;
using System.Threading;

namespace IBApi
{
    public interface EReaderSignal
    {
        void waitForSignal();
    }

    public class EReaderMonitorSignal : EReaderSignal
    {
        private readonly object monitor = new object();
        private bool open;

        public void waitForSignal()
        {
            lock (monitor)
            {
                while (!open)
                {
                    Monitor.Wait(monitor);
                }
                open = false;
            }
        }
    }

    public class EClientSocket
    {
        private readonly EWrapper wrapper;
        private bool connected;

        public EClientSocket(EWrapper wrapper, EReaderSignal signal)
        {
            this.wrapper = wrapper;
        }

        public void eConnect(string host, int port, int clientId)
        {
            connected = false;
            wrapper.error(-1, 502, $"Couldn't connect to TWS at {host}:{port} (client {clientId}). TWS / IB Gateway is not available.");
        }

        public bool IsConnected()
        {
            return connected;
        }

        public void reqHistoricalData(int tickerId, Contract contract, string endDateTime, string durationStr, string barSizeSetting, string whatToShow, int useRTH, int formatDate, bool keepUpToDate)
        {
        }

        public void reqPositions()
        {
        }

        public void reqAllOpenOrders()
        {
        }

        public void reqAccountSummary(int reqId, string group, string tags)
        {
        }

        public void cancelAccountSummary(int reqId)
        {
        }

        public void reqPnL(int reqId, string account, string modelCode)
        {
        }

        public void cancelPnL(int reqId)
        {
        }

        public void reqContractDetails(int reqId, Contract contract)
        {
        }

        public void placeOrder(int id, Contract contract, Order order)
        {
        }

        public void cancelOrder(int orderId)
        {
        }

        public void reqMktData(int tickerId, Contract contract, string genericTickList, bool snapshot, bool regulatorySnapshot, List<TagValue> mktDataOptions)
        {
        }

        public void cancelMktData(int tickerId)
        {
        }
    }

    public class EReader
    {
        public EReader(EClientSocket clientSocket, EReaderSignal signal)
        {
        }

        /// <summary>
        /// Starts reading from a connected socket; this socket never connects, so nothing is read.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Hands the messages read so far on to the wrapper; nothing is ever read here.
        /// </summary>
        public void processMsgs()
        {
        }
    }
}
