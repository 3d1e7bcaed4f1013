/*
 * Runs the client side of a battle: it builds the board, players, mobs and pawns from the init
 * data, keeps them in step with server snapshots, and advances turns and rounds. Setup goes
 * constructor, then initByData, then startBattleSt1 for a fresh battle or recoveryBattle for a
 * rejoin. startBattleSt1 queues rune effects and then startBattleSt3 on arena.commandManager. Each
 * player action is sent to the server; when prediction is on it is also queued locally as a
 * command that plays the animation. Server deltas go through nextStep, which queues end-of-action
 * handling and then snapshot synchronisation. These paths share worldSnapshot, roundSystem,
 * stackContainer and the started and needFinish flags.
 */
using Battle1;
using Battle;
using BattleClientProtocol;
using System;
using System.Collections.Generic;
using Protocol;
using Units;

using UnityEngine;
using Common.Statistics;

namespace BattleLogic1
{
    /// <summary>
    /// Owns the battle services created by the constructor and exposes them to units, owners and
    /// the arena. Most public methods assume initByData has already set arena.
    /// </summary>
    public class BattleLogic
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BattleLogic));

        /// <summary>
        /// Null until initByData runs, while nearly every other method dereferences it, so
        /// initByData must come before any start, sync or action call.
        /// </summary>
        public Arena arena { get; private set; }

        #region Members
        /// <summary>
        /// Fetched from the arena camera on the first _startCameraAnim call and reused after that;
        /// it stays null if the component is missing, and then no switch animation plays.
        /// </summary>
        private CameraEventAnimation _cameraEventAnim;
        /// <summary>
        /// Set only when startBattleSt1 starts the camera cinematic and queues a lock command.
        /// onCompleteCinematicCamera clears it, so only the first completion call releases that
        /// lock.
        /// </summary>
        private bool _waitCompleteCinematicCamera;
        /// <summary>
        /// Owner of the last mover that passed the camera-switch check. It starts as invalidId, so
        /// the first real mover's owner differs from it, and each later change of owning side
        /// triggers the switch animation.
        /// </summary>
        private ObjectId _storedOwnerId = ObjectId.invalidId;
        /// <summary>
        /// Created in _initHelper with this instance. checkBattleFinish uses it in every mode
        /// except async PvP to decide whether the battle is over and which owner won.
        /// </summary>
        private Battle1.PawnBattleEndChecker _pawnBattleEndChecker;
        #endregion

        #region StartEndEtc
        /// <summary>
        /// The order matters. _init sets the mode and clears the flags. _initDecl creates the
        /// containers, with the round system told whether this is PvE, and reads the session
        /// coefficients, so a GameCore session must already exist. _initHelper seeds the stack id
        /// counter and the end checker.
        /// </summary>
        public BattleLogic(BattleMode battleMod)
        {
            _init(battleMod);
            _initDecl(BattleMode.Pve == battleMod);
            _initHelper();
        }

        /// <summary>
        /// Pushes the current round number to the form. In a tutorial it asks whether to continue;
        /// yes shows the start part for tutorial 1 or the battle part for tutorial 2, and no sends
        /// the request that aborts the frozen step timer.
        /// </summary>
        public void showNewRound()
        {
            int roundNum = roundSystem.number;
            arena.arenaForm.OnNewRound(roundNum);
            if (isTutorialBattle) 
            {
                // roundNum is read before the callback is registered, so the tutorial receives the
                // round number as it was when showNewRound was called.
                Gui.TutorialManager.Singleton.AskSkip((ans) =>
                {
                    if (ans)                                                // continue
                    {
                        if (isTutorial1Battle)
                        {
                            Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Start, roundNum, arena);
                        }

                        if (isTutorial2Battle)
                        {
                            Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Battle, roundNum, arena);
                        }
                    }
                    else if (arena != null)                                 // not continue, skip
                    {
                        // Reached on a "skip" answer; the arena null check covers the case where
                        // the battle object has no arena when the callback runs.
                        arena.networkHelper.sendAbortFreezStepTimeRequest();
                    }
                });
            }
        }

        /// <summary>
        /// Refreshes the UI for the mover that roundSystem now holds. It clears hover and
        /// cast-range helpers, posts the turn info, selects the mover and enables input only for
        /// the local player's own uncontrolled stack. It always returns false, so callers can use
        /// it directly as a command result.
        /// </summary>
        public bool showUnitNextStep(TurnInfo turnInfo)
        {
            arena.resetForMouseLeave();
            arena.maxCastRangeViewer.hide();
            arena.arenaForm.OnNextTurn(turnInfo);

            UnitStackBase us = roundSystem.currMover.stack;
            if (us != null && !us.isDead)
            {
                bool canInteraction = false;
                if (us.canStep)
                {
                    // Example: a stack that can step, owned by the local player and with
                    // controllerId equal to invalidId is interactive. The same stack under another
                    // controller is not, and neither is an enemy stack.
                    canInteraction = us.owner==arena.currPlayer.objectId && ObjectId.invalidId==us.controllerId;
                }
                arena.arenaForm.setTimeStepTooltip(turnInfo.commonTurnTime, canInteraction,arena.bl.isTutorialBattle);
                // The third argument is true when the mover has already moved this turn or is
                // stunned, so selection shows it as unable to act freely.
                arena.selectedUnit.select(us, canInteraction, roundSystem.currMover.alreadyMoved || us.affectedAbilities.isAnyStun());

                // The tutorial hint for the current unit is deferred through AddAskSkipCallback;
                // when it fires it reads the mover's alreadyMoved state at that moment, not at
                // registration.
                if (arena.bl.isTutorialBattle && canInteraction == true)
                {
                    Battle.UnitStack stack = us.unitModel;
                    if (stack != null && isTutorialBattle)
                    {
                        Gui.TutorialManager.Singleton.AddAskSkipCallback(() =>
                        {
                            if (arena.bl.isTutorial1Battle)
                            {
                                Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Start, arena.currentRound,
                                                                    (int)roundSystem.playerTurnNum, us.unitBase.unitDescription.shortcut,
                                                                    roundSystem.currMover.alreadyMoved, arena);
                            }

                            if (arena.bl.isTutorial2Battle)
                            {
                                Gui.TutorialManager.Singleton.Show(Gui.TutorialPart.Battle, arena.currentRound,
                                                                    (int)roundSystem.playerTurnNum, us.unitBase.unitDescription.shortcut,
                                                                    roundSystem.currMover.alreadyMoved, arena);
                            }
                        });
                    }
                }

                // The friend spell bar is refreshed only when the mover is alive; for a dead or
                // missing mover it keeps its previous state.
                arena.friendSpellManager.update(canInteraction, arena.currPlayer.player, arena.currPlayer.opponentObjectId);
            }
            
            // Cleared on every turn change, so the ability that actionMove records for the
            // tutorial never carries over to the next mover.
            arena.arenaHelper.lastActiveAbilityBeforeMove.reset();

            // The hot spell panel is told the round only in friend and rated PvP; PvE and async
            // PvP skip it.
            if (isFriendPvp || isRatedPvp) 
            {
                arena.hotSpellPanelHelper.setBattleRound(arena.currentRound);
            }
			arena.isNeedUpdateCellTooltip = true;
            return false;
        }
        #endregion

        #region StaticServices
        /// <summary>
        /// Both helpers read the current GameCore session on each call, so they need a live
        /// session, including during _initDecl and getBaseStepTime.
        /// </summary>
        public static Logic.BaseCoefficients getBaseCoefficients() { return GameCore.getSession().baseCoefficients; }
        public static Loot.ItemConstuctor getItemConstructor() { return GameCore.getSession().itemsConstructor; }
        #endregion

        #region Init battle
        /// <summary>
        /// Builds the battle state in a fixed order: flags and id, board, obstacles, pawn cells,
        /// PvP limits, players, mobs for PvE only, pawns, the async buff, then wave data. It
        /// returns false at the first failure and logs it as fatal; owners added before that point
        /// stay registered. Wave mode turns on only when WaveModeData.createData returns a non-null
        /// object.
        /// </summary>
        public bool initByData(InitBattleData initData, Arena arena)
        {
            this.arena = arena;

            isTutorial1Battle = initData.isTutorial1Battle;
            isTutorial2Battle = initData.isTutorial2Battle;
            setBattleId(initData.battleId);
            // aPvpDesc is stored only in async PvP; buffDefenderCreatures later reads it and does
            // nothing while it is null.
            if (isAsyncPvp)
            {
                setAPvpDescription(initData.aPvpInfo);
            }

            // create arena board
            Storage.CStorageFolder folder = ResourceLoader.getLocationData(initData.arenaGridName, true);
            // A missing location folder stops setup before anything is placed on the board.
            if (folder == null) 
            {
                _log.Fatal("BattleLogic.initByData(): Can't get folder arenaGrid = '{0}'.", initData.arenaGridName);
                return false;
            }
            // The board must exist before placeObstacles and prepareForPlacePawns, since both work
            // on its cells.
            if (!arenaBoardBase.createArenaFromFolderData(folder, initData.arenaGridName)) {
                _log.Fatal("BattleLogic.initByData(): Error create arenaGrid-'{0}', battleId={1}.", initData.arenaGridName, battleId);
                return false;
            }

            // place obstacles
            arenaBoardBase.placeObstacles(initData.obstacles);

            // prepare for place pawns
            arenaBoardBase.prepareForPlacePawns(initData.pawnsCell, initData.pawnBtlEndCond);

            // PvP
            setAdjustLeadershipFlag(initData.useAdjustLeadership);
            // PvP limits are set before any army is created; outside PvP they keep the defaults
            // from _initDecl unless the init data overrides them.
            setMaxLeadershipForPvp(initData.maxLeadershipForPvp);
            setMaxLevelForPvp(initData.maxLevelForPvp);

            // create players
            if (!_createPlayer(initData.players)) {
                _log.Fatal("BattleLogic.initByData(): Error create players for battleId={0}", battleId);
                return false;
            }

            // create mobs
            if (isPve)
            {
                // Mobs are created only in PvE; in any other mode initData.mobs is ignored,
                // whatever it holds.
                if (!_createMob(initData.mobs)) {
                    _log.Fatal("BattleLogic.initByData(): Error create mobs for battleId={0}", battleId);
                    return false;
                }
            }

            // create pawns
            if (!_createPawns(initData.pawns)) {
                // Reached only when some listed pawn owner fails. A null or empty pawn list counts
                // as success in _createPawns.
                _log.Fatal("Error create pawns for battleId={0}", battleId);
                return false;
            }

            // AsyncPvP
            if (isAsyncPvp)
            {
                // Runs after players, mobs and pawns exist, because the buff is applied by
                // enumerating stacks already in stackContainer.
                buffDefenderCreatures(aPvpDesc);
            }

            // Wave mode
            waveModeData = WaveModeData.createData(initData.waveModeInfo);
            
            return true;
        }

        /// <summary>
        /// Replaces the snapshot and synchronises with a null TurnInfo, so the random seed is kept
        /// and synchroCurrMover gets no turn data.
        /// </summary>
        public void setWorldSnapshot(WorldSnapshot snapshot)
        {
            worldSnapshot = snapshot;
            _synchro(null);
        }

        /// <summary>
        /// Adds half the round-trip ping as a one-way latency estimate. Example: time 10.0 and ping
        /// 0.2 give 10.1.
        /// </summary>
        public void synchroStartBattleTime(float time, float ping)
        {
            // Overwrites the clock that stepForSharedCode advances once started is true.
            commonBattleTime = time + (ping / 2f);
        }

        /// <summary>
        /// First start stage. It clears pre-battle rune state, seeds randomness, starts the clock
        /// at half the ping, opens round one, starts spell and unit cooldowns, then overwrites
        /// state from the server delta. Then it may queue a lock command and continues straight
        /// into startBattleSt2, which queues the rune effects and the final stage behind that lock.
        /// </summary>
        public void startBattleSt1(DeltaWorld delta, float ping)
        {
            // remove tower bonus
            armyOwnerContainer.enumPlayer((pl) => 
            {
                // Every player's runes get onBeforeBattle before the seed, round and cooldowns are
                // set up.
                pl.runesInBattle.onBeforeBattle();
            });

            // random
            synchroRandom.setSeed(delta.turnInfo.randomSeed);

            // The clock counts from zero plus half the ping, unlike recoveryBattle, which adds the
            // server's elapsed battle time.
            commonBattleTime = (ping / 2f);

            // Round
            roundSystem.startNewRound(this);

            // Activate start spell's cooldown
            armyOwnerContainer.activateStartSpellCooldowns(battleMode);

            // units' cooldowns
            stackContainer.enumStacks((u) => 
            {
                // The filter passes only living stacks, so dead stacks get no start cooldowns.
                return !u.isDead;
            },
            (u) =>
            {
                // Start cooldowns are activated before _synchroByDeltaWorld, which then applies
                // the server's snapshot on top.
                u.unitBase.cooldownsChecker.activateStartCooldowns();
            }, false);

            // synchro
            _synchroByDeltaWorld(delta);

            // The mover is read after synchronisation, so it is the server's first mover.
            UnitStackBase mover = roundSystem.currMover.stack;
            // Without a first mover the method returns before startBattleSt2, so no stage-3
            // command is queued and started stays false.
            if (mover == null) {
                _log.Fatal("For start battle should be first mover.");
                return;
            }

            // In a tutorial a lock is queued and no cinematic runs; the rune and stage-3 commands
            // queue behind it.
            if (isTutorialBattle)
            {
                _addCmdLock();
            }
            else
            {
                CameraCinematics camCinematics = arena.arenaCamera.GetComponent<CameraCinematics>();
                if (camCinematics != null)
                {
                    // The cinematic runs at most once. If it has already started or finished, no
                    // lock is queued and stage 3 is not held back.
                    if (!camCinematics.isStarted && !camCinematics.isCompleted)
                    {
                        // Set before the lock is queued so that onCompleteCinematicCamera knows
                        // exactly one lock is waiting.
                        _waitCompleteCinematicCamera = true;

                        // Queued before startBattleSt2 adds its commands, so rune effects and
                        // stage 3 wait until the cinematic completes.
                        _addCmdLock(); // lock for get on complete

                        camCinematics.start();
                    }
                }
                else
                {
                    // Without CameraCinematics the battle starts with no lock, and the rune
                    // effects and stage 3 follow immediately in queue order.
                    _log.Warn("Component '{0}' not found.", typeof(CameraCinematics));
                }
            }

            // Called directly, not queued; only the commands it adds are deferred.
            startBattleSt2(delta);
        }

        /// <summary>
        /// Releases the lock command queued in startBattleSt1 by calling commandManager.ended(). It
        /// acts only while _waitCompleteCinematicCamera is set, so repeated or unrelated
        /// completions release nothing.
        /// </summary>
        public void onCompleteCinematicCamera()
        {
            if (_waitCompleteCinematicCamera)
            {
                _waitCompleteCinematicCamera = false;
                arena.commandManager.ended(); // unlock
            }
        }

        /// <summary>
        /// Second stage. It pairs the active runes of the first two players so one command can show
        /// both sides, queues those effect commands, then queues stage 3 after them. Example:
        /// player 0 has runes A and B, player 1 has C, D and E; the pairs become (A,C), (B,D) and
        /// (null,E).
        /// </summary>
        public void startBattleSt2(DeltaWorld delta)
        {
            List<Runes.Rune.Pair<RuneAction, RuneAction>> listEffects = new List<Runes.Rune.Pair<RuneAction, RuneAction>>();

            // collect runes for effects
            for (int index = 0; index < armyOwnerContainer.players.Count; ++index)
            {
                // The player index decides which pair slot a rune fills; which side ends up on the
                // left is settled later by _createRuneEffectCommand from the owner's start side.
                var pl = armyOwnerContainer.players[index];
                pl.runesInBattle.enumActiveRunes((ra) =>
                {
                    // Player 0 always opens a new pair with an empty second slot.
                    if (index == 0)
                    {
                        listEffects.Add(new Runes.Rune.Pair<RuneAction, RuneAction>(ra, null));
                    }
                    else if (index == 1)
                    {
                        // Player 1 fills the first pair whose second slot is still empty, and
                        // appends a new pair once every pair is full.
                        Runes.Rune.Pair<RuneAction, RuneAction> pair = listEffects.Find((p) => { return null == p.second; });
                        if (pair == null)
                        {
                            listEffects.Add(new Runes.Rune.Pair<RuneAction, RuneAction>(null, ra));
                        }
                        else
                        {
                            pair.second = ra;
                        }
                    }
                    else
                    {
                        // Runes of any third or later player are logged and not shown.
                        _log.Error("BattleLogic.startBattleSt2(): while only for two players");
                    }
                });
            }

            // create effects
            if (listEffects.Count > 0)
            {
                // Nothing is queued when no player has an active rune; stage 3 is still queued.
                _addCommandsShowRuneEffect(listEffects);
            }

            // start battle state 3
            _addCmdStartBattleSt3(delta);
        }


        /// <summary>
        /// Final start stage, reached through the queued command. Only from here do nextTurn and
        /// stepForSharedCode take effect. It then shows the new round and the first mover.
        /// </summary>
        public void startBattleSt3(DeltaWorld delta)
        {
            started = true;
            // The wave warning is shown only when init data produced wave data.
            if (isWaveMode)
            {
                arena.arenaForm.PushInfoText("ArenaWaveWarning");
            }

            showNewRound();
            showUnitNextStep(delta.turnInfo);
        }

        /// <summary>
        /// Rejoin path for a battle already in progress. It sets the clock from the server's
        /// elapsed battle time plus half the ping, marks the battle started at once, synchronises,
        /// and redraws rune bonuses, ruby state, mover and hot spells directly, with no cinematic
        /// and no queued rune effects.
        /// </summary>
        public void recoveryBattle(DeltaWorld delta, float ping, float commonBtlTime)
        {
            // Example: a server time of 42.0 and a ping of 0.3 give a clock of 42.15.
            commonBattleTime = commonBtlTime + (ping / 2f);

            // Set before synchronisation, unlike a fresh start, where started is set only in
            // startBattleSt3.
            started = true;

            // synchro
            _synchroByDeltaWorld(delta);

            // Rune bonuses are added with false as the second argument, where the queued effect in
            // _showRuneEffectExec passes true for a first-time display.
            armyOwnerContainer.enumPlayer((pl) => 
            {
                pl.runesInBattle.enumActiveRunes((ra) =>
                {
                    // Aggressor runes go to the left panel and defender runes to the right; any
                    // other side shows nothing.
                    if (pl.startSide == SideType.AGGRESSOR)
                    {
                        arena.arenaForm.addLeftRuneBonus(ra, false);
                    }
                    else if(pl.startSide == SideType.DEFENDER)
                    {
                        arena.arenaForm.addRightRuneBonus(ra, false);
                    }
                });
            });

            // The ruby is shown only if the local player has already looted it; the argument is
            // true when that player started as defender.
            if (arena.currPlayer.player.rubyLootState == ArmyOwnerPlayer.RubyLootState.AlreadyLooted)
            {
                arena.arenaForm.showRuby(SideType.DEFENDER == arena.currPlayer.player.startSide);
            }

            // Runs after synchronisation so the UI shows the restored mover and turn time.
            showUnitNextStep(delta.turnInfo);
            arena.hotSpellPanelHelper.update(arena.currPlayer.player.hotSpells);
        }
        #endregion

        #region InternalInit
        /// <summary>
        /// Creates one ArmyOwnerPlayer per entry with its id and side, and registers it through
        /// addPlayer, which also builds its army. A null or empty list is fatal. It stops at the
        /// first failed player, and players added before that stay in the battle.
        /// </summary>
        private bool _createPlayer(List<BattleClientProtocol.Player> list)
        {
            if (null == list) {
                _log.Fatal("Null reference for 'init player data'");
                return false;
            }

            int playersCount = list.Count;
            if (playersCount == 0) {
                _log.Fatal("Zero players for 'init player data'");
                return false;
            }

            for (int i = 0; i < playersCount; ++i)
            {
                BattleClientProtocol.Player plInfo = list[i];
                // setInitData is called before addPlayer because _createPlayerArmy reads
                // battleHeroDesc.activeArmyDescription.
                ArmyOwnerPlayer player = new ArmyOwnerPlayer(plInfo.objectId, plInfo.side, this);
                player.setInitData(plInfo.battleHeroDesc, plInfo.clanDescription);
                // add player to battle
                if (!addPlayer(player)) {
                    _log.Fatal("Player objectId={0} for battleId={1} not added.", player.objectId, battleId);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same pattern as _createPlayer for mobs. Each mob gets its name, avatar, template, level
        /// and army list before addMob builds stacks from that list. A null or empty list is fatal.
        /// </summary>
        private bool _createMob(List<Mob> list)
        {
            if (null == list) {
                _log.Fatal("Null reference for 'init mob data'");
                return false;
            }

            int mobsCount = list.Count;
            if (mobsCount == 0) {
                _log.Fatal("Zero mobs for 'init mob data'");
                return false;
            }

            for (int i = 0; i < mobsCount; ++i) 
            {
                Mob mobInfo = list[i];
                ArmyOwnerMob mob = new ArmyOwnerMob(mobInfo.objectId, mobInfo.side, this);
                mob.setInitData(mobInfo.mobName, mobInfo.mobAvatar, mobInfo.armyTemplateId, mobInfo.mobLevel, mobInfo.army);
                // Passed through unchanged for every mob, whatever battle mode this is.
                mob.setSexFor2stTutorialBattle(mobInfo.sexFor2stTutorialBattle);
                // add mob to battle
                if (!addMob(mob)) {
                    _log.Fatal("Mob objectId={0} for battleId={1} not added.", mob.objectId, battleId);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pawns are optional: null or empty succeeds at once. Otherwise each owner is built from
        /// its info and added through addPawn, and the method stops at the first failure.
        /// </summary>
        private bool _createPawns(List<PawnOwner> list)
        {
            if (null == list || list.Count == 0) {
                return true;
            }

            int pawnsCount = list.Count;
            for (int i = 0; i < pawnsCount; ++i)
            {
                PawnOwner pawnInfo = list[i];
                ArmyOwnerPawn owner = new ArmyOwnerPawn(pawnInfo.objectId, pawnInfo.side, this);
                owner.setInitData(pawnInfo.pawnName, pawnInfo.pawnAvatar, pawnInfo.pawnLevel, pawnInfo.army, pawnInfo.leadership);

                // add pawn in battle
                if (!addPawn(owner))
                {
                    _log.Fatal("Pawn objectId={0} for battleId={1} not added.", owner.objectId, battleId);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Queues a command whose action only returns true. Commands queued after it wait until
        /// something ends it; onCompleteCinematicCamera does that for the cinematic lock.
        /// </summary>
        private void _addCmdLock()
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _lockExec;
            cmd.data = null;
            arena.commandManager.add(cmd);
        }
        /// <summary>
        /// Returning true, unlike the commands that return false, is what keeps this lock open
        /// until commandManager.ended() is called.
        /// </summary>
        private bool _lockExec(object prm) 
        {
            return true;
        }

        /// <summary>
        /// Turns each rune pair into command data and queues it; a pair that resolves to no side
        /// gives null and is skipped.
        /// </summary>
        private void _addCommandsShowRuneEffect(List<Runes.Rune.Pair<RuneAction, RuneAction>> listEffects)
        {
            if (null != listEffects && listEffects.Count > 0)
            {
                listEffects.ForEach((p) => 
                {
                    var command = _createRuneEffectCommand(p);
                    if (command != null)
                    {
                        _addCmdShowRuneEffect(command);
                    }
                });
            }
        }

        /// <summary>
        /// Places each rune of the pair by its owner's start side rather than by its slot:
        /// aggressor to first (left), defender to second (right). Example: first from a defender
        /// and second from an aggressor give (second, first). It returns null when the input is
        /// null or neither rune belongs to an aggressor or defender.
        /// </summary>
        private Runes.Rune.Pair<RuneEffectCommandData, RuneEffectCommandData> _createRuneEffectCommand(Runes.Rune.Pair<RuneAction, RuneAction> data)
        {
            Runes.Rune.Pair<RuneEffectCommandData, RuneEffectCommandData> res = null;
            if (data != null)
            {
                RuneEffectCommandData leftPlayer = null;
                RuneEffectCommandData rightPlayer = null;

                // A rune whose owner is neither aggressor nor defender is left out of the result.
                if (data.first != null)
                {
                    if (data.first.parent.player.startSide == SideType.AGGRESSOR)
                    {
                        leftPlayer = new RuneEffectCommandData(data.first);
                    }
                    else if (data.first.parent.player.startSide == SideType.DEFENDER)
                    {
                        rightPlayer = new RuneEffectCommandData(data.first);
                    }
                }

                // The second rune is placed after the first, and the asserts expect it to fill the
                // slot the first one left empty.
                if (data.second != null)
                {
                    if (data.second.parent.player.startSide == SideType.AGGRESSOR)
                    {
                        _log.Assert(null == leftPlayer, "BattlrLogic._createRuneEffectCommand(): 'leftPlayer' should be null");
                        leftPlayer = new RuneEffectCommandData(data.second);
                    }
                    else if (data.second.parent.player.startSide == SideType.DEFENDER)
                    {
                        _log.Assert(null == rightPlayer, "BattlrLogic._createRuneEffectCommand(): 'rightPlayer' should be null");
                        rightPlayer = new RuneEffectCommandData(data.second);
                    }
                }

                // A pair is returned whenever at least one side is filled, so one-sided pairs
                // produce a single command.
                if (leftPlayer != null || rightPlayer != null)
                {
                    res = new Runes.Rune.Pair<RuneEffectCommandData, RuneEffectCommandData>(leftPlayer, rightPlayer);
                }
            }
            return res;
        }

        /// <summary>
        /// Data for one queued rune effect: the rune, its prefab, where to spawn it, and which
        /// panel gets the bonus.
        /// </summary>
        private class RuneEffectCommandData
        {
            public RuneAction runeData;
            public UnityEngine.Object prefab;
            public Transform targetTransform;
            /// <summary>
            /// Not set by the constructor; _addCmdShowRuneEffect sets it from the pair slot, which
            /// matches the side chosen in _createRuneEffectCommand.
            /// </summary>
            public bool isAggressor;

            /// <summary>
            /// The constructor loads the prefab named by the rune's startBattleVisibleEffectName
            /// and aims at spawn slot 3 on the owner's start side.
            /// </summary>
            public RuneEffectCommandData(RuneAction data)
            {
                this.runeData = data;
                this.prefab = AbilityUsingHelper.getEffectPrefab(data.rune.startBattleVisibleEffectName, false);

                Battle1.Neighbors dir;
                var cell = data.parent.player.bl.arenaBoardBase.getSpawnCell(data.parent.player.startSide, 3u, out dir);
                // When the spawn cell is missing, targetTransform stays null and _createRuneEffect
                // later produces no effect; the bonus panel is still updated.
                if (cell != null)
                {
                    targetTransform = cell.cellClient.transform;
                }
            }
        }

        /// <summary>
        /// Queues up to two commands, left then right, so the aggressor's effect plays before the
        /// defender's from the same pair.
        /// </summary>
        private void _addCmdShowRuneEffect(Runes.Rune.Pair<RuneEffectCommandData, RuneEffectCommandData> data)
        {
            if (data != null)
            {
                if (data.first != null)
                {
                    Battle.Command cmd = new Battle.Command();
                    cmd.action = _showRuneEffectExec;
                    // Marked aggressor because the first slot holds only runes whose owner started
                    // as aggressor.
                    data.first.isAggressor = true;
                    cmd.data = data.first;
                    arena.commandManager.add(cmd);
                }

                if (data.second != null)
                {
                    Battle.Command cmd = new Battle.Command();
                    cmd.action = _showRuneEffectExec;
                    data.second.isAggressor = false;
                    cmd.data = data.second;
                    arena.commandManager.add(cmd);
                }
            }
        }

        /// <summary>
        /// Adds the rune to the matching side panel, then spawns the visual effect. It returns true
        /// only when a RuneEffect component was created and given the arena, keeping the command
        /// running; otherwise it returns false so the queue moves on.
        /// </summary>
        private bool _showRuneEffectExec(object prm)
        {
            RuneEffectCommandData data = prm as RuneEffectCommandData;
            if (data == null)
            {
                _log.Error("BattleLogic._showRuneEffectExec(): Can't cast parameter to 'Rune.Pair<RuneEffectCommandData, RuneEffectCommandData>'.");
                return false;
            }

            // The panel is updated before the effect is spawned, so it shows even when the prefab
            // or spawn cell is missing.
            if (data.isAggressor)
            {
                arena.arenaForm.addLeftRuneBonus(data.runeData, true);
            }
            else // defender
            {
                arena.arenaForm.addRightRuneBonus(data.runeData, true);
            }

            // A null result covers a missing prefab, a missing target cell, a failed instantiate
            // or a missing component.
            RuneEffect runeEffect = _createRuneEffect(data);
            if (null != runeEffect)
            {
                runeEffect.setArena(arena);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Instantiates the prefab at the target's position and rotation and returns its RuneEffect
        /// component. It returns null, logging the case, when any input is missing, the instance is
        /// not a GameObject or the component is absent.
        /// </summary>
        private RuneEffect _createRuneEffect(RuneEffectCommandData data)
        {
            RuneEffect res = null;

            if (null != data && null != data.prefab && null != data.targetTransform)
            {
                GameObject gameObj = null;
                Transform targetTransform = data.targetTransform;

                // create game object
                gameObj = UnityEngine.Object.Instantiate(data.prefab, targetTransform.position, targetTransform.rotation) as GameObject;
                if (null == gameObj)
                {
                    _log.Error("BattleLogic._createRuneEffect(): can't instantiate prefab name={0}", data.prefab.name);
                }
                else
                {
                    // get script
                    res = gameObj.GetComponent<RuneEffect>();
                    if (null == res)
                    {
                        _log.Error("BattleLogic._createRuneEffect(): can't component 'RuneEffect' prefab name={0}", data.prefab.name);
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Queued last by startBattleSt2, so stage 3 runs after every rune effect command and after
        /// any lock queued ahead of them.
        /// </summary>
        private void _addCmdStartBattleSt3(DeltaWorld deltaWorld)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _startBattleSt3Exec;
            cmd.data = deltaWorld;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Runs stage 3 through arena.bl and returns false so the queue continues right away.
        /// </summary>
        private bool _startBattleSt3Exec(object prm)
        {
            DeltaWorld deltaWorld = prm as DeltaWorld;
            if (deltaWorld == null) {
                _log.Fatal("BattleLogic._startBattleSt3Exec(): cant cast param to 'BattleClientProtocol.DeltaWorld'");
            }

            arena.bl.startBattleSt3(deltaWorld);
            return false;
        }
        #endregion

        #region Synchronize State BattleClient
        /// <summary>
        /// The new snapshot must be stored before _synchro, because every sync step reads the
        /// worldSnapshot property.
        /// </summary>
        private void _synchroByDeltaWorld(DeltaWorld delta)
        {
            worldSnapshot = delta.worldSnapshot;
            _synchro(delta.turnInfo);
        }

        /// <summary>
        /// Applies worldSnapshot in order: random seed (only with turn data), wave data, round
        /// state, units, spell cooldowns, friend spells and other player data. The current mover is
        /// set last, after the stacks and the round queue have been refreshed.
        /// </summary>
        private void _synchro(TurnInfo turnInfo)
        {
            // A null TurnInfo, as setWorldSnapshot passes, keeps the current random seed.
            if (null != turnInfo)
            {
                synchroRandom.setSeed(turnInfo.randomSeed);
            }

            // Wave data is synchronised before the round system and the units.
            if (isWaveMode)
            {
                waveModeData.synchro(worldSnapshot, this);
            }

            // round system
            roundSystem.synchro(worldSnapshot, stackContainer, arena);

            // units states
            _synchroUnitsState(worldSnapshot);

            // spells states
            _synchroSpellState(worldSnapshot);

            // friend spell states
            _synchroFriendSpells(worldSnapshot);

            // synchro other
            _synchroPlayersOtherData(worldSnapshot);

            // curr mover
            roundSystem.synchroCurrMover(turnInfo);
        }

        /// <summary>
        /// Rebuilds every stack from the snapshot in three passes: clear all cells and links, apply
        /// each unit's logic data, then refresh models and ability state. Between the last two
        /// passes the snapshot's units list is sorted in place, so later readers of worldSnapshot
        /// see the new order.
        /// </summary>
        private void _synchroUnitsState(WorldSnapshot worldSnapshot)
        {
            // Starts from a clean board, so a stack missing from the snapshot keeps no cell or
            // dead cell.
            _releaseCellsAndUnits();

            // synchro all stacks
            worldSnapshot.units.ForEach((ud) =>
            {
                // Each snapshot unit is expected to match a stack in stackContainer; the result is
                // used without a null check.
                UnitStackBase us = stackContainer.getStackById(ud.stackId);
                us.synchro(ud, this);
            });

            // sort that stacks which away with position which used came away
            worldSnapshot.units.Sort((u1, u2) =>
            {
                // Order: dead stacks (unit count 0) before living ones, and dead stacks by time of
                // death, earliest first. Example: A alive, B died at tick 5, C died at tick 3
                // gives C, B, A.
                bool dead1 = 0 == u1.currUnitCount;
                bool dead2 = 0 == u2.currUnitCount;
                if (dead1 || dead2)
                {
                    if (dead1 && dead2)
                    {
                        // Both values are built from raw ticks, so the comparison is the same as
                        // comparing timeDeath; the DateTime constructor throws for ticks outside
                        // its range.
                        DateTime time1 = new DateTime(u1.timeDeath);
                        DateTime time2 = new DateTime(u2.timeDeath);
                        if (time1 < time2) { return -1; }
                        if (time1 > time2) { return 1; }
                    }
                    else
                    {
                        // Exactly one of the two is dead here, and it sorts first.
                        return ((dead1) ? (-1) : (1));
                    }
                }

                return 0;
            });

            // update state by synchro
            worldSnapshot.units.ForEach((ud) =>
            {
                // Models are refreshed in the sorted order, after all logic cells are set, so
                // every stack sees the final board.
                UnitStackBase us = stackContainer.getStackById(ud.stackId);
                us.unitModel.synchroByLogicState(false);
                us.updateAbilityChangeState();
            });
        }

        /// <summary>
        /// Clears the board side of the state: every cell's stackId and client cell, and every
        /// stack's cell, dead cell and model cell info. The null filter makes the clearing reach
        /// all stacks, dead ones included.
        /// </summary>
        private void _releaseCellsAndUnits()
        {
            arenaBoardBase.enumCells((c) =>
            {
                c.stackId = 0;
                c.cellClient._clear();
            });

            stackContainer.enumStacks(null, (u) =>
            {
                u._internalSetCell(null);
                u._internalSetDeadCell(null);
                u.unitModel._clearCellsInfo();
            }, false);
        }

        /// <summary>
        /// Each cooldown entry goes to the army owner with the same objectId; the owner is used
        /// without a null check.
        /// </summary>
        private void _synchroSpellState(WorldSnapshot worldSnapshot)
        {
            worldSnapshot.spellCooldowns.ForEach((sc) =>
            {
                armyOwnerContainer.getArmyOwnerById(sc.objectId).synchroSellCooldowns(sc);
            });
        }

        /// <summary>
        /// Friend spell data goes to the player named by each entry's armyOwner.
        /// </summary>
        private void _synchroFriendSpells(WorldSnapshot worldSnapshot)
        {
            var friendsSpells = worldSnapshot.friendsSpellsAllData.list;
            friendsSpells.ForEach((d) =>
            {
                armyOwnerContainer.getPlayer(d.armyOwner).friendSpells.synchro(d.info);
            });
        }

        /// <summary>
        /// Resets each player's escape lock, ruby state and runes from the snapshot. Escape starts
        /// locked and is unlocked only when the player's id appears in
        /// unlockEscapeFromPvpBtlPlayers. Ruby starts as NotLooted and takes the matching entry's
        /// state when there is one.
        /// </summary>
        private void _synchroPlayersOtherData(WorldSnapshot worldSnapshot)
        {
            armyOwnerContainer.enumPlayer((pl) =>
            {
                // escape
                pl.setLockedEscapeFromBattle(true);
                if (worldSnapshot.unlockEscapeFromPvpBtlPlayers != null)
                {
                    if (worldSnapshot.unlockEscapeFromPvpBtlPlayers.Contains(pl.objectId.value))
                    {
                        pl.setLockedEscapeFromBattle(false);
                        // The matched id is removed from the snapshot's own list, so the list is
                        // used up as players are unlocked.
                        worldSnapshot.unlockEscapeFromPvpBtlPlayers.Remove(pl.objectId.value);
                    }
                }

                // ruby
                pl.setLootedRubyState(ArmyOwnerPlayer.RubyLootState.NotLooted);
                // A null or empty ruby list leaves every player at NotLooted.
                if (worldSnapshot.lootedRubyState != null && worldSnapshot.lootedRubyState.Count != 0)
                {
                    RubyPlayerState rp = worldSnapshot.lootedRubyState.Find((d) => 
                    {
                        return pl.objectId.value == d.objectId;
                    });

                    if (rp != null)
                    {
                        pl.setLootedRubyState(rp.rubyLootState);
                    }
                }

                // runes
                pl.runesInBattle.synchro(worldSnapshot);
            });
        }

        //----check client and server situation----
        private void _showDelta(TurnInfo turnInfo, WorldSnapshot ws)
        {
            // Mover flags are compared only when turn data is supplied; every mismatch logs a
            // "server->client" message.
            if (null != turnInfo)
            {
                cmp(turnInfo.alreadyMoved, roundSystem.currMover.alreadyMoved, string.Format("alreadyMoved {0}->{1}", turnInfo.alreadyMoved, roundSystem.currMover.alreadyMoved));
                cmp(turnInfo.endStep, roundSystem.currMover.endStep, string.Format("endStep {0}->{1}", turnInfo.endStep, roundSystem.currMover.endStep));
            }

            RoundInfo roundInfo = ws.roundInfo;

            cmp(roundInfo.playerTurnNum, roundSystem.playerTurnNum, string.Format("playerTurnNum {0}->{1}", roundInfo.playerTurnNum, roundSystem.playerTurnNum));
            cmp((int)roundInfo.roundNum, roundSystem.number, string.Format("roundNum {0}->{1}", roundInfo.roundNum, roundSystem.number));

            // The server queue is the primary ids followed by the secondary ids, and it is
            // compared with queueSteps.queueIds in that order.
            List<uint> ids = new List<uint>();
            if (null != roundInfo.primary)
            {
                roundInfo.primary.ForEach((id) => { ids.Add(id); });
            }
            if (null != roundInfo.secondary)
            {
                roundInfo.secondary.ForEach((id) => { ids.Add(id); });
            }

            // On a length mismatch both lists are logged; otherwise the first differing position
            // logs both lists once and stops the loop.
            if (ids.Count != roundSystem.queueSteps.queueIds.Count)
            {
                _log.Error("roundSystem.queueSteps.count");
                _showList(ids);
                _showList(roundSystem.queueSteps.queueIds);
            }
            else
            {
                for (int i = 0; i < ids.Count; ++i)
                {
                    if (ids[i] != roundSystem.queueSteps.queueIds[i])
                    {
                        _log.Error("roundSystem.queueSteps != (roundInfo.primary+roundInfo.secondary)");
                        _showList(ids);
                        _showList(roundSystem.queueSteps.queueIds);
                        break;
                    }
                }
            }

            ws.units.ForEach((u) =>
            {
                UnitStackBase us = stackContainer.getStackById(u.stackId);
                if (us == null)
                {
                    _log.Error("not found stackId={0}", u.stackId);
                }
                else
                {
                    // A dead stack is compared by its dead cell and a living one by its current
                    // cell.
                    int logicCellId = ((us.isDead) ? (us.deadCell.id) : (us.cell.id));

                    cmp(u.cellId, logicCellId, string.Format("stackId={0} cellId {1}->{2}", us.id, u.cellId, logicCellId));
                    cmp((int)u.currUnitCount, us.currCount, string.Format("stackId={0} currUnitCount {1}->{2}", us.id, u.currUnitCount, us.currCount));
                    cmp(u.currHealth, us.currHealth, string.Format("stackId={0} currHealth {1}->{2}", us.id, u.currHealth, us.currHealth));
                    cmp(u.queueType, us.typeInQueue, string.Format("stackId={0} queueType {1}->{2}", us.id, u.queueType, us.typeInQueue));
                    cmp(u.direction, us.direction, string.Format("stackId={0} direction {1}->{2}", us.id, u.direction, us.direction));
                }
            });
        }

        /// <summary>
        /// Logs the ids joined by ", "; for example 4, 7 and 9 give "4, 7, 9", and an empty list
        /// logs an empty string.
        /// </summary>
        private void _showList(List<uint> list)
        {
            string str = string.Empty;
            for (int i = 0; i < list.Count; ++i)
			{
				// The separator goes before every element except the first, so no trailing comma
				// is added.
				if (i != 0)
				{
                    str += ", ";
				}
				str += list[i].ToString();
			}
            _log.Error(str);
        }

        /// <summary>
        /// Logs msg when two values differ by Equals. If msg is null or empty it logs both values
        /// and the type instead. The struct constraint limits it to value types such as int, uint,
        /// bool and enums.
        /// </summary>
        private void cmp<T>(T v1, T v2, string msg) where T : struct
        {
            if (!v1.Equals(v2))
            {
                if (string.IsNullOrEmpty(msg))
                {
                    _log.Error("Not set action for log, value1={0}, value2={1}, valueType={2}", v1, v2, typeof(T));
                }
                else
                {
                    _log.Error(msg);
                }
            }
        }
        #endregion

        #region Props
        /// <summary>
        /// False until startBattleSt3 or recoveryBattle sets it; nextTurn and stepForSharedCode do
        /// nothing while it is false.
        /// </summary>
        public bool started { get; private set; }
        /// <summary>
        /// Set only by checkBattleFinish and the async check; once true, onEndAnimation, nextTurn
        /// and checkBattleFinish all return at once.
        /// </summary>
        public bool needFinish { get; private set; }
        public bool waitAnswerFromSrvs { get; private set; }
        public BattleMode battleMode { get; private set; }
        
        /// <summary>
        /// True for any of the three tutorial kinds; showNewRound and showUnitNextStep show content
        /// only for kinds 1 and 2.
        /// </summary>
        public bool isTutorialBattle { get { return (isTutorial1Battle || isTutorial2Battle || isTutorial3Battle); } }
        public bool isTutorial1Battle { get; private set; }
        public bool isTutorial2Battle { get; private set; }
        public bool isTutorial3Battle { get; private set; }

        public bool isRatedPvp { get { return BattleMode.MmPvp == battleMode; } }
        public bool isFriendPvp { get { return BattleMode.FriendPvp == battleMode; } }
        public bool isAsyncPvp { get { return BattleMode.AsyncPvp == battleMode; } }
        public bool isPve { get { return BattleMode.Pve == battleMode; } }

        /// <summary>
        /// Replaced by setWorldSnapshot and by every delta; _synchroUnitsState and
        /// _synchroPlayersOtherData change the list it holds.
        /// </summary>
        public WorldSnapshot worldSnapshot { get; private set; }

        /// <summary>
        /// Starts at float.Epsilon in _init and is then reset by synchroStartBattleTime,
        /// startBattleSt1 or recoveryBattle.
        /// </summary>
        public float commonBattleTime { get; private set; }
       
        /// <summary>
        /// Example: a clock at 12.0 advanced by 0.016 becomes 12.016; before started is true the
        /// call is ignored.
        /// </summary>
        public void stepForSharedCode(float dTime)
        {
            if (started) {
                commonBattleTime += dTime;
            }
        }

        /// <summary>
        /// Every mode except PvE, including friend, rated and async PvP, uses the PvP step time.
        /// </summary>
        public float getBaseStepTime()
        {
            float btlStepTime = getBaseCoefficients().basePVPStepTime;
            if (isPve) {
                btlStepTime = getBaseCoefficients().basePVEStepTime;
            }
            return btlStepTime;
        }
        #endregion

        #region StepsBattle
        /// <summary>
        /// Runs after the queued animations for an action. It handles pending resurrections, spawns
        /// a pending wave, then ends the turn if the mover's step is over, or if it has moved and
        /// has no ability left. Otherwise the mover keeps the turn; for example, a unit that moved
        /// but can still attack waits for input.
        /// </summary>
        public void onEndAnimation()
        {
            // After the battle is decided, no resurrection, wave or turn change happens.
            if (needFinish) { return; }

            // try resurrect stacks
            _tryResurrectStack();

            // active wave (if need)
            if (isWaveMode && waveModeData.needCreateWave)
            {
                waveModeData.tryGenNextWave(this);
            }

            // clear command queue && clear isInMove && next turn
            if (roundSystem.currMover.endStep)
            {
                // endStep is set by attacks without withoutNextStep, by postponement, by turn time
                // running out and by skip turn.
                nextTurn(true); // movedAttack || error
            }
            else if (roundSystem.currMover.alreadyMoved)
            {
                // Reached when the mover moved but its step is not over; the turn ends only when
                // it has no usable ability left.
                if (!roundSystem.currMover.stack.unitBase.canUseAtLeastOneAbility())
                {
                    nextTurn(true);
                }
            }
        }
        
        /// <summary>
        /// Advances to the next mover. needGetNext is passed on to roundSystem.nextStep. When the
        /// round runs out it opens a new round; it updates affected abilities after the old mover's
        /// step and before the new one's, and skips movers that are dead on arrival by recursing.
        /// The recursion ends at a living mover or when the battle is decided.
        /// </summary>
        public void nextTurn(bool needGetNext)
        {
            if (needFinish) { return; }
            if (!started) { return; }

            // A wave requested by checkBattleFinish is spawned before the queue advances, so its
            // stacks can take part.
            if (isWaveMode && waveModeData.needCreateWave)
            {
                waveModeData.tryGenNextWave(this);
            }

            // The old mover is saved because roundSystem.nextStep replaces currMover.
            UnitStackBase stCurrMove = roundSystem.currMover.stack;
            // true means the round still has movers. The old mover's after-step update then runs
            // only if its queue type is None, while at the end of a round it always runs.
            if (roundSystem.nextStep(needGetNext))
            {
                if (stCurrMove.typeInQueue == QueueSteps.QueueType.None)
                {
                    stCurrMove.affectedAbilities.updateAffectedAfterStep();
                }
            }
            else
            {
                // An error here stops the method before any before-step update, leaving the round
                // state as startNewRound left it.
                stCurrMove.affectedAbilities.updateAffectedAfterStep();
                if (!roundSystem.startNewRound(this))
                {
                    _log.Fatal("nextStep(): Error start new round, battleId={0}.", battleId);
                    return;
                }
            }

            // affectedAbilities
            if (roundSystem.currMover.stack.typeInQueue == QueueSteps.QueueType.None)
            {
                roundSystem.currMover.stack.affectedAbilities.updateAffectedBeforeStep();
            }

            // startNewRound and the ability updates above can decide the battle, so it is checked
            // again before any recursion.
            if (needFinish) { return; }

            // stack can be dead because influenceAttack for example
            if (roundSystem.currMover.stack.isDead)
            {
                // Skipping a dead mover calls nextTurn with true, so each dead stack in the queue
                // is passed in turn.
                nextTurn(true);
                return;
            }
        }

        /// <summary>
        /// A turn can be postponed only when the mover's queue type is None, at least two ids are
        /// queued and the mover has not moved. Example: the last stack left in the queue cannot
        /// postpone.
        /// </summary>
        public bool isCanPostponementTurn()
        {
            return QueueSteps.QueueType.None==roundSystem.currMover.stack.typeInQueue 
                && roundSystem.queueSteps.queueIds.Count>1
                && !roundSystem.currMover.alreadyMoved;
        }
        #endregion

        #region AsyncPvPSrvVs
        /// <summary>
        /// Applies aPvpDesc.buffsList to every living stack that started as defender. A null
        /// description does nothing; dead and aggressor stacks are left unchanged.
        /// </summary>
        public void buffDefenderCreatures(ClientAPvpInfo aPvpDesc)
        {
            if (aPvpDesc != null)
            {
                stackContainer.enumStacks(
                    (us) => { return !us.isDead && SideType.DEFENDER == us.startSide; },
                    (us) => { us.incParamVal(aPvpDesc.buffsList); },
                    false);
            }
        }
        #endregion

        #region TutorialHelpers
        public void resetTutorialFlags()
        {
            isTutorial1Battle = false;
            isTutorial2Battle = false;
            isTutorial3Battle = false;
        }
        #endregion

        #region Services
        /// <summary>
        /// Created once in _initDecl and never replaced.
        /// </summary>
        public StackContainer stackContainer { get; private set; }
        public ArmyOwnerContainer armyOwnerContainer { get; private set; }
        public SynchroRandom synchroRandom { get; private set; }
        public ArenaBoardBase arenaBoardBase { get; private set; }
        /// <summary>
        /// uint.MaxValue until initByData calls setBattleId.
        /// </summary>
        public uint battleId { get; private set; }
        public RoundSystem roundSystem { get; private set; }
        public AbilityUsingProcessor abilityUsingProcessor { get; private set; }
        #endregion

        #region PVP
        public bool useAdjustLeadership { get; private set; }
        /// <summary>
        /// Defaults to the session coefficient usePredictionUserInputInBattle; it can change later
        /// through setPredictionFlag or the queued prediction command.
        /// </summary>
        public bool predictionOn { get; private set; }
        /// <summary>
        /// Defaults are the highest uint for the level cap and 0 for the leadership cap, until
        /// initByData sets both.
        /// </summary>
        public uint maxLevelForPvp { get; private set; }
        public uint maxLeadershipForPvp { get; private set; }

        /// <summary>
        /// Wave mode is on exactly when waveModeData is non-null, so createData's result alone
        /// decides it.
        /// </summary>
        public bool isWaveMode { get { return (null != waveModeData); } }
        public WaveModeData waveModeData { get; private set; }

        public ClientAPvpInfo aPvpDesc { get; private set; }
        #endregion

        #region SettersAndGetters
        /// <summary>
        /// Stores the flag and, when the arena and its temp log exist, logs a line colored by the
        /// new state.
        /// </summary>
        public void setPredictionFlag(bool flag)
        {
            predictionOn = flag;

            if (null != arena && null != arena.tempLog)
            {
                string str = string.Format("prediction mode {0}", ((flag) ? ("<color=00FF00>on<color=FFFFFF>") : ("<color=FF0000>off<color=FFFFFF>")));
                arena.tempLog.AddItem(4, str);
            }
        }

        public void setMaxLevelForPvp(uint value)
        {
            maxLevelForPvp = value;
        }

        public void setMaxLeadershipForPvp(uint value)
        {
            maxLeadershipForPvp = value;
        }

        public void setAdjustLeadershipFlag(bool value)
        {
            useAdjustLeadership = value;
        }

        public void setAPvpDescription(ClientAPvpInfo aPvpDesc)
        {
            this.aPvpDesc = aPvpDesc;
        }
        #endregion

        #region CommandsDone
        public void actionMove(List<int> path, UnitStackBase st)
        {
            // A path needs at least two cells; for example a path holding only cell 5 is rejected
            // before anything is sent.
            if ((null == path) || (path.Count < 2)) {
                _log.Error("actionMove(): Bad path");
                return;
            }
            if (st == null || st.isDead) {
                _log.Error("actionMove(): bad stack");
                return;
            }

            // The server message and the local replay use the same ActionMove object.
            ActionMove actionMove = new ActionMove(st.id, path, true);

            // for tutorialUi
            RPG.AbilityBase abil = arena.abilityProcessor.activeAbility;
            // The active ability is stored against the moving stack for the tutorial UI; with no
            // active ability the record is cleared.
            if (abil != null) {
                arena.arenaHelper.lastActiveAbilityBeforeMove.set(abil, st.id);
            } else {
                arena.arenaHelper.lastActiveAbilityBeforeMove.reset();
            }

            // Input is disabled before sending, so the player cannot issue a second action while
            // waiting.
            arena.selectedUnit.canInteraction = false;            

            // prediction
            bool usePrediction = arena.canUsePrediction();

            // To server
            arena.networkHelper.sendActionMove(actionMove, usePrediction);
            
            // To Command queue
            if (usePrediction)
            {
                // With prediction the move is replayed locally at once; without it nothing is
                // queued here.
                addCmdActionMove(actionMove);
            }
        }

        /// <summary>
        /// Queues two commands in order: the walk animation, then the step that copies the model's
        /// final cell and facing into the logic stack.
        /// </summary>
        public void addCmdActionMove(ActionMove actionMove)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _actionMoveExec;
            cmd.data = actionMove;
            arena.commandManager.add(cmd);

            // The second command receives only the unit id, and finds the stack again when it
            // runs.
            cmd = new Battle.Command();
            cmd.action = _setStateAfterMoveExec;
            cmd.data = actionMove.unitId;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Starts the walk animation for a queued move. The unselect, the frozen timer and the
        /// already-moved mark happen before the data is checked, so they apply even when the
        /// command then fails. It returns true while the animation chain plays, and false on any
        /// error.
        /// </summary>
        private bool _actionMoveExec(object prm)
        {
            // can be usefull
            arena.selectedUnit.unselect();

            // don't do this on reciveDelta because of queue command
            arena.arenaForm.setTimeBarFreeze(true);
            // Marking the mover here is what lets onEndAnimation later end the turn when no
            // ability is left.
            roundSystem.currMover.setAlreadyMoved();

            // Action
            ActionMove actionMove = prm as ActionMove;
            if (actionMove == null) {
                _log.Error("_actionMoveExec(): Can't cast reference to ActionMove.");
                return false;
            }

            UnitStackBase us = stackContainer.getStackById(actionMove.unitId);
            if (us == null) {
                _log.Error("_actionMoveExec(): Can't get unit by id, 'ActionMove: {0}'", actionMove.ToString());
                return false;
            }
            if (us.cell == null || null == us.cell.cellClient) {
                _log.Error("_actionMoveExec(): Cell for unit is 'null', 'ActionMove: {0}'", actionMove.ToString());
                return false;
            }

            // The animation path is the stack's current client cell followed by each cell id in
            // the action path, so it holds one more entry than actionMove.path; each id is
            // expected to resolve to a cell.
            int pathLenght = actionMove.path.Count;
            List<Cell> path = new List<Cell>(pathLenght + 1);
            path.Add(us.cell.cellClient);
            for (int i = 0; i < pathLenght; ++i) 
            {
                Battle1.CellBase cell = arenaBoardBase.getCellById(actionMove.path[i]);
                path.Add(cell.cellClient);
            }

            us.unitModel.manager.interactionData.reset();

            LinkedList<AnimClip> animChain;
            if (!us.unitModel.manager.createChain(path, true, out animChain, null)) {
                _log.ErrorA("_actionMoveExec(): Error create animation chain, 'ActionMove: {0}'", actionMove.ToString());
                return false;
            }
            if (!us.unitModel.manager.playChain(animChain)) {
                _log.ErrorA("_actionMoveExec(): Can't play animation chain, 'ActionMove: {0}'", actionMove.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs after the walk. It moves the logic stack to the cell the model finished on and
        /// copies the model's visual direction. The unit id arrives boxed as a uint; anything else
        /// is logged and skipped. It returns false so the queue continues.
        /// </summary>
        private bool _setStateAfterMoveExec(object prm)
        {
            // data
            uint unitId = 0;
            // An is-check with unboxing; a boxed int or another type fails this test.
            if (prm is uint) {
                unitId = (uint)prm;
            } else {
                _log.Error("_setStateAfterMoveExec(): Can't cast reference to 'uint'.");
                return false;
            }

            // test data
            UnitStackBase st = stackContainer.getStackById(unitId);
            if (st == null) {
                _log.Error("_setStateAfterMoveExec(): Can't get unit by id, 'unitId = {0}'", unitId);
                return false;
            }

            // set data
            st.moveToCellForLife(arenaBoardBase.getCellById(st.unitModel.cell.id));
            st.setDirection(st.unitModel.visualDir);

            return false;
        }

        /// <summary>
        /// Queues two commands: onEndAnimation first, then the delta sync. Turn handling for the
        /// finished action therefore runs before the server snapshot replaces local state.
        /// </summary>
        public void nextStep(DeltaWorld delta)
        {
            addCmdOnEndAnimation();

            Battle.Command cmd = new Battle.Command();
            cmd.action = execNextStep;
            cmd.data = delta;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Applies the server delta, updates the UI for the new mover and plays the camera switch
        /// if the owner changed. It returns false so the queue moves on.
        /// </summary>
        public bool execNextStep(object prm)
        {
            DeltaWorld delta = prm as DeltaWorld;
            if (delta == null)
            {
                _log.ErrorA("Can't cast command param to DeltaWorld");
                return false;
            }

            // synchro
            _synchroByDeltaWorld(delta);

            // show UI next step
            showUnitNextStep(delta.turnInfo);

            // Runs after synchronisation, so the camera checks the mover the server chose.
            _startCameraAnim();

            return false;
        }

        /// <summary>
        /// Plays a camera switch when the mover's owner differs from the last one seen, except in
        /// tutorials or when the component is missing. Input is blocked until the animation's
        /// callback unblocks it. The older animation aims at the mover's position; the newer one
        /// skips pawns and pans by the board distance, negative for aggressors.
        /// </summary>
        private void _startCameraAnim()
        {
            if (null == _cameraEventAnim)
            {
                _cameraEventAnim = arena.arenaCamera.GetComponent<CameraEventAnimation>();
            }

            // Example: two movers in a row with the same owner play the switch only for the first.
            if (null != _cameraEventAnim && roundSystem.currMover.stack != null && !isTutorialBattle && roundSystem.currMover.stack.owner != _storedOwnerId)
            {
                if (!_cameraEventAnim.CameraSwitchPlayerNewVersion)
                {
                    arena.setBlockInput(true);     //Restrict player input

                    _cameraEventAnim.PlaySwitchPlayerAnimation(
                        roundSystem.currMover.stack.unitModel.gameObj.transform.position,
                        () => { arena.setBlockInput(false); }); //Relieve restriciton on input after animaion end
                }
                else if (!roundSystem.currMover.stack.isPawn)
                {
                    arena.setBlockInput(true);     //Restrict player input

                    // The aggressor pans by minus the distance and the defender by plus; a mover
                    // on any other side plays nothing, and input is not blocked in that case.
                    if (roundSystem.currMover.stack.realSide == SideType.AGGRESSOR)
                    {
                        _cameraEventAnim.PlaySwitchPlayerAnimation(
                            -arenaBoardBase.distance,
                            () => { arena.setBlockInput(false); }); //Relieve restriciton on input after animaion end
                    }
                    else if (roundSystem.currMover.stack.realSide == SideType.DEFENDER)
                    {
                        _cameraEventAnim.PlaySwitchPlayerAnimation(
                            arenaBoardBase.distance,
                            () => { arena.setBlockInput(false); }); //Relieve restriciton on input after animaion end
                    }
                }

                // The owner is stored even when no animation played, as for a pawn under the newer
                // animation, so a pawn turn still counts as that owner's turn.
                _storedOwnerId = roundSystem.currMover.stack.owner;
            }
        }

        /// <summary>
        /// Builds and sends an attack that may include a walk. Without a usable path the caster
        /// must already be next to the target, and the action carries only the ids. With a path it
        /// is built from target, caster, ability and path, in that argument order. As with moves,
        /// prediction also queues it locally.
        /// </summary>
        public void actionMovedAttack(UnitStackBase caster, UnitStackBase target, RPG.AbilityBase abil, List<int> path)
        {
            ActionMovedAttack actionMovedAttack = null;
            // A null path or one with fewer than two cells counts as no walk.
            if ((null == path) || (path.Count < 2))
            {
                if (caster.cell.isNeighbor(target.cell.id))
                {
                    actionMovedAttack = new ActionMovedAttack();
                    actionMovedAttack.abilityId = abil.id;
                    actionMovedAttack.casterUnitId = caster.id;
                    actionMovedAttack.targetUnitId = target.id;
                }
                else
                {
                    _log.Error("actionMovedAttack(): for empty path, 'cell caster({0})' and 'cell target({1})' should be neighbor.", caster.cell.id, target.cell.id);
                    return;
                }
            }
            else
            {
                // Constructor argument order is target id, then caster id, then ability id.
                actionMovedAttack = new ActionMovedAttack(target.id, caster.id, abil.id, path, true);
            }

            arena.selectedUnit.canInteraction = false;

            // use prediction
            bool usePrediction = arena.canUsePrediction();

            // To server
            arena.networkHelper.sendActionMovedAttack(actionMovedAttack, usePrediction);

            // To queue
            if (usePrediction)
            {
                addCmdActionMovedAttack(actionMovedAttack);
            }
        }

        /// <summary>
        /// One command covers the walk and the strike; there is no separate after-move step as
        /// there is for plain moves.
        /// </summary>
        public void addCmdActionMovedAttack(ActionMovedAttack actionMovedAttack)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _actionMovedAttackExec;
            cmd.data = actionMovedAttack;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Plays a walk-and-strike chain. It marks the mover as moved, builds the cell path, sets
        /// endStep from the ability, and starts the chain with the ability's attack animation. It
        /// returns true while the chain plays and false on any lookup or chain error.
        /// </summary>
        private bool _actionMovedAttackExec(object prm)
        {
            // can be usefull
            arena.selectedUnit.unselect();

            // don't do this on reciveDelta because of queue command
            arena.arenaForm.setTimeBarFreeze(true);
            roundSystem.currMover.setAlreadyMoved();

            // Action
            ActionMovedAttack actionMovedAttack = prm as ActionMovedAttack;
            if (actionMovedAttack == null) {
                _log.Error("_actionMovedAttackExec(): Can't cast reference to ActionMovedAttack.");
                return false;
            }

            UnitStackBase caster = stackContainer.getStackById(actionMovedAttack.casterUnitId);
            if (caster == null) {
                _log.Error("_actionMovedAttackExec(): Can't get caster by id, 'ActionMovedAttack: {0}'", actionMovedAttack.ToString());
                return false;
            }
            if (caster.cell == null || null == caster.cell.cellClient) {
                _log.Error("_actionMovedAttackExec(): Cell for caster is 'null', 'ActionMovedAttack: {0}'", actionMovedAttack.ToString());
                return false;
            }
            UnitStackBase target = stackContainer.getStackById(actionMovedAttack.targetUnitId);
            if (target == null) {
                _log.Error("_actionMovedAttackExec(): Can't get target by id, 'ActionMovedAttack: {0}'", actionMovedAttack.ToString());
                return false;
            }
            if (target.cell == null || null == target.cell.cellClient) {
                _log.Error("_actionMovedAttackExec(): Cell for target is 'null', 'ActionMovedAttack: {0}'", actionMovedAttack.ToString());
                return false;
            }

            int pathLenght = actionMovedAttack.path.Count;
            // The path is the caster's cell, each intermediate cell, then the target's cell, so it
            // holds two more entries than the action path.
            List<Cell> path = new List<Cell>(pathLenght + 2);
            path.Add(caster.cell.cellClient);
            for (int i = 0; i < pathLenght; ++i) {
                Battle1.CellBase cell = arenaBoardBase.getCellById(actionMovedAttack.path[i]);
                path.Add(cell.cellClient);
            }
            path.Add(target.cell.cellClient);

            caster.unitModel.manager.interactionData.reset();
            RPG.AbilityBase ability = caster.unitBase.getAbility(actionMovedAttack.abilityId);
            if (null == ability) {
                _log.Error("Can't get ability by id={0}, creatureId={1}", actionMovedAttack.abilityId, caster.unitBase.creatureId);
                return false;
            }

            // An ability with withoutNextStep leaves endStep false, so onEndAnimation then ends
            // the turn only if no ability remains usable.
            roundSystem.currMover.endStep = !ability.withoutNextStep;
            caster.unitModel.manager.interactionData.init(caster, target, ability);

            LinkedList<AnimClip> animChain;
            if (!caster.unitModel.manager.createChain(path, false, out animChain, ability.animAttack)) {
                _log.ErrorA("_actionMovedAttackExec(): Error create animation chain, 'ActionMovedAttack: {0}'", actionMovedAttack.ToString());
                return false;
            }
            if (!caster.unitModel.manager.playChain(animChain)) {
                _log.ErrorA("_actionMovedAttackExec(): Can't play animation chain, 'ActionMovedAttack: {0}'", actionMovedAttack.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds and sends an attack with no walk; constructor arguments are target id, caster id,
        /// ability id. With prediction it is queued locally as well.
        /// </summary>
        public void actionNotmovedAttack(UnitStackBase caster, UnitStackBase target, RPG.AbilityBase abil)
        {
            ActionNotmovedAttack actionNotmovedAttack = new ActionNotmovedAttack(target.id, caster.id, abil.id);

            arena.selectedUnit.canInteraction = false;

            // use prediction
            bool usePrediction = arena.canUsePrediction();

            // To Server
            arena.networkHelper.sendActionNotmovedAttack(actionNotmovedAttack, usePrediction);

            // To queue
            if (usePrediction)
            {
                addCmdActionNotmovedAttack(actionNotmovedAttack);
            }
        }

        public void addCmdActionNotmovedAttack(ActionNotmovedAttack action)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _actionNotmovedAttackExec;
            cmd.data = action;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Plays an attack from the caster's place on a two-cell path of caster then target. Unlike
        /// the moved attack it does not mark the mover as moved. A Defence-class ability skips the
        /// chain, plays the interaction directly and returns false; other abilities return true
        /// while their chain plays.
        /// </summary>
        private bool _actionNotmovedAttackExec(object prm)
        {
            // can be usefull
            arena.selectedUnit.unselect();

            // don't do this on reciveDelta because of queue command
            arena.arenaForm.setTimeBarFreeze(true);

            // Action
            ActionNotmovedAttack actionNotmovedAttack = prm as ActionNotmovedAttack;
            if (actionNotmovedAttack == null) {
                _log.Error("_actionNotmovedAttackExec(): Can't cast reference to ActionNotmovedAttack.");
                return false;
            }

            UnitStackBase caster = stackContainer.getStackById(actionNotmovedAttack.casterUnitId);
            if (caster == null) {
                _log.Error("_actionNotmovedAttackExec(): Can't get caster by id, 'ActionNotmovedAttack: {0}'", actionNotmovedAttack.ToString());
                return false;
            }
            if (caster.cell == null || null == caster.cell.cellClient) {
                _log.Error("_actionNotmovedAttackExec(): Cell for caster is 'null', 'ActionNotmovedAttack: {0}'", actionNotmovedAttack.ToString());
                return false;
            }
            UnitStackBase target = stackContainer.getStackById(actionNotmovedAttack.targetUnitId);
            if (target == null) {
                _log.Error("_actionNotmovedAttackExec(): Can't get target by id, 'ActionNotmovedAttack: {0}'", actionNotmovedAttack.ToString());
                return false;
            }
            if (target.cell == null || null == target.cell.cellClient) {
                _log.Error("_actionNotmovedAttackExec(): Cell for target is 'null', 'ActionNotmovedAttack: {0}'", actionNotmovedAttack.ToString());
                return false;
            }

            List<Cell> cellPath = new List<Cell>(2);
            cellPath.Add(caster.cell.cellClient);
            cellPath.Add(target.cell.cellClient);

            caster.unitModel.manager.interactionData.reset();
            RPG.AbilityBase ability = caster.unitBase.getAbility(actionNotmovedAttack.abilityId);
            if (null == ability) {
                _log.Error("Can't get ability by id={0}, creatureId={1}", actionNotmovedAttack.abilityId, caster.unitBase.creatureId);
                return false;
            }
            // Set before the Defence check, so defending also ends the step unless the ability has
            // withoutNextStep.
            roundSystem.currMover.endStep = !ability.withoutNextStep;
            caster.unitModel.manager.interactionData.init(caster, target, ability);

            // actionDefence reaches this branch through its self-targeted action.
            if(ability.classAbility == RPG.ClassAbility.Defence)
            {
                caster.unitModel.player.interaction(caster.unitModel.manager.interactionData);
                return false;
            }

            LinkedList<AnimClip> animChain;
            if (!caster.unitModel.manager.createChain(cellPath, false, out animChain, ability.animAttack)) {
                _log.ErrorA("_actionNotmovedAttackExec(): Error create animation chain, 'ActionNotmovedAttack: {0}'", actionNotmovedAttack.ToString());
                return false;
            }
            if (!caster.unitModel.manager.playChain(animChain)) {
                _log.ErrorA("_actionNotmovedAttackExec(): Can't play animation chain, 'ActionNotmovedAttack: {0}'", actionNotmovedAttack.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a postpone request for the given unit and, with prediction, queues its local
        /// effect as well.
        /// </summary>
        public void actionPostPonementTurn(uint unitId)
        {
            arena.selectedUnit.canInteraction = false;

            // use prediction
            bool usePrediction = arena.canUsePrediction();

            arena.networkHelper.sendActionPostponementTurn(unitId, usePrediction);

            if (usePrediction)
            {
                addCmdActionPostponementTurn(unitId);
            }
        }

        public void addCmdActionPostponementTurn(uint unitId)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _addCmdActionPostponementTurnExec;
            cmd.data = unitId;
            arena.commandManager.add(cmd);
        }
        /// <summary>
        /// Ends the mover's step and shows the postponement marker on the stack. The unselect,
        /// frozen timer and endStep happen before the parameter is checked. It returns false, so
        /// onEndAnimation, queued with the next delta, then advances the turn.
        /// </summary>
        private bool _addCmdActionPostponementTurnExec(object prm)
        {
            // can be usefull
            arena.selectedUnit.unselect();
            arena.arenaForm.setTimeBarFreeze(true);
            roundSystem.currMover.endStep = true;

            if (!(prm is uint)) {
                _log.Error("_addCmdActionPostponementTurnExec(): Can't cast reference to 'uint'.");
                return false;
            }
            uint unitId = (uint)prm;

            UnitStackBase st = stackContainer.getStackById(unitId);
            if (st == null) {
                _log.Error("_addCmdActionPostponementTurnExec(): Can't get caster by id={0}'", unitId);
                return false;
            }

            arena.arenaHelper.showPostponementStep(st);
            return false;
        }

        /// <summary>
        /// Sends defence as an ActionNotmovedAttack in which the stack is both caster and target
        /// and the ability is its defenceAbility. With prediction it replays through the same
        /// attack command.
        /// </summary>
        public void actionDefence(UnitStackBase us)
        {
            arena.selectedUnit.canInteraction = false;

            // use prediction
            bool usePrediction = arena.canUsePrediction();

            ActionNotmovedAttack action = new ActionNotmovedAttack(us.id, us.id, us.unitBase.defenceAbility.id);
            arena.networkHelper.sendActionDefence(action, usePrediction);

            if (usePrediction)
            {
                addCmdActionNotmovedAttack(action);
            }
        }

        /// <summary>
        /// Queues a counter-attack with CmdExecType.AfterCurr, where every other command in this
        /// class uses the default add. All four inputs go into a CounterAttackActionParams for the
        /// exec to check.
        /// </summary>
        public void addActionCounterAttack(UnitStackBase caster, UnitStackBase target, RPG.AbilityBase abil, LinkedList<Battle1.TargetData> counterAttackTargets)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _actionCounterAttackExec;

            CounterAttackActionParams param = new CounterAttackActionParams();
            param.abil = abil;
            param.caster = caster;
            param.counterAttackTargets = counterAttackTargets;
            param.target = target;

            cmd.data = param;
            arena.commandManager.add(cmd, Battle.CmdExecType.AfterCurr);
        }

        /// <summary>
        /// Carries a counter-attack from addActionCounterAttack to its exec; isInit requires all
        /// four fields to be set.
        /// </summary>
        public class CounterAttackActionParams
        {
            public UnitStackBase caster = null;
            public UnitStackBase target = null;
            public RPG.AbilityBase abil = null;
            public LinkedList<Battle1.TargetData> counterAttackTargets = null;

            public bool isInit()
            {
                return (null != caster) && (null != target) && (null != abil) && (null != counterAttackTargets);
            }
        }

        /// <summary>
        /// Plays a counter-strike on a two-cell path from caster to target, passing the stored
        /// target list to the interaction. It returns false when the parameter is the wrong type or
        /// any field is null, and true while the chain plays.
        /// </summary>
        private bool _actionCounterAttackExec(object prm)
        {
            CounterAttackActionParams param = prm as CounterAttackActionParams;
            if (null == param)
            {
                _log.Error("_actionCounterAttackExec(): Can't cast reference to CounterAttackActionParams.");
                return false;
            }
            if (param.isInit() == false)
            {
                _log.Error("_actionCounterAttackExec(): Not init CounterAttackActionParams.");
                return false;
            }

            List<Cell> cellPath = new List<Cell>(2);
            cellPath.Add(param.caster.cell.cellClient);
            cellPath.Add(param.target.cell.cellClient);

            param.caster.unitModel.manager.interactionData.reset();
            param.caster.unitModel.manager.interactionData.init(param.caster, param.target, param.abil, param.counterAttackTargets);

            LinkedList<AnimClip> animChain;
            if (!param.caster.unitModel.manager.createChain(cellPath, false, out animChain, param.abil.animAttack)) {
                _log.ErrorA("_actionCounterAttackExec(): Error create animation chain");
                return false;
            }
            if (!param.caster.unitModel.manager.playChain(animChain)) {
                _log.ErrorA("_actionCounterAttackExec(): Can't play animation chain");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Queues a command that ends the mover's step when its turn time runs out; the next
        /// onEndAnimation then calls nextTurn.
        /// </summary>
        public void addCmdOnEndTurnTime()
        {
            Battle.Command cmd = new Battle.Command();   
            cmd.action = _onEndTurnTimeExec;
            cmd.data = null;
            arena.commandManager.add(cmd);
        }
        private bool _onEndTurnTimeExec(object prm)
        {
            roundSystem.currMover.endStep = true;
            return false;
        }

        /// <summary>
        /// Sends a hot spell cast on the target by scroll id; with prediction it is queued locally
        /// too. The statistics event fires in both cases.
        /// </summary>
        public void actionUseSpell(UnitStackBase target, uint scrollId)
        {
            ActionUseSpell actionUSeSpell = new ActionUseSpell(target.id, scrollId);
            arena.selectedUnit.canInteraction = false;

            // prediction
            bool usePrediction = arena.canUsePrediction();
            arena.networkHelper.sendActionUseSpell(actionUSeSpell, usePrediction);
            if (usePrediction)
            {
                addCmdActionUseSpell(actionUSeSpell);
            }

            Statistics.OnSpellUsedEvent(arena, scrollId);
        }

        public void addCmdActionUseSpell(ActionUseSpell action)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _actionUseSpellExec;
            cmd.data = action;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Casts a hot spell. The caster is the current mover, not a value from the action. The
        /// spell is found by scroll id among the caster owner's hot spells and used up, and the
        /// effect plays on the target. A coroutine then waits for the interaction for the effect's
        /// length. It returns true on success and false on any lookup failure.
        /// </summary>
        private bool _actionUseSpellExec(object prm)
        {
            arena.selectedUnit.unselect();
            arena.arenaForm.setTimeBarFreeze(true);
            
            ActionUseSpell action = prm as ActionUseSpell;
            if (action == null) {
                _log.Error("_actionUseSpellExec(): Can't cast reference to ActionUseSpell.");
                return false;
            }
            UnitStackBase target = stackContainer.getStackById(action.targetUnitId);
            if (target == null) {
                _log.Error("_actionUseSpellExec(): Can't get target by id, 'ActionUseSpell: {0}'", action.ToString());
                return false;
            }
            if (target.cell == null || null == target.cell.cellClient) {
                _log.Error("_actionUseSpellExec(): Cell for target is 'null', 'ActionUseSpell: {0}'", action.ToString());
                return false;
            }

            UnitStackBase caster = roundSystem.currMover.stack;
            if (caster == null) {
                _log.Error("_actionUseSpellExec(): Can't get curr mover, 'ActionUseSpell: {0}'", action.ToString());
                return false;
            }
            // The lookup uses the first hot spell whose scroll id matches; none found stops the
            // command before anything is used.
            HotSpells.HotSpellData spellDescr = caster.armyOwner.hotSpells.hotSpells.Find((d) => { return (action.scrollId == d.scrollId); });
            if (spellDescr == null) {
                _log.Error("_actionUseSpellExec(): not found spell description, 'ActionUseSpell: {0}'", action.ToString());
                return false;
            }

            // don't do on reciveDelta because of queue command
            caster.armyOwner.hotSpells.use(spellDescr.scrollId);
            // Only the local player's hot spell panel is refreshed; an opponent's cast changes
            // only the data.
            if (arena.currPlayer.objectId == caster.owner)
            {
                arena.hotSpellPanelHelper.update(caster.armyOwner.hotSpells);
            }
            
            caster.unitModel.manager.interactionData.reset();
            caster.unitModel.manager.interactionData.init(caster, target, spellDescr.ability);

            // wait interaction
            UnityEngine.Object objEffect = Battle.AbilityUsingHelper.getEffectPrefab(spellDescr.ability.effectForHotSpeel, false);
            // float.Epsilon is the smallest positive float, so with no effect prefab the wait is
            // close to zero and the interaction is not held back.
            float timeEffect = float.Epsilon;
            if (null == objEffect)
            {
                _log.Error("Can' get effect for hotSpeel using, name={0}", spellDescr.ability.effectForHotSpeel);
            }
            else
            {
                Vector3 power = target.unitModel.getPointEffectTarget(spellDescr.ability);
                target.unitModel.player.playEffectOnce(objEffect, power, out timeEffect);
            }

            arena.StartCoroutine(arena.waitInteractionForSpeelUse(caster.unitModel, timeEffect));
            return true;
        }

        /// <summary>
        /// Sends a friend spell cast, naming the target stack and the friend hero by id value; with
        /// prediction it is queued locally too.
        /// </summary>
        public void actionUseFriendSpell(UnitStackBase target, ObjectId heroId)
        {
            ActionUseFriendSpell action = new ActionUseFriendSpell(target.id, heroId.value);
            arena.selectedUnit.canInteraction = false;

            // prediction
            bool usePrediction = arena.canUsePrediction();
            arena.networkHelper.sendActionUseFriendSpell(action, usePrediction);
            if (usePrediction)
            {
                addCmdActionUseFriendSpell(action);
            }
        }

        public void addCmdActionUseFriendSpell(ActionUseFriendSpell action)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _actionUseFriendSpellExec;
            cmd.data = action;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Casts a friend spell: it checks the target, requires a player-owned mover, asks the
        /// player's friend spells for the ability and whether it can be used, uses it up, then
        /// plays the effect and waits as hot spells do. The fourth argument to interactionData.init
        /// is true here but absent for hot spells.
        /// </summary>
        private bool _actionUseFriendSpellExec(object prm)
        {
            arena.selectedUnit.unselect();
            arena.arenaForm.setTimeBarFreeze(true);

            ActionUseFriendSpell action = prm as ActionUseFriendSpell;
            if (action == null) {
                _log.Error("_actionUseFriendSpellExec(): Can't cast reference to ActionUseFriendSpell.");
                return false;
            }
            UnitStackBase target = stackContainer.getStackById(action.targetUnitId);
            if (target == null) {
                _log.Error("_actionUseFriendSpellExec(): Can't get target by id, 'ActionUseFriendSpell: {0}'", action.ToString());
                return false;
            }
            if (target.cell == null || null == target.cell.cellClient) {
                _log.Error("_actionUseFriendSpellExec(): Cell for target is 'null', 'ActionUseFriendSpell: {0}'", action.ToString());
                return false;
            }

            UnitStackBase caster = roundSystem.currMover.stack;
            if (caster == null) {
                _log.Error("_actionUseFriendSpellExec(): Can't get curr mover, 'ActionUseFriendSpell: {0}'", action.ToString());
                return false;
            }
            // A mob-owned mover is rejected, since friend spells live on ArmyOwnerPlayer.
            if (caster.isMob) {
                _log.Error("_actionUseFriendSpellExec(): Caster should be player, 'ActionUseFriendSpell: {0}'", action.ToString());
                return false;
            }

            ArmyOwnerPlayer player = caster.armyOwnerPlayer;
            RPG.AbilityBase ability;
            // isCanUse supplies the ability; when it returns false nothing is used.
            if (!player.friendSpells.isCanUse(action.heroId, out ability)) {
                _log.Error("_actionUseFriendSpellExec(): 'use this spell'==false, 'ActionUseFriendSpell: {0}'", action.ToString());
                return false;
            }

            // don't do on reciveDelta because of queue command
            player.friendSpells.use(action.heroId);
            // After casting, the local player's friend spell bar is refreshed with interaction
            // off.
            if (arena.currPlayer.objectId == player.objectId)
            {
                arena.friendSpellManager.update(false, player, arena.currPlayer.opponentObjectId);
            }

            caster.unitModel.manager.interactionData.reset();
            caster.unitModel.manager.interactionData.init(caster, target, ability, true);

            // wait interaction
            UnityEngine.Object objEffect = Battle.AbilityUsingHelper.getEffectPrefab(ability.effectForHotSpeel, false);
            float timeEffect = float.Epsilon;
            if (null == objEffect)
            {
                _log.Error("Can' get effect for hotSpeel using, name={0}", ability.effectForHotSpeel);
            }
            else
            {
                Vector3 power = target.unitModel.getPointEffectTarget(ability);
                target.unitModel.player.playEffectOnce(objEffect, power, out timeEffect);
            }

            arena.StartCoroutine(arena.waitInteractionForSpeelUse(caster.unitModel, timeEffect));
            return true;
        }

        /// <summary>
        /// Queues a tutorial reset so it takes effect only after earlier queued commands, then
        /// redraws the mover from the given turn info.
        /// </summary>
        public void addCmdResetTutorialMode(TurnInfo turnInfo)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = resetTutorialModeExec;
            cmd.data = turnInfo;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Resets the arena's tutorial mode, then redraws the mover UI; returns false so the queue
        /// continues.
        /// </summary>
        public bool resetTutorialModeExec(object prm)
        {
            TurnInfo data = prm as TurnInfo;
            if (null == data)
            {
                _log.ErrorA("Can't cast command param to TurnInfo");
                return false;
            }

            arena.resetTutorialMode();
            showUnitNextStep(data);
            return false;
        }

        /// <summary>
        /// Queued rather than applied at once, so the prediction change takes effect in order with
        /// the actions already waiting.
        /// </summary>
        public void addCmdSetNewPredictionMode(bool newValue)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = setNewPredictionModeExec;
            cmd.data = newValue;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// The flag arrives boxed; anything other than a bool is logged and ignored.
        /// </summary>
        public bool setNewPredictionModeExec(object prm)
        {
            if (!(prm is bool))
            {
                _log.ErrorA("setNewPredictionModeExec(): Can't cast command param to boolean");
                return false;
            }
            setPredictionFlag((bool)prm);
            return false;
        }

        /// <summary>
        /// Queues onEndAnimation as an ordinary command; nextStep uses this to run turn handling
        /// before the delta sync.
        /// </summary>
        public void addCmdOnEndAnimation()
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = onEndAnimationExec;
            cmd.data = null;
            arena.commandManager.add(cmd);
        }

        public bool onEndAnimationExec(object prm)
        {
            onEndAnimation();
            return false;
        }
        
        /// <summary>
        /// Queues a skip for the given stack; it takes effect only if that stack is still the mover
        /// when the command runs.
        /// </summary>
        public void addCmdSkipTurn(uint stackId)
        {
            Battle.Command cmd = new Battle.Command();
            cmd.action = _skipTurnExec;
            cmd.data = stackId;
            arena.commandManager.add(cmd);
        }

        /// <summary>
        /// Sets endStep only when the id matches the current mover. A missing mover or a different
        /// id is logged, and the step stays open. It always returns false.
        /// </summary>
        public bool _skipTurnExec(object prm)
        {
            if (prm is uint)
            {
                uint stackId = (uint)prm;
                if (roundSystem.currMover.stack == null)
                {
                    _log.Error("_skipTurnExec(): can't get currMover");
                }
                else if(stackId == roundSystem.currMover.stack.id)
                {
                    roundSystem.currMover.endStep = true;
                }
                else
                {
                    _log.Error("_skipTurnExec(): clientCurrMover({0}) not equal serverCurrMover({1})", 
                        roundSystem.currMover.stack.id, stackId);
                }
            }
            else
            {
                _log.Error("_skipTurnExec(): can't cast command parameter to UInt32");
            }

            return false;
        }

        // ressurect by second spell
        public void addCmdActionResurrectForce(UnitStackBase us, string effectName)
        {
            // Queued with CmdExecType.AfterCurr and carries the stack and effect name as a
            // KeyValuePair, which the exec unpacks.
            Battle.Command cmd = new Battle.Command();
            cmd.action = _actionResurrectForceExec;
            cmd.data = new KeyValuePair<UnitStackBase, string>(us, effectName);
            arena.commandManager.add(cmd, Battle.CmdExecType.AfterCurr);
        }

        /// <summary>
        /// Shows a forced resurrection: an optional effect at the model, respawn then idle
        /// animations, the corpse cleared from the cell, a model resync and two log messages. It
        /// reads us.cell, so the stack must already hold a live cell when this runs. It always
        /// returns false.
        /// </summary>
        private bool _actionResurrectForceExec(object prm)
        {
            if (prm is KeyValuePair<UnitStackBase, string>)
            {
                KeyValuePair<UnitStackBase, string> pair = (KeyValuePair<UnitStackBase, string>)prm;
                UnitStackBase us = pair.Key;
                string prefabName = pair.Value;

                UnityEngine.Object objEffect = Battle.AbilityUsingHelper.getEffectPrefab(prefabName, false);
                if (null != objEffect)
                {
                    UnityEngine.Object.Instantiate(objEffect, us.unitModel.gameObj.transform.position, us.unitModel.gameObj.transform.rotation);
                }

                // respawn is requested before idle, so the model falls back to idle after
                // respawning.
                us.unitModel.manager.playOnce("respawn", false);
                us.unitModel.manager.playOnce("idle", false);
                // The cell's dead-unit marker is cleared before the model is resynchronised with
                // true.
                us.cell.cellClient.resetDeadUnit();
                us.unitModel.synchroByLogicState(true);

                string msg = Common.TextManager.Singleton.ParseAndFormat("BattleLog_Phoenix_Ressurrect_1", us.unitBase.name, us.currCount);
                us.unitModel.showLogChat(msg);
                arena.arenaForm.PushInfoText("BattleLog_Phoenix_Ressurrect_2");
            }
            else
            {
                _log.Error("BattleLogic._actionResurrectForceExec(): can't cast parameter to 'KeyValuePair<UnitStackBase, String>'");
            }

            return false;
        }
        #endregion

        #region BattleServices
        /// <summary>
        /// Puts the per-battle flags in their starting state; setup methods set the rest later.
        /// </summary>
        private void _init(BattleMode battleMod)
        {
            battleMode = battleMod;
            started = false;
            needFinish = false;
            waitAnswerFromSrvs = false;
            resetTutorialFlags();

            worldSnapshot = null;

            // The clock starts at float.Epsilon, not zero; it is overwritten when the battle
            // starts or is recovered.
            commonBattleTime = float.Epsilon;

            waveModeData = null;
        }

        /// <summary>
        /// Creates the core services. isPve is passed to the round system and read nowhere else
        /// here. It then sets the PvP defaults and the prediction default from the session
        /// coefficients.
        /// </summary>
        private void _initDecl(bool isPve)
        {
            stackContainer = new StackContainer();
            armyOwnerContainer = new ArmyOwnerContainer();
            synchroRandom = new SynchroRandom();
            arenaBoardBase = new Battle1.ArenaBoardBase();

            // uint.MaxValue marks the id as not set until setBattleId.
            battleId = uint.MaxValue;

            roundSystem = new Battle1.RoundSystem(isPve);
            abilityUsingProcessor = new AbilityUsingProcessor(this);

            // PVP
            predictionOn = getBaseCoefficients().usePredictionUserInputInBattle;
            // The level cap starts at the highest uint and the leadership cap at 0 until
            // initByData sets them.
            maxLevelForPvp = uint.MaxValue;
            useAdjustLeadership = false;
            maxLeadershipForPvp = 0;

            // AsyncPvP
            aPvpDesc = null;
        }

        /// <summary>
        /// Builds the player's army first, so its stacks are in stackContainer before the owner is
        /// registered, then registers the owner and adds it to the saved timer. A failure at a
        /// later step leaves the earlier steps done.
        /// </summary>
        public bool addPlayer(ArmyOwnerPlayer player)
        {
            if (!_createPlayerArmy(player)) {
                _log.Error("'Player army' objectId={0} for battleId={1} not create.", player.objectId, battleId);
                return false;
            }
            if (!armyOwnerContainer.addPlayer(player)) {
                _log.Error("Player objectId={0} for battleId={1} already added in 'armyOwnerContainer'.", player.objectId, battleId);
                return false;
            }
            if (!roundSystem.savedTimer.addNewOwner(player.objectId)) {
                _log.Error("Can't add player objectId={0} in 'savedTimer', battleId={1}.", player.objectId, battleId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same order as addPlayer: mob stacks are built from mob.army, then the owner is
        /// registered and added to the timer.
        /// </summary>
        public bool addMob(ArmyOwnerMob mob)
        {
            if (!_createMobArmy(mob, mob.army)) {
                _log.Error("'Mob army' objectId={0} for battleId={1} not create.", mob.objectId, battleId);
                return false;
            }
            if (!armyOwnerContainer.addMob(mob)) {
                _log.Error("Mob objectId={0} for battleId={1} already added in 'armyOwnerContainer'.", mob.objectId, battleId);
                return false;
            }
            if (!roundSystem.savedTimer.addNewOwner(mob.objectId)) {
                _log.Error("Can't add mob objectId={0} in 'savedTimer', battleId={1}.", mob.objectId, battleId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same order for a pawn owner; its pawns are placed on the cells named in its army list.
        /// </summary>
        public bool addPawn(ArmyOwnerPawn pawnOwner)
        {
            if (!_createPawnArmy(pawnOwner)) {
                _log.Error("'Pawn army' objectId={0} for battleId={1} not create.", pawnOwner.objectId, battleId);
                return false;
            }
            if (!armyOwnerContainer.addPawn(pawnOwner)) {
                _log.Error("Pawn objectId={0} for battleId={1} already added in 'armyOwnerContainer'.", pawnOwner.objectId, battleId);
                return false;
            }
            if (!roundSystem.savedTimer.addNewOwner(pawnOwner.objectId)) {
                _log.Error("Can't add mob objectId={0} in 'savedTimer', battleId={1}.", pawnOwner.objectId, battleId);
                return false;
            }

            return true;
        }

        public void setBattleId(uint battleId)
        {
            this.battleId = battleId;
        }

        /// <summary>
        /// Set to 1 in _initHelper. Post-increment makes the first call return 1 and the next
        /// return 2. Wave stacks use server ids instead and do not advance it.
        /// </summary>
        private uint _nextStackId;
        public uint getNextStackId()
        {
            return _nextStackId++;
        }

        /// <summary>
        /// Decides after a kill whether the battle should end. Async PvP uses its own side check.
        /// While a wave is pending nothing ends. Otherwise the pawn checker decides; in wave mode a
        /// player win that did not come through a pawn, with waves remaining, requests the next
        /// wave instead of finishing.
        /// </summary>
        public void checkBattleFinish(UnitStackBase killer, UnitStackBase dead)
        {
            if (needFinish) { return; }

            if (isAsyncPvp)
            {
                _checkBtlFinishForAPvp(killer, dead);
                return;
            }

            // A requested wave that has not spawned yet holds off every end check.
            if (isWaveMode && waveModeData.needCreateWave)
            {
                return;
            }

            // all destroyed
            ObjectId winOwner = ObjectId.invalidId;
            bool wasPawn = false;
            if (_pawnBattleEndChecker.isBattleNeedFinish(killer, dead, out winOwner, out wasPawn))
            {
                // Example: in wave mode a player clears the current wave with more waves left, so
                // needCreateWave is set and the battle continues.
                if (isWaveMode && winOwner.isPlayer && wasPawn == false && waveModeData.isRemainWave())
                {
                    waveModeData.needCreateWave = true;
                    return;
                }

                needFinish = true;
            }
        }

        /// <summary>
        /// One pending resurrection: the stack id, how many units come back, and the effect name.
        /// </summary>
        private class NeedResurrectStackData
        {
            public uint stackId;
            public int count;
            public string prefabName;

            public NeedResurrectStackData(uint stackId, int count, string prefabName)
            {
                this.stackId = stackId;
                this.count = count;
                this.prefabName = prefabName;
            }
        }

        private List<NeedResurrectStackData> _needResurrectList;
        /// <summary>
        /// Only records the request; _tryResurrectStack applies it at the next onEndAnimation. The
        /// same stack may be listed more than once.
        /// </summary>
        public void setNeedResurrectStack(uint stackId, string effect, int count)
        {
            if (null == _needResurrectList)
            {
                _needResurrectList = new List<NeedResurrectStackData>();
            }

            _needResurrectList.Add(new NeedResurrectStackData(stackId, count, effect));
        }

        /// <summary>
        /// Applies every pending resurrection. A stack is revived only if it exists, is dead, has a
        /// dead cell, and that cell is free and passable for all; each other case is logged. The
        /// whole list is cleared afterwards, so failed entries are dropped, not retried.
        /// </summary>
        private void _tryResurrectStack()
        {
            if (null != _needResurrectList && _needResurrectList.Count != 0)
            {
                _needResurrectList.ForEach((data) =>
                    {
                        UnitStackBase us = stackContainer.getStackById(data.stackId);
                        if (null == us)
                        {
                            _log.ErrorA("BattleLogic._tryResurrectStack(): stackId={0} for ressurect not found", data.stackId);
                        }
                        else if (!us.isDead)
                        {
                            _log.ErrorA("BattleLogic._tryResurrectStack(): try resurrect not dead stack id={0}", data.stackId);
                        }
                        else if (null == us.deadCell)
                        {
                            _log.ErrorA("BattleLogic._tryResurrectStack(): deadCell not found, for ressurect stackId={0}", data.stackId);
                        }
                        else if (us.deadCell.isBusy || !us.deadCell.isPassabilityAll)
                        {
                            _log.ErrorA("BattleLogic._tryResurrectStack(): deadCell not empty, for ressurect stackId={0}", data.stackId);
                        }
                        else
                        {
                            us.resurrect(data.count, data.prefabName);
                        }
                    }
                );

                // Cleared after the loop, so requests added during it are cleared as well.
                _needResurrectList.Clear();
            }
        }

        /// <summary>
        /// Async PvP end check over all stacks. The battle ends when every aggressor stack is dead,
        /// or when the defender has no living non-pawn stack and no living left or right tower
        /// pawn. Example: defenders left with only a living pawn of another structure type lose.
        /// </summary>
        private void _checkBtlFinishForAPvp(UnitStackBase killer, UnitStackBase dead)
        {
            bool deadAllAggr = true;
            bool deadAllDef = true;
            stackContainer.enumStacks(null, (us) =>
            {
                if (!us.isDead)
                {
                    if (SideType.AGGRESSOR == us.startSide)
                    {
                        deadAllAggr = false;
                    }
                    else if (SideType.DEFENDER == us.startSide)
                    {
                        // A defender pawn keeps the defender alive only when it is a left or right
                        // tower; a pawn with no pawnInfo does not.
                        if (us.isPawn)
                        {
                            if (null != us.pawnInfo)
                            {
                                if (SharedTypes.CastleStructureType.Tower_Right == us.pawnInfo.structureType || SharedTypes.CastleStructureType.Tower_Left == us.pawnInfo.structureType)
                                {
                                    deadAllDef = false;
                                }
                            }
                        }
                        else
                        {
                            deadAllDef = false;
                        }
                    }
                }
            }, false);
            // The aggressor check comes first, but both cases end the battle the same way.
            if (deadAllAggr) { needFinish = true; return; }
            if (deadAllDef) { needFinish = true; return; }     //mob can't defend
        }

        /// <summary>
        /// Ids start at 1, so no stack is given id 0, the value _releaseCellsAndUnits writes to
        /// empty cells.
        /// </summary>
        private void _initHelper()
        {
            _nextStackId = 1;
            _pawnBattleEndChecker = new Battle1.PawnBattleEndChecker(this);
        }

        /// <summary>
        /// Creates a stack for each used slot of the player's active army. Slot i spawns at spawn
        /// index i on the player's side, so skipped slots leave gaps rather than shifting later
        /// stacks. A missing or busy spawn cell, or a stack that cannot be created or added, fails
        /// the whole army. It succeeds only if at least one stack was created.
        /// </summary>
        private bool _createPlayerArmy(ArmyOwnerPlayer player)
        {
            SharedTypes.ArmyDescription armyDescr = player.battleHeroDesc.activeArmyDescription;
            if (null == armyDescr) {
                _log.Error("Not set active army for player objId={0}", player.battleHeroDesc.heroId);
                return false;
            }
            if (armyDescr.stacks.Count == 0) {
                _log.Error("Zero units in player army, objectId={0}", player.battleHeroDesc.heroId);
                return false;
            }

            bool isCreatedSomeStack = false;
            for (int i = 0; i < armyDescr.stacks.Count; ++i) 
            {
                SharedTypes.StackDescription stDescr = armyDescr.stacks[i];

                // Empty slots (count 0, or creature_id of uint.MaxValue) are skipped. Example:
                // slot 0 empty and slot 1 used puts the stack at spawn index 1.
                if (stDescr.count == 0 || stDescr.creature_id == uint.MaxValue) {
                    continue;
                }

                Battle1.Neighbors dir = Battle1.Neighbors.MAX_VAL;
                // dir starts at MAX_VAL and is set by getSpawnCell together with the cell.
                CellBase spawnCell = arenaBoardBase.getSpawnCell(player.startSide, (uint)i, out dir);
                if (spawnCell == null) {
                    _log.Error("BattleLogic._createPlayerArmy()- Can't get spawn cell for side={0} slotIndex={1}", player.startSide, i);
                    return false;
                }

                if (spawnCell.isBusy) 
                {
                    _log.Error("Spawn cellId={0} already busy for side={1} slotIndex={2}", spawnCell.id, player.startSide, i);
                    return false;
                }

                UnitStackBase stack = UnitStackBase.createPlayer(player, spawnCell, stDescr, this, getNextStackId(), dir);
                if (stack == null) {
                    _log.Error("Can't create stack by creatureId={0}, playerObjectId={1}, battleId={2}",
                        stDescr.creature_id, player.objectId, battleId);
                    return false;
                }

                // The slot index is stored so the stack stays tied to its entry in the army
                // description.
                stack.setIndexInStackDescr(i);
                if (!stackContainer.addStack(stack)) {
                    _log.Error("Can't added stack index={0} in 'stackContainer', creatureId={1}, playerObjectId={2}, battleId={3}",
                        i, stDescr.creature_id, player.objectId, battleId);
                    return false;
                }
                isCreatedSomeStack = true;
            }

            if (!isCreatedSomeStack) {
                _log.Error("Not found created units, playerObjectId={0}, battleId={1}", player.objectId, battleId);
            }

            return isCreatedSomeStack;
        }
        /// <summary>
        /// Creates mob stacks in list order on remapped spawn indexes. A missing or busy spawn cell
        /// aborts the whole army. A stack that cannot be created, has no units or cannot be added
        /// is skipped and the rest go on. It returns whether any stack was created.
        /// </summary>
        private bool _createMobArmy(ArmyOwnerMob mob, List<SharedTypes.StackDescription> list)
        {
            // test stacks count
            uint listCount = (uint)list.Count;
            if (listCount == 0) {
                _log.Error("Mob army count is zero, objectId={0}, battleId={1}", mob.objectId, battleId);
                return false;
            }

            bool isCreatedSomeStack = false;
            for (int i = 0; i < listCount; ++i)
            {
                SharedTypes.StackDescription stDescr = list[i];

                Battle1.Neighbors dir = Battle1.Neighbors.MAX_VAL;
                // Mob slots are remapped before the lookup; see _remapMobSpawnIndex.
                CellBase spawnCell = arenaBoardBase.getSpawnCell(mob.startSide, _remapMobSpawnIndex(i), out dir);
                if (spawnCell == null) {
                    _log.Error("BattleLogic._createMobArmy()- Can't get spawn cell for side={0} slotIndex={1}", mob.startSide, i);
                    return false;
                }
                if (spawnCell.isBusy) 
                {
                    _log.Error("Spawn cellId={0} already busy for side={1} slotIndex={2}", spawnCell.id, mob.startSide, i);
                    return false;
                }

                UnitStackBase stack = UnitStackBase.createMob(mob, spawnCell, stDescr, this, getNextStackId(), dir);
                if (stack == null) {
					_log.Error("Error create creatureId={0} for mob objectId={1}, battleId={2}",
                        list[i].creature_id, mob.objectId, battleId);
                    // Unlike player armies, a bad mob stack is skipped, not fatal.
                    continue;
                }
                if (stack.currCount <= 0) {
					_log.Error("Zero units in stack, creatureId={0} for mob objectId={1}, battleId={2}",
                        list[i].creature_id, mob.objectId, battleId);
                    continue;
                }
                if (!stackContainer.addStack(stack)) {
					_log.Error("Can't add stack mob in 'stackContainer', creatureId={0}, mob objectId={1}, battleId={2}",
                        list[i].creature_id, mob.objectId, battleId);
                    continue;
                }

                isCreatedSomeStack = true;
            }

            if (!isCreatedSomeStack) {
				_log.Error("Error create army mob mob objectId={0}, battleId={1}", mob.objectId, battleId);
            }
            return isCreatedSomeStack;
        }

        /// <summary>
        /// Swaps spawn slots for mobs: 0 becomes 2, 2 becomes 3, 3 becomes 0, and every other index
        /// is unchanged, so 0 to 3 map one-to-one.
        /// </summary>
        uint _remapMobSpawnIndex(int spawnIndex)
        {
            uint res = (uint)spawnIndex;
            if (0 == spawnIndex) { res = 2; }
            else if (2 == spawnIndex) { res = 3; }
            else if (3 == spawnIndex) { res = 0; }

            return res;
        }

        /// <summary>
        /// Places each pawn on the cell named in its info. Outside async PvP the cell must allow
        /// pawns and be impassable to everyone, and the facing comes from the cell; in async PvP
        /// the facing comes from the info. The facing must be valid and the cell free. Each placed
        /// pawn turns its cell passable for all.
        /// </summary>
        private bool _createPawnArmy(ArmyOwnerPawn pawnOwner)
        {
            // test stacks count
            uint count = (uint)pawnOwner.army.Count;
            if (0 == count) {
                _log.ErrorA("BattleLogic._createPawnArmy(): pawn army count is zero, side={0}, objectId={1}, battleId={2}", 
                                            pawnOwner.startSide, pawnOwner.objectId, battleId);
                return false;
            }

            bool isCreatedSomeStack = false;
            for (int i = 0; i < count; ++i)
            {
                BattleClientProtocol.PawnInfo pawnInfo = pawnOwner.army[i];
                // Pawns use fixed cell ids from the init data, not spawn slots, so no remapping
                // applies.
                CellBase spawnCell = arenaBoardBase.getCellById(pawnInfo.cellId);
                if (null == spawnCell) {
					_log.ErrorA("BattleLogic._createPawnArmy(): Can't get spawn cell for pawn side={0} cellId={1}", 
                                            pawnOwner.startSide, pawnInfo.cellId);
                    return false;
                }

                Battle1.Neighbors dir = pawnInfo.aPvpDir;
                // Every mode except async PvP counts as PvP here, including PvE and the tutorials.
                if (!isAsyncPvp) // PvP
                {
                    if (!spawnCell.canBePawn)
                    {
                        _log.ErrorA("BattleLogic._createPawnArmy(): CellId={0} for pawn not set as 'canBePawn', arenaGrid={1}",
                                                                        spawnCell.id, arenaBoardBase.arenaGridName);
                        return false;
                    }
                    if (spawnCell.passability != Battle1.Passability.PASS_FOR_NOBODY)
                    {
                        _log.ErrorA("BattleLogic._createPawnArmy(): CellId={0} have passability={1}, arenaGrid={2}", 
                                                                        spawnCell.id, spawnCell.passability, arenaBoardBase.arenaGridName);
                        return false;
                    }

                    // Outside async PvP the facing from the data is replaced by the cell's
                    // dirToNeighbor.
                    dir = spawnCell.dirToNeighbor;
                }
                // Valid facings are 0 up to MAX_VAL exclusive; MAX_VAL itself means no direction
                // is set.
                if (dir < 0 || dir >= Neighbors.MAX_VAL)
                {
                    _log.ErrorA("BattleLogic._createPawnArmy(): not set direction for pawn cellId={0}, arenaGrid={1}", 
                                                                            spawnCell.id, arenaBoardBase.arenaGridName);
                    return false;
                }

                if (spawnCell.isBusy)
                {
                    _log.ErrorA("BattleLogic._createPawnArmy(): Spawn cellId={0} already busy for side={1}", 
                                                                        spawnCell.id, pawnOwner.startSide);
                    return false;
                }

                UnitStackBase stack = UnitStackBase.createPawn(pawnOwner, spawnCell, this, getNextStackId(), dir, pawnInfo);
                if (stack == null) {
                    _log.ErrorA("BattleLogic._createPawnArmy(): Error create pawn creatureId={0} for pawnOwner objectId={1}, battleId={2}",
                        pawnInfo.creatureId, pawnOwner.objectId, battleId);
                    continue;
                }
                // A pawn stack must hold exactly one unit; any other count skips it.
                if (stack.currCount != 1) {
                    _log.ErrorA("BattleLogic._createPawnArmy(): Pawn can be one in stack, creatureId={0} for pawn objectId={1}, battleId={2}",
                        pawnInfo.creatureId, pawnOwner.objectId, battleId);
                    continue;
                }

                // change params for PvP async
                if (isAsyncPvp)
                {
                    // Parameter changes from the init data apply only in async PvP, before the
                    // stack is added.
                    stack.changeParam(pawnInfo.changedParamsList);
                }

                if (!stackContainer.addStack(stack)) {
                    _log.ErrorA("BattleLogic._createPawnArmy(): Can't add pawn in 'stackContainer', creatureId={0}, pawn objectId={1}, battleId={2}",
                        pawnInfo.creatureId, pawnOwner.objectId, battleId);
                    continue;
                }

                // Changed only after the stack is in stackContainer; a skipped pawn leaves its
                // cell impassable to everyone.
                spawnCell.setPassability(Battle1.Passability.PASS_FOR_ALL);
                isCreatedSomeStack = true;
            }
            // At least one placed pawn is required; otherwise addPawn reports the owner as failed.
            if (!isCreatedSomeStack) {
				_log.ErrorA("BattleLogic._createPawnArmy(): Error create army pawn side={0}, objectId={1}, battleId={2}", 
                                            pawnOwner.startSide, pawnOwner.objectId, battleId);
            }
            return isCreatedSomeStack;
        }
        #endregion

        #region WaveMode
        /// <summary>
        /// Spawns one wave for a mob during the battle. It uses special spawn cells on remapped
        /// slots and the stack ids from the wave data. Each stack gets its loot, is added to the
        /// container, gets a model from the arena and a temp-log line, and is appended to mob.army.
        /// </summary>
        public void addMobWave(SharedTypes.WaveData waveData, ArmyOwnerMob mob, uint armyTemplateId)
        {
            uint listCount = (uint)waveData.army.Count;
            for (int i = 0; i < listCount; ++i)
            {
                SharedTypes.WaveData.WaveStackDescription stDescr = waveData.army[i];

                Battle1.Neighbors dir = Battle1.Neighbors.MAX_VAL;
                // Uses the special spawn cells, not the ones used for the starting armies.
                CellBase spawnCell = arenaBoardBase.getSpecialSpawnCell(mob.startSide, _remapMobSpawnIndex(i), out dir);
                if (spawnCell == null)
                {
                    _log.Error("BattleLogic.addMobWave(): Can't get spawn cell for side={0} slotIndex={1} armyTemplateId={2} wave={3}", mob.startSide, i, armyTemplateId, waveData.waveNum);
                    // A missing spawn cell ends the whole wave; stacks already added stay.
                    return;
                }

                SharedTypes.StackDescription data = new SharedTypes.StackDescription(stDescr.creatureId, stDescr.count);
                // Stack ids come from the wave data, not getNextStackId, so they match the
                // server's ids.
                UnitStackBase stack = UnitStackBase.createMob(mob, spawnCell, data, this, stDescr.stackId, dir);
                if (stack == null)
                {
                    _log.Error("BattleLogic.addMobWave(): Error create creatureId={0} for wave={1} armyTemplateId={2}",
                        stDescr.creatureId, waveData.waveNum, armyTemplateId);
                    continue;
                }
                if (stack.currCount <= 0)
                {
                    _log.Error("BattleLogic.addMobWave(): Zero units in stack, creatureId={0} for wave={1} armyTemplateId={2}",
                        stDescr.creatureId, waveData.waveNum, armyTemplateId);
                    continue;
                }

                // Loot is attached before the stack is added to the container.
                stack.setLootInfo(stDescr.lootItems);

                if (!stackContainer.addStack(stack))
                {
                    _log.Error("BattleLogic.addMobWave(): Can't add stack mob in 'stackContainer', creatureId={0}, mob objectId={1}, for wave={1} armyTemplateId={2}", 
                                                           stDescr.creatureId, mob.objectId, waveData.waveNum, armyTemplateId);
                    continue;
                }

                // add unit in arena
                bool resGenUnitModel = arena.createForWaveMode(stack, true);
                // A failed model is only logged; the logic stack stays in the container.
                if (!resGenUnitModel)
                {
                    _log.Error("BattleLogic.addMobWave(): Error create unit '{0}', creatureId={1}, wave={2}, armyTemplateId={3}"
                        , stack.unitBase.unitDescription.atomName, stack.unitBase.creatureId, waveData.waveNum, armyTemplateId);
                }

                // add tempLog
                string tempLogStr = Common.TextManager.Singleton.ParseAndFormat("ArenaWaveLog", mob.name, stack.unitBase.name, stack.currCount);
                // The temp-log line reports the mob's name, the creature's name and the unit
                // count.
                arena.tempLog.AddItem(4, tempLogStr, true);

                // save new circle data
                mob.army.Add(data);
            }
        }
        #endregion
    }
}
