using System;
using System.Collections.Generic;
using Shared.GlobalImpacts;
using static SharedTypes.GlobalImpacts;

namespace SharedTypes
{
    /// <summary>
    /// The bonuses a hero's global buffs and licences give him, summed over all of them. A
    /// relative modifier is a fraction: the buffed value is value * (1 + rel) + abs.
    /// </summary>
    public class HeroGlobalImpactParams
    {
        public int leadershipAbsModifer;
        public double leadershipRelModifer;
        public int expBattleBonusAbsModifer;
        public double expBattleBonusRelModifer;
        public int moneyBattleBonusAbsModifer;
        public double moneyBattleBonusRelModifer;
        public int warPointsAbsModifier;
        public double warPointsRelModifier;
        public int staminaAbsModifier;
        public double staminaRelModifier;
        /// <summary>
        /// The factor of a creature's maximum moral (BaseCoefficients.getMaxCreatureMoralByTier);
        /// no global impact changes it, so it stays neutral.
        /// </summary>
        public double maxMoralAbsModifier = 1.0;

        public HeroGlobalImpactParams()
        {
        }

        /// <summary>
        /// Recomputes every modifier from the hero's buffs and licences. Without the global impacts
        /// collection, or for an impact kind it doesn't know, nothing is added.
        /// </summary>
        public void calcImpacts(HeroDescription hero)
        {
            leadershipAbsModifer = 0;
            leadershipRelModifer = 0.0;
            expBattleBonusAbsModifer = 0;
            expBattleBonusRelModifer = 0.0;
            moneyBattleBonusAbsModifer = 0;
            moneyBattleBonusRelModifer = 0.0;
            warPointsAbsModifier = 0;
            warPointsRelModifier = 0.0;
            staminaAbsModifier = 0;
            staminaRelModifier = 0.0;

            GlobalImpactsCollection collection = GlobalImpactsCollection.the;
            if (hero == null || collection == null)
                return;

            _addImpacts(collection, hero.global_buffs);
            _addImpacts(collection, hero.licenses);
        }

        private void _addImpacts(GlobalImpactsCollection collection, List<GlobalImpactDescription> impacts)
        {
            if (impacts == null)
                return;

            foreach (GlobalImpactDescription desc in impacts)
            {
                if (desc == null)
                    continue;

                GlobalImpactBase impact = collection.getGlobalImpact(desc.impactId);
                if (impact == null)
                    continue;

                uint uid = desc.impactId;
                leadershipAbsModifer += impact.getLeadershipAbsModifer(uid);
                leadershipRelModifer += impact.getLeadershipRelModifer(uid);
                expBattleBonusAbsModifer += impact.getExpBattleBonusAbsModifer(uid);
                expBattleBonusRelModifer += impact.getExpBattleBonusRelModifer(uid);
                moneyBattleBonusAbsModifer += impact.getMoneyBattleBonusAbsModifer(uid);
                moneyBattleBonusRelModifer += impact.getMoneyBattleBonusRelModifer(uid);
                warPointsAbsModifier += impact.getWarPointsBattleBonusAbsModifer(uid);
                warPointsRelModifier += impact.getWarPointsBattleBonusRelModifer(uid);
                staminaAbsModifier += impact.getStaminaAbsModifier(uid);
                staminaRelModifier += impact.getStaminaRelModidief(uid);
            }
        }

        public uint getBuffedLeadership(uint leadership)
        {
            return _buff(leadership, leadershipRelModifer, leadershipAbsModifer);
        }

        public uint getBuffedStamina(uint stamina)
        {
            return _buff(stamina, staminaRelModifier, staminaAbsModifier);
        }

        /// <summary>
        /// Rounded down and never below zero.
        /// </summary>
        private static uint _buff(uint value, double rel, int abs)
        {
            double buffed = value * (1.0 + rel) + abs;
            return buffed > 0 ? (uint)buffed : 0;
        }
    }
}
