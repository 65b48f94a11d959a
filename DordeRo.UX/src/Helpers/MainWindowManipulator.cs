/*
 * Gives other parts of the UI access to the main window's state through one interface: its data
 * lists, database service, log, config, strategy vendors and status flags. Each method looks up
 * Application.Current.MainWindow on every call rather than holding a reference, so it only works
 * once the MainWindow has been set as the application's main window. Reads mostly go to the main
 * window's Data object, and writes go through its save and delete methods. A few calls also
 * refresh views or the database after changing data.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DordeRo.UX.Helpers
{
    public class MainWindowManipulator : IMainWindowManipulator
    {
        public MainWindow GetMainWindow()
        {
            var main = GetWindow();
            // GetWindow has already hard-cast to MainWindow, so this "as" cast cannot yield null;
            // a different main window type throws in GetWindow.
            return main as MainWindow;
        }
        public Window GetWindow()
        {
            // A direct cast that throws InvalidCastException if the application's main window is
            // not a MainWindow, for example before login completes.
            var main = (MainWindow)Application.Current.MainWindow;
            return (Window)main;
        }
        public LogMessenger GetLog()
        {
            var main = (MainWindow)Application.Current.MainWindow;
            return main.Log;
        }
        public List<Broker> GetSupportedBrokers()
        {
            var main = (MainWindow)Application.Current.MainWindow;
            return main.SupportedBrokers;
        }

        public void AddInstrument(Instrument instrument)
        {
            // Saves through the main data, then reinitializes the chart view so it picks up the
            // new instrument.
            GetMainWindow().Data.SaveInstrument(instrument);
            MainWindow main = GetMainWindow();
            main.ViewChart.Initialize();
        }
        public void AddInvestor(Investor investor)
        {
            GetMainWindow().Data.SaveInvestor(investor);
            // Unlike AddPortfolio and AddInstrument, the investor is also written to the database
            // service.
            GetMainWindow().Database.AddInvestor(investor);
        }

        public AppConfig GetConfig()
        {
            return GetMainData().Config;
        }
        public List<Instrument> GetInstruments()
        {
            return GetMainWindow().Data.Instruments;
        }
        public List<Investor> GetInvestors()
        {
            return GetMainWindow().Data.Investors;
        }
        public void AddPortfolio(Portfolio portfolio)
        {
            GetMainWindow().Data.SavePortfolio(portfolio);
        }

        /// <summary>
        /// Deprecated
        /// </summary>
        public List<Portfolio> GetBacktesterPortfolios()
        {
            MainWindow main = GetMainWindow();
            // Only the portfolio list getters guard against Data being null and return an empty
            // list; the other methods dereference Data directly.
            if (main.Data != null)
            {
                // Filters the general Portfolios list by its backtester flag, unlike
                // GetPortfolioById, which searches PortfoliosBacktester.
                return main.Data.Portfolios.Where(x => x.PortfolioBacktester).ToList();
            }
            else return new List<Portfolio>();
        }
        public List<Portfolio> GetPortfolios(BrokerIds brokerId)
        {
            MainWindow main = GetMainWindow();
            if (main.Data != null)
            {
                return main.Data.Portfolios.Where(x => x.Broker == brokerId).ToList();
            }
            else return new List<Portfolio>();
        }
        public List<Portfolio> GetPortfolios()
        {
            MainWindow main = GetMainWindow();
            if (main.Data != null)
            {
                return main.Data.Portfolios;
            }
            else return new List<Portfolio>();
        }
        public Portfolio GetPortfolioById(Guid id)
        {
            // Looks in the backtester portfolios first and only then in the regular ones;
            // SingleOrDefault throws if either list holds the id more than once.
            Portfolio p = GetMainWindow().Data.PortfoliosBacktester.SingleOrDefault(x => x.Id == id);
            if (p == null) p = GetMainWindow().Data.Portfolios.SingleOrDefault(x => x.Id == id);
            return p;
        }
        public Portfolio GetExecutorPortfolioById(Guid id)
        {
            // Searches only the regular portfolios and skips the backtester list.
            return GetMainWindow().Data.Portfolios.SingleOrDefault(x => x.Id == id);
        }
        public Investor GetInvestorById(Guid id)
        {
            return GetMainWindow().Data.Investors.SingleOrDefault(x => x.Id == id);
        }
        public bool RemoveInvestorById(Guid id)
        {
            return GetMainWindow().Data.DeleteInvestorById(id);
        }
        public bool RemovePortfolioById(Guid id)
        {
            return GetMainWindow().Data.DeletePortfolioById(id);
        }
        public Instrument GetInstrumentById(string id)
        {
            // Instrument ids are strings compared with Equals, so the match is exact and
            // case-sensitive.
            return GetMainWindow().Data.Instruments.SingleOrDefault(x => x.Id.Equals(id));
        }
        public bool RemoveInstrumentById(string id)
        {
            return GetMainWindow().Data.DeleteInstrumentById(id);
        }
        public MainApplicationData GetMainData()
        {
            return GetMainWindow().Data;
        }
        public FundAssets GetFundAssets()
        {
            return GetMainWindow().Data.FundAssets;
        }
        public void ObserverMainData(IObserver observer)
        {
            GetMainWindow().Data.Attach(observer);
        }

        public void SetConnectionExecutorColor(SolidColorBrush brush)
        {
            GetMainWindow().ConnectionExecutor.Foreground = brush;
        }
        public void SetExecutorState(bool running)
        {
            GetMainWindow().ExecutorIsRunning=running;
        }
        public void SetBacktesterState(bool running)
        {
            GetMainWindow().BacktesterIsRunning = running;
        }

        public List<IStrategyVendor> GetStrategyVendors()
        {
            return GetMainWindow().StrategyVendors;
        }
        public void RefreshVendors()
        {
            MainWindow main = GetMainWindow();
            // Reinitializes both the executor and backtester views so they reflect a changed
            // vendor list.
            main.ViewExecutor.Initialize(1);
            main.ViewBacktester.Initialize(main.Log);
        }
        public void AddNewVendor(IStrategyVendor vendor)
        {
            GetMainWindow().StrategyVendors.Add(vendor);
        }
        public void DeleteVendorById(string id)
        {
            // An unknown id gives null, and List.Remove(null) then returns false without throwing.
            var vendor = GetMainWindow().StrategyVendors.SingleOrDefault(x => x.Id == id);
            GetMainWindow().StrategyVendors.Remove(vendor);
        }
        public SQLService GetDatabase()
        {
            return GetMainWindow().Database;
        }
        public void SetSavingState(bool inProgress)
        {
            GetMainWindow().SavingInProgress = inProgress;
        }
    }
}
