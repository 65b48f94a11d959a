/*
 * Holds the state of one historical-data request: its identifiers, the source contract or
 * instrument, the timeframe, several tick and bar flags, and a thread-safe map of candles keyed by
 * bar date. One constructor takes a Contract and leaves Instrument null, and the other does the
 * reverse. Incoming bars go through one of two delegates: AppendCandles keeps the first candle
 * stored for a date, while AppendOrUpdateCandles overwrites an existing candle's prices and volume
 * in place.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using IBApi;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Brokers.InteractiveBrokers.Config
{
    public class HistoricalDataRequest
    {

        public string RequestId { get; set; }
        public string Symbol { get; set; }
        public string DisplayName { get; set; }
        public Contract Contract { get; set; }
        public Instrument Instrument { get; set; }
        public Timeframes Timeframe { get; set; }
        public bool AppendingBar { get; set; }
        public bool NextTickOpen { get; set; }
        public bool NewbarAdded { get; set; }
        public bool ReceivalFinished { get; set; }
        public double PreviousTickPrice { get; set; }
        public ConcurrentDictionary<DateTime, OHLCEntry> Candles { get; set; }
        public Action<OHLCEntry> AppendCandles;
        public Action<OHLCEntry> AppendOrUpdateCandles;
        public HistoricalDataRequest(string requestId, string displayName, Contract contract, Timeframes timeframe)
        {
            PreviousTickPrice = -1;
            NewbarAdded = false;
            AppendingBar = false;
            NextTickOpen = false;
            RequestId = requestId;
            Contract = contract;
            DisplayName = displayName;
            // Symbol is copied once from the contract, so a null contract throws here, and later
            // changes to the contract's symbol do not reach this property.
            Symbol = contract.Symbol;
            Timeframe = timeframe;
            ReceivalFinished = false;
            Candles = new ConcurrentDictionary<DateTime, OHLCEntry>();
            AppendCandles = (data) =>
            {
                // TryAdd ignores a bar whose date is already present, so if two bars stamped 10:00
                // arrive, the first one stays.
                Candles.TryAdd(data.Date, data);
            };
            AppendOrUpdateCandles = (data) =>
            {
                // SingleOrDefault scans every entry instead of doing a keyed lookup. Keys are
                // unique, so it finds at most one match, and when nothing matches the default
                // pair's Value is null.
                var candle = Candles.SingleOrDefault(x => x.Key == data.Date).Value;

                if (candle == null)
                {
                    Candles.TryAdd(data.Date, data);
                }
                else
                {
                    // The stored object is changed rather than replaced, so anything holding a
                    // reference to that candle sees the new values, and the Date key stays the
                    // same.
                    candle.Open = data.Open;
                    candle.High = data.High;
                    candle.Low = data.Low;
                    candle.Close = data.Close;
                    candle.Volume = data.Volume;
                }
            };

        }
        /// <summary>
        /// Same setup as the contract constructor, except that Contract stays null, so code reading
        /// Contract must handle requests built this way.
        /// </summary>
        public HistoricalDataRequest(string requestId, string displayName, Instrument instrument, Timeframes timeframe)
        {
            PreviousTickPrice = -1;
            NewbarAdded = false;
            AppendingBar = false;
            NextTickOpen = false;
            RequestId = requestId;
            DisplayName = displayName;
            Symbol = instrument.Symbol;
            Instrument = instrument;
            Timeframe = timeframe;
            ReceivalFinished = false;
            Candles = new ConcurrentDictionary<DateTime, OHLCEntry>();
            AppendCandles = (data) =>
            {
                Candles.TryAdd(data.Date, data);
            };
            AppendOrUpdateCandles = (data) =>
            {
                var candle = Candles.SingleOrDefault(x => x.Key == data.Date).Value;

                if (candle == null)
                {
                    Candles.TryAdd(data.Date, data);
                }
                else
                {
                    candle.Open = data.Open;
                    candle.High = data.High;
                    candle.Low = data.Low;
                    candle.Close = data.Close;
                    candle.Volume = data.Volume;
                }
            };
        }
    }
}
