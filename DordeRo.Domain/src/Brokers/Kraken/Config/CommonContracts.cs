/*
 * Defines one crypto pair contract and its symbol constant; the getter builds a new Instrument per
 * read, using the short Initialize overload with no exchange, type or currency strings.
 */
using System.Globalization;
using System.Web;
using DordeRo.Domain.Brokers.UnifiedData;

namespace DordeRo.Domain.Brokers.Kraken.Config
{
    public static class CommonContracts
    {
        public static class Symbols
        {
            public const string XBT = "XXBTZEUR";
        }

        public static class Cryptos
        {
            public static Instrument XBT
            {
                get
                {
                    var instrument = new Instrument();
                    instrument.Initialize("XXBTZEUR", "XXBTZEUR", 1,
                                          decimal.Parse("0.01", CultureInfo.InvariantCulture), 2);
                    // Set after Initialize, adding a slash-separated name alongside the plain
                    // symbol.
                    instrument.InnerSymbol = "XBT/EUR";
                    return instrument;
                }
            }
        }
    }


}
