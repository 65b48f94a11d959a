/*
 * Computes directional movement indicators from high, low and close. DirMovement derives per-bar
 * up movement, down movement and true range. DMI smooths each of these with Indicator.SmoothAvg
 * over the period and turns the smoothed moves into +DI and -DI percentages of the smoothed true
 * range. It then smooths their normalized spread into ADX and averages ADX with a shifted copy to
 * get ADXR. All work happens in the constructors.
 */
using System;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB.TA
{
    public class DMI
    {
        private TimeSeries _adx;
        private TimeSeries _adxr;
        private TimeSeries _minusDMI;
        private int _period;
        private TimeSeries _plusDMI;


        public DMI(TimeSeries high, TimeSeries low, TimeSeries close, int period)
        {
            _period = period;
            calculate(high, low, close);
        }


        private void calculate(TimeSeries high, TimeSeries low, TimeSeries close)
        {
            DirMovement dm = new DirMovement(high, low, close);
            // The smoothed true range is the common denominator of both directional lines.
            TimeSeries atr = Indicator.SmoothAvg(dm.TrueRange, _period);
            _plusDMI = Indicator.SmoothAvg(dm.DMUp, _period) * 100 / atr;
            _minusDMI = Indicator.SmoothAvg(dm.DMDown, _period) * 100 / atr;
            // DX = |+DI - -DI| / (+DI + -DI) * 100, smoothed over the same period into ADX; e.g.
            // +DI 30 and -DI 10 give 50.
            _adx = Indicator.SmoothAvg((_plusDMI - _minusDMI).Abs() * 100 / (_plusDMI + _minusDMI), _period);
            // ADXR is the midpoint of ADX and its own series shifted by _period through
            // ShiftRight.
            _adxr = Indicator.Mid(_adx, _adx.ShiftRight(_period));
        }


        public TimeSeries ADX
        {
            get { return _adx; }
        }


        public TimeSeries ADXR
        {
            get { return _adxr; }
        }


        public TimeSeries MinusDMI
        {
            get { return _minusDMI; }
        }


        public int Period
        {
            get { return _period; }
        }


        public TimeSeries PlusDMI
        {
            get { return _plusDMI; }
        }
    }


    /// <summary>
    /// Holds the per-bar raw inputs for DMI. They are computed on high, low and close together
    /// after joint hole removal, so each index refers to the same bar in all three.
    /// </summary>
    public class DirMovement
    {
        private TimeSeries _dmDown;
        private TimeSeries _dmUp;
        private TimeSeries _trueRange;
        public DirMovement(TimeSeries high, TimeSeries low, TimeSeries close)
        {
            calculate(high, low, close);
        }


        private void calculate(TimeSeries high, TimeSeries low, TimeSeries close)
        {
            IList<Int32> indexes;
            TimeSeries[] series = Alignment.RemoveHoles(new TimeSeries[]{high, low, close}, out indexes);
            Int32 count = series[0].Count;
            DateTimeList dates = series[0].DateTimes;

            TimeSeries dmUp = new TimeSeries(count, dates);
            TimeSeries dmDown = new TimeSeries(count, dates);
            TimeSeries trueRange = new TimeSeries(count, dates);
            Double tempUp = Double.NaN;
            Double tempDown = Double.NaN;
            Double tempRange = Double.NaN;
            for (Int32 n = 0; n < count; n++)
            {
                Double h = series[0][n];
                Double l = series[1][n];
                // The first bar has no predecessor, so its three values stay at the NaN initial
                // values.
                if (n > 0)
                {
                    Double h1 = series[0][n - 1];
                    Double l1 = series[1][n - 1];
                    Double c1 = series[2][n - 1];
                    Double hd = h - h1;
                    Double ld = l1 - l;
                    // Only the larger of the two moves counts, and only if positive; e.g. high up
                    // 3 and low down 1 give up 3, down 0, while equal moves give 0 to both.
                    tempUp = (hd > 0 && hd > ld) ? hd : 0;
                    tempDown = (ld > 0 && ld > hd) ? ld : 0;
                    // True range spans from the lower of low and previous close to the higher of
                    // high and previous close; e.g. h 12, l 10, c1 9 gives 3.
                    tempRange = Math.Max(h, c1) - Math.Min(l, c1);
                }
                dmUp[n] = tempUp;
                dmDown[n] = tempDown;
                trueRange[n] = tempRange;
            }
            _dmUp = Alignment.AddHoles(dmUp, indexes);
            _dmDown = Alignment.AddHoles(dmDown, indexes);
            _trueRange = Alignment.AddHoles(trueRange, indexes);
        }


        public TimeSeries DMDown
        {
            get { return _dmDown; }
        }


        public TimeSeries DMUp
        {
            get { return _dmUp; }
        }


        public TimeSeries TrueRange
        {
            get { return _trueRange; }
        }
    }
}
