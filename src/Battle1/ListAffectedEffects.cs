/*
 * Holds the effects currently applied to one unit stack and keeps that stack's control flags and
 * parameters in step with them. Effects enter through addEffectByType, which replaces any earlier
 * effect of the same ability. It then dispatches by type to a handler that appends the effect and
 * applies its immediate parameter or flag change. Removal happens in two phases: effects are first
 * marked needRemove, then _cleanUp calls del, unlinks them and asks the parent AffectedAbilities
 * to recheck its immunity and stun flags. _bLock guards each walk made by _enum, and while it is
 * set the handlers and clean-ups refuse or defer their work.
 */
using System;
using System.Collections.Generic;
using RPG;
using BattleClientProtocol;
using Battle;
using BattleLogic1;
using Common.Logger;
using Units;

namespace Battle1
{
    public class ListAffectedEffects
    {
        /// <summary>
        /// Size of the handler table. Effect types are used directly as indexes, so addEffectByType
        /// rejects any type value below zero or at or above this.
        /// </summary>
        private const int EffectTypeCount = 10;

        private static readonly Logger _log = Logger.get(typeof (ListAffectedEffects));
        /// <summary>
        /// Order matters here: update applies effects from first to last, and _addDotHot puts
        /// heal-over-time effects at the front.
        /// </summary>
        private LinkedList<BaseEffect> _listData = new LinkedList<BaseEffect>();

        /// <summary>
        /// One handler per effect type, indexed by the numeric type value and filled once in the
        /// constructor.
        /// </summary>
        private AddEffectDelegate[] _add = new AddEffectDelegate[EffectTypeCount];

        /// <summary>
        /// Set while _enum walks the list, so that handlers and _cleanUp refuse to run during the
        /// walk. A second _enum call returns false instead of nesting.
        /// </summary>
        private bool _bLock = false;

        public ListAffectedEffects(AffectedAbilities parent)
        {
            this.parent = parent;
            // The table must be filled before any addEffectByType call, because that method
            // indexes it without a null check.
            _initAddDelegates();
        }

        public AffectedAbilities parent { get; private set; }

        /// <summary>
        /// Applies each live, not-yet-applied effect while the battle is not finishing, then
        /// removes what has become marked and refreshes immunity effects. _cleanUp runs only after
        /// _enum returns, because it refuses to work while the lock is held.
        /// </summary>
        public void update()
        {
            // !alreadyApply - используется если эффект наложен в начале и действителен постоянно, тогда на каждом шаге просто проверять ничего не нужно.
            bool enumResult = _enum(
                be => !be.alreadyApply && !be.needRemove && !be.stack.bl.needFinish,
                be => be.apply(),
                false);

            // A false result means the list was already locked, so no effect was applied and no
            // clean-up runs.
            if (enumResult) {
                _cleanUp();
                parent.stack.controlImmune.addImmuneEffects();
            } else {
                _log.Error("ListAffectedEffects.update(): Error while enumerate 'ListAffectedEffects' container, stackId={0}",
                    parent.stack.id);
            }
        }

        /// <summary>
        /// Keeps one effect per ability id. The first existing entry with the same id is deleted
        /// and unlinked before the new effect is handed to its type handler.
        /// </summary>
        public void addEffectByType(BaseEffect eff)
        {
            if ((int) eff.effectType >= 0 && (int) eff.effectType < EffectTypeCount) {
                BaseEffect oldEff = null;
                // The search stops at the first match because breakIfCondTrue is set.
                if (_enum(be => eff.ability.id == be.ability.id,
                    be => { oldEff = be; }, true)) {

                    if (oldEff != null) {
                        // When the old effect is a control effect, controlImmune is locked while
                        // its del runs. setLock(false) is called afterwards in both cases.
                        if (BaseEffect.isControlEffect(oldEff.effectType))
                            parent.stack.controlImmune.setLock(true);
                        oldEff.del();
                        _listData.Remove(oldEff);
                        parent.stack.controlImmune.setLock(false);
                    }

                    // Types that are in range but have no dedicated handler reach _invalid, which
                    // only logs, so the effect is not stored.
                    _add[(uint) eff.effectType](eff);
                } else {
                    _log.ErrorA("Can't added effect type='{1}', error while enumerate.", eff.effectType);
                }
            } else {
                _log.Error("Incorrect effect type = {0}.", eff.effectType);
            }
        }

