/*
 * Declares the contracts that link parts of the application: subscribing to messages by type,
 * parameterless observer updates, an untyped get and set for indicator settings, and what the main
 * window offers. That window contract covers registering and looking up instruments, investors and
 * portfolios, and reporting backtester, executor, connection and saving state.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DordeRo.Domain.Inheritance
{
    public interface IMsgSubscriber
    {
        List<Type> SubscribedMsgs { get; }
        /// <summary>
        /// Messages arrive as object, so an implementation must test or cast them against the types
        /// it lists in SubscribedMsgs.
        /// </summary>
        void OnMessageReceived(object msg);
    }

    public interface IObserver
    {
        void Update();        
    }

    public interface IMainWindowManipulator
    {
        Window GetWindow();
        LogMessenger GetLog();
        List<Broker> GetSupportedBrokers();
        void AddInstrument(Instrument instrument);
        void AddInvestor(Investor investor);
        List<Instrument> GetInstruments();
        List<Investor> GetInvestors();
        void SetBacktesterState(bool running);
        void SetExecutorState(bool running);
        void AddPortfolio(Portfolio portfolio);        
        List<Portfolio> GetBacktesterPortfolios();
        List<Portfolio> GetPortfolios(BrokerIds brokerId);
        List<Portfolio> GetPortfolios();
        Portfolio GetPortfolioById(Guid id);
        Investor GetInvestorById(Guid id);
        bool RemoveInvestorById(Guid id);
        bool RemovePortfolioById(Guid id);
        /// <summary>
        /// Instruments are keyed by string, while portfolios and investors use Guid.
        /// </summary>
        Instrument GetInstrumentById(string id);
        bool RemoveInstrumentById(string id);
        MainApplicationData GetMainData();
        FundAssets GetFundAssets();
        void ObserverMainData(IObserver observer);
        void SetConnectionExecutorColor(SolidColorBrush brush);
        void SetSavingState(bool savingInProgress);
        SQLService GetDatabase();
        List<IStrategyVendor> GetStrategyVendors();
        AppConfig GetConfig();                
    }

    public interface IIndiSetting
    {
        void SetName(string name);
        /// <summary>
        /// Values pass as object in both directions, so a caller of GetValue must cast back to the
        /// type that was stored.
        /// </summary>
        void SetValue(System.Object val);
        System.Object GetValue();
    }

}
