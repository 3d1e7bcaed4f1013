/*
 * Turns chat operations into remote calls in the same shape as the battle proxy. Instance methods
 * check the destroyed flag, pack their arguments into a dictionary keyed by position and pass it
 * with a method id to rCall. Three operations also have static overloads that take a BatchSender
 * and pass the same dictionary and the same id to its sendData, with no instance involved. commit
 * forwards a reused ManagedWriter's bytes under id 225, and processResponse treats every response
 * as bad.
 */
using System;
using Common.Logger;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace ZalsaRio.UnityClient
{

    //-------------------------------------------------------------------------------------------------------------
    public sealed class RIChatClient : REntityBase
    {

        /// <summary>
        /// This logger is shared by all instances. The static BatchSender overloads never use it,
        /// because they have no destroyed state to check.
        /// </summary>
        static readonly Logger _log = Logger.get(typeof(RIChatClient));
        

        //-------------------------------------------------------------------------------------------------------------
        public override string md5 { get { return MD5; } }
        /// <summary>
        /// The md5 override returns this constant, and typeId returns _typeId just below. Both are
        /// consts, so they can be read without an instance.
        /// </summary>
        public const string MD5 = "b23132dfa28b01ee11576e4a2a15e97b";
        public override int typeId { get { return _typeId; } }
        public const int _typeId = 569965892;

        //-------------------------------------------------------------------------------------------------------------
        ManagedWriter _tinyWriter = null;

        //-------------------------------------------------------------------------------------------------------------
        public RIChatClient(NetworkBase network, int[] pars)
            : base(network, pars)
        {
        }

        //-------------------------------------------------------------------------------------------------------------
        ~RIChatClient() { _destroy(); }

        //--===========================================================================================

        bool _applyChanges(NetworkBase network, byte[] data)
        {
            bool result = true;            
            return result;
        }

        //-------------------------------------------------------------------------------------------------------------
        public void commit()
        {
            // Every instance method starts with this guard: after destruction the call is logged
            // as an error and dropped without reaching rCall.
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }

            // build binary
            if (_tinyWriter == null)
            {
                // The writer is created lazily on the first commit and then kept for reuse.
                _tinyWriter = new ManagedWriter();
            }
            else
            {
                // Later commits clear the existing writer rather than allocating a new one.
                _tinyWriter.Clear();
            }

            // now save to buffs
            _commitChanges(_tinyWriter.GetByteData());
        }
//-------------------------------------------------------------------------------------------------------------
        public void setChatRoom(byte type, long chatRoomId, ZENRAVIA.Server.ChatServer.RIChatRoomForClient chatRoom)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(3);
            // type is stored as a byte and chatRoomId as a long, both without conversion, at keys
            // 0 and 1.
            methodParamsA.Add((byte)0, type);
            methodParamsA.Add((byte)1, chatRoomId);
            // The chat room argument is an entity, not a struct, so it goes through RObjSerializer
            // instead of StructSerializer and is passed without ref.
            methodParamsA.Add((byte)2, RObjSerializer.toArray(chatRoom));
            rCall(0, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public static void onMegaphoneMsg(Network.Core.Batch.BatchSender bs, bool isGM, string nick, string chevron, string msg)
        {
            // The static overload builds exactly the same four entries as the instance version but
            // has no destroyed check, since there is no instance to be destroyed.
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(4);
            methodParamsA.Add((byte)0, isGM);
            methodParamsA.Add((byte)1, nick);
            methodParamsA.Add((byte)2, chevron);
            methodParamsA.Add((byte)3, msg);
            // This uses id 1, the same id as the instance onMegaphoneMsg, so both paths describe
            // the same operation. Only the sending route differs: sendData on the batch instead of
            // rCall.
            bs.sendData(1, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void onMegaphoneMsg(bool isGM, string nick, string chevron, string msg)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(4);
            methodParamsA.Add((byte)0, isGM);
            methodParamsA.Add((byte)1, nick);
            methodParamsA.Add((byte)2, chevron);
            methodParamsA.Add((byte)3, msg);
            rCall(1, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public static void onChatMsg(Network.Core.Batch.BatchSender bs, byte type, long chatId, byte[] msgData)
        {
            // The layout matches the instance onChatMsg: type at key 0, chatId at key 1, message
            // bytes at key 2.
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(3);
            methodParamsA.Add((byte)0, type);
            methodParamsA.Add((byte)1, chatId);
            // msgData is stored as the array reference itself, with no copy or serialization here.
            methodParamsA.Add((byte)2, msgData);
            bs.sendData(2, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void onChatMsg(byte type, long chatId, byte[] msgData)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(3);
            methodParamsA.Add((byte)0, type);
            methodParamsA.Add((byte)1, chatId);
            methodParamsA.Add((byte)2, msgData);
            // This uses id 2, matching the static BatchSender overload.
            rCall(2, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void onMegaphoneEvent(SharedTypes.MegaphoneEvent eventData)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The event struct is serialized under key 0. ref refers to this method's own
            // parameter, so the caller's variable is not reassigned.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref eventData));
            rCall(3, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public static void onMegaphoneEvent(Network.Core.Batch.BatchSender bs, SharedTypes.MegaphoneEvent eventData)
        {
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref eventData));
            // This sends with id 3, the same id the instance onMegaphoneEvent passes to rCall.
            bs.sendData(3, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void setPrivateChatRoomParams(PrivateChatParams par)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The private chat parameters are serialized as a struct under key 0 and sent as id 4,
            // the last ordinary chat method id.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref par));
            rCall(4, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        void _applyChanges(byte[] data)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            methodParamsA.Add((byte)0, data);
            rCall(226, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        void _commitChanges(byte[] data)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            methodParamsA.Add((byte)0, data);
            // The committed bytes from commit are stored unchanged under key 0 and sent with id
            // 225.
            rCall(225, methodParamsA);
        }
//--------------------------------------------------------------------------------
        public override void processResponse(Node responsedNode, short methodId, object retValue, object callback)
        {
            // Responses to a destroyed entity are dropped, and they are logged only when debug
            // logging is enabled.
            if (isDestroyed)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Object '" + ToString() + "' has been destroyed already");
                }
                return;
            }
            // With no case labels, every methodId reaches default. The response is logged as an
            // error, and the responding node is handed to onBadRCallProcessResponse.
            switch (methodId)
            {
            default:
            {
                _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                network.onBadRCallProcessResponse(responsedNode);
            }
            break;
            }
        }
// extension (object factory)
        public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars) { var remoteObj = new RIChatClient(network, pars); return remoteObj; }
//endextension (object factory)
//-------------------------------------------------------------------------------------------------------------

    }
}

//=================================================================================================================
