/*
 * Wraps one native indicator instance for the box calculation. Construction initializes it and,
 * for a positive handle, sets five numeric parameters. Each later GetVals call pushes one bar and
 * reads three outputs into a TASBox. The handle stored in IndicatorId ties every native call to
 * that one instance, so Initialize must run before GetVals. A failed bar call yields an all-zero
 * box instead of an exception.
 */
using JalraRix.NET.Code.Helpers;
using JalraRix.NET.Data;
using JalraRix.NET.Helpers;

namespace JalraRix.NET.Indicators
{
    internal class TASBoxes : TASIndicator
    {
        #region Constructor
        internal override int IndicatorId { get; set; }

        public TASBoxes(string symbol)
        {
            Initialize(symbol);
        }

        internal sealed override int Initialize(string symbol)
        {
            symbol = "WTICOUSD";
            Logger.GetLoggerDotNet().Info(symbol);
            // Init returns the handle. Only a positive value gets parameters; a zero or negative
            // value is still stored and returned unchanged.
            IndicatorId = JalraRixDLLInterface.TASIndicatorInit("eSignal", "SWINGRSI", symbol);
            Logger.GetLoggerDotNet().Info(IndicatorId);
            if (IndicatorId > 0)
            {
                SetParams(IndicatorId, 7, 2, 7);
            }
            return IndicatorId;
        }
        #endregion

        internal override TASIndicatorValue GetVals(int barIndex, OHLCEntry previousBar)
        {
            // Packs the date as decimal digits YYYYMMDD: year times 10000 plus month times 100
            // plus day.
            int date = previousBar.Date.Year * 10000 + previousBar.Date.Month * 100 + previousBar.Date.Day;
            // Minutes since midnight, with seconds dropped: hour 14 and minute 30 give 870.
            int time = previousBar.Date.Hour * 60 + previousBar.Date.Minute;
            int sat = JalraRixDLLInterface.JalraRixetBar(IndicatorId, barIndex, date, time,
                            previousBar.Open, previousBar.High, previousBar.Low, previousBar.Close,
                            previousBar.Volume, 1);
            double top, PoC, bot;

            // A negative status means the bar was rejected. Status -3 gets its own message, and
            // any other asks the library for its text. Both paths return a zero box, which is the
            // only failure signal the caller receives.
            if (sat < 0)
            {
                if (sat == -3) // E_NO_AUT
                {
                    string error = "TAS Boxes not authentified. Don't forget to start the TAS LaunchPad";
                }
                else
                {
                    string error = JalraRixDLLInterface.TASIndicatorError(IndicatorId);
                }
                return new TASBox(0, 0, 0);
            }

            // Outputs are read by index: 2 is top, 1 is PoC and 0 is bottom.
            top = JalraRixDLLInterface.TASIndicatorValue(IndicatorId, 2);
            PoC = JalraRixDLLInterface.TASIndicatorValue(IndicatorId, 1);
            bot = JalraRixDLLInterface.TASIndicatorValue(IndicatorId, 0);

            return new TASBox(top, PoC, bot);
        }
        #region SetParams
        /// <summary>
        /// Writes parameters by position 0 through 4. The first three come from the arguments,
        /// while positions 3 and 4 are fixed at 0 and 1.
        /// </summary>
        private static void SetParams(int indicatorId, double length, double minSignal123, double mapLength)
        {
            Logger.GetLoggerDotNet().Info("Set TAS BOX param LENGTH " + length);
            JalraRixDLLInterface.JalraRixetParameter(indicatorId, 0, length);

            Logger.GetLoggerDotNet().Info("Set TAS BOX param minSignal123 " + minSignal123);
            JalraRixDLLInterface.JalraRixetParameter(indicatorId, 1, minSignal123);

            Logger.GetLoggerDotNet().Info("Set TAS BOX param mapLength " + mapLength);
            JalraRixDLLInterface.JalraRixetParameter(indicatorId, 2, mapLength);

            Logger.GetLoggerDotNet().Info("Set TAS BOX param 3 " + 0);
            JalraRixDLLInterface.JalraRixetParameter(indicatorId, 3, 0);

            Logger.GetLoggerDotNet().Info("Set TAS BOX param 4 " + 1);
            JalraRixDLLInterface.JalraRixetParameter(indicatorId, 4, 1);
        }
        #endregion
    }
}
