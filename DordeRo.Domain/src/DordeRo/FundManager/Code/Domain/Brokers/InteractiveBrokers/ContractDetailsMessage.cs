/*
 * Holds one contract returned for a contract details request, pairing the request's id with the
 * IBApi details so a handler can match it to its request.
 */
using IBApi;

namespace DordeRo.FundManager.Code.Domain.Brokers.InteractiveBrokers
{
    /// <summary>
    /// One contract matching a contract details request.
    /// </summary>
    public class ContractDetailsMessage
    {
        public ContractDetailsMessage(int requestId, ContractDetails contractDetails)
        {
            this.RequestId = requestId;
            this.ContractDetails = contractDetails;
        }

        /// <summary>
        /// The id of the request this contract answers.
        /// </summary>
        public int RequestId { get; set; }
        public ContractDetails ContractDetails { get; set; }
    }
}
