/*
 * Drains a parameter from a target to its attacker over the effect's duration. Two kinds of
 * instance exist: the target's copy, built with the attacker, and the owner's copy, built on the
 * owner with isOwnerEffect set. For MaxHealth, each apply on the target's copy applies -deltaHeal
 * to the target's health and passes the amount actually applied on to the attacker. For other
 * parameters the change is made once when ListAffectedEffects adds the effect and reversed in del.
 */
using Battle;
using BattleClientProtocol;
using BattleLogic1;
using Common;
using RPG;
using Units;

namespace Battle1
{
    public class VampireEffect : BaseEffect
    {
        public int deltaHealthPermanent;
        public int deltaSingle;
        public bool isOwnerEffect;

        /// <summary>
        /// Target-side constructor: isOwnerEffect is false and attacker is the draining unit.
        /// </summary>
        public VampireEffect(VampiricAbility ability, UnitStackBase stack,
            UnitStackBase attacker, int deltaPermanent, int deltaSingle, bool isFriendSpell)
            : base(ability, stack.bl, stack, attacker, EffectType.Vampire, isFriendSpell)
        {
            this.deltaHealthPermanent = deltaPermanent;
            this.deltaSingle = deltaSingle;
            isOwnerEffect = false;
            remain = (int)ability.duration;
        }

        /// <summary>
        /// Owner-side constructor: the same stack serves as both target and attacker.
        /// </summary>
        public VampireEffect(VampiricAbility ability, UnitStackBase stack, 
            int deltaPermanent, int deltaSingle, bool isFriendSpell)
            : base(ability, stack.bl, stack, stack, EffectType.Vampire, isFriendSpell)
        {
            this.deltaHealthPermanent = deltaPermanent;
            this.deltaSingle = deltaSingle; 
            isOwnerEffect = true;
            remain = (int)ability.duration;
        }

        public VampiricAbility vampAbil {
            get {
                return ability as VampiricAbility;
            }
        }

        /// <summary>
        /// Takes deltaSingle from prm1 and deltaHealthPermanent from prm2 before the base
        /// synchronisation runs.
        /// </summary>
        public override BaseEffect synchro(AbilData data)
        {
            deltaSingle = System.Convert.ToInt32(data.prm1);
            deltaHealthPermanent = System.Convert.ToInt32(data.prm2);
            return base.synchro(data);
        }

        public override void apply()
        {
            if (stack.isDead) {
                return;
            }
            base.apply();
            if (isOwnerEffect) {
                return;
            }

            //check attacker is actually alive
            if (attacker.isDead) {
                // Removal is only marked here; the list's clean-up does the deletion.
                remain = 0;
                needRemove = true;
                return;
            }

            if (vampAbil.vampiredParam != RpgParams.MaxHealth) {
                return;
            }

            // With deltaHealthPermanent 3, deltaSingle 10 and a Delay timer, the step on which
            // needRemove is set uses 13, and every other step uses 3.
            int deltaHeal = deltaHealthPermanent;
            if (needRemove && vampAbil.timerType == TimerType.Delay) {
                deltaHeal += deltaSingle;
            }

            //always only UnitHealth, returns the same value what was set
            int oldHealth = stack.currCount;
            int realVal;
            stack.changeHeal(-deltaHeal, attacker, ability, out realVal);
            ChangedParamsData data = _bl.arena.changedParamsParser.prepareData(ability, isFriendSpell, attacker, stack, realVal,
                oldHealth, InteractionCalc.ActionResult.DoneNormal, false);
            float showInteraction_disableMove;
            AbilityUsingHelper.playInteractionAnimation(attacker, stack, ability, out showInteraction_disableMove, data);

            oldHealth = attacker.currCount;
            // The attacker is changed by -realVal, the amount the target actually received, rather
            // than by deltaHeal.
            attacker.changeHeal(-realVal, attacker, ability, out realVal);
            data = _bl.arena.changedParamsParser.prepareData(ability, isFriendSpell, attacker, attacker,
                realVal, oldHealth, InteractionCalc.ActionResult.DoneNormal, false);
            AbilityUsingHelper.playInteractionAnimation(attacker, attacker, ability, out showInteraction_disableMove, data);
        }

        /// <summary>
        /// Reverses the one-time parameter change using the ability's singleVal: the target's copy
        /// adds it back and the owner's copy subtracts it.
        /// </summary>
        public override void del()
        {
            base.del();
            if (vampAbil.vampiredParam != RpgParams.MaxHealth) {
                int delta = 1;
                if (isOwnerEffect) {
                    delta = -1;
                }
                stack.unitBase.changeParam(vampAbil.vampiredParam, delta * vampAbil.singleVal);
            }
        }
    }
}
