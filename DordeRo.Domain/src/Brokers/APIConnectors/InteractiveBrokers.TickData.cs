/*
 * Folds each incoming market tick into the live last bar of finished historical data requests that
 * share the tick's symbol, exchange and currency. The base handler runs first, and the rest runs
 * on a background worker. The worker looks up the request by id, collects its matching finished
 * requests and, under a lock on DataRequests, handles them one at a time. Ticks of types 4, 6 and
 * 7 must pass a jump filter against the request's PreviousTickPrice. A tick that passes either
 * updates the last bar's bid, ask, close, high, low and volume, or, once the timeframe has rolled
 * over, starts a new bar aligned to the timeframe boundary; when Settings is set, both are limited
 * to market hours.
 */
using DordeRo.Domain.Brokers.InteractiveBrokers.Config;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using MoreLinq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Xml.Serialization;

namespace DordeRo.Domain.Brokers.APIConnectors
{
    public static partial class APIConnector
    {
        public partial class InteractiveBrokers : BrokerAPI
        {
            /// <summary>
            /// Returns as soon as the worker is started, so a caller cannot assume the bar has been
            /// updated when this method returns.
            /// </summary>
            public override void ReceiveTickData(int reqId, int type, double value)
            {
                base.ReceiveTickData(reqId, type, value);
                // Each worker is scheduled on its own, so ticks may finish in a different order
                // from the one they arrived in.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (sender, args) => 
                {
                    // The request that raised the tick is read only for its contract. The tick is
                    // then applied to every finished request with the same symbol, exchange and
                    // currency, which includes this request when it is finished.
                    HistoricalDataRequest request = DataRequests[reqId.ToString()];
                    // One timestamp is taken for the whole tick, so the rollover test, the new
                    // bar's date and LastUpdated all use the same instant.
                    DateTime now = DateTime.Now;
                    if (request != null)
                    {
                        // The query is lazy, so it runs when the loop enumerates it inside the
                        // lock and sees the dictionary as it is then. The ReceivalFinished test
                        // keeps requests whose history is still loading out of tick updates.
                        IEnumerable<HistoricalDataRequest> requests = DataRequests.Where(x => x.Value != null && x.Value.Contract.Symbol == request.Contract.Symbol && x.Value.Contract.Exchange == request.Contract.Exchange && x.Value.Contract.Currency == request.Contract.Currency && x.Value.ReceivalFinished).Select(x => x.Value);
                        // Each tick runs on its own worker, so two ticks at a rollover would otherwise
                        // build the same bar twice and change its fields at the same time.
                        lock (DataRequests)
                        {
                            foreach (HistoricalDataRequest currentRequest in requests)
                            {
                                if (currentRequest.ReceivalFinished)
                                {
                                    // A request with no candles yet has no bar to update or roll
                                    // from, so its ticks are dropped.
                                    if (currentRequest.Candles.Count > 0)
                                    {
                                        // Candles are keyed by bar start date, so the largest key
                                        // is the live bar.
                                        var lastBar = currentRequest.Candles[currentRequest.Candles.Keys.Max()];
                                        // A tick passes when no previous price is stored (-1), or
                                        // when its type is not 4, 6 or 7. A tick of those types
                                        // also passes when it moved less than 3% from the previous
                                        // price, arrives in the first three minutes after market
                                        // open, or Settings is set with IgnoreBadTicks false. For
                                        // example, previous 100.00 and value 102.50 is a 2.5% move
                                        // and passes, while 103.50 is 3.5% and is dropped unless
                                        // one of the other cases holds. With Settings null, only
                                        // the 3% rule applies.
                                        if (currentRequest.PreviousTickPrice == -1 || (type == 4 || type == 6 || type == 7) && (Math.Abs((value - currentRequest.PreviousTickPrice) / currentRequest.PreviousTickPrice) < 0.03 || (Settings != null && now.TimeOfDay > Settings.MarketOpenTime.Value.TimeOfDay && now.TimeOfDay < Settings.MarketOpenTime.Value.TimeOfDay.Add(new TimeSpan(0, 3, 0))) || !(Settings == null || Settings.IgnoreBadTicks)) || (type != 4 && type != 6 && type != 7))
                                        {
                                            if (lastBar != null)
                                            {
                                                bool mustCreate = false;
                                                // A SENDREALTIMEBARS3 tick forces a new bar at once.
                                                // On a weekly timeframe it does so only on Mondays,
                                                // and on other days the elapsed-time test below
                                                // decides.
                                                if (type == (int)InteractiveBrokersRequests.SENDREALTIMEBARS3 && (currentRequest.Timeframe != Timeframes.W || now.DayOfWeek == DayOfWeek.Monday))
                                                {
                                                    mustCreate = true;
                                                }
                                                else if (Settings == null || Settings != null && now.TimeOfDay > Settings.MarketOpenTime.Value.TimeOfDay && now.TimeOfDay < Settings.MarketCloseTime.Value.TimeOfDay)
                                                {
                                                    // When Settings is set, no rollover is detected
                                                    // outside market hours. Otherwise a bar rolls once
                                                    // the time since its start date reaches the period:
                                                    // an m5 bar dated 10:05:00 rolls at 10:10:00 or
                                                    // later. Timeframes without a case here never roll.
                                                    switch (currentRequest.Timeframe)
                                                    {
                                                        case Timeframes.m1:
                                                            mustCreate = (now.Subtract(lastBar.Date) >= new TimeSpan(0, 1, 0));
                                                            break;
                                                        case Timeframes.m5:
                                                            mustCreate = (now.Subtract(lastBar.Date) >= new TimeSpan(0, 5, 0));
                                                            break;
                                                        case Timeframes.m15:
                                                            mustCreate = (now.Subtract(lastBar.Date) >= new TimeSpan(0, 15, 0));
                                                            break;
                                                        case Timeframes.m30:
                                                            mustCreate = (now.Subtract(lastBar.Date) >= new TimeSpan(0, 30, 0));
                                                            break;
                                                        case Timeframes.h1:
                                                            mustCreate = (now.Subtract(lastBar.Date) >= new TimeSpan(1, 0, 0));
                                                            break;
                                                        case Timeframes.h4:
                                                            mustCreate = (now.Subtract(lastBar.Date) >= new TimeSpan(4, 0, 0));
                                                            break;
                                                        case Timeframes.D:
                                                            // The period counts from the bar's start, which is
                                                            // midnight for daily bars created in this method.
                                                            mustCreate = (now.Subtract(lastBar.Date) >= new TimeSpan(1, 0, 0, 0));
                                                            break;
                                                        case Timeframes.W:
                                                            // TimeSpan.Days counts whole days, so Days > 5 needs
                                                            // at least six full days: a bar dated Monday 00:00
                                                            // rolls from the following Sunday 00:00 onward.
                                                            mustCreate = ((now - lastBar.Date).Days > 5);
                                                            break;
                                                    }
                                                }

                                                // No rollover, so the live bar is updated in place.
                                                if (!mustCreate)
                                                {
                                                    // Clearing AppendingBar here keeps the creation
                                                    // branch, which requires it to be false, open for
                                                    // the next rollover.
                                                    if (currentRequest.AppendingBar)
                                                    {
                                                        currentRequest.AppendingBar = false;
                                                    }

                                                    // With Settings null, every tick updates the bar.
                                                    // Otherwise updates happen only between market open
                                                    // and close. Weekly bars are updated only while
                                                    // DatesAreInTheSameWeek holds for the current time
                                                    // and the bar's date.
                                                    if (Settings == null || Settings != null && DateTime.Now.TimeOfDay > Settings.MarketOpenTime.Value.AddMinutes(0).TimeOfDay && DateTime.Now.TimeOfDay < Settings.MarketCloseTime.Value.AddMinutes(0).TimeOfDay && (currentRequest.Timeframe != Timeframes.W || (currentRequest.Timeframe == Timeframes.W && DatesAreInTheSameWeek(DateTime.Now, lastBar.Date))))
                                                    {
                                                        switch (type)
                                                        {
                                                            case (int)InteractiveBrokersRequests.BID:
                                                                // Zero and -1 are treated as no value and leave the
                                                                // field unchanged.
                                                                if (value != 0 && value != -1)
                                                                {
                                                                    lastBar.Bid = value;
                                                                }
                                                                break;
                                                            case (int)InteractiveBrokersRequests.ASK:
                                                                if (value != 0 && value != -1)
                                                                {
                                                                    lastBar.Ask = value;
                                                                }
                                                                break;
                                                            case (int)InteractiveBrokersRequests.LAST:
                                                                if (value != 0 && value != -1)
                                                                {
                                                                    // When NextTickOpen is set, this LAST price resets
                                                                    // open, high and low to itself and the flag is
                                                                    // cleared, so only one tick does this.
                                                                    if (currentRequest.NextTickOpen)
                                                                    {
                                                                        LogMessenger.AppendDataUpdate($"Updating opening prices for {currentRequest.Symbol} - {currentRequest.Timeframe.ToString().Split('.').Last()}" + "\r\n" + $"Setting open price from {lastBar.Open} to {value}\r\n" +
                                                                            $"Setting high price from {lastBar.High} to {value}\r\n" +
                                                                            $"Setting low price from {lastBar.Low} to {value}\r\n" +
                                                                            $"For bar {lastBar.Date}");
                                                                        lastBar.Open = value;
                                                                        lastBar.High = value;
                                                                        lastBar.Low = value;
                                                                        currentRequest.NextTickOpen = false;
                                                                    }

                                                                    // Close follows each accepted LAST price and widens
                                                                    // high or low to include it. For example, with high
                                                                    // 10.5 and low 10.1, a close of 10.7 raises high to
                                                                    // 10.7.
                                                                    lastBar.Close = value;
                                                                    if (lastBar.Close > lastBar.High)
                                                                    {
                                                                        lastBar.High = lastBar.Close;
                                                                    }
                                                                    if (lastBar.Close < lastBar.Low)
                                                                    {
                                                                        lastBar.Low = lastBar.Close;
                                                                    }
                                                                }
                                                                break;

                                                            case (int)InteractiveBrokersRequests.VOLUME:
                                                                // The value is truncated to int before the check, so
                                                                // a volume of 0.7 counts as zero and is ignored.
                                                                // Volume is assigned, not added.
                                                                if ((int)value != 0 && (int)value != -1)
                                                                {
                                                                    lastBar.Volume = (int)value;
                                                                }
                                                                break;

                                                        }
                                                        // Stamped whenever the market-hours check passes,
                                                        // even for tick types that changed no field.
                                                        lastBar.LastUpdated = now;
                                                    }
                                                }
                                                else
                                                {

                                                    // Only a LAST tick with a real price starts a new
                                                    // bar. Bid, ask and volume ticks that arrive at a
                                                    // rollover are dropped until then.
                                                    if (!currentRequest.AppendingBar)
                                                    {
                                                        switch (type)
                                                        {
                                                            case (int)InteractiveBrokersRequests.LAST:
                                                                if (value != 0 && value != -1)
                                                                {
                                                                    currentRequest.AppendingBar = true;
                                                                    // The new bar opens flat, with open, high, low and
                                                                    // close all equal to the tick price.
                                                                    OHLCEntry newBar = new OHLCEntry();
                                                                    newBar.Open = value;
                                                                    newBar.Close = value;
                                                                    newBar.High = value;
                                                                    newBar.Low = value;
                                                                    newBar.LastUpdated = now;
                                                                    newBar.Date = now;
                                                                    // Seconds and their fractions are stripped first,
                                                                    // which gives the m1 start, then the start is
                                                                    // floored to the timeframe boundary. For example,
                                                                    // 10:07:42.5 on m5 becomes 10:05:00.
                                                                    if (newBar.Date.Ticks % TimeSpan.TicksPerMinute != 0)
                                                                    {
                                                                        newBar.Date -= new TimeSpan(newBar.Date.Ticks % TimeSpan.TicksPerMinute);
                                                                    }
                                                                    List<int> bid;
                                                                    switch (currentRequest.Timeframe)
                                                                    {
                                                                        // Minutes are floored to a multiple of the period:
                                                                        // 10:47 on m15 becomes 10:45, and on m30 it becomes
                                                                        // 10:30.
                                                                        case Timeframes.m5:
                                                                            if (newBar.Date.Minute % 5 != 0)
                                                                            {
                                                                                newBar.Date -= new TimeSpan(0, 0, newBar.Date.Minute % 5, 0);
                                                                            }
                                                                            break;
                                                                        case Timeframes.m15:
                                                                            if (newBar.Date.Minute % 15 != 0)
                                                                            {
                                                                                newBar.Date -= new TimeSpan(0, 0, newBar.Date.Minute % 15, 0);
                                                                            }
                                                                            break;
                                                                        case Timeframes.m30:
                                                                            if (newBar.Date.Minute % 30 != 0)
                                                                            {
                                                                                newBar.Date -= new TimeSpan(0, 0, newBar.Date.Minute % 30, 0);
                                                                            }
                                                                            break;
                                                                        case Timeframes.h1:
                                                                            if (newBar.Date.Minute != 0)
                                                                            {
                                                                                newBar.Date -= new TimeSpan(0, 0, newBar.Date.Minute, 0);
                                                                            }
                                                                            break;
                                                                        case Timeframes.h4:
                                                                            // The four-hour bars start at these hours. The
                                                                            // current hour is floored to the nearest one below
                                                                            // it, so 14 becomes 12 and 23 becomes 20. The
                                                                            // minutes are cleared as for h1, so 12:37 becomes
                                                                            // 12:00.
                                                                            if (newBar.Date.Minute != 0)
                                                                            {
                                                                                newBar.Date -= new TimeSpan(0, 0, newBar.Date.Minute, 0);
                                                                            }
                                                                            bid = new List<int>()
                                                                            {
                                                                                0, 4, 8, 12, 16,20
                                                                            };
                                                                            // When the hour is already a boundary, only the
                                                                            // minutes are cleared. Otherwise the date is rebuilt
                                                                            // with the floored hour and zero minutes and
                                                                            // seconds.
                                                                            if (!bid.Contains(now.Hour))
                                                                            {
                                                                                int date = 0;
                                                                                switch (now.Hour)
                                                                                {
                                                                                    case int n when ((n > bid[0] && n < bid[1])):
                                                                                        date = bid[0];
                                                                                        break;
                                                                                    case int n when ((n > bid[1] && n < bid[2])):
                                                                                        date = bid[1];
                                                                                        break;
                                                                                    case int n when ((n > bid[2] && n < bid[3])):
                                                                                        date = bid[2];
                                                                                        break;
                                                                                    case int n when ((n > bid[3] && n < bid[4])):
                                                                                        date = bid[3];
                                                                                        break;
                                                                                    case int n when ((n > bid[4] && n < bid[5])):
                                                                                        date = bid[4];
                                                                                        break;
                                                                                    case int n when ((n > bid[5])):
                                                                                        date = bid[5];
                                                                                        break;

                                                                                }
                                                                                newBar.Date = new DateTime(newBar.Date.Year, newBar.Date.Month, newBar.Date.Day, date, 0, 0);
                                                                            }
                                                                            break;
                                                                        case Timeframes.D:
                                                                            if (newBar.Date.Hour != 0 || newBar.Date.Minute != 0)
                                                                            {
                                                                                // Daily bars start at midnight of the tick's day.
                                                                                newBar.Date = new DateTime(newBar.Date.Year, newBar.Date.Month, newBar.Date.Day, 0, 0, 0).Date;
                                                                            }
                                                                            break;
                                                                        case Timeframes.W:
                                                                            // Weekly bars start on the Monday at or before the
                                                                            // tick's date: a Thursday tick steps back three
                                                                            // days, and a Sunday tick steps back six.
                                                                            newBar.Date = now.Date;
                                                                            while (newBar.Date.DayOfWeek != DayOfWeek.Monday)
                                                                            {
                                                                                newBar.Date = newBar.Date.AddDays(-1);
                                                                            }
                                                                            break;
                                                                    }
                                                                    // A bar already stored at this start date is kept
                                                                    // and the new one is discarded, so this path never
                                                                    // stores the same start date twice. In that case
                                                                    // NewbarAdded keeps its previous value.
                                                                    if (!currentRequest.Candles.Any(x => x.Key == newBar.Date))
                                                                    {
                                                                        currentRequest.AppendCandles(newBar);
                                                                        // NewbarAdded is only ever set to true in this
                                                                        // method, never cleared.
                                                                        currentRequest.NewbarAdded = true;
                                                                    }
                                                                    // Reset straight after building, so the next
                                                                    // rollover can create a bar again.
                                                                    currentRequest.AppendingBar = false;
                                                                    // lastBar still refers to the previous bar here, so
                                                                    // the log pairs the new bar with the one it follows.
                                                                    LogMessenger.AppendDataUpdate($"New bar created for {currentRequest.Symbol} - {currentRequest.Timeframe.ToString().Split('.').Last()}\r\n" +
                                                                        $"New bar open: {newBar.Open}\r\n" +
                                                                        $"New bar high: {newBar.High}\r\n" +
                                                                        $"New bar low: {newBar.Low}\r\n" +
                                                                        $"New bar close: {newBar.Close}\r\n" +
                                                                        $"New bar date: {newBar.Date}\r\n" +
                                                                        "\r\n" +
                                                                        $"Prev bar open: {lastBar.Open}\r\n" +
                                                                        $"Prev bar high: {lastBar.High}\r\n" +
                                                                        $"Prev bar low: {lastBar.Low}\r\n" +
                                                                        $"Prev bar close: {lastBar.Close}\r\n" +
                                                                        $"Prev bar date: {lastBar.Date}");
                                                                }
                                                                break;
                                                            default:
                                                                break;

                                                        }

                                                    }
                                                }
                                            }
                                            // Only ticks that passed the filter become the stored
                                            // price, so a rejected jump never becomes the
                                            // reference and the next tick is measured against the
                                            // last accepted one.
                                            if (type == 4 || type == 6 || type == 7)
                                            {
                                                currentRequest.PreviousTickPrice = value;
                                            }

                                        }
                                        // A tick that passed has just become the stored price and
                                        // gives a move of zero, so in effect this reports the
                                        // ticks of types 4, 6 and 7 that the filter rejected.
                                        if ((type == 4 || type == 6 || type == 7) && Math.Abs((value - currentRequest.PreviousTickPrice) / currentRequest.PreviousTickPrice) >= 0.03)
                                        {
                                            LogMessenger.AppendError($"Interactive Brokers: Bad tick for: {currentRequest.Symbol}. Tick value {value}, previous tick value {currentRequest.PreviousTickPrice}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when the dictionary holds the id with a null value.
                        LogMessenger.AppendError($"Request with ID: {reqId} became null");
                    }
                };
                // Starts the worker without waiting. BackgroundWorker captures an exception from
                // DoWork for RunWorkerCompleted rather than raising it on this thread.
                worker.RunWorkerAsync();
            }
        }
    }
}
