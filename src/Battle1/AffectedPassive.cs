/*
 * Builds passive effects for one unit stack from the non-active abilities of its unit, and uses
 * them to scale RPG parameters. applyPassiveEffect has to run first to fill the effect list. After
 * that, checkActivatePassiveAttack asks each passive attack effect whether a hit on a target
 * activates it, deactivatePassiveAttack switches those effects off again, and getPassiveCoeff adds
 * the deltas of the activated effects into one multiplier. delAll empties the list, so a later
 * applyPassiveEffect rebuilds it from scratch.
 */
using System.Collections.Generic;
using Common.Logger;
using RPG;
using Units;

namespace Battle1
{
    public class AffectedPassive
    {
        UnitStackBase _stack;
        /// <summary>
        /// Filled only by applyPassiveEffect, with one entry for each passive attack ability that
        /// produced an effect.
        /// </summary>
        List<PassiveEffectBase> _listEffects = new List<PassiveEffectBase>();


        static readonly Logger _log = Logger.get(typeof(AffectedPassive));


        public AffectedPassive(UnitStackBase stack) {
            _stack = stack;
        }

        /// <summary>
        /// Appends to the list without clearing it, so calling it twice without delAll in between
        /// adds each effect a second time.
        /// </summary>
        public void applyPassiveEffect() {
            foreach (RPG.AbilityBase ab in _stack.unitBase.abilities) {
                if (ab.isActive)
                    continue;

                PassiveEffectBase peb = null;
                // Only PassiveAttack yields an effect. Defence and permanent passives are logged
                // and skipped, and any other class leaves peb null, so nothing is added.
                switch (ab.classAbility) {
                    case RPG.ClassAbility.PassiveAttack:
                        peb = _createPassiveAttackEffect(ab);
                        break;
                    case RPG.ClassAbility.PassiveDefence:
                        _log.ErrorA("defence passive ability not realised");
                        continue;
                    case RPG.ClassAbility.PassivePermanent:
                        _log.ErrorA("permanent passive ability not realised");
                        continue;
                }
                
                if(null != peb)
                    _listEffects.Add(peb);
            }
        }

        public void checkActivatePassiveAttack(RPG.AbilityBase ab, UnitStackBase target) {
            // Positive abilities never trigger passive attacks, and a stunned or shocked stack
            // cannot trigger them either. Root alone does not block them.
            if (ab.isPositive)
                return;

            if (_stack.affectedAbilities.isStunOrShock())
                return;

            int listCount = _listEffects.Count;
            if (listCount > 0) {
                for (int i = 0; i < listCount; ++i) {
                    if (_listEffects[i].classAbility != ClassAbility.PassiveAttack)
                        continue;

                    // Entries are filtered by classAbility first; the cast covers an entry of that
                    // class that is not an AttackPassiveEffect.
                    AttackPassiveEffect ape = _listEffects[i] as AttackPassiveEffect;
                    if (null == ape) {
                        _log.ErrorA("Can't cast PassiseEffectBase to AttackPassiveEffect");
                        continue;
                    }
                    ape.checkActivate(target);
                }
            }
        }

        public void deactivatePassiveAttack() {
            int listCount = _listEffects.Count;
            if (listCount > 0) {
                for (int i = 0; i < listCount; ++i) {
                    if (_listEffects[i].classAbility != ClassAbility.PassiveAttack)
                        continue;
                    _listEffects[i].deactivate();
                }
            }
        }

        public void delAll() {
            _listEffects.Clear();
        }

        public float getPassiveCoeff(RpgParams prm) {
            // Starts at 1 so each active delta is added on top of the base. For example, active
            // deltas 0.2 and -0.5 give 0.7, while -0.6 and -0.6 give -0.2, which is then clamped
            // to float.Epsilon so the coefficient stays positive.
            float sum = 1.0f;
            int listCount = _listEffects.Count;
            if (listCount > 0) {
                for (int i = 0; i < listCount; ++i) {
                    if (_listEffects[i].isActivate)
                        sum += _listEffects[i].getDeltaRgpParam(prm);
                }
            }
            if (sum < float.Epsilon)
                sum = float.Epsilon;
            return sum;
        }


        /// <summary>
        /// Returns null when the ability is not a PassiveAttackAbility, when it is marked
        /// notActivated, or when the factory fails. Only the first and last of these cases are
        /// logged.
        /// </summary>
        PassiveEffectBase _createPassiveAttackEffect(RPG.AbilityBase ab) {
            AttackPassiveEffect ape = null;
            
            RPG.PassiveAttackAbility pab = ab as RPG.PassiveAttackAbility;
            if(null == pab) {
                _log.ErrorA("_createPassiveAttackEffect(): Can't cast 'AbilityBase' to 'PassiveAttackAbility', abilityId={0}", ab.id);
            }
            else {
                if (pab.notActivated)
                    return ape;

                ape = PassiveEffectBase.createAttack(pab);
                if (null == ape) {
                    _log.ErrorA("_createPassiveAttackEffect(): Can't create 'AttackPassiveEffect' from abilityId={0}", ab.id);
                }
            }
            return ape;
        }
    }
}
