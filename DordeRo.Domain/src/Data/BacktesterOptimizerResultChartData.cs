/*
 * Holds one named series of X/Y line-chart points; the constructor stores the id, name and list
 * reference as given, so the caller's list is shared rather than copied.
 */
using System.Collections.Generic;

namespace DordeRo.Domain.Data
{
    public class BacktesterOptimizerResultChartData
    {
        public string PropertyId { get; set; }
        public string PropertyName { get; set; }
        public List<LineChartEntryXY> ChartData { get; set; }
        public BacktesterOptimizerResultChartData(string propertyId, string propertyName, List<LineChartEntryXY> chartData)
        {
            PropertyId = propertyId;
            PropertyName = propertyName;
            ChartData = chartData;
        }
    }
}
