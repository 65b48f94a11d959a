/*
 * Holds an API key and secret for one executor; the constructor copies the executor's ExecutorId
 * and keeps a reference to the executor, so passing a null executor throws NullReferenceException
 * when ExecutorId is read.
 */
namespace DordeRo.Domain.Brokers.Kraken
{
    using DordeRo.Domain.StrategyExecution;

    public class BrokerSettingsKraken : BrokerSettings
    {
        public string APIKey
        {
            get; set;
        }
        public string APISecret
        {
            get; set;
        }

        public BrokerSettingsKraken(string apiKey, string apiSecret, Executor executor)
        {
            this.APIKey = apiKey;
            this.APISecret = apiSecret;
            this.ExecutorId = executor.ExecutorId;
            this.CallingExecutor = executor;
        }
    }
}
