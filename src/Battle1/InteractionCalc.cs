/*
 * Computes the numbers behind combat abilities: direct damage, heals, damage and heal over time,
 * and quick positive estimates used for comparison. Public entry points wrap private formulas. The
 * damage and damage-over-time entry points activate the caster's passive attack bonuses against
 * the target before the formula and deactivate them after it, so those calls must stay paired.
 * When a SynchroRandom is passed, values are rolled. When it is null, the range end chosen by
 * useMinDmg is used and crits cannot happen, which is how the preCalc methods build a min/max
 * preview. Full damage results are returned negated, while heal results stay positive.
 */
using System;
using BattleLogic1;
using Common.Logger;
using RPG;
using Units;

namespace Battle1
{
    // --------------------------------
    public static class InteractionCalc
    {
        private static readonly Logger _log = Logger.get(typeof (InteractionCalc));

        // ------------------------------------
        public enum ActionResult
        {
            /// <summary>
            /// DoneNormal is also the state clear() resets to. DoneCrit is set only by the creature
            /// branch of _calcDamage when the crit roll succeeds, and Miss only when _checkMiss
            /// reports a miss.
            /// </summary>
            DoneNormal,
            DoneCrit,
            Miss
        } ;

        // ------------------------------------
        public class Result
        {
            /// <summary>
            /// A Result can be reused across calls because every calculation starts with clear().
            /// value starts at float.Epsilon, the smallest positive float, not at zero.
            /// </summary>
            public ActionResult type;
            public float value = float.Epsilon;

            public Result()
            {
            }

            public void clear()
            {
                type = ActionResult.DoneNormal;
                value = float.Epsilon;
            }
        }

        // ------------------------------------
        public static void calcDamage(UnitStackBase caster, UnitStackBase target, DamageAbility abil,
            uint distToCaster, uint distToCastTarget, float attenuate, Result res, SynchroRandom rnd)
        {
            // The passive attack bonuses are activated against this target before the formula
            // reads the caster's passive coefficients and deactivated right after, so the pair
            // must enclose the call.
            caster.affectedAbilities.affectedPassive.checkActivatePassiveAttack(abil, target);
            _calcDamage(caster, target, abil, distToCaster, distToCastTarget, attenuate, res, rnd, false);
            caster.affectedAbilities.affectedPassive.deactivatePassiveAttack();
        }

        // ------------------------------------
        public static void preCalcDamage(UnitStackBase caster, UnitStackBase target, DamageAbility abil,
            uint distToCaster, uint distToCastTarget, float attenuate, out int min, out int max)
        {
            caster.affectedAbilities.affectedPassive.checkActivatePassiveAttack(abil, target);
            Result res = new Result();
            // First pass: no random source and useMinDmg true give the low end of the range. With
            // no rnd, _checkCrit returns false, so type should stay DoneNormal, and anything else
            // is logged.
            _calcDamage(caster, target, abil, distToCaster, distToCastTarget, attenuate, res, null, true);
            // Damage is negative, so min holds the smaller magnitude: for a final range of 5 to
            // 10, min is -5 and max is -10. Convert.ToInt32 rounds to the nearest integer.
            min = Convert.ToInt32(res.value);
            if (res.type != ActionResult.DoneNormal)
            {
                _log.ErrorA("InteractionCalc.preCalcDamage(): error preCalcMinDamage, check logic.");
            }

            res.clear();
            // The second pass takes the upper end of the range (useMinDmg false).
            _calcDamage(caster, target, abil, distToCaster, distToCastTarget, attenuate, res, null, false);
            max = Convert.ToInt32(res.value);
            if (res.type != ActionResult.DoneNormal)
            {
                _log.ErrorA("InteractionCalc.preCalcDamage(): error preCalcMaxDamage, check logic.");
            }
            caster.affectedAbilities.affectedPassive.deactivatePassiveAttack();
        }

        // ------------------------------------
        public static void calcHealth(UnitStackBase caster, UnitStackBase target, HealAbility abil,
            uint distToCaster, uint distToCastTarget, float attenuate, Result res, SynchroRandom rnd)
        {
            // Unlike damage, healing activates no passive attack bonuses, and the heal formula
            // does not use rnd.
            _calcHealth(caster, target, abil, distToCaster, distToCastTarget, attenuate, res, rnd);
        }

