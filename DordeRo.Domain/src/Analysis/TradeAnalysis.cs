/*
 * Tracks risk and price-excursion statistics for one backtest trade through hooks called at points
 * in its lifecycle. The open hook reads the ATR at the entry bar and computes R, the money at risk
 * between the execution and stop prices. The close hook divides closed P/L by R, so it yields an
 * R-multiple only if the open hook has already set R. The before-execute hook adds one running
 * maximum favorable and adverse excursion sample per bar while the trade is open.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using MoreLinq;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Analysis
{
    public class TradeAnalysis
    {
        /// <summary>
        /// Stays null unless both the closed P/L and R have values when the close hook runs.
        /// </summary>
        public double? RMultiple { get; set; }
        public double? R { get; set; }
        public IndicatorATR ATROnEntry { get; set; }
        /// <summary>
        /// Samples are indexed 0, 1, 2 and so on. Each holds the running extremes up to its bar, so
        /// the entry with the highest Index carries the trade's current MFE and MAE.
        /// </summary>
        public List<TradeExcursions> Excursions { get; set; }

        public TradeAnalysis()
        {
            this.RMultiple = null;
            this.Excursions = new List<TradeExcursions>();
        }

        public void PerformTradeAnalysisAfterOpen(BacktesterTrade trade, OHLCEntry currentBar, BacktesterSettings settings)
        {
            // The ATR is taken at the current bar index on the main-timeframe data, with
            // settings.EdgeATRLength as its length.
            this.ATROnEntry = IndicatorATR.Parse(TA.GetIndicator(trade.Instrument.MainTFData, currentBar.BarIndex, Indicators.ATR, settings.EdgeATRLength));

            CalculateR(trade);
        }

        public void PerformTradeAnalysisAfterClose(BacktesterTrade trade, OHLCEntry currentBar, BacktesterSettings settings)
        {
            CalculateRMultiple(trade);
        }

        public void PerformTradeAnalysisBeforeTryExecute(BacktesterTrade trade, OHLCEntry currentBar, BacktesterSettings settings)
        {
            CalculateMaxExcursions(trade, currentBar);
        }

        public void PerformTradeAnalysisAfterTryExecute(BacktesterTrade trade, OHLCEntry currentBar, BacktesterSettings settings)
        {
        }

        private void CalculateRMultiple(BacktesterTrade trade)
        {
            if (trade.ClosedPL.HasValue && R.HasValue)
            {
                // Example: a closed P/L of 300 with R of 150 gives 2.0, and a loss of 150 gives
                // -1.0.
                RMultiple = (double)trade.ClosedPL.Value / R.Value;
            }
        }

        private void CalculateR(BacktesterTrade trade)
        {
            double? r = null;

            if (trade.ExecutionPrice.HasValue && trade.StopPrice.HasValue)
            {
                // This is the position size in units, e.g. a FullLotSize of 100000 times a Volume
                // of 0.5 gives 50000.
                double lotSize = trade.Instrument.FullLotSize * trade.Volume;

                switch (trade.Side)
                {
                    case TradeSides.Long:
                        // Example: 50000 units, entry 1.2000 and stop 1.1950 give 60000 - 59750 =
                        // 250, which is then rounded to two decimals.
                        r = lotSize * trade.ExecutionPrice.Value - lotSize * trade.StopPrice.Value;
                        break;
                    case TradeSides.Short:
                        // A short's stop sits above its entry, so the operands are reversed to
                        // keep R positive.
                        r = lotSize * trade.StopPrice.Value - lotSize * trade.ExecutionPrice.Value;
                        break;
                }

                r = System.Math.Round(r.Value, 2);
            }

            this.R = r;
        }

        private void CalculateMaxExcursions(BacktesterTrade trade, OHLCEntry bar)
        {
            // Excursions are only sampled while the state is Open and an execution price is
            // set; any other state leaves the list unchanged.
            if (trade.State == TradeStates.Open && trade.ExecutionPrice.HasValue)
            {
                double mfe = 0.0;
                double mae = 0.0;
                int currentIndex = 0;
                double maxExcursion = 0.0;
                double minExcursion = 0.0;
                double barMaxPrice = 0;
                double barMinPrice = 0;

                if (trade.Side == TradeSides.Long)
                {
                    // The favorable extreme is capped at the profit target and the adverse extreme
                    // at the stop, so a bar crossing either level counts only up to that level.
                    if (trade.ProfitTargetPrice != null && bar.High > trade.ProfitTargetPrice)
                    {
                        barMaxPrice = (double)trade.ProfitTargetPrice;
                    }
                    else
                    {
                        barMaxPrice = bar.High;
                    }

                    if (trade.StopPrice != null && bar.Low < trade.StopPrice)
                    {
                        barMinPrice = (double)trade.StopPrice;
                    }
                    else
                    {
                        barMinPrice = bar.Low;
                    }

                    maxExcursion = barMaxPrice - (double)trade.ExecutionPrice;
                    minExcursion = barMinPrice - (double)trade.ExecutionPrice;
                }

                if (trade.Side == TradeSides.Short)
                {
                    // For shorts the favorable side is the bar Low, so barMaxPrice holds the lower
                    // price and barMinPrice the higher one.
                    if (trade.ProfitTargetPrice != null && bar.Low < trade.ProfitTargetPrice)
                    {
                        barMaxPrice = (double)trade.ProfitTargetPrice;
                    }
                    else
                    {
                        barMaxPrice = bar.Low;
                    }

                    if (trade.StopPrice != null && bar.High > trade.StopPrice)
                    {
                        barMinPrice = (double)trade.StopPrice;
                    }
                    else
                    {
                        barMinPrice = bar.High;
                    }

                    // Example: an entry of 50 with a bar Low of 47 and High of 51, and no target
                    // or stop, gives a max of 3 and a min of -1.
                    maxExcursion = (double)trade.ExecutionPrice - barMaxPrice;
                    minExcursion = (double)trade.ExecutionPrice - barMinPrice;
                }

                // The first sample starts from zero extremes at index 0. Later samples continue
                // from the highest-indexed entry, which MoreLinq's MaxBy returns as a sequence,
                // hence First.
                if (Excursions.Count > 0)
                {
                    lock (Excursions)
                    {
                        var latestExcursion = Excursions.MaxBy(x => x.Index).First();
                        mfe = latestExcursion.MFE;
                        mae = latestExcursion.MAE;
                        currentIndex = latestExcursion.Index + 1;
                    }
                }

                // Because both extremes start at zero, a bar wholly in profit leaves MAE at 0. MAE
                // can only fall and MFE can only rise.
                if (minExcursion < mae)
                {
                    mae = minExcursion;
                }

                if (maxExcursion > mfe)
                {
                    mfe = maxExcursion;
                }

                // Example: after (2, 1.5, -0.8), a bar with max 1.2 and min -1.0 adds (3, 1.5,
                // -1.0).
                Excursions.Add(new TradeExcursions(currentIndex, mfe, mae));
            }
        }
    }
}
