/*
 * Acts as a client-side proxy for a remote chat room object. Each request method checks
 * isDestroyed, packs its arguments into a byte-keyed dictionary and hands them to the base class's
 * rCall or rCallWithRet under a fixed method id. A call that expects a reply gets its answer
 * through processResponse, which switches on the same id, checks the type of the returned value
 * and invokes the caller's delegate. Once the object is destroyed, the request methods and
 * processResponse log and return without sending or invoking anything.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Network.Core;
using Network.Core.RClasses;
using Network.Core.BinSaver;

namespace ZENRAVIA.Server.ChatServer {
    public sealed class RIChatRoomForClient : REntityBase {


        /// <summary>
        /// 329653256
        /// </summary>
        public const int _typeId = 329653256;

        /// <summary>
        /// 514362731ab873afec3871a67738dde8
        /// </summary>
        public const string MD5 = "514362731ab873afec3871a67738dde8";

        /// <summary>
        /// Created on the first commit and reused after that, so each instance holds at most one
        /// writer.
        /// </summary>
        private ManagedWriter _tinyWriter;
        private static readonly Logger _log = Logger.get(typeof(RIChatRoomForClient));

        /// <summary>
        /// Exposes the MD5 constant through the base class's overridable property.
        /// </summary>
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

        public RIChatRoomForClient(NetworkBase network,int[] pars)
            :base(network,pars) {
        }

        /// <summary>
        /// The finalizer hands cleanup to the base class's _destroy when the garbage collector
        /// reclaims the proxy.
        /// </summary>
        ~RIChatRoomForClient() {
            _destroy();
        }
        private bool _applyChanges(NetworkBase network, byte[] data) {
            bool __result = true;

            return __result;
        }
        /// <summary>
        /// The first call creates the writer and later calls clear it. Its byte data then goes to
        /// _commitChanges, which repeats the destroyed check before sending.
        /// </summary>
        public void commit() {
            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            if(_tinyWriter == null) {
                _tinyWriter = new ManagedWriter();
            } else {
                _tinyWriter.Clear();
            }

            _commitChanges(_tinyWriter.GetByteData());

        }
        /// <summary>
        /// Reply delegate for removeMe: result receives the int taken from the reply, and
        /// processResponse always passes 0 as status.
        /// </summary>
        public delegate void removeMeCallbackFunc(System.Int32 result, int status);
        public void removeMe(removeMeCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // Method id 0 must match case 0 in processResponse, which casts the stored callback
            // back to removeMeCallbackFunc; a different delegate type there would throw an
            // InvalidCastException.
            rCallWithRet(0, RMethodParams.DictionaryEmpty, this, callback);

        }
        public void sendMessage(string msg) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // Argument keys start at 1, so msg goes under key 1; the capacity of 2 is only an
            // initial size.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(2);
            __pars.Add(1, msg);

            // No callback is passed for method id 1, and processResponse has no case 1, so a reply
            // carrying that id would fall into the default branch.
            rCall(1, __pars);

        }

        /// <summary>
        /// Same shape as _commitChanges, but the data travels under key 0 with method id 226.
        /// </summary>
        private void _applyChanges(byte[] data) {
            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            Dictionary<byte, object> __pars = new Dictionary<byte, object>(1);
            __pars.Add(0, data);

            rCall(226, __pars);

        }
        private void _commitChanges(byte[] data) {
            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            Dictionary<byte, object> __pars = new Dictionary<byte, object>(1);
            __pars.Add(0, data);

            rCall(225, __pars);

        }

        /// <summary>
        /// Handles replies only for ids that have a case below. A destroyed object drops the reply
        /// with a debug-level message and does not report it to the network as bad.
        /// </summary>
        public override void processResponse(Node responsedNode, short methodId, object retValue, object callback) {
            if(isDestroyed) {
                if(_log.IsDebugEnabled) {
                   _log.Debug("Object '"+ToString()+"' has been destroyed already");
                }
                return;
            }
            switch(methodId) {
                case 0 : {
                        var __callback = (removeMeCallbackFunc) callback;

                        // If the delegate's target implements IMayCancelCallback and asks to
                        // cancel, the reply is skipped silently; break leaves the switch with no
                        // error report.
                        var __cancellable = __callback.Target as IMayCancelCallback;
                        if(__cancellable != null && __cancellable.isCancelCallback) {
                            if(_log.IsDebugEnabled) {
                               _log.Debug(
                                   "Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", 
                                   __callback.Target,
                                   __callback.Method,
                                   methodId,
                                   ObjToLogText.Get(retValue));
                            }
                            break;
                        }

                        bool __dataStatusOk = true;
                        System.Int32 __data = 0;
                        // Only a boxed int is accepted: a retValue of 5 calls the delegate with
                        // (5, 0), while null, a long 5L or any other type takes the error path.
                        if(retValue != null && retValue is int) {
                            __data = (int) retValue;
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        // A bad reply is logged and reported to the network through
                        // onBadRCallProcessResponse, and the caller's delegate is never invoked.
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling IChatRoomForClient.removeMe. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                // Ids with no case, such as 1 from sendMessage, are treated as bad responses.
                default : {
                    _log.ErrorA("Bad methodId={0} in processResponce",methodId);
                    network.onBadRCallProcessResponse(responsedNode);
                    break;
                }
            }
        }

        /// <summary>
        /// Has the shape of a factory taking the network and pars, and only constructs a new proxy
        /// from them.
        /// </summary>
        public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars) {
            RIChatRoomForClient __result = new RIChatRoomForClient(network, pars);

            return __result;
        }

    } // end of class RIChatRoomForClient
} // end of namespace KBA.Server.ChatServer
