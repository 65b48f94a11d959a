/*
 * Computes a stochastic-style %K and three successively smoothed lines. K places each close within
 * the highest high and lowest low over periodK as a 0 to 100 value. Simple moving averages are
 * then chained: D smooths K, DS smooths D and DSS smooths DS, each over its own period. The
 * constructor computes all four series once.
 */
namespace EvvaVex.BB.TA
{
	/// <summary>
	/// TAS双重平滑随机震荡指标
	/// </summary>
	public class TAS
	{
		#region Fields

		private TimeSeries _d;
		private TimeSeries _ds;
		private TimeSeries _dss;
		private TimeSeries _k;
		private int _periodD;
		private int _periodDS;
		private int _periodDSS;
		private int _periodK;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// TAS
		/// </summary>
		public TAS(TimeSeries high, TimeSeries low, TimeSeries close, int periodK, int periodD, int periodDS, int periodDSS)
		{
			_periodK = periodK;
			_periodD = periodD;
			_periodDS = periodDS;
			_periodDSS = periodDSS;

			calculate(high, low, close);
		}

		#endregion Constructors

		#region Properties

		public TimeSeries D
		{
			get { return _d; }
		}

		public TimeSeries DS
		{
			get { return _ds; }
		}

		public TimeSeries DSS
		{
			get { return _dss; }
		}

		public TimeSeries K
		{
			get { return _k; }
		}

		public int PeriodD
		{
			get { return _periodD; }
		}

		public int PeriodDS
		{
			get { return _periodDS; }
		}

		public int PeriodDSS
		{
			get { return _periodDSS; }
		}

		public int PeriodK
		{
			get { return _periodK; }
		}

		#endregion Properties

		#region Methods

		private void calculate(TimeSeries high, TimeSeries low, TimeSeries close)
		{
			TimeSeries mmHigh = Indicator.MovingMax(high, _periodK);
			TimeSeries mmLow = Indicator.MovingMin(low, _periodK);
			// E.g. a range of 10 to 20 with a close of 12 gives 2 * 100 / 10 = 20.
			_k = (close - mmLow) * 100 / (mmHigh - mmLow);

			// Each stage reads the previous stage's output, so the lags of the three periods add
			// up down the chain.
			_d = Indicator.SMAvg(_k, _periodD);
			_ds = Indicator.SMAvg(_d, _periodDS);
			_dss = Indicator.SMAvg(_ds, _periodDSS);
		}

		#endregion Methods
	}
}
