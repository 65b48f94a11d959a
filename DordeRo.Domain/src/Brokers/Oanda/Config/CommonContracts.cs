/*
 * Defines one index contract and its symbol constant, which equals the symbol passed to
 * Initialize; each read builds a new Instrument through the short overload, with 100 and a 0.1
 * tick parsed under InvariantCulture.
 */
using System.Globalization;
using DordeRo.Domain.Brokers.UnifiedData;

namespace DordeRo.Domain.Brokers.Oanda.Config
{
    public static class CommonContracts
    {
        public static class Symbols
        {
            public const string SPX = "SPX500_USD";
        }

        public static class Indices
        {
            public static Instrument SPX
            {
                get
                {
                    var instrument = new Instrument();
                    instrument.Initialize("SPX500_USD", "S&P 500 Index", 100,
                                          decimal.Parse("0.1", CultureInfo.InvariantCulture), 1);
                    return instrument;
                }
            }
        }
    }
}
