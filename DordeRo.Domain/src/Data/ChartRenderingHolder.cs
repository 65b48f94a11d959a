/*
 * Bundles what is needed to render one price chart: the symbol and timeframe, the WPF Viewbox that
 * hosts it, the chart card itself and a signal result.
 */
using DordeRo.Domain.Enums;
using DordeRo.Domain.GlobalUI.Cards;
using DordeRo.Domain.Inheritance;
using System.Windows.Controls;

namespace DordeRo.Domain.Data
{
    public class ChartRenderingHolder
    {
        public string Symbol { get; set; }
        public Timeframes Timeframe { get; set; }
        public Viewbox Viewbox { get; set; }
        public CardPriceChart Chart { get; set; }
        public VelteTecResult Signal { get; set; }
    }
}
