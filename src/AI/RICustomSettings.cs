/*
 * Proxies a remote settings entity: each public call first refuses to act on a destroyed proxy,
 * then packs its arguments into a byte-keyed dictionary and hands them to rCall under a fixed
 * method number. The flag setters use numbers 0 and 1 and expect no reply. commit sends the bytes
 * of a reusable writer under 225. processResponse handles no method ids, so any reply that reaches
 * a live proxy is logged and reported to the network as bad.
 */
#pragma warning disable 109
namespace AI {
    using System;
    using System.Collections.Generic;

    public sealed class RICustomSettings : Network.Core.RClasses.REntityBase { // Interface='ICustomSettings'
        // Requires: Protocol.CustomSettings.Public
        
        public const string MD5="efa08e7cf73fdf2af1c5b83f9441e59c";
        public const int _typeId=413607113;

        public RICustomSettings(Network.Core.NetworkBase network, int[] pars) : base(network, pars) {
        }
        
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(RICustomSettings));
        
        public override string md5 { 
    		get {
    	   		return MD5;
    		}
        }
        
        public override int typeId { 
    		get {
    	   		return _typeId;
    		}
        }
        
        /// <summary>
        /// Runs _destroy when the proxy is finalized.
        /// </summary>
        ~RICustomSettings() {
            _destroy();
        }
        
        private bool _applyChanges(Network.Core.NetworkBase network, byte[] data) {
            bool result = true;
            return result;
        }

        /// <summary>
        /// commit creates this on first use and clears it on later calls. Nothing is written
        /// between Clear and GetByteData, so each commit sends only what a cleared writer yields.
        /// </summary>
        private Network.Core.BinSaver.ManagedWriter _tinyWriter;
        public void commit() {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            if (_tinyWriter == null) {
                _tinyWriter = new Network.Core.BinSaver.ManagedWriter();
            } else {
                _tinyWriter.Clear();
            }
            _commitChanges(_tinyWriter.GetByteData());
        }
        
        public void resetPlayerSettingsFlag(
            int flagEnum, byte flagBit
        ) {
            // After destruction the call is logged and dropped, and no remote call is made.
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            // Keys 0 and 1 carry flagEnum and flagBit in parameter order. setPlayerSettingsFlag
            // uses the same layout under method 1.
            Dictionary<byte, object> props = new Dictionary<byte, object>(3);
            props.Add(0, flagEnum);
            props.Add(1, flagBit);
            rCall(0, props);
        }

        public void setPlayerSettingsFlag(
            int flagEnum, byte flagBit
        ) {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> props = new Dictionary<byte, object>(3);
            props.Add(0, flagEnum);
            props.Add(1, flagBit);
            rCall(1, props);
        }

        void _applyChanges(byte[] data) {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> props = new Dictionary<byte, object>(1);
            props.Add(0, data);
            // Method 226 carries a raw byte payload under key 0. _commitChanges uses the same
            // single-key layout under 225.
            rCall(226, props);
        }
        
        void _commitChanges(byte[] data) {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> props = new Dictionary<byte, object>(1);
            props.Add(0, data);
            rCall(225, props);
        }

        public override void processResponse(Network.Core.Node responsedNode, short methodId, object retValue, object callback) {
            // A reply for a destroyed proxy is only logged at debug level and otherwise ignored,
            // unlike the error-level log the outgoing calls use.
            if (isDestroyed) {
                if (_log.IsDebugEnabled) {
                    _log.Debug("Object '" + ToString() + "' has been destroyed already");
                }
                return;
            }
            switch (methodId) {
            // No method here returns a value, so any methodId lands in default and the responding
            // node is reported to the network.
            default:
                _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                network.onBadRCallProcessResponse(responsedNode);
                    break;
            }
        }
        
        public static Network.Core.RClasses.REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars) {
            RICustomSettings result = new RICustomSettings(network, pars);
            return result;
        }
    }
}
