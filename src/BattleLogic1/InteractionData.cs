/*
 * Describes one pending interaction: who acts, on whom and with which ability, in either a normal
 * or a counter-attack form. The two init overloads select the form. isInit reports whether the
 * fields that form needs are set, reset drops the references, and getCopy builds a new instance
 * with the same state.
 */
using System.Collections.Generic;
using Battle1;
using Copy;
using RPG;
using Units;

namespace BattleLogic1
{
    public class InteractionData : ICopy
    {
        private bool _isCounterAttack;

        // ---------------------------
        public InteractionData() {}

        // ---------------------------
        public UnitStackBase caster { get; private set; }
        public UnitStackBase targetCast { get; private set; }
        public AbilityBase ability { get; private set; }
        public LinkedList<TargetData> counterAttackTargets { get; private set; }
        public bool isFriendSpell { get; private set; }

        // ---------------------------
        public bool isInit
        {
            get
            {
                // A counter attack also needs its target list; a normal interaction only needs
                // caster, cast target and ability.
                return isCounterAttack ? (_isInitBase && null != counterAttackTargets) : _isInitBase;
            }
        }

        // ---------------------------
        public bool isCounterAttack
        {
            get { return _isCounterAttack; }
        }

        // ---------------------------
        private bool _isInitBase
        {
            get
            {
                return caster != null && targetCast != null && null != ability;
            }
        }

        // ---------------------------
        public void init(UnitStackBase caster, UnitStackBase targetCast, AbilityBase ability, bool isFriendSpell = false)
        {
            this.ability = ability;
            this.caster = caster;
            this.targetCast = targetCast;

            // The normal form drops any earlier counter-attack list and flag.
            counterAttackTargets = null;
            _isCounterAttack = false;
            this.isFriendSpell = isFriendSpell;
        }

        // ---------------------------
        public void init(UnitStackBase caster, UnitStackBase targetCast,
                                    AbilityBase ability, LinkedList<TargetData> targets)
        {
            this.ability = ability;
            this.caster = caster;
            this.targetCast = targetCast;

            counterAttackTargets = targets;
            _isCounterAttack = true;
            // Counter attacks are never friend spells.
            isFriendSpell = false;
        }

        // ---------------------------
        public void reset()
        {
            // The counter-attack flag is left as it is, but isInit is still false afterwards
            // because caster, target and ability are null.
            ability = null;
            caster = null;
            targetCast = null;
            counterAttackTargets = null;
            isFriendSpell = false;
        }

        // ---------------------------
        public ICopy getCopy()
        {
            InteractionData res = new InteractionData();
            res.init(caster, targetCast, ability, isFriendSpell);
            // The target list is shared by reference, so changes to it show in both instances. The
            // flag is copied after init because that overload clears it.
            res.counterAttackTargets = counterAttackTargets;
            res._isCounterAttack = _isCounterAttack;

            return res;
        }
    }
}
