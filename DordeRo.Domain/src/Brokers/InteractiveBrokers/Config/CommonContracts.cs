/*
 * Supplies ready-made contract definitions grouped by asset class, plus symbol string constants.
 * Every property builds a new Instrument on each read and fills it through one of several
 * Initialize overloads. The overload is chosen by the arguments passed: the futures pass an extra
 * 1m and five trailing integers, and the ETF adds a trailing string.
 */
using System.Globalization;
using DordeRo.Domain.Brokers.UnifiedData;
using Newtonsoft.Json;

namespace DordeRo.Domain.Brokers.InteractiveBrokers.Config
{
    public static class CommonContracts
    {
        public static class Symbols
        {
            /// <summary>
            /// These strings equal the first argument passed in the matching Indices properties.
            /// </summary>
            public const string VIX = "VIX";
            public const string SPX = "SPX";
            public const string NQ = "NQ";
        }

        public static class Indices
        {
            public static Instrument VIX
            {
                get
                {
                    // A fresh object per read means changes a caller makes never reach later
                    // reads, and two reads never return the same reference.
                    var instrument = new Instrument();
                    instrument.Initialize("VIX", "CBOE Volatility Index (VIX@)", 1,
                                          decimal.Parse("0.01", CultureInfo.InvariantCulture), 2,
                                          "CBOE", "IND", "USD");
                    return instrument;
                }
            }
            public static Instrument SPX
            {
                get
                {
                    var instrument = new Instrument();
                    instrument.Initialize("SPX", "S&P 500 Index", 1,
                                          decimal.Parse("0.01", CultureInfo.InvariantCulture), 2,
                                          "CBOE", "IND", "USD");
                    return instrument;
                }
            }
            public static Instrument NQ
            {
                get
                {
                    var instrument = new Instrument();
                    instrument.Initialize("NQ", "NQ 100 Index", 1,
                                          decimal.Parse("0.01", CultureInfo.InvariantCulture), 2,
                                          "CBOE", "IND", "USD");
                    return instrument;
                }
            }

        }

        public static class ContinuosFutures
        {
            public static Instrument EMiniFutures
            {
                get
                {
                    var instrument = new Instrument();
                    // Same arguments as CurrentMonthFutures.EMiniFutures except for the CONTFUT
                    // type string and the absent second symbol string.
                    instrument.Initialize("ES", "SP 500 E-Mini Futures", 1,
                                          decimal.Parse("0.25", CultureInfo.InvariantCulture), 1m, 2,
                                          "GLOBEX", "CONTFUT", "USD", 50, 3, 0, 1, 1);
                    return instrument;
                }
            }
        }

        public static class CurrentMonthFutures
        {
            public static Instrument EMiniFutures
            {
                get
                {
                    var instrument = new Instrument();
                    // A second string argument before the description selects the longer overload;
                    // its value is fixed, so this property returns the same contract on every
                    // read.
                    instrument.Initialize("ES", "ESU8", "ESU8 SP 500 E-Mini Futures", 1,
                                          decimal.Parse("0.25", CultureInfo.InvariantCulture), 1m, 2,
                                          "GLOBEX", "FUT", "USD", 50, 3, 0, 1, 1);
                    return instrument;
                }
            }
        }

        public static class Currencies
        {
            public static Instrument EURUSD
            {
                get
                {
                    var instrument = new Instrument();
                    // The tick string has five decimal places, matching the 5 passed after it;
                    // CADJPY uses the same values and differs only in symbol, name and final
                    // currency string.
                    instrument.Initialize("EUR", "EurUsd", 100000,
                                          decimal.Parse("0.00001", CultureInfo.InvariantCulture), 5,
                                          "IDEALPRO", "CASH", "USD");
                    return instrument;
                }
            }
            public static Instrument CADJPY
            {
                get
                {
                    var instrument = new Instrument();
                    instrument.Initialize("CAD", "CadJpy", 100000,
                                          decimal.Parse("0.00001", CultureInfo.InvariantCulture), 5,
                                          "IDEALPRO", "CASH", "JPY");
                    return instrument;
                }
            }
        }

        public static class ETFs
        {
            public static Instrument SPY
            {
                get
                {
                    var instrument = new Instrument();
                    // The trailing "TRADES" argument selects an overload that no other property
                    // here uses.
                    instrument.Initialize("SPY", "SPDR S&P 500 ETF TRUST", 1,
                                          decimal.Parse("0.01", CultureInfo.InvariantCulture), 2,
                                          "ARCA", "STK", "USD", "TRADES");
                    return instrument;
                }
            }
        }

        public static class Options
        {
            public static Instrument SPY
            {
                get
                {
                    var instrument = new Instrument();
                    // Same symbol as ETFs.SPY; only the description, exchange and OPT type string
                    // tell the two apart.
                    instrument.Initialize("SPY", "SPY Opt", 1,
                                          decimal.Parse("0.01", CultureInfo.InvariantCulture), 2,
                                          "CBOE", "OPT", "USD");
                    return instrument;
                }
            }
        }

    }


}
