/*
 * Proxies a remote chat service with one query, requestChatWithPlayer, which sends a client id
 * under method 0 and later hands a single-byte answer to the caller's delegate. The answer flows
 * back through processResponse. It checks for cancellation, unboxes the byte and invokes the
 * delegate with status 0, or logs and reports the node when the reply has another type. A
 * destroyed proxy drops both outgoing calls and incoming replies.
 */
#pragma warning disable 109
namespace ZENRAVIA.Server.Location {
    using System;
    using System.Collections.Generic;

    public sealed class RIChatService : Network.Core.RClasses.REntityBase { // Interface='IChatService'
        // Requires: Protocol.Chat.Public
        
        public const string MD5="b69111bc78b827c37ed8dc5dbb291eb5";
        public const int _typeId=-1949628711;

        public RIChatService(Network.Core.NetworkBase network, int[] pars) : base(network, pars) {
        }
        
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(RIChatService));
        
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
        
        ~RIChatService() {
            _destroy();
        }
        
        private bool _applyChanges(Network.Core.NetworkBase network, byte[] data) {
            bool result = true;
            return result;
        }

        /// <summary>
        /// Reused across commits: created once, cleared on later calls, then its bytes go out under
        /// method 225.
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
        
        public delegate void requestChatWithPlayerCallbackFunc(
            byte result,
            int status
        );

        public void requestChatWithPlayer(
            int clientId, requestChatWithPlayerCallbackFunc callback
        ) {
            if (isDestroyed) {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> props = new Dictionary<byte, object>(2);
            // The client id goes under key 1. Key 0 is not used for this request.
            props.Add(1, clientId);
            // Id 0 pairs with case 0 in processResponse, which casts callback to
            // requestChatWithPlayerCallbackFunc. A different id would break that cast.
            rCallWithRet(0, props, this, callback);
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
            if (isDestroyed) {
                if (_log.IsDebugEnabled) {
                    _log.Debug("Object '" + ToString() + "' has been destroyed already");
                }
                return;
            }
            switch (methodId) {
            case 0: {
            	// The stored callback must be non-null, because its Target is read on the next
            	// line.
            	requestChatWithPlayerCallbackFunc callbackkk = (requestChatWithPlayerCallbackFunc)callback;
            	Network.Core.IMayCancelCallback icb = callbackkk.Target as Network.Core.IMayCancelCallback;
                // When the delegate's target implements IMayCancelCallback and reports
                // cancellation, the reply is discarded without being read or checked.
                if (icb != null && icb.isCancelCallback) {
                    if (_log.IsDebugEnabled) {
                        _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", callbackkk.Target, callbackkk.Method, methodId, Network.Core.RClasses.ObjToLogText.Get(retValue));
                    }
                    break;
                }
                bool okkk = true;
                byte result = 0;
    	        // The boxed value must be exactly a byte. For example, a boxed int 1 fails the is
    	        // byte test, leaves result at 0 and sets okkk false, so the callback is not
    	        // called.
    	        if ((retValue != null) && (retValue is byte)) {
                    result = (byte)retValue;
                } else {
                    okkk = false;
                }
                if (okkk) {
                    if (_log.IsDebugEnabled) {
                        _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackkk.GetType().FullName, result);
                    }
                    // Status is always 0 on this path.
                    callbackkk(result, 0);
                }
                // On a type mismatch the callback is skipped, an error is logged and the node is
                // passed to onBadRCallProcessResponse.
                if (!okkk) {
                    _log.ErrorA("Calling IChatService.requestChatWithPlayer. Unexpected type of data in processResponce");
                    network.onBadRCallProcessResponse(responsedNode);
                }
                }
                break;
            default:
                // Any id other than 0 is treated as a bad response from the node.
                _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                network.onBadRCallProcessResponse(responsedNode);
                    break;
            }
        }
        
        /// <summary>
        /// Builds a proxy from the network and parameter array, typed as REntityBase.
        /// </summary>
        public static Network.Core.RClasses.REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars) {
            RIChatService result = new RIChatService(network, pars);
            return result;
        }
    }
}
