/*
 * Applies a weighted moving average with weights supplied by the caller. The weights are summed
 * once, and each position that has a window gets its weighted sum divided by that total. Holes are
 * removed before the loop and restored after it.
 */
using EvvaVex.BB.Util;
using System;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
	public class WeightAvg
	{
		#region Fields

		private TimeSeries _result;
		private IList<double> _weights;

		#endregion Fields

		#region Constructors

		public WeightAvg(TimeSeries series, IList<double> weights)
		{
			_weights = weights;
			_result = calculate(series);
		}

		#endregion Constructors

		#region Properties

		public TimeSeries Result
		{
			get { return _result; }
		}

		public IList<double> Weights
		{
			get { return _weights; }
		}

		#endregion Properties

		#region Methods

		private TimeSeries calculate(TimeSeries series)
		{
			IList<int> holeIndexList;
			TimeSeries unholedSeries = Alignment.RemoveHoles(series, out holeIndexList);
			int totalCount = unholedSeries.Count;

			TimeSeries resultSeries = new TimeSeries(totalCount, unholedSeries.DateTimes);
			int weightsCount = _weights.Count;
			double weightsSum = 0;
			for (int index = 0; index < weightsCount; index++)
			{
				weightsSum = weightsSum + _weights[index];
			}

			double result = Double.NaN;
			for (int index = 0; index < totalCount; index++)
			{
				// Values start at index weightsCount and use inputs index - weightsCount + 1
				// through index; earlier positions, and every position when the weights sum to
				// zero, stay NaN.
				if (weightsSum != 0 && index >= weightsCount)
				{
					double sum = 0;
					for (int wIndex = 0; wIndex < weightsCount; wIndex++)
					{
						// The last weight multiplies the newest value, e.g. weights 1, 2, 3 at
						// index 3 give (3 * x3 + 2 * x2 + 1 * x1) / 6.
						sum = sum + _weights[weightsCount - 1 - wIndex] * unholedSeries[index - wIndex];
					}
					result = sum / weightsSum;
				}
				resultSeries[index] = result;
			}

			return Alignment.AddHoles(resultSeries, holeIndexList);
		}

		#endregion Methods
	}
}
