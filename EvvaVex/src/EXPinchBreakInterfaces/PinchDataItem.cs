using System;

namespace EXPinchBreakInterfaces
{
    /// <summary>
    /// A pinch (narrowing box) found by the breakout engines; they only create it, nothing reads
    /// its top, bottom, time or index.
    /// </summary>
    public class PinchDataItem
    {
        public PinchDataItem(double top, double bottom, DateTime time, int index)
        {
        }
    }
}
