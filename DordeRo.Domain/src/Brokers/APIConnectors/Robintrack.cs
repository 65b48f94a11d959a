/*
 * Fetches the popularity history of one stock symbol from the Robintrack API and turns each point
 * into a RobinhoodPopularity indicator drawn below the chart. The indicators are sorted by time.
 * Errors are logged, and the method returns the points read before the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using Newtonsoft.Json.Linq;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        public class Robintrack
        {
            private const string BaseUrl = "http://robintrack.net/api/stocks/";

            public static List<TAIndicator> GetRobinhoodPopularity(string symbol, LogMessenger log)
            {
                List<TAIndicator> res = new List<TAIndicator>();
                // The symbol is placed into the path as given.
                string url = BaseUrl + symbol + "/popularity_history";
                var answer = GetRequest(log, url);
                if (answer != null)
                    try
                    {
                        // The reply is a JSON array of objects, each with timestamp and popularity
                        // fields.
                        JArray priceJson = JArray.Parse(answer);
                        foreach (JObject dividend in priceJson)
                        {
                            // DateTime.Parse uses the current culture. An unreadable timestamp
                            // throws, and the catch keeps the points read so far.
                            DateTime t = DateTime.Parse(dividend["timestamp"].ToString());
                            decimal popularity;
                            // A non-numeric popularity becomes 0.
                            decimal.TryParse(dividend["popularity"].ToString(), out popularity);
                            var indicator = new TAIndicator
                            {
                                Type = Indicators.RobinhoodPopularity,
                                ValueColors = new List<System.Windows.Media.Color> { new PriceChartSettings().EMA50Color },
                                Settings = new List<object> { symbol },
                                Values = new List<object>() { popularity, t },
                                PaintLocation = IndicatorLocations.BelowChartNoRange
                            };
                            res.Add(indicator);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.AppendError(ex.ToString());
                    }
                // This sort depends on Values[1] holding the DateTime.
                var res2 = res.OrderBy(x => ((DateTime)x.Values[1])).ToList();
                return res2;
            }
        }
    }
}
