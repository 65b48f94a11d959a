/*
 * Computes a linearly weighted moving average by handing Indicator.WeightAvg the weights 1 through
 * period.
 */
using EvvaVex.BB.Util;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
	public class WMAvg
	{
		#region Fields

		private int _period;
		private TimeSeries _result;

		#endregion Fields

		#region Constructors

		public WMAvg(TimeSeries series, int period)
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
			IList<double> weights = new List<double>();
			// The last weight applies to the newest value, so period 3 weights the newest three
			// bars 3, 2, 1 going back in time.
			for (int i = 0; i < _period; i++)
			{
				weights.Add(i + 1);
			}
			return Indicator.WeightAvg(series, weights);
		}

		#endregion Methods
	}
}
