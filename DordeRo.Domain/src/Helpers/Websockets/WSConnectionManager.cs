/*
 * Tracks open raw TCP sockets and websocket connections in two separate lists. Every add or remove
 * logs the endpoints and calls Notify, so observers can re-read the lists after each change.
 */
using DordeRo.Domain.Inheritance;
using System.Collections.Generic;
using System.Net.Sockets;
using Fleck;
using System;
using DordeRo.Domain.Helpers;

namespace DordeRo.Domain.Helpers.Websockets
{
    public class WSConnectionManager: IObservable
    {
        public List<Socket> OpenConnectionsTCP { get; set; }
        public List<IWebSocketConnection> OpenConnectionsWS { get; set; }

        public LogMessenger Log { get; set; }

        public WSConnectionManager(LogMessenger log)
        {
            this.Log = log;
            this.OpenConnectionsTCP = new List<Socket>();
            this.OpenConnectionsWS = new List<IWebSocketConnection>();
        }

        /// <summary>
        /// If the socket is already disposed, reading its endpoints throws; the catch takes the
        /// socket back out, with no log entry or notification.
        /// </summary>
        public void AddConnection(Socket conn)
        {
            try
            {
                OpenConnectionsTCP.Add(conn);
                Log.AppendInfo(string.Format("Connection OPEN. To: {0} from: {1}", conn.LocalEndPoint, conn.RemoteEndPoint));
                Notify();
            } catch (ObjectDisposedException) {
                OpenConnectionsTCP.Remove(conn);
            }
        }

        public void RemoveConnection(Socket conn)
        {
            try
            {
                // Matches on the local and remote endpoint pair rather than on the object, so a
                // different Socket instance with the same endpoints removes the stored entry.
                OpenConnectionsTCP.RemoveAll(x => x.LocalEndPoint.Equals(conn.LocalEndPoint) && x.RemoteEndPoint.Equals(conn.RemoteEndPoint));
                Log.AppendInfo(string.Format("Connection CLOSED. To: {0} from: {1}", conn.LocalEndPoint, conn.RemoteEndPoint));
                Notify();
            }
            catch(ObjectDisposedException)
            {
                OpenConnectionsTCP.Remove(conn);
            }
        }

        public void AddConnection(IWebSocketConnection conn)
        {
            OpenConnectionsWS.Add(conn);
            Log.AppendInfo(string.Format("Connection OPEN. To {0} from {1}:{2}", conn.ConnectionInfo.Host, conn.ConnectionInfo.ClientIpAddress, conn.ConnectionInfo.ClientPort));
            Notify();
        }

        public void RemoveConnection(IWebSocketConnection conn)
        {
            // Matches on client IP address and port only, ignoring the host.
            OpenConnectionsWS.RemoveAll(x => x.ConnectionInfo.ClientIpAddress.Equals(conn.ConnectionInfo.ClientIpAddress) && x.ConnectionInfo.ClientPort.Equals(conn.ConnectionInfo.ClientPort));
            Log.AppendInfo(string.Format("Connection CLOSED. To {0} from {1}:{2}", conn.ConnectionInfo.Host, conn.ConnectionInfo.ClientIpAddress, conn.ConnectionInfo.ClientPort));
            Notify();
        }
    }
}