        /// <summary>
        ///  проверяет есть ли из неналоженных пассивок тип эффекта равный
        /// применяется для проверки: наложен ли доп. эффект из пассивки или должен быть наложен
        /// </summary>
        public bool containsImmune(ControlType type)
        {
            // Checks only ImmuneControlEffect entries that are not marked for removal, comparing
            // their own immuneType. This walk neither locks nor prunes the list.
            for (LinkedListNode<BaseEffect> node = _listData.First; node != null; node = node.Next) {
                var be = node.Value;
                if (!be.needRemove && be.effectType == BaseEffect.EffectType.ImmuneControl &&
                    type == ((ImmuneControlEffect) be).immuneType) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// All three flags are reset first, so after the call each one is true only if at least one
        /// unmarked effect of that kind is in the list.
        /// </summary>
        public void setStunsFlags(ref bool stun, ref bool shock, ref bool root)
        {
            stun = false;
            shock = false;
            root = false;
            for (LinkedListNode<BaseEffect> node = _listData.First; node != null; node = node.Next) {
                var be = node.Value;

                if (!be.needRemove) {
                    switch (be.effectType) {
                        case BaseEffect.EffectType.Root:
                            root = true;
                            break;
                        case BaseEffect.EffectType.Shock:
                            shock = true;
                            break;
                        case BaseEffect.EffectType.Stun:
                            stun = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Calls del on each shock or stun whose ability has removeByDamage set, without unlinking
        /// it here. The follow-up _cleanUp runs only when something was deleted and the list is not
        /// locked.
        /// </summary>
        public void checkAndDelSleep()
        {
            bool removed = false;
            for (LinkedListNode<BaseEffect> node = _listData.First; node != null; node = node.Next) {
                bool tDel = false;
                var be = node.Value;
                if (be.effectType == BaseEffect.EffectType.Shock) {
                    // The cast relies on shock effects carrying a ControlShock ability and stun
                    // effects a ControlStun ability.
                    tDel = ((ControlShock) be.ability).removeByDamage;
                } else if (be.effectType == BaseEffect.EffectType.Stun) {
                    tDel = ((ControlStun) be.ability).removeByDamage;
                }

                if (tDel) {
                    removed = true;
                    be.del();
                }
            }

            if (removed && !_bLock) {
                // call only if *this is not locked.
                _cleanUp();
            }
        }

        /// <summary>
        /// Marks every live effect this dispel can remove, then runs _cleanUp to delete and unlink
        /// them. While a walk holds the lock, marked effects stay in the list until a later
        /// clean-up. controlImmune stays locked for the whole operation.
        /// </summary>
        public void dispel(DispelAbility abil)
        {
            parent.stack.controlImmune.setLock(true);
            bool b = false;
            for (LinkedListNode<BaseEffect> node = _listData.First; node != null; node = node.Next) {
                BaseEffect be = node.Value;
                if (!be.needRemove && abil.isCanDispel(be.ability)) {
                    b = true;
                    be._markAsNeedRemoveInternal();
                }
            }

            if (b && !_bLock) {
                _cleanUp();
            }
            parent.stack.controlImmune.setLock(false);
        }

        /// <summary>
        /// Visits every entry, including ones marked for removal, without taking the lock or
        /// pruning.
        /// </summary>
        internal void enumAll_readonly(Action<BaseEffect> act)
        {
            for (LinkedListNode<BaseEffect> node = _listData.First; node != null; node = node.Next) {
                act(node.Value);
            }
        }

        /// <summary>
        /// Returns the first entry matching cond, or null if none matches. Entries marked for
        /// removal are not skipped.
        /// </summary>
        internal BaseEffect findEffect_readonly(Predicate<BaseEffect> cond)
        {
            for (LinkedListNode<BaseEffect> node = _listData.First; node != null; node = node.Next) {
                if (cond(node.Value)) return node.Value;
            }
            return null;
        }

        internal int getCountAffected()
        {
            return _listData.Count;
        }

        /// <summary>
        /// Appends directly, bypassing the same-ability replacement and the type handlers, so no
        /// parameter or flag change is applied here.
        /// </summary>
        internal void addEffectForSynchro(BaseEffect be)
        {
            _listData.AddLast(be);
        }

        #region PRIVATE

        /// <summary>
        /// Walks the list under _bLock and unlinks entries already marked needRemove as it goes,
        /// never passing them to cond or act. A null cond matches every entry, and with
        /// breakIfCondTrue the walk stops after the first match. Returns false without walking only
        /// when the list is already locked.
        /// </summary>
        private bool _enum(Predicate<BaseEffect> cond, Action<BaseEffect> act, bool breakIfCondTrue)
        {
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return false;
            }
            _bLock = true;
            LinkedListNode<BaseEffect> node = _listData.First;
            while (node != null) {
                if (node.Value.needRemove) {
                    // Next is read before Remove because LinkedList.Remove detaches the node and
                    // clears its links.
                    LinkedListNode<BaseEffect> toDie = node;
                    node = node.Next;
                    _listData.Remove(toDie);
                    continue;
                }

                if (cond != null) { // if cond equals null then consider as true !
                    if (cond(node.Value)) {
                        if (act != null) {
                            act(node.Value);
                        }

                        if (breakIfCondTrue) {
                            break;
                        }
                    }
                } else {
                    if (act != null) {
                        act(node.Value);
                    }
                }

                node = node.Next;
            }

            _bLock = false;
            return true;
        }

        private delegate void AddEffectDelegate(BaseEffect eff);

        /// <summary>
        /// Every slot starts as _invalid, so an unassigned type logs instead of hitting a null
        /// delegate. Nine types then get real handlers.
        /// </summary>
        private void _initAddDelegates()
        {
            for (uint i = 0; i < EffectTypeCount; ++i) {
                _add[i] = _invalid;
            }

            _add[(uint) BaseEffect.EffectType.Buff] = _addBuff;
            _add[(uint) BaseEffect.EffectType.CurrHeal] = _addDotHot;
            _add[(uint) BaseEffect.EffectType.DistanceMove] = _addControlMove;
            _add[(uint) BaseEffect.EffectType.ImmuneControl] = _addImmuneControl;
            _add[(uint) BaseEffect.EffectType.Vampire] = _addVampire;
            _add[(uint) BaseEffect.EffectType.Root] = _addRoot;
            _add[(uint) BaseEffect.EffectType.Stun] = _addStun;
            _add[(uint) BaseEffect.EffectType.Shock] = _addShock;
            _add[(uint) BaseEffect.EffectType.Defence] = _addDefence;
        }

        private void _invalid(BaseEffect eff)
        {
            _log.Error("Unknown effect type = {0}", eff.effectType);
        }

        /// <summary>
        /// Heal-over-time effects go to the front, so update applies them before other effects on
        /// the same step. Other CurrHeal effects go to the end.
        /// </summary>
        private void _addDotHot(BaseEffect eff)
        {
            if (eff.ability.classAbility == ClassAbility.Hot) {
                _listData.AddFirst(eff); // hot first
            } else {
                _listData.AddLast(eff);
            }
        }

        /// <summary>
        /// Stores the buff and immediately applies each BuffData delta to the stack's unit
        /// parameters. While the list is locked nothing is stored or changed.
        /// </summary>
        private void _addBuff(BaseEffect e)
        {
            var be = (e as BuffEffect);
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return;
            }

            _listData.AddLast(e);
            for (int i = 0; i < be.data.Count; i++) {
                BuffData bd = be.data[i];
                be.stack.unitBase.changeParam(bd.unitParam, bd.delta);
            }
        }

        /// <summary>
        /// Applies the defence delta and the three resistance deltas once, at the moment the effect
        /// is added.
        /// </summary>
        private void _addDefence(BaseEffect e)
        {
            var be = (e as DefenceEffect);
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return;
            }

            _listData.AddLast(e);
            be.stack.unitBase.changeParam(RpgParams.Defence, be.deltaDefence);
            be.stack.unitBase.changeParam(RpgParams.AlchmicResist, be.deltaResistAlchemic);
            be.stack.unitBase.changeParam(RpgParams.MagicResist, be.deltaResistMagic);
            be.stack.unitBase.changeParam(RpgParams.PhysicResist, be.deltaResistPhysic);
        }

        /// <summary>
        /// Changes the stack's movement distance by the effect's delta when the effect is added.
        /// </summary>
        private void _addControlMove(BaseEffect e)
        {
            var be = (e as DistanceMoveEffect);
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return;
            }
            _listData.AddLast(be);
            be.stack.unitBase.changeParam(RPG.RpgParams.DistMove, be.deltaDistMove);
        }

        /// <summary>
        /// Stores the effect and sets the parent's immunity flag for its control type. _cleanUp
        /// asks the parent to recheck that flag when such an effect is removed.
        /// </summary>
        private void _addImmuneControl(BaseEffect e)
        {
            var be = (e as ImmuneControlEffect);
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return;
            }

            _listData.AddLast(be);
            parent.setImmuneControlFlag(be.immuneType);
        }

        /// <summary>
        /// The root, stun and shock handlers each store the effect and raise the matching flag on
        /// the parent. _cleanUp triggers checkAnyStuns when one of them is removed.
        /// </summary>
        private void _addRoot(BaseEffect e)
        {
            RootEffect be = (e as RootEffect);
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return;
            }

            _listData.AddLast(be);
            parent.setRootFlag();
        }

