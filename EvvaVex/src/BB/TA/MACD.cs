/*
 * Computes MACD from one series. The MACD line is the difference between exponential averages of
 * period1 and period2. The signal is an exponential average of that line over period3. MACD2 is
 * the line minus the signal. All three series are built in the constructor.
 */
namespace EvvaVex.BB.TA
{
    public class MACD
    {
        private TimeSeries _macd1;
        private TimeSeries _macd2;
        private int _period1;
        private int _period2;
        private int _period3;
        private TimeSeries _signal;


        public MACD(TimeSeries series, int period1, int period2, int period3)
        {
            _period1 = period1;
            _period2 = period2;
            _period3 = period3;
            calculate(series);
        }


        private void calculate(TimeSeries series)
        {
            // This is a Difference oscillator of EMA(period1) minus EMA(period2); with period1
            // shorter, a positive value means the faster average is above the slower one.
            _macd1 = Indicator.Oscillator(series, Indicator.OscType.Difference, Indicator.MAType.Exponential,
                                          Indicator.MAType.Exponential, _period1, _period2);
            _signal = Indicator.MovingAverage(_macd1, Indicator.MAType.Exponential, _period3);
            _macd2 = _macd1 - _signal;
        }


        public TimeSeries MACD1
        {
            get { return _macd1; }
        }


        public TimeSeries MACD2
        {
            get { return _macd2; }
        }


        public int Period1
        {
            get { return _period1; }
        }


        public int Period2
        {
            get { return _period2; }
        }


        public int Period3
        {
            get { return _period3; }
        }


        public TimeSeries Signal
        {
            get { return _signal; }
        }
    }
}
