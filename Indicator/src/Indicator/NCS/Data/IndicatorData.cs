/*
 * Holds the per-bar output of the candle pattern scan. An IndicatorNCS wraps a list of
 * NCSIndicatorValue entries, and each entry carries an ID, a pattern name, its CandleSignal value
 * and whether it is bullish; an empty IndicatorNCS is what the scan returns for a bar it skips.
 */
using System;
using System.Collections.Generic;

namespace Indicator.NCS.Data
{
    public class IndicatorNCS
    {
        public List<NCSIndicatorValue> Signals { get; set; } 
        public IndicatorNCS()
        {
            Signals = new List<NCSIndicatorValue>();
        }

        public IndicatorNCS(List<NCSIndicatorValue> signals)
        {
            // Stores the caller's list itself rather than a copy, so later changes to that list
            // show here, and a null argument leaves Signals null.
            this.Signals = signals;
        }
    }

    public class NCSIndicatorValue
    {
        public String ID { get; set; }
        public NCSEnums.CandleSignal Signal { get; set; }
        public String PatternName { get; set; }
        public Boolean IsBullish { get; set; }

        /// <summary>
        /// The defaults describe a no-signal entry: ID "nosignal", Signal None, not bullish and an
        /// empty pattern name.
        /// </summary>
        public NCSIndicatorValue()
        {
            this.PatternName = string.Empty;
            this.IsBullish = false;
            this.ID ="nosignal";
            this.Signal = NCSEnums.CandleSignal.None;
        }

        public NCSIndicatorValue(String id, String name,NCSEnums.CandleSignal candleSignal,Boolean isLong)
        {
            this.PatternName = name;
            this.IsBullish = isLong;
            this.ID = id;
            this.Signal = candleSignal;
        }
    }
}
