/*
 * Base for a strategy vendor, which declares the timeframes and extra instruments it needs, holds
 * its strategies and global settings, and answers trading events with lists of VelteTecResult.
 * Derived classes supply identity, Initialize and Clone. Every event hook here returns an empty
 * list and ProcessSignals passes signals through unchanged, so a vendor overrides only the events
 * it handles. The constructor creates AdditionalInstrumentsNeeded and then calls Initialize.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using Newtonsoft.Json;
using DordeRo.Domain.Analysis.TechnicalAnalysis;
using DordeRo.Domain.StrategyExecution;
using DordeRo.Domain.Helpers;

namespace DordeRo.Domain.Inheritance
{
    public abstract class IStrategyVendor
    {
        public string DllPath { get; set; } = string.Empty;

        [XmlIgnore, JsonIgnore, IgnoreDataMember]
        private StrategyExecutionSettings currentExecutionSettings;

        /// <summary>
        /// Each read returns the result of Clone on the stored settings rather than the stored
        /// object, and null stays null. Assigning the property replaces the stored reference.
        /// </summary>
        [XmlIgnore, JsonIgnore, IgnoreDataMember]
        public StrategyExecutionSettings CurrentExecutionSettings
        {
            get
            {
                if (currentExecutionSettings != null)
                {
                    return currentExecutionSettings.Clone();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                currentExecutionSettings = value;
            }
        }

        public abstract string DisplayName { get; }
        public abstract string Id { get; }
        public abstract List<Timeframes> RequiredTimeframes { get; }
        public abstract string CustomActionButtonName { get; }
       
        /// <summary>
        /// Created empty by the constructor before Initialize runs, so Initialize can add to it.
        /// Strategies gets no default here.
        /// </summary>
        public List<Instrument> AdditionalInstrumentsNeeded { get; set; } 
        public List<VelteTec> Strategies { get; set; }

        [XmlIgnore, JsonIgnore, IgnoreDataMember]
        public VelteTecSettingsControl GlobalStrategySettingsControl { get; set; }
        public VelteTecSettings GlobalStrategySettings { get; set; }

        /// <summary>
        /// Initialize is called from this constructor. A derived override therefore runs after the
        /// derived class's field initializers but before its constructor body.
        /// </summary>
        public IStrategyVendor()
        {
            AdditionalInstrumentsNeeded = new List<Instrument>();

            Initialize();
        }

        public abstract void Initialize();
        public abstract IStrategyVendor Clone();

        /// <summary>
        /// Requires GlobalStrategySettingsControl to be set. The settings it collects replace
        /// GlobalStrategySettings.
        /// </summary>
        public void CollectSettings()
        {
            GlobalStrategySettings = GlobalStrategySettingsControl.CollectSettings();
        }

        public virtual Instrument HedgingInstrument { get; set; }

        /// <summary>
        /// The default returns the given list unchanged, with no filtering by settings.
        /// </summary>
        public virtual List<VelteTecResult> ProcessSignals(List<VelteTecResult> signals, StrategyExecutionSettings settings)
        {
            return signals;
        }

        /// <summary>
        /// This hook and every one after it return a new empty list by default. They contain no
        /// await, so the base versions complete synchronously and return an already finished task.
        /// </summary>
        public virtual async Task<List<VelteTecResult>> VendorExecute(IAccount account, StrategyExecutionSettings settings, DateTime executionDate)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnMarketOpen(StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnMarketClose(StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> PreMarketCloseActions(StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> AfterMarketOpenActions(StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> IntradayMonitorSignals(IAccount account, StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnLimitTradeFilled(StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnTargetFilled(StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnStopFilled(StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnPositionPartiallyClosed(string symbol, StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnPositionModified(string symbol, StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnPositionAdded(string symbol, StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnPositionClosed(string symbol, StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> OnTradeClosedOffline(ExecutorTrade trade, StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }

        public virtual async Task<List<VelteTecResult>> CustomVendorAction(StrategyExecutionSettings settings)
        {
            return new List<VelteTecResult>();
        }
    }
}
