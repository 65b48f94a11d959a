/*
 * Property bag for imported instrument data: symbol, timeframe, lot size, point size, price per
 * point, base currency, timezone and leverage. Nothing is validated.
 */
using DordeRo.Domain.Enums;

namespace DordeRo.Domain.Inheritance
{
    public class DataImportSettings
    {
        public string Symbol { get; set; }
        public Timeframes Timeframe { get; set; }
        public int FullLotSize { get; set; }
        public decimal PointSize { get; set; }
        public double PricePerPoint { get; set; }
        public Currencies BaseCurrency { get; set; }
        public int Timezone { get; set; }
        public int Leverage { get; set; }
    }
}
