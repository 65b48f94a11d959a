/*
 * Holds the options for building a portfolio from a CSV file: the portfolio name, the column
 * indexes for symbol, exchange, currency and type, flags for the optional columns, and parsing
 * settings.
 */
using System;

namespace DordeRo.UX.CustomControls.Wizards.NewPortfolioFromCSV
{
    public class PortfolioFromCSVSettings
    {
        public string PortfolioName { get; set; }

        public Int32 SymbolColIndex { get; set; }
        public Int32 ExchangeColIndex { get; set; }
        public Int32 CurrencyColIndex { get; set; }
        public Int32 TypeColIndex { get; set; }

        public Boolean ExchangeAvailable { get; set; }
        public Boolean CurrencyAvailable { get; set; }
        public Boolean TypeAvailable { get; set; }

        public Char Delimiter { get; set; }
        public String CsvPath { get; set; }
        public Boolean SkipEmptyEntries { get; set; }
    }
}
