/*
 * Selects one of six moving-average implementations by MAType and keeps its output as Result. All
 * the computation is delegated to the matching Indicator helper.
 */
namespace EvvaVex.BB.TA
{
    public class MovingAverage
    {
        private int _period;
        private TimeSeries _result;
        /// <summary>
        /// The constructor always overwrites this initializer.
        /// </summary>
        private Indicator.MAType _maType = Indicator.MAType.Exponential;


        public MovingAverage(TimeSeries series, Indicator.MAType maType, int period)
        {
            _maType = maType;
            _period = period;
            _result = calculate(series);
        }


        private TimeSeries calculate(TimeSeries series)
        {
            TimeSeries result = null;
            // Every MAType value has a branch; only a value outside the enum leaves result null.
            if (_maType == Indicator.MAType.Simple)
            {
                  result = Indicator.SMAvg(series, _period);
            }
            else if (_maType == Indicator.MAType.Exponential)
            {
                result = Indicator.EMAvg(series, _period);
            }
            else if (_maType == Indicator.MAType.Weighted)
            {
                result = Indicator.WMAvg(series, _period);
            }
            else if (_maType == Indicator.MAType.Triangular)
            {
                result = Indicator.TMAvg(series, _period);
            }
            else if (_maType == Indicator.MAType.Variable)
            {
                result = Indicator.VMAvg(series, _period);
            }
            else if (_maType == Indicator.MAType.Smoothed)
            {
                result = Indicator.SmoothAvg(series, _period);
            }
            return result;
        }


        public Indicator.MAType MAType
        {
            get { return _maType; }
        }


        public int Period
        {
            get { return _period; }
        }


        public TimeSeries Result
        {
            get { return _result; }
        }
    }
}
