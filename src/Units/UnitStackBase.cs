/*
 * Represents one battle stack: a count of identical creatures that share one pooled health value,
 * a board cell, an owning army and the ability state attached to it. Static factories build stacks
 * for players, mobs and pawns through one shared initializer. That initializer resolves the
 * creature description, places the stack on its spawn cell and fills its health from the
 * description. During battle, `changeHeal` turns every damage or heal into a new count and
 * top-unit health, and handles death: it frees the cell, clears effects, updates the turn queue
 * and hands out loot. Each time a stack enters or leaves a cell, `_onMove` re-checks the ability
 * changers of the stack and of its enemy neighbours. `synchro` overwrites the whole state from a
 * transport `UnitData` snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using RPG;
using Common;
using Network;
using Protocol;
using Battle;
using Loot;
using Common.Logger;
using DataStructs;
using Battle1;
using BattleClientProtocol;
using BattleLogic1;
using DataStructs.UpgradeUnit;
using Gui;

namespace Units
{
    public class UnitStackBase
    {
        //кто вошел в массив
        internal bool markForChainAbil;

        /// <summary>
        /// Health of the top creature only; the stack's pooled health is maxHealth * (currCount -
        /// 1) + _health, so it ranges from 1 to maxHealth while the stack is alive.
        /// </summary>
        private uint _health;
        /// <summary>
        /// Cell the stack occupies while alive; it is set to null on death, when the same cell
        /// moves to `_deadCell`.
        /// </summary>
        private CellBase _cell;
        /// <summary>
        /// Cell where the stack died; resurrection reads it back, so it must stay non-null while
        /// the stack is dead.
        /// </summary>
        private CellBase _deadCell;
        private uint _id;

        public Battle.UnitStack unitModel;

        /// <summary>
        /// Only sets defaults; a usable stack comes from the static factories, which also assign
        /// the id, cell, count and owner.
        /// </summary>
        public UnitStackBase(BattleLogic bl)
        {
            _initBaseDecl(bl);
        }

        #region static
        private static readonly Logger _log = Logger.get(typeof(UnitStackBase));

        public static UnitStackBase createPlayer(ArmyOwnerPlayer player, CellBase spawnCell,
                                                SharedTypes.StackDescription stackDesc, BattleLogic bl, uint stackId, Neighbors spawnDir)
        {
            // Player stacks pass the hero's upgrade list and equipment, so the resolved creature
            // description reflects the hero's upgrades.
            var uStack = _create(player.objectId, spawnCell, player.startSide, stackDesc.creature_id, bl, stackDesc.count, player, player.battleHeroDesc.listUpgradeCreatures, stackId, spawnDir, player.battleHeroDesc.equipment);
            if (null == uStack)
                _log.Error("UnitStackBase.createPlayer(): - Error create unit stack.");

            return uStack;
        }

        public static UnitStackBase createMob(ArmyOwnerMob mob, CellBase spawnCell, SharedTypes.StackDescription stackDesc, BattleLogic bl, uint stackId, Neighbors spawnDir)
        {
            // Mobs use the plain creature description, with no upgrades or equipment.
            var uStack = _create(mob.objectId, spawnCell, mob.startSide, stackDesc.creature_id, bl, stackDesc.count, mob, null, stackId, spawnDir, null);
            if (null == uStack)
                _log.Error("UnitStackBase.createMob(): - Error create unit stack.");

            return uStack;
        }

        public static UnitStackBase createPawn(ArmyOwnerPawn pawnOwner, CellBase spawnCell, BattleLogic bl, uint stackId, Neighbors spawnDir, PawnInfo pi)
        {
            // A pawn is always a single creature; its `PawnInfo` is attached only when creation
            // succeeded.
            var uStack = _create(pawnOwner.objectId, spawnCell, pawnOwner.startSide, pi.creatureId, bl, 1, pawnOwner, null, stackId, spawnDir, null);
            if (null == uStack)
                _log.Error("UnitStackBase.createPawn(): - Error create pawn.");
            else
                uStack.setPawnInfo(pi);

            return uStack;
        }

        /// <summary>
        /// Returns null on any failure without touching the board, and each caller logs the error.
        /// On success the spawn cell's `stackId` points at the new stack.
        /// </summary>
        private static UnitStackBase _create(ObjectId objectId, CellBase spawnCell, SideType startSide,
               uint creatureId, BattleLogic bl, uint count, ArmyOwnerBase armyOwner, SharedTypes.UpgradeUnitDataList upgrDataList, uint stackId, Neighbors spawnDir, SharedTypes.HeroEquipment equipment)
        {
            if (!ArmyUnit.isInit)
            {
                _log.Error("'DataStructs.ArmyUnit' not init, battleId={0}", bl.battleId);
                return null;
            }

            ArmyUnit au = UpgradeUnitManager.getInstanceDescription(creatureId, upgrDataList, equipment);

            if (null == au)
            {
                _log.Error("Can't get ArmyUnitsDescription by id={0}", creatureId);
                return null;
            }

            var uStack = new UnitStackBase(bl);

            // Unit data must be set before `maxHealth` is read below; otherwise the stack would
            // start with the default health.
            if (!uStack.unitBase.setUnitData(au, armyOwner))
            {
                _log.ErrorA("UnitStackBase._create(): Can't set unit data for creatureId={0}", creatureId);
                return null;
            }

            uStack._id = stackId;
            uStack.currCount = (int)count;
            uStack._cell = spawnCell;
            // Must follow the `_id` assignment. A cell `stackId` of 0 marks the cell as empty, as
            // the move assertions and neighbour scans assume.
            uStack._cell.stackId = uStack.id;
            uStack._deadCell = null;
            uStack._health = uStack.unitBase.maxHealth;
            uStack.armyOwner = armyOwner;

            uStack.controllerId = ObjectId.invalidId;
            uStack.direction = spawnDir;
            uStack.owner = objectId;
            uStack.startSide = startSide;
            // `startCount` is the upper bound for healing, because `changeHeal` never restores
            // more creatures than the stack spawned with.
            uStack.startCount = uStack.currCount;

            // Passive effects are applied only after the owner, side and count are set, so they
            // see the final stack state.
            uStack.affectedAbilities.affectedPassive.applyPassiveEffect();

            // Only mobs, pawns and fake players get a tactic id here; human players keep 0.
            if (armyOwner.isMob || armyOwner.isPawn || armyOwner.isFakePlayer)
                uStack.tacticId = au.tacticId;

            return uStack;
        }

        #endregion




        //представление лута для клиентов
        public List<BattleLootInfo.Item> lootItems { get; private set; }

        public void setLootInfo(List<BattleLootInfo.Item> items)
        {
            lootItems = items;
        }

        public void setTypeInQueue(Battle1.QueueSteps.QueueType type)
        {
            typeInQueue = type;
        }


        //применение баффов
        public void incParamVal(List<ClientAPvpInfo.BuffInfo> buffs)
        {
            if (null == buffs || 0 == buffs.Count)
                return;

            buffs.ForEach((b) =>
            {
                if (null == b.changedParams || 0 == b.changedParams.Count)
                    return;

                b.changedParams.ForEach((cp) =>
                {
                    switch (cp.paramType)
                    {
                        case PawnInfo.ChangedParam.ParamType.Defence:
                            {
                                int v = unitBase.defence;
                                unitBase.setParam(RpgParams.Defence, v + cp.value);
                                break;
                            }
                        default:
                            {
                                _log.Error("UnitStackBase.addParamVal(): try increment unknown param='{0}', value={1}, creatureId={2}", cp.paramType, cp.value, unitBase.creatureId);
                                break;
                            }
                    }
                });
            });
        }

        /// <summary>
        /// Applies the absolute delta first and then the percentage. For example, old 20, absDelta
        /// 5 and relDelta 20 give (20 + 5) * 1.2 = 30. `Convert.ToInt32` rounds to the nearest
        /// integer, with halves going to even. The stored value is returned.
        /// </summary>
        public int incParamBaseVal(RpgParams paramType, int absDelta, int relDelta)
        {
            float oldVal = unitBase.getParam(paramType);
            float koef = relDelta / 100.0f + 1;
            unitBase.setParam(paramType, System.Convert.ToInt32((oldVal + absDelta) * koef));

            return unitBase.getParam(paramType); ;
        }

        /// <summary>
        /// Replaces the listed stats outright instead of adding to them. Entries with a value of 0
        /// or less are skipped silently.
        /// </summary>
        public void changeParam(List<PawnInfo.ChangedParam> listParams)
        {
            if (null == listParams || 0 == listParams.Count)
                return;

            listParams.ForEach(d =>
            {
                if (d.value > 0)
                {
                    switch (d.paramType)
                    {
                        case PawnInfo.ChangedParam.ParamType.Damage_Min:
                        case PawnInfo.ChangedParam.ParamType.Damage_Max:
                            {
                                _changeDamageValueForFirstAbility(d.value, d.paramType == PawnInfo.ChangedParam.ParamType.Damage_Min);
                                break;
                            }
                        case PawnInfo.ChangedParam.ParamType.Health:
                            {
                                // Sets the top creature's current health together with the
                                // maximum, so the stack starts that unit at full health under the
                                // new cap.
                                _health = (uint) d.value;
                                unitBase.setParam(RpgParams.MaxHealth, d.value);                               
                                break;
                            }
                        default:
                            {
                                _log.Error("UnitStackBase.changeParam(): try canged unknown param='{0}', value={1}, creatureId={2}", d.paramType, d.value, unitBase.creatureId);
                                break;
                            }
                    }
                }
            });
        }

        /// <summary>
        /// Expects the stack to be dead. It dereferences `_deadCell` and puts the stack back on
        /// that cell with `count` creatures and a full top unit, while `startCount` stays
        /// unchanged. `_onMove` runs before the client command is queued, so ability changers are
        /// already refreshed.
        /// </summary>
        public void resurrect(int count, string effect)
        {
            currCount = count;
            _health = unitBase.maxHealth;
            _cell = _deadCell;
            _cell.stackId = id;
            _deadCell = null;
            _onMove(null, _cell);
            bl.addCmdActionResurrectForce(this, effect);
        }

        /// <summary>
        /// Works only when the default ability is a damage ability. In any other case it logs and
        /// leaves the stats as they were.
        /// </summary>
        private void _changeDamageValueForFirstAbility(int newDamage, bool isMinDamage)
        {
            if (unitBase.defaultAbility == null)
            {
                _log.Error("UnitStackBase._changeDamageValueForFirstAbility(): not found default ability for creatureId={0}", unitBase.creatureId);
                return;
            }

            if (unitBase.defaultAbility.classAbility != ClassAbility.Damage)
            {
                _log.Error("UnitStackBase._changeDamageValueForFirstAbility(): default ability have not damage type, creatureId={0}", unitBase.creatureId);
                return;
            }

            var defAbilDmg = (DamageAbility)unitBase.defaultAbility;
            if (isMinDamage)
                defAbilDmg.damageMin = newDamage;
            else
                defAbilDmg.damageMax = newDamage;
        }

        public List<BattleClientProtocol.AbilData> getCopyAffectedForWordShapshot()
        {
            return affectedAbilities.getCopyAffectedForWordShapshot();
        }

        /// <summary>
        /// A dead stack reports its death cell, so position lookups still work for corpses.
        /// </summary>
        public CellBase getPlaceCellRef()
        {
            if (isDead)
                return deadCell;

            return cell;
        }

        public int getPlaceCellId()
        {
            // -1 means the stack has no cell in either state.
            int cellId = -1;
            var ceil = getPlaceCellRef();
            if (null != ceil)
                cellId = ceil.id;
            return cellId;
        }

        public List<BattleClientProtocol.AbilCooldownData> getCopyAbilityCooldowns()
        {
            return unitBase.cooldownsChecker.getCopyCooldowns();
        }

        public List<int> getCopyParams()
        {
            return unitBase.getCopyAllParams();
        }

        public List<BattleLootInfo.Item> getCopyLootInfo()
        {
            var res = Copy.Copy.getListCopy(lootItems);            
            return res;
        }

        #region logic
        public Protocol.ObjectId owner { get; private set; }
        public uint id { get { return _id; } }
        public UnitBase unitBase { get; private set; }
        public int currCount { get; private set; }
        public int startCount { get; private set; }
        public uint currHealth { get { return _health; } }
        public bool isDead { get { return 0 == currCount; } }

        /// <summary>
        /// A stack under another army owner's control fights for that owner's start side. If the
        /// controller id is invalid or cannot be resolved, the stack's own start side is used.
        /// </summary>
        public SideType realSide
        {
            get
            {
                var retSide = startSide;
                if (ObjectId.invalidId != controllerId)
                {
                    var controller = bl.armyOwnerContainer.getArmyOwnerById(controllerId);
                    if (null != controller)
                        retSide = controller.startSide;
                }
                return retSide;
            }
        }

        public SideType startSide { get; private set; }
        public ObjectId controllerId { get; private set; }       
        public CellBase cell { get { return _cell; } }
        public CellBase deadCell { get { return _deadCell; } }
        /// <summary>
        /// A stack can act only if it is alive and not stunned or shocked.
        /// </summary>
        public bool canStep { get { if (isDead) return false; return !affectedAbilities.isStunOrShock(); } }
        public Neighbors direction { get; private set; }
        public bool isPlayer { get { return armyOwner.isPlayer; } }
        public bool isMob { get { return armyOwner.isMob; } }
        public bool isPawn { get { return armyOwner.isPawn; } }
        public string ownerName { get; private set; }
        public AffectedAbilities affectedAbilities { get; private set; }
        public Battle1.QueueSteps.QueueType typeInQueue { get; private set; }
        public ArmyOwnerBase armyOwner { get; private set; }
        public ArmyOwnerPlayer armyOwnerPlayer { get { return armyOwner as ArmyOwnerPlayer; } }
        public ArmyOwnerMob armyOwnerMob { get { return armyOwner as ArmyOwnerMob; } }
        public ArmyOwnerPawn armyOwnerPawn { get { return armyOwner as ArmyOwnerPawn; } }
        public int indexInStackDescr { get; private set; }
        public BattleLogic bl { get; private set; }
        internal ControlImmune controlImmune { get; private set; }
        public uint tacticId { get; private set; }                 //уникальный идентификатор тактики в рамках боя
        public PawnInfo pawnInfo { get; private set; }

        public void setPawnInfo(PawnInfo pawnInfo)
        {
            this.pawnInfo = pawnInfo;
        }

        public void setIndexInStackDescr(int index)
        {
            indexInStackDescr = index;
        }

        /// <summary>
        /// Перемещение стека на новую клетку для продолжения жизни.
        /// </summary>
        public void moveToCellForLife(CellBase newCell)
        {
            _log.Assert(null != newCell, "StackCell can't be null.");
            _log.Assert(0 == newCell.stackId, "Try set stack(id={0}) in bysy cell(id={1}) stackId={2}", id, newCell.id, newCell.stackId);

            _log.Assert(null != _cell, "Current stack cell can't be null.");
            
            var prevCell = _cell;
            _cell.stackId = 0;
            _cell = newCell;
            _cell.stackId = id;

            _onMove(prevCell, newCell);
        }

        public void setDirection(Neighbors newDir)
        {
            direction = newDir;
        }

        public void changeHeal(float delta, UnitStackBase caster, AbilityBase castAbil, out int realDeltaHeal)
        {
            // The float is rounded with `Convert.ToInt32` and passed to the integer overload.
            changeHeal(System.Convert.ToInt32(delta), caster, castAbil, out realDeltaHeal);
        }

        /// <summary>
        /// Negative deltas are damage and positive deltas are healing. The result is the
        /// pooled-health change that was actually applied. Damage first tries to wake a stunned
        /// stack. A non-resurrecting heal only tops up the top creature, while every other change
        /// is applied to the pooled health and split back into count and top-unit health.
        /// </summary>
        public void changeHeal(int delta, UnitStackBase caster, AbilityBase castAbil, out int realDeltaHeal)
        {
            if (isDead)
            {
                realDeltaHeal = 0;
                _log.Error("Try cange health to dead stackId={0}", id);
                return;
            }

            if (delta == 0)
            {
                realDeltaHeal = 0;
                return;
            }

            if (delta < 0)
                _tryRemoveStun();

            if (_changeHealAsResurrectionHelper(delta, castAbil, out realDeltaHeal))
                return;

            int maxUnitHealth = (int)unitBase.maxHealth;
            // For example, maxHealth 10, 3 creatures and top health 4 give 24 pooled health.
            int commonHealth = maxUnitHealth * (currCount - 1) + (int)_health;
            int commonHealthOld = commonHealth;

            commonHealth += delta;

            //все умерли
            if (commonHealth <= 0)
            {
                _killNotification(caster, currCount);
                currCount = 0;
                _health = 0;
                _cell.stackId = 0;
                _deadCell = _cell;
                _cell = null;
                _onDead();
                _removeAllAffected();
                bl.checkBattleFinish(caster, this);

                if (typeInQueue != Battle1.QueueSteps.QueueType.None)
                {
                    // The current mover only gets its turn ended; any other stack in the queue is
                    // removed from it.
                    if (bl.roundSystem.currMover.stack != null
                        && id == bl.roundSystem.currMover.stack.id)
                    {
                        bl.roundSystem.currMover.endStep = true;
                    }
                    else
                    {
                        bl.roundSystem.queueSteps.remove(this);
                    }
                }

                // Reported loss is the whole remaining pool and not the raw delta. From 24 pooled
                // health, a delta of -100 reports -24.
                realDeltaHeal = -commonHealthOld;

                _tryAddLootToPlayer(caster);
                bl.armyOwnerContainer.enumPlayer((pl) => pl.runesInBattle.onAfterKill(caster, this));

                return;
            }
            
            //1 юнит без полного хп
            if (commonHealth <= maxUnitHealth)
            {
                if (currCount > 1)
                    _killNotification(caster, currCount - 1);
                currCount = 1;
                _health = (uint)commonHealth;
                realDeltaHeal = (int)(commonHealth - commonHealthOld);
                return;
            }
            

            //хил на много юнитов
            if (commonHealth >= maxUnitHealth * startCount)
            {
                currCount = startCount;
                _health = (uint)maxUnitHealth;
                realDeltaHeal = (int)(maxUnitHealth * startCount - commonHealthOld);
                return;
            }

            //hp bar
            int currCountOld = currCount;
            // An exact multiple leaves a full top creature, not an extra one at 0 health. For
            // example, a pool of 30 with max 10 gives 30/10 + 1 = 4 with remainder 0, which
            // becomes 3 creatures at 10 health.
            currCount = commonHealth / maxUnitHealth + 1;
            _health = (uint)(commonHealth % maxUnitHealth);
            if (_health == 0)
            {
                currCount -= 1;
                _health = (uint)maxUnitHealth;
            }

            int diff = currCountOld - currCount;
            if (diff > 0)
            {                
                _killNotification(caster, diff);
            }
            realDeltaHeal = (int)(commonHealth - commonHealthOld);
        }

        /// <summary>
        /// Predicts the casualties for the two ends of a damage range without changing state. The
        /// values are added to the pooled health just like `changeHeal` deltas, so losses come from
        /// negative inputs. For example, pool 24, max 10, count 3 and -15 leave 1 survivor, so the
        /// count is 2.
        /// </summary>
        public void preCalcLosses(int minDmg, int maxDmg, out int minCnt, out int maxCnt)
        {
            int unitHealth = (int)unitBase.maxHealth;
            int commonHealth = unitHealth * (currCount - 1) + (int)_health;

            minCnt = currCount - _preCalcChangeHeal(commonHealth, unitHealth, minDmg);
            maxCnt = currCount - _preCalcChangeHeal(commonHealth, unitHealth, maxDmg);
        }

        /// <summary>
        /// Mirrors the count rules of `changeHeal`, including the capping at `startCount` and the
        /// exact-multiple case.
        /// </summary>
        private int _preCalcChangeHeal(int commonHeal, int maxCreatureHeal, int deltaHeal)
        {
            int res = commonHeal + deltaHeal;
            //все умерли
            if (res <= 0)
                return 0;

            //1 юнит без полного хп
            if (res <= maxCreatureHeal)
                return 1;


            //хил на много юнитов
            if (res >= maxCreatureHeal * startCount)
                return startCount;

            //hp bar
            int count = res / maxCreatureHeal + 1;
            if (0 == res % maxCreatureHeal)
                --count;

            return count;
        }

        /// <summary>
        /// Falls back to level 1 and logs an error when the owner is not a player, mob or pawn.
        /// </summary>
        public uint getOwnerLevel()
        {
            uint level = 1;
            if (armyOwner.isPlayer)
            {
                level = armyOwnerPlayer.battleHeroDesc.level;
            }
            else if (armyOwner.isMob)
            {
                level = armyOwnerMob.level;
            }
            else if (armyOwner.isPawn)
            {
                level = armyOwnerPawn.level;
            }
            else
            {
                _log.Error("UnitStackBase.getOwnerLevel(): can't determine armyOwner (player/mob/pawn)");
            }

            return level;
        }

        /// <summary>
        /// Counts living adjacent stacks whose real side differs from this stack's side. Neutral
        /// stacks are counted here, while `getNearestEnemy` excludes them.
        /// </summary>
        public uint getEnemySurroundCount()
        {
            if (isDead)
                return 0;

            uint count = 0;
            CellBase cl;
            UnitStackBase us;
            // Steps through the first six direction values starting at `RIGHT_UP`, using them as
            // indices into the cell's neighbour array.
            for (Neighbors dir = Battle1.Neighbors.RIGHT_UP; (int)dir < 6; ++dir)
            {
                cl = cell.neighbors[(int)dir];
                if (null != cl && cl.isBusy)
                {
                    us = bl.stackContainer.getStackById(cl.stackId);
                    if (null != us && !us.isDead && us.realSide != realSide)
                        ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns null for a dead stack or when no enemy is reachable. Neutral stacks are skipped.
        /// Pairs whose distance cannot be computed are ignored, and because the comparison is
        /// strict, the first stack found wins a tie.
        /// </summary>
        public UnitStackBase getNearestEnemy()
        {
            uint minDist = UInt32.MaxValue;
            UnitStackBase res = null;
            if (isDead)
            {
                _log.Error("UnitStackBase.getNearestEnemy(): Can't find enemy for dead stack.");
                return res;
            }

            bl.stackContainer.enumStacks((us) =>
                !us.isDead && us.realSide != realSide && Battle1.SideType.NEUTRAL != us.realSide,
                (us) =>
                {
                    uint tempDist;
                    if (bl.arenaBoardBase.getDistanceBetweenCell(cell, us.cell, out tempDist) && minDist > tempDist)
                    {
                        minDist = tempDist;
                        res = us;
                    }
                },
                false
            );

            return res;
        }
        #endregion

        #region private
        /// <summary>
        /// These setters write the raw fields only, without updating cell occupancy or ability
        /// changers.
        /// </summary>
        internal void _internalSetCell(CellBase cell)
        {
            _cell = cell;
        }
        internal void _internalSetDeadCell(CellBase cell)
        {
            _deadCell = cell;
        }
        internal void _internalSetCurrHealth(uint val)
        {
            _health = val;
        }

        /// <summary>
        /// Damage wakes a stunned or shocked stack through `checkAndDelSleep`.
        /// </summary>
        private void _tryRemoveStun()
        {
            if (affectedAbilities.isStunOrShock())
                affectedAbilities.checkAndDelSleep();
        }

        /// <summary>
        /// Returns true only when a heal, heal-over-time or health-vampiric ability without
        /// resurrection heals the stack. In that case only the top creature is topped up, so dead
        /// creatures stay dead. For example, with top health 7 of 10 and delta 5, health becomes 10
        /// and the result is 3.
        /// </summary>
        private bool _changeHealAsResurrectionHelper(int delta, RPG.AbilityBase castAbil, out int realDeltaHeal)
        {
            realDeltaHeal = 0;
            bool res = false;
            bool isResurrection = false;
            if (_checkIsResurrectionAbil(castAbil, out isResurrection) && !isResurrection)
            {
                if (delta < 0)
                    return false;

                //Resurrection
                uint maxHealth = unitBase.maxHealth;
                uint oldHealth = _health;
                _health += (uint)delta;
                if (_health > maxHealth)
                    _health = maxHealth;

                realDeltaHeal = (int)(_health - oldHealth);

                res = true;
            }

            return res;
        }

        /// <summary>
        /// The first result tells whether the ability is a healing kind at all; `isResurrection` is
        /// meaningful only when it is true. A vampiric ability counts only when it drains maximum
        /// health.
        /// </summary>
        private bool _checkIsResurrectionAbil(AbilityBase castAbil, out bool isResurrection)
        {
            isResurrection = false;
            bool res = false;
            if (null != castAbil)
            {
                if (castAbil.classAbility == ClassAbility.Healing)
                {
                    HealAbility abilHeal = (HealAbility)castAbil;
                    isResurrection = abilHeal.isResurrection;
                    res = true;
                }
                else if (castAbil.classAbility == ClassAbility.Hot)
                {
                    HotAbility abilHot = (HotAbility)castAbil;
                    isResurrection = abilHot.isResurrection;
                    res = true;
                }
                else if (castAbil.classAbility == ClassAbility.Vampiric)
                {
                    VampiricAbility abilVampyr = (VampiricAbility)castAbil;
                    //вампирится нужно только хп
                    if (abilVampyr.vampiredParam == RpgParams.MaxHealth)
                    {
                        isResurrection = abilVampyr.isResurrection;
                        res = true;
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Ability changer state is reset before neighbours are notified. Because `newCell` is
        /// null, only the enemies around the death cell are re-checked.
        /// </summary>
        private void _onDead()
        {
            unitBase.abilityChanger.reset();
            if (null != deadCell)
                _onMove(deadCell, null);
        }

        /// <summary>
        /// Captures the side once, before any neighbour updates. Only neighbours on a different
        /// real side are re-checked, and the stack re-checks itself only when it lands on a new
        /// cell.
        /// </summary>
        private void _onMove(CellBase prevCell, CellBase newCell)
        {
            var side = realSide;
            if (null != prevCell)
            {
                for (int i = 0; i < 6; ++i)
                {
                    var around = prevCell.neighbors[i];
                    if (null != around && 0 != around.stackId)
                    {
                        var us = bl.stackContainer.getStackById(around.stackId);
                        if (null != us && side != us.realSide)
                            us.unitBase.abilityChanger.check();
                    }
                }
            }


            if (null != newCell)
            {
                unitBase.abilityChanger.check();

                for (int i = 0; i < 6; ++i)
                {
                    var around = newCell.neighbors[i];
                    if (null != around && 0 != around.stackId)
                    {
                        var us = bl.stackContainer.getStackById(around.stackId);
                        if (null != us && side != us.realSide)
                            us.unitBase.abilityChanger.check();
                    }
                }
            }
        }

        private void _killNotification(UnitStackBase killer, int count)
        {
        }

        /// <summary>
        /// Clearing the controller makes `realSide` fall back to the start side for the dead stack.
        /// </summary>
        private void _removeAllAffected()
        {
            controllerId = ObjectId.invalidId;
            affectedAbilities.onDeathUnit();
            affectedAbilities.affectedPassive.delAll();
        }

        /// <summary>
        /// Loot goes only to a real, non-fake player who kills a stack of a different owner. Visual
        /// feedback is shown only when the killer belongs to the local current player. The ruby
        /// state moves from ShouldLooted to AlreadyLooted, so it is handed out once.
        /// </summary>
        private void _tryAddLootToPlayer(UnitStackBase killerStack)
        {
            if (null != killerStack && killerStack.isPlayer && !killerStack.armyOwnerPlayer.isFakePlayer)
            {
                // добавили инфу о луте
                if (null != lootItems && killerStack.owner != owner)
                {
                    killerStack.armyOwnerPlayer.addLootInfo(lootItems);

                    if (killerStack.owner == bl.arena.currPlayer.objectId)
                        _showLootedInfo();
                }

                if (ArmyOwnerPlayer.RubyLootState.ShouldLooted == killerStack.armyOwnerPlayer.rubyLootState)
                {
                    killerStack.armyOwnerPlayer.setLootedRubyState(ArmyOwnerPlayer.RubyLootState.AlreadyLooted);

                    if (killerStack.owner == bl.arena.currPlayer.objectId)
                        bl.arena.arenaHelper.showLootedRuby(SideType.DEFENDER == killerStack.startSide, this);
                }
            }
        }

        private void _showLootedInfo()
        {
            if (lootItems == null || lootItems.Count == 0)
                return;

            // Passed by reference through every item, so each fly-loot animation can see the cell
            // used by the previous one.
            CellBase prevLootCell = null;

            lootItems.ForEach(item =>
                {
                    var idesc = BattleLogic.getItemConstructor().getBaseItemDesc(item.id);
                    if (idesc == null)
                    {
                        _log.Error("UnitStackBase._showLootedInfo(): can't get item by id={0}.", item.id);
                        return;
                    }
                    
                    // Special-category items fly without notifying the workshop.
                    var needNotifyWorkshop = ItemDecl.ItemCategories.Special != idesc.category;
                    Battle1.FlyLootManager.startFlyLoot(bl.arena, item, this, needNotifyWorkshop, ref prevLootCell);
                    if (bl.arena.bl.isTutorial2Battle)
                        TutorialManager.Singleton.Show(TutorialPart.Resourses);

                    string logMessage = bl.arena.changedParamsParser.prepareLootData(idesc, this, item.count);
                    if (!string.IsNullOrEmpty(logMessage))
                        unitModel.showLogChat(logMessage);
                });
        }

        void _initBaseDecl(BattleLogic bl)
        {
            // Sentinel values mark an unplaced stack: an invalid owner, id 0 (which cells read as
            // empty), and MAX_VAL for side and direction.
            owner = ObjectId.invalidId;
            _id = 0;
            unitBase = new UnitBase(this);
            currCount = 0;
            startCount = 0;
            _health = 0;
            startSide = SideType.MAX_VAL;
            controllerId = ObjectId.invalidId;
            _cell = null;
            _deadCell = null;
            direction = Neighbors.MAX_VAL;
            ownerName = String.Empty;
            affectedAbilities = new AffectedAbilities(this);
            typeInQueue = Battle1.QueueSteps.QueueType.None;
            armyOwner = null;
            controlImmune = new ControlImmune(this);
            this.bl = bl;
            tacticId = 0;
            pawnInfo = null;
        }
        #endregion

        #region for transport manager
        /// <summary>
        /// Overwrites the local state from a transport snapshot. The count is applied first,
        /// because it decides whether the cell is the live cell or the death cell. The cell is
        /// claimed with the snapshot's `stackId` rather than `_id`.
        /// </summary>
        public void synchro(BattleClientProtocol.UnitData data, BattleLogic bl)
        {
            CellBase cell = bl.arenaBoardBase.getCellById(data.cellId);
            currCount = (int)data.currUnitCount;
            if (isDead)
            {
                _cell = null;
                _deadCell = cell;
            }
            else
            {
                _cell = cell;
                _cell.stackId = data.stackId;
                _deadCell = null;
            }
            affectedAbilities.syncro(data.affected, data.flags);
            unitBase.cooldownsChecker.synchro(data.cooldowns);
            _health = data.currHealth;
            direction = data.direction;
            unitBase.setAllParams(data.prms);
            setLootInfo(data.lootItems);
            unitBase.synchroAbilityShotCount(data.abilShotCountList);
            unitBase.counterAttackChecker.synchro(data.canUseCounterattack);
        }

        /// <summary>
        /// Re-runs the ability changer checks for a living stack in place, without moving it.
        /// </summary>
        internal void updateAbilityChangeState()
        {
            if (!isDead)
                _onMove(null, cell);
        }
        #endregion
    }
}
