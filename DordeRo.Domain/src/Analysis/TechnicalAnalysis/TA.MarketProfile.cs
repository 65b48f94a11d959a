/*
 * Adds box-based market-profile indicators to each bar of an OHLC list and fetches breadth values
 * from a remote service. TASBoxesNew converts the bars to the JalraRix format, gets boxes back and
 * stores each box's Top, PoC and Bot on its bar as a TASBoxes indicator. TASTrendArrow and
 * TASBoxesTrend read those stored boxes back through TA.GetIndicator, so TASBoxesNew must run on
 * the same list before them. TASBreadthFromServers logs in, downloads rows keyed by date and
 * attaches them to bars with matching dates. It shares the static retries and detailsReceived
 * fields with GetResponse, and resets both before each request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using WebSocket4Net;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        public static partial class TASMarketProfile
        {
            /// <summary>
            /// Turns the bars into JalraRix OHLC entries, gets boxes from DRANOVANBoxes.Calculate
            /// and adds one TASBoxes indicator per bar. If Calculate returns null, no bar gets an
            /// indicator.
            /// </summary>
            public static void TASBoxesNew(OHLCDataList data)
            {
                //Clone to JalraRix V2 data format
                List<JalraRix.Data.OHLCEntry> ohlcV2 = new List<JalraRix.Data.OHLCEntry>();
                foreach (OHLCEntry bar in data.Data)
                {
                    // Volume is cast to double because the JalraRix entry takes a double. The
                    // other fields pass through unchanged and keep the bar order.
                    JalraRix.Data.OHLCEntry newBar = new JalraRix.Data.OHLCEntry(bar.Date, bar.Open, bar.High, bar.Low, bar.Close, (double)bar.Volume);
                    ohlcV2.Add(newBar);
                }

                List<JalraRix.Data.DRANOVANBox> taBoxes = JalraRix.DRANOVANBoxes.Calculate(ohlcV2);

                PriceChartSettings priceSettings = new PriceChartSettings();
                if (taBoxes != null)
                {
                    // The loop reads taBoxes at the same index as data.Data, so the i-th box is
                    // treated as the box for the i-th bar.
                    for (int i = 0; i < data.Data.Count; i++)
                    {
                        JalraRix.Data.DRANOVANBox tasBox = taBoxes[i];
                        // Values are rounded to two decimals and stored in the order Top, PoC,
                        // Bot. ValueColors follows that same order, using the defaults of a new
                        // PriceChartSettings.
                        TAIndicator taBoxTAS = new TAIndicator
                        {
                            Type = Indicators.TASBoxes,
                            Settings = new List<object> { },
                            Values = new List<object>() { Math.Round(tasBox.Top, 2), Math.Round(tasBox.PoC, 2), Math.Round(tasBox.Bot, 2) },
                            ValueColors = new List<System.Windows.Media.Color>() { priceSettings.TASBoxTopColor, priceSettings.TASBoxPoCColor, priceSettings.TASBoxBotColor },
                            PaintLocation = IndicatorLocations.MainChartNoRisers
                        };
                        data.Data[i].AddIndicator(taBoxTAS);
                    }
                }
            }

            /// <summary>
            /// Runs a trend state machine over the stored TASBoxes values and adds a TASTrend
            /// indicator holding {direction, trendPoint} to every bar. Direction is 1 for up, -1
            /// for down and 0 for Flat or Indeterminate. trendPoint is the box edge where the
            /// current trend was confirmed.
            /// </summary>
            public static void TASTrendArrow(OHLCDataList data)
            {
                // trend and trendPoint carry over from bar to bar. A bar with no box keeps the
                // previous bar's state but still gets an indicator.
                TrendTypes trend = TrendTypes.Indeterminate;
                TrendTypes trendPrev = TrendTypes.Indeterminate;
                double trendPoint = 0;

                foreach (OHLCEntry bar in data.Data)
                {
                    IndicatorTASBox ibox = IndicatorTASBox.Parse(TA.GetIndicator(data, bar.BarIndex, Indicators.TASBoxes));
                    double boxSize = ibox != null ? ibox.Top - ibox.Bot : 0;
                    // A breakout must pass a box edge by 4% of the box height. For Top 110 and Bot
                    // 100 the height is 10, confirmSize is 0.4, and an upside break needs a close
                    // above 110.4.
                    double confirmSize = boxSize * 0.04;
                    if (ibox != null)
                    {
                        //determine current trend
                        switch (trendPrev)
                        {
                            // The first trend needs a bar that opens strictly inside the box and
                            // closes beyond an edge by confirmSize. The broken edge becomes
                            // trendPoint.
                            case TrendTypes.Indeterminate:
                                if (bar.Open > ibox.Bot && bar.Open < ibox.Top)
                                {
                                    if (bar.Close > ibox.Top + confirmSize)
                                    {
                                        trend = TrendTypes.Uptrend;
                                        trendPoint = ibox.Top;
                                    }
                                    if (bar.Close < ibox.Bot - confirmSize)
                                    {
                                        trend = TrendTypes.Downtrend;
                                        trendPoint = ibox.Bot;
                                    }
                                }
                                break;
                            // From Flat, a close past the last trendPoint and past the current box
                            // edge by confirmSize starts a new trend in that direction.
                            case TrendTypes.Flat:
                                if (bar.Close < trendPoint && bar.Close < ibox.Bot - confirmSize)
                                {
                                    trend = TrendTypes.Downtrend;
                                    trendPoint = ibox.Bot;
                                }
                                if (bar.Close > trendPoint && bar.Close > ibox.Top + confirmSize)
                                {
                                    trend = TrendTypes.Uptrend;
                                    trendPoint = ibox.Top;
                                }
                                break;
                            // When an uptrend's close falls below trendPoint, an open inside the
                            // box's inner band (shrunk by confirmSize on each side) gives Flat. A
                            // close below Bot minus confirmSize gives Downtrend, and because that
                            // check runs second it wins over Flat on the same bar.
                            case TrendTypes.Uptrend:
                                if (bar.Close < trendPoint)
                                {
                                    if (bar.Open > ibox.Bot + confirmSize && bar.Open < ibox.Top - confirmSize)
                                    {
                                        trend = TrendTypes.Flat;
                                    }
                                    if (bar.Close < ibox.Bot - confirmSize)
                                    {
                                        trend = TrendTypes.Downtrend;
                                        trendPoint = ibox.Bot;
                                    }
                                }
                                // While price stays above trendPoint, a new confirmed close above
                                // the current Top keeps the uptrend and moves trendPoint up to
                                // that Top.
                                if (bar.Close > trendPoint)
                                {
                                    if (bar.Close > ibox.Top + confirmSize)
                                    {
                                        trend = TrendTypes.Uptrend;
                                        trendPoint = ibox.Top;
                                    }
                                }
                                break;
                            // Mirrors the uptrend case: a close above trendPoint can give Flat
                            // (open in the inner band) or Uptrend (close above Top plus
                            // confirmSize).
                            case TrendTypes.Downtrend:
                                if (bar.Close > trendPoint)
                                {
                                    if (bar.Open > ibox.Bot + confirmSize && bar.Open < ibox.Top - confirmSize)
                                    {
                                        trend = TrendTypes.Flat;
                                    }
                                    if (bar.Close > ibox.Top + confirmSize)
                                    {
                                        trend = TrendTypes.Uptrend;
                                        trendPoint = ibox.Top;
                                    }
                                }
                                if (bar.Close < trendPoint)
                                {
                                    if (bar.Close < ibox.Top - confirmSize)
                                    {
                                        trend = TrendTypes.Downtrend;
                                        trendPoint = ibox.Bot;
                                    }
                                }
                                break;
                        }
                    }
                    // The chosen state becomes the input to the switch on the next bar.
                    trendPrev = trend;

                    int taTrend = trend == TrendTypes.Uptrend ? 1 : (trend == TrendTypes.Downtrend ? -1 : 0);
                    TAIndicator taBoxTAS = new TAIndicator
                    {
                        Type = Indicators.TASTrend,
                        Settings = new List<object> { },
                        Values = new List<object>() { taTrend, trendPoint },
                        PaintLocation = IndicatorLocations.MainChart
                    };
                    bar.AddIndicator(taBoxTAS);
                }
            }

            /// <summary>
            /// Live variant: each bar is judged against its own box.
            /// </summary>
            public static void TASBoxesTrendLive(OHLCDataList data)
            {
                TASBoxesTrend(data, true);
            }

            /// <summary>
            /// Locked-in variant: each bar is judged against the previous bar's box, so a box that
            /// is still forming on the current bar cannot change the signal.
            /// </summary>
            public static void TASBoxesTrendLockedIn(OHLCDataList data)
            {
                TASBoxesTrend(data, false);
            }

            /// <summary>
            /// Classifies the trend by comparing each box with the previous one, then applies
            /// price-based overrides. It adds a TASBoxTrend indicator with value 1, -1 or 0 per
            /// bar, and stores isLive in Settings so the two variants stay apart.
            /// </summary>
            public static void TASBoxesTrend(OHLCDataList data, bool isLive)
            {
                TrendTypes trend = TrendTypes.Indeterminate;
                TrendTypes trendPrev = TrendTypes.Indeterminate;
                // trendPrevPrev holds the trend that was in force before the latest change of
                // trend. boxPrevPrev holds the box that was current before the latest change of
                // box.
                TrendTypes trendPrevPrev = TrendTypes.Indeterminate;
                IndicatorTASBox boxPrev = null;
                IndicatorTASBox boxPrevPrev = null;
                foreach (OHLCEntry bar in data.Data)
                {
                    int barIndex = bar.BarIndex;
                    // With isLive false, bar n reads the box stored on bar n-1. Bar 0 has no
                    // earlier bar and reads its own box.
                    if (!isLive && barIndex > 0)
                    {
                        barIndex--;
                    }
                    IndicatorTASBox ibox = IndicatorTASBox.Parse(TA.GetIndicator(data, barIndex, Indicators.TASBoxes));
                    if (ibox != null)
                    {
                        //determine current trend
                        if (boxPrev != null)
                        {
                            // compare to previous box
                            if (ibox.Top != boxPrev.Top || ibox.Bot != boxPrev.Bot || ibox.PoC != boxPrev.PoC)
                            {
                                // A box counts as new when Top, Bot or PoC differs from the
                                // previous bar's box. The box it replaces is kept for the later
                                // reversal checks.
                                boxPrevPrev = boxPrev;
                                // Top and Bot both higher gives Uptrend, both lower gives
                                // Downtrend, anything else gives Flat. For example, a box of
                                // 100–110 followed by 102–112 is an Uptrend.
                                if (ibox.Top > boxPrev.Top && ibox.Bot > boxPrev.Bot)
                                {
                                    trend = TrendTypes.Uptrend;
                                }
                                else if (ibox.Top < boxPrev.Top && ibox.Bot < boxPrev.Bot)
                                {
                                    trend = TrendTypes.Downtrend;
                                }
                                else
                                {
                                    trend = TrendTypes.Flat;
                                }
                            }
                            else
                            {
                                // The box is unchanged, so the previous trend carries forward
                                // before the price checks below.
                                trend = trendPrev;
                            }

                            // uptrend/downtrend check
                            if (trend == TrendTypes.Downtrend && bar.Close > ibox.Top)
                            {
                                trend = TrendTypes.Uptrend;
                            }
                            if (trend == TrendTypes.Uptrend && bar.Close < ibox.Bot)
                            {
                                trend = TrendTypes.Downtrend;
                            }

                            // fix for flats if trend was prev prev up to down
                            if (trendPrevPrev != TrendTypes.Indeterminate)
                            {
                                if (trend == TrendTypes.Flat && bar.Close > ibox.Top && trendPrevPrev == TrendTypes.Uptrend)
                                {
                                    trend = TrendTypes.Uptrend;
                                }
                                if (trend == TrendTypes.Flat && bar.Close < ibox.Bot && trendPrevPrev == TrendTypes.Downtrend)
                                {
                                    trend = TrendTypes.Downtrend;
                                }
                            }

                            // second major down trends with new up trend (down,flat), up trend to down (up, flat)
                            if (boxPrevPrev != null)
                            {
                                if (trend == TrendTypes.Downtrend && bar.Close > ibox.Bot &&
                                    boxPrevPrev.Top < ibox.Top && boxPrevPrev.Bot < ibox.Bot)
                                {
                                    trend = TrendTypes.Uptrend;
                                }
                                if (trend == TrendTypes.Uptrend && bar.Close < ibox.Top &&
                                    boxPrevPrev.Top > ibox.Top && boxPrevPrev.Bot > ibox.Bot)
                                {
                                    trend = TrendTypes.Downtrend;
                                }
                            }
                        }
                        else
                        {
                            // This is the first box after the start or after a bar with no box, so
                            // there is nothing to compare it with.
                            trend = TrendTypes.Indeterminate;
                        }
                    }
                    // trendPrevPrev is updated only when the trend actually changes, so it keeps
                    // the state from before the most recent change.
                    if (trendPrev != trend)
                    {
                        trendPrevPrev = trendPrev;
                    }
                    // If this bar had no box, boxPrev becomes null, and the next box found starts
                    // again as Indeterminate.
                    boxPrev = ibox;
                    trendPrev = trend;

                    //add to bar
                    int intTrend = trend == TrendTypes.Uptrend ? 1 : (trend == TrendTypes.Downtrend ? -1 : 0);
                    TAIndicator taBoxTrend = new TAIndicator
                    {
                        Type = Indicators.TASBoxTrend,
                        Settings = new List<object> { isLive },
                        Values = new List<object>() { intTrend },
                        PaintLocation = IndicatorLocations.MainChartUpDownArrows
                    };
                    bar.AddIndicator(taBoxTrend);
                }
            }

            /// <summary>
            /// Logs in, downloads breadth rows for the given market and the list's timeframe, and
            /// attaches one TASBreadth indicator per bar. The indicator holds {C, TF, TO, date},
            /// and bars without a matching row get zeros. If the login fails, or the timeframe is
            /// not W, D, h4 or h1, no indicator is added.
            /// </summary>
            public static void TASBreadthFromServers(OHLCDataList data, MarketIndex marketIndex)
            {
                CookieContainer cookieContainer = new CookieContainer();
                string urlAPIGetData = "https://tasprofilescanner.com/api/v2.1/esignal.php?t={0}&user_id={1}&token={2}&source=tasprofilescannerplus";
                string urlAPILogin = "https://tasprofilescanner.com/api/v2.1/auth.php?username={0}&password={1}&source=tasprofilescannerplus&return=str";
                string username = "user@mail.example";
                string password = "<password>";
                string urlLogin = string.Format(urlAPILogin, username, password);
                // The retry counter and flag are shared with GetResponse, so they are cleared
                // before each request.
                retries = 0;
                detailsReceived = false;
                string responseLogin = GetResponse(data.Log, urlLogin, cookieContainer, "POST");
                if (responseLogin != "failed" && !responseLogin.Contains("Connection failed: Too many connections"))
                {
                    // A successful login reply is pipe-separated: field 0 must be "authenticated",
                    // field 3 is used as the user id and field 4 as the token.
                    string[] splitLogin = responseLogin.Split('|');
                    if (splitLogin[0] == "authenticated")
                    {
                        string userId = splitLogin[3];
                        string token = splitLogin[4];

                        string weekly = string.Empty;
                        // The market only changes the table name. NQ100 inserts "4", and SP500
                        // leaves it empty.
                        switch (marketIndex)
                        {
                            case MarketIndex.SP500:
                                break;
                            case MarketIndex.NQ100:
                                weekly = "4";
                                break;
                        }

                        string timeframe = string.Empty;
                        switch (data.Timeframe)
                        {
                            case Timeframes.W:
                                timeframe = "weekly";
                                break;
                            case Timeframes.D:
                                timeframe = "daily";
                                break;
                            case Timeframes.h4:
                                timeframe = "240";
                                break;
                            case Timeframes.h1:
                                timeframe = "60";
                                break;
                        }
                        if (string.IsNullOrEmpty(timeframe))
                        {
                            return;
                        }

                        // These extra query parameters, including the bar count, are appended
                        // after the token so they follow the last placeholder in the URL.
                        string strLength = string.Format("&ob=date&o=DESC&l={0}", data.Data.Count);
                        // For example, NQ100 with daily bars gives "metrics4_history_daily", and
                        // SP500 with h1 bars gives "metrics_history_60".
                        string marketname = string.Format("metrics{0}_history_{1}", weekly, timeframe);
                        string urlData = string.Format(urlAPIGetData, marketname, userId, token + strLength);
                        retries = 0;
                        detailsReceived = false;
                        string responseData = GetResponse(data.Log, urlData, cookieContainer, "GET");

                        List<TAIndicator> allIndicators = new List<TAIndicator>();
                        if (responseData != "failed")
                        {
                            // Each non-empty line is one row. Its trailing ';' is trimmed off and
                            // its fields are separated by "||".
                            string[] splitCleanedResponse = responseData.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            
                            for (int i = 0; i < splitCleanedResponse.Length; i++)
                            {
                                string line = splitCleanedResponse[i];
                                // Intraday rows are laid out as index, date, time, C, TF, TO.
                                // Weekly and daily rows have no time field, so each value sits one
                                // position earlier.
                                string[] barString = line.TrimEnd(';').Split(new string[] { "||" }, StringSplitOptions.None);

                                int barIndex = Int32.Parse(barString[0]);

                                //convert to local time
                                DateTime dateRef = DateTime.MinValue;
                                double valC = 0;
                                double valTF = 0;
                                double valTO = 0;
                                // If any field fails to parse, the values read before it are kept
                                // and the rest stay at 0 and DateTime.MinValue. The row is still
                                // added.
                                try
                                {
                                    //time included
                                    if (timeframe == "240" || timeframe == "60")
                                    {
                                        // The date and time come as separate fields and are
                                        // combined into one DateTime.
                                        dateRef = DateTime.Parse(barString[1]);
                                        DateTime time = DateTime.Parse(barString[2]);
                                        if (time.Second != 12)
                                        {//workaround for bug on some dates where time starts at 00:19
                                            dateRef = dateRef.Date + time.TimeOfDay;
                                        }

                                        //since convering from string to double and losing precision, we need to round
                                        valC = Math.Round(double.Parse(barString[3], NumberStyles.Any,
                                            CultureInfo.InvariantCulture),2);
                                        valTF = Math.Round(double.Parse(barString[4], NumberStyles.Any,
                                            CultureInfo.InvariantCulture),2);
                                        valTO = Math.Round(double.Parse(barString[5], NumberStyles.Any,
                                            CultureInfo.InvariantCulture),2);
                                    }
                                    else
                                    {
                                        dateRef = DateTime.Parse(barString[1]);
                                        valC = Math.Round(double.Parse(barString[2], NumberStyles.Any,
                                            CultureInfo.InvariantCulture),2);
                                        valTF = Math.Round(double.Parse(barString[3], NumberStyles.Any,
                                            CultureInfo.InvariantCulture),2);
                                        valTO = Math.Round(double.Parse(barString[4], NumberStyles.Any,
                                            CultureInfo.InvariantCulture),2);
                                    }
                                }
                                catch (Exception err) { }

                                TAIndicator indicator = new TAIndicator
                                {
                                    Type = Indicators.TASBreadth,
                                    Settings = new List<object>() { marketIndex},
                                    Values = new List<object>() { valC, valTF, valTO, dateRef },
                                    PaintLocation = IndicatorLocations.BelowChartNoRange
                                };

                                allIndicators.Add(indicator);
                            }
                        }

                        for (int i = 0; i < data.Data.Count; i++)
                        {
                            OHLCEntry bar = data.Data[i];

                            //match up TASBreadth indicator for market to date
                            TAIndicator matchingIndicator = allIndicators.SingleOrDefault(x => (DateTime)x.Values[3] == bar.Date);

                            //check if indicator already added for specific indicator and market
                            if (!bar.Indicators.Values.Any(x => x.Type == Indicators.TASBreadth &&
                                                                (MarketIndex)x.Settings[0] == marketIndex))
                            {
                                if (matchingIndicator != null)
                                {
                                    bar.AddIndicator(matchingIndicator);
                                }
                                else
                                {
                                    // Keeps the series aligned: a bar with no matching row still
                                    // gets an indicator for this market, holding zero values and
                                    // the bar's own date.
                                    TAIndicator fakeIndicator = new TAIndicator
                                    {
                                        Type = Indicators.TASBreadth,
                                        Settings = new List<object>() {marketIndex },
                                        Values = new List<object>() { 0, 0, 0, bar.Date },
                                        PaintLocation = IndicatorLocations.BelowChartNoRange
                                    };
                                    bar.AddIndicator(fakeIndicator);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Sends one request and returns the body text, or "failed". A reply of "Connection
            /// failed: Too many connections", or an exception, triggers recursive retries. All
            /// nested calls share the static retries counter, so the total number of attempts is
            /// bounded by maxRetries.
            /// </summary>
            private static string GetResponse(LogMessenger log, string url, CookieContainer cookieContainer, string method)
            {
                int maxRetries = 5;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.CookieContainer = cookieContainer;
                try
                {
                    HttpWebResponse response = (request.GetResponse() as HttpWebResponse);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(stream, Encoding.UTF8);
                            string responseToString = sr.ReadToEnd();

                            // On this reply, each recursive call returns either a usable body or
                            // "failed". The loop stops at the first usable body, or once retries
                            // reaches maxRetries.
                            if (responseToString == "Connection failed: Too many connections")
                            {
                                while (!detailsReceived && retries < maxRetries)
                                {
                                    string retryResponse = GetResponse(log, url, cookieContainer, method);
                                    if (retryResponse != "failed")
                                    {
                                        detailsReceived = true;
                                        return retryResponse;
                                    }
                                    retries++;
                                    if (retries == maxRetries)
                                    {
                                        log.AppendError("Connection To Retrieve Data Failed");
                                    }
                                }
                            }
                            else
                            {
                                // Returns the body as received. Only the exact
                                // too-many-connections text is treated as a reason to retry here.
                                detailsReceived = false;
                                return responseToString;
                            }
                        }
                    }
                    else
                    {
                        // A non-OK status is logged and falls through to "failed" without a retry.
                        log.AppendInfo(string.Format("Status Code: {0}, Status Description: {1}", response.StatusCode, response.StatusDescription));
                    }
                }
                catch (Exception error)
                {
                    // Each nested call that also throws enters this same loop with the shared
                    // counter. Starting from 0, that gives the first attempt plus five retries
                    // before every level returns "failed".
                    while (retries < maxRetries)
                    {
                        retries++;
                        string retryResult = GetResponse(log, url, cookieContainer, method);
                        if (retryResult != "failed")
                        {
                            return retryResult;
                        }
                    }
                    log.AppendError(error.ToString());
                }
                return "failed";
            }
        }
    }
}
