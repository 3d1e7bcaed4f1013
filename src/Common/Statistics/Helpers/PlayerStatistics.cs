/*
 * Takes a snapshot of the current player from the game session. The constructor reads hero info,
 * location, premium status, the tutorial flag and config flags into public fields, and it sets
 * IsInited only after every read has finished. ToDict exposes the snapshot as a string-keyed
 * dictionary that the Firebase provider sends as event parameters or user properties, and
 * Stringify renders that same dictionary as quoted key-value text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Statistics.Constants;
using Gui;
using Loot;
using Runes;
using SharedTypes;
using UnityEngine;

namespace Common.Statistics.Helpers
{
    public class PlayerStatistics
    {
        public String UserId;
        public uint NodeId;
        public uint UserLevel;
        public long UserGold;
        public long UserCrystals;
        public double UserRating;
        public uint UserLeadership;
        public long UserExp;
        public int KingAuraLeft;
        public int FirstLoginTime;
        public int FirstPayment;
        public int LastPayment;
        public int TutorialCompleted;
        public int IsTest;
        public String BanReason;
        public string Versions;
        public string Revision;

        public PlayerStatistics()
        {
            // Any early return below leaves this false, so callers must check IsInited before
            // trusting the fields.
            IsInited = false;

            var session = GameCore.getSession();
            if (session == null || session.playerData == null)
            {
                Debug.LogWarning("[PlayerStatistics] ctr cancelled. session or player data is null.");
                return;
            }

            var heroInfo = session.playerData.description;
            UserId = session.playerData.description.clientId.ToString();

            if (session.location != null)
            {
                var node = session.location.currentNode;
                // The location uid comes from Location.instance here, not from session.location.
                var globalNodeId = Logic.PlayerPersistentData.getGlobalNodeId(Location.instance.uid, node.uid);
                NodeId = globalNodeId;
            }
            else
            {
                Debug.LogWarning("[PlayerStatistics] Location is not inited.");
                // uint.MaxValue marks an unknown node when no location is loaded.
                NodeId = uint.MaxValue;
            }

            UserLevel = heroInfo.level;
            UserGold = heroInfo.GetMoney(MoneyType.Money);
            UserCrystals = heroInfo.GetMoney(MoneyType.Crystal);
            UserRating = heroInfo.pvpHeroInfo.eloRating;
            UserLeadership = heroInfo.buffedLeadership;
            UserExp = heroInfo.totalExp;

            var kingAura = PremiumLicenseHelper.FindPremium();
            // Premium expiry minus the current Unix time, or 0 when no premium is found; the value
            // goes negative once the current time passes expDateTime.
            KingAuraLeft = kingAura != null ? kingAura.expDateTime - ZENRAVIA.Server.Times.TimeManager.getUnixTime() : 0; 

            FirstLoginTime = heroInfo.installTime;

            LastPayment = heroInfo.payLastUnixTime;

            TutorialCompleted = TutorialManager.Singleton.Finished ? 1 : 0;

			// Because || binds tighter than ?:, either flag alone gives 1.
			IsTest = GameCore.instance.GameConfig.isTestUser || heroInfo.isAdmin ? 1 : 0;

            var ban = heroInfo.ban;
            // A missing ban or a negative reason gives "none"; otherwise the enum member name, or
            // the plain number when the value has no named member.
            BanReason = ban == null || ban.reason < 0 ? "none" : ((Constants.RestrictionReason)ban.reason).ToString();

            // The two numbers are joined with no separator, so build 512 and protocol 1 give
            // "5121".
            Versions = string.Format("{0}{1}", VersionInfo.Revision.ToString(), VersionInfo.ProtoVersion.ToString());

            IsInited = true;
        }

        public bool IsInited { get; private set; }

        public Dictionary<string, object> ToDict()
        {
            // UserLevel is cast to int while NodeId and UserLeadership stay uint; the Firebase
            // conversion turns both kinds into 64-bit integers.
            return new Dictionary<string, object>
            {
                {"user_id", UserId},
                {"node_id", NodeId},
                {"u_level", (int)UserLevel},
                {"t_gold", UserGold},
                {"t_crystal", UserCrystals},
                {"t_rating", UserRating},
                {"t_leadership", UserLeadership},
                {"t_exp", UserExp},
                {"roau_h_left", KingAuraLeft},
                {"first_login", FirstLoginTime},
                {"is_tutorial_completed", TutorialCompleted},
                {"is_test", IsTest },
                {"ban_reason", BanReason },
                {"versions",Versions},
            };
        }

        internal string Stringify()
        {
            // Each key and each value is wrapped in double quotes whatever its type, with commas
            // between the pairs but not after the last one, and the text ends with "},".
            var sb = new StringBuilder();
            var dict = ToDict();
            sb.Append('{');
            var lastIndx = dict.Count - 1;
            var i = 0;
            foreach (var pair in dict)
            {
                sb.Append('"');
                sb.Append(pair.Key);
                sb.Append('"');
                sb.Append(':');
                sb.Append('"');
                sb.Append(pair.Value);
                sb.Append('"');
                if (i != lastIndx)
                {
                    sb.Append(',');
                }
                ++i;
            }
            sb.Append('}');
            sb.Append(',');

            var result = sb.ToString();
            return result;
        }
    }
}
