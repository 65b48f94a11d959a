/*
 * One log line tied to a symbol and a strategy, with its date kept as text.
 */
namespace DordeRo.Domain.Data
{
    public class SymbolLogEntry
    {
        public string Date { get; set; }
        public string Symbol { get; set; }
        public string Strategy { get; set; }
        public string Message { get; set; }
    }
}
