// Stand-in for the Photon client library's (ExitGames.Client.Photon) listener interface, enums and message classes:
// the members the game's relay client calls, carried over this folder's loopback TCP transport.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol
    {
        Udp,
        Tcp,
        Http
    }

    public enum PeerStateValue
    {
        Disconnected,
        Connecting,
        Connected,
        Disconnecting
    }

    public enum DebugLevel
    {
        ERROR,
        WARNING
    }

    public enum StatusCode
    {
        Connect,
        Disconnect,
        DisconnectByServer,
        DisconnectByServerUserLimit,
        DisconnectByServerLogic,
        ExceptionOnConnect
    }

    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnEvent(EventData eventData);
        void OnOperationResponse(OperationResponse operationResponse);
        void OnStatusChanged(StatusCode statusCode);
    }

    /// <summary>An operation a client sends (PhotonPeer.OpCustom); the server side receives it as this.</summary>
    public class OperationRequest
    {
        public byte OperationCode;
        public Dictionary<byte, object> Parameters;
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public Dictionary<byte, object> Parameters;
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters;

        /// <summary>Null when the event has no such parameter.</summary>
        public object this[byte key]
        {
            get
            {
                object value;
                if (Parameters != null && Parameters.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Lag and jitter settings for debugging. The loopback transport keeps them but sends and
    /// delivers without delay.
    /// </summary>
    public class NetworkSimulationSet
    {
        public int IncomingLag { get; set; }
        public int IncomingJitter { get; set; }
        public int OutgoingLag { get; set; }
        public int OutgoingJitter { get; set; }
    }
}
