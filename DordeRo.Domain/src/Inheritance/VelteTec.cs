/*
 * Abstract trading strategy, run once per bar. Execute binds the account, instrument and bar
 * index, and every other instance helper reads those three values. Open and active trades are
 * found by the exact runtime type of the account: backtest accounts match trades by Instrument.Id
 * and ExecutorAccount by Symbol. The bar-back helpers find the bar of another timeframe by taking
 * the last bar dated at or before the current main-timeframe bar and stepping back by position.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.StrategyExecution;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace DordeRo.Domain.Inheritance
{
    public abstract class VelteTec
    {
        // INSTANCE SPECIFIC
        // Non-static fields and methods for this VelteTec class
        // Used for all calculations
        #region Strategy Instance

        public IStrategyVendor StrategyVendor { get; set; }
        /// <summary>
        /// When set, each VelteTecResult built from this strategy stores a CloneEnum of it as
        /// TriggerSubStrategy.
        /// </summary>
        public object InitiatorSignal { get; set; } = null;
        /// <summary>
        /// Gets global strategy vendor properties
        /// </summary>
        public VelteTecSettings GlobalVendorSettings
        {
            // Returns null when no StrategyVendor is set rather than throwing.
            get
            {
                if (StrategyVendor == null)
                    return null;
                else return StrategyVendor.GlobalStrategySettings;
            }
        }
        /// <summary>
        /// StrategySettings is read from this control by CollectSettings.
        /// </summary>
        public abstract VelteTecSettingsControl StrategySettingsControl { get; }
        public VelteTecSettings StrategySettings { get; set; }
        private ITrade activeTrade;
        /// <summary>
        /// Recomputes from AllOpenTrades on every read and retries the whole read after any
        /// exception, returning only once an attempt completes.
        /// </summary>
        public ITrade LastOpenTrade { get {
                bool loaded = false;
                // Reset first so no open trades gives null; a value stored through the setter is
                // therefore replaced on the next read.
                activeTrade = null;
                while(!loaded)
                {
                    try
                    {
                        if (AllOpenTrades.Any())
                            activeTrade = AllOpenTrades.MaxBy(x=> x.ExecutionDate).First();
                        loaded = true;
                    } 
                    catch (Exception)
                    {
                        loaded = false;
                    }
                }
                return activeTrade;
            }
            set
            {
                activeTrade = value;
            }
        }
        /// <summary>
        /// Trades on this strategy's instrument whose State is Open. The account type is compared
        /// exactly with GetType, so a subclass of any of the three account types gets null.
        /// </summary>
        public List<ITrade> AllOpenTrades
        {
            get
            {
                if(Account.GetType() == typeof(Backtester))
                {
                    Backtester backtester = Account as Backtester;
                    return backtester.ActiveTrades.Where(x => (x as BacktesterTrade).Instrument.Id == Instrument.Id && x.State == TradeStates.Open).ToList();

                }
                else
                if (Account.GetType() == typeof(BacktesterOptimizer))
                {
                    var btOpt = Account as BacktesterOptimizer;
                    // An optimizer with no active trades falls through and returns null, while a
                    // Backtester with no matches returns an empty list.
                    if (btOpt != null && btOpt.ActiveTrades != null && btOpt.ActiveTrades.Any())
                    {
                        return btOpt.ActiveTrades.Where(x => (x as BacktesterTrade).Instrument.Id == Instrument.Id && x.State == TradeStates.Open).ToList();
                    }
                }
                if (Account.GetType() == typeof(ExecutorAccount))
                {
                    ExecutorAccount ea = Account as ExecutorAccount;
                    // Live trades are matched by Symbol, not by Id as in the backtest branches.
                    return ea.ActiveTrades.Where(x => (x as ExecutorTrade).Symbol == Instrument.Symbol && x.State == TradeStates.Open).ToList();
                }
                else return null;
            }
        }
        /// <summary>
        /// Same dispatch as AllOpenTrades but without the State filter, so trades in any state are
        /// included.
        /// </summary>
        public List<ITrade> AllActiveTrades
        {
            get
            {
                if (Account.GetType() == typeof(Backtester))
                {
                    Backtester backtester = Account as Backtester;
                    return backtester.ActiveTrades.Where(x => (x as BacktesterTrade).Instrument.Id == Instrument.Id).ToList();

                }
                else
                if (Account.GetType() == typeof(BacktesterOptimizer))
                {
                    var btOpt = Account as BacktesterOptimizer;
                    if (btOpt != null && btOpt.ActiveTrades != null && btOpt.ActiveTrades.Any())
                    {
                        return btOpt.ActiveTrades.Where(x => (x as BacktesterTrade).Instrument.Id == Instrument.Id).ToList();
                    }
                }
                if (Account.GetType() == typeof(ExecutorAccount))
                {
                    ExecutorAccount ea = Account as ExecutorAccount;
                    return ea.ActiveTrades.Where(x => (x as ExecutorTrade).Symbol == Instrument.Symbol).ToList();
                }
                else return null;
            }
        }
        /// <summary>
        /// True if any active trade is on this instrument, whatever its State. Gives false for an
        /// empty or null trade list or an unmatched account type.
        /// </summary>
        public bool IsInTrade
        {
            get
            {
                if (Account.GetType() == typeof(Backtester))
                {
                    Backtester backtester = Account as Backtester;
                    if (backtester != null && backtester.ActiveTrades != null && backtester.ActiveTrades.Any())
                    {
                        return backtester.ActiveTrades.Any(x => (x as BacktesterTrade).Instrument.Id == Instrument.Id);

                    }
                }
                if (Account.GetType() == typeof(BacktesterOptimizer))
                {
                    var btOpt = Account as BacktesterOptimizer;
                    if (btOpt != null && btOpt.ActiveTrades != null && btOpt.ActiveTrades.Any())
                    {
                        return btOpt.ActiveTrades.Any(x => (x as BacktesterTrade).Instrument.Id == Instrument.Id);
                    }
                }
                if (Account.GetType() == typeof(ExecutorAccount))
                {
                    ExecutorAccount ea = Account as ExecutorAccount;
                    if (ea != null && ea.ActiveTrades != null && ea.ActiveTrades.Any())
                    {
                        return ea.ActiveTrades.Any(x => (x as ExecutorTrade).Symbol == Instrument.Symbol);
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Set by Execute; it indexes Instrument.MainTFData.Data.
        /// </summary>
        public int CurrentBarIndex { get; set; }
        public Instrument Instrument { get; set; }
        public IAccount Account { get; set; }
        /// <summary>
        /// Null when CurrentBarIndex is at or past the end of the main-timeframe data, for example
        /// index 100 with 100 bars.
        /// </summary>
        public OHLCEntry CurrentBar
        {
            get
            {
                OHLCEntry value = null;
                if (CurrentBarIndex < Instrument.MainTFData.Data.Count)
                {
                    value = Instrument.MainTFData.Data[CurrentBarIndex];
                }
                return value;
            }
        }

        #endregion

        // STATIC PROPERIES
        // No backup, not used in any calculations.
        #region Basic properties

        public abstract VelteTec Clone();
        /// <summary>
        /// An unique ID for the serialized strategy
        /// Very important to have an accurate GUID here
        /// </summary>
        public abstract string Id { get; }
        /// <summary>
        /// Execute this strategy before (<0) or after (>0) the full strategy
        /// </summary>
        public abstract int StrategyTrumpLevel { get; }
        /// <summary>
        /// Update the indicators when the Results are calculated or not
        /// </summary>
        public abstract bool UpdateIndicatorsLive { get; }
        public abstract bool ExecuteOnBarOpen { get; }
        public abstract bool BacktesterFillLimitDayOfTrigger { get; }
        public abstract string StrategyName { get; }
        public abstract List<Timeframes> RequiredTimeframes { get; }

        #endregion

        /// <summary>
        /// Virtual no-op, so derived strategies override only if they need setup.
        /// </summary>
        public virtual void Initialize()
        {
            //Nothing needed to be initialized on the master strategy
        }

        /// <summary>
        /// Requires StrategySettingsControl to be non-null; it replaces StrategySettings with
        /// whatever the control builds.
        /// </summary>
        public void CollectSettings()
        {
            this.StrategySettings = this.StrategySettingsControl.CollectSettings();
        }

        /// <summary>
        /// Stores the context on both the strategy and the instrument. CurrentBar, the trade
        /// properties and the bar-back helpers depend on these values. The base returns null,
        /// meaning it produces no results itself.
        /// </summary>
        public virtual List<VelteTecResult> Execute(IAccount account, Instrument instrument, int barIndex)
        {
            this.Instrument = instrument;
            this.Instrument.Account = account;
            this.Instrument.BackesterBarIndex = barIndex;
            this.CurrentBarIndex = barIndex;
            this.Account = account;
            return null;
        }

        /// <summary>
        /// Negative indexes give null; there is no upper-bound check, so callers must keep the
        /// index below the data count.
        /// </summary>
        public OHLCEntry GetBarAtIndex(int index)
        {
            if (index >= 0)
            {
                return Instrument.MainTFData.Data[index];
            }
            else return null;
        }
        public OHLCEntry GetBarAtIndex(OHLCDataList data, int index)
        {
            if (index >= 0)
            {
                return data.Data[index];
            }
            else return null;
        }

        /// <summary>
        /// Uses the entry's BarIndex as its position in data.Data. Example: if the last bar at or
        /// before CurrentBar has BarIndex 10, barsBack 2 returns data.Data[8] and barsBack 11
        /// returns null.
        /// </summary>
        public OHLCEntry GetBarBack(OHLCDataList data, int barsBack)
        {
            if(data != null)
            {
                // Needs a non-null CurrentBar and scans the whole list on each call.
                OHLCEntry lastBefore = data.Data.LastOrDefault(x => x.Date <= CurrentBar.Date);
                if (lastBefore != null && lastBefore.BarIndex - barsBack >= 0)
                    return data.Data[lastBefore.BarIndex - barsBack];
            }
            return null;
        }

        /// <summary>
        /// Main timeframe only; barsBack 0 returns the current bar.
        /// </summary>
        public OHLCEntry GetBarBack(int barsBack)
        {
            if (CurrentBarIndex - barsBack >= 0)
            {
                return Instrument.MainTFData.Data[CurrentBarIndex - barsBack];
            }
            else return null;
        }
        /// <summary>
        /// Same lookup as GetBarBack on the weekly list; SingleOrDefault throws if the instrument
        /// holds more than one weekly list, and no weekly list gives null.
        /// </summary>
        public OHLCEntry GetWeeklyBarsBack(int barsBack)
        {
            OHLCDataList weeklyData = Instrument.DataLists.SingleOrDefault(x => x.Timeframe == Timeframes.W);
            if (weeklyData != null)
            {
                OHLCEntry lastBefore = weeklyData.Data.LastOrDefault(x => x.Date <= CurrentBar.Date);
                if (lastBefore != null && lastBefore.BarIndex - barsBack >= 0)
                    return weeklyData.Data[lastBefore.BarIndex - barsBack];
            }
            return null;
        }
        /// <summary>
        /// Daily counterpart of GetWeeklyBarsBack, with the same single-list rule.
        /// </summary>
        public OHLCEntry GetDailyBarsBack(int barsBack)
        {
            OHLCDataList dailyData = Instrument.DataLists.SingleOrDefault(x => x.Timeframe == Timeframes.D);
            if (dailyData != null)
            {
                OHLCEntry lastBefore = dailyData.Data.LastOrDefault(x => x.Date <= CurrentBar.Date);
                if (lastBefore != null && lastBefore.BarIndex - barsBack >= 0)
                    return dailyData.Data[lastBefore.BarIndex - barsBack];
            }
            return null;
        }
        public OHLCEntry GetH4BarsBack(int barsBack)
        {
            // Despite its name, dailyData holds the h4 list here.
            OHLCDataList dailyData = Instrument.DataLists.SingleOrDefault(x => x.Timeframe == Timeframes.h4);
            if (dailyData != null)
            {
                OHLCEntry lastBefore = dailyData.Data.LastOrDefault(x => x.Date <= CurrentBar.Date);
                if (lastBefore != null && lastBefore.BarIndex - barsBack >= 0)
                    return dailyData.Data[lastBefore.BarIndex - barsBack];
            }
            return null;
        }
    }
}