        private void _addStun(BaseEffect e)
        {
            StunEffect be = (e as StunEffect);
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return;
            }

            _listData.AddLast(be);
            parent.setStunFlag();
        }

        private void _addShock(BaseEffect e)
        {
            ShockEffect be = (e as ShockEffect);
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return;
            }

            _listData.AddLast(be);
            parent.setShockFlag();
        }

        /// <summary>
        /// For parameters other than MaxHealth the drain is applied once, here. The target's copy
        /// changes the parameter by -deltaSingle and the owner's copy by +deltaSingle, so
        /// deltaSingle 4 gives -4 and +4. MaxHealth is handled on each step in VampireEffect.apply
        /// instead.
        /// </summary>
        private void _addVampire(BaseEffect e)
        {
            VampireEffect be = (e as VampireEffect);
            if (_bLock) {
                _log.ErrorA("Container already locked");
                return;
            }
            _listData.AddLast(e);
            RpgParams param = be.vampAbil.vampiredParam;
            if (param != RpgParams.MaxHealth) {
                int delta = -1;
                if (be.isOwnerEffect) {
                    delta = 1;
                }
                e.stack.unitBase.changeParam(param, delta * be.deltaSingle);
            }
        }

        /// <summary>
        /// Clears the list even when it is locked; the lock state is only logged.
        /// </summary>
        public void clearListAffected()
        {
            if (_bLock) {
                _log.Error("ListAffectedEffects.clearListAffected(): container locked !!!");
            }

            if (_listData != null) {
                _listData.Clear();
            }
        }

        /// <summary>
        /// Удалить все эффекты от абилки причиной смерти которой является эффекты
        /// Для Крит. Перезарядка
        /// </summary>
        public void removeAllAffected()
        {
            // del runs on every entry, including ones already marked. Unlinking is skipped while a
            // walk holds the lock.
            for (LinkedListNode<BaseEffect> node = _listData.First; node != null; node = node.Next) {
                node.Value.del();
            }

            if (!_bLock) {
                _listData.Clear();
            }
        }

        public void resetAlreadyApply()
        {
        }

        /// <summary>
        /// Unlike containsImmune, this matches on the immuneType of a FakeControlImmune ability
        /// rather than of the effect. It uses _enum, so marked entries are pruned. When the list is
        /// locked the method logs and returns true.
        /// </summary>
        public bool isImmune(ControlType type)
        {
            bool result = false;
            if (_enum(be => {
                if(be.effectType == BaseEffect.EffectType.ImmuneControl){
                    var c = be.ability as FakeControlImmune;
                    if (c != null) {
                        return type == c.immuneType;
                    }
                }
                return false;

            }, be => { result = true; }, true)) {
                return result;
            } else {
                _log.ErrorA("Container locked.");
            }
            return true;
        }

        /// <summary>
        /// Returns the first effect with the same ability id, cast to BuffEffect. The result is
        /// null when none matches, when the match is not a BuffEffect, or when the list is locked.
        /// </summary>
        public BuffEffect getAnalogBuffDebuffEffect(BuffEffect be)
        {
            BuffEffect e = null;
            if (!_enum(be1 => be1.ability.id == be.ability.id, be1 => { e = be1 as BuffEffect; }, true)) {
                _log.ErrorA("Error enumerate affected effects.");
            }
            return e;
        }

        /// <summary>
        /// True if any unmarked root, stun or shock remains. As with isImmune, a locked list yields
        /// true.
        /// </summary>
        public bool isPresentBlockMove()
        {
            bool result = false;
            if (_enum(be => (be.effectType == BaseEffect.EffectType.Root ||
                     be.effectType == BaseEffect.EffectType.Stun ||
                     BaseEffect.EffectType.Shock == be.effectType), be => { result = true; }, true)) {
                return result;
            } else {
                _log.ErrorA("Container locked.");
            }
            return true;
        }


        public bool isStunOrShock()
        {
            return _stunShockCheckerHelper(true, true);
        }

        public bool isStuned()
        {
            return _stunShockCheckerHelper(true, false);
        }

        public bool isShocked()
        {
            return _stunShockCheckerHelper(false, true);
        }

        /// <summary>
        /// Returns on the first unmarked entry of an enabled kind. With both flags false the result
        /// is always false.
        /// </summary>
        private bool _stunShockCheckerHelper(bool checkStun, bool checkShock)
        {
            bool result = false;
            for (LinkedListNode<BaseEffect> node = _listData.First; node != null; node = node.Next) {
                if (checkStun && node.Value.effectType == BaseEffect.EffectType.Stun && !node.Value.needRemove) {
                    result = true;
                    break;
                }

                if (checkShock && node.Value.effectType == BaseEffect.EffectType.Shock && !node.Value.needRemove) {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Calls del on and unlinks every marked entry. It then asks the parent, passing this list,
        /// to recheck immunity for a removed ImmuneControl effect or stun flags for a removed Root,
        /// Stun or Shock.
        /// </summary>
        private void _cleanUp()
        {
            if (_bLock) {
                _log.ErrorA("ListAffectedEffects._cleanUp(): Container already locked");
                return;
            }

            LinkedListNode<BaseEffect> node = _listData.First;
            while (node != null) {
                if (node.Value.needRemove) {
                    node.Value.del();

                    LinkedListNode<BaseEffect> toRemove = node;
                    node = node.Next;
                    _listData.Remove(toRemove);

                    // проверка пассивок после удаления 
                    switch (toRemove.Value.effectType) {
                        case BaseEffect.EffectType.ImmuneControl:
                            ImmuneControlEffect ice = (ImmuneControlEffect) toRemove.Value;
                            parent.checkImmuneControlFlag(ice.immuneType, this);
                            break;

                        case BaseEffect.EffectType.Root:
                        case BaseEffect.EffectType.Stun:
                        case BaseEffect.EffectType.Shock:
                            parent.checkAnyStuns(this);
                            break;
                    }
                    continue;
                }
                node = node.Next;
            }
        }


        #endregion
    }
}
