/*
 * Stores a list of doubles with a parallel date list, where NaN marks a bar with no value, and
 * builds new series from it. Every transform and operator goes through one of the two map helpers
 * or a similar loop. Each allocates a NaN-filled result of the same length that shares this
 * series's DateTimeList, then writes each bar. Only the indexer setter changes an existing series.
 * Holes flow through arithmetic as NaN and through comparisons as false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvvaVex.BB.Util;

namespace EvvaVex.BB
{
    /// <summary>
    /// A list of values with a parallel list of dates. NaN marks a hole (a bar with no value).
    /// A series built from a count alone has no dates.
    /// </summary>
    public class TimeSeries : IEnumerable<double>
    {
        private List<double> _values;
        private DateTimeList _dateTimes;

        /// <summary>
        /// The values are copied into a new list, but dateTimes is kept as the same instance, so
        /// dates added through one series show in every series holding that list.
        /// </summary>
        public TimeSeries(IList<double> values, DateTimeList dateTimes)
        {
            _values = new List<double>(values);
            _dateTimes = dateTimes;
        }

        public TimeSeries(IList<double> values)
            : this(values, new DateTimeList())
        {
        }

        /// <summary>
        /// Starts every bar as a hole; the results of all transforms are built this way and then
        /// filled in.
        /// </summary>
        public TimeSeries(int count, DateTimeList dateTimes)
        {
            _values = new List<double>(count);
            for (int i = 0; i < count; i++)
                _values.Add(double.NaN);
            _dateTimes = dateTimes;
        }

        public TimeSeries(int count)
            : this(count, double.NaN)
        {
        }

        /// <summary>
        /// The chained constructor first fills NaN, then this loop overwrites each bar with fill.
        /// </summary>
        public TimeSeries(int count, double fill)
            : this(count, new DateTimeList())
        {
            for (int i = 0; i < count; i++)
                _values[i] = fill;
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public DateTimeList DateTimes
        {
            get { return _dateTimes; }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException outside 0..Count-1.
        /// </summary>
        public double this[int index]
        {
            get { return _values[index]; }
            set { _values[index] = value; }
        }

        /// <summary>
        /// Moves the values n bars later: result[i] = this[i - n]; the first n bars are NaN.
        /// </summary>
        public TimeSeries ShiftRight(int n)
        {
            // Example with n = 2 over 5, 6, 7: bars 0 and 1 keep NaN and bar 2 gets 5; with n at
            // or above Count, every bar is NaN.
            TimeSeries result = new TimeSeries(Count, _dateTimes);
            for (int i = n; i < Count; i++)
                result[i] = this[i - n];
            return result;
        }

        public TimeSeries Higher(TimeSeries other)
        {
            // Math.Max and Math.Min return NaN when either argument is NaN, so a hole in either
            // series is a hole in the result.
            return map(other, Math.Max);
        }

        public TimeSeries Lower(TimeSeries other)
        {
            return map(other, Math.Min);
        }

        public TimeSeries SetFloor(double floor)
        {
            // NaN < floor is false, so holes pass through unchanged; SetCeiling behaves the same
            // way.
            return map(v => v < floor ? floor : v);
        }

        public TimeSeries SetCeiling(double ceiling)
        {
            return map(v => v > ceiling ? ceiling : v);
        }

        public TimeSeries Negate()
        {
            return map(v => -v);
        }

        public TimeSeries Abs()
        {
            return map(Math.Abs);
        }

        /// <summary>
        /// 1 on a bar above level after the previous bar at or below it, else 0.
        /// </summary>
        public TimeSeries IsCrossingAbove(double level)
        {
            TimeSeries result = new TimeSeries(Count, _dateTimes);
            for (int i = 0; i < Count; i++)
                result[i] = i > 0 && this[i - 1] <= level && this[i] > level ? 1 : 0;
            return result;
        }

        /// <summary>
        /// 1 on a bar below level after the previous bar at or above it, else 0.
        /// </summary>
        public TimeSeries IsCrossingBelow(double level)
        {
            TimeSeries result = new TimeSeries(Count, _dateTimes);
            for (int i = 0; i < Count; i++)
                result[i] = i > 0 && this[i - 1] >= level && this[i] < level ? 1 : 0;
            return result;
        }

        /// <summary>
        /// The binary operators take length and dates from the left operand and pair bars by index.
        /// A shorter right operand makes the indexer throw, and extra right-hand bars are ignored.
        /// </summary>
        public static TimeSeries operator +(TimeSeries a, TimeSeries b)
        {
            return a.map(b, (x, y) => x + y);
        }

        public static TimeSeries operator -(TimeSeries a, TimeSeries b)
        {
            return a.map(b, (x, y) => x - y);
        }

        /// <summary>
        /// Division by a zero bar gives infinity, or NaN for 0 / 0, rather than throwing.
        /// </summary>
        public static TimeSeries operator /(TimeSeries a, TimeSeries b)
        {
            return a.map(b, (x, y) => x / y);
        }

        public static TimeSeries operator *(TimeSeries a, double b)
        {
            return a.map(x => x * b);
        }

        public static TimeSeries operator /(TimeSeries a, double b)
        {
            return a.map(x => x / b);
        }

        public static TimeSeries operator +(double a, TimeSeries b)
        {
            return b.map(x => a + x);
        }

        public static TimeSeries operator -(double a, TimeSeries b)
        {
            return b.map(x => a - x);
        }

        public static TimeSeries operator *(double a, TimeSeries b)
        {
            return b.map(x => a * x);
        }

        public IEnumerator<double> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private TimeSeries map(Func<double, double> f)
        {
            TimeSeries result = new TimeSeries(Count, _dateTimes);
            for (int i = 0; i < Count; i++)
                result[i] = f(this[i]);
            return result;
        }

        private TimeSeries map(TimeSeries other, Func<double, double, double> f)
        {
            TimeSeries result = new TimeSeries(Count, _dateTimes);
            for (int i = 0; i < Count; i++)
                result[i] = f(this[i], other[i]);
            return result;
        }
    }
}
