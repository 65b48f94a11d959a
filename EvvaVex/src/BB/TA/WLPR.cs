/*
 * Computes an oscillator from 0 to -100: how far the close sits below the period's highest high,
 * as a share of the high-low range.
 */
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
	public class WLPR
	{
		#region Fields

		private int _period;
		private TimeSeries _result;

		#endregion Fields

		#region Constructors

		public WLPR(TimeSeries high, TimeSeries low, TimeSeries close, int period)
		{
			_period = period;
			_result = calculate(high, low, close);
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

		private TimeSeries calculate(TimeSeries high, TimeSeries low, TimeSeries close)
		{
			TimeSeries mmHigh = Indicator.MovingMax(high, _period);
			TimeSeries mmLow = Indicator.MovingMin(low, _period);

			// E.g. high 20, low 10, close 15 give 5 * -100 / 10 = -50, and a close at the high
			// gives 0.
			return (mmHigh - close) * -100 / (mmHigh - mmLow);
		}

		#endregion Methods
	}
}
