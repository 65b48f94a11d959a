using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;
using ZeroFormatter;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordeRo.Domain.Inheritance
{
    /// <summary>
    /// Portfolio used for purposes within the specific broker. Not to be confused with the ZF portfolios in broker (which are for external broker purposes only). These ones contain unified instrument data.
    /// </summary>
    [ZeroFormattable]
    [Serializable]
    public class Portfolio
    {
        public virtual Guid Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        [JsonIgnore]
        public virtual List<PortfolioIndicator> PortfolioIndicators { get; set; }
        public virtual List<Instrument> Instruments { get; set; }
        /// <summary>
        /// DataSets is the only list created at construction. It holds instrument Ids, not
        /// instruments.
        /// </summary>
        public List<string> DataSets { get; set; } = new List<string>();

        public virtual List<Instrument> AdditionalInstruments { get; set; }

        /// <summary>
        /// Written first in a saved run, so the instruments that point at it refer back to it.
        /// </summary>
        [JsonProperty(Order = -2)]
        public virtual Instrument BenchmarkInstrument { get; set; }
        public virtual BrokerIds Broker { get; set; }
        public bool PortfolioBacktester { get; set; } = false;
        public Portfolio()
        {
        }

        public void AddPortfolioIndicator(PortfolioIndicator indicator)
        {
            PortfolioIndicators.Add(indicator);
        }
        /// <summary>
        /// One-time objects should be initialized with this method. They have no broker, benchmark or instruments.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public virtual void Initialize(string name, string description)
        {
            Id = Guid.NewGuid();
            Name = name;
            Description = description;
            PortfolioIndicators = new List<PortfolioIndicator>();
            Instruments = new List<Instrument>();
        }
        /// <summary>
        /// Portfolio initialization for objects that will be saved for future use.
        /// </summary>
        /// <param name="broker"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="benchmarkInsturment"></param>
        public void Initialize(BrokerIds broker, string name, string description, Instrument benchmarkInsturment)
        {
            Id = Guid.NewGuid();
            Name = name;
            Description = description;
            PortfolioIndicators = new List<PortfolioIndicator>();
            Broker = broker;
            Instruments = new List<Instrument>();
            AdditionalInstruments = new List<Instrument>();
            BenchmarkInstrument = benchmarkInsturment;
        }
        /// <summary>
        /// Portfolio initialization for objects that will be saved for future use.
        /// </summary>
        /// <param name="broker"></param>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public void Initialize(BrokerIds broker, string name, string description)
        {
            Id = Guid.NewGuid();
            Name = name;
            Description = description;
            PortfolioIndicators = new List<PortfolioIndicator>();
            Broker = broker;
            Instruments = new List<Instrument>();
            AdditionalInstruments = new List<Instrument>();
        }
        /// <summary>
        /// Create a copy with the same Id
        /// </summary>
        /// <returns></returns>
        public Portfolio Copy()
        {
            // Initialize assigns a new Guid, so the original Id is restored afterwards.
            Portfolio copy = new Portfolio();
            if (BenchmarkInstrument != null)
            {
                copy.Initialize(this.Broker, Name, Description, BenchmarkInstrument);
            }
            else
            {
                copy.Initialize(this.Broker, Name, Description);
            }
            copy.Id = Id;
            // The lists are shared by reference with the source, so changes through either
            // portfolio show in both. PortfolioIndicators on the copy starts out as a new empty
            // list.
            copy.Instruments = Instruments;
            copy.AdditionalInstruments = AdditionalInstruments;
            copy.PortfolioBacktester = PortfolioBacktester;
            copy.DataSets = DataSets;
            return copy;
        }
        public void AddInstrument(string instrument)
        {
            // Adds the Id to DataSets only, never to Instruments, and only when no instrument
            // already has that Id. Repeated calls can add the same Id more than once.
            if (!Instruments.Any(x => x.Id == instrument))
            {
                DataSets.Add(instrument);
            }
        }
        public List<Instrument> GetInstruments(IMainWindowManipulator uxManipulator)
        {
            List<Instrument> instruments = new List<Instrument>();
            foreach (Instrument symbol in Instruments)
            {
                // Each entry is resolved again through the window manipulator by Id, so the stored
                // objects serve only as Id keys.
                instruments.Add(uxManipulator.GetInstrumentById(symbol.Id));
            }
            return instruments;
        }

        public void RemoveInstrumentByTicker(string ticker)
        {
            Instruments.RemoveAll(x => x.Symbol == ticker);
        }

        public void AddInstrument(Instrument instrument)
        {
            // Duplicates are checked by == on Instrument, which is reference equality unless
            // Instrument overloads it.
            if (!Instruments.Any(x => x == instrument))
            {
                Instruments.Add(instrument);
                if (instrument.IsDataSet)
                    DataSets.Add(instrument.Id);
            }
        }
        public void RemoveInstrumentById(object id)
        {
            Instruments.RemoveAll(x => Equals(x.Id, id));
            DataSets.RemoveAll(x => Equals(x, id));
        }
    }
}
