/*
 * Carries only a session ID, stored as a long.
 */
namespace DordeRo.Domain.Brokers.Oanda.Responses
{
    internal class SessionResponse
    {
        public long sessionId { get; set; }
    }
}
