// Stand-in for the M4 TASDK technical-analysis library (not served here): its record containers and the two studies
// DordeRo calls (stochastic oscillator, standard deviation), computed for real. Records are numbered from 1 to
// RecordCount, as the callers fill them; record 0 exists and stays 0. A record with too little history for a study
// holds 0.
using System;
using System.Collections.Generic;

namespace M4.TASDK
{
    public enum IndicatorType
    {
        SimpleMovingAverage,
        ExponentialMovingAverage,
        SmoothedMovingAverage,
        Regular,
        Exponential,
        Smoothed
    }

    /// <summary>
    /// One named column of values.
    /// </summary>
    public class Field
    {
        private readonly double[] values;

        public Field(int recordCount, string name)
        {
            RecordCount = recordCount;
            Name = name;
            values = new double[recordCount + 1];
        }

        public int RecordCount { get; }

        public string Name { get; }

        public double? Value(int record)
        {
            return values[record];
        }

        public void Value(int record, double value)
        {
            values[record] = value;
        }
    }

    /// <summary>
    /// A set of fields, found by name.
    /// </summary>
    public class Recordset
    {
        private readonly List<Field> fields = new List<Field>();

        public void AddField(Field field)
        {
            fields.Add(field);
        }

        /// <summary>
        /// Null when no field has this name.
        /// </summary>
        public Field GetField(string name)
        {
            return fields.Find(f => f.Name == name);
        }
    }

    public class Navigator
    {
        public Recordset Recordset_ { get; set; }
    }

    public class Oscillator
    {
        /// <summary>
        /// Stochastic oscillator on the "High", "Low" and "Close" fields of the recordset: the fast %K
        /// 100 * (close - lowest low) / (highest high - lowest low) over kPeriods records, smoothed over kSlowingPeriods
        /// records into %K, and %D as the average of %K over dPeriods records, both averages of the given type.
        /// Returns fields "K" and "D".
        /// </summary>
        public Recordset StochasticOscillator(Navigator navigator, Recordset recordset, int kPeriods, int kSlowingPeriods, int dPeriods, IndicatorType maType)
        {
            var high = recordset.GetField("High");
            var low = recordset.GetField("Low");
            var close = recordset.GetField("Close");
            var count = close.RecordCount;

            var fastK = new Field(count, "FastK");
            for (int record = kPeriods; record <= count; record++)
            {
                double highest = double.MinValue;
                double lowest = double.MaxValue;
                for (int back = record - kPeriods + 1; back <= record; back++)
                {
                    highest = Math.Max(highest, high.Value(back).Value);
                    lowest = Math.Min(lowest, low.Value(back).Value);
                }
                // A flat range has no position inside it: 0, as for missing history.
                fastK.Value(record, highest > lowest ? 100 * (close.Value(record).Value - lowest) / (highest - lowest) : 0);
            }

            var k = MovingAverage.Calculate(fastK, kPeriods, kSlowingPeriods, maType, "K");
            var d = MovingAverage.Calculate(k, kPeriods + kSlowingPeriods - 1, dPeriods, maType, "D");

            var result = new Recordset();
            result.AddField(k);
            result.AddField(d);
            return result;
        }
    }

    public class General
    {
        /// <summary>
        /// Standard deviation of the source over the last periods records around their average of the given type
        /// (population form). Returns field "value". The fourth argument (the callers pass 0) is not used.
        /// </summary>
        public Recordset StandardDeviation(Navigator navigator, Field source, int periods, int standardDeviations, IndicatorType maType)
        {
            var count = source.RecordCount;
            var average = MovingAverage.Calculate(source, 1, periods, maType, "Average");
            var deviation = new Field(count, "value");
            for (int record = periods; record <= count; record++)
            {
                double sum = 0;
                for (int back = record - periods + 1; back <= record; back++)
                {
                    var difference = source.Value(back).Value - average.Value(record).Value;
                    sum += difference * difference;
                }
                deviation.Value(record, Math.Sqrt(sum / periods));
            }

            var result = new Recordset();
            result.AddField(deviation);
            return result;
        }
    }

    internal static class MovingAverage
    {
        /// <summary>
        /// Average of the given type over periods records of the source, whose values start at record firstRecord.
        /// The exponential (2 / (periods + 1)) and smoothed (1 / periods) averages start from the simple average of
        /// the first periods values.
        /// </summary>
        public static Field Calculate(Field source, int firstRecord, int periods, IndicatorType maType, string name)
        {
            var count = source.RecordCount;
            var result = new Field(count, name);
            var start = firstRecord + periods - 1;
            if (start > count)
            {
                return result;
            }

            double sum = 0;
            for (int record = firstRecord; record <= start; record++)
            {
                sum += source.Value(record).Value;
            }
            double average = sum / periods;
            result.Value(start, average);

            for (int record = start + 1; record <= count; record++)
            {
                switch (maType)
                {
                    case IndicatorType.ExponentialMovingAverage:
                    case IndicatorType.Exponential:
                        average += (source.Value(record).Value - average) * 2 / (periods + 1);
                        break;
                    case IndicatorType.SmoothedMovingAverage:
                    case IndicatorType.Smoothed:
                        average += (source.Value(record).Value - average) / periods;
                        break;
                    default:
                        average += (source.Value(record).Value - source.Value(record - periods).Value) / periods;
                        break;
                }
                result.Value(record, average);
            }
            return result;
        }
    }
}
