/*
 * Gives one average true range per bar: zeros before index length, a mean of true ranges there,
 * then each new true range smoothed into the previous average.
 */
using DordeRo.TechnicalAnalysis.Data;
using DordeRo.TechnicalAnalysis.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.TechnicalAnalysis.Indicators
{
	public static class AverageTrueRange
	{
		public static List<double> Simple(List<OHLCEntry> data, int length)
		{
			double prevTR = 0;
			int position = 0;
			List<double> results = new List<double>();

			foreach (OHLCEntry bar in data)
			{
				if (position >= length)
				{
					// A zero average also re-runs this seeding on the next bar.
					if (prevTR == 0)
					{
						// first ATR is the sma of trs
						int j = 0;
						double totalTR = 0;
						// For length 14 the seed sits at index 14 and averages the true ranges of
						// bars 1 to 14, each taken against its preceding bar.
						while (j < length)
						{
							OHLCEntry b1 = DataService.GetBarAtIndex(data, position - j);
							OHLCEntry b2 = DataService.GetBarAtIndex(data, position - j - 1);
							if (b1 != null && b2 != null)
							{
								List<double> TRArr = new List<double>() { b1.High - b1.Low, Math.Abs(b1.High - b2.Close), Math.Abs(b1.Low - b2.Close) };
								double TR1 = TRArr.Max();
								totalTR += TR1;
							}
							j += 1;
						}
						double ATR1 = totalTR / length;
						prevTR = ATR1;
						results.Insert(position, ATR1);
					}
					else
					{
						OHLCEntry prevBar = DataService.GetBarAtIndex(data, position - 1);
						List<double> TRArr = new List<double>() { bar.High - bar.Low, Math.Abs(bar.High - prevBar.Close), Math.Abs(bar.Low - prevBar.Close) };
						double TR = TRArr.Max();
						// E.g. length 3, previous 2 and true range 5 give (2·2+5)/3 = 3.
						double ATR = (prevTR * (length - 1) + TR) / length;
						prevTR = ATR;
						results.Insert(position, ATR);
					}
				}
				else
				{
					results.Insert(position, 0);
				}
				position += 1;
			}
			return results;
		}
	}
}
