/*
 * Proxies a remote neighbour lookup service. Its three queries take a list of hero ids, social
 * network ids or client ids and answer asynchronously with a list of SimpleHeroDescription. Each
 * query converts its list to an array and sends it with rCallWithRet under method id 0, 1 or 2,
 * together with the caller's delegate. processResponse later receives the reply with that same id,
 * deserializes it and invokes the delegate. Calls on a destroyed proxy are dropped with an error
 * log, and replies to it are dropped with a debug log.
 */
#pragma warning disable 109
namespace ZENRAVIA.Server.Location.Neighbours {
    using System;
    using System.Collections.Generic;

    public sealed class RINeighbourManager : Network.Core.RClasses.REntityBase { // Interface='INeighbourManager'
        // Requires: Protocol.Neighbours.Public
        
        public const string MD5="20d2412f292a0e669f0503c623be03c9";
        public const int _typeId=569376284;

        public RINeighbourManager(Network.Core.NetworkBase network, int[] pars) : base(network, pars) {
        }
        
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(RINeighbourManager));
        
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
        ~RINeighbourManager() {
            _destroy();
        }
        
        private bool _applyChanges(Network.Core.NetworkBase network, byte[] data) {
            bool result = true;
            return result;
        }

        /// <summary>
        /// commit creates this lazily and reuses it, clearing it before each use so no earlier
        /// bytes are resent.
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
        
        /// <summary>
        /// Signature of the reply handler for getInfoByHeroId. processResponse only ever passes 0
        /// as status.
        /// </summary>
        public delegate void getInfoByHeroIdCallbackFunc(
            List<Protocol.SimpleHeroDescription> result,
            int status
        );

        /// <summary>
        /// Asks for descriptions of the given hero ids. The result arrives later through callback,
        /// not as a return value.
        /// </summary>
        public void getInfoByHeroId(
            List<ulong> heroIds, getInfoByHeroIdCallbackFunc callback
        ) {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> props = new Dictionary<byte, object>(2);
            // The list travels as an array under key 1. Key 0 is not used in these requests.
            props.Add(1, Network.Core.RClasses.ListSerializer.toArray(heroIds));
            // Method id 0 must stay paired with case 0 in processResponse, which casts callback
            // back to getInfoByHeroIdCallbackFunc. A mismatched id would make that cast throw
            // InvalidCastException.
            rCallWithRet(0, props, this, callback);
        }

        public delegate void getInfoBySocNetworkIdsCallbackFunc(
            List<Protocol.SimpleHeroDescription> result,
            int status
        );

        public void getInfoBySocNetworkIds(
            List<string> socIds, getInfoBySocNetworkIdsCallbackFunc callback
        ) {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> props = new Dictionary<byte, object>(2);
            props.Add(1, Network.Core.RClasses.ListSerializer.toArray(socIds));
            // Id 1 pairs with case 1 in processResponse. The social ids are sent as a string
            // array.
            rCallWithRet(1, props, this, callback);
        }

        public delegate void getInfoByClientIdCallbackFunc(
            List<Protocol.SimpleHeroDescription> result,
            int status
        );

        public void getInfoByClientId(
            List<uint> clientIds, getInfoByClientIdCallbackFunc callback
        ) {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> props = new Dictionary<byte, object>(2);
            props.Add(1, Network.Core.RClasses.ListSerializer.toArray(clientIds));
            // Id 2 pairs with case 2 in processResponse.
            rCallWithRet(2, props, this, callback);
        }

