/*
 * Computes a variable-speed exponential average. Its smoothing factor scales with how directional
 * recent movement is, compared with the same measure taken 12 bars earlier. Each value after a
 * seed bar blends the input with the previous average using alpha. Earlier positions stay NaN, and
 * holes are removed before the loop and restored after it.
 */
using EvvaVex.BB.Util;
using System;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
	public class VMAvg
	{
		#region Fields

		private int _period;
		private TimeSeries _result;

		#endregion Fields

		#region Constructors

		public VMAvg(TimeSeries series, int period)
		{
			_period = period;
			_result = calculate(series);
		}

		#endregion Constructors

		#region Properties

		public int Period
		{
			get { return _period; }
		}

		public TimeSeries Result
		{
			get { return _result; }
		}

		#endregion Properties

		#region Methods

		private TimeSeries calculate(TimeSeries series)
		{
			//這裡是Variable Index Dynamic Average 變量指標動態平均
			IList<int> holeIndexList;
			TimeSeries unholedSeries = Alignment.RemoveHoles(series, out holeIndexList);
			int totalCount = unholedSeries.Count;

			TimeSeries resultSeries = new TimeSeries(totalCount, unholedSeries.DateTimes);
			double vidyaValue = Double.NaN;
			for (int index = 0; index < totalCount; index++)
			{
				// The seed sits at index period + 12 so that the shifted window reaches back
				// exactly to index 0, e.g. period 5 seeds at 17, and the first update at 18 reads
				// down to 18 - 12 - 6 = 0.
				if (index == _period - 1 + 13)
				{
					vidyaValue = unholedSeries[index];
				}
				else if (index > _period - 1 + 13)
				{
					double sumPeriodBack = 0.0;
					double MaxPeriodBack = Double.MinValue;
					double MinPeriodBack = Double.MaxValue;

					// Over the previous period bars, not counting the current one, the loop sums
					// the absolute one-bar changes and finds the high and low; range divided by
					// that sum is 1 for a straight move and near 0 for a choppy one.
					for (int i1 = 0; i1 < _period; i1++)
					{
						double tempValue = unholedSeries[index - (i1 + 1)];
						double tempPrevValue = unholedSeries[index - (i1 + 2)];

						sumPeriodBack += Math.Abs(tempValue - tempPrevValue);
						MaxPeriodBack = (tempValue > MaxPeriodBack) ? tempValue : MaxPeriodBack;
						MinPeriodBack = (tempValue < MinPeriodBack) ? tempValue : MinPeriodBack;
					}

					double sumPrevPeriodBack = 0.0;
					double MaxPrevPeriodBack = Double.MinValue;
					double MinPrevPeriodBack = Double.MaxValue;

					for (int i2 = 0; i2 < _period; i2++)
					{
						double tempPrevValue = unholedSeries[index - 12 - (i2 + 1)];
						double tempPrevPrevValue = unholedSeries[index - 12 - (i2 + 2)];
						sumPrevPeriodBack += Math.Abs(tempPrevValue - tempPrevPrevValue);
						MaxPrevPeriodBack = (tempPrevValue > MaxPrevPeriodBack) ? tempPrevValue : MaxPrevPeriodBack;
						MinPrevPeriodBack = (tempPrevValue < MinPrevPeriodBack) ? tempPrevValue : MinPrevPeriodBack;
					}
					double valCurrPeriod = (sumPeriodBack == 0) ? 1 : (MaxPeriodBack - MinPeriodBack) / sumPeriodBack;
					double valPrevPeriod = (sumPrevPeriodBack == 0) ? 1 : (MaxPrevPeriodBack - MinPrevPeriodBack) / sumPrevPeriodBack;
					// alpha is 0.078 scaled by the current directionality over the earlier one,
					// e.g. 0.6 against 0.3 gives 0.156; a near-zero earlier value falls back to
					// plain 0.078.
					double alpha = (valPrevPeriod < 0.0000000001) ? 0.078 : 0.078 * (valCurrPeriod / valPrevPeriod);
					vidyaValue = alpha * unholedSeries[index] + (1 - alpha) * vidyaValue;
				}
				resultSeries[index] = vidyaValue;
			}
			return Alignment.AddHoles(resultSeries, holeIndexList);
		}

		#endregion Methods
	}
}
