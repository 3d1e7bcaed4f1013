// The social area's RAILocation handlers (keys as AI/RProxy.AI.RAILocation.cs sends them): the clans the server keeps
// (info, top, create and rename through a purchase in the item mall, invitations and their answers, ranks, kick,
// leave, dissolve, the message of the day, by the rights of SharedTypes.ClanDescription.checkPermission and the base
// coefficients' clan rules) and gifts between friends (one a friend a day, up to the day's limit; the gift is the item of
// the giver's level; a taken gift goes to the hero's inventory).
using System.Collections.Generic;
using Protocol;
using SharedTypes;
using Action = SharedTypes.ClanDescription.ClanAction;
using Code = SharedTypes.ClanActionErrorCode;
using MemberType = SharedTypes.ClanDescription.ClanMember.MemberType;

namespace GameServer
{
    public partial class LocationService
    {
        partial void registerSocial()
        {
            on(47, "getClanInfo", args => _bytes(_clanInfo()));
            on(37, "getClanTop", args => _bytes(_clanTop()));
            on(19, "getCreateClanTradeContext", args => _bytes(_clanTrade((string)args[1], (string)args[2], false)));
            on(45, "getRenameClanTradeContext", args => _bytes(_clanTrade((string)args[1], (string)args[2], true)));
            on(16, "changeMsgOfTheDay", args => (int)_clanAction(Action.ChangeMsgOfTheDay, 0, clan => clan.message = (string)args[1] ?? string.Empty));
            on(39, "inviteClanRequest", args => (int)_invite((int)(long)args[1]));
            on(15, "inviteClanAnswer", args => (int)_join((ulong)(long)args[1], (int)(long)args[2]));
            on(56, "kickClanMember", args => (int)_clanAction(Action.KickClanMember, (int)(long)args[1], clan => clan.members.RemoveAll(m => m.clientId == (int)(long)args[1])));
            on(41, "increaseToAOfficer", args => (int)_clanAction(Action.IncreaseToAOfficer, (int)(long)args[1], clan => _member(clan, (int)(long)args[1]).memberType = MemberType.OFFICER));
            on(28, "decreaseToASolder", args => (int)_clanAction(Action.DecreaseToASolder, (int)(long)args[1], clan => _member(clan, (int)(long)args[1]).memberType = MemberType.SOLDIER));
            on(14, "increaseToALeader", args => (int)_clanAction(Action.IncreaseToALeader, (int)(long)args[1], clan => _passLeadership(clan, (int)(long)args[1])));
            on(44, "leaveClan", args => (int)_clanAction(Action.LeaveClan, 0, _leave));
            on(24, "dissolveClan", args => (int)_clanAction(Action.DissolveClan, 0, clan => social.clans.Remove(clan)));
            on(20, "sendGiftToPlayer", args =>
            {
                _sendGift((int)args[1]);
                return null;
            });
            on(50, "acceptGiftFromPlayer", args =>
            {
                _acceptGift((ulong)(long)args[1], (uint)(int)args[2]);
                return null;
            });
        }

        private Social social
        {
            get { return hero.social; }
        }

        private static byte[] _bytes<T>(T value) where T : Network.Core.BinSaver.IDataStruct
        {
            return Network.Core.RClasses.StructSerializer.toArray(ref value);
        }

        #region clans

        private ClanInfo _clanInfo()
        {
            ClanInfo info = new ClanInfo();
            Social.Clan clan = social.clanOf(hero.clientId);
            if (clan == null)
                return info;
            List<int> ids = new List<int> { clan.leader };
            clan.members.ForEach(m => ids.Add(m.clientId));
            foreach (int id in ids)
            {
                Social.Neighbour neighbour = social.neighbour(id);
                uint level = neighbour != null ? neighbour.level : hero.level;
                double elo = neighbour != null ? neighbour.elo : social.elo;
                info.mainData.memberIds.Add(id.ToString());
                info.mainData.nameLevelHeroes.Add(new RedisHeroData(level, player.nameOf(id)).ToString());
                info.mainData.eloHeroes.Add(new ClanInfoRawData.Elos { currElo = elo, weekElo = 0 });
            }
            return info;
        }

        /// <summary>The clans by rating, the hero's clan's place among them.</summary>
        private ClanTop _clanTop()
        {
            ClanTop top = new ClanTop();
            List<Social.Clan> clans = new List<Social.Clan>(social.clans);
            clans.Sort((a, b) => b.rating.CompareTo(a.rating));
            Social.Clan own = social.clanOf(hero.clientId);
            foreach (Social.Clan clan in clans)
            {
                top.ids.Add(clan.id.ToString());
                top.ratings.Add(clan.rating);
                top.names.Add(new ClanTop.Names(clan.name, clan.chevron).serialiseToString());
            }
            top.selfClanPlaceInTheTop = own != null ? clans.IndexOf(own) : 0;
            return top;
        }

