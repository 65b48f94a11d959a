/*
 * Computes a relative strength index. One-bar changes are split into gains and loss sizes, each is
 * smoothed with Indicator.SmoothAvg over the period, and the result is gains over total movement
 * times 100, which keeps it between 0 and 100.
 */
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
	public class RSI
	{
		#region Fields

		private int _period;
		private TimeSeries _result;

		#endregion Fields

		#region Constructors

		public RSI(TimeSeries series, int period)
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
			TimeSeries mom = Indicator.Momentum(series, 1);
			//比較級演算技術指標
			TimeSeries up = mom.SetFloor(0);
			TimeSeries down = mom.SetCeiling(0).Negate();
			TimeSeries upSmAvg = Indicator.SmoothAvg(up, _period);
			TimeSeries downSmAvg = Indicator.SmoothAvg(down, _period);

			// E.g. a smoothed gain of 2 and a smoothed loss of 1 give 200 / 3, about 66.7.
			return upSmAvg * 100 / (upSmAvg + downSmAvg);
		}

		#endregion Methods
	}
}
