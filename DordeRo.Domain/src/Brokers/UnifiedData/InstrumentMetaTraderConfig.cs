/*
 * Stores a symbol's display name, contract size and its minimum, maximum and step trade volumes,
 * all set once through the constructor.
 */
using DordeRo.Domain.Data;

namespace DordeRo.Domain.Brokers.UnifiedData
{
    public class InstrumentMetaTraderConfig
    {
        public string Symbol { get; set; }
        public string DisplayName { get; set; }

        public int ContractSize { get; set; }
        public double MinTradeVolume { get; set; }
        public double MaxTradeVolume { get; set; }
        public double StepTradeVolume { get; set; }

        /// <summary>
        /// Assigns the arguments as given with no range checks, so a step of 0.01 with minimum 0.01
        /// and maximum 100 is stored unchanged.
        /// </summary>
        public InstrumentMetaTraderConfig(string symbol, string displayName,int contractSize, double minTradeVolume, double maxTradeVolume, double stepTradeVolume)
        {
            this.Symbol = symbol;
            this.DisplayName = displayName;
            ContractSize = contractSize;
            MinTradeVolume = minTradeVolume;
            MaxTradeVolume = maxTradeVolume;
            StepTradeVolume = stepTradeVolume;
            
        }
    }
}
