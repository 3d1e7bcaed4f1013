// The server stand-in's RBattleInstance: one battle of the hero (the client's proxy ZENRAVIA/Server/Battle/RBattleInstance.cs
// is the contract: method ids and argument keys). The client's BattleClient joins it (addPlayer), gets initBattle, loads
// the arena and answers clienReadyBattle; the battle then runs on the server's own copy (BattleArena): each action the
// client sends is checked and resolved there and echoed to the client, whose BattleLogic plays it, and each turn ends
// with nextStep (the world snapshot and the state of the synchronised random the two copies draw from). The side no player moves
// takes its turns from BattleAi. When one side has no living stacks, or the hero escapes, battleFinish carries the
// result and the rewards (BattleReward's experience and gold, the losses), and the hero goes back to the map.
using System;
using System.Collections.Generic;
using Battle1;
using BattleClientProtocol;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using Units;
using ZalsaRio.UnityClient;
using ZENRAVIA.Server.Battle;

namespace GameServer
{
    public class BattleService : ServerEntity
    {
        private readonly InitBattleData _data;
        private readonly BattleArena _arena;
        private readonly DateTime _started = DateTime.UtcNow;
        private int _steps;
        private RIBattleClient _client;
        private bool _over;

        /// <summary>What the battle was fought for: the node's army, or the rival of an asynchronous battle.</summary>
        public readonly NodeArmy army;
        public readonly Hero.Rival rival;
        /// <summary>A rated battle (the PvP pool's): it takes its stamina and moves the hero's rating.</summary>
        public bool rated;
        public BattleResult result { get; private set; }

        private BattleService(Player player, InitBattleData data, BattleArena arena, NodeArmy army, Hero.Rival rival)
            : base(player, RBattleInstance._typeId, "RBattleInstance")
        {
            _data = data;
            _arena = arena;
            this.army = army;
            this.rival = rival;
            on(5, "addPlayer", args =>
            {
                _client = (RIBattleClient)player.lobby.createREntity(args[1]);
                _client.initBattle(_data, false);
                return null;
            });
            on(7, "clienReadyBattle", args => { _begin(); return null; });
            on(15, "actionMove", args => _act(_read<ActionMove>(args), a => _arena.move(a), a => _client.actionMove(a)));
            on(8, "actionMovedAttack", args => _act(_read<ActionMovedAttack>(args), a => _arena.movedAttack(a), a => _client.actionMovedAttack(a)));
            on(16, "actionNotmovedAttack", args => _act(_read<ActionNotmovedAttack>(args), a => _arena.notMovedAttack(a), a => _client.actionNotmovedAttack(a)));
            on(9, "actionUseSpell", args => _act(_read<ActionUseSpell>(args), a => _arena.useSpell(a), a => _client.actionUseSpell(a)));
            on(18, "actionUseFriendSpell", args => _act(_read<ActionUseFriendSpell>(args), a => _arena.useFriendSpell(a), a => _client.actionUseFriendSpell(a)));
            on(4, "postponementStepRequest", args =>
            {
                uint unitId = (uint)(int)args[1];
                if (!_over && _arena.postpone(unitId))
                {
                    _client.notifyPostponementStep(unitId);
                    _nextTurn();
                }
                else
                    _nextStep();
                return null;
            });
            on(10, "escapeFromBattleRequest", args => { _finish(BattleEndType.EscapeHero); return null; });
            on(0, "abortFreezStepTimeRequest", args => null);
            on(3, "changePredictionModeRequest", args => null);
            on(11, "pingAnswer", args => null);
            on(14, "setFriendListIds", args => null);
            on(17, "getBattleMode", args => (int)_data.battleMode);
        }

        /// <summary>The battle over the data, held on the lobby for the client; null where the rules refuse the data.</summary>
        public static BattleService create(Player player, InitBattleData data, NodeArmy army, Hero.Rival rival)
        {
            BattleArena arena = BattleArena.create(data);
            if (arena == null)
                return null;
            return new BattleService(player, data, arena, army, rival);
        }

        public InitBattleData data
        {
            get { return _data; }
        }

        public BattleArena arena
        {
            get { return _arena; }
        }

        private T _read<T>(Dictionary<byte, object> args) where T : Network.Core.BinSaver.IDataStruct, new()
        {
            bool ok;
            T value = StructDeserializer.fromArray<T>(player.lobby, (byte[])args[0], out ok);
            return ok ? value : default(T);
        }

        private float _battleTime
        {
            get { return (float)(DateTime.UtcNow - _started).TotalSeconds; }
        }

