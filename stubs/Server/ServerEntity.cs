// Base of the server stand-in's objects that the client calls (its L-dispatchers): each decodes a call by the keys of
// the client's R-proxy for it (src/ZENRAVIA/Server, src/AI), which is the contract, and answers with the value the
// proxy's processResponse reads. A method with no handler is logged and not answered.
using System;
using System.Collections.Generic;
using Network.Core;
using Network.Types;

namespace GameServer
{
    public abstract class ServerEntity : LEntityBase
    {
        /// <summary>Handles one call; the result is the answer on the wire, null for a method without one.</summary>
        public delegate object Handler(Dictionary<byte, object> args);

        private readonly int _typeId;
        private readonly string _name;
        private readonly Dictionary<byte, KeyValuePair<string, Handler>> _methods = new Dictionary<byte, KeyValuePair<string, Handler>>();
        private EntityId _id = EntityId.invalidId;

        protected ServerEntity(Player player, int typeId, string name)
        {
            this.player = player;
            _typeId = typeId;
            _name = name;
        }

        public Player player { get; private set; }

        protected void on(byte methodId, string name, Handler handler)
        {
            _methods[methodId] = new KeyValuePair<string, Handler>(name, handler);
        }

        public override EntityId id { get { return _id; } set { _id = value; } }
        public override int typeId { get { return _typeId; } }
        public override Type localObjType { get { return GetType(); } }
        public override void setLocalObject(object obj) { }

        public override object call(NetworkBase network, Dictionary<byte, object> data, ref CallCtx callCtx)
        {
            KeyValuePair<string, Handler> method;
            if (!_methods.TryGetValue(callCtx.methodId, out method))
            {
                ServerHost.Log(_name + " method " + callCtx.methodId + ": not answered by the stand-in");
                return null;
            }
            ServerHost.Log(_name + "." + method.Key);
            return method.Value(data);
        }
    }
}
