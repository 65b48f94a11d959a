/*
 * Holds one price bar: its time, open, high, low, close and volume, which the indicators and
 * lookups read.
 */
using System;

namespace DordeRo.TechnicalAnalysis.Data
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
		/// Open 10 and close 12 give 11.
		/// </summary>
		public double AverageOC
		{
			get
			{
				return (Open + Close) / 2;
			}
		}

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
