/*
 * Holds one page of Transaction entries as public fields, with a nextPage string.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;
using System.Collections.Generic;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class TransactionsResponse
    {
        public List<Transaction> transactions;
        public string nextPage;
    }
}