        // ------------------------------------
        public static void getDotValues(UnitStackBase caster, UnitStackBase target, DotAbility abil,
            out float single, out float permanent, uint distToCaster, uint distToCastTarget, float attenuate, SynchroRandom rnd)
        {
            caster.affectedAbilities.affectedPassive.checkActivatePassiveAttack(abil, target);
            _getDotValues(caster, target, abil, out single, out permanent, distToCaster, distToCastTarget, attenuate, rnd, false);
            caster.affectedAbilities.affectedPassive.deactivatePassiveAttack();
        }

        // ------------------------------------
        public static void getHotValues(UnitStackBase caster, UnitStackBase target, HotAbility abil,
            out float single, out float permanent, uint distToCaster, uint distToCastTarget, float attenuate)
        {
            single = permanent = 0;
            _getHotValues(caster, target, abil, out single, out permanent, distToCaster, distToCastTarget, attenuate);
        }

        // -----------------------------------
        public static void calcDot(UnitStackBase target, DotAbility abil, float val, Result res)
        {
            // val is a single tick already negated by _getDotValues. Resistance scales it, and
            // anything above -1 is forced to -1, so each tick deals at least one point; for
            // example, -0.4 becomes -1.
            res.clear();
            res.value = val;
            _calcResist(target, abil, ref res.value);
            if (res.value > -1)
            {
                res.value = -1;
            }
        }

        // -----------------------------------
        public static void preCalcDot(UnitStackBase caster, UnitStackBase target, DotAbility abil, uint distToCaster,
            uint distToCastTarget, float attenuate, out int min, out int max)
        {
            caster.affectedAbilities.affectedPassive.checkActivatePassiveAttack(abil, target);
            float single, permanent;
            // Only the single-tick value feeds the preview. The permanent part is computed but not
            // used here.
            _getDotValues(caster, target, abil, out single, out permanent, distToCaster, distToCastTarget, attenuate, null, true);
            Result res = new Result();
            calcDot(target, abil, single, res);
            min = Convert.ToInt32(res.value);
            if (res.type != ActionResult.DoneNormal)
            {
                _log.ErrorA("InteractionCalc.preCalcDot(): error preCalcMinDamage, check logic.");
            }

            // The second pass takes the upper end of the single-tick range.
            _getDotValues(caster, target, abil, out single, out permanent, distToCaster, distToCastTarget, attenuate, null, false);
            res.clear();
            calcDot(target, abil, single, res);
            max = Convert.ToInt32(res.value);
            if (res.type != ActionResult.DoneNormal)
            {
                _log.ErrorA("InteractionCalc.preCalcDot(): error preCalcMinDamage, check logic.");
            }
            caster.affectedAbilities.affectedPassive.deactivatePassiveAttack();
        }

        // -----------------------------------
        public static void calcHot(UnitStackBase target, HotAbility abil, float val, Result res)
        {
            // Heal-over-time ticks are taken as given: no resistance and no minimum apply, unlike
            // calcDot.
            res.clear();
            res.value = val;
        }

        // -----------------------------------
        public static float calcSimplifiedDamage(DamageAbility abil, UnitStackBase caster, UnitStackBase target)
        {
            // Quick estimate from damageMax with only the battle modifier and resistance. It
            // applies no crit, size or class coefficients, no distance or area correction and no
            // randomness, and Math.Abs makes it positive.
            return Math.Abs(_calcSimplDmg(abil.damageMax, caster, target, abil));
        }

        // -----------------------------------
        public static float calcSimplifiedDot(DotAbility abil, UnitStackBase caster, UnitStackBase target)
        {
            // The top single-tick value is added to the permanent value before scaling, so the
            // estimate covers one tick of both parts.
            return Math.Abs(_calcSimplDmg(abil.singleValMax + abil.permanentVal, caster, target, abil));
        }

        // -----------------------------------
        public static float calcSimplifiedVampiric(VampiricAbility abil, UnitStackBase caster, UnitStackBase target)
        {
            float res = 0;
            // Only abilities that drain MaxHealth get an estimate; any other drained parameter
            // yields 0. The target does not affect the result: singleVal 2 and permanentVal 1 with
            // 10 creatures give 30.
            if (abil.vampiredParam == RpgParams.MaxHealth)
            {
                res = Math.Abs((abil.singleVal + abil.permanentVal) * caster.currCount);
            }

            return res;
        }

