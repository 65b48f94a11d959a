/*
 * Holds one bar's top, point-of-control and bottom prices, as produced by the box calculation.
 */
using JalraRix.Data;

namespace JalraRix.Data
{
    public class DRANOVANBox : DRANOVANIndicatorValue
    {
        public double Top { get; set; }
        public double PoC { get; set; }
        public double Bot { get; set; }

        public DRANOVANBox(double top, double poC, double bot)
        {
            Top = top;
            PoC = poC;
            Bot = bot;
        }
    }
}
