/*
 * Public entry points over the box indicator. JalraRix keeps one indicator instance alive so bars
 * can be fed one at a time. JalraRixStatic builds a fresh instance per call and feeds a whole list
 * in order.
 */
using JalraRix.NET.Code.Helpers;
using JalraRix.NET.Data;
using JalraRix.NET.Indicators;

namespace JalraRix.NET
{
    public class JalraRix
    {
        private TASBoxes tasBoxes;
        public string Symbol { get; set; }

        public JalraRix(string symbol)
        {
            this.Symbol = symbol;
            this.tasBoxes = new TASBoxes(symbol);
        }

        public TASBox GetTASBoxForOHLC(OHLCEntry ohlc, int ohlcId)
        {
            // The caller supplies the bar index. The as cast turns any result that is not a TASBox
            // into null.
            return tasBoxes.GetVals(ohlcId, ohlc) as TASBox;
        }
    }

    public static class JalraRixStatic
    {
        public static System.Collections.Generic.List<TASBox> GetTASBoxesForDataSet(string symbol,
                        System.Collections.Generic.List<OHLCEntry> ohlcDataSet)
        {
            TASBoxes tasBoxes = new TASBoxes(symbol);

            int ohlcCounter = 0;
            System.Collections.Generic.List<TASBox> dataSetOfTasBox = new System.Collections.Generic.List<TASBox>();
            // The index counts from 0 in list order, and one box is added per bar, so the output
            // lines up with the input. An empty list returns an empty list.
            foreach (OHLCEntry ohlc in ohlcDataSet)
            {
                TASBox tasBox = tasBoxes.GetVals(ohlcCounter, ohlc) as TASBox;

                dataSetOfTasBox.Add(tasBox);
                ++ohlcCounter;
            }
            return dataSetOfTasBox;
        }
    }
}
