/*
 * Builds a directional-strength series with one value per bar: true ranges and up and down moves
 * are summed, then smoothed over the period, turned into two directional percentages, and the
 * spread between them is averaged into the result.
 */
using DordeRo.TechnicalAnalysis.Data;
using System;
using System.Collections.Generic;
namespace DordeRo.TechnicalAnalysis.Indicators
{
	public static class AverageDirectionalIndex
	{
		public static List<double> Simple(List<OHLCEntry> data, int period)
		{

			List<double> plusDM = new List<double>();
			List<double> mins_DM = new List<double>();
			List<double> plusDMs = new List<double>();
			List<double> minusDMs = new List<double>();
			List<double> TRsSmoothed = new List<double>();
			List<double> TRs = new List<double>();

			List<double> results = new List<double>();

			for (int value = 0; value < data.Count; value++)
			{
				double diff = data[value].High - data[value].Low;
				if (value == 0)
				{
					TRs.Insert(value, diff);
					plusDM.Insert(value, 0);
					mins_DM.Insert(value, 0);
					TRsSmoothed.Insert(value, diff);
					plusDMs.Insert(value, 0);
					minusDMs.Insert(value, 0);
					// The first bar, lacking a prior close, uses its own range and starts the
					// result at 50.
					results.Insert(value, 50);
				}
				else
				{
					TRs.Insert(value, Math.Max(Math.Abs(data[value].Low - data[value - 1].Close),
						Math.Max(diff, Math.Abs(data[value].High - data[value - 1].Close))));
					// Only the larger of the up move and the down move counts, and never below
					// zero; the other gets 0.
					plusDM.Insert(value, data[value].High - data[value - 1].High > data[value - 1].Low - data[value].Low ?
						Math.Max(data[value].High - data[value - 1].High, 0) : 0);

					mins_DM.Insert(value, data[value - 1].Low - data[value].Low > data[value].High - data[value - 1].High ?
						Math.Max(data[value - 1].Low - data[value].Low, 0) : 0);

					// Running sums until the period is reached; then each drops a period-th of
					// itself before adding the new value.
					if (value < period)
					{
						TRsSmoothed.Insert(value, TRsSmoothed[value - 1] + TRs[value]);
						plusDMs.Insert(value, plusDMs[value - 1] + plusDM[value]);
						minusDMs.Insert(value, minusDMs[value - 1] + mins_DM[value]);
					}
					else
					{
						TRsSmoothed.Insert(value, TRsSmoothed[value - 1] - TRsSmoothed[value - 1] / period + TRs[value]);
						plusDMs.Insert(value, plusDMs[value - 1] - plusDMs[value - 1] / period + plusDM[value]);
						minusDMs.Insert(value, minusDMs[value - 1] - minusDMs[value - 1] / period + mins_DM[value]);
					}

					double plusDI = 100 * (TRsSmoothed[value] == 0 ? 0 : plusDMs[value] / TRsSmoothed[value]);
					double minusDI = 100 * (TRsSmoothed[value] == 0 ? 0 : minusDMs[value] / TRsSmoothed[value]);

					double dif = Math.Abs(plusDI - minusDI);
					double sum = plusDI + minusDI;
					// E.g. period 14, previous 20 and spread 34 give (13·20+34)/14 = 21; when both
					// percentages are zero the value resets to 50.
					double ADX = sum == 0 ? 50 : ((period - 1) * results[value - 1] + 100 * dif / sum) / (period);
					results.Insert(value, ADX);
				}
			}

			return results;
		}
	}
}
