/*
 * Second page of the portfolio-from-CSV wizard: CreatePortfolio builds a portfolio from the first
 * slide's settings and reports the outcome in its labels. It rejects files with more lines than
 * the account's maximum portfolio size, then creates a broker portfolio or a backtesting one
 * depending on whether the wizard has a target broker. The portfolio is registered with the window
 * manipulator and database before rows are read, and each CSV row then becomes an Instrument added
 * to it and stored in the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Controls;
using IbContracts = DordeRo.Domain.Brokers.InteractiveBrokers.Config.CommonContracts;
using OandaContracts = DordeRo.Domain.Brokers.Oanda.Config.CommonContracts;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using LumenWorks.Framework.IO.Csv;

namespace DordeRo.UX.CustomControls.Wizards.NewPortfolioFromCSV
{
    /// <summary>
    /// Interakční logika pro Slide2_Add.xaml
    /// </summary>
    public partial class Slide2_Add : UserControl
    {
        /// <summary>
        /// Set by Initialize; CreatePortfolio reads the target broker and window manipulator
        /// through it.
        /// </summary>
        private Wizard ParentWizard { get; set; }

        public Slide2_Add()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            ParentWizard = parent;
        }

        internal void CreatePortfolio(PortfolioFromCSVSettings settings)
        {
            Portfolio p;

            // Counts every line of the file, so a header plus 50 rows gives 51, which is compared
            // with MaxPortfolioSize before anything is created.
            var numberOfInstruments = File.ReadAllLines(settings.CsvPath).Length;
            var config = ParentWizard.WindowManipulator.GetConfig();
            if (config.MaxPortfolioSize < numberOfInstruments) {
                LblInfo.Text = "FAILED";
                LblError.Text = $"Maximum portfolio size for your account is {config.MaxPortfolioSize} instruments. Provided CSV file contains {numberOfInstruments} instruments.";
                BtnFinish.IsEnabled = true;
                return;
            }


            // With a broker, the display id is "Name (BrokerDisplayName)". IB and OANDA portfolios
            // get a default contract, and Kraken gets none.
            if (ParentWizard.TargetBroker != null) {

                // prepare portfolio
                var dId = $"{settings.PortfolioName} ({ParentWizard.TargetBroker.DisplayName})";
                p = new Portfolio();

                if (ParentWizard.TargetBroker.BrokerId == BrokerIds.InteractiveBrokers)
                    p.Initialize(ParentWizard.TargetBroker.BrokerId, settings.PortfolioName, dId, IbContracts.ETFs.SPY);
                if (ParentWizard.TargetBroker.BrokerId == BrokerIds.OANDA)
                    p.Initialize(ParentWizard.TargetBroker.BrokerId, settings.PortfolioName, dId, OandaContracts.Indices.SPX);
                if (ParentWizard.TargetBroker.BrokerId == BrokerIds.Kraken)
                    p.Initialize(ParentWizard.TargetBroker.BrokerId, settings.PortfolioName, dId);
            } else {

                // prepare backtesting portfolio
                var dId = $"{settings.PortfolioName} ({"File"})";
                p = new Portfolio();

                // PortfolioBacktester marks it as a file-based backtesting portfolio; a name
                // "Tech" gives the display id "Tech (File)".
                p.Initialize(settings.PortfolioName, dId);
                p.PortfolioBacktester = true;
            }


            if (p != null) {
                // Registration happens before the CSV is parsed, so a failure below leaves the
                // portfolio registered, possibly without instruments.
                ParentWizard.WindowManipulator.AddPortfolio(p);
                ParentWizard.WindowManipulator.GetDatabase().AddPortfolio(p);

                var contractInfo = new List<ContractInformation>();
                try {
                    // The true argument treats the first row as a header, so the slide-one column
                    // indexes address data fields; all rows are read into contractInfo before any
                    // instrument is created.
                    using (var csv = new CsvReader(new StreamReader(settings.CsvPath), true, settings.Delimiter))
                    {
                        while (csv.ReadNextRecord()) {
                            var tmp = new ContractInformation();
                            tmp.Symbol = csv[settings.SymbolColIndex];

                            // An unmapped optional column gets the same fixed value on every row.
                            tmp.Exchange = settings.ExchangeAvailable ? csv[settings.ExchangeColIndex] : "SMART";
                            tmp.Currency = settings.CurrencyAvailable ? csv[settings.CurrencyColIndex] : "USD";
                            tmp.Type = settings.TypeAvailable ? csv[settings.TypeColIndex] : "STK";

                            contractInfo.Add(tmp);
                        }
                    }

                    foreach (var ci in contractInfo) {
                        // For symbol ABC, currency USD and type STK this gives "ABC Cur: USD Type:
                        // STK".
                        var cognitiveData = $"{ci.Symbol} Cur: {ci.Currency} Type: {ci.Type}";

                        var i = new Instrument();
                        IInstrument instrumentInfo = i;
                        instrumentInfo.Id = ci.Symbol;
                        instrumentInfo.Symbol = ci.Symbol;
                        instrumentInfo.DisplayName = cognitiveData;
                        // Every instrument gets the same lot size 1, tick 0.01 and 2 decimals
                        // whatever the row says; the tick is parsed with the invariant culture so
                        // the dot is the separator on any locale.
                        instrumentInfo.FullLotSize = 1;
                        instrumentInfo.Tick = decimal.Parse("0.01", CultureInfo.InvariantCulture);
                        instrumentInfo.PairDecimals = 2;
                        instrumentInfo.DataLists = new List<OHLCDataList>();
                        instrumentInfo.ContractInformation = ci;


                        p.AddInstrument(i);
                        ParentWizard.WindowManipulator.GetDatabase().AddInstrumentToPortfolio(p, i);
                    }

                }
                catch (Exception) {
                    LblInfo.Text = "FAILED";
                    LblError.Text = "Something is wrong with provided CSV file";
                    BtnFinish.IsEnabled = true;
                    return;
                }


                LblInfo.Text = "Portfolio successfully created";
                BtnFinish.IsEnabled = true;
            } else {
                LblInfo.Text = "FAILED";
                LblError.Text = "Failed to create Portfolio";
            }
        }
    }
}
