/*
 * Tracks what currently affects one unit stack: timed ability effects, the root, stun and shock
 * flags, one immunity flag per control type, and the stack's passive effects. Timed effects are
 * split over three ListAffectedEffects containers by the moment they are updated: before each
 * step, after each step, or before each round. A static table maps each ability class to one of
 * these moments, and addEffect, syncro and the control queries all pick their container through
 * _getContainerByAbilityClass. Enumeration, search, dispel and removal visit all three containers.
 * getCopyAffectedForWordShapshot writes the effects into protocol records, and syncro clears the
 * containers and rebuilds them, along with the flags, from such records.
 */
using System;
using System.Collections.Generic;
using Battle1;
using Common.Logger;
using RPG;

namespace Units
{
    public class AffectedAbilities {

        static readonly Logger _log = Logger.get(typeof(AffectedAbilities));
        /// <summary>
        /// Shared by all instances and filled once by the static constructor; indexed by the int
        /// value of ClassAbility.
        /// </summary>
        static MomentAffected[] _listByAbilClass;


        public UnitStackBase stack { get; private set; }
        public AffectedPassive affectedPassive { get; private set; }

        /// <summary>
        /// Set to true by the set*Flag methods and passed to the list by checkAnyStuns for
        /// rewriting; syncro overwrites all three.
        /// </summary>
        bool _root;
        bool _stun;
        bool _shock;
        
        Battle1.ListAffectedEffects _affectedBeforeRound;
        Battle1.ListAffectedEffects _affectedBeforeStep;
        Battle1.ListAffectedEffects _affectedAfterStep;


        /// <summary>
        /// One flag for each ControlType below MAX_VAL, indexed by its int value.
        /// </summary>
        bool[] _immunes = new bool[(int)RPG.ControlType.MAX_VAL];


        //-----------------------------------------------

        public AffectedAbilities(UnitStackBase stack) {
            this.stack = stack;

            _affectedBeforeRound = new Battle1.ListAffectedEffects(this);
            _affectedBeforeStep = new Battle1.ListAffectedEffects(this);
            _affectedAfterStep = new Battle1.ListAffectedEffects(this);

            // The passive effects work on the same stack, and AffectedPassive reads stun and shock
            // back through that stack's affectedAbilities.
            this.affectedPassive = new AffectedPassive(stack);

            int immunesLen = _immunes.Length;
            for (int i = 0; i < immunesLen; ++i)
                _immunes[i] = false;
        }

        static AffectedAbilities() {
            _listByAbilClass = new MomentAffected[(int)RPG.ClassAbility.MAX_VAL];
            // Every class from Damage up to MAX_VAL defaults to BeforeRound. Entries below Damage,
            // if any, keep the array default 0, which is BeforeStep.
            for (RPG.ClassAbility ca = RPG.ClassAbility.Damage; ca < RPG.ClassAbility.MAX_VAL; ++ca)
                _listByAbilClass[(int)ca] = MomentAffected.BeforeRound;

            // Armorpenetration, Attrition and Splash (BeforeStep) and MultiHit, SelfHeal_Percent and
            // SelfHeal_Points (AfterStep) were classes of another version; this ClassAbility has none of them.
            _listByAbilClass[(int)RPG.ClassAbility.Vampiric] = MomentAffected.AfterStep;
        }

        /// <summary>
        /// Root is not included, so a rooted but not stunned or shocked stack still passes callers
        /// that test only this, such as checkActivatePassiveAttack.
        /// </summary>
        public bool isStunOrShock() {
            return (_stun || _shock);
        }
        public bool isAnyStun() {
            return (_root || _stun || _shock);
        }

        public bool isStun() {
            return _stun;
        }
        public bool isRoot() {
            return _root;
        }
        public bool isShock() {
            return _shock;
        }

        public void setRootFlag() {
            _root = true;
        }
        public void setShockFlag() {
            _shock = true;
        }
        public void setStunFlag() {
            _stun = true;
        }

