/*
 * Abstract account whose Balance and NonTradeableMarginBalance setters notify observers on each
 * assignment. Subclasses supply the active and closed trade lists, and AllTrades holds trades
 * keyed by string. Only the constructor that takes a LogMessenger creates AllTrades and sets Log.
 */
using DordeRo.Domain.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace DordeRo.Domain.Inheritance
{
    // AMOUNT METHODS
    // All methods monitoring the current balance, profit, drawdown, etc of the account.
    public abstract class IAccount: IObservable
    {
        /// <summary>
        /// Leaves AllTrades and Log null; because it is internal, only derived classes in this
        /// assembly can use it.
        /// </summary>
        internal IAccount()
        {

        }

        public LogMessenger Log { get; set; }
        private decimal balance;
        public virtual decimal Balance
        {
            get { return balance; }
            set
            {
                balance = value;
                // Notifies on every set, even when the value is unchanged.
                this.Notify();
            }
        }

        #region Trades

        // TRADE VARAIBLES
        // Variables regarding the currently active/historical trades.

        public abstract List<ITrade> ActiveTrades { get; }

        public abstract List<ITrade> ClosedTrades { get; }

        /// <summary>
        /// Excluded from data-contract serialization, so a deserialized account may have this null.
        /// </summary>
        [IgnoreDataMember]
        public ConcurrentDictionary<string, ITrade> AllTrades { get; set; }
        
        #endregion

        private double nonTradeableMarginBalance;
        public double NonTradeableMarginBalance
        {
            get { return nonTradeableMarginBalance; }
            set
            {
                nonTradeableMarginBalance= value;
                Notify();
            }
        }

        /// <summary>
        /// Creates an empty AllTrades so trades can be added right away.
        /// </summary>
        public IAccount(LogMessenger log)
        {
            AllTrades = new ConcurrentDictionary<string, ITrade>();
            Log = log;
        }
    }
}
