/*
 * Builds dataset URLs for the Quandl API, fetches them with GetRequest and turns the reply into
 * program data. One method passes a CSV of US Treasury daily yield rates to FileReader; the other
 * turns sunspot series into chart indicators. Both share APIRoot, the key parameter string and the
 * yyyy-MM-dd start and end date parameters.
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
        public static class Quandl
        {

            private const string APIKey = "YOUR_QUANDL_API_KEY";
            private const string APIRoot = "https://www.quandl.com/api/v3/datasets";
            /// <summary>
            /// This query string is joined to every request URL, ahead of the date range.
            /// </summary>
            private const string APIMandatoryParams = "api_key=YOUR_QUANDL_API_KEY";

            /// <summary>
            /// Requests APIRoot/USTREASURY/YIELD.csv with the key and date parameters and parses
            /// the reply with ReadYieldRatesCsv. A null reply gives null.
            /// </summary>
            internal static USTreasuryDailyYieldRates DailyTreasuryYieldRates(DateTime startDate, DateTime endDate, LogMessenger log)
            {
                string format = "yyyy-MM-dd";
                string reportType = "USTREASURY/YIELD.csv";
                string dateParams = string.Format("start_date={0}&end_date={1}", startDate.ToString(format), endDate.ToString(format));
                string url = string.Format("{0}/{1}?{2}&{3}", APIRoot, reportType, APIMandatoryParams, dateParams);
                var answer = GetRequest(log, url);
                if (answer != null)
                {
                    var yields = FileReader.APIQuandl.ReadYieldRatesCsv(answer);

                    return yields;
                }
                return null;
            }

            public static class Astro
            {
                /// <summary>
                /// Reads the sunspot dataset named by config, which is appended to SUNSPOTS_.
                /// Returns one indicator per row, sorted by date.
                /// </summary>
                public static List<TAIndicator> GetSunspots(string config, DateTime startDate, DateTime endDate, LogMessenger log)
                {
                    List<TAIndicator> res = new List<TAIndicator>();
                    string format = "yyyy-MM-dd";
                    string reportType = "SIDC/SUNSPOTS_" + config + ".json";
                    string dateParams = string.Format("start_date={0}&end_date={1}", startDate.ToString(format), endDate.ToString(format));
                    string url = string.Format("{0}/{1}?{2}&{3}", APIRoot, reportType, APIMandatoryParams, dateParams);
                    var answer = GetRequest(log, url);
                    // The if covers the whole try/catch, so a null reply skips parsing and falls
                    // through to sorting an empty list.
                    if (answer != null)
                        try
                        {
                            var properties = new PriceChartSettings();
                            JObject priceJson = JObject.Parse(answer);
                            var obj = Common.JSONSafeJToken(priceJson, "dataset");
                            var data = Common.JSONSafeJToken(obj, "data") as JArray;
                            // Each row is an array whose first cell is a yyyy-MM-dd date.
                            // ParseExact throws on any other form; the catch then logs the error
                            // and keeps the rows read so far.
                            foreach (JArray dividend in data)
                            {
                                DateTime t = DateTime.ParseExact(dividend[0].ToString(), format, null);
                                decimal close1, high1, low1;
                                // TryParse leaves 0 for a cell that is not a number, so such a row
                                // still yields an indicator, with value 0.
                                decimal.TryParse(dividend[1].ToString(), out close1);
                                decimal.TryParse(dividend[2].ToString(), out high1);
                                decimal.TryParse(dividend[3].ToString(), out low1);
                                // Values holds the row's third cell, then the date. The sort below
                                // casts Values[1] to DateTime, so that order must stay.
                                var indicator = new TAIndicator
                                {
                                    Type = Indicators.QuandlSunspots,
                                    ValueColors = new List<System.Windows.Media.Color> { properties.EMA50Color},
                                    Settings = new List<object> { config },
                                    Values = new List<object>() { high1, t },
                                    PaintLocation = IndicatorLocations.BelowChartNoRange
                                };
                                res.Add(indicator);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.AppendError(ex.ToString());
                        }
                    // Sorts ascending by date, whatever order the reply used.
                    var res2 = res.OrderBy(x => ((DateTime)x.Values[1])).ToList();
                    return res2;
                }

            }
        }
    }
}
