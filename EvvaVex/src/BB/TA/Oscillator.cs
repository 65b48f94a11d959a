/*
 * Compares two moving averages of one series, each with its own MAType and period. It returns
 * their difference, their ratio, or the difference as a percent of the second average. Both
 * averages come from Indicator.MovingAverage. MACD and MAOscillator build on this class.
 */
namespace EvvaVex.BB.TA
{
    public class Oscillator
    {
        private Indicator.MAType _maType1 = Indicator.MAType.Exponential;
        private Indicator.MAType _maType2 = Indicator.MAType.Exponential;
        private Indicator.OscType _oscType;
        private int _period1;
        private int _period2;
        private TimeSeries _result;


        public Oscillator(TimeSeries series, Indicator.OscType oscType,
                          Indicator.MAType maType1, Indicator.MAType maType2,
                          int period1, int period2)
        {
            _oscType = oscType;
            _maType1 = maType1;
            _maType2 = maType2;
            _period1 = period1;
            _period2 = period2;
            _result = calculate(series);
        }


        private TimeSeries calculate(TimeSeries series)
        {
            TimeSeries result = null;
            TimeSeries workingSeries1 = Indicator.MovingAverage(series, _maType1, _period1);
            TimeSeries workingSeries2 = Indicator.MovingAverage(series, _maType2, _period2);
            // All three OscType values have a branch; only a value outside the enum leaves result
            // null.
            if (_oscType == Indicator.OscType.Difference)
            {
                 result = workingSeries1 - workingSeries2;
            }
            else if (_oscType == Indicator.OscType.Percentage)
            {
                // The percentage is relative to the second average; e.g. 105 and 100 give 5.
                result = (workingSeries1 - workingSeries2)/workingSeries2*100;
            }
            else if (_oscType == Indicator.OscType.Ratio)
            {
                // e.g. 105 and 100 give 1.05.
                result = workingSeries1/workingSeries2;
            }
            return result;
        }


        public Indicator.MAType MAType1
        {
            get { return _maType1; }
        }


        public Indicator.MAType MAType2
        {
            get { return _maType2; }
        }


        public Indicator.OscType OscType
        {
            get { return _oscType; }
        }


        public int Period1
        {
            get { return _period1; }
        }


        public int Period2
        {
            get { return _period2; }
        }


        public TimeSeries Result
        {
            get { return _result; }
        }
    }
}
