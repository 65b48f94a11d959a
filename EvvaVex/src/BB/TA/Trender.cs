/*
 * Computes a trailing band that changes side when price breaks it. calculate smooths the true
 * range and the high-low midpoint, then widens the range by Sensitivity times a 15-bar standard
 * deviation of true range. A band trails below the midpoint during an up trend and above it during
 * a down trend. A flip comes from the high or low touching the band or, with changeTrendOnClose,
 * from the close crossing it. After the warm-up, each bar fills TrenderUp or TrenderDown.
 */
using System;

namespace EvvaVex.BB.TA
{
	public class Trender
	{
		#region Fields

		private const int ADDITIONAL_RANGE_MA_PERIOD = 15;
		private TimeSeries _down;
		private int _sensitivity;
		private TimeSeries _up;
		private bool _useClose = true;

		#endregion Fields

		#region Constructors

		public Trender(TimeSeries high, TimeSeries low, TimeSeries close, int sensitivity, bool changeTrendOnClose)
		{
			_sensitivity = sensitivity;
			_useClose = changeTrendOnClose;

			calculate(high, low, close);
		}

		#endregion Constructors

		#region Enums

		private enum Trend
		{
			Up = 1,
			Unknown = 0,
			Down = -1
		}

		#endregion Enums

		#region Properties

		public int Sensitivity
		{
			get { return _sensitivity; }
		}

		public TimeSeries TrenderDown
		{
			get { return _down; }
		}

		public TimeSeries TrenderUp
		{
			get { return _up; }
		}

		public bool UseClose
		{
			get { return _useClose; }
		}

		#endregion Properties

		#region Methods

		private void calculate(TimeSeries high, TimeSeries low, TimeSeries close)
		{
			int additionalRangeMAPeriod = ADDITIONAL_RANGE_MA_PERIOD;
			TimeSeries trueRange = Indicator.TrueRange(high, low, close);
			TimeSeries trueRangeSD = Indicator.MovingStdDev(trueRange, additionalRangeMAPeriod);
			int sen = _sensitivity;
			bool changeTrendOnClose = _useClose;

			double range = 0.0;
			double averageHighLow = high[0] - low[0];
			double averageOfHigh = (high[0] + low[0]) / 2;
			double averageOfReport = 0;

			int totalCount = close.Count;
			TimeSeries resultUp = new TimeSeries(totalCount, Double.NaN);
			TimeSeries resultDown = new TimeSeries(totalCount, Double.NaN);

			// The two-element arrays hold the previous bar at [0] and the current bar at [1]; the
			// trend starts as Up with an Unknown previous value.
			double[] lowerBand = new double[] { Double.MaxValue, Double.MaxValue };
			double[] upperBand = new double[] { Double.MinValue, Double.MinValue };
			Trend[] trend = new Trend[] { Trend.Unknown, Trend.Up };
			double[] price = new double[2];
			double[] hi = new double[2];
			double[] lo = new double[2];
			double[] cl = new double[2];

			for (int index = 0; index < totalCount; index++)
			{
				if (Double.IsNaN(trueRangeSD[index]))
				{
					trueRangeSD[index] = 0;
				}
				// Both averages use fixed exponential factors, 0.13 and 0.4, and a NaN deviation
				// during the warm-up counts as 0.
				averageHighLow = averageHighLow + 0.13 * (trueRange[index] - averageHighLow);
				averageOfReport = (high[index] + low[index]) / 2;
				averageOfHigh = averageOfHigh + 0.4 * (averageOfReport - averageOfHigh);
				range = averageHighLow / 2 + sen * trueRangeSD[index];

				//*********** New Algorithm ***********
				//*********** Lower Band ***********
				if (trend[1] == Trend.Up && trend[0] == Trend.Down || trend[1] == Trend.Down)
				{
					// upperBand holds midpoint minus range: while the trend is down it follows
					// that value on every bar, and while the trend is up the Max lets it only
					// rise; lowerBand mirrors this on the other side.
					upperBand[1] = averageOfHigh - range;
				}
				else
				{
					upperBand[1] = Math.Max(upperBand[1], averageOfHigh - range);
				}
				//*********** Upper Band ***********
				if (trend[1] == Trend.Down && trend[0] == Trend.Up || trend[1] == Trend.Up)
				{
					lowerBand[1] = averageOfHigh + range;
				}
				else
				{
					lowerBand[1] = Math.Min(lowerBand[1], averageOfHigh + range);
				}

				hi[1] = high[index];
				lo[1] = low[index];
				cl[1] = close[index];
				if (trend[1] == Trend.Down)
				{
					// In close mode the flip needs the previous close at or below the previous
					// band and the current close above the current band.
					if ((!changeTrendOnClose && hi[1] > lowerBand[1]) || (changeTrendOnClose && cl[0] <= lowerBand[0] && cl[1] > lowerBand[1]))
					{
						trend[1] = Trend.Up;
					}
				}
				// This check runs after the one above, so a bar that has just flipped up can flip
				// back down in the same pass.
				if (trend[1] == Trend.Up)
				{
					if ((!changeTrendOnClose && lo[1] < upperBand[1]) || (changeTrendOnClose && cl[0] >= upperBand[0] && cl[1] < upperBand[1]))
					{
						trend[1] = Trend.Down;
					}
				}

				// Output starts at index 15, and on each bar the series that does not match the
				// trend stays NaN.
				if (index > ADDITIONAL_RANGE_MA_PERIOD - 1)
				{
					if (trend[1] == Trend.Up)
						resultUp[index] = upperBand[1];
					else if (trend[1] == Trend.Down)
						resultDown[index] = lowerBand[1];
				}

				trend[0] = trend[1];
				upperBand[0] = upperBand[1];
				lowerBand[0] = lowerBand[1];
				hi[0] = hi[1];
				lo[0] = lo[1];
				cl[0] = cl[1];
			}
			_up = resultUp;
			_down = resultDown;
		}

		#endregion Methods
	}
}