        // -----------------------------------
        private static float _calcSimplDmg(float baseDmg, UnitStackBase caster, UnitStackBase target, AbilityBase abil)
        {
            float battleMod = _calcBattleMod(caster, target);
            // Example: baseDmg 4, 10 creatures and battleMod 1.5 give 60, and a resistance of 20
            // then leaves 48.
            float res = baseDmg * caster.currCount * battleMod;

            _calcResist(target, abil, ref res);

            return res;
        }

        // -----------------------------------
        // that's an 'UnitStack.attackStep' emulation. Sync with it.
        private static void _getDotValues(UnitStackBase caster, UnitStackBase target, DotAbility abil,
            out float single, out float permanent, uint distToCaster, uint distToCastTarget, float attenuate, 
            SynchroRandom rnd, bool useMinDmg)
        {
            // Spell values are used as they are, without scaling by stack size or by any modifier.
            if (abil.isSpell)
            {
                if (rnd == null)
                {
                    single = useMinDmg ? abil.singleValMin : abil.singleValMax;
                }
                else
                {
                    // rnd.next rounds both bounds to integers and returns an integer in the
                    // inclusive range.
                    single = rnd.next(abil.singleValMin, abil.singleValMax);
                }

                permanent = abil.permanentVal;
            }
            else
            {
                // ... another formula ... 
                // for normal creature - crit. is disabled
                float battleMod = _calcBattleMod(caster, target);
                // The caster's damageSize is multiplied by its passive DamageSize coefficient.
                // damageCoeff comes from the base coefficients, keyed by caster class and target
                // class.
                float damageSizeCoeff = caster.unitBase.damageSize *
                                        caster.affectedAbilities.affectedPassive.getPassiveCoeff(RpgParams.DamageSize);
                float damageCoeff = BattleLogic.getBaseCoefficients().getDamageCoeff(
                    caster.unitBase.unitClass, target.unitBase.unitClass);

                if (rnd == null)
                {
                    single = useMinDmg ? abil.singleValMin : abil.singleValMax;
                    single = single*caster.currCount;
                }
                else
                {
                    // The bounds are scaled by stack size before rolling, so the roll spans the
                    // whole stack's range: 1 to 3 per creature with 10 creatures rolls 10 to 30.
                    single = rnd.next(abil.singleValMin*caster.currCount, abil.singleValMax*caster.currCount);
                }

                single = single * (battleMod * damageSizeCoeff * damageCoeff);
                // The permanent part is not random, but it gets the same stack and coefficient
                // scaling as the single part.
                permanent = abil.permanentVal * caster.currCount * battleMod * damageSizeCoeff * damageCoeff;
            }

            // Area correction is applied to both parts, and then both are negated so damage is
            // expressed as a negative change.
            single = -_correctValueByAreaType(single, abil, distToCaster, distToCastTarget, attenuate);
            permanent = -_correctValueByAreaType(permanent, abil, distToCaster, distToCastTarget, attenuate);
        }

        // -----------------------------------
        // that's an 'UnitStack.attackStep' emulation. Sync with it.
        static private void _getHotValues(UnitStackBase caster, UnitStackBase target, HotAbility abil,
            out float single, out float permanent, uint distToCaster, uint distToCastTarget, float attenuate)
        {
            // Spell heals use the ability values as they are. Creature heals scale by stack size
            // and the unit's healSize. No passive or battle modifiers are involved.
            if (abil.isSpell)
            {
                single = abil.singleVal;
                permanent = abil.permanentVal;
            }
            else
            {
                single = abil.singleVal * caster.currCount * caster.unitBase.healSize;
                permanent = abil.permanentVal * caster.currCount * caster.unitBase.healSize;
            }

            single = _correctValueByAreaType(single, abil, distToCaster, distToCastTarget, attenuate);
            permanent = _correctValueByAreaType(permanent, abil, distToCaster, distToCastTarget, attenuate);
        }

        // -----------------------------------
        // that's an 'UnitStack.attackStep' emulation. Sync with it.
        private static void _calcHealth(UnitStackBase caster, UnitStackBase target, HealAbility abil,
            uint distToCaster, uint distToCastTarget, float attenuate, Result res, SynchroRandom rnd)
        {
            res.clear();

            // Same split as _getHotValues: a spell heals by healVal, and a creature heals by
            // healVal times stack size times healSize. There is no random roll.
            if (abil.isSpell)
            {
                res.value = abil.healVal;
            }
            else
            {
                res.value = abil.healVal * caster.currCount * caster.unitBase.healSize;
            }

            res.value = _correctValueByAreaType(res.value, abil, distToCaster, distToCastTarget, attenuate);
        }

