/*
 * Turns the generic TAIndicator record into small typed classes, one per indicator kind, because
 * its Values and Settings are untyped object lists. Each Parse method reads those lists by
 * position. It fills a group of fields only when the list has the count that group expects, then
 * casts each element to the field's type. Every Parse runs its reads inside a try with an empty
 * catch, so a bad cast ends reading early and the partly filled object is still returned.
 * TAIndicator also builds UniqueId by joining its Type with the text of every setting.
 */
using System;
using System.Collections.Generic;
using DordeRo.Domain.Enums;
using System.Windows.Media;
using Indicator.NCS.Data;

namespace DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators
{
    /// <summary>
    /// Holds divergence results as plain settable properties with no Parse and no logic of its own,
    /// so each field keeps its default (false, 0 or null) until a caller assigns it.
    /// </summary>
    public class IndicatorA1Divergency
    {
        public string PatternName { get; set; }
        public bool PatternIsBullish { get; set; }
        public double OscillatorOnChange { get; set; }
        public double LargerTFOscillatorOnChange { get; set; }
        public double RSI { get; set; }
        public bool isBullishDivergence { get; set; }
        public int DivergenceStartBar { get; set; }
        public double DivergenceStartRSI { get; set; }
        public bool IsKeyBar { get; set; }
        public TradeSides TradeSide { get; set; }
        public double Stop { get; set; }
    }

    /// <summary>
    /// Typed view of an indicator that carries two values, read into ValueAbove and ValueBelow, and
    /// four settings.
    /// </summary>
    public class IndicatorATRFromPrice
    {
        public double ValueAbove { get; set; }
        public double ValueBelow { get; set; }

        public double Multiplier { get; set; }
        public int Length { get; set; }
        public int BarDelay { get; set; }
        public PriceSource PriceSource { get; set; }

        public static IndicatorATRFromPrice Parse(TAIndicator indi)
        {
            // Null input yields null rather than an empty object, so callers must check the result
            // before use.
            if (indi == null)
            {
                return null;
            }

            IndicatorATRFromPrice parsedIndi = new IndicatorATRFromPrice();

            try
            {
                if (indi.Values.Count == 2)
                {
                    parsedIndi.ValueAbove = Convert.ToDouble(indi.Values[0]);
                    parsedIndi.ValueBelow = Convert.ToDouble(indi.Values[1]);
                }

                // Settings must be exactly four long and ordered price source, multiplier, length,
                // bar delay; any other count leaves all four at their defaults.
                if (indi.Settings.Count == 4)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    // The setting is converted to double, so a boxed int or a boxed double both
                    // work here.
                    parsedIndi.Multiplier = Convert.ToDouble(indi.Settings[1]);
                    // Unboxing with (int) needs a boxed int exactly. A boxed long or double throws
                    // InvalidCastException, which the catch absorbs, leaving Length and BarDelay
                    // at 0 while PriceSource and Multiplier are already set.
                    parsedIndi.Length = (int)indi.Settings[2];
                    parsedIndi.BarDelay = (int)indi.Settings[3];
                }
            }

            catch (Exception exc)
            {

            }

