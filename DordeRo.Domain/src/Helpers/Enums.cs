/*
 * Defines one shared date-time format string and the enumerations the domain uses: brokers,
 * currencies, trade sides and states, execution results, chart timeframes and placement, indicator
 * kinds, loan status and portfolio roles. The types hold no behaviour. Each enum's members take
 * consecutive integer values from zero, and the only explicit value anywhere is a leading zero, so
 * inserting or reordering members shifts the number of every later member.
 */
using System;

namespace DordeRo.Domain.Helpers
{
    public static class Formats
    {
        /// <summary>
        /// Single quotes around each colon make it a literal character, so a culture's time
        /// separator never replaces it. HH is the 24-hour clock, so every formatted value has the
        /// same shape: four-digit year, month, day, a space, then hours, minutes and seconds.
        /// </summary>
        public const string DefaultDateTimeFormat = "yyyy-MM-dd HH':'mm':'ss";
    }
}

namespace DordeRo.Domain.Enums
{
    public enum BrokerIds
    {
        OANDA = 0,
        InteractiveBrokers,
        Kraken
    }

    [Serializable]
    public enum Currencies
    {
        EUR,
        USD,
        JPY,
        CAD,
        GBP,
        CHF
    }

    public enum TradeSides
    {
        /// <summary>
        /// Undefined comes last with value 3, so default(TradeSides) and any unset field read as
        /// Long, not Undefined.
        /// </summary>
        Long = 0,
        Short,
        Close,
        Undefined        
    }

    public enum VelteTecExecResultType
    {
        BuyLimit = 0,
        BuyStop,
        GoLongMarket,        
        SellLimit,
        SellStop,
        GoShortMarket,
        Close,
        ClosePartial,
        ModifyPosition,
        IncreasePositionMarket,
        Cancel,
        NoSignal,
        ERROR,
        ERRORFATAL
    }

    public enum TradeStates
    {
        Open = 0,
        PendingExecution,
        Canceled,
        TargetHit,
        StopHit,
        Closed,        
    }

    public enum TradeTypes
    {
        Market = 0,
        Limit        
    }

    public enum IndicatorLocations
    {
        MainChart = 0,
        MainChartNoRisers,
        BelowChartNoRange,
        BelowChartRange_0_100,
        BelowChartRange_neg100_100,
        MainChartHighDiamonds,
        MainChartUpDownArrows
    }

    public enum Timeframes
    {
        /// <summary>
        /// Values rise with period length from m1 (0) to Y (9). Other, Renko and Undefined follow
        /// as 10 to 12, so a numeric comparison ranks them above every fixed period.
        /// </summary>
        m1 = 0,
        m5,
        m15,
        m30,
        h1,
        h4,
        D,
        W,
        M,
        Y,
        Other,
        Renko,
        Undefined
    }

    public enum PriceSource
    {
        Open = 0,
        High,
        Low,
        Close                
    }

    public enum MATypes
    {
        Simple = 0,
        Smooth,
        Exponential
    }

    public enum TrendTypes
    {
        Uptrend = 0,
        Downtrend,
        Flat,
        Indeterminate
    }

    public enum TransactionTypes
    {
        Deposit,
        Withdrawal
    }
    
    public enum MarketIndex
    {
        SP500,
        NQ100,
        Undefined
    }

    public enum P2PLoanPlatform
    {
        FinBee
    }

    public enum P2PLoanStatus
    {
        Ok = 0,
        Late,
        Default,
        Repaid,
        Unknown
    }

    public enum Indicators
    {
        TASBoxes,
        TASTrend,
        TASBoxTrend,        
        MovingAverage,
        ExponentialMovingAverage,
        ATR,
        ATRFromPrice,
        RPC,
        TASRPC,
        TASROC,
        BBROC,
        BBRPC,
        N,
        LTForce,
        TASBreadth,
        RSI,
        PriceOscillator,
        OscillatorOnChange,
        NCS,
        StratA1Divergency,
        StandardDeviation,
        StandardDeviationPercentage,
        StandardDeviationCrossovers,
        StochasticOscillator,
        ZigZag,
        Trendlines,
        QuandlSunspots,
        RobinhoodPopularity,
        RobinhoodPopularityCorrelation,
        ADX,
        ADXMedian,
        ADXEMA,
        RollingRegression,
        ParabolicSAR        
    }

    public enum PortfolioIndicators
    {
        MarketProfileBreadthWeighted        
    }

    public enum PortfolioTypes
    {
        Backtester,
        Executor
    }
}
