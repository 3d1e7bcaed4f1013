/*
 * Turns a fixed set of battle operations into remote calls. Each public method first checks that
 * the entity has not been destroyed, then packs its arguments into a dictionary keyed by parameter
 * position and hands it, with a numeric method id, to the inherited rCall. Structs become byte
 * arrays through StructSerializer and the scroll list goes through ListSerializer, while ints,
 * floats and bools are stored as they are. commit takes the bytes of a reused ManagedWriter and
 * forwards them through _commitChanges under id 225. Incoming responses reach processResponse, and
 * the static factory builds instances from a network and an int array.
 */
using System;
using Common.Logger;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace ZalsaRio.UnityClient
{
    //-------------------------------------------------------------------------------------------------------------
    public sealed class RIBattleClient : REntityBase
    {

        /// <summary>
        /// One logger is shared by every instance, and every destroyed-entity guard below reports
        /// through it, so late calls show up in the log instead of throwing.
        /// </summary>
        static readonly Logger _log = Logger.get(typeof(RIBattleClient));
        

        //-------------------------------------------------------------------------------------------------------------
        public override string md5 { get { return MD5; } }
        /// <summary>
        /// The md5 override returns this constant. Because it is a public const, it can also be
        /// read without an instance.
        /// </summary>
        public const string MD5 = "8e52ed9eb33920f941fbb126ebd87f41";
        public override int typeId { get { return _typeId; } }
        /// <summary>
        /// The typeId override returns this constant, which gives the same value per class whether
        /// read through an instance or statically.
        /// </summary>
        public const int _typeId = 90405915;

        //-------------------------------------------------------------------------------------------------------------
        ManagedWriter _tinyWriter = null;

        //-------------------------------------------------------------------------------------------------------------
        public RIBattleClient(NetworkBase network, int[] pars)
            : base(network, pars)
        {
        }

        //-------------------------------------------------------------------------------------------------------------
        ~RIBattleClient() { _destroy(); }

        //--===========================================================================================

        bool _applyChanges(NetworkBase network, byte[] data)
        {
            bool result = true;            
            return result;
        }

        //-------------------------------------------------------------------------------------------------------------
        public void commit()
        {
            // Every public method starts with this guard. Once the entity is destroyed, the call
            // is logged as an error and dropped with no exception and no rCall, so the caller gets
            // no signal beyond the log.
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }

            // build binary
            if (_tinyWriter == null)
            {
                // The writer is created on the first commit only and then kept in _tinyWriter, so
                // later commits reuse it instead of allocating.
                _tinyWriter = new ManagedWriter();
            }
            else
            {
                // On later commits the existing writer is cleared rather than replaced before its
                // bytes are taken, so one writer serves every commit of this entity.
                _tinyWriter.Clear();
            }

            // now save to buffs
            _commitChanges(_tinyWriter.GetByteData());
        }
//-------------------------------------------------------------------------------------------------------------
        public void skipTurn(uint stackId)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            // Dictionary keys are the parameter positions counted from 0. The capacity passed in
            // always equals the number of entries added afterwards, here 1.
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The uint is cast to int before storing. In C#'s default unchecked context, values
            // above int.MaxValue wrap: 4294967295 becomes -1 and 2147483648 becomes -2147483648,
            // so the same 32 bits go out as a signed number.
            methodParamsA.Add((byte)0, (int)stackId);
            // Method ids follow declaration order, from 0 for skipTurn to 25 for
            // setScrollsUsageInfo. The id is the only argument of rCall that names the operation,
            // so renumbering or reordering changes which operation a call stands for.
            rCall(0, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void startBattleMode(BattleClientProtocol.DeltaWorld delta, float ping)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(2);
            // The DeltaWorld is serialized to a byte array here. ref points at this method's own
            // parameter copy, so the caller's variable is never reassigned by the serializer.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref delta));
            // ping goes in as a boxed float under key 1, with no conversion.
            methodParamsA.Add((byte)1, ping);
            rCall(1, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void nextStep(BattleClientProtocol.DeltaWorld delta)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // This uses the same DeltaWorld serialization as startBattleMode but has no ping
            // entry, so the dictionary holds only key 0 and goes out under id 2.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref delta));
            rCall(2, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void synchroStartBattleTime(float time, float ping)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            // Both values are plain floats, so nothing is serialized. Keys 0 and 1 follow the
            // parameter order: time first, then ping.
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(2);
            methodParamsA.Add((byte)0, time);
            methodParamsA.Add((byte)1, ping);
            rCall(3, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void actionNotmovedAttack(BattleClientProtocol.ActionNotmovedAttack action)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The attack action is serialized the same way as a DeltaWorld, and it becomes the
            // only entry, under key 0.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref action));
            rCall(4, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void battleFinish(SharedTypes.BattleResult battleResult)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // battleFinish takes a SharedTypes.BattleResult rather than a BattleClientProtocol
            // type, but it still goes through StructSerializer like the protocol structs.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref battleResult));
            rCall(5, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void actionUseSpell(BattleClientProtocol.ActionUseSpell action)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The spell action is serialized under key 0 and sent with id 6. Moved and unmoved
            // attacks use separate ids, 7 and 4.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref action));
            rCall(6, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void actionMovedAttack(BattleClientProtocol.ActionMovedAttack action)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref action));
            rCall(7, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void initBattle(BattleClientProtocol.InitBattleData initBattleData, bool isRestoredBattle)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(2);
            // initBattleData is serialized, while isRestoredBattle stays a boxed bool under key 1,
            // so capacity is 2.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref initBattleData));
            methodParamsA.Add((byte)1, isRestoredBattle);
            rCall(8, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void battleNotStarted()
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            // Methods without parameters pass RMethodParams.DictionaryEmpty instead of building a
            // dictionary of their own. pingRequest, onEndTurnTime and onEndAnimation do the same.
            rCall(9, RMethodParams.DictionaryEmpty);
        }
//-------------------------------------------------------------------------------------------------------------
        public void setHotSpellCount(uint itemId, uint count)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(2);
            // Both uints go through the same int cast as in skipTurn, so a count of 4294967295
            // arrives as -1 and itemId 2147483648 as -2147483648.
            methodParamsA.Add((byte)0, (int)itemId);
            methodParamsA.Add((byte)1, (int)count);
            rCall(10, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void resetTutorialMode(BattleClientProtocol.TurnInfo turnInfo)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The TurnInfo struct is serialized under key 0, and it is the only data this id
            // carries.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref turnInfo));
            rCall(11, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void pingRequest()
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            rCall(12, RMethodParams.DictionaryEmpty);
        }
//-------------------------------------------------------------------------------------------------------------
        public void notifyPostponementStep(uint unitId)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // unitId gets the same uint-to-int cast, so unit ids above int.MaxValue go out as
            // negative numbers.
            methodParamsA.Add((byte)0, (int)unitId);
            rCall(13, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void onEndTurnTime()
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            rCall(14, RMethodParams.DictionaryEmpty);
        }
//-------------------------------------------------------------------------------------------------------------
        public void actionUseFriendSpell(BattleClientProtocol.ActionUseFriendSpell action)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The friend-spell action uses its own struct type and id 15, separate from
            // actionUseSpell's id 6, although the packing is identical.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref action));
            rCall(15, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void setNewPredictionMode(bool newValue)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // newValue is stored as a boxed bool without any conversion.
            methodParamsA.Add((byte)0, newValue);
            rCall(16, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void setUnitNewRpgParams(BattleClientProtocol.DeltaUnitRpgParams data)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The rpg-parameter delta is serialized under key 0 and sent as id 17.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref data));
            rCall(17, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void actionMove(BattleClientProtocol.ActionMove actionMove)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The move action is serialized under key 0. Moves, moved attacks and unmoved attacks
            // each have their own id: 18, 7 and 4.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref actionMove));
            rCall(18, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void onEndAnimation()
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            rCall(19, RMethodParams.DictionaryEmpty);
        }
//-------------------------------------------------------------------------------------------------------------
        public void recoveryBattle(BattleClientProtocol.DeltaWorld delta, float ping, float commonBtlTime)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            // There are three entries: the serialized delta at key 0, then ping and commonBtlTime
            // as floats at keys 1 and 2, so capacity is 3.
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(3);
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref delta));
            methodParamsA.Add((byte)1, ping);
            methodParamsA.Add((byte)2, commonBtlTime);
            rCall(20, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void newRound(int roundNum)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // roundNum is already an int, so unlike the uint parameters it is stored without a
            // cast.
            methodParamsA.Add((byte)0, roundNum);
            rCall(21, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void setSpellCooldown(BattleClientProtocol.CooldownsData spellCooldown)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The cooldown data is serialized like the other protocol structs and sent as id 22.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref spellCooldown));
            rCall(22, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void setWorldSnapshot(BattleClientProtocol.WorldSnapshot worldSnapshot)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The whole snapshot struct is serialized into one byte array under key 0 and sent as
            // id 23.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref worldSnapshot));
            rCall(23, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void changedParams(BattleClientProtocol.ChangedStackParams prms)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The changed stack parameters go out as a single serialized struct under key 0 with
            // id 24.
            methodParamsA.Add((byte)0, StructSerializer.toArray(ref prms));
            rCall(24, methodParamsA);
        }
//-------------------------------------------------------------------------------------------------------------
        public void setScrollsUsageInfo(System.Collections.Generic.List<SharedTypes.SpellbookDescription.ScrollUsageInfo> list)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
                return;
            }
            System.Collections.Generic.Dictionary<byte, object> methodParamsA = new System.Collections.Generic.Dictionary<byte, object>(1);
            // The list goes through ListSerializer rather than StructSerializer and is passed
            // without ref. Its result is stored under key 0 like the struct payloads.
            methodParamsA.Add((byte)0, ListSerializer.toArray(list));
            rCall(25, methodParamsA);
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
            // commit reaches this method with the writer's byte array. The destroyed guard runs
            // again here, and the raw bytes are stored unchanged under key 0 and sent as id 225.
            rCall(225, methodParamsA);
        }
//--------------------------------------------------------------------------------
        public override void processResponse(Node responsedNode, short methodId, object retValue, object callback)
        {
            // Responses for a destroyed entity are dropped. They are logged only at debug level,
            // unlike outgoing calls, which log an error. Checking IsDebugEnabled first also skips
            // building the message string when debug logging is off.
            if (isDestroyed)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Object '" + ToString() + "' has been destroyed already");
                }
                return;
            }
            // The switch has no case labels, so every methodId falls through to default, and each
            // response is treated as bad.
            switch (methodId)
            {
            default:
            {
                _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                // The node that sent the response is passed to the network's
                // onBadRCallProcessResponse, and this class takes no further action.
                network.onBadRCallProcessResponse(responsedNode);
            }
            break;
            }
        }
// extension (object factory)
        public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars) { var remoteObj = new RIBattleClient(network, pars); return remoteObj; }
//endextension (object factory)
//-------------------------------------------------------------------------------------------------------------
    }
}

//=================================================================================================================
