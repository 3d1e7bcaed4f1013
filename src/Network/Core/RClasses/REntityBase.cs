/*
 * Base for proxies of remote objects. Each proxy owns an REntityInfo that holds its id, node and
 * network and carries out its calls. Disposing notifies that info once and marks the proxy
 * destroyed. Derived types supply typeId and md5 and write changed fields through
 * _writeRFieldChanges.
 */
using System;

using Network.Core.BinSaver;
using Common.Logger;
using Network.Types;

namespace Network.Core.RClasses
{
    public abstract class REntityBase : IResponseProcessor, IDisposable, IRMarker
    {
        public abstract int typeId { get; }
        public abstract string md5 { get; }

        private REntityInfo _rInfo;
        private volatile bool _isDestroyed;


        public REntityBase(NetworkBase network, int[] pars)
        {
            _rInfo = new REntityInfo(network, pars, this);
        }

        internal REntityInfo rInfo { get { return _rInfo; } }

        public EntityId entityId
        {
            get
            {
                return rInfo.entityId;
            }
        }

        public int nodeId
        {
            get
            {
                return rInfo.nodeId;
            }
        }

        public override bool isDestroyed
        {
            get {  return _isDestroyed; }
        }

        public NetworkBase network
        {
            get { return rInfo.network; }
        }

        public int[] serializeRObj()
        {
            return REntityInfo.serializeRObj(entityId, rInfo.nodeId, typeId);
        }

        /// <summary>
        /// Passes a null processor and callback, so no reply is handled for this call.
        /// </summary>
        public void rCall(byte methodId, System.Collections.Generic.Dictionary<byte, object> data)
        {
            rCallWithRet(methodId, data, null, null);
        }

        public void rCallWithRet(byte methodId, System.Collections.Generic.Dictionary<byte, object> data, IResponseProcessor responseProc, Delegate userCallback)
        {
            rInfo.rCallWithRet(methodId, data, responseProc, userCallback);
        }

        #region Destroyable
        protected void _destroy()
        {
            // The flag turns a second Dispose into a no-op; the info is notified before the flag
            // is set.
            if(!_isDestroyed)
            {
                rInfo._onDisposeREntity();
                _isDestroyed = true;
            }
        }

        public static bool isValid(REntityBase e)
        {
            return e != null && !(e._isDestroyed);
        }
        #endregion

        /// <summary>
        /// Takes the variable by ref so the caller's own reference is nulled after Dispose; a null
        /// variable is left alone.
        /// </summary>
        public static void disposeRObj<T> (ref T obj) where T: REntityBase
        {
            if (obj != null)
            {
                obj.Dispose();
                obj = null;
            }
        }
        protected void _writeRFieldChanges(ManagedWriter tinyWriter, IRFieldOfType rField, ushort rFieldId)
        {
            // Unchanged fields write nothing; a changed field writes its 16-bit id before its
            // changes, so a reader can tell which field follows.
            if(rField.isHasChanges)
            {
                tinyWriter.AddUInt16(rFieldId);
                rField.makeChanges(tinyWriter);
            }
        }
        #region IDisposable

        public void Dispose()
        {
            _destroy();
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
