/*
 * Lists a tradable instrument's name, type and display settings together with its broker limits on
 * margin, order units, position size, trade size and trailing stop distance; InstrumentsResponse
 * carries a list of these.
 */
using DordeRo.Domain.Brokers.Oanda.Responses;

namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    public class Instrument
    {
        
        public string name;
        public string type;
        public string displayName { get; set; }
        public string tradeUnitsPrecision;
        public int pipLocation;
        public int displayPrecision;
        public double marginRate;
        public double maximumOrderUnits;
        public double maximumPositionSize;
        public double maximumTrailingStopDistance;
        public double minimumTradeSize;
        public double minimumTrailingStopDistance;
        
        
    }

}
