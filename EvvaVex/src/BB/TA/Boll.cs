/*
 * Builds Bollinger-style bands from one price series. It computes a moving average over the
 * period, then sets an upper and a lower band off from it by the moving standard deviation times
 * two separate factors. Bandwidth and %B are derived from those bands. All outputs are computed
 * once in the constructor and afterwards are only read through the getters.
 */
using System;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class Boll
    {
        private TimeSeries _bandwidth;
        private TimeSeries _bollMavg;
        private TimeSeries _lowerBand;
        private Double _lowerFactor;
        private TimeSeries _percentB;
        private int _period;
        private TimeSeries _upperBand;
        private Double _upperFactor;


        public Boll(TimeSeries series, int period, Double upperFactor, Double lowerFactor)
        {
            _period = period;
            _upperFactor = upperFactor;
            _lowerFactor = lowerFactor;
            calculate(series);
        }


        private void calculate(TimeSeries series)
        {
            TimeSeries stdIndic = Indicator.MovingStdDev(series, _period);
            _bollMavg = Indicator.SMAvg(series, _period);
            // Each factor scales the same deviation on its own side, so the bands can be
            // asymmetric; e.g. mean 100, deviation 2, upper factor 2 and lower factor 1.5 give
            // bands 104 and 97.
            _upperBand = _bollMavg + stdIndic * _upperFactor;
            _lowerBand = _bollMavg - stdIndic * _lowerFactor;
            // Bandwidth is the band width as a percent of the average; with bands 104/97 around
            // 100 it is 7.
            _bandwidth = ((_upperBand - _lowerBand) * 100) / _bollMavg;
            // %B places the price within the bands, 0 at the lower band and 1 at the upper; price
            // 100.5 between 97 and 104 gives 0.5.
            _percentB = (series - _lowerBand) / (_upperBand - _lowerBand);
        }


        public TimeSeries Bandwidth
        {
            get { return _bandwidth; }
        }


        public TimeSeries BollMavg
        {
            get { return _bollMavg; }
        }


        public TimeSeries LowerBand
        {
            get { return _lowerBand; }
        }


        public Double LowerFactor
        {
            get { return _lowerFactor; }
        }


        public TimeSeries PercentB
        {
            get { return _percentB; }
        }


        public int Period
        {
            get { return _period; }
        }


        public TimeSeries UpperBand
        {
            get { return _upperBand; }
        }


        public Double UpperFactor
        {
            get { return _upperFactor; }
        }
    }
}