        /// <summary>
        /// A clan's names checked as creating (or renaming) one needs them; Ok comes with the trade context of the item
        /// mall's create (rename) item, whose purchase makes (renames) the clan.
        /// </summary>
        private ClanTradeContext _clanTrade(string fullName, string shortName, bool rename)
        {
            ClanTradeContext trade = new ClanTradeContext();
            fullName = (fullName ?? string.Empty).Trim();
            shortName = (shortName ?? string.Empty).Trim();
            Social.Clan own = social.clanOf(hero.clientId);
            trade.errorCode = _checkNames(fullName, shortName, own, rename);
            if (trade.errorCode != Code.Ok)
                return trade;
            uint item = rename ? social.coefficients.clan_renameItemId : social.coefficients.clan_createItemId;
            trade.tradeContext = player.mall.openTrade(hero, item, 1, () =>
            {
                Mall.take(hero, item);
                if (rename)
                    _rename(own, fullName, shortName);
                else
                    _create(fullName, shortName);
            });
            if (string.IsNullOrEmpty(trade.tradeContext))
                trade.errorCode = Code.UnknownError;
            return trade;
        }

        private Code _checkNames(string fullName, string shortName, Social.Clan own, bool rename)
        {
            if (rename && own == null)
                return Code.PlayerClanNotFound;
            if (rename && !player.describeClan(own).checkPermission(Action.RenameClan, (ulong)hero.clientId))
                return Code.AccessDenied;
            if (!rename && own != null)
                return Code.PlayerAlreadyHaveClan;
            if (!rename && hero.level < social.coefficients.clan_minPlayerLevel)
                return Code.MinPlayerLevelLimit;
            // A rename keeps a name the client sends empty.
            if (rename ? fullName.Length == 0 && shortName.Length == 0 : fullName.Length == 0 || shortName.Length == 0)
                return Code.EmptyClanName;
            if (fullName.Length > 0 && social.clans.Exists(clan => clan != own && string.Equals(clan.name, fullName, System.StringComparison.OrdinalIgnoreCase)))
                return Code.FullNameAlreadyExist;
            if (shortName.Length > 0 && social.clans.Exists(clan => clan != own && string.Equals(clan.chevron, shortName, System.StringComparison.OrdinalIgnoreCase)))
                return Code.ShortNameAlreadyExist;
            return Code.Ok;
        }

        private void _create(string fullName, string shortName)
        {
            ulong id = 1;
            social.clans.ForEach(clan => id = System.Math.Max(id, clan.id + 1));
            Social.Clan created = new Social.Clan { id = id, name = fullName, chevron = shortName, leader = hero.clientId, rating = social.elo };
            social.clans.Add(created);
            ServerHost.Log("clan " + id + " [" + shortName + "] " + fullName + " created by " + hero.name);
            _clanChanged(created);
            player.joinClanRoom();
        }

        private void _rename(Social.Clan clan, string fullName, string shortName)
        {
            if (fullName.Length > 0)
                clan.name = fullName;
            if (shortName.Length > 0)
                clan.chevron = shortName;
            _clanChanged(clan);
        }

        /// <summary>
        /// An action of the hero on its clan (and on a member of it, when target is one), when the hero's rank allows
        /// it: the action changes the clan, and the hero's client gets the clan again.
        /// </summary>
        private Code _clanAction(Action action, int target, System.Action<Social.Clan> change)
        {
            Social.Clan clan = social.clanOf(hero.clientId);
            if (clan == null)
                return Code.PlayerClanNotFound;
            if (!player.describeClan(clan).checkPermission(action, (ulong)hero.clientId))
                return Code.AccessDenied;
            if (target != 0 && (target == hero.clientId || _member(clan, target) == null))
                return target == clan.leader ? Code.CantKickClanLeader : Code.PlayerNotFound;
            change(clan);
            if (!social.clans.Contains(clan) || !clan.contains(hero.clientId))
            {
                social.room(ChatRoomTypes.CLAN_CHAT_ROOM, (long)clan.id).leave(player);
                clan = null;
            }
            _clanChanged(clan);
            return Code.Ok;
        }

        private static ClanDescription.ClanMember _member(Social.Clan clan, int clientId)
        {
            return clan.members.Find(m => m.clientId == clientId);
        }

        private void _passLeadership(Social.Clan clan, int target)
        {
            clan.members.RemoveAll(m => m.clientId == target);
            clan.members.Add(new ClanDescription.ClanMember { heroId = (ulong)hero.clientId, clientId = hero.clientId, memberType = MemberType.OFFICER });
            clan.leader = target;
        }