        /// <summary>
        /// Check root, stun and shock effects in 'listEffects' && Update( set ) _root, _stun, _shock.
        /// </summary>
        public void checkAnyStuns(Battle1.ListAffectedEffects listEffects) {
            // When no flag is set the list is not consulted at all, so this call cannot raise a
            // flag on an unaffected stack. Otherwise all three flags are passed by ref for the
            // list to rewrite.
            if (isAnyStun())
                listEffects.setStunsFlags(ref _stun, ref _shock, ref _root);
        }


        /// <summary>
        /// Returns readonly reference!
        /// </summary>
        public bool[] getImmunesFlags_ReadOnly() {
            // The internal array itself is returned, so a caller that writes to it changes this
            // stack's immunities.
            return _immunes;
        }
        public bool isImmuneControl(RPG.ControlType type) {
            // type must be below ControlType.MAX_VAL, or the index throws
            // IndexOutOfRangeException.
            return _immunes[(int)type];
        }
        public void setImmuneControlFlag(RPG.ControlType controlType) {
            _immunes[(int)controlType] = true;
        }
        public void checkImmuneControlFlag(RPG.ControlType controlType, Battle1.ListAffectedEffects listEffects) {
            // Only a flag that is already set is re-evaluated: it stays true only while
            // listEffects still contains an immune for that type. A false flag is never turned on
            // here.
            if (_immunes[(int)controlType])
                _immunes[(int)controlType] = listEffects.containsImmune(controlType);
        }

        //==============================================

        /// <summary>
        /// Проверка, есть ли эффект аффектед с указанным id
        /// </summary>
        /// <param name="abilityId">Ability ID</param>
        /// <returns>Affected effect is exist or no</returns>
        public bool isAffectedById(uint abilityId) {
            // Searches the three containers in the order findEffect_readonly uses and stops at the
            // first effect whose ability id matches.
            Battle1.BaseEffect effect = findEffect_readonly((Battle1.BaseEffect be) => { return (abilityId == be.ability.id); });
            return (null != effect);
        }

        //==============================================

        public bool isAffectedByControlType(RPG.ControlType controlType) {
            // Only the container that Control maps to is searched, which under the static table is
            // the before-round list.
            Battle1.ListAffectedEffects list = _getContainerByAbilityClass(RPG.ClassAbility.Control);
            Battle1.BaseEffect effect = list.findEffect_readonly((Battle1.BaseEffect be) => {
                if (be.ability.classAbility == RPG.ClassAbility.Control) {
                    // The class check just above is what makes this cast expected to succeed.
                    RPG.ControlAbility ca = (RPG.ControlAbility)be.ability;
                    return (controlType == ca.type);
                }
                else {
                    return false;
                }
            });
            return (null != effect);
        }

        //==============================================

        public List<BattleClientProtocol.AbilData> getCopyAffectedForWordShapshot() {
            // The capacity counts every effect, including those flagged needRemove that the loop
            // skips, so the list can end up shorter than its capacity.
            List<BattleClientProtocol.AbilData> listData = new List<BattleClientProtocol.AbilData>(getCountAffected());
            enumAll_readonly((Battle1.BaseEffect be) => {
                if (be.needRemove)
                    return;     // continue;

                BattleClientProtocol.AbilData data = new BattleClientProtocol.AbilData();
                data.abilityId = be.ability.id;
                data.ownerStackId = be.attacker.id;
                data.remainTime = be.remain;
                data.alreadyApply = be.alreadyApply;
                data.isFriendSpell = be.isFriendSpell;

                // prm1 and prm2 are filled only for CurrHeal and Vampire effects; other effect
                // types keep the AbilData defaults.
                if (be.effectType == BaseEffect.EffectType.CurrHeal) {
                    Battle1.CurrHealEffect che = (Battle1.CurrHealEffect)be;
                    data.prm1 = che.deltaSingle;
                    data.prm2 = che.deltaPermanent;
                }
                else if (be.effectType == BaseEffect.EffectType.Vampire) {
                    Battle1.VampireEffect ve = (Battle1.VampireEffect)be;
                    data.prm1 = ve.deltaSingle;
                    data.prm2 = ve.deltaHealthPermanent;
                }

                listData.Add(data);
            });
            return listData;
        }

