/*
 * Client-side proxy for a remote battle object. Each public method first checks that the proxy has
 * not been destroyed, then packs its arguments into a dictionary keyed by byte parameter slots and
 * sends them with rCall under a fixed numeric method id. Two methods, sendCreatedMessage and
 * getBattleMode, use rCallWithRet and hand their callback to the base class. Their reply arrives
 * later in processResponse, which matches the method id, checks the return value's type and
 * invokes that callback. commit sends a writer's byte buffer under id 225 through _commitChanges.
 * Once the proxy is destroyed, every method only logs an error.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace ZENRAVIA.Server.Battle {
  public sealed class RBattleInstance : REntityBase {
    /// <summary>
    /// Exposed through the md5 and typeId overrides below; no method here reads them directly.
    /// </summary>
    public const string MD5 = "02293054c821c82e1ff9de35a6d25de4";
    public const int _typeId = -923402674;

    /// <summary>
    /// Passes the network and the integer parameter array straight to REntityBase;
    /// remoteEntityFactoryFunc is the shown caller.
    /// </summary>
    public RBattleInstance(Network.Core.NetworkBase network, int[] pars) : base(network, pars) {}

    static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(RBattleInstance));
    public override string md5 { get { return MD5; } }
    public override int typeId { get { return _typeId; } }
    /// <summary>
    /// Created by the first commit and cleared on each later one, so a single buffer serves every
    /// commit of this proxy.
    /// </summary>
    private Network.Core.BinSaver.ManagedWriter _tinyWriter;
    /// <summary>
    /// When the garbage collector finalizes the proxy, this calls the base class's _destroy.
    /// </summary>
    ~RBattleInstance() { _destroy(); }

    /// <summary>
    /// This overload ignores both arguments and returns true for any input.
    /// </summary>
    private bool _applyChanges(Network.Core.NetworkBase network, byte[] data) {
      bool changed = true;
      return changed;
    }
    /// <summary>
    /// Sends the writer's bytes under method id 225 via _commitChanges. The writer is cleared first
    /// and no field of this class is written into it before GetByteData.
    /// </summary>
    public void commit() {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      if(_tinyWriter == null) {
        _tinyWriter = new Network.Core.BinSaver.ManagedWriter();
      } else {
        _tinyWriter.Clear();
      }
      _commitChanges(_tinyWriter.GetByteData());
    }

    /// <summary>
    /// One-way call: method id 0 with the shared empty parameter dictionary, and no reply is
    /// awaited.
    /// </summary>
    public void abortFreezStepTimeRequest() {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }

      this.rCall(0, RMethodParams.DictionaryEmpty);
    }

    /// <summary>
    /// StructSerializer.toArray takes the argument by ref and turns it into an array stored in slot
    /// 0.
    /// </summary>
    public void setRAILocationObjects(ListOfRLocations listOfLocations) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(1);
      def_parameters__1.Add(0, Network.Core.RClasses.StructSerializer.toArray<ListOfRLocations>(ref listOfLocations));
      
      this.rCall(1, def_parameters__1);
    }


    /// <summary>
    /// Reply handler shape: processResponse passes the boolean return value and always 0 for
    /// status.
    /// </summary>
    public delegate void sendCreatedMessageCallbackFunc(bool result, int status);
    /// <summary>
    /// Registers callback with rCallWithRet under id 2. It runs later from processResponse, not
    /// inside this call, and never runs if the proxy is destroyed before the reply arrives.
    /// </summary>
    public void sendCreatedMessage(sendCreatedMessageCallbackFunc callback) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }

      this.rCallWithRet(2, RMethodParams.DictionaryEmpty, this, callback);
    }

    public void changePredictionModeRequest(bool flag) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      // Only slot 1 is filled; the capacity argument is just an initial size hint.
      var def_parameters__1 = new Dictionary<byte, object>(2);
      def_parameters__1.Add(1, flag);
      
      this.rCall(3, def_parameters__1);
    }

    public void postponementStepRequest(uint unitId, bool usePrediction) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(3);
      // The unsigned id is cast to int in the default unchecked context, so values above
      // 2147483647 wrap to negatives, e.g. 4294967295 is sent as -1.
      def_parameters__1.Add(1, (int)unitId);
      def_parameters__1.Add(2, usePrediction);
      
      this.rCall(4, def_parameters__1);
    }

    public void addPlayer(ZalsaRio.UnityClient.RIBattleClient client) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(2);
      // The client goes through RObjSerializer.toArray, unlike the action structs, which use
      // StructSerializer.
      def_parameters__1.Add(1, RObjSerializer.toArray(client));
      
      this.rCall(5, def_parameters__1);
    }

    public void onPlayerDisconnected(Protocol.ObjectId objectId) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(1);
      // Only the ObjectId's numeric value is sent, converted to long.
      def_parameters__1.Add(0, (long)objectId.value);
      
      this.rCall(6, def_parameters__1);
    }

    public void clienReadyBattle() {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }

      this.rCall(7, RMethodParams.DictionaryEmpty);
    }

    public void actionMovedAttack(BattleClientProtocol.ActionMovedAttack action, bool usePrediction) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(3);
      // Each action method puts its serialized action struct in slot 0 and the prediction flag in
      // slot 1. The methods differ only in struct type and method id (8, 9, 15, 16, 18).
      def_parameters__1.Add(0, Network.Core.RClasses.StructSerializer.toArray<BattleClientProtocol.ActionMovedAttack>(ref action));
      def_parameters__1.Add(1, usePrediction);
      
      this.rCall(8, def_parameters__1);
    }

    public void actionUseSpell(BattleClientProtocol.ActionUseSpell action, bool usePrediction) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(3);
      def_parameters__1.Add(0, Network.Core.RClasses.StructSerializer.toArray<BattleClientProtocol.ActionUseSpell>(ref action));
      def_parameters__1.Add(1, usePrediction);
      
      this.rCall(9, def_parameters__1);
    }

    public void escapeFromBattleRequest() {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }

      this.rCall(10, RMethodParams.DictionaryEmpty);
    }

    public void pingAnswer() {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }

      this.rCall(11, RMethodParams.DictionaryEmpty);
    }

    public void onPlayerBanned(Protocol.ObjectId playerId) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(2);
      def_parameters__1.Add(1, (long)playerId.value);
      
      this.rCall(12, def_parameters__1);
    }

    public void abortedWaitStartBtlRequest() {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }

      this.rCall(13, RMethodParams.DictionaryEmpty);
    }

    public void setFriendListIds(List<ulong> ids) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(2);
      // The id list is converted by ListSerializer.toArray and placed in slot 1.
      def_parameters__1.Add(1, Network.Core.RClasses.ListSerializer.toArray(ids));
      
      this.rCall(14, def_parameters__1);
    }

    public void actionMove(BattleClientProtocol.ActionMove actionMove, bool usePrediction) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(3);
      def_parameters__1.Add(0, Network.Core.RClasses.StructSerializer.toArray<BattleClientProtocol.ActionMove>(ref actionMove));
      def_parameters__1.Add(1, usePrediction);
      
      this.rCall(15, def_parameters__1);
    }

    public void actionNotmovedAttack(BattleClientProtocol.ActionNotmovedAttack action, bool usePrediction) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(3);
      def_parameters__1.Add(0, Network.Core.RClasses.StructSerializer.toArray<BattleClientProtocol.ActionNotmovedAttack>(ref action));
      def_parameters__1.Add(1, usePrediction);
      
      this.rCall(16, def_parameters__1);
    }


    /// <summary>
    /// Reply handler shape: processResponse passes the int return value and always 0 for status.
    /// </summary>
    public delegate void getBattleModeCallbackFunc(int result, int status);
    public void getBattleMode(getBattleModeCallbackFunc callback) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }

      this.rCallWithRet(17, RMethodParams.DictionaryEmpty, this, callback);
    }

    public void actionUseFriendSpell(BattleClientProtocol.ActionUseFriendSpell action, bool usePrediction) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(3);
      def_parameters__1.Add(0, Network.Core.RClasses.StructSerializer.toArray<BattleClientProtocol.ActionUseFriendSpell>(ref action));
      def_parameters__1.Add(1, usePrediction);
      
      this.rCall(18, def_parameters__1);
    }

    /// <summary>
    /// Sends raw change bytes in slot 0 under id 226, next to _commitChanges' id 225.
    /// </summary>
    private void _applyChanges(byte[] data) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(1);
      def_parameters__1.Add(0, data);
      
      this.rCall(226, def_parameters__1);
    }
    /// <summary>
    /// Called by commit; wraps the byte array in slot 0 and sends it under id 225.
    /// </summary>
    private void _commitChanges(byte[] data) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(1);
      def_parameters__1.Add(0, data);
      
      this.rCall(225, def_parameters__1);
    }
    /// <summary>
    /// Dispatches replies for the two rCallWithRet methods by methodId. A destroyed proxy drops the
    /// reply with only a debug message, so a pending callback never runs. Any id other than 2 or 17
    /// is logged as an error and reported to network.onBadRCallProcessResponse.
    /// </summary>
    public override void processResponse(Network.Core.Node responsedNode, short methodId, object retValue, object callback) {
      if(isDestroyed) {
        if(_log.IsDebugEnabled) {
          _log.Debug("Object '" + ToString() + "' has been destroyed already");
        }
        return;
      }
      switch(methodId) {
        case 2: {
          // The cast throws InvalidCastException if the stored callback is not of this delegate
          // type.
          sendCreatedMessageCallbackFunc callbackFunc = (sendCreatedMessageCallbackFunc)callback;
          // If the delegate's target implements IMayCancelCallback and reports isCancelCallback,
          // the reply is only logged at debug level and the callback is skipped.
          var iMayCancelCallback = callbackFunc.Target as Network.Core.IMayCancelCallback;
          if(iMayCancelCallback != null && iMayCancelCallback.isCancelCallback) {
            if(_log.IsDebugEnabled) {
              _log.Debug(
                "Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",
                callbackFunc.Target,
                callbackFunc.Method,
                methodId,
                Network.Core.RClasses.ObjToLogText.Get(retValue)
              );
            }
          } else {
            var success = true;
            bool _result = false;
            // A null or non-bool retValue fails this test, because is already rejects null.
            // success then becomes false and the reply is reported as bad instead of invoking the
            // callback; e.g. a boxed int 1 is rejected.
            if(retValue != null && retValue is bool) {
              _result = (bool)retValue;
              if(_log.IsDebugEnabled) {
                _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackFunc.GetType().FullName, _result);
              }
              // Status is hard-coded to 0 on this path.
              callbackFunc(_result, 0);
            } else {
                success = false;
            }
            if(!success) {
              _log.ErrorA("Calling BattleInstance.sendCreatedMessage. Unexpected type of data in processResponce");
              network.onBadRCallProcessResponse(responsedNode);
              return;
            }
          }
        }
        break;
        case 17: {
          getBattleModeCallbackFunc callbackFunc = (getBattleModeCallbackFunc)callback;
          var iMayCancelCallback = callbackFunc.Target as Network.Core.IMayCancelCallback;
          if(iMayCancelCallback != null && iMayCancelCallback.isCancelCallback) {
            if(_log.IsDebugEnabled) {
              _log.Debug(
                "Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true",
                callbackFunc.Target,
                callbackFunc.Method,
                methodId,
                Network.Core.RClasses.ObjToLogText.Get(retValue)
              );
            }
          } else {
            var success = true;
            int _result = 0;
            // Same check for int: a boxed long such as 5L fails is int and is reported as bad.
            if(retValue != null && retValue is int) {
              _result = (int)retValue;
              if(_log.IsDebugEnabled) {
                _log.Debug("Invoking callback of type '{0}', value='{1}'", callbackFunc.GetType().FullName, _result);
              }
              callbackFunc(_result, 0);
            } else {
                success = false;
            }
            if(!success) {
              _log.ErrorA("Calling BattleInstance.getBattleMode. Unexpected type of data in processResponce");
              network.onBadRCallProcessResponse(responsedNode);
              return;
            }
          }
        }
        break;
        default:
          // Reached by any id without a reply handler, including the ids of the one-way methods.
          _log.ErrorA("Bad methodId={0} in processResponce", methodId);
          network.onBadRCallProcessResponse(responsedNode);
          break;
      }
    }
    /// <summary>
    /// Matches the constructor's signature and returns a new proxy for the given network and
    /// parameters.
    /// </summary>
    public static REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars) {
      var _entity = new RBattleInstance(network, pars);
      return _entity;
    }
  }
}
