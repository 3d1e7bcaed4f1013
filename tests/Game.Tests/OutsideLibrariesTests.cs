using System.Collections.Generic;
using System.Linq;
using Common.Statistics;
using Firebase.Analytics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Social networks, store and statistics as the game wires them: the startup scene's GameCore with its SocialNetworkApi
    // and the SocialNetworkAPI object's networks. The guest sign-in at the web stand-in is LoginTests' path.
    public class OutsideLibrariesTests
    {
        public OutsideLibrariesTests()
        {
            if (GameCore.instance == null)
            {
                StartupScene.Build();
                PlayerLoop.Step(1f / 30f);
            }
        }

        // Facebook's app request (invite) dialog: the native side answers by message to GameCore's object, and
        // FacebookApi parses that JSON with Jayrock into the prompt's callback.
        [Fact]
        public void FacebookAppRequestReplyIsParsedIntoTheRecipients()
        {
            Tablet.InitSocialNetwork(SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook);
            SocialNetworkApi sn = GameCore.getSocialNetworkApi();

            bool? result = null;
            List<string> uids = null;
            Assert.True(sn.OpenAppRequestsPrompt("invite", "ev1", new List<string> { "fb11", "fb22" }, "title", "message", null,
                (ok, ids) => { result = ok; uids = ids; }));
            PlayerLoop.Step(1f / 30f);
            GameCore.instance.gameObject.SendMessage("_SNFBCB_RequestDone", "{\"success\":1,\"fbUIDs\":\"11,22\"}");
            Assert.True(result);
            Assert.Equal(new[] { "11", "22" }, uids);

            // Not a success, no recipients, a success that is not a number, not JSON: no recipients, not sent.
            foreach (string reply in new[] { "{\"success\":0,\"fbUIDs\":\"11\"}", "{\"success\":1}", "{\"success\":\"1\",\"fbUIDs\":\"11\"}", "sent" })
            {
                result = null;
                uids = new List<string>();
                GameCore.instance.gameObject.SendMessage("_SNFBCB_RequestDone", reply);
                Assert.False(result, reply);
                Assert.Null(uids);
            }
        }

        // The item store's purchase: with the store the game selects by id (none of a platform) the prompt does not open
        // and no answer comes; with the default store current the prompt answers unpaid, and stays so.
        [Fact]
        public void ItemStorePurchaseIsAnsweredUnpaid()
        {
            ItemsStoreApi store = new GameObject("ItemsStore").AddComponent<ItemsStoreApi>();
            Loot.ItemDesc item = new Loot.ItemDesc { baseItemId = 501, statCategory = "crystals", statName = "crystals_100" };
            int answers = 0;
            store.InitItemsStore(ItemsStoreApi.ItemsStoreId.ItemsStoreDefault);
            Assert.False(store.OpenPaymentPrompt(item, 499, 1, true, paid => answers++));

            store.InitItemsStore(new ItemsStoreDefault(), "default");
            var answered = new List<bool>();
            Assert.False(store.OpenPaymentPrompt(item, 499, 1, true, paid => answered.Add(paid)));
            for (int i = 0; i < 60; i++)
                PlayerLoop.Step(1f / 30f);
            Assert.Equal(new[] { false }, answered);
            Assert.Equal(0, answers);
            UnityEngine.Object.Destroy(store.gameObject);
        }

        // The statistics aggregator with the providers a device build has (Facebook first, then Firebase; GameCore adds
        // none yet): a report reaches each in turn. Facebook's drops it, as its SDK is not up; Firebase queues it with
        // its parameters.
        [Fact]
        public void StatisticsAggregatorHandsAReportToItsProviders()
        {
            StatisticProviderAggregator stats = new StatisticProviderAggregator();
            stats.AddProvider<FacebookStatisticProvider>();
            stats.AddProvider<FirebaseStatisticProvider>();
            lock (FirebaseAnalytics.PendingEvents)
                FirebaseAnalytics.PendingEvents.Clear();

            stats.ReportPurchaseCancelled("crystals", "crystals_100", "USD", 4.99f, "closed");

            LoggedEvent sent = Assert.Single(FirebaseAnalytics.PendingEvents);
            Assert.Equal("purchase_cancelled", sent.Name);
            var parameters = sent.Parameters.ToDictionary(p => p.Name, p => p.Value);
            Assert.Equal("crystals_100", parameters["ContentID"]);
            Assert.Equal(4.99, (double)parameters["valueToSum"], 3);
            Assert.Equal("closed", parameters["reason"]);
        }
    }
}
