// Stand-in for M4's common helpers (M4.Common, M4.Common.Classes; not served here): the bar record and the brightness
// helper DordeRo's price chart uses.
using System;

namespace M4.Common
{
    public static class GlobalHelper
    {
        /// <summary>
        /// Perceived brightness of a colour, 0 (black) to 1 (white), with the usual luma weights.
        /// </summary>
        public static double Brightness(byte r, byte g, byte b)
        {
            return (0.299 * r + 0.587 * g + 0.114 * b) / 255;
        }
    }
}

namespace M4.Common.Classes
{
    public class Bar
    {
        public DateTime BarTime { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
    }
}
