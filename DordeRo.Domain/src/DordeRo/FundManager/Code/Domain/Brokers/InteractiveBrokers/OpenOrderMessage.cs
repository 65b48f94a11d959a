using IBApi;

namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// One open order as TWS reports it, with its contract and current state.
    /// </summary>
    public class OpenOrderMessage
    {
        public OpenOrderMessage(int orderId, Contract contract, Order order, OrderState orderState)
        {
            this.OrderId = orderId;
            this.Contract = contract;
            this.Order = order;
            this.OrderState = orderState;
        }

        public int OrderId { get; set; }
        public Contract Contract { get; set; }
        public Order Order { get; set; }
        public OrderState OrderState { get; set; }
    }
}
