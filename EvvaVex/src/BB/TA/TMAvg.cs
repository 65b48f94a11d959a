/*
 * Computes a triangular moving average by building a weight list that rises and then falls over
 * period entries and passing it to Indicator.WeightAvg.
 */
using EvvaVex.BB.Util;
using System.Collections.Generic;

namespace EvvaVex.BB.TA
{
	public class TMAvg
	{
		#region Fields

		private int _period;
		private TimeSeries _result;

		#endregion Fields

		#region Constructors

		public TMAvg(TimeSeries series, int period)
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
			//建立平滑系数(Smooth Coefficient)
			IList<double> smoothCoefficient = new List<double>();
			int weight = 1;
			for (int index = 0; index < _period; index++)
			{
				smoothCoefficient.Add(weight);
				// Weights climb by one up to the middle, repeat at the middle for an even period,
				// then fall, e.g. period 5 gives 1, 2, 3, 2, 1 and period 4 gives 1, 2, 2, 1.
				weight = 2 * (index + 1) == _period ? weight : index < _period / 2 ? weight + 1 : weight - 1;
			}
			return Indicator.WeightAvg(series, smoothCoefficient);
		}

		#endregion Methods
	}
}