        // -----------------------------------
        // that's an 'UnitStack.attackStep' emulation. Sync with it.
        private static void _calcDamage(UnitStackBase caster, UnitStackBase target, DamageAbility abil,
            uint distToCaster, uint distToCastTarget, float attenuate, Result res, SynchroRandom rnd, bool useMinDmg)
        {
            // Clearing first matters: type stays DoneNormal unless a crit or a miss sets it.
            res.clear();

            // Spell damage skips the miss check, crit, battle and class modifiers and the distance
            // penalty. It only gets area correction, resistance and the one-point minimum below.
            if (abil.isSpell)
            {
                if (rnd == null)
                {
                    res.value = useMinDmg ? abil.damageMin : abil.damageMax;
                }
                else
                {
                    res.value = rnd.next(abil.damageMin, abil.damageMax);
                }
            }
            else
            {
                // check miss
                if (_checkMiss(caster))
                {
                    // A miss returns before area correction, resistance and negation, so value
                    // stays float.Epsilon.
                    res.type = ActionResult.Miss;
                    return;
                }

                // ... another formula ... 
                float battleMod = _calcBattleMod(caster, target);
                float critMod = 1;
                // Without a random source _checkCrit returns false, so previews never crit.
                bool isCrit = _checkCrit(caster, rnd);
                if (isCrit)
                {
                    critMod = BattleLogic.getBaseCoefficients().critMod;
                    res.type = ActionResult.DoneCrit;
                }

                float damageSizeCoeff = caster.unitBase.damageSize *
                                        caster.affectedAbilities.affectedPassive.getPassiveCoeff(RpgParams.DamageSize);
                float damageCoeff = BattleLogic.getBaseCoefficients().getDamageCoeff(caster.unitBase.unitClass,
                    target.unitBase.unitClass);

                // Without rnd, the chosen end of the range is used. A crit always takes the top of
                // the range instead of rolling.
                if (rnd == null)
                {
                    res.value = useMinDmg
                        ? abil.damageMin*caster.currCount
                        : abil.damageMax*caster.currCount;
                }
                else if (isCrit)
                {
                    res.value = abil.damageMax * caster.currCount;
                }
                else
                {
                    res.value = rnd.next(abil.damageMin*caster.currCount,
                                         abil.damageMax*caster.currCount);
                }

                // Example: a roll of 30, battleMod 1.2, no crit, and size and class coefficients
                // of 1 give 36. A crit multiplies the result further by critMod.
                res.value *= battleMod * critMod * damageSizeCoeff * damageCoeff;

                // if cast ability - attenuate damage
                bool isCast = abil.areaType == DistribTargetType.Point;
                // Only point-targeted abilities that are not moved attacks lose damage with
                // distance, and only when they are more than maxWithoutPenalty cells from the
                // caster.
                if (isCast && !abil.movedAttack && distToCaster > abil.maxWithoutPenalty)
                {
                    _calcAttenuateDamage(ref res.value, distToCaster, abil);
                }
            }

            res.value = _correctValueByAreaType(res.value, abil, distToCaster, distToCastTarget, attenuate);

            // calc resist
            _calcResist(target, abil, ref res.value);

            // wyol don not allowed - set damage to 1
            if (res.value < 1)
            {
                // Any value below one point, including float.Epsilon from a target outside a
                // dynamic radius or a fully resisted hit, becomes one point of damage.
                res.value = 1;
            }

            // Damage leaves this method as a negative change, at most -1 unless the attack missed.
            res.value = -res.value;
        }

        // -----------------------------------
        // that's an 'UnitStack.attackStep' emulation. Sync with it.
        private static float _correctValueByAreaType(float value, AbilityBase abil,
            uint distToCaster, uint distToCastTarget, float attenuate)
        {
            // distToCastTarget is the distance from the cast's centre target. A distance of 0
            // means the centre itself, which is never reduced for dynamic radius or chain.
            if (abil.areaType == DistribTargetType.DynamicRadius)
            {
                System.Collections.Generic.List<float> dynamicRange = null;
                // With no table for this area template, the value passes through unchanged.
                if (AbilityBase.dynamicRanges.TryGetValue(abil.areaTemplate, out dynamicRange))
                {
                    if (distToCastTarget > 0)
                    {
                        if (distToCastTarget <= dynamicRange.Count)
                        {
                            // The table index is distance minus one, so distance 1 uses the first
                            // factor.
                            value *= dynamicRange[(int) distToCastTarget - 1];
                        }
                        else
                        {
                            // Beyond the end of the table, the value becomes float.Epsilon,
                            // effectively nothing.
                            value = float.Epsilon;
                        }
                    }
                }
            }
            else if (abil.areaType == DistribTargetType.Conical)
            {
                // Conical areas use the attenuate factor supplied by the caller.
                value *= attenuate;
            }
            else if (abil.areaType == DistribTargetType.Chain && distToCastTarget > 0)
            {
                // Each chain jump multiplies by attenuateForChain again: 0.8 at distance 2 gives
                // 0.64.
                value *= (float) Math.Pow(abil.attenuateForChain, distToCastTarget);
            }

            // Any other area type is returned unchanged.
            return value;
        }

