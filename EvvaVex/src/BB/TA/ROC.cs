/*
 * Computes the rate of change of a series over a fixed lag. Holes are removed before the loop and
 * restored after it, and the first period positions are NaN.
 */
using EvvaVex.BB.Util;
using System;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
	public class ROC
	{
		#region Fields

		/// <summary>
		/// Nothing in this class assigns this field, so it stays true and every result is a
		/// percentage.
		/// </summary>
		private bool _isPercentMode = true;
		private int _period;
		private TimeSeries _result;

		#endregion Fields

		#region Constructors

		public ROC(TimeSeries series, int period)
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
			double result = Double.NaN;
			for (int index = 0; index < totalCount; index++)
			{
				if (index >= _period)
				{
					// E.g. period 2 over 100, 105, 110 gives 110 / 100 = 1.1 at index 2, stored as
					// (1.1 - 1) * 100 = 10.
					result = unholedSeries[index] / unholedSeries[index - _period];
					if (_isPercentMode)
					{
						resultSeries[index] = (result - 1) * 100;
					}
					else
					{
						resultSeries[index] = result;
					}
				}
				else
				{
					resultSeries[index] = Double.NaN;
				}
			}
			return Alignment.AddHoles(resultSeries, holeIndexList);
		}

		#endregion Methods
	}
}
