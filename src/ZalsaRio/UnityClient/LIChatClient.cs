/*
 * Routes calls that arrive from the network, each a method id plus a dictionary of parameters
 * keyed 0, 1, 2 and so on, to a local IChatClient implementation. The call method picks a case by
 * callCtx.methodId, checks the parameter count, reads each parameter under its byte key with an
 * exact runtime type check, and only then invokes the matching IChatClient method. Any mismatch
 * skips the invocation, logs an error and reports the call to network.onBadLCall. The target
 * object comes from the constructor or from setLocalObject and must be set before call reaches a
 * method case. Method ids 225 and 226 carry a serialized change set that goes through
 * _applyChanges and then _commitChanges.
 */
using System;
using System.Collections.Generic;

using Network.Core;
using Network.Core.RClasses;
using Network.Types;

using ZENRAVIA.Server;
using ZENRAVIA.Server.ChatServer;
using SharedTypes;

namespace ZalsaRio.UnityClient
{
    /// <summary>
    /// Entity wrapper around an IChatClient; the base class supplies the typeId, id, localObjType
    /// and setLocalObject contract, and call does the decoding and dispatch.
    /// </summary>
    public sealed class LIChatClient : LEntityBase
    {
        /// <summary>
        /// Type identifier that the typeId property returns, so every instance reports the same
        /// value.
        /// </summary>
        public const int _typeId = 569965892;
        /// <summary>
        /// Target of every dispatched method; the method cases call it without a null check, so it
        /// has to be assigned before the first dispatch.
        /// </summary>
        private IChatClient _localObject;
        /// <summary>
        /// Starts out as EntityId.invalidId and changes only through the id setter.
        /// </summary>
        private EntityId _id = EntityId.invalidId;
        /// <summary>
        /// Fixed to IChatClient, the same interface that setLocalObject casts to, so the reported
        /// type and the accepted objects agree.
        /// </summary>
        private readonly Type _localObjType = typeof(IChatClient);
        /// <summary>
        /// Static, so one logger is shared by all instances; call and setLocalObject write their
        /// errors to it.
        /// </summary>
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LIChatClient));

        /// <summary>
        /// Leaves _localObject null; setLocalObject has to supply the target before any call is
        /// dispatched.
        /// </summary>
        public LIChatClient()
        {
        }

        /// <summary>
        /// Stores the given implementation as is; a null argument gives the same state as the
        /// parameterless constructor.
        /// </summary>
        public LIChatClient(IChatClient obj)
        {
            _localObject = obj;
        }

        /// <summary>
        /// Returns the class constant rather than a per-instance value.
        /// </summary>
        public override int typeId
        {
            get
            {
                return _typeId;
            }
        }
      
        public IChatClient localObject
        {
            get
            {
                return _localObject;
            }
        }
      
        /// <summary>
        /// The setter stores any value without checking it, including invalidId.
        /// </summary>
        public override EntityId id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
      
        /// <summary>
        /// Returns the IChatClient type held in _localObjType.
        /// </summary>
        public override Type localObjType
        {
            get
            {
                return _localObjType;
            }
        }
      
        /// <summary>
        /// Uses an as cast, so an object that does not implement IChatClient leaves _localObject
        /// null instead of throwing; the error log shows the rejected object, or "null" when none
        /// was passed.
        /// </summary>
        public override void setLocalObject(System.Object obj)
        {
            _localObject = obj as IChatClient;
            if (_localObject == null)
                _log.ErrorA("Bad localObject for L-object {0}", obj ?? "null");
        }

        /// <summary>
        /// The returned flag decides whether the change-set cases go on to _commitChanges, and a
        /// false result is reported as a bad call; as written it returns true without reading
        /// network or data.
        /// </summary>
        private bool _applyChanges(NetworkBase network, byte[] data)
        {
            bool success = true;
            return success;
        }

        /// <summary>
        /// Every path returns null, because each method case marks the call as having no return
        /// value. Failures are not thrown: they go to the log and to network.onBadLCall, with the
        /// response node id and the client id of the node, or -1 when there is no node.
        /// </summary>
        public override System.Object call(
              NetworkBase network
            , Dictionary<byte, object> data
            , ref CallCtx callCtx
        )
        {
            switch (callCtx.methodId)
            {
                case 0: //setChatRoom
                    {
                        // The no-return mark is set before validation, so rejected calls are
                        // flagged the same way as successful ones.
                        callCtx.setNoReturn();
                        const int parameterCount = 3;
                        // The count has to match exactly: a dictionary with keys 0, 1, 2 and an
                        // extra key 3 has four entries and is rejected here, before any key is
                        // read.
                        if (data.Count != parameterCount)
                        {
                            _log.ErrorA("Calling LIChatClient.setChatRoom. Incoming params count {0} not corresponds to expect count {1}", data.Count, parameterCount);
                            // getNode may give null; -1 then stands in as the client id passed to
                            // onBadLCall.
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }

                        bool castSuccess = true;
                        byte param_roomType = (byte)0;
                        object param_roomType_bytes;
                        // The value is a boxed object, and is byte only matches a boxed byte; a
                        // boxed int holding 3 fails the check and the call is rejected.
                        if (data.TryGetValue((byte)0, out param_roomType_bytes) && param_roomType_bytes != null && param_roomType_bytes is byte)
                        {
                            param_roomType = (byte) param_roomType_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            // Jumps straight to end, so the rest of the parameters are not read
                            // and setChatRoom is not invoked; castSuccess is false there and sends
                            // the call to the error branch.
                            goto end;
                        }

                        long param_channelId = (long)0;
                        object param_channelId_bytes;
                        if (data.TryGetValue((byte)1, out param_channelId_bytes) && param_channelId_bytes != null && param_channelId_bytes is long)
                        {
                            param_channelId = (long) param_channelId_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        RIChatRoomForClient param_chatRoom = null;
                        object param_chatRoom_bytes;
                        // Any non-null value passes this check; turning it into an entity is left
                        // to network.createREntity. Its result is cast directly, so a different
                        // returned type throws InvalidCastException instead of clearing
                        // castSuccess.
                        if (data.TryGetValue((byte)2, out param_chatRoom_bytes) && param_chatRoom_bytes != null && param_chatRoom_bytes is object)
                        {
                            param_chatRoom = (RIChatRoomForClient)network.createREntity(param_chatRoom_bytes);
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        // The guard stops the three arguments from being formatted when debug
                        // logging is off.
                        if (_log.IsDebugEnabled)
                            _log.Debug("LCall: LIChatClient.setChatRoom({0}, {1}, {2})", param_roomType, param_channelId, param_chatRoom);
                        // Reached only when all three parameters were found with the expected
                        // types, and the count check has ruled out any extra entries.
                        _localObject.setChatRoom(param_roomType, param_channelId, param_chatRoom);
// Reached both by falling through after a successful invocation, with castSuccess still true so
// the method returns null, and from every goto after a failed parameter read.
end:;
                        if (!castSuccess)
                        {
                            _log.ErrorA("Calling LIChatClient.setChatRoom. Unexpected type of data in Dictionary<byte, object>");
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }
                        return null;
                    }
                // Expects a bool under key 0 and strings under keys 1 to 3. The null check comes
                // before the type check, so a null nickname, message or system type rejects the
                // whole call.
                case 1: //onMegaphoneMsg
                    {
                        callCtx.setNoReturn();
                        const int parameterCount = 4;
                        if (data.Count != parameterCount)
                        {
                            _log.ErrorA("Calling LIChatClient.onMegaphoneMsg. Incoming params count {0} not corresponds to expect count {1}", data.Count, parameterCount);
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }

                        bool castSuccess = true;
                        bool param_isNotification = false;
                        object param_isNotification_bytes;
                        if (data.TryGetValue((byte)0, out param_isNotification_bytes) && param_isNotification_bytes != null && param_isNotification_bytes is bool)
                        {
                            param_isNotification = (bool) param_isNotification_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        string param_userNickName = null;
                        object param_userNickName_bytes;
                        // An empty string passes here, because only null and non-string values are
                        // rejected.
                        if (data.TryGetValue((byte)1, out param_userNickName_bytes) && param_userNickName_bytes != null && param_userNickName_bytes is string)
                        {
                            param_userNickName = (string) param_userNickName_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        string param_message = null;
                        object param_message_bytes;
                        if (data.TryGetValue((byte)2, out param_message_bytes) && param_message_bytes != null && param_message_bytes is string)
                        {
                            param_message = (string) param_message_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        string param_systemType = null;
                        object param_systemType_bytes;
                        if (data.TryGetValue((byte)3, out param_systemType_bytes) && param_systemType_bytes != null && param_systemType_bytes is string)
                        {
                            param_systemType = (string) param_systemType_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        if (_log.IsDebugEnabled)
                            _log.Debug("LCall: LIChatClient.onMegaphoneMsg({0}, {1}, {2}, {3})", param_isNotification, param_userNickName, param_message, param_systemType);
                        // Invoked only after all four values are read, and in key order.
                        _localObject.onMegaphoneMsg(param_isNotification, param_userNickName, param_message, param_systemType);
end:;
                        if (!castSuccess)
                        {
                            _log.ErrorA("Calling LIChatClient.onMegaphoneMsg. Unexpected type of data in Dictionary<byte, object>");
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }
                        return null;
                    }
                // Same room type and channel id layout as setChatRoom, but the third parameter is
                // a raw byte array that is passed on without being decoded here.
                case 2: //onChatMsg
                    {
                        callCtx.setNoReturn();
                        const int parameterCount = 3;
                        if (data.Count != parameterCount)
                        {
                            _log.ErrorA("Calling LIChatClient.onChatMsg. Incoming params count {0} not corresponds to expect count {1}", data.Count, parameterCount);
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }

                        bool castSuccess = true;
                        byte param_roomType = (byte)0;
                        object param_roomType_bytes;
                        if (data.TryGetValue((byte)0, out param_roomType_bytes) && param_roomType_bytes != null && param_roomType_bytes is byte)
                        {
                            param_roomType = (byte) param_roomType_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        long param_channelId = (long)0;
                        object param_channelId_bytes;
                        if (data.TryGetValue((byte)1, out param_channelId_bytes) && param_channelId_bytes != null && param_channelId_bytes is long)
                        {
                            param_channelId = (long) param_channelId_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        byte[] param_message = null;
                        object param_message_bytes;
                        // Only null and non-array values fail, so a zero-length array reaches
                        // onChatMsg.
                        if (data.TryGetValue((byte)2, out param_message_bytes) && param_message_bytes != null && param_message_bytes is byte[])
                        {
                            param_message = (byte[])param_message_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        if (_log.IsDebugEnabled)
                            _log.Debug("LCall: LIChatClient.onChatMsg({0}, {1}, {2})", param_roomType, param_channelId, param_message);
                        // The array object from the dictionary is handed on itself, not a copy, so
                        // changes the callee makes to it are visible in the incoming data.
                        _localObject.onChatMsg(param_roomType, param_channelId, param_message);
end:;
                        if (!castSuccess)
                        {
                            _log.ErrorA("Calling LIChatClient.onChatMsg. Unexpected type of data in Dictionary<byte, object>");
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }
                        return null;
                    }
                // Takes one parameter, a byte array that StructDeserializer.fromArray turns into a
                // MegaphoneEvent.
                case 3: //onMegaphoneEvent
                    {
                        callCtx.setNoReturn();
                        const int parameterCount = 1;
                        if (data.Count != parameterCount)
                        {
                            _log.ErrorA("Calling LIChatClient.onMegaphoneEvent. Incoming params count {0} not corresponds to expect count {1}", data.Count, parameterCount);
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }

                        bool castSuccess = true;
                        MegaphoneEvent param_msg = null;
                        object param_msg_bytes;
                        if (data.TryGetValue((byte)0, out param_msg_bytes) && param_msg_bytes != null && param_msg_bytes is byte[])
                        {
                            // The deserializer's out flag overwrites castSuccess, so a failure
                            // reported by fromArray takes the same error path as a wrong value
                            // type.
                            param_msg = StructDeserializer.fromArray<SharedTypes.MegaphoneEvent>(network, (byte[])param_msg_bytes, out castSuccess);
                            // Skips onMegaphoneEvent when deserialization failed, so the local
                            // object never gets the result of a failed decode.
                            if (!castSuccess)
                                goto end;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        if (_log.IsDebugEnabled)
                            _log.Debug("LCall: LIChatClient.onMegaphoneEvent({0})", param_msg);
                        _localObject.onMegaphoneEvent(param_msg);
end:;
                        if (!castSuccess)
                        {
                            _log.ErrorA("Calling LIChatClient.onMegaphoneEvent. Unexpected type of data in Dictionary<byte, object>");
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }
                        return null;
                    }
                case 4: //setPrivateChatRoomParams
                    {
                        callCtx.setNoReturn();
                        const int parameterCount = 1;
                        if (data.Count != parameterCount)
                        {
                            _log.ErrorA("Calling LIChatClient.setPrivateChatRoomParams. Incoming params count {0} not corresponds to expect count {1}", data.Count, parameterCount);
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }

                        bool castSuccess = true;
                        // Starts as a new instance, unlike the MegaphoneEvent parameter, which
                        // starts null; on success the deserialized value replaces it, and on
                        // failure the call is rejected before this value is used.
                        PrivateChatParams param_privateParams = new PrivateChatParams();
                        object param_privateParams_bytes;
                        if (data.TryGetValue((byte)0, out param_privateParams_bytes) && param_privateParams_bytes != null && param_privateParams_bytes is byte[])
                        {
                            // As with onMegaphoneEvent, the out flag from fromArray decides
                            // whether setPrivateChatRoomParams runs.
                            param_privateParams = StructDeserializer.fromArray<PrivateChatParams>(network, (byte[])param_privateParams_bytes, out castSuccess);
                            if (!castSuccess)
                                goto end;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        if (_log.IsDebugEnabled)
                            _log.Debug("LCall: LIChatClient.setPrivateChatRoomParams({0})", param_privateParams);
                        _localObject.setPrivateChatRoomParams(param_privateParams);
end:;
                        if (!castSuccess)
                        {
                            _log.ErrorA("Calling LIChatClient.setPrivateChatRoomParams. Unexpected type of data in Dictionary<byte, object>");
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }
                        return null;
                    }
                // The single parameter is a serialized change set. It goes to _applyChanges first,
                // and _commitChanges runs only if that returns true.
                case 226: //_applyChanges
                    {
                        callCtx.setNoReturn();
                        const int parameterCount = 1;
                        if (data.Count != parameterCount)
                        {
                            _log.ErrorA("Calling LIChatClient._applyChanges. Incoming params count {0} not corresponds to expect count {1}", data.Count, parameterCount);
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }

                        bool castSuccess = true;
                        // Named after the payload rather than a method parameter, because this
                        // case feeds the private _applyChanges instead of an IChatClient method.
                        byte[] data_serialized = null;
                        object data_serialized_bytes;
                        if (data.TryGetValue((byte)0, out data_serialized_bytes) && data_serialized_bytes != null && data_serialized_bytes is byte[])
                        {
                            data_serialized = (byte[])data_serialized_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        if (_log.IsDebugEnabled)
                            _log.Debug("LCall: LIChatClient._applyChanges({0})", data_serialized);
                        // castSuccess is reused for the apply result, so a false return produces
                        // the same "Unexpected type of data" log and bad-call report as a missing
                        // or wrongly typed parameter.
                        castSuccess = _applyChanges(network, data_serialized);
                        if (castSuccess)
                        {
                            // Runs after a successful apply, with the same byte array.
                            _commitChanges(data_serialized);
                        }
end:;
                        if (!castSuccess)
                        {
                            _log.ErrorA("Calling LIChatClient._applyChanges. Unexpected type of data in Dictionary<byte, object>");
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }
                        return null;
                    }
                // Takes the same steps as the 226 case, apply and then commit only on success;
                // only the log text names _commitChanges.
                case 225: //_commitChanges
                    {
                        callCtx.setNoReturn();
                        const int parameterCount = 1;
                        if (data.Count != parameterCount)
                        {
                            _log.ErrorA("Calling LIChatClient._commitChanges. Incoming params count {0} not corresponds to expect count {1}", data.Count, parameterCount);
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }

                        bool castSuccess = true;
                        byte[] data_serialized = null;
                        object data_serialized_bytes;
                        if (data.TryGetValue((byte)0, out data_serialized_bytes) && data_serialized_bytes != null && data_serialized_bytes is byte[])
                        {
                            data_serialized = (byte[])data_serialized_bytes;
                        }
                        else
                        {
                            castSuccess = false;
                            goto end;
                        }

                        if (_log.IsDebugEnabled)
                            _log.Debug("LCall: LIChatClient._commitChanges({0})", data_serialized);
                        // The apply result again doubles as castSuccess, so a false return skips
                        // the commit and is reported as a bad call.
                        castSuccess = _applyChanges(network, data_serialized);
                        if (castSuccess)
                        {
                            _commitChanges(data_serialized);
                        }
end:;
                        if (!castSuccess)
                        {
                            _log.ErrorA("Calling LIChatClient._commitChanges. Unexpected type of data in Dictionary<byte, object>");
                            Node node = callCtx.getNode();
                            network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                            return null;
                        }
                        return null;
                    }
                // Any id with no case, for example 5 or 224, ends up here: it is logged and
                // reported to onBadLCall.
                default:
                    // The log does not name the method because the id matched none; the id itself
                    // is logged.
                    _log.ErrorA("Bad methodId={0} in L-class's 'call' method", callCtx.methodId);
                    {
                        Node node = callCtx.getNode();
                        network.onBadLCall(callCtx.responseNodeId, node != null ? node.clientId : -1);
                    }
                    // null is returned here as well. Unlike the method cases, this branch never
                    // calls setNoReturn, so the call context keeps whatever return state it
                    // arrived with.
                    return null;
            }
        }
    }
}
