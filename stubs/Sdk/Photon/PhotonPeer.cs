// Stand-in for the Photon client library's PhotonPeer (ExitGames.Client.Photon): a client connection over TCP to
// the "host:port" it is given, for every ConnectionProtocol. Operations go out at once; responses, events and
// status changes are delivered to the listener from Service(), on the caller's thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    public class PhotonPeer
    {
        private const int PING_INTERVAL = 1000;
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        private readonly IPhotonPeerListener _listener;
        private readonly object _sync = new object();
        private readonly Queue<object> _incoming = new Queue<object>();   // Frame or StatusCode
        private FrameConnection _connection;
        private bool _disconnectRequested;
        private volatile int _timestampOfLastSocketReceive;
        private volatile int _roundTripTime;
        private int _lastPingTime;
        private readonly NetworkSimulationSet _networkSimulationSettings = new NetworkSimulationSet();

        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
        {
            // protocolType is ignored: this stub always connects over TCP, whereas Photon's
            // PhotonPeer uses the protocol it is given.
            _listener = listener;
            // DisconnectTimeout is only stored here and nothing reads it, so this stub never drops
            // a silent connection; Photon's PhotonPeer disconnects with a timeout status when the
            // server stays silent that long.
            DisconnectTimeout = 10000;
            PeerState = PeerStateValue.Disconnected;
        }

        public int CommandBufferSize { get; set; }
        public int WarningSize { get; set; }
        public int DisconnectTimeout { get; set; }
        public bool IsSimulationEnabled { get; set; }
        public PeerStateValue PeerState { get; private set; }
        public string ServerAddress { get; private set; }

        public NetworkSimulationSet NetworkSimulationSettings
        {
            get { return _networkSimulationSettings; }
        }

        public int TimestampOfLastSocketReceive
        {
            get { return _timestampOfLastSocketReceive; }
        }

        public int LocalTimeInMilliSeconds
        {
            get { return (int)_clock.ElapsedMilliseconds; }
        }

        public int RoundTripTime
        {
            get { return _roundTripTime; }
        }

        /// <summary>
        /// Starts connecting and returns at once; false when the peer is busy or the address is not
        /// "host:port". The result arrives through OnStatusChanged (Connect, or ExceptionOnConnect
        /// followed by Disconnect).
        /// </summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            if (PeerState != PeerStateValue.Disconnected)
            {
                return false;
            }
            int colon = serverAddress == null ? -1 : serverAddress.LastIndexOf(':');
            int port;
            if (colon <= 0 || !int.TryParse(serverAddress.Substring(colon + 1), out port))
            {
                _listener.DebugReturn(DebugLevel.ERROR, "Can't parse server address '" + serverAddress + "', expected host:port");
                return false;
            }
            string host = serverAddress.Substring(0, colon);

            ServerAddress = serverAddress;
            PeerState = PeerStateValue.Connecting;
            _timestampOfLastSocketReceive = 0;
            lock (_sync)
            {
                _disconnectRequested = false;
            }

            Thread connector = new Thread(() => _connect(host, port, applicationName));
            connector.IsBackground = true;
            connector.Name = "Photon connect";
            connector.Start();
            return true;
        }

        public void Disconnect()
        {
            FrameConnection connection;
            lock (_sync)
            {
                if (PeerState == PeerStateValue.Disconnected || PeerState == PeerStateValue.Disconnecting)
                {
                    return;
                }
                PeerState = PeerStateValue.Disconnecting;
                _disconnectRequested = true;
                connection = _connection;
            }
            // The reader thread then reports the close, which Service delivers as Disconnect.
            if (connection != null)
            {
                connection.Close();
            }
        }

        public void Service()
        {
            if (PeerState == PeerStateValue.Connected && LocalTimeInMilliSeconds - _lastPingTime >= PING_INTERVAL)
            {
                _lastPingTime = LocalTimeInMilliSeconds;
                _send(new Frame { Kind = Frame.PING, Time = _lastPingTime });
            }

            while (true)
            {
                object item;
                lock (_sync)
                {
                    if (_incoming.Count == 0)
                    {
                        break;
                    }
                    item = _incoming.Dequeue();
                }

                Frame frame = item as Frame;
                if (frame == null)
                {
                    StatusCode status = (StatusCode)item;
                    lock (_sync)
                    {
                        if (status == StatusCode.Connect)
                        {
                            PeerState = PeerStateValue.Connected;
                        }
                        else if (status != StatusCode.ExceptionOnConnect)
                        {
                            PeerState = PeerStateValue.Disconnected;
                            _connection = null;
                        }
                    }
                    _listener.OnStatusChanged(status);
                }
                else if (frame.Kind == Frame.RESPONSE)
                {
                    OperationResponse response = new OperationResponse();
                    response.OperationCode = frame.Code;
                    response.ReturnCode = frame.ReturnCode;
                    response.Parameters = frame.Parameters;
                    _listener.OnOperationResponse(response);
                }
                else if (frame.Kind == Frame.EVENT)
                {
                    EventData eventData = new EventData();
                    eventData.Code = frame.Code;
                    eventData.Parameters = frame.Parameters;
                    _listener.OnEvent(eventData);
                }
            }
        }

        /// <summary>
        /// Sends at once over TCP, so sendReliable changes nothing. False when not connected.
        /// </summary>
        public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable)
        {
            if (PeerState != PeerStateValue.Connected)
            {
                return false;
            }
            return _send(new Frame { Kind = Frame.OPERATION, Code = customOpCode, Parameters = customOpParameters });
        }

        private bool _send(Frame frame)
        {
            FrameConnection connection;
            lock (_sync)
            {
                connection = _connection;
            }
            return connection != null && connection.Send(frame);
        }

        private void _enqueue(object item)
        {
            lock (_sync)
            {
                _incoming.Enqueue(item);
            }
        }

        private void _connect(string host, int port, string applicationName)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(host, port);
            }
            catch (Exception e)
            {
                client.Close();
                _listener.DebugReturn(DebugLevel.WARNING, "Connect to " + host + ":" + port + " failed: " + e.Message);
                _enqueue(StatusCode.ExceptionOnConnect);
                _enqueue(StatusCode.Disconnect);
                return;
            }

            FrameConnection connection = new FrameConnection(client, _onFrame, _onClosed);
            lock (_sync)
            {
                if (_disconnectRequested)
                {
                    client.Close();
                    _incoming.Enqueue(StatusCode.Disconnect);
                    return;
                }
                _connection = connection;
            }
            _timestampOfLastSocketReceive = LocalTimeInMilliSeconds;
            connection.Start();
            connection.Send(new Frame { Kind = Frame.CONNECT, Text = applicationName });
        }

        private void _onFrame(Frame frame)
        {
            _timestampOfLastSocketReceive = LocalTimeInMilliSeconds;
            switch (frame.Kind)
            {
                case Frame.CONNECT:
                    _enqueue(StatusCode.Connect);
                    break;
                case Frame.PONG:
                    // RoundTripTime becomes the round trip of the latest ping alone, unlike
                    // Photon, which smooths it over many measurements.
                    _roundTripTime = LocalTimeInMilliSeconds - frame.Time;
                    break;
                case Frame.RESPONSE:
                case Frame.EVENT:
                    _enqueue(frame);
                    break;
            }
        }

        private void _onClosed(bool byRemote)
        {
            _enqueue(byRemote ? StatusCode.DisconnectByServer : StatusCode.Disconnect);
        }
    }
}
