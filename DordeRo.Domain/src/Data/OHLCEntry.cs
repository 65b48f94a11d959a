/*
 * One price bar: date, bid and ask, open, high, low, close, volume, bar index, symbol details and
 * a dictionary of indicators keyed by UniqueId. The Index attributes mark the members
 * ZeroFormatter writes; Ask, Open, LastUpdated and the symbol fields carry none. Indicators are
 * excluded from XML, JSON and data-contract serialization.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using ZeroFormatter;

namespace DordeRo.Domain.Data
{
    [ZeroFormattable]
    [Serializable]
    public class OHLCEntry
    {
        [Index(0)]
        public virtual DateTime Date { get; set; }
        [Index(1)]
        public virtual double Bid { get; set; }
        public virtual double Ask { get; set; }
        public virtual double Open { get; set; }
        [Index(2)]
        public virtual double High { get; set; }
        [Index(3)]
        public virtual double Low { get; set; }
        [Index(4)]
        public virtual double Close { get; set; }
        [Index(5)]
        public virtual long Volume { get; set; }
        [Index(6)]
        [XmlIgnore]
        [JsonIgnore]
        [IgnoreDataMember]
        public virtual ConcurrentDictionary<string, TAIndicator> Indicators { get; set; }
        [Index(7)]
        public virtual int BarIndex { get; set; }

        public virtual DateTime LastUpdated { get; set; }
        //specifics
        public virtual string Symbol { get; set; }
        public virtual string Exchange { get; set; }
        public virtual string Currency { get; set; }

        /// <summary>
        /// The time part uses hyphens, not colons.
        /// </summary>
        public virtual string DateString => Date.ToString("yyyy-MM-dd HH-mm-ss");

        /// <summary>
        /// Starts with an empty indicator dictionary; each Initialize call replaces it with a fresh
        /// one.
        /// </summary>
        public OHLCEntry()
        {
            this.Indicators = new ConcurrentDictionary<string, TAIndicator>();
        }

        public void Initialize(DateTime date, double open, double high, double low, double close, long volume)
        {
            PopulateBaseVals(date, open, high, low, close, volume);
        }

        /// <summary>
        /// TryAdd keeps the first indicator when two share a UniqueId and drops the later ones.
        /// </summary>
        public void Initialize(DateTime date, double open, double high, double low, double close, long volume,
            List<TAIndicator> indicators)
        {
            PopulateBaseVals(date, open, high, low, close, volume);
            foreach (TAIndicator ind in indicators)
            {
                Indicators.TryAdd(ind.UniqueId, ind);
            }
        }
        /// <summary>
        /// A copy of the bar's prices, volume, index and symbol fields, without its indicators,
        /// so a tick can update the copy while the stored bar stays as it was.
        /// </summary>
        public static OHLCEntry PrepareFromRecentBar(OHLCEntry bar)
        {
            var entry = new OHLCEntry();
            entry.Initialize(bar.Date, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume);
            entry.Bid = bar.Bid;
            entry.Ask = bar.Ask;
            entry.BarIndex = bar.BarIndex;
            entry.Symbol = bar.Symbol;
            entry.Exchange = bar.Exchange;
            entry.Currency = bar.Currency;
            return entry;
        }

        /// <summary>
        /// Unlike Initialize, this replaces an existing indicator with the same UniqueId, and it
        /// recreates the dictionary if it is null.
        /// </summary>
        public void AddIndicator(TAIndicator indicator)
        {
            if (Indicators == null)
            {
                Indicators = new ConcurrentDictionary<string, TAIndicator>();
            }
            Indicators.AddOrUpdate(indicator.UniqueId, indicator, (key, value) => indicator);
        }

        /// <summary>
        /// Populates the values of the base doubles that represent the open, high, low, close and volume.
        /// </summary>
        private void PopulateBaseVals(DateTime date, double open, double high, double low, double close, long volume)
        {
            Date = date;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Volume = volume;
            // Because of this reset, any Initialize call drops indicators already attached to the
            // bar.
            Indicators = new ConcurrentDictionary<string, TAIndicator>();
        }
    }
}
