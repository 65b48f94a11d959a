/*
 * Inputs for a loan analysis: the historical data file path, a platform that may be left unset,
 * and a log messenger.
 */
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;

namespace DordeRo.Domain.Data
{
    public class P2PLoanAnalyzerSettings
    {
        public string HistoricalLoanDataFile { get; set; }
        public P2PLoanPlatform? LoanPlatform { get; set; }
        public LogMessenger Log { get; set; }
    }
}
