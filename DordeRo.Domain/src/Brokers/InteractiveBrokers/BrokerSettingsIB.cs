/*
 * Holds an Interactive Brokers account id for one executor, copying the executor's ExecutorId and
 * keeping the executor itself; a null executor throws NullReferenceException.
 */
namespace DordeRo.Domain.Brokers.InteractiveBrokers
{
    using DordeRo.Domain.StrategyExecution;

    public class BrokerSettingsIB : BrokerSettings
    {
        public string AccountId
        {
            get; set;
        }

        public BrokerSettingsIB(string accountId, Executor executor)
        {
            this.AccountId = accountId;
            this.ExecutorId = executor.ExecutorId;
            this.CallingExecutor = executor;
        }
    }
}
