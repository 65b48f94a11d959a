/*
 * Finds bars in a list by index or by minute-precision time, returning null rather than throwing
 * when nothing fits.
 */
using DordeRo.TechnicalAnalysis.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.TechnicalAnalysis.Helpers
{
	public static class DataService
	{
		public static OHLCEntry GetBarAtIndex(List<OHLCEntry> data, int index)
		{
			try
			{
				// Negative or too-large indexes give null.
				if (index >= 0 && index < data.Count)
				{ return data[index]; }
				else
				{ return null; }
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static OHLCEntry GetExactBarByDate(DateTime date, List<OHLCEntry> data)
		{
			try
			{
				// Seconds and fractions are dropped on both sides, so 09:30:45 matches a bar
				// stamped 09:30:10.
				date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, 0);
				// Two bars in the same minute make SingleOrDefault throw, which the catch turns
				// into null.
				OHLCEntry bar = data.AsParallel().SingleOrDefault(x => new DateTime(x.Date.Year, x.Date.Month, x.Date.Day, x.Date.Hour, x.Date.Minute, 0, 0) == date);
				return bar;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static OHLCEntry GetAnyBarByDate(DateTime date, List<OHLCEntry> data)
		{
			try
			{
				date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, 0);
				OHLCEntry bar = data.AsParallel().SingleOrDefault(x => new DateTime(x.Date.Year, x.Date.Month, x.Date.Day, x.Date.Hour, x.Date.Minute, 0, 0) == date);
				if (bar == null)
				{
					// With no exact match, takes a bar from a later minute.
					bar = data.AsParallel().FirstOrDefault(x => new DateTime(x.Date.Year, x.Date.Month, x.Date.Day, x.Date.Hour, x.Date.Minute, 0, 0) > date);
				}
				return bar;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
