/*
 * Holds one series of dated values per Treasury maturity, from one month to thirty years, each
 * series being a list of LineChartEntry.
 */
using System.Collections.Generic;

namespace DordeRo.Domain.Data
{
    public class USTreasuryDailyYieldRates
    {
        public List<LineChartEntry> Month1 { get; set; }
        public List<LineChartEntry> Month3 { get; set; }
        public List<LineChartEntry> Month6 { get; set; }
        public List<LineChartEntry> Year1 { get; set; }
        public List<LineChartEntry> Year2 { get; set; }
        public List<LineChartEntry> Year3 { get; set; }
        public List<LineChartEntry> Year5 { get; set; }
        public List<LineChartEntry> Year7 { get; set; }
        public List<LineChartEntry> Year10 { get; set; }
        public List<LineChartEntry> Year20 { get; set; }
        public List<LineChartEntry> Year30 { get; set; }
        /// <summary>
        /// Every series starts as an empty list rather than null, so callers can add to it or count
        /// it without checks; the properties stay settable, so a caller can still replace a list.
        /// </summary>
        public USTreasuryDailyYieldRates()
        {
            Month1 = new List<LineChartEntry>();
            Month3 = new List<LineChartEntry>();
            Month6 = new List<LineChartEntry>();
            Year1 = new List<LineChartEntry>();
            Year2 = new List<LineChartEntry>();
            Year3 = new List<LineChartEntry>();
            Year5 = new List<LineChartEntry>();
            Year7 = new List<LineChartEntry>();
            Year10 = new List<LineChartEntry>();
            Year20 = new List<LineChartEntry>();
            Year30 = new List<LineChartEntry>();
        }
    }
}