        private DeltaWorld _delta()
        {
            DeltaWorld delta = new DeltaWorld();
            delta.worldSnapshot = _arena.snapshot();
            delta.turnInfo = _arena.turnInfo(_battleTime);
            return delta;
        }

        // The client has loaded the arena: the first round, then the turns of the side no player moves.
        private void _begin()
        {
            _arena.start();
            ServerHost.Log("battle " + _data.battleId + " started: " + _describeMover());
            _client.synchroStartBattleTime(0f, 0f);
            _client.startBattleMode(_delta(), 0f);
            _watchTurn();
            _playOthers();
        }

        // A client's action: checked and resolved on the server's copy, echoed for the client's copy to play; one the
        // rules refuse only gives the turn back as it was.
        private object _act<T>(T action, Func<T, bool> resolve, Action<T> echo) where T : class
        {
            if (_over || action == null || !_isHeroTurn || !resolve(action))
            {
                ServerHost.Log("battle " + _data.battleId + ": action refused");
                _nextStep();
                return null;
            }
            echo(action);
            _afterAction();
            _playOthers();
            return null;
        }

        private bool _isHeroTurn
        {
            get
            {
                UnitStackBase mover = _arena.mover;
                return mover != null && mover.owner == player.playerId;
            }
        }

        private void _afterAction()
        {
            if (_arena.finished)
            {
                _finish(_arena.winner() == SideType.AGGRESSOR ? BattleEndType.WinHero : BattleEndType.LooseHero);
                return;
            }
            _nextTurn();
        }

        private void _nextTurn()
        {
            _arena.endAction();
            _nextStep();
        }

        private void _nextStep()
        {
            if (_over)
                return;
            ServerHost.Log("battle " + _data.battleId + " round " + _arena.bl.roundSystem.number + ": " + _describeMover());
            _client.nextStep(_delta());
            _steps++;
            _watchTurn();
        }

        // The hero's turn ends when its time (the turn's commonTurnTime) runs out with no action: the client hears of
        // the end (onEndTurnTime), the turn passes on.
        private void _watchTurn()
        {
            if (!_isHeroTurn)
                return;
            int step = _steps;
            player.lobby.after(_arena.bl.getBaseStepTime(), () =>
            {
                if (_over || step != _steps || !_isHeroTurn)
                    return;
                ServerHost.Log("battle " + _data.battleId + ": the turn's time ran out");
                _client.onEndTurnTime();
                _arena.skipTurn();
                _nextStep();
                _playOthers();
            });
        }

        // The turns of every stack that no player here moves, until the hero's turn or the battle's end.
        private void _playOthers()
        {
            while (!_over && _arena.mover != null && !_isHeroTurn)
            {
                object action = BattleAi.choose(_arena);
                bool done = false;
                if (action is ActionMovedAttack && (done = _arena.movedAttack((ActionMovedAttack)action)))
                    _client.actionMovedAttack((ActionMovedAttack)action);
                else if (action is ActionNotmovedAttack && (done = _arena.notMovedAttack((ActionNotmovedAttack)action)))
                    _client.actionNotmovedAttack((ActionNotmovedAttack)action);
                else if (action is ActionMove && (done = _arena.move((ActionMove)action)))
                    _client.actionMove((ActionMove)action);
                if (!done)
                {
                    _client.skipTurn(_arena.mover.id);
                    _arena.skipTurn();
                    _nextStep();
                    continue;
                }
                _afterAction();
            }
        }

        private string _describeMover()
        {
            UnitStackBase mover = _arena.mover;
            return mover == null ? "no mover" : "stack " + mover.id + " (" + mover.unitBase.name + " x" + mover.currCount + ") on cell " + mover.cell.id;
        }

        // The result the battle reached: the rewards the game's BattleReward code computes from the losses, sent to the
        // client's arena, then the hero's state changed and the hero sent back to the map.
        private void _finish(BattleEndType endType)
        {
            if (_over)
                return;
            _over = true;
            result = BattleRewards.compute(this, endType, _started);
            ServerHost.Log("battle " + _data.battleId + " finished: " + endType + ", exp " + result.addExp + ", gold " + result.goldReward.getSumm()
                + ", stamina " + result.staminaForBattle + ", rating " + result.newEloRating + " (" + result.deltaEloRating.ToString("+0;-0;0") + ")");
            _client.battleFinish(result);
            player.onBattleFinished(this);
            player.lobby.releaseObject(this, typeId);
            _arena.dispose();
        }
    }
}
