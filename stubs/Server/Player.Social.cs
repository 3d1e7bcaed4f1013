// The social area's part of a connected client: the hero's gift letters and clan chevron in its description, and at
// login the gift state (who got a gift today, the day's limit), the hero's clan, the clan invitations waiting for it
// (stored events), and the chat: the client's ChatClient (LocationClient.getChatClient) is given the global room and
// the clan's room.
using System.Collections.Generic;
using Protocol;
using SharedTypes;
using ZalsaRio.UnityClient;

namespace GameServer
{
    public partial class Player
    {
        /// <summary>The client's ChatClient, once the client handed it over; the chat rooms call it.</summary>
        public RIChatClient chatClient { get; private set; }

        public Social social
        {
            get { return hero.social; }
        }

        public bool connected
        {
            get { return new List<Player>(lobby.players).Contains(this); }
        }

        /// <summary>The short name of the hero's clan, or empty.</summary>
        public string clanChevron
        {
            get
            {
                Social.Clan clan = social.clanOf(hero.clientId);
                return clan != null ? clan.chevron : string.Empty;
            }
        }

        partial void describeSocial(HeroDescription d)
        {
            d.gifts = new List<PlayerGiftInfo>(social.gifts);
            d.clanChevron = clanChevron;
        }

        partial void loginSocial()
        {
            sendGiftState(GiftOperationError.UpdatePlayersGiftState, 0, 0);
            Social.Clan clan = social.clanOf(hero.clientId);
            if (clan != null)
                client.updateClanDescription(describeClan(clan));
            List<Protocol.PlayerRuntimeEventsData> invites = new List<Protocol.PlayerRuntimeEventsData>();
            foreach (Social.Clan invitedBy in social.clans)
            {
                if (invitedBy.invited.Contains(hero.clientId))
                    invites.Add(new Protocol.PlayerRuntimeEventsData(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_CLAN, inviteOf(invitedBy)));
            }
            if (invites.Count > 0)
                client.onPopStoredEvents(new PlayerRuntimeEventsDataList { events = invites });
            client.getChatClient((chat, status) =>
            {
                chatClient = chat;
                social.room(ChatRoomTypes.GLOBAL_CHAT_ROOM, 0).join(this);
                joinClanRoom();
            });
        }

        /// <summary>The hero's clan's room, when the hero has a clan.</summary>
        public void joinClanRoom()
        {
            Social.Clan clan = social.clanOf(hero.clientId);
            if (clan != null)
                social.room(ChatRoomTypes.CLAN_CHAT_ROOM, (long)clan.id).join(this);
        }

        /// <summary>The gift state after a gift operation (or at login): who got a gift today, and the day's limit.</summary>
        public void sendGiftState(GiftOperationError result, int toPlayer, uint itemId)
        {
            GiftOperationResult state = new GiftOperationResult();
            state.operationResult = (int)result;
            state.giftToPlayer = toPlayer;
            state.itemId = itemId;
            state.dateTime = (uint)serverUnixTime;
            state.maxGiftsCount = social.maxGiftsPerDay;
            state.giftAllPlayers = new List<int>(social.gifted);
            client.OnSetGiftResult(state);
        }

        /// <summary>The clan as its members' clients keep it (ClanDescription): the leader apart from the members.</summary>
        public ClanDescription describeClan(Social.Clan clan)
        {
            ClanDescription d = new ClanDescription();
            d.clanId = clan.id;
            d.name = clan.name;
            d.chevron = clan.chevron;
            d.leaderHeroId = (ulong)clan.leader;
            d.leaderClientId = clan.leader;
            d.members = new List<ClanDescription.ClanMember>(clan.members);
            d.rating = clan.rating;
            d.msgOfTheDay = clan.message;
            d.points = clan.points;
            d.alive = true;
            return d;
        }

        public InviteClanData inviteOf(Social.Clan clan)
        {
            InviteClanData invite = new InviteClanData();
            invite.clanId = clan.id;
            invite.shortClanName = clan.chevron;
            invite.fullClanName = clan.name;
            invite.heroId = (ulong)clan.leader;
            invite.heroName = nameOf(clan.leader);
            return invite;
        }

        /// <summary>The name of the hero or a neighbour by client id.</summary>
        public string nameOf(int clientId)
        {
            if (clientId == hero.clientId)
                return hero.name;
            Social.Neighbour neighbour = social.neighbour(clientId);
            return neighbour != null ? neighbour.name : string.Empty;
        }
    }
}
