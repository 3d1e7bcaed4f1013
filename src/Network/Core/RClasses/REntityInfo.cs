namespace Network.Core.RClasses
{
    using System;

    using Common.Logger;

    using Network.Types;

    /// <summary>
    /// The r entity info.
    /// </summary>
    public class REntityInfo : IDisposable
    {
        /// <summary>
        /// The _log.
        /// </summary>
        private static Logger _log = Logger.get(typeof(REntityInfo));

        /// <summary>
        /// The entity id.
        /// </summary>
        public readonly EntityId entityId;

        /// <summary>
        /// The wentity.
        /// </summary>
        internal readonly WeakReference wentity;

        /// <summary>
        /// The host node.
        /// </summary>
        internal INode hostNode;

        /// <summary>
        /// Initializes a new instance of the <see cref="REntityInfo"/> class.
        /// </summary>
        /// <param name="network">
        /// The network.
        /// </param>
        /// <param name="pars">
        /// The pars.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public REntityInfo(NetworkBase network, int[] pars, REntityBase e)
        {
            // pars must hold at least four ints in the layout written by serializeRObj; fewer
            // throws IndexOutOfRangeException.
            this.network = network;
            this.entityId = getEntityId(pars);
            this.nodeId = getHostNodeId(pars);
            // Held weakly so this info does not keep the entity alive; entity returns null once it
            // is collected.
            this.wentity = new WeakReference(e);
        }

        /// <summary>
        /// The network.
        /// </summary>
        public readonly NetworkBase network;

        /// <summary>
        /// Gets the node id.
        /// </summary>
        public int nodeId { get; private set; }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        internal REntityBase entity
        {
            get
            {
                return (REntityBase)this.wentity.Target;
            }
        }

        /// <summary>
        /// Gets a value indicating whether _disposed.
        /// </summary>
        private bool _disposed
        {
            get
            {
                // A nodeId of -1 is the disposed marker, so a node id of -1 can never be a live
                // value.
                return this.nodeId == -1;
            }
        }

        /// <summary>
        /// The get entity id.
        /// </summary>
        /// <param name="pars">
        /// The pars.
        /// </param>
        /// <returns>
        /// The <see cref="EntityId"/>.
        /// </returns>
        internal static EntityId getEntityId(int[] pars)
        {
            // High part is at index 1 and low part at index 0, matching the order serializeRObj
            // writes.
            return new EntityId(pars[1], pars[0]);
        }

        /// <summary>
        /// The get host node id.
        /// </summary>
        /// <param name="pars">
        /// The pars.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        internal static int getHostNodeId(int[] pars)
        {
            return pars[2];
        }

        /// <summary>
        /// The get r entity type.
        /// </summary>
        /// <param name="pars">
        /// The pars.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        internal static int getREntityType(int[] pars)
        {
            return pars[3];
        }

        /// <summary>
        /// The r call.
        /// </summary>
        /// <param name="methodId">
        /// The method id.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        public void rCall(byte methodId, System.Collections.Generic.Dictionary<byte, object> data)
        {
            this.rCallWithRet(methodId, data, null, null);
        }

        /// <summary>
        /// The r call with ret.
        /// </summary>
        /// <param name="methodId">
        /// The method id.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="responseProc">
        /// The response proc.
        /// </param>
        /// <param name="userCallback">
        /// The user callback.
        /// </param>
        public void rCallWithRet(byte methodId, System.Collections.Generic.Dictionary<byte, object> data, IResponseProcessor responseProc, Delegate userCallback)
        {
            // After Dispose sets nodeId to -1, calls are logged and dropped instead of sent.
            if (this.nodeId == -1)
            {
                _log.ErrorA("REntityInfo invalidated. Any calls to r method are prohibited");
                return;
            }

            this.network.rCallWithRet(this, methodId, data, responseProc, userCallback);
        }

        /// <summary>
        /// The serialize r obj.
        /// </summary>
        /// <param name="entityId">
        /// The entity id.
        /// </param>
        /// <param name="nodeId">
        /// The node id.
        /// </param>
        /// <param name="typeId">
        /// The type id.
        /// </param>
        /// <returns>
        /// The System.Int32[].
        /// </returns>
        public static int[] serializeRObj(EntityId entityId, int nodeId, int typeId)
        {
            // A -1 node id marks a disposed entity; null is returned rather than a four-int array.
            if (nodeId == -1)
            {
                _log.ErrorA("REntityInfo invalid. Serialization failed");
                return null;
            }

            // Layout: [0] id low, [1] id high, [2] node id, [3] type id; getEntityId,
            // getHostNodeId and getREntityType read it back.
            var ret = new int[4];
            ret[0] = entityId.entityIdLow;
            ret[1] = entityId.entityIdHigh;
            ret[2] = nodeId;
            ret[3] = typeId;

            return ret;
        }

        /// <summary>
        /// The serialize r obj.
        /// </summary>
        /// <param name="rObj">
        /// The r obj.
        /// </param>
        /// <param name="int0">
        /// The int 0.
        /// </param>
        /// <param name="int1">
        /// The int 1.
        /// </param>
        /// <param name="int2">
        /// The int 2.
        /// </param>
        /// <param name="int3">
        /// The int 3.
        /// </param>
        public static void serializeRObj(REntityBase rObj, out int int0, out int int1, out int int2, out int int3)
        {
            // Unlike the array overload this only logs and still writes the values, so -1 can
            // reach the output.
            if (rObj.nodeId == -1)
            {
                _log.ErrorA("REntityInfo invalid. Serialization failed");
            }

            int0 = rObj.entityId.entityIdLow;
            int1 = rObj.entityId.entityIdHigh;
            int2 = rObj.nodeId;
            int3 = rObj.typeId;
        }

        /// <summary>
        /// The _on dispose r entity.
        /// </summary>
        public void _onDisposeREntity()
        {
            // Skipped once disposed, so the network is told at most once per live period.
            if (this._disposed)
            {
                return;
            }

            this.network.onDisposeREntity(this);
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        /// <param name="info">
        /// The info.
        /// </param>
        internal static void dispose(REntityInfo info)
        {
            if (info == null)
            {
                return;
            }

            // The info is disposed before the entity, so by the time the entity is disposed the
            // info already reports itself as disposed.
            info.Dispose();
            var entity = info.entity;
            if (entity != null)
            {
                entity.Dispose();
            }
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug("Disposing entity {0}", this.entityId);
            }

            if (!this._disposed)
            {
                // The network is notified while nodeId still holds its real value; clearing it
                // first would hand it the -1 marker.
                this.network.disposeREntity(this);
                // Setting -1 makes later Dispose calls no-ops and blocks further remote calls.
                this.nodeId = -1;
                this.hostNode = null;
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Entity {0} is disposed", this.entityId);
                }
            }
            else
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Entity {0} is alredy disposed", this.entityId);
                }
            }
        }
    }
}
