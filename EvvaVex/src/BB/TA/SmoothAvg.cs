/*
 * Computes a smoothed moving average. The first full period yields a simple average, and each
 * later value moves the previous result a 1/period step toward the new input. Holes are removed
 * before the loop and restored after it.
 */
using EvvaVex.BB.Util;
using System;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
	public class SmoothAvg
	{
		#region Fields

		private int _period;
		private TimeSeries _result;

		#endregion Fields

		#region Constructors

		public SmoothAvg(TimeSeries series, int period)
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
			IList<int> holeIndexList;
			TimeSeries unholedSeries = Alignment.RemoveHoles(series, out holeIndexList);
			int totalCount = unholedSeries.Count;

			TimeSeries resultSeries = new TimeSeries(totalCount, unholedSeries.DateTimes);
			double sum = 0;
			double prevResult = Double.NaN;

			//Init
			for (int index = 0; index < totalCount; index++)
			{
				sum = sum + unholedSeries[index];

				if (index == _period - 1)
				{ //Simple Moving Average
					prevResult = sum / _period;
				}
				else if (index > _period - 1)
				{ //Smooth Moving Average
					// Subtracting the previous result leaves sum at (period - 1) times the old
					// average plus the new value, e.g. period 3 over 3, 6, 9, 12 gives 6 at index
					// 2, then (30 - 6) / 3 = 8.
					sum = sum - prevResult;
					prevResult = sum / _period;
				}
				// Indices before period - 1 keep the initial NaN.
				resultSeries[index] = prevResult;
			}

			return Alignment.AddHoles(resultSeries, holeIndexList);
		}

		#endregion Methods
	}
}
