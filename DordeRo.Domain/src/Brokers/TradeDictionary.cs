/*
 * Groups trades in lists keyed by an executor id and answers lookups by symbol, side and margin
 * flag. Add creates a list on first use, Clear empties a list but keeps its key, and the getters
 * return an empty list for an unknown executor.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Brokers
{
    public class TradeDictionary
    {
        public Dictionary<string, List<ExecutorTrade>> Trades { get; set; } = new Dictionary<string, List<ExecutorTrade>>();

        public void Add(string key, ExecutorTrade value)
        {
            if (Trades.ContainsKey(key))
            {
                List<ExecutorTrade> trades = Trades[key];
                // Duplicates are not checked, so the same trade can be listed twice.
                trades.Add(value);
            }
            else
            {
                var trades = new List<ExecutorTrade>();
                trades.Add(value);
                Trades.Add(key, trades);
            }
        }

        public void Clear(string executorId)
        {
            if (Trades.ContainsKey(executorId))
            {
                // The key remains, so later Adds reuse this list.
                Trades[executorId].Clear();
            }
        }

        public ExecutorTrade GetTrade(string executorId , string symbol, TradeSides side)
        {
            List<ExecutorTrade> trades;
            if (!Trades.TryGetValue(executorId, out trades))
            { return null; }
            // SingleOrDefault throws when more than one trade shares the symbol and side, so each
            // executor must hold at most one such trade.
            return trades.SingleOrDefault(x => x.Symbol == symbol && x.Side == side);
        }

        public List<ExecutorTrade> GetSameSymbolTrades(string executorId, string symbol, bool isMargin)
        {
            List<ExecutorTrade> trades;
            if (!Trades.TryGetValue(executorId, out trades))
            { return new List<ExecutorTrade>(); }
            // Matches either InnerSymbol or Symbol together with the margin flag, and returns a
            // new list.
            return trades.Where(x => (x.Instrument.InnerSymbol == symbol || x.Instrument.Symbol == symbol) && x.IsMargin == isMargin).ToList();
        }

        public List<ExecutorTrade> GetTrades(string executorId)
        {
            List<ExecutorTrade> trades;
            if (!Trades.TryGetValue(executorId, out trades))
            { return new List<ExecutorTrade>(); }
            // Returns the stored list itself, so changes made by the caller change the dictionary.
            // The empty list for an unknown id is not stored.
            return trades;
        }
    }
}
