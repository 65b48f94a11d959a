/*
 * Carries the settings and shared state of one strategy run. Clone gives each copy its own cloned
 * strategy list while sharing every other reference, including the trade dictionary. ToString
 * builds a readable dump by reflecting over the public properties.
 */
using DordeRo.Domain.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace DordeRo.Domain.Inheritance
{
    public class StrategyExecutionSettings
    {
        public DateTime CurrentBarDate { get; set; }
        /// <summary>
        /// StrategyVendor and Strategies are left out of JSON, XML and data-contract serialization;
        /// AllTrades is left out of JSON only.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public IStrategyVendor StrategyVendor { get; set; }
        public Portfolio Portfolio { get; set; }

        [JsonIgnore]
        [XmlIgnore]
        [IgnoreDataMember]
        public List<VelteTec> Strategies { get; set; }
        public double MarginMaintenanceBalance { get; set; }
        public LogMessenger Log { get; set; }
        public Enums.Timeframes MainTimeframe { get; set; }
        [JsonIgnore]
        public ConcurrentDictionary<string, ITrade> AllTrades { get; set; }

        /// <summary>
        /// StrategyVendor, Portfolio, Log and AllTrades stay the same objects in original and copy,
        /// so trades added through a clone appear in the original. Each strategy is copied with its
        /// own Clone. A null Strategies list makes the foreach throw.
        /// </summary>
        public StrategyExecutionSettings Clone()
        {
            var c = new StrategyExecutionSettings()
            {
                CurrentBarDate = CurrentBarDate,
                StrategyVendor = StrategyVendor,
                Portfolio = Portfolio,
                MarginMaintenanceBalance = MarginMaintenanceBalance,
                Log = Log,
                MainTimeframe = MainTimeframe,
                AllTrades = AllTrades
            };
            c.Strategies = new List<VelteTec>();
            foreach (VelteTec s in Strategies)
            {
                c.Strategies.Add(s.Clone());
            }
            return c;
        }


        /// <summary>
        /// Writes one "Name: value" line per public property, leaving the part after the colon
        /// empty for null. The strategy list and the vendor also get their names and settings text,
        /// so null settings on either would throw here.
        /// </summary>
        public override string ToString()
        {
            PropertyInfo[] propertyInfos = GetType().GetProperties();
            StringBuilder sb = new StringBuilder();
            foreach (PropertyInfo prop in propertyInfos)
            {
                object propValue = prop.GetValue(this, null);
                if (propValue != null)
                {
                    sb.AppendLine($"{prop.Name}: {propValue}");
                    if (propValue is IEnumerable<VelteTec>)
                    {
                        foreach (var stg in propValue as IEnumerable<VelteTec>)
                        {
                            sb.AppendLine($"Strategy: {stg.StrategyName}");
                            sb.AppendLine($"Strategy Settings\r\n\r\n {stg.StrategySettings.ToString()}" + "\r\n\r\n");
                        }
                    }
                    if (propValue is IStrategyVendor)
                    {
                        var vendor = propValue as IStrategyVendor;
                        sb.AppendLine($"VENDOR: {vendor.DisplayName}");
                        sb.AppendLine($"VENDOR SETTINGS\r\n\r\n {vendor.GlobalStrategySettings.ToString()}" + "\r\n\r\n");
                    }
                }
                else
                    sb.AppendLine($"{prop.Name}: {propValue}");
            }
            return sb.ToString();
        }
    }
}
