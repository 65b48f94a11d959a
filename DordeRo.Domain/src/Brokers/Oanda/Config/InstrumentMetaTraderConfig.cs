/*
 * Supplies a fixed table of UnifiedData.InstrumentMetaTraderConfig records, one per instrument,
 * through a single static property that builds the whole list again on every read. Each record is
 * made from an underscore-joined instrument code, a readable name and four numbers. Only the first
 * of those numbers changes from row to row; the last three are 0.01, 100000.0 and 0.01 in every
 * entry. No state is kept between reads and no call order applies: a caller reads DataList
 * whenever it needs the table, and nothing here indexes, sorts or validates it.
 */
namespace DordeRo.Domain.Brokers.Oanda.Config
{
    using System.Collections.Generic;

    /// <summary>
    /// Declared static, so it cannot be instantiated and holds only the table accessor. Its simple
    /// name is the same as the record type it builds, so every reference to that type below is
    /// written UnifiedData.InstrumentMetaTraderConfig. Inside this class an unqualified
    /// InstrumentMetaTraderConfig binds to this static class itself, and calling new on it would
    /// not compile. Keep the qualifier when adding rows or when pasting rows in from code that sits
    /// outside this class.
    /// </summary>
    public static class InstrumentMetaTraderConfig
    {
        /// <summary>
        /// Read-only and with no backing field, so nothing is cached: every read allocates a new
        /// List and a new record for each row. A caller that adds, removes or changes entries in
        /// what it gets back changes only its own copy, and the next read returns the table exactly
        /// as written here. The price is repeated allocation of the full table, so code that needs
        /// it many times should read it once and keep the result. Rows come back in the order
        /// written, which is neither alphabetical nor grouped by kind, so finding one instrument
        /// means scanning by its code.
        /// </summary>
        public static List<UnifiedData.InstrumentMetaTraderConfig> DataList
        {
            // The getter does nothing but run the collection initializer below, so its result is
            // never null and never empty, and two reads give equal contents but different list
            // objects. No instrument code appears twice in the table, so a search by code matches
            // at most one row; adding a row whose code is already present would make such a search
            // depend on list order. New rows can go anywhere in the list, because nothing here
            // relies on their position.
            get
            {
                // The first numeric argument is the only value that varies, and it follows the
                // kind of instrument. Every currency pair, such as EUR_USD or TRY_JPY, has 100000.
                // Every gold row (XAU_*, including XAU_XAG) has 100, as do the indices, the bond
                // rows, BCO_USD, WTICO_USD, XPD_USD and XPT_USD. Every silver row (XAG_*) has
                // 5000, as do CORN_USD and WHEAT_USD. The rest are set one by one: XCU_USD and
                // NATGAS_USD 2500, SUGAR_USD 40000, SOYBN_USD 600. For a new instrument, copy this
                // value from a row of the same kind and keep the three trailing values as they
                // are.
                return new List<UnifiedData.InstrumentMetaTraderConfig>()
                {
                new UnifiedData.InstrumentMetaTraderConfig("BCO_USD", "Brent Crude Oil", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XCU_USD", "Copper", 2500, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("DE30_EUR", "Germany 30", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_ZAR", "EUR/ZAR", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NAS100_USD", "US Nas 100", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NL25_EUR", "Netherlands 25", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_GBP", "Silver/GBP", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_HUF", "EUR/HUF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_HKD", "Silver/HKD", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("SG30_SGD", "Singapore 30", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_NOK", "EUR/NOK", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_HKD", "Gold/HKD", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_HUF", "USD/HUF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_ZAR", "GBP/ZAR", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("SUGAR_USD", "Sugar", 40000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NZD_SGD", "NZD/SGD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CAD_JPY", "CAD/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_USD", "EUR/USD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_JPY", "EUR/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NZD_CHF", "NZD/CHF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_CAD", "USD/CAD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("AUD_CAD", "AUD/CAD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_CAD", "Gold/CAD", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NZD_USD", "NZD/USD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("HKD_JPY", "HKD/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_SGD", "Gold/SGD", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CHF_JPY", "CHF/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("UK100_GBP", "UK 100", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_AUD", "Gold/AUD", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CAD_CHF", "CAD/CHF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CAD_SGD", "CAD/SGD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_SGD", "EUR/SGD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_CAD", "Silver/CAD", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_CHF", "Gold/CHF", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("DE10YB_EUR", "Bund", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("WTICO_USD", "West Texas Oil", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_TRY", "EUR/TRY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_JPY", "USD/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CHF_HKD", "CHF/HKD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("AU200_AUD", "Australia 200", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("SGD_HKD", "SGD/HKD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_NZD", "Gold/NZD", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_HKD", "GBP/HKD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_CHF", "EUR/CHF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_SEK", "EUR/SEK", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_SGD", "USD/SGD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XPD_USD", "Palladium", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_PLN", "GBP/PLN", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_NZD", "EUR/NZD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XPT_USD", "Platinum", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NZD_JPY", "NZD/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_NZD", "Silver/NZD", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("AUD_USD", "AUD/USD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_JPY", "Silver/JPY", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USB10Y_USD", "US 10Y T-Note", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_PLN", "USD/PLN", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_AUD", "GBP/AUD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("IN50_USD", "India 50", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USB30Y_USD", "US T-Bond", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_USD", "GBP/USD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_MXN", "USD/MXN", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("JP225_USD", "Japan 225", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_CNH", "USD/CNH", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("TRY_JPY", "TRY/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_CHF", "GBP/CHF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_THB", "USD/THB", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("FR40_EUR", "France 40", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_DKK", "EUR/DKK", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("AUD_NZD", "AUD/NZD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_AUD", "EUR/AUD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_NZD", "GBP/NZD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("SGD_JPY", "SGD/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_PLN", "EUR/PLN", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_EUR", "Gold/EUR", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_NOK", "USD/NOK", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_CHF", "Silver/CHF", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EU50_EUR", "Europe 50", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("SPX500_USD", "US SPX 500", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_XAG", "Gold/Silver", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_USD", "Silver", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("AUD_HKD", "AUD/HKD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_DKK", "USD/DKK", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("SOYBN_USD", "Soybeans", 600, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NZD_HKD", "NZD/HKD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_CZK", "USD/CZK", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_EUR", "Silver/EUR", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("UK10YB_GBP", "UK 10Y Gilt", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_HKD", "EUR/HKD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_CHF", "USD/CHF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_HKD", "USD/HKD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("US30_USD", "US Wall St 30", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("SGD_CHF", "SGD/CHF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NZD_CAD", "NZD/CAD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_JPY", "Gold/JPY", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("AUD_SGD", "AUD/SGD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_CZK", "EUR/CZK", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("TWIX_USD", "Taiwan Index", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_AUD", "Silver/AUD", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CN50_USD", "China A50", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("AUD_JPY", "AUD/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_INR", "USD/INR", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CAD_HKD", "CAD/HKD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("NATGAS_USD", "Natural Gas", 2500, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_ZAR", "USD/ZAR", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USB05Y_USD", "US 5Y T-Note", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_JPY", "GBP/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("ZAR_JPY", "ZAR/JPY", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_GBP", "Gold/GBP", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_CAD", "GBP/CAD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_SAR", "USD/SAR", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("HK33_HKD", "Hong Kong 33", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_CAD", "EUR/CAD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CORN_USD", "Corn", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("GBP_SGD", "GBP/SGD", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USD_SEK", "USD/SEK", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("USB02Y_USD", "US 2Y T-Note", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAU_USD", "Gold", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("US2000_USD", "US Russ 2000", 100, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("CHF_ZAR", "CHF/ZAR", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("EUR_GBP", "EUR/GBP", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("XAG_SGD", "Silver/SGD", 5000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("AUD_CHF", "AUD/CHF", 100000, 0.01, 100000.0, 0.01),
                new UnifiedData.InstrumentMetaTraderConfig("WHEAT_USD", "Wheat", 5000, 0.01, 100000.0, 0.01)
                };
            }
        }
    }
}
