/*
 * Builds a portfolio-level breadth indicator. For each step of a timeframe, it checks the close of
 * the bar found for that date in each instrument against the Top and Bot bounds of its TASBoxes
 * indicator. It counts the instruments above, inside and below, and sums their capitalization.
 * MPBreadth.Weighted walks the dates and stores the result on the portfolio. InitIndicators runs
 * it once per timeframe of the first instrument, and GetIndicator returns a stored result,
 * computing and storing it first when the portfolio holds none for that timeframe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Domain.Analysis.PortfolioAnalysis.PortfolioIndicators;
using DordeRo.Domain.Analysis.TechnicalAnalysis;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.Analysis.PortfolioAnalysis
{
    public static class PortfolioAnalysis
    {
        public static void InitIndicators(Portfolio portfolio)
        {
            // Timeframes come from the first instrument only, so the portfolio needs at least one
            // instrument; other instruments lacking a given timeframe are skipped for it in
            // Weighted.
            foreach (var dataList in portfolio.Instruments[0].DataLists)
            {
                MPBreadth.Weighted(portfolio, dataList.Timeframe);
            }
        }

        public class MPBreadth
        {
            public static void Weighted(Portfolio portfolio, Timeframes timeframe)
            {
                // Computes the indicator and adds it to the portfolio; GetIndicator relies on
                // finding it in PortfolioIndicators afterwards.
                var MP = Weighted(portfolio.Instruments.ToList<IInstrument>(), timeframe);
                portfolio.AddPortfolioIndicator(MP);
            }
            public static PIndicatorMPBreadth Weighted(List<IInstrument> portfolioInstruments,
                                                       Timeframes timeframe)
            {
                // The start is the earliest first-bar date of the main-timeframe data across
                // instruments; Min throws if no instrument has any such data.
                var dateToStart = portfolioInstruments.Where(x => x.MainTFData != null && x.MainTFData.Data.Any()).Min(x => x.MainTFData.Data.First().Date);
                var indicatorValues = new List<PIndicatorMPBreadthValue>();

                // Runs up to the current local time, so each call scans from the earliest bar to
                // now; dates with no data produce no entry.
                while (dateToStart <= DateTime.Now)
                {
                    int numBelow = 0;
                    int numAbove = 0;
                    int numIn = 0;

                    double overBoardedCapitalization = 0;
                    double insideCapitalization = 0;
                    double underBoardedCapitalization = 0;
                  
                    foreach (var portfolioInstrument in portfolioInstruments)
                    {
                        // SingleOrDefault throws if an instrument holds two data lists for this
                        // timeframe.
                        var targetInstrumentFutureDataList = portfolioInstrument.DataLists.SingleOrDefault(x => x.Timeframe == timeframe);
                        if (targetInstrumentFutureDataList != null)
                        {
                            var dataEntry = Helpers.Common.GetAnyBarByDate(dateToStart, targetInstrumentFutureDataList);
                            if (dataEntry != null)
                            {
                                // The TASBoxes indicator is computed at this bar's index with no
                                // settings; a null parse result or a NaN bound leaves the
                                // instrument out of all three counts.
                                var mp = IndicatorTASBox.Parse(
                                    TA.GetIndicator(targetInstrumentFutureDataList,
                                                    dataEntry.BarIndex, Indicators.TASBoxes, new object[] { }));

                                if (mp != null)
                                {
                                    if (!double.IsNaN(mp.Top) && !double.IsNaN(mp.Bot))
                                    {
                                        // A close equal to Top or Bot counts as inside; only
                                        // strictly greater or smaller closes count as above or
                                        // below. Example: with Top 10, Bot 8 and close 10, the
                                        // instrument is inside.
                                        if (dataEntry.Close > mp.Top)
                                        {
                                            numAbove++;
                                            overBoardedCapitalization += portfolioInstrument.CapitalizationOfBenchmarkInstrument;
                                        }
                                        else if (dataEntry.Close < mp.Bot)
                                        {
                                            numBelow++;
                                            underBoardedCapitalization += portfolioInstrument.CapitalizationOfBenchmarkInstrument;
                                        }
                                        else
                                        {
                                            numIn++;
                                            insideCapitalization += portfolioInstrument.CapitalizationOfBenchmarkInstrument;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Dates where no instrument could be classified are left out rather than
                    // stored as zeros.
                    if (numAbove > 0 || numIn > 0 || numBelow > 0)
                    {
                        var indicatorValue = new PIndicatorMPBreadthValue();
                        // The capitalization sums are stored in AbovePercentage, InsidePercentage
                        // and BelowPercentage as they stand; nothing here divides them by a total.
                        indicatorValue.Initialize(dateToStart,
                                                  numAbove,
                                                  numIn,
                                                  numBelow,
                                                  overBoardedCapitalization,
                                                  insideCapitalization,
                                                  underBoardedCapitalization);
                        indicatorValues.Add(indicatorValue);
                    }

                    // Advances the cursor by one bar of the timeframe, e.g. h4 adds four hours and
                    // W adds seven days.
                    switch (timeframe)
                    {
                        case Timeframes.m1:
                            dateToStart = dateToStart.AddMinutes(1);
                            break;
                        case Timeframes.m5:
                            dateToStart = dateToStart.AddMinutes(5);
                            break;
                        case Timeframes.m15:
                            dateToStart = dateToStart.AddMinutes(15);
                            break;
                        case Timeframes.m30:
                            dateToStart = dateToStart.AddMinutes(30);
                            break;
                        case Timeframes.h1:
                            dateToStart = dateToStart.AddHours(1);
                            break;
                        case Timeframes.h4:
                            dateToStart = dateToStart.AddHours(4);
                            break;
                        case Timeframes.D:
                            dateToStart = dateToStart.AddDays(1);
                            break;
                        case Timeframes.W:
                            dateToStart = dateToStart.AddDays(7);
                            break;
                    }
                }

                var MP = new PIndicatorMPBreadth();

                MP.Initialize(timeframe, indicatorValues.OrderBy(x => x.Date).ToList());

                return MP;
            }
        }

        public static PortfolioIndicator GetIndicator(Portfolio portfolio, Enums.PortfolioIndicators type, object[] settings)
        {
            switch (type)
            {
                case Enums.PortfolioIndicators.MarketProfileBreadthWeighted:
                    {
                        // The as-cast yields null when settings[0] is not a Timeframes value, and
                        // the method then returns null.
                        var timeframe = settings[0] as Timeframes?;

                        if (timeframe != null)
                        {
                            // The Type check runs first, so the cast to PIndicatorMPBreadth only
                            // applies to entries of that type; SingleOrDefault throws if two such
                            // entries share this timeframe, e.g. after InitIndicators has run
                            // twice.
                            var pIndicator = portfolio.PortfolioIndicators.SingleOrDefault(x => x.Type == Enums.PortfolioIndicators.MarketProfileBreadthWeighted && 
                                                                                                ((PIndicatorMPBreadth)x).Timeframe == timeframe) as PIndicatorMPBreadth;

                            // Not stored yet: Weighted adds a new indicator to the portfolio, and
                            // the same query then retrieves it.
                            if (pIndicator == null)
                            {
                                MPBreadth.Weighted(portfolio, timeframe.Value);
                                pIndicator = portfolio.PortfolioIndicators.SingleOrDefault(x => x.Type == Enums.PortfolioIndicators.MarketProfileBreadthWeighted && 
                                                                                                ((PIndicatorMPBreadth)x).Timeframe == timeframe) as PIndicatorMPBreadth;
                            }

                            return pIndicator;
                        }
                        return null;
                    }
                // Every other indicator type returns null.
                default:
                    {
                        return null;
                    }
            }
        }

     
    }
}
