/*
 * Client-side proxy for a remote army manager with two one-way calls. Each call checks that the
 * proxy is not destroyed, serializes its list argument with ListSerializer into a byte-keyed
 * parameter dictionary and sends it by rCall under id 0 or 1. commit sends a cleared writer's
 * bytes under id 225 through _commitChanges. No method here awaits a reply, so processResponse
 * treats every incoming reply as bad.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace ZENRAVIA.Server.Location.ArmyManager {
  public sealed class RIArmyManager : REntityBase {
    public const string MD5 = "ab9ae1523d92057585c74c3b11e45b95";
    public const int _typeId = -2052851817;

    public RIArmyManager(Network.Core.NetworkBase network, int[] pars) : base(network, pars) {}

    static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(RIArmyManager));
    public override string md5 { get { return MD5; } }
    public override int typeId { get { return _typeId; } }
    /// <summary>
    /// Created on the first commit and cleared on each later one.
    /// </summary>
    private Network.Core.BinSaver.ManagedWriter _tinyWriter;
    ~RIArmyManager() { _destroy(); }

    /// <summary>
    /// Returns true for any data without reading it or the network.
    /// </summary>
    private bool _applyChanges(Network.Core.NetworkBase network, byte[] data) {
      bool changed = true;
      return changed;
    }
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
    /// Slot 1 holds the serialized stack list and slot 2 the active-army flag; method id 0.
    /// </summary>
    public void onSetArmyDescription(List<global::SharedTypes.StackDescription> stacks, bool isActiveArmy) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(3);
      def_parameters__1.Add(1, Network.Core.RClasses.ListSerializer.toArray<global::SharedTypes.StackDescription>(stacks));
      def_parameters__1.Add(2, isActiveArmy);
      
      this.rCall(0, def_parameters__1);
    }

    /// <summary>
    /// The ArmyStoreDescription list is serialized into slot 1 and sent under method id 1.
    /// </summary>
    public void onResurrectCreatures(List<global::SharedTypes.ArmyStoreDescription> creatureUids) {
      if(isDestroyed) {
        _log.ErrorA("Object '" + ToString() + "' has been destroyed already");
        return;
      }
      var def_parameters__1 = new Dictionary<byte, object>(2);
      def_parameters__1.Add(1, Network.Core.RClasses.ListSerializer.toArray<global::SharedTypes.ArmyStoreDescription>(creatureUids));
      
      this.rCall(1, def_parameters__1);
    }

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
    /// Used by commit; sends the bytes in slot 0 under id 225.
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
    /// No case matches any method id, so every reply that reaches an undestroyed proxy is logged as
    /// an error and passed to network.onBadRCallProcessResponse.
    /// </summary>
    public override void processResponse(Network.Core.Node responsedNode, short methodId, object retValue, object callback) {
      if(isDestroyed) {
        if(_log.IsDebugEnabled) {
          _log.Debug("Object '" + ToString() + "' has been destroyed already");
        }
        return;
      }
      switch(methodId) {
        default:
          _log.ErrorA("Bad methodId={0} in processResponce", methodId);
          network.onBadRCallProcessResponse(responsedNode);
          break;
      }
    }
    public static REntityBase remoteEntityFactoryFunc(Network.Core.NetworkBase network, int[] pars) {
      var _entity = new RIArmyManager(network, pars);
      return _entity;
    }
  }
}