        void _applyChanges(byte[] data) {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> props = new Dictionary<byte, object>(1);
            props.Add(0, data);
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
            // Replies arriving after destruction are dropped without calling the callback or
            // reporting the node.
            if (isDestroyed) {
                if (_log.IsDebugEnabled) {
                    _log.Debug("Object '" + ToString() + "' has been destroyed already");
                }
                return;
            }
            switch (methodId) {
            case 0: {
            	// callback must be the non-null delegate stored by getInfoByHeroId, because the
            	// next line reads its Target.
            	getInfoByHeroIdCallbackFunc callbackkk = (getInfoByHeroIdCallbackFunc)callback;
            	// Only the delegate's Target is checked. A delegate over a static method (Target
            	// null), or over an object without IMayCancelCallback, is always invoked.
            	Network.Core.IMayCancelCallback icb = callbackkk.Target as Network.Core.IMayCancelCallback;
                if (icb != null && icb.isCancelCallback) {
                    if (_log.IsDebugEnabled) {
                        _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackkk.Target, callbackkk.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue));
                    }
                    // A cancelled callback is skipped silently: the reply is not deserialized and
                    // the node is not reported as bad.
                    break;
                }
                bool okkk = true;
                List<Protocol.SimpleHeroDescription> result = null;
    	        // A reply that is null or not a byte array sets okkk false without attempting
    	        // deserialization. Otherwise the deserializer decides okkk through its out
    	        // parameter.
    	        if ((retValue != null) && (retValue is byte[])) {
                    result = Network.Core.RClasses.ListDeserializer.fromArray_IDataStruct<Protocol.SimpleHeroDescription>(network, (byte[])retValue, out okkk);
                } else {
                    okkk = false;
                }
                if (okkk) {
                    if (_log.IsDebugEnabled) {
                        _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackkk.GetType().FullName, result);
                    }
                    // Status is always 0 here. Failures never reach the callback; they are only
                    // logged and reported to the network below.
                    callbackkk(result, 0);
                }
                // On a bad reply the callback is not invoked. The error is logged and the
                // responding node is passed to onBadRCallProcessResponse.
                if (!okkk) {
                    _log.ErrorA("Calling INeighbourManager.getInfoByHeroId. Unexpected type of data in processResponce");
                    network.onBadRCallProcessResponse(responsedNode);
                }
                }
                break;
            case 1: {
            	// Same handling as case 0, with the getInfoBySocNetworkIds delegate and error
            	// text.
            	getInfoBySocNetworkIdsCallbackFunc callbackkk = (getInfoBySocNetworkIdsCallbackFunc)callback;
            	Network.Core.IMayCancelCallback icb = callbackkk.Target as Network.Core.IMayCancelCallback;
                if (icb != null && icb.isCancelCallback) {
                    if (_log.IsDebugEnabled) {
                        _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackkk.Target, callbackkk.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue));
                    }
                    break;
                }
                bool okkk = true;
                List<Protocol.SimpleHeroDescription> result = null;
    	        if ((retValue != null) && (retValue is byte[])) {
                    result = Network.Core.RClasses.ListDeserializer.fromArray_IDataStruct<Protocol.SimpleHeroDescription>(network, (byte[])retValue, out okkk);
                } else {
                    okkk = false;
                }
                if (okkk) {
                    if (_log.IsDebugEnabled) {
                        _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackkk.GetType().FullName, result);
                    }
                    callbackkk(result, 0);
                }
                if (!okkk) {
                    _log.ErrorA("Calling INeighbourManager.getInfoBySocNetworkIds. Unexpected type of data in processResponce");
                    network.onBadRCallProcessResponse(responsedNode);
                }
                }
                break;
            case 2: {
            	// Same handling as case 0, for getInfoByClientId replies.
            	getInfoByClientIdCallbackFunc callbackkk = (getInfoByClientIdCallbackFunc)callback;
            	Network.Core.IMayCancelCallback icb = callbackkk.Target as Network.Core.IMayCancelCallback;
                if (icb != null && icb.isCancelCallback) {
                    if (_log.IsDebugEnabled) {
                        _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackkk.Target, callbackkk.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue));
                    }
                    break;
                }
                bool okkk = true;
                List<Protocol.SimpleHeroDescription> result = null;
    	        if ((retValue != null) && (retValue is byte[])) {
                    result = Network.Core.RClasses.ListDeserializer.fromArray_IDataStruct<Protocol.SimpleHeroDescription>(network, (byte[])retValue, out okkk);
                } else {
                    okkk = false;
                }
                if (okkk) {
                    if (_log.IsDebugEnabled) {
                        _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackkk.GetType().FullName, result);
                    }
                    callbackkk(result, 0);
                }
                if (!okkk) {
                    _log.ErrorA("Calling INeighbourManager.getInfoByClientId. Unexpected type of data in processResponce");
                    network.onBadRCallProcessResponse(responsedNode);
                }
                }
                break;
            default:
                // Ids other than 0, 1 and 2 are reported as bad responses from the node.
                _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                network.onBadRCallProcessResponse(responsedNode);
                    break;
            }
        }
        
        /// <summary>
        /// Builds a proxy from the network and parameter array, typed as REntityBase.
        /// </summary>
        public static Network.Core.RClasses.REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars) {
            RINeighbourManager result = new RINeighbourManager(network, pars);
            return result;
        }
    }
}
