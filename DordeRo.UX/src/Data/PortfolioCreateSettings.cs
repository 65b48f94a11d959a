/*
 * Carries the name and broker for a portfolio being created; one constructor sets only the broker,
 * leaving the name to be set later.
 */
using DordeRo.Domain.Inheritance;

namespace DordeRo.UX.Data
{
    public class PortfolioCreateSettings
    {
        public string Name { get; set; }
        public Broker Broker { get; set; }

        public PortfolioCreateSettings()
        {
            
        }
        public PortfolioCreateSettings(Broker broker)
        {
            this.Broker = broker;
        }
    }
}
