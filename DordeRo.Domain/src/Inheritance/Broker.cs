/*
 * Holds a broker identifier, a display name and its BrokerAPI. The parameterless constructor
 * leaves all three at their default values, to be set afterwards through the properties.
 */
using DordeRo.Domain.Brokers;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Enums;

namespace DordeRo.Domain.Inheritance
{
    public class Broker
    {
        public string DisplayName { get; set; }

        public BrokerIds BrokerId { get; set; }

        public BrokerAPI APIInterface { get; set; }
        public Broker()
        {
        }

        public Broker(BrokerIds id, string displayName, BrokerAPI apiInterface)
        {
            BrokerId = id;
            DisplayName = displayName;
            APIInterface = apiInterface;
        }
    }
}
