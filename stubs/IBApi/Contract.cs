// Stand-in for the Interactive Brokers TWS API client library (IBApi, not served here): the contract, order and
// state types DordeRo fills and reads. Plain data holders, as in the library.
using System.Collections.Generic;

namespace IBApi
{
    public class Contract
    {
        public string Symbol { get; set; }
        public string SecType { get; set; }
        public string Currency { get; set; }
        public string Exchange { get; set; }
        public string PrimaryExch { get; set; }
        public string LocalSymbol { get; set; }
        public string Right { get; set; }
        public string LastTradeDateOrContractMonth { get; set; }
        public string Multiplier { get; set; }
        public double Strike { get; set; }
    }

    public class Order
    {
        public int OrderId { get; set; }
        public int ParentId { get; set; }
        public int OcaType { get; set; }
        public string Action { get; set; }
        public string OrderType { get; set; }
        public string AlgoStrategy { get; set; }
        public string Account { get; set; }
        public string Tif { get; set; }
        public string OcaGroup { get; set; }
        public double TotalQuantity { get; set; }
        public double LmtPrice { get; set; }
        public double AuxPrice { get; set; }
        public List<TagValue> AlgoParams { get; set; }
        // An order is sent on at once unless the caller holds it back (bracket orders).
        public bool Transmit { get; set; } = true;
    }

    public class OrderState
    {
        public string Status { get; set; }
    }

    public class ContractDetails
    {
        public Contract Summary { get; set; }
        public string LongName { get; set; }
    }

    public class TagValue
    {
        public TagValue(string tag, string value)
        {
        }
    }
}