        /// <summary>
        /// Replaces state rather than merging it. All three containers are cleared first and then
        /// refilled from list, and flags and immunities are overwritten from affectedFlags even if
        /// every record fails.
        /// </summary>
        public void syncro(List<BattleClientProtocol.AbilData> list, BattleClientProtocol.UnitData.AffectedFlags affectedFlags) {
            //  clear current list affected
            _clearAllListAffected();

            int listCount = list.Count;
            if (listCount > 0) {
                for (int i = 0; i < listCount; ++i) {
                    BattleClientProtocol.AbilData ad = list[i];

                    // A record whose caster stack is not found in the battle is logged and
                    // skipped; the rest of the list is still applied.
                    UnitStackBase casterStack = stack.bl.stackContainer.getStackById(ad.ownerStackId);
                    if (null == casterStack) {
                        _log.Error("AffectedAbilities.syncro(): can't get unit by id, AbilData: {0}", ad.ToString());
                        continue;
                    }

                    // Looks the ability up in this order: the caster's abilities, its post
                    // abilities, the hot spells of the caster's army, then the global table by id.
                    // The record is dropped only when all four fail.
                    RPG.AbilityBase ability = casterStack.unitBase.getAbility(ad.abilityId);
                    if (null == ability) {
                        ability = casterStack.unitBase.getPostAbility(ad.abilityId);
                        if (null == ability) {
                            BattleLogic1.HotSpells.HotSpellData hsd = casterStack.armyOwner.hotSpells.hotSpells.Find((BattleLogic1.HotSpells.HotSpellData d) => { return (ad.abilityId == d.ability.id); });
                            if (null == hsd || null == hsd.ability) {
                                ability = RPG.AbilityBase.getAbilityById(ad.abilityId);
                                if (null == ability)
                                {
                                    _log.Error("AffectedAbilities.syncro(): can't get ability by id, AbilData: {0}", ad.ToString());
                                    continue;
                                }
                            }
                            else {
                                ability = hsd.ability;
                            }
                        }
                    }

                    Battle1.BaseEffect effect = Battle1.BaseEffect.createForSynchro(ability, stack, casterStack, ad.isFriendSpell, ad);
                    if (null == effect) {
                        _log.Error("AffectedAbilities.syncro(): can't create 'effect for synchro', AbilData: {0}", ad.ToString());
                        continue;
                    }

                    // The new effect goes to the container chosen from its ability class, the same
                    // routing that addEffect uses.
                    Battle1.ListAffectedEffects container = _getContainerByAbilityClass(ability.classAbility);
                    container.addEffectForSynchro(effect);
                }
            }

            _root = affectedFlags.root;
            _stun = affectedFlags.stun;
            _shock = affectedFlags.shock;
            // The existing array is passed in rather than replaced, so references handed out by
            // getImmunesFlags_ReadOnly keep pointing at the live flags.
            affectedFlags.extractImmunesFlags(_immunes);
        }

        public void updateAffectedBeforeStep() {
            // Each update method drives only the container named after its moment.
            _affectedBeforeStep.update();
        }
        public void updateAffectedAfterStep() {
            _affectedAfterStep.update();
        }
        public void updateAffectedBeforeRound() {
            _affectedBeforeRound.update();
        }

        public void resetAlreadyApplyFlag() {
            // Visits all three containers; the action changes a flag on each effect, not the
            // contents of the lists.
            enumAll_readonly((Battle1.BaseEffect be) => {
                be.resetAlreadyApplyFlag();
            });
        }

