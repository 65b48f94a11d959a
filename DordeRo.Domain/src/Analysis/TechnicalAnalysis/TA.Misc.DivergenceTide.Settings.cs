/*
 * Gives DivergenceTide's settings their starting values: an RSI of period 14 on the close, with
 * 31/69 bounds and 40/60 reset-scan bounds, MinBarsToWaitForDivergence of 5, three OOC periods (19
 * add, 39 slow, 19 fast) all on the close, and a 6-period noise ATR with a count of 0.25.
 */
using DordeRo.Domain.Enums;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis
{
    public static partial class TA
    {
        /// <summary>
        /// Different misc types of indicators.
        /// </summary>
        public static partial class Misc
        {
            /// <summary>
            /// Signals for when the time is to start considering bullish or bearish.
            /// </summary>
            public partial class DivergenceTide
            {
                /// <summary>
                /// Configurable settings.
                /// </summary>
                private partial class Settings
                {
                    public Settings()
                    {
                        RSIPeriod = 14;
                        RSISource = PriceSource.Close;
                        // The bounds sit symmetrically around 50: 31 and 69 are each 19 away from
                        // it, and the reset bounds 40 and 60 are each 10 away, so they lie inside
                        // the outer pair.
                        RSILowBound = 31;
                        RSIHighBound = 69;
                        RSIResetShortScanBound = 40;
                        RSIResetLongScanBound = 60;

                        MinBarsToWaitForDivergence = 5;

                        OOCAddPeriod = 19;
                        OOCAddSource = PriceSource.Close;
                        OOCSlowPeriod = 39;
                        OOCSlowSource = PriceSource.Close;
                        OOCFastPeriod = 19;
                        OOCFastSource = PriceSource.Close;

                        NoiseATRPeriod = 6;
                        NoiseATRCount = 0.25;
                    }
                }
            }
        }
    }
}
