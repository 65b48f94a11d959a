/*
 * Pairs a message with the connection it relates to, with separate slots for a TCP Socket, a Fleck
 * WebSocket server connection and a WebSocket4Net client.
 */
using Fleck;
using System.Net.Sockets;

namespace DordeRo.Domain.Data
{
    public class ConnectionMessagePair
    {
        public object Message { get; set; }
        public Socket ConnectionTCP { get; set; }
        public IWebSocketConnection ConnectionWS { get; set; }
        public WebSocket4Net.WebSocket ConnectionWSRPC { get; set; }

    }
}
