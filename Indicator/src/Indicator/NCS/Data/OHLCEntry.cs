/*
 * One price bar with date, open, high, low, close and volume, plus AverageOC as the midpoint of
 * open and close.
 */
using System;

namespace Indicator.NCS.Data
{
    public class OHLCEntry
    {
        public DateTime Date { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Volume { get; set; }
        public double AverageOC
        {
            get
            {
                // For example, Open 10 and Close 14 give 12; High and Low play no part in this
                // value.
                return (Open + Close) / 2;
            }
        }

        /// <summary>
        /// Leaves every property at its default, so prices and volume are zero and Date is
        /// DateTime.MinValue until set.
        /// </summary>
        public OHLCEntry()
        {
        }

        public OHLCEntry(DateTime date, double open, double high, double low, double close, double volume)
        {
            this.Date = date;
            this.Open = open;
            this.High = high;
            this.Low = low;
            this.Close = close;
            this.Volume = volume;
        }

    }
}
