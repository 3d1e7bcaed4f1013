/*
 * Keeps a cached list of clan member summaries and refreshes it from the server on request. One
 * lazily created instance holds the list. updateData either hands back the cached list at once or,
 * when not quick, checks the player's clan and permission, asks the server for clan info and
 * rebuilds the list in the response handler. Each member of the player's clan description is
 * matched by hero id against the server's main data, and the addin data then fills any rating or
 * name still missing. Callers always receive the same list object, which later refreshes clear and
 * refill.
 */
using System;
using System.Collections.Generic;
using Logic;
using SharedTypes;
using AI;
using Common.Logger;

namespace Clans
{
    public class ClanInfoManager
    {
        /// <summary>
        /// Per-member summary whose defaults of zero and empty string double as "not yet filled"
        /// markers for the merge steps below.
        /// </summary>
        public class ClanMemberInfo
        {
            public ClanMemberInfo()
            {
                fWeekRating = 0.0;
                iLevel = 0;
                iRating = 0;
                iHeroId = 0;
                sHeroName = string.Empty;
            }
            public ulong iHeroId { get; set; }
            public uint iRating { get; set; }
            public uint iLevel { get; set; }
            public double fWeekRating { get; set; }
            public string sHeroName { get; set; }
            public ClanDescription.ClanMember.MemberType iMemberType { get; set; }
        };
        private ClanInfoManager()
        {

        }

        public delegate void ClanInfoManagerCallback(List<ClanMemberInfo> result);

        private static readonly Logger _log = Logger.get(typeof(ClanInfoManager));

        /// <summary>
        /// Shared list that is cleared and refilled in place, so a list reference handed to a
        /// callback changes on every later refresh.
        /// </summary>
        private List<ClanMemberInfo> _memberCollection = new List<ClanMemberInfo>();
        private static ClanInfoManager _clanInfoManager = null;

        /// <summary>
        /// Creates the instance on first read without any locking.
        /// </summary>
        public static ClanInfoManager instance
        {
            get
            {
                if (_clanInfoManager == null)
                {
                    _clanInfoManager = new ClanInfoManager();
                }

                return _clanInfoManager;
            }
        }

        /// <summary>
        /// With bQuick true the callback runs synchronously with whatever is cached, which is an
        /// empty list before the first refresh. Otherwise the callback runs later from the server
        /// response, or not at all if the checks or the request fail.
        /// </summary>
        public void updateData(bool bQuick, ClanInfoManagerCallback callback)
        {
            if (bQuick)
            {
                if (callback != null)
                {
                    callback(_memberCollection);
                }
            }
            else
            {
                _updateData(callback);
            }
        }

        private void _updateData(ClanInfoManagerCallback callback)
        {
            _log.Debug("begin _updateData");
            LogicSession session = GameCore.getSession();
            // Returns silently, without calling the callback, when the player has no clan or lacks
            // permission to read clan info.
            if (session.playerData.clanDescription == null ||
                !session.playerData.clanDescription.checkPermission(ClanDescription.ClanAction.GetClanInfo,
                                                                    session.playerData.description.heroId))
            {
                return;
            }
            session.serverLocation.getClanInfo(delegate(
                                                        ClanInfo result,
                                                        int status)
                                               {
                                                   _log.Debug("getClanInfo status = {0}", status);
                                                   // A nonzero status or a null result leaves the
                                                   // previous list untouched and skips the callback.
                                                   if (status == 0 && result != null)
                                                   {
                                                       ClanDescription myClan = session.playerData.clanDescription;
                                                       if (myClan != null)
                                                       {
                                                           // The list is emptied before the members check, so a
                                                           // clan with null members ends with an empty list and
                                                           // no callback, since the callback sits inside that
                                                           // check.
                                                           _memberCollection.Clear();
                                                           if (myClan.members != null)
                                                           {
                                                               foreach (ClanDescription.ClanMember cm in myClan.members)
                                                               {
                                                                   ClanMemberInfo memberInfo = new ClanMemberInfo();
                                                                   memberInfo.iHeroId = cm.heroId;
                                                                   memberInfo.iMemberType = cm.memberType;
                                                                   // memberIds, nameLevelHeroes and eloHeroes are read
                                                                   // as parallel lists sharing index i, and ids arrive
                                                                   // as strings that must parse as ulong. If several
                                                                   // valid entries match one hero, the last one wins.
                                                                   for (int i = 0; i < result.mainData.memberIds.Count; ++i)
                                                                   {
                                                                       ulong id = ulong.Parse(result.mainData.memberIds[i]);
                                                                       if (id == cm.heroId &&
                                                                           result.mainData.isValidItem(result.mainData.nameLevelHeroes[i], result.mainData.eloHeroes[i]))
                                                                       {
                                                                           RedisHeroData heroInfo = result.mainData.getHeroData(result.mainData.nameLevelHeroes[i]);
                                                                           memberInfo.iLevel = heroInfo.level;
                                                                           memberInfo.sHeroName = heroInfo.name;
                                                                           ClanInfoRawData.Elos elo = result.mainData.eloHeroes[i];
                                                                           memberInfo.iRating = System.Convert.ToUInt32(elo.currElo);
                                                                           // A NaN weekly rating is stored as 0.
                                                                           memberInfo.fWeekRating = double.IsNaN(elo.weekElo) ? 0.0 : elo.weekElo;
                                                                       }
                                                                   }

                                                                   if (result.addinData != null)
                                                                   {
                                                                       for (int i = 0; i < result.addinData.Count; ++i)
                                                                       {
                                                                           ClanMemberDescription mDesc = result.addinData[i];
                                                                           if (mDesc.heroId == cm.heroId)
                                                                           {
                                                                               // Addin data only fills gaps. A rating of 0, whether
                                                                               // it was unmatched or truly zero, is replaced. For
                                                                               // example, an eloRating of 1500.4 becomes 1500.
                                                                               // Convert.ToUInt32 rounds to nearest and throws for
                                                                               // negative values.
                                                                               if (memberInfo.iRating == 0)
                                                                               {
                                                                                   memberInfo.iRating = System.Convert.ToUInt32(double.IsNaN(mDesc.eloRating) ? 0.0 : mDesc.eloRating);
                                                                               }

                                                                               // An empty name means no valid main-data entry
                                                                               // matched this hero, so the addin name is used
                                                                               // instead.
                                                                               if (memberInfo.sHeroName == string.Empty)
                                                                               {
                                                                                   memberInfo.sHeroName = mDesc.name;
                                                                               }
                                                                           }
                                                                       }
                                                                   }

                                                                   // Members that get no name from either source are
                                                                   // dropped, so the list can be shorter than the
                                                                   // clan's member list.
                                                                   if (memberInfo.sHeroName != string.Empty)
                                                                   {
                                                                       _memberCollection.Add(memberInfo);
                                                                   }
                                                               }

                                                               // Runs once after all members are merged, inside the
                                                               // server response handler rather than in the
                                                               // caller's flow.
                                                               if (callback != null)
                                                               {
                                                                   callback(_memberCollection);
                                                               }
                                                           }


                                                       }
                                                   }
                                               }
                );
        }
    }
}
