/*
 * Defines the serializable result of the breadth computation. PIndicatorMPBreadthValue holds one
 * date's above, inside and below counts plus three matching doubles. PIndicatorMPBreadth holds the
 * timeframe, an optional symbol title and the date-ordered list of those values.
 */
using System;
using System.Collections.Generic;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using ZeroFormatter;

namespace DordeRo.Domain.Analysis.PortfolioAnalysis.PortfolioIndicators
{
    [ZeroFormattable]
    public class PIndicatorMPBreadthValue
    {
        /// <summary>
        /// Index numbers fix each property's serialized slot, so renumbering or reusing one breaks
        /// reading data already written; ZeroFormatter also needs these properties to be virtual.
        /// </summary>
        [Index(0)]
        public virtual DateTime Date { get; set; }
        [Index(1)]
        public virtual int AboveCount { get; set; }
        [Index(2)]
        public virtual int InsideCount { get; set; }
        [Index(3)]
        public virtual int BelowCount { get; set; }

        [Index(4)]
        public virtual double AbovePercentage { get; set; }
        [Index(5)]
        public virtual double InsidePercentage { get; set; }
        [Index(6)]
        public virtual double BelowPercentage { get; set; }

        public void Initialize(DateTime date, int aboveCount, int insideCount, int belowCount, double abovePercentage,
                               double insidePercentage, double belowPercentage)
        {
            Date = date;
            AboveCount = aboveCount;
            InsideCount = insideCount;
            BelowCount = belowCount;
            AbovePercentage = abovePercentage;
            InsidePercentage = insidePercentage;
            BelowPercentage = belowPercentage;
        }
    }

    [ZeroFormattable]
    public class PIndicatorMPBreadth : PortfolioIndicator
    {
        /// <summary>
        /// Constant title with an empty setter, so a deserialized value is discarded and the getter
        /// keeps returning the same text.
        /// </summary>
        [Index(99)]
        public override string GeneralTitle
        {
            get { return "Market Profile Breadth"; }
            set { }
        }

        /// <summary>
        /// Reports MarketProfileBreadthWeighted and ignores sets; GetIndicator's lookup checks this
        /// value before casting.
        /// </summary>
        public override Enums.PortfolioIndicators Type
        {
            get { return Enums.PortfolioIndicators.MarketProfileBreadthWeighted; }
            set { }
        }

        [Index(100)]
        public virtual Timeframes Timeframe { get; set; }

        [Index(101)]
        public virtual List<PIndicatorMPBreadthValue> Data { get; set; }

        [Index(102)]
        public virtual string SymbolTitle { get; set; }

        /// <summary>
        /// Leaves SymbolTitle unchanged; the three-argument overload sets it.
        /// </summary>
        public void Initialize(Timeframes timeframe, List<PIndicatorMPBreadthValue> data)
        {
            Timeframe = timeframe;
            Data = data;
        }

        public void Initialize(string symbolTitle, Timeframes timeframe, List<PIndicatorMPBreadthValue> data)
        {
            SymbolTitle = symbolTitle;
            Timeframe = timeframe;
            Data = data;
        }
    }
}
