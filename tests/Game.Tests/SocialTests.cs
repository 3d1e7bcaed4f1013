using System.Collections.Generic;
using System.Linq;
using Gui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Clans, chat, friends and mail as a person plays them on the map, with the server stand-in: the chat panel's lines
    // through the server's chat room, a clan created in the item mall and its settings, a neighbour's gift letter taken and
    // a gift sent back; and the server's refusals the game shows.
    public class SocialTests : IClassFixture<LoggedIn>
    {
        static Form Panel { get { return Manager.Singleton.FindForm("AdventurePanel"); } }

        static void Type(Widget edit, string text)
        {
            Play.Click(edit);
            PlayerLoop.AddInputString(text);
            Play.Frames(2);
        }

        static void Press(KeyCode key)
        {
            PlayerLoop.KeyDown(key);
            Play.Frames(1);
            PlayerLoop.KeyUp(key);
            Play.Frames(1);
        }

        static List<T> All<T>(Widget root) where T : Widget
        {
            var found = new List<T>();
            root.ForEachChild(true, w => { if (w is T) found.Add((T)w); });
            return found;
        }

        static string Text(Widget root, string name)
        {
            return ((RichTextWidget)root.FindWidget(name)).Text;
        }

        // The message box the game opened: its text, then closed by its OK as the player does.
        static string Message()
        {
            Assert.True(Play.Until(() => Play.IsActive(InfoMessageForm.TypeName)), "no message box");
            Play.Frames(2);
            Form box = Manager.Singleton.FindForm(InfoMessageForm.TypeName);
            string text = Text(box, "text");
            Play.Click(box.FindWidget("closeButton"));
            Assert.False(Play.IsActive(InfoMessageForm.TypeName));
            return text;
        }

        [Fact]
        public void ChatLinesComeBackFromTheRoomToThePanelAndAnEmptyOneIsNotSent()
        {
            // The world chat's tab (the server's global room; a clan's tab may stand beside it), then two lines and an empty one.
            ChatWidget chat = OpenChatOn(ChatChannel.GLOBAL_CHANNEL);
            foreach (string line in new[] { "hello all", "who hunts wolves?", "" })
            {
                Type(chat.FindWidget("edit"), line);
                Press(KeyCode.Return);
            }
            Play.Frames(30);
            Assert.Equal(new[] { "Aldric: hello all", "Aldric: who hunts wolves?" }, All<ChatMessageWidget>(chat).Select(m => m.MessageTextWidget.Text));
        }

        // A chat command naming its channel by a word ("/removetab world") is handled, and the line is cleared.
        [Fact]
        public void AChatCommandWithAWordForItsChannelIsClearedFromTheLine()
        {
            // The system tab: it has no room, so the line goes to no one.
            ChatWidget chat = OpenChatOn(ChatChannel.SYSTEM_CHANNEL);
            EditWidget edit = (EditWidget)chat.FindWidget("edit");
            Type(edit, "/removetab world");
            Press(KeyCode.Return);
            Assert.Equal(string.Empty, edit.Text);
            Play.Click(chat.FindWidget("hide"));
            Assert.True(Play.Until(() => ((TranslocateWidget)chat.FindWidget("hidePanel")).State == TranslocateStates.Hided), "the chat closes");
        }

        // The panel's chat opened, and its tab of the channel.
        static ChatWidget OpenChatOn(object channel)
        {
            ChatWidget chat = (ChatWidget)Panel.FindWidget("ChatLog");
            Play.Click(chat.FindWidget("hide"));
            Assert.True(Play.Until(() => ((TranslocateWidget)chat.FindWidget("hidePanel")).State == TranslocateStates.Showed), "the chat opens");
            Play.Click(All<TabWidget>(chat).First(t => t.Visible && Equals(t.Tag, channel)));
            return chat;
        }

        // The clan form from the panel, its create button, the clan's names typed and sent; the clan form.
        static Form CreateClan(string name, string chevron)
        {
            Play.Click(Panel.FindWidget("clanBtn"));
            Form info = Manager.Singleton.FindForm(ClanInfoForm.TypeName);
            Play.Click(info.FindWidget("createClan"));
            Form edit = Manager.Singleton.FindForm(ClanEditForm.TypeName);
            Type(edit.FindWidget("fullName"), name);
            Type(edit.FindWidget("smallName"), chevron);
            Play.Click(edit.FindWidget("actionBtn"));
            return info;
        }

        [Fact]
        public void AClanIsCreatedInTheItemMallItsMessageChangedAndLeftInItsSettings()
        {
            long money = Play.Server.hero.money;
            Form info = CreateClan("Silver Hawks", "SH");
            Assert.True(Play.Until(() => Text(info, "fromTitle") == "Clan Silver Hawks"));
            // The charter's lot is paid for, and the hero is the member list's leader.
            Assert.Equal(money - 500, Play.Server.hero.money);
            Assert.True(Play.Until(() => All<ClanInfoItemWidget>(info).Count == 1));
            ClanInfoItemWidget row = All<ClanInfoItemWidget>(info)[0];
            Assert.Equal("Aldric", Text(row, "name"));
            // The clan's room comes with its chat tab.
            Assert.True(Play.Until(() => ((ChatWidget)Panel.FindWidget("ChatLog")).GetTab(ChatChannel.CLAN_CHANNEL) != null));
            Assert.Equal("‹", Text(Panel.FindWidget("ChatLog"), "left_tab"));

            Play.Click(info.FindWidget("btnChangeMessage"));
            Form message = Manager.Singleton.FindForm(ClanMessageForm.TypeName);
            Type(message.FindWidget("edit"), "Meet at the castle");
            Play.Click(message.FindWidget("apply"));
            Assert.True(Play.Until(() => Text(info, "message") == "Meet at the castle"));

            // The hero's own row: its settings offer leaving, and the clan, left empty, is gone. The member list is built
            // again when the server's answers come, which drops a selection made before: the row is taken as it stands.
            Assert.True(Play.Until(() =>
            {
                Play.Click(All<ClanInfoItemWidget>(info)[0]);
                Play.Click(info.FindWidget("setup"));
                return Play.IsActive(ClanSettingsForm.TypeName);
            }, 5), "the settings open");
            Form settings = Manager.Singleton.FindForm(ClanSettingsForm.TypeName);
            Play.Click(settings.FindWidget("turnOut_small"));
            Assert.True(Play.Until(() => Play.IsActive(InfoMessageForm.TypeName)));
            Play.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
            Assert.True(Play.Until(() => Text(info, "fromTitle") == "Clans"));
            Assert.Null(GameCore.getSession().playerData.clanDescription);
            Assert.Null(Play.Server.hero.social.clanOf(Play.Server.hero.clientId));
            Play.Click(info.FindWidget("globalCloseBtn"));
        }

        [Fact]
        public void AClanNameTakenIsRefusedBeforeThePurchase()
        {
            long money = Play.Server.hero.money;
            Form info = CreateClan("Iron Wolves", "WLF");
            Assert.Equal("A clan of this name exists.", Message());
            Assert.Equal(money, Play.Server.hero.money);
            Assert.Null(GameCore.getSession().playerData.clanDescription);
            Play.Click(info.FindWidget("globalCloseBtn"));
        }

        [Fact]
        public void ANeighboursGiftLetterIsTakenAndAGiftSentBack()
        {
            Assert.True(Play.Until(() => Panel.FindWidget("mailPanel").Visible));
            Play.Click(Panel.FindWidget("mailBtn"));
            Form mail = Manager.Singleton.FindForm(MailForm.TypeName);
            // The sender's name comes from the server's neighbour manager (getInfoByClientId).
            Assert.True(Play.Until(() => All<GiftMessageWidget>(mail).Any(l => Text(l, "messageText") == "Brenna sent you a gift: Friend's present")));
            GiftMessageWidget letter = All<GiftMessageWidget>(mail)[0];
            Play.Click(letter.FindWidget("acceptButton"));
            Assert.True(Play.Until(() => letter.FindWidget("sendButton").Visible));
            Assert.Contains(Play.Server.hero.inventory, i => i.item == 3801);
            Assert.Empty(Play.Server.hero.social.gifts);

            // The gift goes to Brenna; the letter marks her as given a gift today, and the day's count goes up.
            Play.Frames(2);
            Play.Click(letter.FindWidget("sendButton"));
            Assert.True(Play.Until(() => letter.FindWidget("extraMessageImage").Visible));
            Assert.Single(Play.Server.hero.social.neighbour(1002).gifts);
            Assert.False(letter.FindWidget("sendButton").Visible);
            Assert.Equal("Gifts sent today: " + Play.Server.hero.social.gifted.Count + " of 5", Text(mail, "giftCountText"));
            Play.Click(mail.FindWidget("closeBtn2"));
        }

        [Fact]
        public void ASecondGiftToAFriendTheSameDayIsRefused()
        {
            var gifts = GameCore.getSession().playerData.giftsManager;
            gifts.sendGiftInternal(1003);
            Assert.True(Play.Until(() => !gifts.waitForServerOperation));
            gifts.sendGiftInternal(1003);
            Assert.Equal("You already sent this friend a gift today.", Message());
            Assert.Single(Play.Server.hero.social.neighbour(1003).gifts);
        }

        [Fact]
        public void APrivateChatWithAHeroNotOnlineIsRefused()
        {
            GameCore.getNetworkClient().startChatWithFriend(1002);
            Assert.Equal("This hero is not online.", Message());
        }
    }
}
