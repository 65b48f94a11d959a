/*
 * Holds the bars of one timeframe and offers copying, merging incoming bars by date, lookup of the
 * latest bar and conversion into Renko bars.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using ZeroFormatter;

namespace DordeRo.Domain.Data
{
    [ZeroFormattable]
    public class OHLCDataList : ICloneable
    {
        public LogMessenger Log { get; set; }

        [Index(0)]
        public virtual Timeframes Timeframe { get; set; }
        [Index(1)]
        public virtual List<OHLCEntry> Data { get; set; }

        public OHLCDataList()
        {

        }

        public void Initialize(Timeframes timeframe, List<OHLCEntry> data, LogMessenger log)
        {
            this.Timeframe = timeframe;
            this.Data = data;
        }

        /// <summary>
        /// The new list holds the same OHLCEntry objects, so adding or removing bars in the copy
        /// leaves the original list alone, but changing a bar shows in both.
        /// </summary>
        public object Clone()
        {
            List<OHLCEntry> ohlcList = new List<OHLCEntry>(this.Data.ToArray());
            OHLCDataList list = new OHLCDataList();
            list.Initialize(this.Timeframe, ohlcList, this.Log);
            return list;
        }

        /// <summary>
        /// An incoming bar replaces every stored bar with the same Date and is added at the end, so
        /// the list is not kept in date order; GetLastBar picks by date, not position.
        /// </summary>
        public void AppendIBBars(List<OHLCEntry> ohlcList)
        {
            foreach (OHLCEntry entry in ohlcList)
            {
                if (!this.Data.Any(x => x.Date == entry.Date))
                {
                    this.Data.Add(entry);
                }
                else
                {
                    this.Data.RemoveAll(x => x.Date == entry.Date);
                    this.Data.Add(entry);
                }
            }
        }
        /// <summary>
        /// Picks a bar with the latest Date regardless of list position. Returns null when Data is
        /// null or empty, or when the lookup throws.
        /// </summary>
        public OHLCEntry GetLastBar()
        {
            OHLCEntry entry;
            try
            {
                if (this.Data != null && this.Data.Count > 0)
                {

                    entry = this.Data.MaxBy(x => x.Date).First();

                }
                else
                {
                    entry = null;
                }
            }
            catch (Exception)
            {
                entry = null;
            }

            return entry;
        }
        /// <summary>
        /// Timeframe is set to Renko whatever the source timeframe; the bars themselves come from
        /// Charts.Renko with the given step.
        /// </summary>
        public OHLCDataList ExtractRenko(double step)
        {
            OHLCDataList renkoData = new OHLCDataList();
            List<OHLCEntry> resultList = Analysis.TechnicalAnalysis.TA.Charts.Renko(this, step);
            renkoData.Initialize(Timeframes.Renko, resultList, this.Log);
            return renkoData;
        }

    }
}
