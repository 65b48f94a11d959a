/*
 * Holds a price for the time span from StartDate to EndDate. The price is nullable so a span with
 * no known price can still be stored.
 */
using System;

namespace DordeRo.Domain.Data
{
    public class HistoricalValue
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public double? Price { get; set; }

        /// <summary>
        /// Leaves both dates at DateTime.MinValue and Price null.
        /// </summary>
        public HistoricalValue()
        {

        }

        public HistoricalValue(DateTime startDate, DateTime endDate, double? price)
        {
            StartDate = startDate;
            EndDate = endDate;
            Price = price;
        }
    }
}
