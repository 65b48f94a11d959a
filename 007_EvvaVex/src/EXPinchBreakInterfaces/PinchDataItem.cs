using System;

namespace EXPinchBreakInterfaces
{
    /// <summary>
    /// A pinch (narrowing box) found by the breakout engines: its top and bottom, and the time and
    /// index of its bar.
    /// </summary>
    public class PinchDataItem
    {
        public PinchDataItem(double top, double bottom, DateTime time, int index)
        {
            Top = top;
            Bottom = bottom;
            Time = time;
            Index = index;
        }

        public double Top { get; }
        public double Bottom { get; }
        public DateTime Time { get; }
        public int Index { get; }
    }
}
