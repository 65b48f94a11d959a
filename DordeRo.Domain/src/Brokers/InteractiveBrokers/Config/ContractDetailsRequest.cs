/*
 * Tracks one contract-details request: the contract it started from, its numeric id, a list that
 * collects returned contracts, and a completion flag that starts false.
 */
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.InteractiveBrokers.Config
{
    public class ContractDetailsRequest
    {
        public IBApi.Contract InitialContract { get; set; }
        public bool ReceivalFinished { get; set; }
        public List<IBApi.Contract> Contracts { get; set; }
        public int ReqId { get; set; }
        public ContractDetailsRequest(IBApi.Contract contract, int id)
        {
            InitialContract = contract;
            Contracts = new List<IBApi.Contract>();
            ReqId = id;
        }
    }
}
