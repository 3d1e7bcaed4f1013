using System;
using System.Collections.Generic;

using Logic;
using Shared.GlobalImpacts;
using SharedTypes;
using ZENRAVIA.Server.Times;

namespace Common
{
    /// <summary>
    /// The premium account licence ("king aura") among a hero's licences. A licence counts only
    /// until its expiry, compared with the server's time.
    /// </summary>
    public static class PremiumLicenseHelper
    {
        /// <summary>
        /// The player's own premium licence, expired or not; null when he never had one.
        /// </summary>
        public static GlobalImpacts.GlobalImpactDescription FindPremium()
        {
            LogicSession session = GameCore.getSession();
            if (session == null || session.playerData == null || session.playerData.description == null)
                return null;
            return _find(session.playerData.description.licenses);
        }

        /// <summary>
        /// True when the hero holds a premium licence that has not expired by the server's time.
        /// </summary>
        public static bool HavePremium(BattleHeroDescription hero)
        {
            if (hero == null)
                return false;
            GlobalImpacts.GlobalImpactDescription license = _find(hero.licenses);
            if (license == null)
                return false;
            return license.expDateTime < 0 || license.expDateTime > _serverUnixTime();
        }

        private static GlobalImpacts.GlobalImpactDescription _find(List<GlobalImpacts.GlobalImpactDescription> licenses)
        {
            if (licenses == null)
                return null;
            foreach (GlobalImpacts.GlobalImpactDescription license in licenses)
            {
                if (license != null && license.impactType == GlobalImpactsIds.GlobalLicensePremiumAccount)
                    return license;
            }
            return null;
        }

        private static int _serverUnixTime()
        {
            LogicSession session = GameCore.getSession();
            if (session == null)
                return TimeManager.getUnixTime();
            return TimeManager.convertDateTimeToUnixTime(session.serverTime);
        }
    }
}
