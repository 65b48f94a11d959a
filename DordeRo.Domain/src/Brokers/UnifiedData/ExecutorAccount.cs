using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;

namespace DordeRo.Domain.Brokers.UnifiedData
{
    /// <summary>
    /// Live broker account figures; every setter raises Notify so bound views refresh on each value
    /// change.
    /// </summary>
    public class ExecutorAccount : IAccount
    {
        private string accId;
        private string currency;
        private double equity;
        private double floatingPl;
        private double dailyPl;
        private double marginUsed;
        private double marginAvailable;
        private double marginRate;

        internal string ExecutorId { get; set; }
        /// <summary>
        /// The log goes to the base class, which the trade getters use for error reporting.
        /// </summary>
        public ExecutorAccount(LogMessenger log, string executorId) : base(log)
        {
            this.ExecutorId = executorId;
        }
        /// <summary>
        /// Contains the executor settings for this account.
        /// </summary>
        public ExecutorSettings ExecutionSettings { get; set; }
        public string AccId {
            get { return accId; }
            set { accId = value; Notify(); }
        }
        /// <summary>
        /// Contains the currency of the account.
        /// </summary>
        public string Currency {
            get { return currency; }
            set { currency = value; Notify(); }
        }
        /// <summary>
        /// Contains equity of the account (balance).
        /// </summary>
        public double Equity {
            get { return equity; }
            set { equity = value; Notify(); }
        }
        /// <summary>
        /// Contains floating P/L of the account.
        /// </summary>
        public double FloatingPL {
            get { return floatingPl; }
            set { floatingPl = value; Notify(); }
        }
        /// <summary>
        /// Contains daily P/L of the account.
        /// </summary>
        public double DailyPL {
            get { return dailyPl; }
            set { dailyPl = value; Notify(); }
        }
        /// <summary>
        /// Contains the total amount of margin currently used.
        /// </summary>
        public double MarginUsed {
            get { return marginUsed; }
            set { marginUsed = value; Notify(); }
        }
        /// <summary>
        /// Contains the amount of margin available.
        /// </summary>
        public double MarginAvailable {
            get { return marginAvailable; }
            set { marginAvailable = value; Notify(); }
        }
        /// <summary>
        /// Contains the margin rate, expressed as a fraction.
        /// </summary>
        public double MarginRate {
            get { return marginRate; }
            set { marginRate = value; Notify(); }
        }
        /// <summary>
        /// Contains all the active trades.
        /// </summary>
        public override List<ITrade> ActiveTrades
        {
            get
            {
                // Null or empty AllTrades yields a new empty list rather than null.
                if (AllTrades != null && AllTrades.Count > 0)
                {
                    var retrieved = false;
                    var trades = new List<ITrade>();
                    // Retries until a snapshot succeeds, since AllTrades may change while being
                    // copied; an error that repeats every time keeps this loop running.
                    while (!retrieved)
                    {
                        try
                        {
                            // Pending orders count as active alongside open trades.
                            trades = AllTrades.ToList().Where(x => x.Value.State == TradeStates.Open || x.Value.State == TradeStates.PendingExecution).Select(x => x.Value).ToList();
                            retrieved = true;
                        }
                        catch (Exception e)
                        {
                            retrieved = false;
                            // Logging goes through the WPF dispatcher, so this getter needs a
                            // running Application.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Log.AppendSilentError(e.ToString());
                            }));
                        }
                    }
                    return trades;
                }
                else
                {
                    return new List<ITrade>();
                }
            }
        }
        /// <summary>
        /// Contains all the closed trades.
        /// </summary>
        public override List<ITrade> ClosedTrades
        {
            get
            {
                if (AllTrades != null && AllTrades.Any())
                {
                    // Unlike ActiveTrades, this has no retry, so a change to AllTrades during
                    // enumeration throws to the caller.
                    return AllTrades.Where(x => x.Value.State == TradeStates.Closed).Select(x => x.Value).ToList();
                }
                else
                {
                    return new List<ITrade>();
                }
            }
        }
    }
}
