/*
 * A single exported row that pairs a symbol with its signal text.
 */
namespace DordeRo.UX.Data
{
    public class SignalExportEntry
    {
        public string Symbol { get; set; }
        public string Signal { get; set; }
    }
}
