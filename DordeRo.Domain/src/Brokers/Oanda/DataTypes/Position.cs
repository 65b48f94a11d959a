/*
 * Holds one position's direction, instrument, units and average price; the DisplayName attributes
 * give labels that ComponentModel-aware UI can show instead of property names.
 */
using System.ComponentModel;

namespace DordeRo.Domain.Brokers.Oanda.DataTypes
{
    internal class Position
    {
        [DisplayName("Direction")]
        public string direction { get; set; }

        [DisplayName("Instrument")]
        public string instrument { get; set; }

        [DisplayName("Units")]
        public int units { get; set; }

        [DisplayName("Average Price")]
        public double avgPrice { get; set; }
    }
}
