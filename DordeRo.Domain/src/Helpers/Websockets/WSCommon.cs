/*
 * Moves JSON messages over raw TCP sockets and over WebSockets, acting either as a listening
 * server or as a client. The server methods bind a listener on a background thread and chain
 * asynchronous accepts. The accept callbacks start a receive loop for each connection: plain JSON
 * over TCP, or hand-decoded WebSocket frames after replying to the upgrade request. Each loop
 * registers its socket with the connection manager and passes the parsed JObject or JArray values,
 * paired with their connection, to the message handler. The client methods open either a TCP
 * socket, read by the same JSON loop, or a WebSocket4Net connection whose events feed the same
 * handler, while static helpers build and parse frames and send text on each kind of connection.
 * The listener, the client sockets and the last URL live in instance fields that these paths
 * share, so each Create or Connect call replaces the earlier socket of its kind.
 */
using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using WebSocket4Net;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace DordeRo.Domain.Helpers.Websockets
{
    public class WSCommon
    {
        /// <summary>
        /// Size of every per-connection receive buffer, 16384 bytes. One read takes at most this
        /// many bytes, so a longer message arrives over several callbacks.
        /// </summary>
        internal const int bufferSize = 1024 * 16;

        /// <summary>
        /// Client WebSocket set by ConnectWS and ConnectWSS. WSSendDataJSON writes to it, and
        /// Socket_Closed and GracefulDisconnectAll dispose it.
        /// </summary>
        public WebSocket4Net.WebSocket WSSenderSocket;
        /// <summary>
        /// Client TCP socket set by Connect. The instance SendDataJSON overloads and
        /// DisconnectTCPSocket use it.
        /// </summary>
        public Socket SenderSocket;
        /// <summary>
        /// Listening socket set by CreateWSServer or CreateTCPServer. The accept callbacks and the
        /// receive loops start new accepts on it, so a second server call replaces the listener
        /// they use.
        /// </summary>
        public Socket ServerSocket;
        /// <summary>
        /// Fleck connection that GracefulDisconnectAll closes when it is not null.
        /// </summary>
        public IWebSocketConnection ServerSocketWS;

        /// <summary>
        /// Receives every list of parsed messages and every connection-lost notice from the receive
        /// paths.
        /// </summary>
        public MessageHandler MsgHandler;

        /// <summary>
        /// Static, so every instance shares it. Both accept callbacks set it once a connection is
        /// taken, and this class never resets it.
        /// </summary>
        public static ManualResetEvent allDone = new ManualResetEvent(false);

        private LogMessenger Log { get; set; }
        private WSConnectionManager ConnectionManager { get; set; }
        /// <summary>
        /// Invoked by Socket_Closed after the client WebSocket has been disposed.
        /// </summary>
        private Action SocketDisconnecAction { get; set; }

        /// <summary>
        /// Only ConnectWSS sets this. The WebSocket event handlers put it into their log lines.
        /// </summary>
        private string LastWSUrlConnected { get; set; }

        /// <summary>
        /// All four arguments are stored as given and used later by the receive, close and logging
        /// paths; none is checked for null here.
        /// </summary>
        public WSCommon(LogMessenger log, MessageHandler handler, WSConnectionManager connManager, Action disconnectAction)
        {
            MsgHandler = handler;
            this.Log = log;
            this.ConnectionManager = connManager;
            SocketDisconnecAction = disconnectAction;
        }

        /// <summary>
        /// The first address of the local host name is used only for the log line, because the
        /// overload it calls binds to every interface.
        /// </summary>
        public void CreateWSServer(int port)
        {
            //find IP
            IPHostEntry ipHostInfo = Dns.Resolve(Dns.GetHostName());
            // Throws when the host name resolves to no address.
            IPAddress ipAddress = ipHostInfo.AddressList[0];

            CreateWSServer(ipAddress, port);

        }

        /// <summary>
        /// ipAddress appears only in the log. The listener binds IPAddress.Any on the given port
        /// and is IPv4 only.
        /// </summary>
        public void CreateWSServer(IPAddress ipAddress, int port)
        {
            Log.AppendInfo("Socket opened - " + ipAddress.ToString() + ":" + port.ToString());
            // Binding Any accepts connections on every local IPv4 interface, whatever ipAddress
            // was.
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, port);
            ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                // The thread only binds, listens and starts the first asynchronous accept, then
                // ends. Later accepts run on pool callbacks that start the next accept themselves.
                new Thread(() =>
                {
                    try
                    {
                        // Background, so this short-lived thread never keeps the process alive.
                        Thread.CurrentThread.IsBackground = true;
                        ServerSocket.Bind(localEndPoint);
                        // Up to 100 pending connections can wait in the backlog before
                        // AcceptCallbackWS takes them.
                        ServerSocket.Listen(100);
                        ServerSocket.BeginAccept(new AsyncCallback(AcceptCallbackWS), ServerSocket);
                    }
                    catch (Exception ex)
                    {
                        // Errors from Bind or Listen, such as a port already in use, are handed to
                        // the application's UI dispatcher before they are logged.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Log.AppendError(ex.ToString());
                        }));
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                // Only failures to create or start the thread reach this catch; errors inside the
                // thread are caught there.
                Log.AppendError(ex.ToString());
            }

        }

        /// <summary>
        /// The first address of the local host name is used only for the log line; the overload
        /// binds every interface.
        /// </summary>
        public void CreateTCPServer(int port)
        {
            //find IP
            IPHostEntry ipHostInfo = Dns.Resolve(Dns.GetHostName());
            IPAddress ipAddress = ipHostInfo.AddressList[0];

            CreateTCPServer(ipAddress, port);

        }

        /// <summary>
        /// Same setup as CreateWSServer, but accepted clients go to AcceptCallback: no handshake,
        /// and plain JSON read by ReceiveCallbackJSON.
        /// </summary>
        public void CreateTCPServer(IPAddress ipAddress, int port)
        {
            Log.AppendInfo("Socket opened - " + ipAddress.ToString() + ":" + port.ToString());
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, port);
            ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                new Thread(() =>
                {
                    try
                    {
                        Thread.CurrentThread.IsBackground = true;
                        ServerSocket.Bind(localEndPoint);
                        ServerSocket.Listen(100);
                        // Starts the accept chain; AcceptCallback starts the next accept each time
                        // it runs.
                        ServerSocket.BeginAccept(new AsyncCallback(AcceptCallback), ServerSocket);
                    }
                    catch (Exception ex)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Log.AppendError(ex.ToString());
                        }));
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                // Only thread creation or start failures are caught here.
                Log.AppendError(ex.ToString());
            }
        }



        /// <summary>
        /// With isDNS the name is resolved and its first address is used; otherwise the text must
        /// be an IP literal. A lookup or parse failure throws to the caller instead of returning
        /// false, since it happens before the overload's try.
        /// </summary>
        public bool Connect(string dnsOrIp, int port, bool isDNS = false)
        {

            if (isDNS)
            {
                IPAddress ip = Dns.GetHostAddresses(dnsOrIp)[0];
                return Connect(ip, port);
            }
            else
            {
                return Connect(IPAddress.Parse(dnsOrIp), port);
            }

        }

        public bool Connect(IPAddress ip, int port)
        {

            try
            {
                SocketPermission permission;
                // Demands connect permission for this address on all ports. A refused demand
                // throws and is caught below, which returns false.
                permission = new SocketPermission(NetworkAccess.Connect, TransportType.Tcp, ip.ToString(), SocketPermission.AllPorts);

                permission.Demand();
                IPAddress ipAddress = ip;
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

                SenderSocket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // Small writes may be joined on the wire, so the reader has to cope with several
                // messages arriving in one read.
                SenderSocket.NoDelay = false; // Using the Nagle algorithm  

                // Connects synchronously: the call blocks until the connection is made or fails.
                SenderSocket.Connect(remoteEP);

                StateObject so = new StateObject();
                so.workSocket = SenderSocket;
                // Starts the receive loop. ReceiveCallbackJSON starts the next read with the same
                // StateObject after each read.
                SenderSocket.BeginReceive(so.buffer, 0, bufferSize, 0, new AsyncCallback(ReceiveCallbackJSON), so);

                Log.AppendExecsFlow("Connected to socket - " + ip.ToString() + ":" + port.ToString());

                return true;
            }
            catch (Exception ex)
            {
                Log.AppendError(ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Read state for one connection, passed through BeginReceive as AsyncState. One instance
        /// lives for the whole connection, so every read reuses its buffer.
        /// </summary>
        public class StateObject
        {

            public const int BufferSize = WSCommon.bufferSize;
            public Socket workSocket = null;

            public byte[] buffer = new byte[BufferSize];

            public StringBuilder sb = new StringBuilder();

            // Bytes read but not yet parsed: a message or frame that one read cut short.
            public List<byte> received = new List<byte>();

        }

        public bool ConnectWS(IPAddress ip, int port)
        {
            return ConnectWS(ip.ToString(), port);
        }

        public bool ConnectWS(string ip, int port)
        {
            try
            {
                var url = string.Format("ws://{0}:{1}", ip, port);
                var websocket = new WebSocket4Net.WebSocket(url);
                websocket.Opened += Socket_Opened;
                websocket.Closed += Socket_Closed;
                websocket.Error += Socket_Error;
                websocket.DataReceived += Socket_DataReceived;
                websocket.MessageReceived += Socket_MessageReceivedJSON;
                websocket.Open();
                // Assigned after Open, so the field is replaced only if Open did not throw.
                WSSenderSocket = websocket;

                return true;
            }
            catch (Exception ex)
            {
                Log.AppendError(ex.ToString());
                return false;
            }

        }


        /// <summary>
        /// Passing -1 as the port leaves it out of the URL, so the wss default port applies.
        /// </summary>
        public bool ConnectWSS(IPAddress ip)
        {
            return ConnectWSS(ip.ToString(), -1);
        }

        public bool ConnectWSS(string ip)
        {
            return ConnectWSS(ip, -1);
        }

        public bool ConnectWSS(IPAddress ip, int port)
        {
            return ConnectWSS(ip.ToString(), port);
        }

        /// <summary>
        /// Same flow as ConnectWS, but over TLS, with the URL recorded for the log lines.
        /// </summary>
        public bool ConnectWSS(string ip, int port)
        {
            try
            {
                string url = "wss://" + ip;

                if (port != -1)
                {
                    url = string.Format("wss://{0}:{1}", ip, port);
                }

                // Recorded before the socket opens, so the handlers' log lines name this URL.
                LastWSUrlConnected = url;

                WebSocket4Net.WebSocket websocket = new WebSocket4Net.WebSocket(url, "", WebSocketVersion.Rfc6455);

                // The server certificate must match the host name and be trusted; otherwise the
                // TLS handshake fails and Error fires.
                websocket.Security.AllowNameMismatchCertificate = false;
                // Allows TLS 1.0, 1.1 and 1.2 for the handshake.
                websocket.Security.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls
                    | System.Security.Authentication.SslProtocols.Tls11
                    | System.Security.Authentication.SslProtocols.Tls12;
                websocket.Security.AllowUnstrustedCertificate = false;

                // Same handlers as ConnectWS, so text from either kind of connection reaches
                // Socket_MessageReceivedJSON.
                websocket.Opened += Socket_Opened;
                websocket.Closed += Socket_Closed;
                websocket.Error += Socket_Error;
                websocket.DataReceived += Socket_DataReceived;
                websocket.MessageReceived += Socket_MessageReceivedJSON;
                websocket.Open();
                WSSenderSocket = websocket;

                return true;
            }
            catch (Exception ex)
            {
                Log.AppendError(ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Shuts down both directions and then closes. If Connect was never called, the null
        /// reference is caught and logged like any other error.
        /// </summary>
        public void DisconnectTCPSocket()
        {
            try
            {
                SenderSocket.Shutdown(SocketShutdown.Both);
                SenderSocket.Close();
            }
            catch (Exception ex)
            {
                Log.AppendError(ex.ToString());
            }
        }

        /// <summary>
        /// Shutdown runs only when the listener reports Connected; Close always runs.
        /// </summary>
        public void CloseTCPServer()
        {
            if (ServerSocket.Connected)
            {
                ServerSocket.Shutdown(SocketShutdown.Both);
            }

            ServerSocket.Close();
        }

        /// <summary>
        /// Closes and then disposes each connection in its own try blocks, so a failure on one
        /// never stops the rest; those errors are dropped without logging. The fields keep their
        /// references afterwards.
        /// </summary>
        public void GracefulDisconnectAll()
        {
            if (WSSenderSocket != null)
            {
                try
                {
                    WSSenderSocket.Close();
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    try
                    {
                        WSSenderSocket.Dispose();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (SenderSocket != null)
            {
                try
                {
                    SenderSocket.Close();
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    try
                    {
                        SenderSocket.Dispose();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (ServerSocket != null)
            {
                try
                {
                    ServerSocket.Close();
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    try
                    {
                        ServerSocket.Dispose();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            if (ServerSocketWS != null)
            {
                try
                {
                    ServerSocketWS.Close();
                }
                catch (Exception ex)
                {
                }
            }
        }

        private void Socket_DataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Logs with LastWSUrlConnected, which holds the URL from the latest ConnectWSS call.
        /// </summary>
        private void Socket_Error(object sender, ErrorEventArgs e)
        {
            Log.AppendError("Socket " + LastWSUrlConnected + " error\r\n" + e.Exception.ToString());
        }

        /// <summary>
        /// Disposes the WSSenderSocket field rather than sender, then runs the disconnect action,
        /// then logs.
        /// </summary>
        private void Socket_Closed(object sender, EventArgs e)
        {
            WSSenderSocket.Dispose();
            SocketDisconnecAction.Invoke();
            Log.AppendExecsFlow("Socket " + LastWSUrlConnected + " closed");
        }

        /// <summary>
        /// Text that starts with "[" is parsed as a JArray; anything else, including text with
        /// leading spaces, is read by the serializer as a JObject. In both cases a single
        /// ConnectionMessagePair is sent to the handler.
        /// </summary>
        private void Socket_MessageReceivedJSON(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                // Null or empty text is skipped, and no subscriber is notified.
                if (!string.IsNullOrEmpty(e.Message))
                {
                    var jsonString = e.Message;
                    object jSonObject = null;

                    if (jsonString.StartsWith("["))
                    {
                        jSonObject = JArray.Parse(jsonString);
                    }
                    else
                    {
                        // The string is turned back into UTF-8 bytes and read through a stream so
                        // that JsonSerializer can read it as a JObject.
                        var jsonStringB = Encoding.UTF8.GetBytes(jsonString);
                        using (var ms = new System.IO.MemoryStream(jsonStringB))
                        {
                            using (var sr = new System.IO.StreamReader(ms))
                            using (var reader = new Newtonsoft.Json.JsonTextReader(sr))
                            {
                                var serializer = new Newtonsoft.Json.JsonSerializer();
                                jSonObject = serializer.Deserialize<JObject>(reader);
                            }
                        }
                    }

                    var dataObjs = new List<object>
                    {
                        new Data.ConnectionMessagePair{
                            // sender is the WebSocket that raised the event, so subscribers can
                            // tell which connection the message came from.
                            ConnectionWSRPC = sender as WebSocket4Net.WebSocket,
                            Message = jSonObject
                        }
                    };

                    MsgHandler.NotifySubscribers(dataObjs);
                }
            }
            catch (ObjectDisposedException ex)
            {

            }
            catch (Exception ex)
            {
                Log.AppendError(ex.ToString());
            }
        }

        private void Socket_Opened(object sender, EventArgs e)
        {
            Log.AppendExecsFlow("Connected to web socket at " + LastWSUrlConnected);
        }

        /// <summary>
        /// Sends on SenderSocket with encoding on: the JSON is escaped and followed by one space.
        /// </summary>
        public void SendDataJSON(string json)
        {
            SendDataJSON(SenderSocket, json, true, Log);
        }

        /// <summary>
        /// encode chooses between the escaped form with a trailing space and the raw text.
        /// </summary>
        public void SendDataJSON(string json, bool encode)
        {
            SendDataJSON(SenderSocket, json, encode, Log);
        }

        /// <summary>
        /// Errors are not caught here and go to the caller.
        /// </summary>
        public void WSSendDataJSON(string json)
        {
            WSSenderSocket.Send(json);
        }

        /// <summary>
        /// With encode, the JSON is escaped in 2000-character chunks and gets one trailing space;
        /// without it, the text goes out unchanged. The UTF-8 bytes leave in one blocking Send, and
        /// failures are logged, not thrown.
        /// </summary>
        public static void SendDataJSON(Socket socket, string json, bool encode, LogMessenger log)
        {
            try
            {
                string toSend;
                if (encode)
                {
                    // For example, "a b" goes out as "a%20b " with the space after it.
                    toSend = EncodeString(json) + " ";
                }
                else
                {
                    toSend = json;
                }

                byte[] msg = Encoding.UTF8.GetBytes(toSend);
                int bytesSent = socket.Send(msg);
            }
            catch (Exception ex)
            {
                log.AppendError(ex.ToString());
            }
        }

        /// <summary>
        /// Wraps the JSON in one unmasked text frame and sends it on a raw socket that went through
        /// the handshake in AcceptCallbackWS.
        /// </summary>
        public static void SendDataJSONWS(Socket socket, string json, LogMessenger log)
        {
            try
            {
                var frame = GetFrameFromStringNew(json, MessageType.Text);
                int bytesSent = socket.Send(frame);
            }
            catch (Exception ex)
            {
                log.AppendError(ex.ToString());
            }
        }

        /// <summary>
        /// Splits the text into 2000-character chunks and escapes each one. For 4500 characters,
        /// totalLoops is 2: chunks 0–1999 and 2000–3999, then Substring(4000) takes the last 500.
        /// For exactly 4000 characters, the last chunk is empty. An empty string gives one empty
        /// chunk.
        /// </summary>
        private static string EncodeString(string str)
        {
            int maxLength = 2000;
            int totalLoops = str.Length / maxLength;
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i <= totalLoops; i++)
            {
                if (i < totalLoops)
                {
                    sb.Append(Uri.EscapeUriString(str.Substring(maxLength * i, maxLength)));
                }
                else
                {
                    sb.Append(Uri.EscapeUriString(str.Substring(maxLength * i)));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Passes the UTF-8 bytes to Fleck's byte-array Send instead of sending the string.
        /// </summary>
        public static void SendDataJSON(Fleck.IWebSocketConnection connection, string json, LogMessenger log)
        {
            try
            {
                byte[] msg = Encoding.UTF8.GetBytes(json);
                connection.Send(msg);
            }
            catch (Exception ex)
            {
                log.AppendError(ex.ToString());
            }
        }

        public static void SendDataJSON(WebSocket4Net.WebSocket connection, string json, LogMessenger log)
        {
            try
            {
                connection.Send(json);
            }
            catch (Exception ex)
            {
                log.AppendError(ex.ToString());
            }
        }

        /// <summary>
        /// A pending error means closed. A socket that is readable with no bytes available is read
        /// as closed by the peer. Any exception, such as a disposed socket, also gives false.
        /// </summary>
        public static bool IsConnected(Socket socket)
        {
            try
            {
                if (socket.Poll(1, SelectMode.SelectError))
                {
                    return false;
                }
                return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static bool IsConnected(WebSocket4Net.WebSocket socket)
        {
            try
            {
                // Only the Open state counts; connecting, closing and closed sockets give false.
                if(socket.State != WebSocketState.Open)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// One step of the TCP JSON receive loop. It appends the new bytes to those kept from
        /// earlier reads, parses the whole text, notifies subscribers, then either starts the next
        /// read with the same state or closes the socket. If the parse fails at the very end of the
        /// text, the bytes are kept and another read is started instead.
        /// </summary>
        private void ReceiveCallbackJSON(IAsyncResult ar)
        {

            StateObject state = (StateObject)ar.AsyncState;
            Socket socket = state.workSocket;

            try
            {
                // Returns 0 when the peer has closed its side.
                int bytesRead = socket.EndReceive(ar);

                // The socket leaves the connection manager as soon as it looks closed, but the
                // bytes from this read are still parsed below.
                if (!IsConnected(socket))
                {
                    ConnectionManager.RemoveConnection(socket);
                }

                if (bytesRead > 0)
                {
                    // New bytes go after any cut-short bytes kept from earlier reads, and the
                    // whole lot is decoded again.
                    state.received.AddRange(state.buffer.Take(bytesRead));
                    var readBuffer = state.received.ToArray();

                    var jsonString = Encoding.UTF8.GetString(readBuffer);

                    object jSonObject = null;

                    var dataObjs = new List<object>();

                    // Text starting with "[" is one array. Otherwise, objects written back to back
                    // are split between "}" and "{": {"a":1}{"b":2} gives {"a":1} and {"b":2},
                    // each parsed on its own.
                    if (jsonString.StartsWith("["))
                    {
                        jSonObject = JArray.Parse(jsonString);

                        dataObjs.Add(new Domain.Data.ConnectionMessagePair() { ConnectionTCP = socket, Message = jSonObject });
                    }
                    else
                    {
                        var jsonStringReplace = jsonString.Replace("}{", "}<newObjSym>{");
                        var jsons = jsonStringReplace.Split(new string[] { "<newObjSym>" }, StringSplitOptions.None);

                        foreach (string j in jsons)
                        {
                            jSonObject = JObject.Parse(j);

                            dataObjs.Add(new Domain.Data.ConnectionMessagePair() { ConnectionTCP = socket, Message = jSonObject });
                        }
                    }

                    // Cleared only after every part has parsed, so on a JsonReaderException the
                    // bytes are still there for the filter below to check.
                    state.received.Clear();
                    MsgHandler.NotifySubscribers(dataObjs);
                }

                // If still connected, the loop reads again. Otherwise the socket is closed and,
                // when a listener exists, another accept is started.
                if (IsConnected(socket))
                {
                    socket.BeginReceive(state.buffer, 0, bufferSize, 0, new AsyncCallback(ReceiveCallbackJSON), state);
                }
                else
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    if (ServerSocket != null)
                    {
                        ServerSocket.BeginAccept(new AsyncCallback(AcceptCallback), ServerSocket);
                    }
                }
            }
            catch (SocketException ex)
            {
                // Two specific error codes count as a lost connection: the socket is removed from
                // the manager, and subscribers get a MsgConnectionLost with both endpoints. Other
                // errors are only logged. In both cases no further read is started.
                if (ex.ErrorCode == 10054 || ex.ErrorCode == 10060)
                {
                    ConnectionManager.RemoveConnection(socket);

                    var msgConnLost = new Domain.Data.MsgConnectionLost();
                    msgConnLost.Error = ex;
                    msgConnLost.RemoteEndpoint = socket.RemoteEndPoint.ToString();
                    msgConnLost.LocalEndpoint = socket.LocalEndPoint.ToString();

                    MsgHandler.NotifySubscribers(new List<object>() { msgConnLost });
                }
                else
                {
                    Log.AppendError(ex.ToString());
                }
            }
            catch (ObjectDisposedException ex)
            {

            }
            catch (JsonReaderException ex) when (EndsCutShort(Encoding.UTF8.GetString(state.received.ToArray()), ex))
            {
                // The last message was cut short by the read: it is kept and the rest is read.
                socket.BeginReceive(state.buffer, 0, bufferSize, 0, new AsyncCallback(ReceiveCallbackJSON), state);
            }
            catch (Exception ex)
            {
                // Any other failure, such as JSON broken before its end, drops all kept bytes,
                // logs, and keeps reading.
                state.received.Clear();
                Log.AppendError(ex.ToString());
                System.Console.WriteLine(ex.ToString());
                socket.BeginReceive(state.buffer, 0, bufferSize, 0, new AsyncCallback(ReceiveCallbackJSON), state);
            }
        }

        /// <summary>
        /// True when the parse failed at the very end of the last message, as it does when a read
        /// ends inside that message.
        /// </summary>
        private static bool EndsCutShort(string text, JsonReaderException ex)
        {
            var lines = text.Substring(text.LastIndexOf("}{") + 1).Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            // Json.NET counts lines from 1, so the last line's number equals the number of lines.
            return ex.LineNumber == lines.Length && ex.LinePosition == lines.Last().Length;
        }

        /// <summary>
        /// One step of the framed receive loop for clients accepted by AcceptCallbackWS. It appends
        /// the bytes, takes off and parses each whole frame, keeps any partial frame for the next
        /// read, notifies subscribers, then reads again or closes and starts a new accept.
        /// </summary>
        private void ReceiveCallbackJSONWS(IAsyncResult ar)
        {

            StateObject state = (StateObject)ar.AsyncState;
            Socket socket = state.workSocket;

            try
            {
                int bytesRead = socket.EndReceive(ar);

                // Removed from the manager when it looks closed, but this read's bytes are still
                // handled.
                if (!IsConnected(socket))
                {
                    ConnectionManager.RemoveConnection(socket);
                }

                if (bytesRead > 0)
                {
                    // Appended after any partial frame left by earlier reads.
                    state.received.AddRange(state.buffer.Take(bytesRead));

                    object jSonObject = null;

                    var dataObjs = new List<object>();

                    // Every whole frame read so far is decoded and parsed in turn; a frame cut
                    // short by the read stays for the next read. The bytes are padded so that a
                    // header cut short reads zeros instead of past the end.
                    string jsonString;
                    int frameLength;
                    // Count > 1 ensures both header bytes exist. GetStringFromFrame returns null
                    // for an incomplete frame, which ends the loop and keeps its bytes. It unmasks
                    // in the padded copy, so state.received keeps the masked bytes until
                    // RemoveRange.
                    while (state.received.Count > 1 && (jsonString = GetStringFromFrame(state.received.Concat(new byte[10]).ToArray(), state.received.Count, out frameLength)) != null)
                    {
                        // frameLength covers the header, the mask key and the payload, so the next
                        // frame starts at index 0.
                        state.received.RemoveRange(0, frameLength);

                        // Same rule as the TCP loop: one array, or back-to-back objects split at
                        // "}{".
                        if (jsonString.StartsWith("["))
                        {
                            jSonObject = JArray.Parse(jsonString);

                            dataObjs.Add(new Domain.Data.ConnectionMessagePair() { ConnectionTCP = socket, Message = jSonObject });
                        }
                        else
                        {
                            var jsonStringReplace = jsonString.Replace("}{", "}<newObjSym>{");
                            var jsons = jsonStringReplace.Split(new string[] { "<newObjSym>" }, StringSplitOptions.None);

                            foreach (string j in jsons)
                            {
                                // A part that fails to parse is skipped silently, and the frame's
                                // other parts are still delivered.
                                try
                                {
                                    jSonObject = JObject.Parse(j);

                                    dataObjs.Add(new Domain.Data.ConnectionMessagePair() { ConnectionTCP = socket, Message = jSonObject });
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }

                    // Runs after every read that brought bytes, even when no whole frame was found
                    // and the list is empty.
                    MsgHandler.NotifySubscribers(dataObjs);
                }

                // If still connected, the loop reads again; otherwise the socket is closed and a
                // new accept is started with AcceptCallbackWS.
                if (IsConnected(socket))
                {
                    socket.BeginReceive(state.buffer, 0, bufferSize, 0, new AsyncCallback(ReceiveCallbackJSONWS), state);
                }
                else
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    ServerSocket.BeginAccept(new AsyncCallback(AcceptCallbackWS), ServerSocket);
                }
            }
            catch (SocketException ex)
            {
                // The same two error codes as the TCP loop produce a MsgConnectionLost; other
                // errors are only logged, and no read follows.
                if (ex.ErrorCode == 10054 || ex.ErrorCode == 10060)
                {
                    ConnectionManager.RemoveConnection(socket);

                    var msgConnLost = new Domain.Data.MsgConnectionLost();
                    msgConnLost.Error = ex;
                    msgConnLost.RemoteEndpoint = socket.RemoteEndPoint.ToString();
                    msgConnLost.LocalEndpoint = socket.LocalEndPoint.ToString();

                    MsgHandler.NotifySubscribers(new List<object>() { msgConnLost });
                }
                else
                {
                    Log.AppendError(ex.ToString());
                }
            }
            catch (ObjectDisposedException ex)
            {

            }
            catch (Exception ex)
            {
                // A frame that can't be decoded is dropped with what follows it; a frame whose
                // text isn't JSON is already taken off, and the frames after it stay.
                if (!(ex is JsonReaderException)) state.received.Clear();
                Log.AppendError(ex.ToString());
                System.Console.WriteLine(ex.ToString());
                socket.BeginReceive(state.buffer, 0, bufferSize, 0, new AsyncCallback(ReceiveCallbackJSONWS), state);
            }
        }

        /// <summary>
        /// Handles one accepted plain-TCP client: it starts the next accept, takes the new socket,
        /// starts its JSON receive loop and registers it with the manager.
        /// </summary>
        public void AcceptCallback(IAsyncResult ar)
        {
            // The next accept starts before this connection is handled, so another client can
            // connect while this one is set up.
            ServerSocket.BeginAccept(new AsyncCallback(AcceptCallback), ServerSocket);

            allDone.Set();

            // Get the socket that handles the client request.  

            Socket listener = (Socket)ar.AsyncState;
            // EndAccept gives the socket for this client; the listener keeps listening.
            Socket handler = listener.EndAccept(ar);

            // Create the state object.  

            StateObject state = new StateObject();
            state.workSocket = handler;
            // Same ReceiveCallbackJSON loop as the Connect client, with a fresh state per
            // connection.
            handler.BeginReceive(state.buffer, 0, bufferSize, 0, new AsyncCallback(ReceiveCallbackJSON), state);

            // Registered after the first read has started.
            ConnectionManager.AddConnection(handler);

        }

        /// <summary>
        /// Handles one accepted WebSocket client: it starts the next accept, reads the upgrade
        /// request, replies with the accept key, then starts the framed receive loop and registers
        /// the socket.
        /// </summary>
        public void AcceptCallbackWS(IAsyncResult ar)
        {
            //Listen again
            ServerSocket.BeginAccept(new AsyncCallback(AcceptCallbackWS), ServerSocket);

            // At most 1024 bytes of the upgrade request are read, in one blocking Receive.
            var buffer = new byte[1024];

            try
            {
                Socket handler = null;
                string request = "";

                // When the listener is closed or unbound, EndAccept is skipped, handler stays null
                // and nothing below runs.
                if (ServerSocket != null && ServerSocket.IsBound)
                {
                    handler = ServerSocket.EndAccept(ar);
                    //Receive message
                    var receivedByteCount = handler.Receive(buffer);
                    // The whole buffer is decoded and then cut to the byte count as a character
                    // count; the two agree for an ASCII request.
                    request = Encoding.UTF8.GetString(buffer).Substring(0, receivedByteCount);
                    System.Console.WriteLine(request);
                }

                if (handler != null && !string.IsNullOrEmpty(request))
                {
                    // The reply is sent only when the remote endpoint text does not contain the
                    // local IP, the part before the first ':'. A client on the same address gets
                    // no reply but is still read as a framed connection.
                    if (!handler.RemoteEndPoint.ToString().Contains(handler.LocalEndPoint.ToString().Split(':')[0]))
                    {
                        var clientKey = string.Empty;

                        try
                        {
                            if (request.Contains("ey:"))
                            {
                                // Takes the text after the first "ey:" up to the end of its line,
                                // trimmed: "Sec-WebSocket-Key: abc==\r\n" gives "abc==". With no
                                // match, clientKey stays empty.
                                clientKey = request.Replace("ey:", "`").Split('`')[1].Replace("\r", "").Split('\n')[0].Trim();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.AppendError(ex.ToString());
                        }

                        //Now we need to prove we used the right key
                        var serverKey = AcceptKey(ref clientKey);

                        //Send Handshake
                        var newLine = "\r\n";
                        // The 101 reply ends with an empty line, which closes the header block;
                        // after it both sides send frames.
                        var sendBuffer = "HTTP/1.1 101 Switching Protocols" + newLine
                                         + "Upgrade: websocket" + newLine
                                         + "Connection: Upgrade" + newLine
                                         + "Sec-WebSocket-Accept: " + serverKey + newLine + newLine;
                        handler.Send(Encoding.UTF8.GetBytes(sendBuffer));
                    }

                    //Signal that connection is open
                    allDone.Set();

                    //Receive messages
                    Socket socket = handler;

                    // Fresh state, so this connection's partial frames never mix with another's.
                    StateObject state = new StateObject();
                    state.workSocket = socket;
                    socket.BeginReceive(state.buffer, 0, bufferSize, 0, new AsyncCallback(ReceiveCallbackJSONWS), state);

                    // Added to the manager only after the handshake and the first read have
                    // started.
                    ConnectionManager.AddConnection(socket);
                }
            }
            catch (SocketException ex)
            {
                Log.AppendError(ex.ToString());
            }
        }

        /// <summary>
        /// Decodes one masked client frame at the start of buffer. The second byte minus 128, the
        /// mask bit, is the length code: 133 means 5 payload bytes, a key at 2..5 and the payload
        /// at 6..10, so totalLength is 11. It returns null with frameLength 0 while fewer than
        /// totalLength bytes exist; otherwise it unmasks in place and returns the UTF-8 text.
        /// </summary>
        public static string GetStringFromFrame(byte[] buffer, int length, out int frameLength)
        {
            frameLength = 0;
            byte secondByte = buffer[1];

            int dataLength = 0;
            int totalLength = 0;
            int keyIndex = 0;

            // Codes up to 125 are the length itself; 2 header bytes plus a 4-byte key give the +6.
            if (secondByte - 128 <= 125)
            {
                dataLength = secondByte - 128;
                keyIndex = 2;
                totalLength = dataLength + 6;
            }

            if (secondByte - 128 == 126)
            {
                // Code 126: a 16-bit big-endian length in bytes 2..3, reversed for BitConverter on
                // a little-endian machine. Bytes 1 and 44 give 300, so totalLength is 308, because
                // 4 header bytes plus the key give +8.
                dataLength = BitConverter.ToUInt16(new byte[] { buffer[3], buffer[2] }, 0);
                keyIndex = 4;
                totalLength = dataLength + 8;
            }

            if (secondByte - 128 == 127)
            {
                // Code 127: a 64-bit big-endian length in bytes 2..9, cast to int; 10 header bytes
                // plus the key give +14.
                dataLength = (int)BitConverter.ToInt64(new byte[] { buffer[9], buffer[8], buffer[7], buffer[6], buffer[5], buffer[4], buffer[3], buffer[2] }, 0);
                keyIndex = 10;
                totalLength = dataLength + 14;
            }

            // A frame longer than what was read so far is decoded once the rest is read.
            if (totalLength > length)
            {
                return null;
            }

            // The 4-byte mask key sits right after the length field.
            byte[] key = new byte[] { buffer[keyIndex], buffer[keyIndex + 1], buffer[keyIndex + 2], buffer[keyIndex + 3] };

            int dataIndex = keyIndex + 4;
            int count = 0;
            for (int i = dataIndex; i < totalLength; i++)
            {
                // Each payload byte is XORed with key byte count mod 4, which changes the caller's
                // array.
                buffer[i] = (byte)(buffer[i] ^ key[count % 4]);
                count++;
            }

            // Set only for a complete frame, so the caller knows how many bytes to remove.
            frameLength = totalLength;
            return Encoding.UTF8.GetString(buffer, dataIndex, dataLength);
        }

        /// <summary>
        /// Builds an unmasked frame with FIN set: the opcode, a length field of 1, 3 or 9 bytes,
        /// then the payload. A 300-byte message gets 126, 1, 44 after the first byte: a 4-byte
        /// header and 304 bytes in all.
        /// </summary>
        public static byte[] GetFrameFromString(string message, EOpcodeType Opcode = EOpcodeType.Text)
        {
            byte[] DataFrame;
            // The bytes come from Encoding.Default, not UTF-8 as in GetFrameFromStringNew.
            byte[] Socket_get_string = Encoding.Default.GetBytes(message);
            byte[] Frame = new byte[10];

            int indexStartRawData = -1;
            int length = Socket_get_string.Length;

            // 128 sets the FIN bit, so Text gives 129.
            Frame[0] = (byte)(128 + (int)Opcode);
            if (length <= 125)
            {
                Frame[1] = (byte)length;
                indexStartRawData = 2;
            }
            else if (length >= 126 && length <= 65535)
            {
                // 126 marks a two-byte big-endian length, high byte first.
                Frame[1] = (byte)126;
                Frame[2] = (byte)((length >> 8) & 255);
                Frame[3] = (byte)(length & 255);
                indexStartRawData = 4;
            }
            else
            {
                // 127 marks an eight-byte length; since length is an int, the upper four bytes
                // stay zero.
                Frame[1] = (byte)127;
                Frame[2] = 0;
                Frame[3] = 0;
                Frame[4] = 0;
                Frame[5] = 0;
                Frame[6] = (byte)((length >> 24) & 255);
                Frame[7] = (byte)((length >> 16) & 255);
                Frame[8] = (byte)((length >> 8) & 255);
                Frame[9] = (byte)(length & 255);

                indexStartRawData = 10;
            }

            // Header followed by the payload, with no mask key.
            DataFrame = new byte[indexStartRawData + length];

            int i, reponse_idx = 0;

            //Add the frame bytes to the reponse
            for (i = 0; i < indexStartRawData; i++)
            {
                DataFrame[reponse_idx] = Frame[i];
                reponse_idx++;
            }

            //Add the data bytes to the response
            for (i = 0; i < length; i++)
            {
                DataFrame[reponse_idx] = Socket_get_string[i];
                reponse_idx++;
            }
            return DataFrame;
        }

        /// <summary>
        /// Appends the fixed GUID used by the WebSocket handshake, hashes the ASCII bytes with
        /// SHA-1 and Base64-encodes the 20-byte hash for the Sec-WebSocket-Accept header. The ref
        /// argument is not changed, and an empty key still gives a hash.
        /// </summary>
        private static string AcceptKey(ref string key)
        {
            var longKey = key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
            var hashBytes = ComputeHash(longKey);
            return Convert.ToBase64String(hashBytes);
        }

        /// <summary>
        /// One SHA1 instance is shared by all instances; accept callbacks can run at the same time
        /// on pool threads, so ComputeHash locks it.
        /// </summary>
        static SHA1 sha1 = SHA1.Create();
        private static byte[] ComputeHash(string str)
        {
            byte[] hashBytes = null;
            lock (sha1)
            {
                hashBytes = sha1.ComputeHash(Encoding.ASCII.GetBytes(str));
            }
            return hashBytes;
        }

        /// <summary>
        /// Builds an unmasked frame from UTF-8 bytes for SendDataJSONWS: one opcode byte with FIN,
        /// a length code, an optional extended length, then the payload.
        /// </summary>
        private static byte[] GetFrameFromStringNew(string message, MessageType messageType = MessageType.Text, bool messageContinues = false)
        {
            byte byte1 = 0;
            byte byte2 = 0;

            // The last three MessageType values are not wire opcodes, so they are mapped:
            // ClosedConnection 3 becomes 8, Ping 4 becomes 9 and Pong 5 becomes 10.
            switch (messageType)
            {
                case MessageType.Continuos:
                    byte1 = 0;
                    break;
                case MessageType.Text:
                    byte1 = 1;
                    break;
                case MessageType.Binary:
                    byte1 = 2;
                    break;
                case MessageType.ClosedConnection:
                    byte1 = 8;
                    break;
                case MessageType.Ping:
                    byte1 = 9;
                    break;
                case MessageType.Pong:
                    byte1 = 10;
                    break;
            }

            // FIN is always set, so Text becomes 129.
            byte1 += 128; //FIN = 1 => 128

            var data = Encoding.UTF8.GetBytes(message);

            if (data.Length < 126)
            {
                byte2 = (byte)data.Length;
            }
            else
            {
                // Lengths from 126 to 65534 use the two-byte form; 65535 and above use the
                // eight-byte form.
                if (data.Length < Math.Pow(2, 16) - 1)
                {
                    byte2 = 126;
                }
                else
                {
                    byte2 = 127;
                }
            }

            byte[] frameToSend = null;

            #region data.Length < 126
            // Each of the three regions matches one byte2 value, so exactly one of them builds
            // frameToSend.
            if (byte2 < 126)
            {
                frameToSend = new byte[data.Length + 2];
                frameToSend[0] = byte1;
                frameToSend[1] = byte2;

                Array.Copy(data, 0, frameToSend, 2, data.Length);
            }
            #endregion

            #region data.Length >= 126 and data.Length < (2^16) - 1
            if (byte2 == 126)
            {
                frameToSend = new byte[data.Length + 4];
                frameToSend[0] = byte1;
                frameToSend[1] = byte2;

                // BitConverter gives little-endian bytes on a little-endian machine, so writing
                // length[1] then length[0] puts the length big-endian: 300 gives 1 then 44.
                byte[] length = BitConverter.GetBytes(data.Length);

                frameToSend[2] = length[1];
                frameToSend[3] = length[0];

                Array.Copy(data, 0, frameToSend, 4, data.Length);
            }
            #endregion

            #region data.Length >= (2^16) - 1
            if (byte2 == 127)
            {
                frameToSend = new byte[data.Length + 10];
                frameToSend[0] = byte1;
                frameToSend[1] = byte2;

                byte[] length = BitConverter.GetBytes((long)data.Length);

                // Copies the eight length bytes in reverse order, high byte first, into indexes
                // 2..9.
                for (int i = 7, y = 2; i >= 0; --i, y++)
                {
                    frameToSend[y] = length[i];
                }

                Array.Copy(data, 0, frameToSend, 10, data.Length);
            }
            #endregion

            return frameToSend;
        }

        /// <summary>
        /// The values equal the wire opcodes, so GetFrameFromString adds them to 128 directly.
        /// </summary>
        public enum EOpcodeType
        {
            /* Denotes a continuation code */
            Fragment = 0,

            /* Denotes a text code */
            Text = 1,

            /* Denotes a binary code */
            Binary = 2,

            /* Denotes a closed connection */
            ClosedConnection = 8,

            /* Denotes a ping*/
            Ping = 9,

            /* Denotes a pong */
            Pong = 10
        }

        /// <summary>
        /// These values are not wire opcodes; GetFrameFromStringNew maps them to opcodes.
        /// </summary>
        public enum MessageType
        {
            /*
             * denotes a
             * continuous message
             */
            Continuos = 0,

            /* denotes a text message */
            Text = 1,

            /* denotes a binary message */
            Binary = 2,

            /* denotes a closed connection */
            ClosedConnection = 3,

            /* denotes a ping message */
            Ping = 4,

            /* denotes a pong message */
            Pong = 5
        }
    }
}
