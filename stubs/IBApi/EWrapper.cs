// Stand-in for the Interactive Brokers TWS API client library (IBApi, not served here): the callback interface
// through which the client socket hands on what TWS sends, with the callbacks DordeRo's IBClient takes.
namespace IBApi
{
    public interface EWrapper
    {
        void error(int id, int errorCode, string errorMsg);
        void nextValidId(int orderId);
        void position(string account, Contract contract, double pos, double avgCost);
        void openOrder(int orderId, Contract contract, Order order, OrderState orderState);
        void openOrderEnd();
        void accountSummary(int reqId, string account, string tag, string value, string currency);
        void accountSummaryEnd(int reqId);
        void historicalData(int reqId, string date, double open, double high, double low, double close, long volume);
        void historicalDataUpdate(int reqId, string date, double open, double high, double low, double close, long volume);
        void historicalDataEnd(int reqId, string start, string end);
        void tickPrice(int tickerId, int field, double price);
        void tickSize(int tickerId, int field, int size);
        void tickGeneric(int tickerId, int field, double value);
        void tickString(int tickerId, int field, string value);
        void contractDetails(int reqId, ContractDetails contractDetails);
        void contractDetailsEnd(int reqId);
    }
}