        // -----------------------------------
        private static bool _checkCrit(UnitStackBase caster, SynchroRandom rnd)
        {
            if (rnd != null)
            {
                // Crit chance is a percentage capped at maxCritChance. checkChance succeeds when
                // the chance exceeds a roll of 0 to 99.
                int chance = Math.Min(caster.unitBase.criticalChance,
                                      (int) BattleLogic.getBaseCoefficients().maxCritChance);
                return rnd.checkChance(chance);
            }
            return false;
        }

        // -----------------------------------
        private static float _calcBattleMod(UnitStackBase caster, UnitStackBase target)
        {
            // Attack and defence each include the passive multipliers. Surplus attack raises the
            // modifier linearly, capped at maxBattleMod. Surplus defence divides by the same form,
            // floored at minBattleMod. With coeff 0.05, attack 20 against defence 10 gives 1.5,
            // and attack 10 against defence 20 gives about 0.67.
            float coeff = BattleLogic.getBaseCoefficients().addinBattleModCoeff;
            float casterAttack = caster.unitBase.attack*caster.affectedAbilities.affectedPassive.getPassiveCoeff(RpgParams.Attack);
            float targetDefence = target.unitBase.defence*target.affectedAbilities.affectedPassive.getPassiveCoeff(RpgParams.Defence);

            if (casterAttack > targetDefence)
            {
                return Math.Min(BattleLogic.getBaseCoefficients().maxBattleMod,
                    (casterAttack - targetDefence)*coeff + 1);
            }
            else
            {
                return Math.Max(BattleLogic.getBaseCoefficients().minBattleMod,
                    1/((targetDefence - casterAttack)*coeff + 1));
            }
        }

        // -----------------------------------
        private static bool _checkMiss(UnitStackBase caster)
        {
            return false;
        }

        // -----------------------------------
        private static void _calcAttenuateDamage(ref float value, uint currDist, DamageAbility abil)
        {
            // _calcDamage calls this only when currDist exceeds maxWithoutPenalty, so deltaDist is
            // the number of cells past the penalty-free range.
            int deltaDist = (int) (currDist - abil.maxWithoutPenalty);
            if (deltaDist > 0)
            {
                float attenuateCoeff = BattleLogic.getBaseCoefficients().attenuateDamagePerCellCoeff*deltaDist;
                // The penalty grows per extra cell and is capped at maxDamagePenaltyCoeff. At 0.1
                // per cell, 3 extra cells keep 70% of the damage.
                attenuateCoeff = Math.Min(BattleLogic.getBaseCoefficients().maxDamagePenaltyCoeff, attenuateCoeff);
                value = value*(1 - attenuateCoeff);
            }
        }

        // -----------------------------------
        private static void _calcResist(UnitStackBase target, AbilityBase abil, ref float res)
        {
            int resist = 0;

            switch (abil.abilityAttackType)
            {
                case AbilityAttackType.Alchemical:
                    resist = target.unitBase.resistAlchemic;
                    break;
                case AbilityAttackType.Magical:
                    resist = target.unitBase.resistMagic;
                    break;
                case AbilityAttackType.Physical:
                    resist = target.unitBase.resistPhysic;
                    break;
                default:
                    // An unknown attack type is logged and leaves the value unresisted.
                    _log.Error("InteractionCalc._calcResist(): unknown resistType={0}, abilityId={1}",
                                                                                    abil.abilityAttackType.ToString(),
                                                                                    abil.id);
                    return;
            }
            // Resistance is a percentage: 25 keeps 75% of the value and 100 removes it. The sign
            // is kept, so this also works on already negated values.
            res *= (1 - resist/100f);
        }
    }
}
