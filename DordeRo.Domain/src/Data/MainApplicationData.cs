/*
 * Holds the application's in-memory state: fund assets, instruments, live and backtester
 * portfolios, investors, log and config. The save, rename and delete methods change these lists
 * and then call Notify. LoadDataFromDatabase replaces the lists with what SQLService returns,
 * rebuilds each instrument's bar indexes and indicators, attaches instruments to backtester
 * portfolios by database id, and gives each loaded investor the current window manipulator.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace DordeRo.Domain.Data
{
    [Serializable]
    public class MainApplicationData : IObservable
    {
        public FundAssets FundAssets { get; set; }

        public List<Instrument> Instruments { get; set; }
        public List<Portfolio> PortfoliosBacktester { get; set; }
        public List<Portfolio> Portfolios { get; set; }
        public List<Investor> Investors { get; set; }

        public LogMessenger Log { get; set; }
        public AppConfig Config { get; set; }
        public IMainWindowManipulator WindowManipulator { get; set; }

        public MainApplicationData()
        {

        }

        /// <summary>
        /// Only this constructor creates the lists; the parameterless one leaves every list null,
        /// so the save methods on such an instance throw until lists are assigned or
        /// LoadDataFromDatabase runs.
        /// </summary>
        public MainApplicationData(IMainWindowManipulator windowManipulator, LogMessenger log)
        {
            this.WindowManipulator = windowManipulator;
            this.Log = log;
            this.FundAssets = new FundAssets(windowManipulator);
            Investors = new List<Investor>();
            Portfolios = new List<Portfolio>();
            PortfoliosBacktester = new List<Portfolio>();
            Instruments = new List<Instrument>();
        }

        /// <summary>
        /// Always returns true; duplicates are not checked, so saving the same instrument twice
        /// lists it twice.
        /// </summary>
        public bool SaveInstrument(Instrument instrument)
        {
            Instruments.Add(instrument);
            Notify();
            return true;
        }
        /// <summary>
        /// Adds to Portfolios only, so a backtester portfolio saved here is not in
        /// PortfoliosBacktester until that list is rebuilt by the next load.
        /// </summary>
        public bool SavePortfolio(Portfolio portfolio)
        {
            Portfolios.Add(portfolio);
            Notify();
            return true;
        }


        /// <summary>
        /// Changes Symbol only, not Id or DisplayName; an unknown id makes Find return null and the
        /// assignment throw.
        /// </summary>
        public void RenameInstrument(string id, string newName)
        {
            var instr = this.Instruments.Find(p => p.Id == id);
            instr.Symbol = newName;
            Notify();
        }


        #region Investor table

        public bool SaveInvestor(Investor investor)
        {
            Investors.Add(investor);
            Notify();
            return true;
        }

        #endregion

        #region Fund library
        /// <summary>
        /// Removes from both lists, because after loading a backtester portfolio is held by both;
        /// returns true even when nothing matched.
        /// </summary>
        public bool DeletePortfolioById(Guid id)
        {
            PortfoliosBacktester.RemoveAll(x => x.Id == id);
            Portfolios.RemoveAll(x => x.Id == id);
            Notify();
            return true;
        }
        /// <summary>
        /// Detaches the instrument from each backtester portfolio before removing it.
        /// SingleOrDefault throws if two instruments share the id, and false means no match.
        /// </summary>
        public bool DeleteInstrumentById(string id)
        {
            Instrument instrument = this.Instruments.SingleOrDefault(x => x.Id == id);
            if (instrument != null)
            {
                foreach (var portfolio in this.PortfoliosBacktester)
                {
                    portfolio.RemoveInstrumentById(instrument.Id);
                }
                this.Instruments.Remove(instrument);
                Notify();
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// SingleOrDefault throws when two investors share the id; false means no match.
        /// </summary>
        public bool DeleteInvestorById(Guid id)
        {
            Investor investor = this.Investors.SingleOrDefault(x => x.Id == id);
            if (investor != null)
            {
                this.Investors.Remove(investor);
                Notify();
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion


        #region Loading the data at startup

        /// <summary>
        /// Loads all the data at startup.
        /// </summary>
        public void LoadDataFromDatabase()
        {
            // Portfolios, Instruments and Investors are replaced outright, so anything saved in
            // memory before this call is dropped; FundAssets is left as it is.
            SQLService sqlService = new SQLService(this.Log);
            this.Portfolios = sqlService.GetPortfolios();
            this.Instruments = sqlService.GetInstruments();
            this.Investors = sqlService.GetInvestors();

            foreach (Instrument instr in this.Instruments)
            {
                instr.IndexBars(instr.MainTFData);
                instr.ReinitIndicators(instr.MainTFData);
            }

            //now based on ids update the instruments attached to each portfolio
            foreach (Portfolio portfolio in this.Portfolios)
            {
                // Only backtester portfolios get instruments from the stored links. Matching is on
                // DatabaseId, and ids with no loaded instrument are skipped.
                if (portfolio.PortfolioBacktester)
                {
                    var instrumentIds = sqlService.GetPortfolioInstrumentsIds(portfolio);
                    foreach (int id in instrumentIds)
                    {
                        Instrument instrument = this.Instruments.SingleOrDefault(x => x.DatabaseId == id);
                        if (instrument != null)
                        {
                            portfolio.AddInstrument(instrument);
                        }
                    }
                }
            }

            // Built after the attachment loop, so it holds the same portfolio objects that just
            // received their instruments.
            PortfoliosBacktester = Portfolios.Where(x => x.PortfolioBacktester == true).ToList();

            foreach (Investor investor in Investors)
            {
                // Investors need the manipulator for AddFunds, Withdraw and DeleteTransaction,
                // which reach the database and fund assets through it.
                investor.WindowManipulator = WindowManipulator;
            }




            Notify();
        }

        #endregion


    }
}
