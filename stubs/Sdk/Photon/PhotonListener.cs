// Stand-in for the server end of the Photon transport (the relay a PhotonPeer talks to), for the game server
// stand-in: accepts TCP connections on 127.0.0.1, decodes the clients' operations, and sends operation responses
// and events with the same framing as PhotonPeer. Connects, operations and disconnects are delivered to the
// IPhotonServerListener from Service(), on the caller's thread.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    public interface IPhotonServerListener
    {
        /// <summary>A client finished connecting; peer.ApplicationName is the name it passed to Connect.</summary>
        void OnConnect(PhotonServerPeer peer);
        void OnOperationRequest(PhotonServerPeer peer, OperationRequest operationRequest);
        void OnDisconnect(PhotonServerPeer peer);
    }

    public class PhotonServerPeer
    {
        private readonly FrameConnection _connection;
        private volatile bool _connected = true;

        internal PhotonServerPeer(int connectionId, TcpClient client, PhotonListener listener)
        {
            ConnectionId = connectionId;
            _connection = new FrameConnection(client, frame => listener.onFrame(this, frame), byRemote => listener.onClosed(this));
        }

        public int ConnectionId { get; private set; }
        public string ApplicationName { get; internal set; }

        public bool Connected
        {
            get { return _connected; }
        }

        public bool SendOperationResponse(OperationResponse operationResponse)
        {
            return _connection.Send(new Frame { Kind = Frame.RESPONSE, Code = operationResponse.OperationCode, ReturnCode = operationResponse.ReturnCode, Parameters = operationResponse.Parameters });
        }

        public bool SendEvent(EventData eventData)
        {
            return _connection.Send(new Frame { Kind = Frame.EVENT, Code = eventData.Code, Parameters = eventData.Parameters });
        }

        /// <summary>The client sees DisconnectByServer; OnDisconnect follows from Service.</summary>
        public void Disconnect()
        {
            _connection.Close();
        }

        internal void start()
        {
            _connection.Start();
        }

        internal void send(Frame frame)
        {
            _connection.Send(frame);
        }

        internal void setDisconnected()
        {
            _connected = false;
        }
    }

    public class PhotonListener
    {
        private readonly IPhotonServerListener _listener;
        private readonly object _sync = new object();
        private readonly Queue<KeyValuePair<PhotonServerPeer, object>> _incoming = new Queue<KeyValuePair<PhotonServerPeer, object>>();   // Frame, or null for a disconnect
        private readonly List<PhotonServerPeer> _peers = new List<PhotonServerPeer>();
        private TcpListener _tcpListener;
        private int _nextConnectionId;

        public PhotonListener(IPhotonServerListener listener)
        {
            _listener = listener;
        }

        /// <summary>The port it listens on (the one given to Start, or the free one picked for 0).</summary>
        public int Port { get; private set; }

        public void Start(int port)
        {
            _tcpListener = new TcpListener(IPAddress.Loopback, port);
            _tcpListener.Start();
            Port = ((IPEndPoint)_tcpListener.LocalEndpoint).Port;

            Thread acceptor = new Thread(_acceptLoop);
            acceptor.IsBackground = true;
            acceptor.Name = "Photon listener";
            acceptor.Start();
        }

        /// <summary>Stops accepting and closes every connection.</summary>
        public void Stop()
        {
            if (_tcpListener != null)
            {
                _tcpListener.Stop();
                _tcpListener = null;
            }
            PhotonServerPeer[] peers;
            lock (_sync)
            {
                peers = _peers.ToArray();
            }
            foreach (PhotonServerPeer peer in peers)
            {
                peer.Disconnect();
            }
        }

        public void Service()
        {
            while (true)
            {
                KeyValuePair<PhotonServerPeer, object> item;
                lock (_sync)
                {
                    if (_incoming.Count == 0)
                    {
                        break;
                    }
                    item = _incoming.Dequeue();
                }

                PhotonServerPeer peer = item.Key;
                Frame frame = item.Value as Frame;
                if (frame == null)
                {
                    _listener.OnDisconnect(peer);
                }
                else if (frame.Kind == Frame.CONNECT)
                {
                    _listener.OnConnect(peer);
                }
                else if (frame.Kind == Frame.OPERATION)
                {
                    OperationRequest request = new OperationRequest();
                    request.OperationCode = frame.Code;
                    request.Parameters = frame.Parameters;
                    _listener.OnOperationRequest(peer, request);
                }
            }
        }

        private void _acceptLoop()
        {
            TcpListener tcpListener = _tcpListener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = tcpListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                PhotonServerPeer peer = new PhotonServerPeer(Interlocked.Increment(ref _nextConnectionId), client, this);
                lock (_sync)
                {
                    _peers.Add(peer);
                }
                peer.start();
            }
        }

        internal void onFrame(PhotonServerPeer peer, Frame frame)
        {
            switch (frame.Kind)
            {
                case Frame.CONNECT:
                    peer.ApplicationName = frame.Text;
                    // The answer completes the client's connect; the client reports Connect when it reads it.
                    peer.send(new Frame { Kind = Frame.CONNECT });
                    _enqueue(peer, frame);
                    break;
                case Frame.PING:
                    peer.send(new Frame { Kind = Frame.PONG, Time = frame.Time });
                    break;
                case Frame.OPERATION:
                    _enqueue(peer, frame);
                    break;
            }
        }

        internal void onClosed(PhotonServerPeer peer)
        {
            peer.setDisconnected();
            lock (_sync)
            {
                _peers.Remove(peer);
            }
            _enqueue(peer, null);
        }

        private void _enqueue(PhotonServerPeer peer, object item)
        {
            lock (_sync)
            {
                _incoming.Enqueue(new KeyValuePair<PhotonServerPeer, object>(peer, item));
            }
        }
    }
}
