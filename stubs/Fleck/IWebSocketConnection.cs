// Stand-in for Fleck (WebSocket server library, not served by any registry): only the connection
// interface the code holds and uses; nothing here creates connections.
namespace Fleck
{
    public interface IWebSocketConnection
    {
        IWebSocketConnectionInfo ConnectionInfo { get; }

        void Send(byte[] message);

        void Close();
    }

    public interface IWebSocketConnectionInfo
    {
        string Host { get; }
        string ClientIpAddress { get; }
        int ClientPort { get; }
    }
}
