/*
 * Carries an executor identifier together with a reference to the calling Executor instance; both
 * are plain settable properties with no checks.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.StrategyExecution;

namespace DordeRo.Domain.Brokers
{
    public class BrokerSettings
    {
        public string ExecutorId { get; set; }
        public Executor CallingExecutor { get; set; }
        public BrokerSettings()
        {

        }

    }
}
