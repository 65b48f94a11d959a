/*
 * Abstract control that subclasses implement to receive updated trades and the current instrument;
 * the base holds no state.
 */
using DordeRo.Domain.Enums;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DordeRo.Domain.Inheritance
{
    public abstract class ExecutorChartsControl : UserControl
    {
        public abstract void UpdateTradesList(IEnumerable<ITrade> trades);
        public abstract void UpdateInstrment(IInstrument instrument);
    }
}
