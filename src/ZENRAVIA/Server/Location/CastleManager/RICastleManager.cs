/*
 * Acts as a client-side proxy for a remote castle manager. Ten request methods each send one call
 * through rCallWithRet under ids 0 to 9, with their arguments in a dictionary keyed from 1 upward.
 * Replies come back through processResponse, which has one case per id. Each case casts the stored
 * callback to that method's delegate type, lets a cancelling target skip it, turns the byte[]
 * reply into the matching SharedTypes result with StructDeserializer, and then either invokes the
 * delegate with status 0 or reports a bad response. commit, _commitChanges and _applyChanges use
 * rCall with ids 225 and 226 and expect no reply.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Network.Core;
using Network.Core.RClasses;
using Network.Core.BinSaver;

namespace ZENRAVIA.Server.Location.CastleManager {
    /// <summary>
    /// A call id used in a request method and the case number in processResponse form a pair.
    /// Changing one without the other leads to a failed delegate cast or to the default branch.
    /// </summary>
    public sealed class RICastleManager : REntityBase {


        /// <summary>
        /// -1624268208
        /// </summary>
        public const int _typeId = -1624268208;

        /// <summary>
        /// 964b55278a31e28fa247048ec3babceb
        /// </summary>
        public const string MD5 = "964b55278a31e28fa247048ec3babceb";

        /// <summary>
        /// Created on the first commit and reused after that, so each instance holds at most one
        /// writer.
        /// </summary>
        private ManagedWriter _tinyWriter;
        private static readonly Logger _log = Logger.get(typeof(RICastleManager));

        /// <summary>
        /// Returns the class constant MD5 through the base class's overridable property.
        /// </summary>
        public override string md5 {
            get {
                return MD5;
            }
        }
        /// <summary>
        /// Returns the class constant _typeId through the base class's overridable property.
        /// </summary>
        public override int typeId {
            get {
                return _typeId;
            }
        }

        public RICastleManager(NetworkBase network,int[] pars)
            :base(network,pars) {
        }

        /// <summary>
        /// The finalizer hands cleanup to the base class's _destroy when the garbage collector
        /// reclaims the proxy.
        /// </summary>
        ~RICastleManager() {
            _destroy();
        }
        private bool _applyChanges(NetworkBase network, byte[] data) {
            bool __result = true;

            return __result;
        }
        /// <summary>
        /// The first call creates the writer and later calls clear it. Its byte data then goes to
        /// _commitChanges, which repeats the destroyed check.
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
        /// Reply delegate for onSetCastleName, filled by case 0 with a deserialized
        /// CastleOperationResult and status 0.
        /// </summary>
        public delegate void onSetCastleNameCallbackFunc(SharedTypes.CastleOperationResult result, int status);
        public void onSetCastleName(string newName, onSetCastleNameCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // newName goes under key 1. For "Keep" the dictionary holds {1: "Keep"} and is sent
            // with id 0.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(2);
            __pars.Add(1, newName);

            rCallWithRet(0, __pars, this, callback);

        }
        /// <summary>
        /// Reply delegate for onClearLogMessages, filled by case 1 with a CastleLogOperationResult.
        /// </summary>
        public delegate void onClearLogMessagesCallbackFunc(SharedTypes.CastleLogOperationResult result, int status);
        public void onClearLogMessages(int lastClientLogId, bool clearAll, onClearLogMessagesCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // Keys follow argument order. lastClientLogId 42 with clearAll true gives {1: 42, 2:
            // true}, sent with id 1.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(3);
            __pars.Add(1, lastClientLogId);
            __pars.Add(2, clearAll);

            rCallWithRet(1, __pars, this, callback);

        }
        /// <summary>
        /// Reply delegate for onUpgradeStructure; case 2 fills it with a StructureOperationResult.
        /// </summary>
        public delegate void onUpgradeStructureCallbackFunc(SharedTypes.StructureOperationResult result, int status);
        public void onUpgradeStructure(int structUid, onUpgradeStructureCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // structUid goes under key 1 and is sent with id 2; the capacity of 2 is only an
            // initial size.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(2);
            __pars.Add(1, structUid);

            rCallWithRet(2, __pars, this, callback);

        }
        /// <summary>
        /// Reply delegate for onUpgradeCastle; case 3 fills it with a CastleOperationResult, the
        /// same type that onSetCastleName receives.
        /// </summary>
        public delegate void onUpgradeCastleCallbackFunc(SharedTypes.CastleOperationResult result, int status);
        public void onUpgradeCastle(onUpgradeCastleCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // Takes no arguments, so the shared empty dictionary is passed instead of a new one.
            rCallWithRet(3, RMethodParams.DictionaryEmpty, this, callback);

        }
        /// <summary>
        /// Reply delegate for onStartLogCounterAttack; case 4 fills it with a
        /// CastleLogCounterattackResult.
        /// </summary>
        public delegate void onStartLogCounterAttackCallbackFunc(SharedTypes.CastleLogCounterattackResult result, int status);
        public void onStartLogCounterAttack(int logId, onStartLogCounterAttackCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // logId goes under key 1 and is sent with id 4.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(2);
            __pars.Add(1, logId);

            rCallWithRet(4, __pars, this, callback);

        }
        /// <summary>
        /// Reply delegate for onBuildStructure; case 5 fills it with a StructureOperationResult.
        /// </summary>
        public delegate void onBuildStructureCallbackFunc(SharedTypes.StructureOperationResult result, int status);
        public void onBuildStructure(int structUid, onBuildStructureCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // Apart from the call id, this is the same request as onUpgradeStructure: {1:
            // structUid} sent with id 5.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(2);
            __pars.Add(1, structUid);

            rCallWithRet(5, __pars, this, callback);

        }
        /// <summary>
        /// Reply delegate for onGetBoosterCooldownContext; case 6 fills it with a
        /// BoosterContextResult.
        /// </summary>
        public delegate void onGetBoosterCooldownContextCallbackFunc(SharedTypes.BoosterContextResult result, int status);
        public void onGetBoosterCooldownContext(int operationId, int structUid, onGetBoosterCooldownContextCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // operationId 3 with structUid 17 gives {1: 3, 2: 17}, sent with id 6.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(3);
            __pars.Add(1, operationId);
            __pars.Add(2, structUid);

            rCallWithRet(6, __pars, this, callback);

        }
        /// <summary>
        /// Reply delegate for onStartProduction; case 7 fills it with a StructureOperationResult.
        /// </summary>
        public delegate void onStartProductionCallbackFunc(SharedTypes.StructureOperationResult result, int status);
        public void onStartProduction(int structUid, int activeSlotId, onStartProductionCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // structUid goes under key 1 and activeSlotId under key 2, both sent with id 7.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(3);
            __pars.Add(1, structUid);
            __pars.Add(2, activeSlotId);

            rCallWithRet(7, __pars, this, callback);

        }
        /// <summary>
        /// Reply delegate for onUnlockStructure; case 8 fills it with a StructureOperationResult.
        /// </summary>
        public delegate void onUnlockStructureCallbackFunc(SharedTypes.StructureOperationResult result, int status);
        public void onUnlockStructure(int structUid, onUnlockStructureCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // structUid goes under key 1 and is sent with id 8.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(2);
            __pars.Add(1, structUid);

            rCallWithRet(8, __pars, this, callback);

        }
        /// <summary>
        /// Reply delegate for onCollectResources; case 9 fills it with a StructureOperationResult.
        /// </summary>
        public delegate void onCollectResourcesCallbackFunc(SharedTypes.StructureOperationResult result, int status);
        public void onCollectResources(int structUid, onCollectResourcesCallbackFunc callback) {

            if(isDestroyed) {
                _log.ErrorA("Object '"+ToString()+"' has been destroyed already");
                return;
            }

            // structUid goes under key 1 and is sent with id 9, the last id that processResponse
            // handles.
            Dictionary<byte, object> __pars = new Dictionary<byte, object>(2);
            __pars.Add(1, structUid);

            rCallWithRet(9, __pars, this, callback);

        }

        /// <summary>
        /// Same shape as _commitChanges, but the data travels under key 0 with method id 226 and no
        /// callback.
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
        /// <summary>
        /// Sends the commit bytes under key 0 with method id 225. No reply case exists for it, so
        /// nothing is delivered back.
        /// </summary>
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
        /// All ten cases follow one pattern: cast the callback, honour cancellation, check and
        /// deserialize the reply, then either invoke the delegate or report a bad response.
        /// </summary>
        public override void processResponse(Node responsedNode, short methodId, object retValue, object callback) {
            // A destroyed proxy drops the reply with only a debug message. It neither invokes the
            // callback nor reports a bad response.
            if(isDestroyed) {
                if(_log.IsDebugEnabled) {
                   _log.Debug("Object '"+ToString()+"' has been destroyed already");
                }
                return;
            }
            switch(methodId) {
                case 0 : {
                        // The cast relies on onSetCastleName having passed an
                        // onSetCastleNameCallbackFunc with id 0. Any other delegate type here
                        // throws an InvalidCastException.
                        var __callback = (onSetCastleNameCallbackFunc) callback;

                        // If the delegate's target implements IMayCancelCallback and its
                        // isCancelCallback is true, the reply is skipped. break leaves the switch
                        // with no error report.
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
                        SharedTypes.CastleOperationResult __data = null;
                        // The reply must be a byte[]; null or any other type goes straight to the
                        // error path without calling StructDeserializer.
                        if(retValue != null && retValue is byte[]) {
                            // fromArray reports success through the out flag, so a byte array that
                            // fails to deserialize also ends up on the error path.
                            __data = StructDeserializer.fromArray<SharedTypes.CastleOperationResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        // On success the delegate receives the result and a status that is always
                        // 0 on this path.
                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        // A bad reply is logged and reported through onBadRCallProcessResponse,
                        // and the caller's delegate is not invoked.
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onSetCastleName. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 1 : {
                        // Case 1 has the same flow as case 0, but it casts to
                        // onClearLogMessagesCallbackFunc and deserializes a
                        // CastleLogOperationResult.
                        var __callback = (onClearLogMessagesCallbackFunc) callback;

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
                        SharedTypes.CastleLogOperationResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.CastleLogOperationResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onClearLogMessages. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 2 : {
                        // Case 2 serves onUpgradeStructure and deserializes a
                        // StructureOperationResult; cases 5, 7, 8 and 9 use that same result type.
                        var __callback = (onUpgradeStructureCallbackFunc) callback;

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
                        SharedTypes.StructureOperationResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.StructureOperationResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onUpgradeStructure. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 3 : {
                        // Case 3 serves onUpgradeCastle and reuses the CastleOperationResult type
                        // from case 0.
                        var __callback = (onUpgradeCastleCallbackFunc) callback;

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
                        SharedTypes.CastleOperationResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.CastleOperationResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onUpgradeCastle. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 4 : {
                        // Case 4 serves onStartLogCounterAttack and deserializes a
                        // CastleLogCounterattackResult.
                        var __callback = (onStartLogCounterAttackCallbackFunc) callback;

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
                        SharedTypes.CastleLogCounterattackResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.CastleLogCounterattackResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onStartLogCounterAttack. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 5 : {
                        // Case 5 serves onBuildStructure. The payload type matches case 2, so only
                        // the id tells the two replies apart.
                        var __callback = (onBuildStructureCallbackFunc) callback;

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
                        SharedTypes.StructureOperationResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.StructureOperationResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onBuildStructure. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 6 : {
                        // Case 6 serves onGetBoosterCooldownContext and deserializes a
                        // BoosterContextResult.
                        var __callback = (onGetBoosterCooldownContextCallbackFunc) callback;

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
                        SharedTypes.BoosterContextResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.BoosterContextResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onGetBoosterCooldownContext. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 7 : {
                        // Case 7 serves onStartProduction and casts to
                        // onStartProductionCallbackFunc.
                        var __callback = (onStartProductionCallbackFunc) callback;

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
                        SharedTypes.StructureOperationResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.StructureOperationResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onStartProduction. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 8 : {
                        // Case 8 serves onUnlockStructure and casts to
                        // onUnlockStructureCallbackFunc.
                        var __callback = (onUnlockStructureCallbackFunc) callback;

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
                        SharedTypes.StructureOperationResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.StructureOperationResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onUnlockStructure. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                case 9 : {
                        // Case 9 serves onCollectResources and casts to
                        // onCollectResourcesCallbackFunc.
                        var __callback = (onCollectResourcesCallbackFunc) callback;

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
                        SharedTypes.StructureOperationResult __data = null;
                        if(retValue != null && retValue is byte[]) {
                            __data = StructDeserializer.fromArray<SharedTypes.StructureOperationResult>(network, (byte[]) retValue, out __dataStatusOk);
                        } else {
                            __dataStatusOk = false;
                        }

                        if(__dataStatusOk) {
                            if(_log.IsDebugEnabled) {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'",__callback.GetType().FullName, __data);
                            }
                            __callback(__data, 0);
                        }
                        
                        if(!__dataStatusOk) {
                            _log.ErrorA("Calling ICastleManager.onCollectResources. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode);
                            return;
                        }
                        break;
                }
                // Any id outside 0 to 9 is logged and reported as a bad response without touching
                // the callback.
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
            RICastleManager __result = new RICastleManager(network, pars);

            return __result;
        }

    } // end of class RICastleManager
} // end of namespace KBA.Server.Location.CastleManager
