/*
 * Carries one result of the box indicator for a single bar as three doubles: top, PoC and bottom.
 */
namespace JalraRix.NET.Data
{
    public class TASBox : TASIndicatorValue
    {
        public double Top { get; set; }
        public double PoC { get; set; }
        public double Bot { get; set; }

        public TASBox(double top, double poC, double bot)
        {
            Top = top;
            PoC = poC;
            Bot = bot;
        }
    }
}
