namespace DordeRo.Domain.Brokers.InteractiveBrokers.Config
{
    /// <summary>
    /// Tick types of a market data subscription, numbered as TWS sends them in the field of a
    /// tick. SENDREALTIMEBARS3 is no TWS tick type: passed as the type of a tick it forces a new
    /// bar, so its number lies outside the TWS range.
    /// </summary>
    public enum InteractiveBrokersRequests
    {
        BID = 1,
        ASK = 2,
        LAST = 4,
        VOLUME = 8,
        SENDREALTIMEBARS3 = 1003
    }
}
