/*
 * Decides whether a passive attack ability applies to a given target and what parameter change it
 * grants. checkActivate reads the condition half of the ability's condActionPair and runs the
 * matching private test against the target's affected abilities, groups or health. It stores the
 * outcome in the inherited _isActivate flag. getDeltaRgpParam reads only the action half and never
 * looks at that flag. The ability is the one stored in _abil and is cast back to
 * PassiveAttackAbility on every access.
 */
using System;
using RPG;
using Units;
using Common.Logger;

namespace Battle1
{
    public class AttackPassiveEffect : PassiveEffectBase
    {
        public PassiveAttackAbility ability {
            get { return (PassiveAttackAbility) _abil; }
        }

        private static readonly Logger _log = Logger.get(typeof (AttackPassiveEffect));

        /// <summary>
        /// Returns a fraction for one parameter. Only when the action is ChangedRpgParam and prm is
        /// the configured key is the stored value divided by 100, so 25 becomes 0.25. Every other
        /// case yields float.Epsilon, the same value PassiveEffectBase returns, rather than zero.
        /// </summary>
        public override float getDeltaRgpParam(RpgParams prm)
        {
            float result = float.Epsilon;
            if (ability.condActionPair.Value == PassiveAttackAbility.ActionActivatePassive.ChangedRpgParam) {
                if (prm == ability.changedRpgParam.Key) {
                    result = ability.changedRpgParam.Value / 100f;
                }
            }
            return result;
        }

        /// <summary>
        /// Проверит выполняются ли условия активации пассивки атаки, если они выполняются то установит _isActive в тру
        /// </summary>
        public void checkActivate(UnitStackBase target)
        {
            switch (ability.condActionPair.Key) {
                case PassiveAttackAbility.CondActivatePassive.AffectedAbility:
                    _isActivate = _isAffectedAbility(target);
                    break;
                case PassiveAttackAbility.CondActivatePassive.AffectedControl:
                    _isActivate = _isAffectedControl(target);
                    break;
                case PassiveAttackAbility.CondActivatePassive.Always:
                    _isActivate = true;
                    break;
                case PassiveAttackAbility.CondActivatePassive.Group:
                    _isActivate = _isGroup(target);
                    break;
                case PassiveAttackAbility.CondActivatePassive.HealhLessOrEqal:
                    _isActivate = _isHealhLessOrEqal(target);
                    break;
                // An unrecognised condition is only logged, and _isActivate keeps whatever value
                // the previous check or deactivate left in it.
                default:
                    _log.ErrorA("Unknown condition for check activate passive attack ability ({0})",
                        ability.condActionPair.Key);
                    break;
            }
        }

        /// <summary>
        /// True as soon as the target is affected by any one of the listed ability ids. An empty
        /// list gives false.
        /// </summary>
        private bool _isAffectedAbility(UnitStackBase target)
        {
            for (int i = 0; i < ability.listAffectedAbilities.Count; i++) {
                if (target.affectedAbilities.isAffectedById(ability.listAffectedAbilities[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as the target is affected by any one of the listed control types. An empty
        /// list gives false.
        /// </summary>
        private bool _isAffectedControl(UnitStackBase target)
        {
            for (int i = 0; i < ability.listAffectedControl.Count; i++) {
                if (target.affectedAbilities.isAffectedByControlType(ability.listAffectedControl[i])) {
                    return true;
                }
            }
            return false;
        }

        private bool _isGroup(UnitStackBase target)
        {
            // IndexOf returns -1 only when the ability's group is absent from the unit's group
            // list, so a match at any position counts.
            return (-1 != target.unitBase.groups.IndexOf(ability.group));
        }

        /// <summary>
        /// With maxHealth 200 and currHealth 50 the ratio is 25, so a relativeHealth of 30
        /// activates the passive. The comparison is inclusive, so 25 would also activate it.
        /// </summary>
        private bool _isHealhLessOrEqal(UnitStackBase target)
        {
            // relativeHealth is a percentage of the unit's max health, as the health bars show it.
            return target.currHealth * 100f / target.unitBase.maxHealth <= ability.relativeHealth;
        }
    }
}