            // Reached both on success and after a swallowed exception, so a non-null result does
            // not show that the input had the expected shape.
            return parsedIndi;
        }
    }

    /// <summary>
    /// Pairs a TAIndicator with a name and a map from setting name to setting Type. DisplayName and
    /// ToString both return Name, so any text formatting of the container shows Name, which is null
    /// while unset.
    /// </summary>
    public class IndicatorContainer
    {
        public TAIndicator Indicator { get; set; }
        public string Name { get; set; }
        public string DisplayName { get { return Name; } }
        public Dictionary<string, Type> IndicatorSettings { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class IndicatorRollingRegression
    {
        public double Value { get; set; }
        public int Length { get; set; }

        public static IndicatorRollingRegression Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorRollingRegression parsedIndi = new IndicatorRollingRegression();

            try
            {
                // Uses at-least counts instead of the exact counts used elsewhere, so extra
                // elements are ignored: Values [2.5, 9] gives Value 2.5.
                if (indi.Values.Count >= 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                if (indi.Settings.Count >= 1)
                {
                    // A setting stored as a boxed double such as 20.0 throws on this (int)
                    // unboxing; the catch swallows it, and Length stays 0 while Value is already
                    // set.
                    parsedIndi.Length = (int)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorADXEMA
    {
        /// <summary>
        /// Decimal rather than double, unlike the other single-value indicators here.
        /// </summary>
        public decimal Value { get; set; }

        public int Length { get; set; }
        public int EMAPeriod { get; set; }

        public static IndicatorADXEMA Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorADXEMA parsedIndi = new IndicatorADXEMA();

            try
            {
                if (indi.Values.Count >= 1)
                {
                    // Convert.ToDecimal turns a boxed double 23.5 into 23.5m, whereas a direct
                    // (decimal) cast of that box would throw.
                    parsedIndi.Value = Convert.ToDecimal(indi.Values[0]);
                }

                // Needs at least two settings, read in order as length then EMA period; a single
                // setting leaves both at 0.
                if (indi.Settings.Count >= 2)
                {
                    parsedIndi.Length = (int)indi.Settings[0];
                    parsedIndi.EMAPeriod = (int)indi.Settings[1];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorADX
    {
        public double Value { get; set; }

        public int Length { get; set; }

        public static IndicatorADX Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorADX parsedIndi = new IndicatorADX();

            try
            {
                // Same at-least counts as IndicatorADXEMA.Parse, but Value is converted to double
                // and only one length setting is read.
                if (indi.Values.Count >= 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                if (indi.Settings.Count >= 1)
                {
                    parsedIndi.Length = (int)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorATR
    {
        public double Value { get; set; }

        public int Length { get; set; }

        public static IndicatorATR Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorATR parsedIndi = new IndicatorATR();

            try
            {
                // Exact counts of one value and one setting; a second value of any kind leaves
                // Value at 0.0.
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                if (indi.Settings.Count == 1)
                {
                    parsedIndi.Length = (int)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorEMA
    {
        public double Value { get; set; }
        public int Length { get; set; }
        public PriceSource PriceSource { get; set; }

        public static IndicatorEMA Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorEMA parsedIndi = new IndicatorEMA();

            try
            {
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                // Two settings, ordered price source then length. The enum cast needs a boxed
                // PriceSource; any other box throws and leaves both fields at their defaults.
                if (indi.Settings.Count == 2)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length = (int)indi.Settings[1];
                }
            }

            catch(Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorMA
    {
        public double Value { get; set; }
        public int Length { get; set; }
        public PriceSource PriceSource { get; set; }

        public static IndicatorMA Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorMA parsedIndi = new IndicatorMA();

            try
            {
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                // Same layout and checks as IndicatorEMA.Parse: one value, then two settings
                // ordered price source then length.
                if (indi.Settings.Count == 2)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length = (int)indi.Settings[1];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorN
    {
        public double Value { get; set; }
        public int Length { get; set; }

        public static IndicatorN Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorN parsedIndi = new IndicatorN();

            try
            {
                // One value and one setting, and each must be the only element of its list or it
                // is skipped.
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                if (indi.Settings.Count == 1)
                {
                    parsedIndi.Length = (int)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorNCS
    {
        public List<NCSIndicatorValue> Signals { get; set; }

        /// <summary>
        /// Starting with an empty list means Signals is not null unless Initialize is later given
        /// null.
        /// </summary>
        public IndicatorNCS()
        {
            Signals = new List<NCSIndicatorValue>();
        }

        public void Initialize(List<NCSIndicatorValue> signals)
        {
            // Stores the caller's list reference rather than a copy, so later changes to that list
            // show up in Signals; passing null sets Signals to null.
            this.Signals = signals;
        }
    }

    public class IndicatorOscillatorOnChange
    {
        public Timeframes Timeframe { get; set; }
        public int FastPeriod { get; set; }
        public PriceSource FastPriceSource { get; set; }
        public int SlowPeriod { get; set; }
        public PriceSource SlowPriceSource { get; set; }
        public int AddEMAPeriod { get; set; }
        public PriceSource AddEMAPriceSource { get; set; }
        public double Value { get; set; }
        public IndicatorOscillatorOnChange()
        {
        }

        public static IndicatorOscillatorOnChange Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorOscillatorOnChange parsedIndi = new IndicatorOscillatorOnChange();

            try
            {
                // Two values must be present, but only the first is read. (double) unboxing needs
                // a boxed double, so a boxed int 3 throws and Value stays 0.0.
                if (indi.Values.Count == 2)
                {
                    parsedIndi.Value = (double)indi.Values[0];
                }

                // Requires exactly three settings; the first is unboxed as a Timeframes value.
                if (indi.Settings.Count == 3)
                {
                    parsedIndi.Timeframe = (Timeframes)indi.Settings[0];
                    parsedIndi.FastPriceSource = (PriceSource)indi.Settings[1];
                    parsedIndi.FastPeriod = (int)indi.Settings[2];
                    parsedIndi.SlowPriceSource = (PriceSource)indi.Settings[1];
                    parsedIndi.SlowPeriod = (int)indi.Settings[2];
                    parsedIndi.AddEMAPriceSource = (PriceSource)indi.Settings[1];
                    parsedIndi.AddEMAPeriod = (int)indi.Settings[2];
                }
            }

            catch(Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorPriceOscillator
    {
        public int FastPeriod { get; set; }
        public PriceSource FastPriceSource { get; set; }
        public int SlowPeriod { get; set; }
        public PriceSource SlowPriceSource { get; set; }
        public double Value { get; set; }

        public static IndicatorPriceOscillator Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorPriceOscillator parsedIndi = new IndicatorPriceOscillator();

            try
            {
                if (indi.Values.Count == 2)
                {
                    // As in IndicatorOscillatorOnChange.Parse, two values are required and Value
                    // is unboxed directly from Values[0].
                    parsedIndi.Value = (double)indi.Values[0];
                }

                if (indi.Settings.Count == 3)
                {
                    parsedIndi.FastPriceSource = (PriceSource)indi.Settings[1];
                    parsedIndi.FastPeriod = (int)indi.Settings[2];
                    parsedIndi.SlowPriceSource = (PriceSource)indi.Settings[1];
                    parsedIndi.SlowPeriod = (int)indi.Settings[2];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorROC
    {
        public double Value { get; set; }

        public int Length { get; set; }
        public int Lookback { get; set; }

        public static IndicatorROC Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorROC parsedIndi = new IndicatorROC();

            try
            {
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                // Two settings ordered length then lookback, both of which must be boxed ints.
                if (indi.Settings.Count == 2)
                {
                    parsedIndi.Length = (int)indi.Settings[0];
                    parsedIndi.Lookback = (int)indi.Settings[1];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorRPC
    {
        public double Value { get; set; }

        public int Length { get; set; }
        public string BenchmarkSymbol { get; set; }

        public static IndicatorRPC Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorRPC parsedIndi = new IndicatorRPC();

            try
            {
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                // Settings are length then benchmark symbol. The (string) cast accepts null, so a
                // null symbol still parses. A non-string such as a boxed int throws, leaving
                // BenchmarkSymbol null with Length already set.
                if (indi.Settings.Count == 2)
                {
                    parsedIndi.Length = (int)indi.Settings[0];
                    parsedIndi.BenchmarkSymbol = (string)indi.Settings[1];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorRSI
    {
        public int Length { get; set; }
        public PriceSource PriceSource { get; set; }
        public double Value { get; set; }

        public static IndicatorRSI Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorRSI parsedIndi = new IndicatorRSI();

            try
            {
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                // Settings ordered price source then length, matching IndicatorEMA.Parse.
                if (indi.Settings.Count == 2)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length = (int)indi.Settings[1];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorStandardDeviation
    {
        public int Length { get; set; }
        public PriceSource PriceSource { get; set; }
        public MATypes MAType { get; set; }
        public double Value { get; set; }

        public static IndicatorStandardDeviation Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorStandardDeviation parsedIndi = new IndicatorStandardDeviation();

            try
            {
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = Convert.ToDouble(indi.Values[0]);
                }

                // Two settings leave MAType at its default, and three settings add MAType from the
                // third. Any other count, such as one or four, sets none of the three.
                if (indi.Settings.Count == 2)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length = (int)indi.Settings[1];
                }

                else if (indi.Settings.Count == 3)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length = (int)indi.Settings[1];
                    parsedIndi.MAType = (MATypes)indi.Settings[2];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorStandardDeviationCrossovers
    {
        public int Length1 { get; set; }
        public int Length2 { get; set; }
        public PriceSource PriceSource { get; set; }
        public MATypes MAType { get; set; }
        public double Value1 { get; set; }
        public double Value2 { get; set; }

        public static IndicatorStandardDeviationCrossovers Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorStandardDeviationCrossovers parsedIndi = new IndicatorStandardDeviationCrossovers();

            try
            {
                if (indi.Values.Count == 2)
                {
                    // Both values are unboxed directly, so they must be boxed doubles; if only
                    // Values[1] is wrong, Value1 is kept and Value2 stays 0.0.
                    parsedIndi.Value1 = (double)indi.Values[0];
                    parsedIndi.Value2 = (double)indi.Values[1];
                }

                // Three settings give the price source and two lengths, four add MAType, and other
                // counts skip settings entirely.
                if (indi.Settings.Count == 3)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length1 = (int)indi.Settings[1];
                    parsedIndi.Length2 = (int)indi.Settings[2];
                }

                else if (indi.Settings.Count == 4)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length1 = (int)indi.Settings[1];
                    parsedIndi.Length2 = (int)indi.Settings[2];
                    parsedIndi.MAType = (MATypes)indi.Settings[3];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorStandardDeviationPercentage
    {
        public int Length { get; set; }
        public PriceSource PriceSource { get; set; }
        public MATypes MAType { get; set; }
        /// <summary>
        /// Virtual, so a subclass may override it, and the assignment in Parse goes through that
        /// override.
        /// </summary>
        public virtual double Value { get; set; }

        public static IndicatorStandardDeviationPercentage Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorStandardDeviationPercentage parsedIndi = new IndicatorStandardDeviationPercentage();

            try
            {
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = (double)indi.Values[0];
                }

                // Same two-or-three settings rule as IndicatorStandardDeviation.Parse, with MAType
                // read only from a third setting.
                if (indi.Settings.Count == 2)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length = (int)indi.Settings[1];
                }

                else if (indi.Settings.Count == 3)
                {
                    parsedIndi.PriceSource = (PriceSource)indi.Settings[0];
                    parsedIndi.Length = (int)indi.Settings[1];
                    parsedIndi.MAType = (MATypes)indi.Settings[2];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorStochasticOscillator
    {
        public int PeriodK { get; set; }
        public int PeriodD { get; set; }
        public int Slowing { get; set; }
        public MATypes MAType { get; set; }
        public double KValue { get; set; }
        public double DValue { get; set; }

        public static IndicatorStochasticOscillator Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorStochasticOscillator parsedIndi = new IndicatorStochasticOscillator();

            try
            {
                if (indi.Values.Count == 2)
                {
                    parsedIndi.KValue = Convert.ToDouble(indi.Values[0]);
                    parsedIndi.DValue = Convert.ToDouble(indi.Values[1]);
                }

                // Exactly three settings in order K period, D period, slowing. MAType is not read
                // by this method and stays at its default.
                if (indi.Settings.Count == 3)
                {
                    parsedIndi.PeriodK = (int)indi.Settings[0];
                    parsedIndi.PeriodD = (int)indi.Settings[1];
                    parsedIndi.Slowing = (int)indi.Settings[2];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorTASBox
    {
        public double Top { get; set; }
        public double PoC { get; set; }
        public double Bot { get; set; }

        public static IndicatorTASBox Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorTASBox parsedIndi = new IndicatorTASBox();

            try
            {
                // Exactly three boxed doubles in order Top, PoC, Bot; settings are not read.
                if (indi.Values.Count == 3)
                {
                    parsedIndi.Top = (double)indi.Values[0];
                    parsedIndi.PoC = (double)indi.Values[1];
                    parsedIndi.Bot = (double)indi.Values[2];
                    
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorTASBoxTrend
    {
        public TrendTypes Trend { get; set; }
        public bool IsLive { get; set; }

        public static IndicatorTASBoxTrend Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorTASBoxTrend parsedIndi = new IndicatorTASBoxTrend();

            try
            {
                if (indi.Values.Count == 1)
                {
                    // Values[0] must be a boxed int code. 1 maps to Uptrend, -1 to Downtrend, and
                    // any other number, such as 0 or 2, to Flat.
                    int trend = (int)indi.Values[0];
                    parsedIndi.Trend = (trend == 1 ? TrendTypes.Uptrend : trend == -1 ? TrendTypes.Downtrend : TrendTypes.Flat);
                }

                if (indi.Settings.Count == 1)
                {
                    // The single setting must be a boxed bool.
                    parsedIndi.IsLive = (bool)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorTASBreadth
    {
        public DateTime Date { get; set; }
        public double Above { get; set; }
        public double Inside { get; set; }
        public double Below { get; set; }
        public MarketIndex Index { get; set; }

        public static IndicatorTASBreadth Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorTASBreadth parsedIndi = new IndicatorTASBreadth();

            try
            {
                // At least three values are needed: Above, Inside and Below, all as boxed doubles.
                if (indi.Values.Count >= 3)
                {
                    parsedIndi.Above = (double)indi.Values[0];
                    parsedIndi.Inside = (double)indi.Values[1];
                    parsedIndi.Below = (double)indi.Values[2];

                    // A fourth value, if present, is unboxed as the date. With values [0.4, 0.3,
                    // 0.3], Date stays DateTime.MinValue, and a fifth or later element is ignored.
                    if (indi.Values.Count > 3)
                    {
                        parsedIndi.Date = (DateTime)indi.Values[3];
                    }
                }

                if (indi.Settings.Count == 1)
                {
                    // A single setting is read as the MarketIndex.
                    parsedIndi.Index = (MarketIndex)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorTASRPC
    {
        public double Value { get; set; }

        public int Length { get; set; }

        public int Lookback { get; set; }
        public string BenchmarkSymbol { get; set; }

        public static IndicatorTASRPC Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorTASRPC parsedIndi = new IndicatorTASRPC();

            try
            {
                if (indi.Values.Count == 1)
                {
                    parsedIndi.Value = (double)indi.Values[0];
                }

                // Three settings ordered length, lookback, benchmark symbol. IndicatorRPC.Parse
                // differs: it has no lookback and reads the symbol second.
                if (indi.Settings.Count == 3)
                {
                    parsedIndi.Length = (int)indi.Settings[0];
                    parsedIndi.Lookback = (int)indi.Settings[1];
                    parsedIndi.BenchmarkSymbol = (string)indi.Settings[2];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    public class IndicatorTASTrend
    {
        public TrendTypes Trend { get; set; }
        public double TrendBreakPrice { get; set; }

        public static IndicatorTASTrend Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorTASTrend parsedIndi = new IndicatorTASTrend();

            try
            {
                if (indi.Values.Count == 2)
                {
                    // Uses the same trend-code mapping as IndicatorTASBoxTrend (1 up, -1 down,
                    // anything else flat). Trend is set before the price is unboxed, so a bad
                    // price still leaves Trend filled.
                    int trend = (int)indi.Values[0];
                    parsedIndi.Trend = (trend == 1 ? TrendTypes.Uptrend : trend == -1 ? TrendTypes.Downtrend : TrendTypes.Flat);
                    parsedIndi.TrendBreakPrice = (double)indi.Values[1];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

    /// <summary>
    /// Not full trend lines. Segment perpendicular trendlines which are bound by horizontal bounds.
    /// </summary>
    public class IndicatorTrendlines
    {
        public List<Trendline> Trendlines { get; set; }
        public double SwingPercent { get; set; }
        public double MarginOfError { get; set; }

        public static IndicatorTrendlines Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorTrendlines parsedIndi = new IndicatorTrendlines();

            try
            {
                if (indi.Values.Count == 1)
                {
                    // The single value must itself be a List<Trendline>. The cast keeps the same
                    // list reference, and any other list type throws, leaving Trendlines null.
                    parsedIndi.Trendlines = (List<Trendline>)indi.Values[0];
                }

                if (indi.Settings.Count == 2)
                {
                    // Two boxed doubles, swing percent then margin of error; a boxed int such as 5
                    // throws, leaving both at 0.0.
                    parsedIndi.SwingPercent = (double)indi.Settings[0];
                    parsedIndi.MarginOfError = (double)indi.Settings[1];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }

        /// <summary>
        /// Plain holder of an id, a level value and an integer strength; nothing in this class
        /// computes them.
        /// </summary>
        public class Trendline
        {
            public string Id { get; set; }
            public double Value { get; set; }
            public int Strength { get; set; }
        }
    }

    /// <summary>
    /// -1 trigger for closing longs, 1 trigger for opening long, 0 nothing.
    /// </summary>
    public class IndicatorZigZagPivots
    {
        public int Value { get; set; }
        public double SwingPercent { get; set; }

        public static IndicatorZigZagPivots Parse(TAIndicator indi)
        {
            if (indi == null)
            {
                return null;
            }

            IndicatorZigZagPivots parsedIndi = new IndicatorZigZagPivots();

            try
            {
                if (indi.Values.Count == 1)
                {
                    // Must be a boxed int. The cast does not limit the range, so a boxed 7 is
                    // stored as 7.
                    parsedIndi.Value = (int)indi.Values[0];
                }

                if (indi.Settings.Count == 1)
                {
                    // The single setting must be a boxed double.
                    parsedIndi.SwingPercent = (double)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }
}

//Alternative
namespace DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators.Alternative
{
    public class IndicatorRobinhoodPopularity
    {
        public DateTime Date { get; set; }
        public decimal Value { get; set; }
        public string Config { get; set; }

        public static IndicatorRobinhoodPopularity Parse(TAIndicator indi)
        {
            // No null check here: with null input, reading indi.Values throws inside the try, the
            // catch swallows it, and an instance with default fields comes back instead of null.
            IndicatorRobinhoodPopularity parsedIndi = new IndicatorRobinhoodPopularity();

            try
            {
                if (indi.Values.Count == 2)
                {
                    // Convert.ToDecimal accepts any numeric box, while the date in Values[1] must
                    // be a boxed DateTime.
                    parsedIndi.Value = Convert.ToDecimal(indi.Values[0]);
                    parsedIndi.Date = (DateTime)indi.Values[1];
                }

                if (indi.Settings.Count == 1)
                {
                    parsedIndi.Config = (string)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }

}

namespace DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators.Alternative.Astro
{
    public class IndicatorSunspots
    {
        public DateTime Date { get; set; }
        public decimal Value { get; set; }
        public string Config { get; set; }

        public static IndicatorSunspots Parse(TAIndicator indi)
        {
            // Same null behaviour as IndicatorRobinhoodPopularity.Parse: null input returns an
            // instance with default fields, not null.
            IndicatorSunspots parsedIndi = new IndicatorSunspots();

            try
            {
                if (indi.Values.Count == 2)
                {
                    // Direct (decimal) unboxing, so a boxed double throws and both Value and Date
                    // stay at their defaults, unlike the Convert.ToDecimal path in
                    // IndicatorRobinhoodPopularity.Parse.
                    parsedIndi.Value = (decimal)indi.Values[0];
                    parsedIndi.Date = (DateTime)indi.Values[1];
                }

                if (indi.Settings.Count == 1)
                {
                    parsedIndi.Config = (string)indi.Settings[0];
                }
            }

            catch (Exception exc)
            {

            }

            return parsedIndi;
        }
    }
}
namespace DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators
{
    /// <summary>
    /// Basic TA indicator. Can contain multiple values, it is up to you too cast to correct format to use it.
    /// </summary>
    public class TAIndicator
    {
        /// <summary>
        /// How thick should it be?
        /// </summary>
        public int LineThickness { get; set; }

        /// <summary>
        /// Where should we paint this indicator?
        /// </summary>
        public IndicatorLocations PaintLocation { get; set; }

        /// <summary>
        /// What type?
        /// </summary>
        public Indicators Type { get; set; }

        /// <summary>
        /// Date for this indicator.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// What timezone is date above in?
        /// </summary>
        public int Timezone { get; set; }

        /// <summary>
        /// Colors for the values.
        /// </summary>
        public List<System.Windows.Media.Color> ValueColors { get; set; }

        /// <summary>
        /// All values contained in the indicator.
        /// </summary>
        public List<object> Values { get; set; }

        /// <summary>
        /// Settings of the indicator.
        /// </summary>
        public List<object> Settings { get; set; }

        /// <summary>
        /// Unique id of the indicator. How to tell what value belongs to what settings.
        /// </summary>
        public string UniqueId
        {
            get
            {
                // Rebuilt on every read by string appends: the type name, a dash, then each
                // setting's ToString followed by a semicolon. Settings [PriceSource.Close, 14]
                // give the type name plus "-Close;14;". Values play no part, so two indicators
                // with the same type and settings share an id.
                string id = "";
                id += Type.ToString() + "-";

                // Settings must be non-null and hold no null elements, or this throws
                // NullReferenceException; an empty list gives just the type name and a dash.
                foreach (object setting in Settings)
                {
                    // Numbers format with the current culture, so a double 0.5 can appear as "0,5"
                    // under some cultures and change the id.
                    id += setting.ToString() + ";";
                }

                return id;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TAIndicator()
        {
            // Only these two get defaults. Values, Settings and ValueColors stay null until
            // assigned, and both UniqueId and the Parse methods read Settings or Values.
            LineThickness = 2;
            PaintLocation = IndicatorLocations.MainChart;
        }
    }
}
