/*
 * Talks to the Oanda REST service for instruments, candles and account data. Each request method
 * builds a URL under APIRoot, sends it with a bearer Authorization header through GetRequest, and
 * deserializes the JSON reply with JavaScriptSerializer into response types. Those are then mapped
 * to the program's Instrument, OHLCEntry and ExecutorAccount. The constructor takes the log from
 * the window manipulator and creates an empty DataRequests. Initialize must then supply the
 * account id that the instrument list and account info requests put in their paths. Instruments
 * are fetched lazily and cached, and a date-range candle request is turned into a bar-count
 * request capped at 5000.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {

        public partial class Oanda : BrokerAPI
        {
            internal SQLService Database { get; set; }
            public LogMessenger LogMessenger { get; set; }
            private IMainWindowManipulator windowManipulator { get; set; }
            /// <summary>
            /// Backing cache for Instruments, where null or empty means fetch again on the next
            /// read.
            /// </summary>
            private List<Instrument> instruments = null;
            private List<Instrument> Instruments
            {
                get
                {
                    // An empty list is fetched again on each read, so while offline the connection
                    // check runs on every access. GetInstruments returns null when AccountId is
                    // empty, which leaves the cache null and returns null to the caller.
                    if (instruments == null || !instruments.Any())
                    {
                        if (!Common.CheckForInternetConnection())
                        {
                            instruments = new List<Instrument>();
                        }
                        else
                        {
                            instruments = GetInstruments();
                        }
                    }
                    return instruments;
                }
            }
            private const string APIRoot = "https://api-fxtrade.oanda.com/v3";
            private string AccountId = "YOUR_ACCOUNT_ID";
            private const string APIKey = "NEED A LIVE TOKEN HERE";

            /// <summary>
            /// GetLog is called on the manipulator at once, so it must not be null.
            /// </summary>
            public Oanda(IMainWindowManipulator windowManipulator)
            {
                this.windowManipulator = windowManipulator;
                this.LogMessenger = this.windowManipulator.GetLog();
                this.Random = new Random();
                this.DataRequests = new ConcurrentDictionary<string, Brokers.InteractiveBrokers.Config.HistoricalDataRequest>();
            }

            /// <summary>
            /// The first property must be the account id string; the second is the executor
            /// settings, which are not used. An optional third property is used as the database
            /// when it is an SQLService, and is left null otherwise.
            /// </summary>
            public override void Initialize(object[] properties)
            {
                // A null first property clears AccountId, which makes GetInstruments return null
                // and GetAccInfo return the account unchanged.
                string accountId = (string)properties[0];
                this.AccountId = accountId;
                if (properties.Length > 2)
                {
                    this.Database = properties[2] as SQLService;
                }
            }

            internal List<Brokers.Oanda.DataTypes.Account> GetAccounts()
            {
                string api = "accounts/";
                string requestUrl = $"{APIRoot}/{api}";
                WebHeaderCollection headers = new WebHeaderCollection()
                {
                    { "Authorization", $"Bearer {APIKey}" }
                };
                // The reply is read as a JSON array of accounts.
                string response = GetRequest(LogMessenger,requestUrl, headers);
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
                List<Brokers.Oanda.DataTypes.Account> accounts = serializer.Deserialize<List<Brokers.Oanda.DataTypes.Account>>(response);
                return accounts;
            }

            public override List<Instrument> GetInstruments()
            {
                // An empty AccountId returns null, not an empty list.
                if (!string.IsNullOrEmpty(AccountId))
                {
                    string api = $"accounts/{AccountId}/instruments";
                    string requestUrl = $"{APIRoot}/{api}";
                    WebHeaderCollection headers = new WebHeaderCollection()
                {
                    { "Authorization", $"Bearer {APIKey}" }
                };
                    // GetRequest is handed the log along with the URL and headers.
                    string response = GetRequest(LogMessenger, requestUrl, headers);
                    // A failed request (no token or account set up) lists no instruments.
                    if (response == null)
                    {
                        return new List<Instrument>();
                    }
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Brokers.Oanda.Responses.InstrumentsResponse instrumentsResponse = serializer.Deserialize<Brokers.Oanda.Responses.InstrumentsResponse>(response);
                    List<Instrument> instruments = new List<Instrument>();
                    // Each raw item is turned into an Instrument through Instrument.Initialize.
                    foreach (var item in instrumentsResponse.instruments)
                    {
                        Instrument instrument = new Instrument();
                        instrument.Initialize(item);
                        instruments.Add(instrument);
                    }
                    return instruments;
                }
                else
                {
                    return null;
                }
            }

            public override async Task<List<OHLCEntry>> GetCandles(Instrument instrument, Timeframes timeframe, DateTime from, DateTime? to)
            {
                // to must have a value here. The estimated bar count is rounded up and capped at
                // 5000, so a raw estimate of 7200 asks for the latest 5000 bars ending at to, and
                // the start of a long range is not returned.
                int barCount = (int)Math.Ceiling(Common.GetBarCountBetweenDates(timeframe, from, to.Value));
                if (barCount > 5000)
                {
                    barCount = 5000;
                }
                List<OHLCEntry> candles = await GetCandles(instrument, timeframe, barCount, to);
                // For W, M and Y the lower bound is moved back by one period before trimming, so a
                // bar dated up to one period before from is kept.
                switch (timeframe)
                {
                    case Timeframes.W:
                        from = from.AddDays(-7);
                        break;
                    case Timeframes.M:
                        from = from.AddMonths(-1);
                        break;
                    case Timeframes.Y:
                        from = from.AddYears(-1);
                        break;
                }
                // Bars outside the widened range are removed from the fetched list.
                candles.RemoveAll(x => x.Date < from || x.Date > to);
                return candles;
            }

            public override async Task<List<OHLCEntry>> GetCandles(Instrument instrument, Timeframes timeframe, int barCount, DateTime? to)
            {
                // When a past end date is given, the bars returned end at that date; otherwise the
                // service returns the most recent bars.
                string tf = TimeframeToBrokerTF(timeframe);
                string api = $"instruments/{instrument.Symbol}/candles";
                // price=B asks for bid prices, which is why the mapping below reads candle.bid.
                string parameters = $"granularity={tf}&count={barCount}&price=B";
                if (to.HasValue && to.Value.ToUniversalTime() < DateTime.UtcNow)
                {
                    DateTime end = to.Value.ToUniversalTime();
                    // The end time is formatted from UTC with the invariant culture, so the text
                    // does not depend on the machine's locale, and it is escaped for the query
                    // string.
                    parameters += "&to=" + Uri.EscapeDataString(end.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", System.Globalization.CultureInfo.InvariantCulture));
                }
                string requestUrl = $"{APIRoot}/{api}?{parameters}";
                WebHeaderCollection headers = new WebHeaderCollection()
                {
                    { "Authorization", $"Bearer {APIKey}" }
                };
                string response = GetRequest(LogMessenger, requestUrl, headers);
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
                Brokers.Oanda.Responses.CandlesResponse candlesResponse = serializer.Deserialize<Brokers.Oanda.Responses.CandlesResponse>(response);
                List<OHLCEntry> candles = new List<OHLCEntry>();
                foreach (var candle in candlesResponse.candles)
                {
                    DateTime candleDate = candle.time;
                    OHLCEntry entry = new OHLCEntry();
                    // Open, high, low and close come from the bid side, and volume from the candle
                    // itself.
                    entry.Initialize(candleDate, candle.bid.o, candle.bid.h, candle.bid.l, candle.bid.c, candle.volume);
                    candles.Add(entry);
                }
                return candles;
            }

            public override async Task<ExecutorAccount> GetAccInfo(ExecutorAccount account)
            {
                // With no AccountId, the account passed in is returned unchanged.
                if (!string.IsNullOrEmpty(AccountId))
                {
                    string api = $"accounts/{AccountId}";
                    string requestUrl = $"{APIRoot}/{api}";
                    WebHeaderCollection headers = new WebHeaderCollection()
                {
                    { "Authorization", $"Bearer {APIKey}" }
                };
                    string response = GetRequest(LogMessenger,requestUrl, headers);
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new JavaScriptSerializer();
                    Brokers.Oanda.Responses.AccountResponse accInfo = serializer.Deserialize<Brokers.Oanda.Responses.AccountResponse>(response);
                    // Balance is cast to decimal and unrealized profit to double to fit the
                    // ExecutorAccount fields, and the margin values are copied as they are.
                    account.AccId = AccountId;
                    account.Balance = (decimal)accInfo.account.balance;
                    account.Currency = accInfo.account.currency;
                    account.FloatingPL = (double)accInfo.account.unrealizedPl;
                    account.MarginAvailable = accInfo.account.marginAvailable;
                    account.MarginRate = accInfo.account.marginRate;
                    account.MarginUsed = accInfo.account.marginUsed;
                }
                return account;
            }
        }
    }
}
