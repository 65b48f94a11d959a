/*
 * Collects the outcome of placing an order: separate Transaction slots for the creation, fill,
 * cancellation, reissue and rejection of the order and of its stop-loss and take-profit orders,
 * plus the related transaction IDs and the last transaction ID.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    public class NewOrderResponse
    {
        
            public Transaction orderRejectTransaction { get; set; }
            public Transaction stopLossOrderTransaction { get; set; }
            public Transaction stopLossOrderCancelTransaction { get; set; }
            public Transaction takeProfitOrderTransaction { get; set; }
            public Transaction takeProfitOrderCancelTransaction { get; set; }
            public Transaction orderCreateTransaction { get; set; }
            public Transaction orderFillTransaction { get; set; }
            public Transaction orderCancelTransaction { get; set; }
            public Transaction orderReissueTransaction { get; set; }
            public Transaction orderReissueRejectTransaction { get; set; }
            public string[] relatedTransactionIDs { get; set; }
            public string lastTransactionID { get; set; }
        /// <summary>
        /// errorCode and errorMessage hold failure details; any Transaction slot that is never set
        /// keeps its default of null, so check each one before use.
        /// </summary>
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
    }
}
