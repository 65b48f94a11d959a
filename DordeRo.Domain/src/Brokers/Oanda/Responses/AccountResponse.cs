/*
 * Wraps an AccountDetails object with the last transaction ID as an int.
 */
using DordeRo.Domain.Brokers.Oanda.DataTypes;

namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class AccountResponse
    {
        public AccountDetails account { get; set; }
        public int lastTransactionId { get; set; }
    }
}