        /// <summary>The hero leaves; a leader hands the clan to an officer (else to any member), and a clan left empty is gone.</summary>
        private void _leave(Social.Clan clan)
        {
            clan.members.RemoveAll(m => m.clientId == hero.clientId);
            if (clan.leader != hero.clientId)
                return;
            ClanDescription.ClanMember heir = clan.members.Find(m => m.memberType == MemberType.OFFICER) ?? (clan.members.Count > 0 ? clan.members[0] : null);
            if (heir == null)
            {
                social.clans.Remove(clan);
                return;
            }
            clan.members.Remove(heir);
            clan.leader = heir.clientId;
        }

        /// <summary>The hero's client gets its clan as it is now (none once the hero is out of it), and the hero its chevron.</summary>
        private void _clanChanged(Social.Clan clan)
        {
            if (clan != null && !clan.contains(hero.clientId))
                clan = null;
            player.client.updateClanDescription(clan != null ? player.describeClan(clan) : null);
            player.heroChanged();
        }

        /// <summary>An invitation from the hero's clan to a neighbour; it waits for the neighbour's answer.</summary>
        private Code _invite(int target)
        {
            Social.Clan clan = social.clanOf(hero.clientId);
            if (clan == null)
                return Code.PlayerClanNotFound;
            if (!player.describeClan(clan).checkPermission(Action.InviteInClan, (ulong)hero.clientId))
                return Code.AccessDenied;
            Social.Neighbour neighbour = social.neighbour(target);
            if (neighbour == null)
                return Code.PlayerNotFound;
            if (social.clanOf(target) != null)
                return Code.PlayerAlreadyHaveClan;
            if (neighbour.level < social.coefficients.clan_minPlayerLevel)
                return Code.MinPlayerLevelLimit;
            if (clan.members.Count >= social.coefficients.clan_maxMembersCount)
                return Code.ClanFull;
            if (!clan.invited.Contains(target))
                clan.invited.Add(target);
            return Code.Ok;
        }

        /// <summary>The hero's yes to an invitation of a clan: the hero joins it as a soldier.</summary>
        private Code _join(ulong clanId, int inviter)
        {
            Social.Clan clan = social.clan(clanId);
            if (clan == null || !clan.invited.Contains(hero.clientId) || !clan.contains(inviter))
                return Code.InviteRequestNotFound;
            if (social.clanOf(hero.clientId) != null)
                return Code.PlayerAlreadyHaveClan;
            if (clan.members.Count >= social.coefficients.clan_maxMembersCount)
                return Code.ClanFull;
            clan.invited.Remove(hero.clientId);
            clan.members.Add(new ClanDescription.ClanMember { heroId = (ulong)hero.clientId, clientId = hero.clientId, memberType = MemberType.SOLDIER });
            _clanChanged(clan);
            player.joinClanRoom();
            return Code.Ok;
        }

        #endregion

        #region gifts

        private void _sendGift(int target)
        {
            GiftOperationError result = GiftOperationError.AllOk;
            uint item = social.giftItem(hero.level);
            Social.Neighbour neighbour = social.neighbour(target);
            if (target == hero.clientId)
                result = GiftOperationError.CannotSendToHimself;
            else if (neighbour == null)
                result = GiftOperationError.GiftInternalServerError;
            else if (social.gifted.Contains(target))
                result = GiftOperationError.GiftToPlayerAlreadySended;
            else if (social.gifted.Count >= social.maxGiftsPerDay)
                result = GiftOperationError.MaxGiftsPerDayExceeded;
            else if (item == 0)
                result = GiftOperationError.GiftNotFoundForPlayerLevel;
            if (result == GiftOperationError.AllOk)
            {
                social.gifted.Add(target);
                neighbour.gifts.Add(new PlayerGiftInfo { fromPlayer = (ulong)hero.clientId, itemId = item, time = (uint)Player.serverUnixTime });
                ServerHost.Log("gift " + item + " from " + hero.name + " to " + neighbour.name);
            }
            player.sendGiftState(result, target, result == GiftOperationError.AllOk ? item : 0);
        }

        /// <summary>Takes the gift letter of this sender and time (all of them for the maximum values): its item goes to the inventory.</summary>
        private void _acceptGift(ulong from, uint time)
        {
            bool all = from == ulong.MaxValue && time == uint.MaxValue;
            List<PlayerGiftInfo> taken = social.gifts.FindAll(g => all || g.fromPlayer == from && g.time == time);
            foreach (PlayerGiftInfo gift in taken)
            {
                social.gifts.Remove(gift);
                Mall.give(hero, gift.itemId, 1);
            }
            if (taken.Count > 0)
                player.heroChanged();
        }

        #endregion
    }
}
