/*
 * Gives a strategy bar lookups relative to a current position on the instrument's main timeframe,
 * plus position sizing from the account. CurrentBarIndex picks the main bar; the daily, weekly and
 * per-timeframe lookups take the last bar in their list dated at or before that bar, then step
 * back using that bar's BarIndex as a position in the list. The box checks build on this aligned
 * lookup and compare TASBox indicator values at neighbouring indexes.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using System.Linq;

namespace DordeRo.StrategiesDomain {
    public class StrategiesCommon {
        Instrument Instrument { get; set; }
        /// <summary>
        /// Each read of these reruns GetDailyBarsBack, so the daily list is searched again on every
        /// access.
        /// </summary>
        OHLCEntry dBar0 { get { return GetDailyBarsBack(0); } }
        OHLCEntry dBar1 { get { return GetDailyBarsBack(1); } }
        OHLCEntry dBar2 { get { return GetDailyBarsBack(2); } }
        OHLCEntry dBar3 { get { return GetDailyBarsBack(3); } }
        OHLCEntry dBar4 { get { return GetDailyBarsBack(4); } }
        public int CurrentBarIndex { get; set; }
        public IAccount Account { get; set; }
        public OHLCEntry CurrentBar {
            get {
                OHLCEntry bar = null;

                // Only the upper bound is checked, so an index at or past the end yields null.
                if (CurrentBarIndex < Instrument.MainTFData.Data.Count) {
                    bar = Instrument.MainTFData.Data[CurrentBarIndex];
                }

                return bar;
            }
        }



        public StrategiesCommon(Instrument instrument, IAccount account, int currentBarIndex) {
            Instrument = instrument;
            CurrentBarIndex = currentBarIndex;
            Account = account;
        }

        /// <summary>
        /// True when the latest bar of tf whose TASBox bounds differ from the previous bar's closes
        /// above the new box's top; false when tf has no data list.
        /// </summary>
        public bool NewBoxAppearedBelow(Timeframes tf) {
            var data = Instrument.DataLists.SingleOrDefault(x => x.Timeframe == tf);
            bool returnValue = false;

            if (data != null) {

                var newBoxExits = false;
                // The walk starts from the tf bar aligned to the current main bar, so only history
                // up to that date is examined.
                var dBar0Index = GetBarBack(data, 0).BarIndex;

                // Walks back from the index of the current tf bar until two neighbouring TASBox
                // values differ. It stops at index 0 without a result, so it returns false when no
                // box change is found.
                while (!newBoxExits) {
                    if (dBar0Index > 0) {
                        var ifePlusOne = IndicatorTASBox.Parse(TA.GetIndicator(data, dBar0Index, Indicators.TASBoxes));
                        var ife = IndicatorTASBox.Parse(TA.GetIndicator(data, dBar0Index - 1, Indicators.TASBoxes));

                        if (ifePlusOne.Top != ife.Top || ifePlusOne.Bot != ife.Bot) {
                            newBoxExits = true;

                            // The first bounds change found decides the result; older box changes
                            // are not looked at.
                            returnValue = GetBarAtIndex(data, dBar0Index).Close > ifePlusOne.Top;
                        }
                    }
                    else {
                        newBoxExits = true;
                    }

                    dBar0Index--;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Mirror of NewBoxAppearedBelow: true when the bar starting the latest box change closes
        /// below that box's bottom.
        /// </summary>
        public bool NewBoxAppearedAbove(Timeframes tf) {
            var data = Instrument.DataLists.SingleOrDefault(x => x.Timeframe == tf);
            bool returnValue = false;

            if (data != null) {

                var newBoxExits = false;
                var dBar0Index = GetBarBack(data, 0).BarIndex;

                while (!newBoxExits) {
                    if (dBar0Index > 0) {
                        var ifePlusOne = IndicatorTASBox.Parse(TA.GetIndicator(data, dBar0Index, Indicators.TASBoxes));
                        var ife = IndicatorTASBox.Parse(TA.GetIndicator(data, dBar0Index - 1, Indicators.TASBoxes));

                        if (ifePlusOne.Top != ife.Top || ifePlusOne.Bot != ife.Bot) {
                            newBoxExits = true;

                            returnValue = GetBarAtIndex(data, dBar0Index).Close < ifePlusOne.Bot;
                        }
                    }
                    else {
                        newBoxExits = true;
                    }

                    dBar0Index--;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Risks 1% of the tradeable balance over n points: balance 10000, non-tradeable 2000,
        /// PricePerPoint 10, n 20 gives moneyRisk 200, 8000 * 0.01 / 200 = 0.4 cash units, and
        /// FullLotSize 2 gives 0.2.
        /// </summary>
        public double? GetUnitSize(double n) {
            double pricePlaceForOnePoint = n;

            double moneyRisk = Instrument.PricePerPoint * pricePlaceForOnePoint;
            double unitSize = 0;
            var balanceMinusNonTradeableAmount = (double)Account.Balance - Account.NonTradeableMarginBalance;
            // A negative tradeable balance returns null, while a zero moneyRisk returns 0 instead.
            if (balanceMinusNonTradeableAmount < 0) {
                return null;
            }

            if (moneyRisk != 0) {
                var CashAmount = balanceMinusNonTradeableAmount * .01 / moneyRisk;
                unitSize = CashAmount / Instrument.FullLotSize;
            }

            return unitSize;
        }

        /// <summary>
        /// A negative index gives null; the upper bound is left to the list indexer.
        /// </summary>
        public OHLCEntry GetBarAtIndex(int index) {
            if (index >= 0) {
                return Instrument.MainTFData.Data[index];
            }

            return null;
        }

        /// <summary>
        /// Returns null when there is no daily list, no daily bar on or before the current bar's
        /// date, or the step goes before index 0.
        /// </summary>
        public OHLCEntry GetDailyBarsBack(int barsBack) {
            var data = Instrument.DataLists.SingleOrDefault(x => x.Timeframe == Timeframes.D);
            if (data != null) {
                // LastOrDefault picks the last matching bar in list order, so this assumes the
                // list is sorted by date.
                var baseBar = data.Data.LastOrDefault(x => x.Date <= CurrentBar.Date);

                if (baseBar != null) {
                    if (baseBar.BarIndex - barsBack >= 0)
                        return data.Data[baseBar.BarIndex - barsBack];
                }
            }
            return null;
        }

        public OHLCEntry GetBarAtIndex(OHLCDataList data, int index) {
            if (index >= 0) {
                return data.Data[index];
            }

            return null;
        }

        /// <summary>
        /// Same alignment as the daily and weekly lookups but for any list passed in; a null list
        /// gives null.
        /// </summary>
        public OHLCEntry GetBarBack(OHLCDataList data, int barsBack) {
            if (data != null) {
                var baseBar = data.Data.LastOrDefault(x => x.Date <= CurrentBar.Date);

                if (baseBar != null) {
                    if (baseBar.BarIndex - barsBack >= 0)
                        return data.Data[baseBar.BarIndex - barsBack];
                }
            }
            return null;
        }

        /// <summary>
        /// Steps back directly from CurrentBarIndex on the main timeframe, with no date search.
        /// </summary>
        public OHLCEntry GetBarBack(int barsBack) {
            if (CurrentBarIndex - barsBack >= 0) {
                return Instrument.MainTFData.Data[CurrentBarIndex - barsBack];
            }

            return null;
        }

        /// <summary>
        /// Uses the weekly list with the same alignment and null cases as GetDailyBarsBack.
        /// </summary>
        public OHLCEntry GetWeeklyBarsBack(int barsBack) {
            var data = Instrument.DataLists.SingleOrDefault(x => x.Timeframe == Timeframes.W);
            if (data != null) {
                var baseBar = data.Data.LastOrDefault(x => x.Date <= CurrentBar.Date);

                if (baseBar != null) {
                    if (baseBar.BarIndex - barsBack >= 0)
                        return data.Data[baseBar.BarIndex - barsBack];
                }
            }
            return null;
        }
    }
}
