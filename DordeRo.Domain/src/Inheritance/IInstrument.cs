/*
 * Holds one tradable instrument's contract settings together with its OHLC bar lists, one per
 * timeframe, and keeps those bars indexed and their indicators computed. Bar lists enter through
 * AddOrUpdateDataList. It sorts and de-duplicates them via IndexBars, which also derives
 * PairDecimals and Tick from the prices. It then rebuilds indicators through ReinitIndicators and
 * replaces any stored list of the same timeframe. Initialize copies another instrument by
 * rebuilding its bars and sending them down the same path. Bar lookups are relative to GetLastBar,
 * which follows BackesterBarIndex when the account is a Backtester and otherwise takes the latest
 * dated bar.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.StrategyExecution;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;
using ZeroFormatter;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;

namespace DordeRo.Domain.Inheritance
{
    [ZeroFormattable]
    public class IInstrument
    {
        /// <summary>
        /// Within this class it is read only by DeleteButtonVisible, which returns the same value.
        /// </summary>
        public bool IsDataSet { get; set; } = false;

        /// <summary>
        /// GetLastBar checks the exact runtime type of this account to decide whether to follow
        /// BackesterBarIndex.
        /// </summary>
        [XmlIgnore, JsonIgnore, IgnoreDataMember]
        public IAccount Account { get; set; }
        /// <summary>
        /// While Account is a Backtester, this is the position of the current bar in the main list,
        /// or in the list given to GetLastBar(data). An out-of-range value makes GetLastBar return
        /// null.
        /// </summary>
        public int BackesterBarIndex { get; set; }
        public virtual string DisplayName { get; set; }
        public virtual Data.ContractInformation ContractInformation { get; set; }

        public virtual bool DeleteButtonVisible 
        {
            get
            {
                if (IsDataSet)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public virtual bool AddToPortfButtonEnabled { get; set; } = false;

        public virtual decimal PointSize { get; set; }

        public virtual double CapitalizationOfBenchmarkInstrument { get; set; }
        public virtual string Id { get; set; }
        public virtual Timeframes MainTimeframe { get; set; }
        public virtual string Symbol { get; set; }

        public virtual int FullLotSize { get; set; }
        public virtual decimal Tick { get; set; }
        public virtual decimal Point { get; set; }
        public virtual int Multiplier { get; set; }

        /// <summary>
        /// Null means unset, and PricePerPoint then reports 1.
        /// </summary>
        [XmlIgnore, JsonIgnore, IgnoreDataMember]
        private double? pricePerPoint;

        internal virtual int MaintenanceMarginMultiplier { get; set; }
        public virtual int PairDecimals { get; set; }

        internal virtual double MetatraderMinTradeVolume { get; set; }
        internal virtual double MetatraderMaxTradeVolume { get; set; }
        internal virtual double MetatraderTradeVolumeStep { get; set; }

        public virtual double MinTradeVolume { get; set; }  
        public virtual double MaxTradeVolume { get; set; } 
        public virtual double TradeVolumeStep { get; set; }

        /// <summary>
        /// The getter always derives the value from TradeVolumeStep through Common.GetDecimals, and
        /// assignments have no effect.
        /// </summary>
        public virtual int TradeVolumeStepDecimals 
        {
            get
            {
                return Common.GetDecimals(TradeVolumeStep, 0);

            }
            set
            {

            }   
        }

        public virtual string InnerSymbol { get; set; }
        public virtual int LotDecimals { get; set; }

        private IInstrument _benchmarkInstrument;

        /// <summary>
        /// Setting a benchmark copies this instrument's current MainTimeframe onto it, but a later
        /// change to MainTimeframe is not pushed to the benchmark. CalculateIndicators reads the
        /// benchmark's list of the same timeframe for BBRPC, so the benchmark must be set before
        /// that indicator is computed.
        /// </summary>
        public virtual IInstrument BenchmarkInstrument 
        {
            get{ return _benchmarkInstrument; }
            set
            {
                _benchmarkInstrument = value;

                if (_benchmarkInstrument != null)
                {
                    _benchmarkInstrument.MainTimeframe = MainTimeframe;
                }
            }
        }

        private int maxBuyLeverage;
        /// <summary>
        /// A stored 0, which is the default, reads as 1. Any other value, negative ones included,
        /// is returned as stored.
        /// </summary>
        public int MaxBuyLeverage
        {
            get
            {
                if (maxBuyLeverage == 0)
                {
                    return 1;
                }
                else
                {
                    return maxBuyLeverage;
                }
            }
            set
            {
                maxBuyLeverage = value;
            }
        }
        private int maxSellLeverage;
        /// <summary>
        /// Follows the same rule as MaxBuyLeverage: a stored 0 reads as 1.
        /// </summary>
        public int MaxSellLeverage
        {
            get
            {
                if (maxSellLeverage == 0)
                {
                    return 1;
                }
                else
                {
                    return maxSellLeverage;
                }
            }
            set
            {
                maxSellLeverage = value;
            }
        }

        

        /// <summary>
        /// Reads 1 until a value is set. Initialize copies the getter's result, so a copy of an
        /// unset instrument stores an explicit 1.
        /// </summary>
        public virtual double PricePerPoint
        {
            get
            {
                if (!pricePerPoint.HasValue)
                {
                    return 1;
                }
                else
                return (double)pricePerPoint;
            }
            set
            {
                pricePerPoint = value;
            }
        }

        /// <summary>
        /// ZeroFormatter serializes the members marked with Index, and these three carry indices 17
        /// to 19.
        /// </summary>
        [Index(17)]
        public virtual List<OHLCDataList> DataLists { get; set; }

        /// <summary>
        /// Finds the list whose Timeframe equals MainTimeframe, or null when DataLists is null or
        /// has no such list. SingleOrDefault throws if two lists share that timeframe.
        /// AddOrUpdateDataList removes the old list before adding a new one, which keeps one list
        /// per timeframe. The setter discards values.
        /// </summary>
        [Index(18)]
        public virtual OHLCDataList MainTFData 
        {
            get
            {
                if(DataLists != null)
                {
                   return DataLists.SingleOrDefault(x => x.Timeframe == MainTimeframe);
                }
                else
                    return null;
            }
            set
            {

            }
        }

        /// <summary>
        /// Indicator templates taken from the last bar of a list. CalculateIndicators recomputes
        /// each one from its Type and Settings.
        /// </summary>
        [Index(19)]
        public virtual List<TAIndicator> AvailableIndicators { get; set; }

        /// <summary>
        /// AddOrUpdateDataList sets these for main-timeframe updates. IsFirstData is set when no
        /// main bars existed yet, and NewCandle when the incoming data ends later than the stored
        /// main data.
        /// </summary>
        internal bool IsFirstData = false;
        internal bool NewCandle = false;
        public virtual int DatabaseId { get; set; } = 0;

        /// <summary>
        /// Guards ReinitIndicators against nested calls: a call made while one is running does
        /// nothing.
        /// </summary>
        private bool reinitingIndis = false;

        public IInstrument()
        {

        }


        /// <summary>
        /// MainTimeframe is assigned before BenchmarkInstrument, so the benchmark setter receives
        /// the copied timeframe. The benchmark is set before the loop because CalculateIndicators
        /// needs it for BBRPC. The benchmark object is shared with the source, not copied. The
        /// source's DataLists must not be null, since the loop enumerates it.
        /// </summary>
        public void Initialize(IInstrument instrument)
        {
            Id = instrument.Id;
            PairDecimals = instrument.PairDecimals;
            FullLotSize = instrument.FullLotSize;
            MainTimeframe = instrument.MainTimeframe;
            MaxTradeVolume = instrument.MaxTradeVolume;
            MetatraderMaxTradeVolume = instrument.MetatraderMaxTradeVolume;
            MetatraderMinTradeVolume = instrument.MetatraderMinTradeVolume;
            MetatraderTradeVolumeStep = instrument.MetatraderTradeVolumeStep;
            MinTradeVolume = instrument.MinTradeVolume;
            Tick = instrument.Tick;
            Tick = instrument.Tick;
            Point = instrument.Point;
            PricePerPoint = instrument.PricePerPoint;
            Symbol = instrument.Symbol;
            TradeVolumeStep = instrument.TradeVolumeStep;
            MaxBuyLeverage = instrument.MaxBuyLeverage;
            MaxSellLeverage = instrument.MaxSellLeverage;
            ContractInformation= instrument.ContractInformation;
            DisplayName = instrument.DisplayName;

            DataLists = new List<OHLCDataList>();
            ContractInformation = instrument.ContractInformation;
            BenchmarkInstrument = instrument.BenchmarkInstrument;

            // Each bar is rebuilt from its date and OHLCV values only, so indicators and BarIndex
            // are not copied. AddOrUpdateDataList then re-indexes the bars, and the indicators
            // found on the source's last bar are computed again.
            foreach(OHLCDataList dl in instrument.DataLists)
            {
                List<OHLCEntry> wip = new List<OHLCEntry>();

                foreach(OHLCEntry entry in dl.Data)
                {
                    OHLCEntry tmp = new OHLCEntry();
                    tmp.Initialize(entry.Date, entry.Open, entry.High, entry.Low, entry.Close, entry.Volume);
                    wip.Add(tmp);
                }

                OHLCDataList wiplist = new OHLCDataList();
                wiplist.Initialize(dl.Timeframe, wip, dl.Log);
                AddOrUpdateDataList(wiplist);
                CollectAvailableIndicators(dl);
                CalculateIndicators(wiplist);
            }
        }

        /// <summary>
        /// Requires DataLists to be non-null.
        /// </summary>
        public void IndexBars()
        {
            foreach (var data in DataLists)
            {
                IndexBars(data);
            }
        }

        /// <summary>
        /// Removes duplicate dates, keeping the entry that appears last for each date. It then
        /// sorts by ascending date and sets each bar's BarIndex to its position, so
        /// data.Data[bar.BarIndex] is that bar, which GetBarBack relies on. Example: dates 10:00,
        /// 09:00, 10:00 become 09:00 at index 0 and the second 10:00 entry at index 1.
        /// </summary>
        public void IndexBars(OHLCDataList data)
        {
            data.Data = data.Data.GroupBy(x => x.Date).Select(x => x.Last()).ToList();

            data.Data = data.Data.OrderBy(x => x.Date).ToList();

            for (int i = data.Data.Count - 1; i >= 0; i--)
            {
                data.Data[i].BarIndex = i;
                // The smallest pip and the largest decimal count over the bar's four prices feed
                // the instrument-wide Tick and PairDecimals below.
                decimal minPip = new decimal[] { Common.GetPip(data.Data[i].Open), Common.GetPip(data.Data[i].High), Common.GetPip(data.Data[i].Low), Common.GetPip(data.Data[i].Close) }.Min();
                int pairDecimals = new int[] { Common.GetDecimals(data.Data[i].Open), Common.GetDecimals(data.Data[i].High), Common.GetDecimals(data.Data[i].Low), Common.GetDecimals(data.Data[i].Close) }.Max();

                // PairDecimals changes only when it is unset or a bar shows more decimals. For a
                // contract whose Type is anything but "STK" the new value is always 2. When the
                // type is "STK" or ContractInformation is null, the bar's decimal count is used.
                if (PairDecimals <= 0 || pairDecimals > PairDecimals)
                {
                    if (ContractInformation != null && ContractInformation.Type != "STK")
                    {
                        PairDecimals = 2;
                    }
                    else
                    {
                        PairDecimals = pairDecimals;
                    }
                }

                // Tick only moves down. After the loop it holds the smaller of a preset positive
                // Tick and the smallest pip seen on any bar.
                if (Tick <= 0 || minPip < Tick)
                {
                    Tick = minPip;
                }
            }
        }

        /// <summary>
        /// Looks up an index in the main timeframe list, giving null when the index is out of range
        /// or there is no main list.
        /// </summary>
        public OHLCEntry GetBarByIndex(int index)
        {
            return GetBarByIndex(index, MainTFData);
        }
        

        public OHLCEntry GetBarBack(int barsBack)
        {
            return GetBarBack(MainTFData, barsBack);
        }

        /// <summary>
        /// Returns null when data is null, there is no anchor, or no bar in data is dated at or
        /// before the anchor. Example: anchor dated 12:00 and data's last bar at or before it at
        /// 11:00 with BarIndex 40; barsBack 3 returns data.Data[37].
        /// </summary>
        public OHLCEntry GetBarBack(OHLCDataList data, int barsBack)
        {
            if (data != null)
            {
                // The anchor is GetLastBar(), which reads the main timeframe or the backtester
                // index. The list passed in is aligned to it by date, as the strategies do, so
                // barsBack counts from the last bar of data dated at or before the anchor.
                OHLCEntry anchor = GetLastBar();
                OHLCEntry last = anchor == null ? null : data.Data.LastOrDefault(x => x.Date <= anchor.Date);

                if (last != null)
                {
                    // A negative result means the request reaches before the first bar, and the
                    // method returns null.
                    if (last.BarIndex - barsBack >= 0)
                    {
                        return data.Data[last.BarIndex - barsBack];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Any failure, such as a negative or too-large index or null data, is caught and gives
        /// null.
        /// </summary>
        public OHLCEntry GetBarByIndex(int index, OHLCDataList data)
        {
            try
            {
                OHLCEntry result = data.Data[index];
                return result;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Seconds and milliseconds are dropped on both sides, so matching is to the minute. If two
        /// bars fall in the same minute, SingleOrDefault throws and the catch returns null.
        /// </summary>
        public OHLCEntry GetExactBarByDate(DateTime date, OHLCDataList data)
        {
            try
            {
                date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, 0);
                var result = data.Data.SingleOrDefault(x => (new DateTime(x.Date.Year, x.Date.Month, x.Date.Day, x.Date.Hour, x.Date.Minute, 0, 0)) == date);
                return result;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Falls back to the first bar, in list order, dated after the given minute. Once IndexBars
        /// has sorted the list, that is the next later bar. Gives null past the last bar or when
        /// two bars share the minute.
        /// </summary>
        public OHLCEntry GetAnyBarByDate(DateTime date, OHLCDataList data)
        {
            try
            {
                date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, 0);
                var result = data.Data.SingleOrDefault(x => (new DateTime(x.Date.Year, x.Date.Month, x.Date.Day, x.Date.Hour, x.Date.Minute, 0, 0)) == date);
                if (result == null)
                    result = data.Data.FirstOrDefault(x => (new DateTime(x.Date.Year, x.Date.Month, x.Date.Day, x.Date.Hour, x.Date.Minute, 0, 0)) > date);

                return result;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// In a backtest the current bar is the one at BackesterBarIndex, not the latest. The type
        /// check is exact, so subclasses of Backtester are not matched. Otherwise it returns the
        /// bar with the greatest date, taking the first one on a tie.
        /// </summary>
        public OHLCEntry GetLastBar()
        {
            try
            {
                if (MainTFData != null && MainTFData.Data != null && MainTFData.Data.Count > 0)
                {
                    if(Account != null)
                    {
                        if(Account.GetType() == typeof(Backtester))
                        {
                            return GetBarByIndex(BackesterBarIndex, MainTFData);
                        }
                    }
                   
                    return MainTFData.Data.MaxBy(x => x.Date).First();
                }

                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// In a backtest BackesterBarIndex is used as a position in this list, so the result
        /// matches the main-timeframe bar only when the two lists line up.
        /// </summary>
        public OHLCEntry GetLastBar(OHLCDataList data)
        {
            try
            {
                if (data != null && data.Data != null && data.Data.Count > 0)
                {
                    if (Account != null)
                    {
                        if (Account.GetType() == typeof(Backtester))
                        {
                            return GetBarByIndex(BackesterBarIndex, data);
                        }
                    }

                    return data.Data.MaxBy(x => x.Date).First();
                }

                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// Replaces AvailableIndicators with the indicators stored on the list's last entry, which
        /// after IndexBars is the latest bar. Null or empty data leaves the list empty.
        /// </summary>
        internal void CollectAvailableIndicators(OHLCDataList data)
        {
            if (AvailableIndicators == null)
            {
                AvailableIndicators = new List<TAIndicator>();
            }

            if (AvailableIndicators.Any())
            {
                AvailableIndicators.Clear();
            }

            if (data != null && data.Data.Any())
            {
                var last = data.Data.Last();

                if (last.Indicators != null)
                {
                    foreach (var ind in last.Indicators.Values)
                    {
                        AvailableIndicators.Add(ind);
                    }
                }
            }
        }

        public void CollectAvailableIndicators()
        {
            CollectAvailableIndicators(MainTFData);
        }

        /// <summary>
        /// Templates must be collected before RemoveIndicators strips them from the bars, or
        /// nothing would be left to recompute.
        /// </summary>
        public void ReinitIndicators(OHLCDataList data)
        {
            if (!reinitingIndis)
            {
                reinitingIndis = true;
                CollectAvailableIndicators(data);
                RemoveIndicators(data);
                CalculateIndicators(data);
                reinitingIndis = false;
            }
        }

        /// <summary>
        /// Requires DataLists to be non-null.
        /// </summary>
        public void ReinitAllIndicators()
        {
            foreach (var data in DataLists)
            {
                ReinitIndicators(data);
            }
        }

        /// <summary>
        /// Each template is recomputed over the whole list, with DateTime.Now as the date argument.
        /// BBRPC takes its first two settings plus the benchmark's list of the same timeframe, so
        /// BenchmarkInstrument must be set. Every other type passes all its settings. An empty list
        /// is skipped.
        /// </summary>
        internal virtual void CalculateIndicators(OHLCDataList data)
        {
            if (data.Data.Count > 0)
            {
                foreach (var ind in AvailableIndicators)
                {
                    if (ind.Type == Indicators.BBRPC)
                    {
                        TA.GetIndicator(data, DateTime.Now, ind.Type, ind.Settings[0], ind.Settings[1], BenchmarkInstrument.DataLists.SingleOrDefault(x => x.Timeframe == data.Timeframe));
                    }
                    else
                    {
                        TA.GetIndicator(data, DateTime.Now, ind.Type, ind.Settings.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// LTForce and TASBreadth entries stay on the bars. They are still collected beforehand, so
        /// CalculateIndicators computes them again too. Bars with null Indicators are skipped.
        /// </summary>
        private void RemoveIndicators(OHLCDataList data)
        {
            foreach (var bar in data.Data)
            {
                if (bar.Indicators != null)
                {
                    var toDelete = bar.Indicators.Where(x => x.Value.Type != Indicators.LTForce && x.Value.Type != Indicators.TASBreadth).Select(y => y.Key);

                    foreach (var del in toDelete)
                    {
                        TAIndicator dummy;
                        bar.Indicators.TryRemove(del, out dummy);
                    }
                }
            }
        }

        /// <summary>
        /// The flags compare against the stored main list before it is replaced. Example: stored
        /// main data ends at 10:00 and incoming data ends at 10:05, so NewCandle is true. Incoming
        /// data ending at 10:00 leaves it false.
        /// </summary>
        public void AddOrUpdateDataList(OHLCDataList dataList)
        {
            if (dataList.Timeframe == MainTimeframe)
            {
                IsFirstData = false;
                NewCandle = false;

                if (MainTFData == null || !MainTFData.Data.Any())
                {
                    IsFirstData = true;

                }
                else if (dataList.Data.Any())
                {
                    var dlLast = dataList.Data.MaxBy(x => x.Date).First();
                    var mainLast = MainTFData.Data.MaxBy(x => x.Date).First();

                    if (dlLast.Date > mainLast.Date)
                    {
                        NewCandle = true;
                    }
                }
            }

            // The snapshot is taken under a lock on the incoming list object, and Data then points
            // to a new sorted list.
            lock (dataList.Data)
            {
                dataList.Data = dataList.Data.ToArray().OrderBy(x => x.Date).ToList();
            }
            
            if (dataList != null && dataList.Data.Any())
            {
                // Bars are indexed and indicators rebuilt before the list is stored.
                IndexBars(dataList);
                ReinitIndicators(dataList);
            }

            if (DataLists != null)
            {
                // Dropping any existing list for this timeframe keeps MainTFData's SingleOrDefault
                // from seeing two matches.
                DataLists.RemoveAll(x => x.Timeframe == dataList.Timeframe);
            }
            else
            {
                DataLists = new List<OHLCDataList>();
            }

            // A new OHLCDataList built from the caller's timeframe, bars and log is stored instead
            // of the caller's object.
            OHLCDataList tmp = new OHLCDataList();
            tmp.Initialize(dataList.Timeframe, dataList.Data, dataList.Log);
            DataLists.Add(tmp);
        }
    }
}
