using System;

namespace EXPinchBreakInterfaces
{
    /// <summary>
    /// One price bar, as the breakout engines (EvvaVex.TAS) read it.
    /// </summary>
    public interface IBar
    {
        double Open { get; }
        double High { get; }
        double Low { get; }
        double Close { get; }
        double Volume { get; }
        DateTime Time { get; }
    }
}
