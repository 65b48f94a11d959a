/*
 * One row of an economic calendar read from CSV, holding its date and symbol.
 */
using System;

namespace DordeRo.Domain.Data
{
    public class EconomicCalendarCsvEntry
    {
        public DateTime Date { get; set; }
        public string Symbol { get; set; }
    }
}
