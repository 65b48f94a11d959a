/*
 * Gathers the options one strategy executor runs with: the broker, the triggers that start an
 * execution, market and trading hours, account credentials, local caching of history, extra
 * instruments, and logging and notification switches. Apart from IsMarketOpen, every member is a
 * plain auto-property, so all behavior lives in code that reads these values.
 */
using System;

using DordeRo.Domain.Inheritance;
using DordeRo.Domain.Brokers.UnifiedData;
using System.Collections.Generic;
using System.Windows;
using DordeRo.Domain.Helpers;

namespace DordeRo.Domain.Data
{
    public class ExecutorSettings : StrategyExecutionSettings
    {
        #region Properties
        public ExecutorPositionsControl PositionsView { get; set; }
        public ExecutorChartsControl ChartView { get; set; }

        public Broker Broker { get; set; }

        public bool ReexecuteAfterFullClose { get; set; }
        public bool ExecuteOnNewBar { get; set; }
        public bool ExecuteOnNewData { get; set; }
        public bool ExecuteAtGivenTime { get; set; }

        public bool ExecuteLive { get; set; }
        public bool ExecuteEveryXSecs { get; set; }
        public int ExecuteEverySecs { get; set; }
        /// <summary>
        /// These nullable times stay null unless set, and IsMarketOpen treats a missing open or
        /// close time as closed.
        /// </summary>
        public DateTime? ExecTime { get; set; }
        public DateTime? MarketOpenTime { get; set; }
        public DateTime? MarketCloseTime { get; set; }
        public string AccountId { get; set; }
        public string APIKey { get; set; }
        public string APISecret { get; set; }
        public string ExecutionLogOutput { get; set; }

        public bool UseCurrentBarAs0Index { get; set; }
        public bool AfterHoursSignalGenEnabled { get; set; }
        public bool ReadHistoricalFromLocalDB { get; set; }
        public bool CacheHistoricalToLocalDB { get; set; }
        public TimeSpan TimeBeforeMarketCloseToExecActions { get; set; }
        public TimeSpan TimeAfterMarketOpenToExecActions { get; set; }
        public bool AfterMarketOpenActionsEnabled { get; set; }
        public bool BeforeMarketCloseActionsEnabled { get; set; }
        public DateTime? TradingStartTime { get; set; }

        public List<Instrument> AdditionalInstruments { get; set; }

        public bool DetailedSymbolLogsEnabled { get; set; }
        public bool SendNotificationEmails { get; set; }

        public string KrakenBaseCurrency { get; set; }

        public bool MarketOpen24Hours { get; set; }

        public bool IgnoreBadTicks { get; set; }
        /// <summary>
        /// Compares only the time of day on the local clock and ignores the dates in the stored
        /// open and close values. Both bounds are strict, so the exact open or close instant counts
        /// as closed. Example: with open 09:30 and close 16:00, a time of 12:00 gives true and
        /// 09:30 gives false. A window that crosses midnight, such as open 22:00 and close 06:00,
        /// never returns true, because no time is both after 22:00 and before 06:00.
        /// </summary>
        public bool IsMarketOpen
        {
            get
            {
                DateTime time = System.DateTime.Now;
                if (MarketOpenTime.HasValue && MarketCloseTime.HasValue && time.TimeOfDay > MarketOpenTime.Value.TimeOfDay && time.TimeOfDay < MarketCloseTime.Value.TimeOfDay)
                {
                    return true;
                }
                return false;
            }
        }

        public bool DuplicateTradeCheckEnabled { get; set; }
        #endregion
    }
}
