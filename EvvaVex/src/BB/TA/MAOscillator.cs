/*
 * Generalizes MACD. An Oscillator compares two moving averages of chosen types and periods in the
 * chosen way. A third moving average of that oscillator forms the signal, and Diff is the
 * oscillator minus the signal. The Exponential field initializers are always replaced by the
 * constructor arguments. Results are computed once on construction.
 */
namespace EvvaVex.BB.TA
{
    public class MAOscillator
    {
        private TimeSeries _diff;
        private TimeSeries _osc;
        private Indicator.MAType _maType1 = Indicator.MAType.Exponential;
        private Indicator.MAType _maType2 = Indicator.MAType.Exponential;
        private Indicator.MAType _maType3 = Indicator.MAType.Exponential;
        private Indicator.OscType _oscType;
        private int _period1;
        private int _period2;
        private int _period3;
        private TimeSeries _signal;


        public MAOscillator(TimeSeries series, Indicator.OscType oscType, Indicator.MAType maType1,
                            Indicator.MAType maType2, Indicator.MAType maType3, int period1, int period2, int period3)
        {
            _oscType = oscType;
            _maType1 = maType1;
            _maType2 = maType2;
            _maType3 = maType3;
            _period1 = period1;
            _period2 = period2;
            _period3 = period3;
            calculate(series);
        }


        private void calculate(TimeSeries series)
        {
            // period1/maType1 feed the first average and period2/maType2 the second. For
            // Percentage and Ratio, the second average is the base.
            _osc = Indicator.Oscillator(series, _oscType, _maType1, _maType2, _period1, _period2);
            // The signal averages the oscillator itself, not the input series, using maType3 over
            // period3.
            _signal = Indicator.MovingAverage(_osc, _maType3, _period3);
            // Diff is pointwise osc minus signal; e.g. 1.5 and 1.0 give 0.5.
            _diff = _osc - _signal;
        }


        public TimeSeries Diff
        {
            get { return _diff; }
        }


        public Indicator.MAType MAType1
        {
            get { return _maType1; }
        }


        public Indicator.MAType MAType2
        {
            get { return _maType2; }
        }


        public Indicator.MAType MAType3
        {
            get { return _maType3; }
        }


        public TimeSeries Osc
        {
            get { return _osc; }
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
