/*
 * A single X/Y point for a line chart, marked serializable.
 */
using System;

namespace DordeRo.Domain.Data
{
    [Serializable]
    public class LineChartEntryXY
    {
        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Neither constructor sets Index, so it stays 0 until assigned.
        /// </summary>
        public int Index { get; set; }

        public LineChartEntryXY()
        {

        }

        public LineChartEntryXY(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
