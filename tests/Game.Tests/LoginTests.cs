using System.Linq;
using Gui;
using Logic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The start as a person plays it, with the server stand-in: Start, the EULA, the guest sign-in at the web part, the
    // relay's acknowledge and LobbySrv, the server's login calls (setManagers with the version hash, the hero,
    // playerInited, the map's state, enterToLocation), the map level built from its data, and the map's panel.
    public class LoginTests : System.IDisposable
    {
        public void Dispose()
        {
            Play.Stop();
        }

        [Fact]
        public void GuestLoginReachesTheMapWithTheHeroOfTheServersData()
        {
            Play.LogIn();
            LogicSession session = GameCore.getSession();
            GameServer.Hero hero = Play.Server.hero;

            // setManagers passed the version check, playerInited came after the hero.
            Assert.NotNull(session.neighbourManager);
            Assert.NotNull(session.chatService);
            Assert.True(session.bInited);
            Assert.Equal((ulong)hero.clientId, session.playerId.value);
            Assert.Equal(SceneMode.Adventure, session.sceneMode);
            Assert.Equal(hero.locationId, session.locationId);

            // The hero of stubs/Server/hero.xml, on the panel: level and money.
            Assert.Equal("Aldric", session.playerData.description.name);
            Form panel = Manager.Singleton.FindForm("AdventurePanel");
            Widget bar = panel.FindWidget("hero_info_bar");
            Assert.Equal("1,500", ((RichTextWidget)bar.FindWidget("money_label")).Text);
            // The experience bar carries the level an earlier bar showed, and moves to the hero's on its own frames.
            var level = (ButtonWidget)bar.FindWidget("experience_bar").FindWidget("currentLevel");
            Assert.True(Play.Until(() => level.Text == "3", 5), "level shown: " + level.Text);

            // The hero's own place in the panel's friends bar: the name and level the server's neighbour manager gives.
            Assert.True(Play.Until(() => HeroInFriendsBar(panel) == "Aldric 3"));

            // The map: a node object for each named node of island_1, the player on the hero's node.
            Location location = session.location;
            var named = LogicSession.getLocationNodes("island_1").Nodes.Values.Where(n => n.isNamed).Select(n => n.uid).OrderBy(u => u);
            Assert.Equal(named, Object.FindObjectsOfType(typeof(NodeBehaviour)).Cast<NodeBehaviour>().Where(n => !n.intermediate).Select(n => n.nodeUid).OrderBy(u => u));
            Assert.Equal(hero.nodeId, location.currentNode.getUid());
        }

        static string HeroInFriendsBar(Form panel)
        {
            for (var item = panel.FindWidget("FriendsPanel").FindWidget("items").FirstChild; item != null; item = item.Next)
            {
                Widget content = item.Value.FindWidget("content");
                if (content.Visible)
                    return ((RichTextWidget)content.FindWidget("name")).Text + " " + ((RichTextWidget)content.FindWidget("level")).Text;
            }
            return null;
        }

        [Fact]
        public void WithTheServerStoppedTheSignInEndsInTheDisconnectDialog()
        {
            Play.Start();
            Assert.True(Play.Until(() => Play.IsActive(DisconnectDialogForm.TypeName)));
            Assert.Null(GameCore.getSession());
        }
    }
}
