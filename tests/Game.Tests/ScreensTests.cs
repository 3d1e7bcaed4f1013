using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using Geom2d;
using Gui;
using Logic;
using Network.Core;
using Network.Core.RClasses;
using Network.Relay.Operations;
using Network.Types;
using Shared.GlobalImpacts;
using SharedTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's screens of issue 9 (inventory, spellbook, patrol start), opened through Gui.Manager from their layouts
    // under Resources/forms with the GUI set up as the startup scene does (GuiInit + GuiSystem on one GameObject), over a
    // LogicSession built by its own constructor from Resources/data and holding a hero description.
    public class ScreensTests : IDisposable
    {
        const float Frame = 1f / 30f;
        const uint Helmet = 1001;       // Resources/data/items: an equipment item of type helmet
        const uint HeadSlot = 0;        // Resources/data/equipment_desc: the slot that takes helmets
        readonly GameObject mScene;
        readonly LogicSession mSession;

        public ScreensTests()
        {
            mScene = new GameObject("GameCore");
            mScene.AddComponent(typeof(GuiSystem).Assembly.GetType("GuiInit"));
            mScene.AddComponent(typeof(GuiSystem));
            PlayerLoop.Step(Frame);

            // GameCore creates the session after the web sign-in (GameCore._onAuth), which needs the web server: the
            // session is made by its own constructor and put where GameCore.getSession() reads it.
            mSession = new LogicSession();
            SessionField.SetValue(null, mSession);
            var hero = new HeroDescription();
            hero.equipment.items.Add(new EquipmentItemDescription { slotId = HeadSlot });
            hero.inventory.items.Add(new InventoryItemDescription(Helmet, 1));
            mSession.playerData.description = hero;
        }

        public void Dispose()
        {
            Gui.Manager.Singleton.DeactivateAllForms();
            PlayerLoop.Step(Frame);
            SessionField.SetValue(null, null);
            UnityEngine.Object.DestroyImmediate(mScene);
        }

        static FieldInfo SessionField
        {
            get { return typeof(GameCore).GetField("_session", BindingFlags.NonPublic | BindingFlags.Static); }
        }

        static void MoveTo(Widget theWidget)
        {
            Geom2d.Rect r = theWidget.WorldRect;
            PlayerLoop.SetMousePosition(r.X + r.Width / 2, Screen.height - (r.Y + r.Height / 2));
            PlayerLoop.Step(Frame);
        }

        static void Click(Widget theWidget)
        {
            MoveTo(theWidget);
            PlayerLoop.MouseButton(0, true);
            PlayerLoop.Step(Frame);
            PlayerLoop.MouseButton(0, false);
            PlayerLoop.Step(Frame);
        }

        // The relay end of the game's Photon transport on 127.0.0.1: it hands out any node asked for by id and records the
        // remote calls the client sends to it.
        sealed class Relay : IPhotonServerListener, IDisposable
        {
            public readonly PhotonListener Listener;
            public readonly List<Dictionary<byte, object>> Calls = new List<Dictionary<byte, object>>();

            public Relay()
            {
                Listener = new PhotonListener(this);
                Listener.Start(0);
            }

            public void OnConnect(PhotonServerPeer peer) { }
            public void OnDisconnect(PhotonServerPeer peer) { }

            public void OnOperationRequest(PhotonServerPeer peer, OperationRequest op)
            {
                if (op.OperationCode == (byte)RelayToClientOps.REQUEST_NODE_BY_ID)
                    peer.SendOperationResponse(new OperationResponse { OperationCode = op.OperationCode, ReturnCode = 0, Parameters =
                        new Dictionary<byte, object> { { 62, op.Parameters[62] }, { 70, op.Parameters[61] }, { 71, "LocationSrv" } } });
                else if (op.OperationCode == (byte)RelayToClientOps.RCALL)
                    Calls.Add(op.Parameters);
            }

            public void Dispose() { Listener.Stop(); }
        }

        // Runs the client's and the relay's service until cond holds (or 5 s pass).
        static void Pump(ZalsaRio.UnityClient.NetworkClient theClient, Relay theRelay, Func<bool> cond)
        {
            for (int i = 0; i < 500 && !cond(); i++)
            {
                theClient.service(Frame, Time.time);
                theRelay.Listener.Service();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void DraggingAnItemFromTheGridOntoItsHeroSlotWearsItThroughTheServerProxy()
        {
            using (var relay = new Relay())
            {
                // The game's network client over the relay, and the location proxy as the client builds it from a remote
                // reference (as LocationClient.enterToLocation hands it over).
                var client = new ZalsaRio.UnityClient.NetworkClient(7);
                client.clientNetwork.connect("127.0.0.1:" + relay.Listener.Port, "test", ConnectionProtocol.Tcp);
                Pump(client, relay, () => client.clientNetwork.connected);
                Assert.True(client.clientNetwork.connected);
                var location = (AI.RAILocation)client.clientNetwork.createREntity(
                    REntityInfo.serializeRObj(new EntityId(1, 1), 5, AI.RAILocation._typeId));
                mSession.setServerLocation(location);

                InventoryForm form = InventoryForm.show(null);
                Assert.Same(form, Gui.Manager.Singleton.FindForm(InventoryForm.TypeName));
                PlayerLoop.Step(Frame);
                var gridSlot = (InventorySlotWidget)form.FindWidget("inventoryPanel").FindWidget(Helmet.ToString());
                var heroSlot = (InventorySlotWidget)form.FindWidget("equipmentPanel").FirstChild.Value;
                Assert.False(heroSlot.isHasItem);

                // Press on the grid slot; a touch moved past the threshold starts the drag (InventorySlotWidget.OnUpdate:
                // the engine stand-in feeds no touches, so the form is told as the slot tells it); release over the slot.
                MoveTo(gridSlot);
                PlayerLoop.MouseButton(0, true);
                PlayerLoop.Step(Frame);
                form.startDragging(gridSlot);
                Assert.True(form.isDragging());
                Assert.True(heroSlot.AllowDrop);
                MoveTo(heroSlot);
                PlayerLoop.MouseButton(0, false);
                PlayerLoop.Step(Frame);

                Assert.False(DragManager.Singleton.IsDrag);
                Assert.Equal(Helmet, heroSlot.baseItemId);
                // The calls sent to the proxy's entity (the network also links the entity to its node).
                Predicate<Dictionary<byte, object>> toProxy = c => (long)c[(byte)ParameterKey.rcallee_local_id] == location.entityId.value;
                Pump(client, relay, () => relay.Calls.Exists(toProxy));
                var call = Assert.Single(relay.Calls.FindAll(toProxy));
                Assert.Equal(10, Convert.ToInt32(call[(byte)ParameterKey.rcallee_method_Id]));   // RAILocation.wearInventoryItem
                var args = (Dictionary<byte, object>)call[(byte)ParameterKey.rpc_data];
                Assert.Equal((int)HeadSlot, args[1]);
                Assert.Equal((int)Helmet, args[2]);
                client.clientNetwork.closeConnection();
            }
        }

        [Fact]
        public void SpellbookShowSwitchesBetweenItsPagesAndClosesOnTheOpenOne()
        {
            SpellbookForm form = SpellbookForm.Show(SpellbookForm.BookTabs.Spellbook);
            Assert.Same(form, Gui.Manager.Singleton.FindForm(SpellbookForm.TypeName));
            Widget spells = form.FindWidget("spellbookWidget"), runes = form.FindWidget("runebookWidget");
            var title = (RichTextWidget)form.FindWidget("title");
            Assert.Same(spells, form.spellbookWidget);
            Assert.True(spells.Visible);
            Assert.False(runes.Visible);
            Assert.False(form.FindWidget("spellbookTabBtn").Enabled);
            Assert.Equal("SpellbookCategoryAll", title.TextId);

            // Open on the other page: the same form switches; open on this page: it closes.
            Assert.Same(form, SpellbookForm.Show(SpellbookForm.BookTabs.Runebook));
            Assert.False(spells.Visible);
            Assert.True(runes.Visible);
            Assert.True(form.FindWidget("spellbookTabBtn").Enabled);
            Assert.False(form.FindWidget("runebookTabBtn").Enabled);
            Assert.Equal("SpellbookRunebookTitle", title.TextId);

            Assert.Null(SpellbookForm.Show(SpellbookForm.BookTabs.Runebook));
            Assert.Null(SpellbookForm.Form);
            Assert.Null(Gui.Manager.Singleton.FindForm(SpellbookForm.TypeName));
        }

        [Fact]
        public void PatrolStartIsRefusedWithoutARunningPremiumLicence()
        {
            PatrolModeStartForm form = PatrolModeStartForm.Show();
            Assert.Same(form, Gui.Manager.Singleton.FindForm(PatrolModeStartForm.TypeName));
            PlayerLoop.Step(Frame);
            Widget start = form.FindWidget("startBtn");

            // No licence: a length can be picked, but start stays disabled and pressing it asks nothing.
            Click(form.FindWidget("time3Btn"));
            Assert.Equal(PatrolModeLength.ThreeHours, form.length);
            Assert.False(start.Enabled);
            Assert.True(form.FindWidget("licenseBtn").Visible);
            Assert.True(form.FindWidget("licenseText").Visible);
            Click(start);
            Assert.Null(Gui.Manager.Singleton.FindForm(InfoMessageForm.TypeName));

            // A running premium licence lets the start through; an expired one or another licence does not.
            HeroDescription hero = mSession.playerData.description;
            var licence = new GlobalImpacts.GlobalImpactDescription
            {
                impactId = (uint)(ushort)GlobalImpactsIds.GlobalLicensePremiumAccount << 16,
                expDateTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime() + 3600,
            };
            hero.licenses.Add(licence);
            form.updateStateByLicense(hero);
            Assert.True(start.Enabled);
            Assert.False(form.FindWidget("licenseBtn").Visible);

            licence.expDateTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime() - 1;
            form.updateStateByLicense(hero);
            Assert.False(start.Enabled);
            licence.expDateTime = -1;
            licence.impactId = (uint)(ushort)GlobalImpactsIds.GlobalLicenseTesterWanderer << 16;
            form.updateStateByLicense(hero);
            Assert.False(start.Enabled);
            form.updateStateByLicense(null);
            Assert.False(start.Enabled);
        }
    }
}
