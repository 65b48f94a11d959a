/*
 * Holds one price bar with its timestamp, open, high, low and close prices and volume, all as
 * plain settable properties.
 */
using System;

namespace JalraRix.NET.Data
{
    public class OHLCEntry
    {
        public DateTime Date { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Volume { get; set; }

        /// <summary>
        /// Leaves Date at DateTime.MinValue and every number at zero until the properties are set
        /// one by one.
        /// </summary>
        public OHLCEntry()
        {
        }
        public OHLCEntry(DateTime date, double open, double high, double low, double close, double volume)
        {
            Date = date;
            Open = open;
            High = high;
            Low = low;
            Close = close;
            Volume = volume;
        }
    }
}
