/*
 * Abstract contract for native-backed indicators: a stored handle, a per-symbol initializer, and
 * per-bar value retrieval.
 */
using JalraRix.NET.Data;

namespace JalraRix.NET.Indicators
{
    internal abstract class TASIndicator
    {
        internal abstract int IndicatorId { get; set; }        
        internal abstract int Initialize(string symbol);
        internal abstract TASIndicatorValue GetVals(int barCount, OHLCEntry previousBar);
    }
}
