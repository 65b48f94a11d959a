/*
 * Computes stochastic oscillator lines from high, low and close. %K places each close within the
 * highest-high to lowest-low range over periodK, scaled to 0 to 100. The fast D line is either a
 * moving average of %K or 100 times a ratio of moving averages, as chosen by AlgorithmType. SlowD
 * is a further moving average of it, and the constructor overwrites the default field values
 * before computing every line once.
 */
namespace EvvaVex.BB.TA
{
	public class Stochastics
	{
		#region Fields

		private AlgorithmType _algorithm = AlgorithmType.MovAvgOfRatio;
		private TimeSeries _d;
		private TimeSeries _k;

		private Indicator.MAType _maTypeD = Indicator.MAType.Smoothed;

		private Indicator.MAType _maTypeSlowD = Indicator.MAType.Smoothed;
		private int _periodD;
		private int _periodK;
		private int _periodSlowD;
		private TimeSeries _sd;

		#endregion Fields

		#region Constructors

		public Stochastics(TimeSeries high, TimeSeries low, TimeSeries close, int periodK, Indicator.MAType maTypeD, int periodD, Indicator.MAType maTypeSlowD, int periodSlowD, AlgorithmType algorithm)
		{
			_periodK = periodK;
			_maTypeD = maTypeD;
			_periodD = periodD;
			_maTypeSlowD = maTypeSlowD;
			_periodSlowD = periodSlowD;

			_algorithm = algorithm;

			calculate(high, low, close);
		}

		#endregion Constructors

		#region Properties

		public AlgorithmType Algorithm
		{
			get { return _algorithm; }
		}

		public TimeSeries FastD
		{
			get { return _d; }
		}

		public TimeSeries FastK
		{
			get { return _k; }
		}

		public Indicator.MAType MATypeD
		{
			get { return _maTypeD; }
		}

		public Indicator.MAType MATypeSlowD
		{
			get { return _maTypeSlowD; }
		}

		public int PeriodD
		{
			get { return _periodD; }
		}

		public int PeriodK
		{
			get { return _periodK; }
		}

		public int PeriodSlowD
		{
			get { return _periodSlowD; }
		}

		public TimeSeries SlowD
		{
			get { return _sd; }
		}

		public TimeSeries SlowK
		{
			get { return _d; }
		}

		#endregion Properties

		#region Methods

		private void calculate(TimeSeries high, TimeSeries low, TimeSeries close)
		{
			TimeSeries mmHigh = Indicator.MovingMax(high, _periodK);
			TimeSeries mmLow = Indicator.MovingMin(low, _periodK);
			// a is the distance of the close above the period low and b is the period range, e.g.
			// high 20, low 10, close 15 give 5 / 10 * 100 = 50.
			TimeSeries a = close - mmLow;
			TimeSeries b = mmHigh - mmLow;

			_k = a / b * 100;

			// MovAvgOfRatio averages %K itself, while the other branch averages a and b separately
			// before dividing, so bars with wide ranges count for more.
			if (_algorithm == AlgorithmType.MovAvgOfRatio)
			{
				_d = Indicator.MovingAverage(_k, _maTypeD, _periodD);
			}
			else
			{
				_d = 100 * (Indicator.MovingAverage(a, _maTypeD, PeriodD) / Indicator.MovingAverage(b, _maTypeD, PeriodD));
			}

			_sd = Indicator.MovingAverage(_d, _maTypeSlowD, _periodSlowD);
		}

		#endregion Methods

		#region Nested Types enum AlgoirthmType

		public enum AlgorithmType
		{
			RatioOfMovAvg,
			MovAvgOfRatio
		}

		#endregion Nested Types enum AlgoirthmType
	}
}