        public void addEffect(Battle1.BaseEffect eff) {
            // The ability class decides when the effect will be updated; for example, a Vampiric
            // effect lands in the after-step list, and a Control effect lands in the before-round
            // list.
            Battle1.ListAffectedEffects container = _getContainerByAbilityClass(eff.ability.classAbility);
            container.addEffectByType(eff);
        }

        public void checkAndDelSleep() {
            // Sleep is looked for only in the container that Control maps to.
            Battle1.ListAffectedEffects control = _getContainerByAbilityClass(RPG.ClassAbility.Control);
            control.checkAndDelSleep();
        }

        /// <summary>
        /// Удаляет все бафы/дебафы с целей согласно правилам 'Immuneffect' и уровню эффекта 'Dispel'
        /// </summary>
        public void dispel(RPG.DispelAbility abil) {
            // A null ability does nothing. Otherwise the containers are dispelled in this order:
            // after-step, then before-step, then before-round.
            if (null != abil) {
                _affectedAfterStep.dispel(abil);
                _affectedBeforeStep.dispel(abil);
                _affectedBeforeRound.dispel(abil);
            }
        }

        internal void enumAll_readonly(Action<Battle1.BaseEffect> act) {
            // Visits before-step, then after-step, then before-round effects; findEffect_readonly
            // uses the same order and returns the first hit.
            _affectedBeforeStep.enumAll_readonly(act);
            _affectedAfterStep.enumAll_readonly(act);
            _affectedBeforeRound.enumAll_readonly(act);
        }

        internal Battle1.BaseEffect findEffect_readonly(Predicate<Battle1.BaseEffect> cond) {
            Battle1.BaseEffect effect = _affectedBeforeStep.findEffect_readonly(cond);
            if (null == effect) {
                effect = _affectedAfterStep.findEffect_readonly(cond);
                if (null == effect)
                    effect = _affectedBeforeRound.findEffect_readonly(cond);
            }
            return effect;
        }
        internal int getCountAffected() {
            // The sum over the three containers; getCopyAffectedForWordShapshot uses it to size
            // its result list.
            return _affectedBeforeStep.getCountAffected() + _affectedAfterStep.getCountAffected() + _affectedBeforeRound.getCountAffected();
        }

        //----------------------------------------
        public void onDeathUnit() {
            // Uses removeAllAffected on each container, whereas syncro empties them through
            // clearListAffected; these are two separate container methods.
            _affectedBeforeStep.removeAllAffected();
            _affectedAfterStep.removeAllAffected();
            _affectedBeforeRound.removeAllAffected();
        }

        Battle1.ListAffectedEffects _getContainerByAbilityClass(RPG.ClassAbility classAbility) {
            // classAbility must be below ClassAbility.MAX_VAL, or the table lookup throws
            // IndexOutOfRangeException.
            switch (_listByAbilClass[(int)classAbility]) {
                case MomentAffected.AfterStep:
                    return _affectedAfterStep;
                case MomentAffected.BeforeStep:
                    return _affectedBeforeStep;
                case MomentAffected.BeforeRound:
                    return _affectedBeforeRound;
                default:
                    // An unexpected table value is logged and falls back to the before-round
                    // container, so callers always get one of the three lists.
                    _log.Error("_getContainerByAbilityClass(): -unknown value({0}) in enum 'KBA.Server.Battle.AffectedAbilities.StepRound'", _listByAbilClass[(int)classAbility]);
                    break;
            }
            return _affectedBeforeRound;
        }

        void _clearAllListAffected() {
            _affectedBeforeStep.clearListAffected();
            _affectedAfterStep.clearListAffected();
            _affectedBeforeRound.clearListAffected();
        }

        //----------------------------------------
        enum MomentAffected
        {
            /// <summary>
            /// Being 0, BeforeStep is also the value held by table entries the static constructor
            /// leaves unset.
            /// </summary>
            BeforeStep = 0,
            AfterStep,
            BeforeRound,

            MAX_VAL
        }
    }
}
