/*
 * One dated value for a line chart; the two-argument constructor sets Date and Value, while Index
 * stays 0 until the caller sets it.
 */
using System;

namespace DordeRo.Domain.Data
{
    [Serializable]
    public class LineChartEntry
    {
        public DateTime Date { get; set; }
        public double Value { get; set; }
        public int Index { get; set; }

        public LineChartEntry()
        { }
        public LineChartEntry(DateTime date, double value)
        {
            this.PopulateBaseVals(date, value);
        }


        private void PopulateBaseVals(DateTime date, double value)
        {
            this.Date = date;
            this.Value = value;
        }

    }
}
