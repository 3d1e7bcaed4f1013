// The server stand-in's own copy of a battle: the game's BattleLogic built from the InitBattleData the client gets, its
// actions resolved by the game's shared rules (AbilityUsingProcessor.tryUsing_srv, the counterattack it queues, the hot
// spells, RoundSystem, the battle's end check) on the same synchronised random the client's copy draws from, and the
// world snapshot the client synchronises to read back from it.
// The shared rules reach into their presenter while they resolve (BattleLogic.arena: its ChangedParamsParser and the
// ArenaForm's fly-text speeds; each stack's unitModel, whose animations and texts they start). On the server these are
// blank: an Arena that never wakes (its constructor builds the helpers), an ArenaForm that is never built or shown, and
// for each stack a model whose AnimationPlayer woke once and sleeps, so what the rules play on it only queues. They sit
// under an inactive holder that survives level loads (the tests run the server in the game's process). Where the client
// reaches a step of the rules through its animations (the battle's start, a counterattack at its hit), the server takes
// the same step directly: BattleLogic.started, AbilityUsingProcessor._processCounterAttack and the arena's queued commands
// are not public, so they are reached by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Battle1;
using BattleClientProtocol;
using BattleLogic1;
using Protocol;
using RPG;
using Units;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameServer
{
    public class BattleArena
    {
        private static readonly MethodInfo _processCounterAttack = typeof(AbilityUsingProcessor).GetMethod("_processCounterAttack", BindingFlags.Instance | BindingFlags.NonPublic,
            null, new[] { typeof(UnitStackBase), typeof(UnitStackBase), typeof(AbilityBase), typeof(LinkedList<TargetData>) }, null);
        private static readonly FieldInfo _queue = typeof(Battle.CommandManager).GetField("_queueCommand", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly PropertyInfo _started = typeof(BattleLogic).GetProperty("started");

        private readonly GameObject _holder;
        private readonly Arena _presenter;

        public BattleLogic bl { get; private set; }

        private BattleArena(InitBattleData data)
        {
            _loadRules();
            _holder = new GameObject("server battle " + data.battleId);
            _holder.SetActive(false);
            Object.DontDestroyOnLoad(_holder);
            _presenter = _holder.AddComponent<Arena>();
            // A form that is never built: it holds no geometry of the GUI, so it must not free one when it is collected.
            _presenter.arenaForm = (Gui.ArenaForm)FormatterServices.GetUninitializedObject(typeof(Gui.ArenaForm));
            GC.SuppressFinalize(_presenter.arenaForm);
            _presenter.units = new Battle.ArenaUnits();
            bl = new BattleLogic(data.battleMode);
        }

        /// <summary>The battle as the data sets it up (BattleLogic.initByData), or null where the rules refuse the data.</summary>
        public static BattleArena create(InitBattleData data)
        {
            BattleArena arena = new BattleArena(data);
            if (!arena.bl.initByData(data, arena._presenter))
            {
                arena.dispose();
                return null;
            }
            arena.bl.stackContainer.enumStacks(null, arena._addModel, false);
            return arena;
        }

        public void dispose()
        {
            Object.DestroyImmediate(_holder);
        }

        // The game's data the rules read, loaded once as the arena's Start loads it on the client. The server process
        // has no GameCore of its own: the shared rules read the coefficients and items through its session.
        private static void _loadRules()
        {
            ensureSession();
            DataStructs.ArmyUnit.init(ResourceLoader.getArmyUnitData());
            DataStructs.GroupsArmyUnit.loadData(ResourceLoader.getGroupUnitsData());
            AbilityBase.loadData();
            Runes.RuneManager.instance.loadRunesDataForClient();
            ItemsCollections.Manager.loadDataForClientCode();
        }

        /// <summary>
        /// The session the shared code reads the game's data through (the unit table, the experience table), made once
        /// in a server process with no game client of its own.
        /// </summary>
        public static void ensureSession()
        {
            if (GameCore.getSession() == null && GameCore.instance == null)
                typeof(GameCore).GetField("_session", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Logic.LogicSession());
        }

        // A blank model: the bones root AnimationPlayer looks up and the clips the rules play, woken once and put to sleep.
        private void _addModel(UnitStackBase us)
        {
            GameObject go = new GameObject("stack " + us.id);
            go.SetActive(false);
            new GameObject("RootDummy").transform.parent = go.transform;
            Animation animation = go.AddComponent<Animation>();
            foreach (string clip in new[] { "idle", "death", "damage", "attack" })
            {
                AnimationClip c = new AnimationClip { length = 1f, wrapMode = clip == "idle" ? WrapMode.Loop : WrapMode.Once };
                c.name = clip;
                animation.AddClip(c, clip);
            }
            AnimationPlayer player = go.AddComponent<AnimationPlayer>();
            AnimationSpeed speed = go.GetComponent<AnimationSpeed>();
            speed.defSpeed = 1f;
            speed.list = new List<AnimationSpeedData>();
            player.RootDummy = "RootDummy";
            player.listEffectsByAnim = new List<string>();
            player.startDamageAnimation = new List<string>();
            go.SetActive(true);
            go.SetActive(false);
            go.transform.parent = _holder.transform;
            player.setArena(_presenter);
            us.unitModel = player.stack;
            player.stack.unitStackBase = us;
            player.stack.id = us.id;
        }

        public UnitStackBase mover
        {
            get { return bl.roundSystem.currMover.stack; }
        }

        public bool finished
        {
            get { return bl.needFinish; }
        }

        /// <summary>
        /// What the battle's start does before its first turn (the rules half of BattleLogic.startBattleSt1, which the
        /// client runs too): runes, the first round, the start cooldowns.
        /// </summary>
        public void start()
        {
            bl.armyOwnerContainer.enumPlayer(pl => pl.runesInBattle.onBeforeBattle());
            bl.roundSystem.startNewRound(bl);
            bl.armyOwnerContainer.activateStartSpellCooldowns(bl.battleMode);
            bl.stackContainer.enumStacks(us => !us.isDead, us => us.unitBase.cooldownsChecker.activateStartCooldowns(), false);
            _started.GetSetMethod(true).Invoke(bl, new object[] { true });
        }

        /// <summary>
        /// The state of the synchronised random, sent with each turn: the client's copy, having drawn the same numbers,
        /// checks that it stands at the same value (SynchroRandom.setSeed).
        /// </summary>
        public ulong seed
        {
            get { return bl.synchroRandom.getCurrSeed(); }
        }

        #region actions
        /// <summary>A walk along free cells within the stack's move range (the path without its start cell).</summary>
        public bool move(ActionMove action)
        {
            UnitStackBase us = _currentStack(action.unitId);
            if (us == null || bl.roundSystem.currMover.alreadyMoved || !_walk(us, action.path))
                return false;
            bl.roundSystem.currMover.setAlreadyMoved();
            bl.roundSystem.currMover.endStep = true;
            return true;
        }

        /// <summary>A walk, then the ability on the target from the last cell, as the attack's hit resolves it.</summary>
        public bool movedAttack(ActionMovedAttack action)
        {
            UnitStackBase caster = _currentStack(action.casterUnitId);
            UnitStackBase target = bl.stackContainer.getStackById(action.targetUnitId);
            AbilityBase ability = caster == null ? null : caster.unitBase.getAbility(action.abilityId);
            if (ability == null || target == null || target.isDead || bl.roundSystem.currMover.alreadyMoved)
                return false;
            CellBase last = action.path.Count > 0 ? bl.arenaBoardBase.getCellById(action.path[action.path.Count - 1]) : caster.cell;
            if (last == null || !last.isNeighbor(target.cell.id) || !_walk(caster, action.path))
                return false;
            bl.roundSystem.currMover.setAlreadyMoved();
            return _use(ability, caster, target);
        }

        /// <summary>The ability from where the stack stands (defence is this on the stack itself).</summary>
        public bool notMovedAttack(ActionNotmovedAttack action)
        {
            UnitStackBase caster = _currentStack(action.casterUnitId);
            UnitStackBase target = bl.stackContainer.getStackById(action.targetUnitId);
            AbilityBase ability = caster == null ? null : caster.unitBase.getAbility(action.abilityId);
            if (ability == null && caster != null && caster.unitBase.defenceAbility != null && caster.unitBase.defenceAbility.id == action.abilityId)
                ability = caster.unitBase.defenceAbility;
            if (ability == null || target == null || target.isDead)
                return false;
            return _use(ability, caster, target);
        }

        /// <summary>A scroll of the mover's owner on the target (HotSpells.use, then the spell at its hit); the turn goes on.</summary>
        public bool useSpell(ActionUseSpell action)
        {
            UnitStackBase caster = mover;
            UnitStackBase target = bl.stackContainer.getStackById(action.targetUnitId);
            HotSpells.HotSpellData spell = caster == null ? null : caster.armyOwner.hotSpells.hotSpells.Find(d => d.scrollId == action.scrollId);
            if (spell == null || target == null || target.isDead || !caster.armyOwner.hotSpells.canUseSpell(spell))
                return false;
            caster.armyOwner.hotSpells.use(spell.scrollId);
            float timeout;
            bool used = bl.abilityUsingProcessor.tryUsing_srv(spell.ability, caster, target, out timeout, false);
            _resolveCounterAttacks();
            return used;
        }

        /// <summary>A friend's spell of the mover's owner on the target (FriendSpells.use, then the spell at its hit).</summary>
        public bool useFriendSpell(ActionUseFriendSpell action)
        {
            UnitStackBase caster = mover;
            UnitStackBase target = bl.stackContainer.getStackById(action.targetUnitId);
            AbilityBase ability;
            if (caster == null || !caster.isPlayer || target == null || target.isDead || !caster.armyOwnerPlayer.friendSpells.isCanUse(action.heroId, out ability))
                return false;
            caster.armyOwnerPlayer.friendSpells.use(action.heroId);
            float timeout;
            bool used = bl.abilityUsingProcessor.tryUsing_srv(ability, caster, target, out timeout, true);
            _resolveCounterAttacks();
            return used;
        }

        /// <summary>The mover waits for the end of the round (the waiting queue).</summary>
        public bool postpone(uint unitId)
        {
            UnitStackBase us = _currentStack(unitId);
            if (us == null || !bl.isCanPostponementTurn())
                return false;
            bl.roundSystem.queueSteps.moveFromPrimaryToSecondQueue(us);
            bl.roundSystem.currMover.stack = bl.roundSystem.queueSteps.first;
            return true;
        }

        /// <summary>What follows an action's animations (BattleLogic.onEndAnimation): resurrections, waves, the next turn.</summary>
        public void endAction()
        {
            bl.onEndAnimation();
        }

        /// <summary>The turn ends without an action (the turn's time ran out, or the stack can't act).</summary>
        public void skipTurn()
        {
            bl.roundSystem.currMover.endStep = true;
            bl.onEndAnimation();
        }

        private UnitStackBase _currentStack(uint id)
        {
            UnitStackBase us = mover;
            return us != null && us.id == id && us.canStep ? us : null;
        }

        // The ability at its hit, as the client's AnimationPlayer.interaction resolves it, then the counterattacks it
        // queued, each at its own hit.
        private bool _use(AbilityBase ability, UnitStackBase caster, UnitStackBase target)
        {
            bl.roundSystem.currMover.endStep = !ability.withoutNextStep;
            Neighbors dir;
            if (caster != target && caster.cell.getDirectionToNeighbor(target.cell.id, out dir, false))
                caster.setDirection(dir);
            float timeout;
            bool used = bl.abilityUsingProcessor.tryUsing_srv(ability, caster, target, out timeout, false);
            _resolveCounterAttacks();
            return used;
        }

        private void _resolveCounterAttacks()
        {
            LinkedList<Battle.Command> queue = (LinkedList<Battle.Command>)_queue.GetValue(_presenter.commandManager);
            List<Battle.Command> commands = new List<Battle.Command>(queue);
            queue.Clear();
            foreach (Battle.Command cmd in commands)
            {
                BattleLogic.CounterAttackActionParams p = cmd.data as BattleLogic.CounterAttackActionParams;
                if (p != null && p.isInit() && !p.caster.isDead && !p.target.isDead)
                    _processCounterAttack.Invoke(bl.abilityUsingProcessor, new object[] { p.caster, p.target, p.abil, p.counterAttackTargets });
            }
        }

        // Cell by cell along free, passable neighbours, no further than the stack's move range; the stack ends on the
        // last cell facing the way it went (as the client's walk leaves it).
        private bool _walk(UnitStackBase us, List<int> path)
        {
            if (path == null || path.Count > us.unitBase.distance)
                return false;
            CellBase from = us.cell;
            Neighbors dir = us.direction;
            foreach (int id in path)
            {
                CellBase next = bl.arenaBoardBase.getCellById(id);
                if (next == null || next.isBusy || !next.isPassabilityAll || !from.getDirectionToNeighbor(id, out dir, false))
                    return false;
                from = next;
            }
            if (from != us.cell)
                us.moveToCellForLife(from);
            us.setDirection(dir);
            return true;
        }
        #endregion

        #region the rules' questions (the server's AI and checks)
        /// <summary>
        /// The cells the stack can walk to this turn with the shortest path to each (without the start cell): a search
        /// over free, passable cells within its move range.
        /// </summary>
        public Dictionary<CellBase, List<int>> reachable(UnitStackBase us)
        {
            Dictionary<CellBase, List<int>> paths = new Dictionary<CellBase, List<int>>();
            paths[us.cell] = new List<int>();
            Queue<CellBase> open = new Queue<CellBase>();
            open.Enqueue(us.cell);
            while (open.Count > 0)
            {
                CellBase cell = open.Dequeue();
                List<int> path = paths[cell];
                if (path.Count >= us.unitBase.distance)
                    continue;
                foreach (CellBase next in cell.neighbors)
                {
                    if (next == null || paths.ContainsKey(next) || next.isBusy || !next.isPassabilityAll)
                        continue;
                    paths[next] = new List<int>(path) { next.id };
                    open.Enqueue(next);
                }
            }
            return paths;
        }

        public List<UnitStackBase> stacks(Predicate<UnitStackBase> cond)
        {
            List<UnitStackBase> list = new List<UnitStackBase>();
            bl.stackContainer.enumStacks(cond, list.Add, false);
            return list;
        }

        /// <summary>The side whose stacks still live when the other's are all dead (the battle's end), else MAX_VAL.</summary>
        public SideType winner()
        {
            bool aggressor = false, defender = false;
            bl.stackContainer.enumStacks(us => !us.isDead && !us.isPawn, us =>
            {
                if (us.startSide == SideType.AGGRESSOR) aggressor = true;
                else if (us.startSide == SideType.DEFENDER) defender = true;
            }, false);
            return aggressor == defender ? SideType.MAX_VAL : aggressor ? SideType.AGGRESSOR : SideType.DEFENDER;
        }
        #endregion

        #region what the client synchronises to
        /// <summary>The world as the client's BattleLogic._synchro reads it.</summary>
        public WorldSnapshot snapshot()
        {
            WorldSnapshot ws = new WorldSnapshot();
            bl.roundSystem.fillRoundInfo(ws.roundInfo);
            bl.stackContainer.enumStacks(null, us => ws.units.Add(_unitData(us)), false);
            bl.armyOwnerContainer.enumAll(owner => owner.addSpellCooldownData(ws.spellCooldowns));
            ws.unlockEscapeFromPvpBtlPlayers = new List<ulong>();
            bl.armyOwnerContainer.enumPlayer(pl =>
            {
                pl.addFriendSpellsData(ws.friendsSpellsAllData);
                if (!pl.isLockedEscapeFromBattle)
                    ws.unlockEscapeFromPvpBtlPlayers.Add(pl.objectId.value);
                ws.lootedRubyState.Add(new RubyPlayerState { objectId = pl.objectId.value, rubyLootState = pl.rubyLootState });
                ws.listRunes.Add(new PlayerRunesInfo(pl));
            });
            if (bl.isWaveMode)
                ws.currWaveNum = bl.waveModeData.currentWaveNum;
            return ws;
        }

        private static UnitData _unitData(UnitStackBase us)
        {
            UnitData d = new UnitData();
            d.stackId = us.id;
            d.cellId = us.getPlaceCellId();
            d.currUnitCount = (uint)us.currCount;
            d.currHealth = us.currHealth;
            d.prms = us.getCopyParams();
            d.affected = us.getCopyAffectedForWordShapshot();
            d.cooldowns = us.getCopyAbilityCooldowns();
            d.queueType = us.typeInQueue;
            d.direction = us.direction;
            d.lootItems = us.getCopyLootInfo();
            d.flags.stun = us.affectedAbilities.isStun();
            d.flags.shock = us.affectedAbilities.isShock();
            d.flags.root = us.affectedAbilities.isRoot();
            d.flags.fillImmunesFlags(us.affectedAbilities.getImmunesFlags_ReadOnly());
            d.abilShotCountList = new List<UnitData.AbilityShotCount>();
            foreach (AbilityBase ability in us.unitBase.abilities)
            {
                if (!ability.isUnlimitedShotCount)
                    d.abilShotCountList.Add(new UnitData.AbilityShotCount(ability.id, ability.shotCount));
            }
            d.canUseCounterattack = us.unitBase.counterAttackChecker.canUseCounterattack;
            return d;
        }

        /// <summary>The turn as the client's RoundSystem.synchroCurrMover and its step timer read it.</summary>
        public TurnInfo turnInfo(float battleTime)
        {
            TurnInfo ti = new TurnInfo();
            ti.alreadyMoved = bl.roundSystem.currMover.alreadyMoved;
            ti.endStep = bl.roundSystem.currMover.endStep;
            ti.stratTurnServerTime = battleTime;
            ti.commonTurnTime = bl.getBaseStepTime();
            ti.remainTurnTime = ti.commonTurnTime;
            ti.randomSeed = seed;
            return ti;
        }
        #endregion
    }
}
