/*
 * Shows per-player win counts for a clan subchallenge, with a share button where the social
 * network supports sharing. show first makes sure every winner's hero name is in the static
 * namesCache. If any name is missing, it fetches names from the server behind a waiting form, and
 * only then activates and fills the form. fill lists winners in the given order, then clan members
 * without wins, then blank rows until the panel height is used up.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Common;
using Gui;
using Logic;
using UnityEngine;

#endregion

namespace Gui
{

    public sealed class ClanSubchallengeResultsForm : Form
    {
        public new const string TypeName = "ClanSubchallengeResultsForm";
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ClanSubchallengeResultsForm));

        [BindWidget("panel")] private readonly PanelWidget _panel;

        [BindWidget("ok")] private readonly ButtonExWidget _btnOk;

        [BindWidget("globalCloseBtn")] private readonly ButtonWidget _btnClose;

        [BindWidget("BR_share")] private ButtonExWidget _shareButton;

        /// <summary>
        /// Shared by all instances and kept between showings; entries are added only from server
        /// replies.
        /// </summary>
        public static Dictionary<ulong, string> namesCache = new Dictionary<ulong, string>();


        public ClanSubchallengeResultsForm()
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
            if (socialNetworkApi != null)
            {
                _shareButton.Format(socialNetworkApi.GetIcon());
            }
        }

        public static void show(List<SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.Wins> playersWins)
        {
            ensureAllNamesAreKnown(playersWins, delegate
                {
                    var form = (ClanSubchallengeResultsForm)Manager.Singleton.ActivateForm(TypeName, true);
                    form.fill(playersWins);
                });
        }

        /// <summary>
        /// Runs the callback at once when the list is null or every hero id is already cached.
        /// Otherwise one request fetches clan hero names, and a reply with status 0 fills the
        /// cache. The callback runs whatever the outcome, so heroes still unknown are simply left
        /// out by fill.
        /// </summary>
        private static void ensureAllNamesAreKnown(IEnumerable<SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.Wins> playersWins, Action callback)
        {
            if (playersWins == null || playersWins.All(win => namesCache.ContainsKey(win.heroId)))
            {
                if (callback != null)
                {
                    callback();
                }
                return;
            }
            WaitingForm.Activate(TextManager.Singleton.ParseAndFormat("CCRF_Waiting"), 1.0f);
            GameCore.getSession().serverLocation.getClanHeroNames((SharedTypes.ClanHeroNames result, int status) =>
                {
                    if (status == 0 && result != null && result.list != null)
                    {
                        foreach (var item in result.list)
                        {
                            namesCache[item.heroId] = item.SaferHeroName;
                        }
                    }
                    WaitingForm.Deactivate();
                    if (callback != null)
                    {
                        callback();
                    }
                });
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        public void fill(List<SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.Wins> playerWins)
        {
            _panel.RemoveAllChilds();
            var processedPlayers = new HashSet<ulong>();
            if (playerWins != null)
            {
                // Winners get places 1, 2, 3 and so on in list order; a winner without a cached
                // name is skipped and uses no place.
                foreach (var win in playerWins)
                {
                    if (namesCache.ContainsKey(win.heroId))
                    {
                        var resultWidget =
                            _panel.AddChild(new ClanSubchallengeResultsItemWidget());
                        resultWidget.place = processedPlayers.Count + 1;
                        resultWidget.heroName = namesCache[win.heroId];
                        resultWidget.wins = win.count;
                        // The odd flag and the vertical position both come from the running row
                        // index, so rows alternate and stack without gaps.
                        resultWidget.odd = ((processedPlayers.Count & 1) == 1);
                        resultWidget.Position = new Geom2d.Vector(0, processedPlayers.Count * resultWidget.Height);
                        processedPlayers.Add(win.heroId);
                    }
                }
            }
            // Clan members not yet listed follow in heroId order, with place -1 and zero wins.
            var clanDescription = GameCore.getSession().playerData.clanDescription;
            if (clanDescription != null && clanDescription.members != null)
            {
                foreach (var member in clanDescription.members.OrderBy(member => member.heroId))
                {
                    if (!processedPlayers.Contains(member.heroId) && namesCache.ContainsKey(member.heroId))
                    {
                        var resultWidget =
                            _panel.AddChild(new ClanSubchallengeResultsItemWidget());
                        resultWidget.place = -1;
                        resultWidget.heroName = namesCache[member.heroId];
                        resultWidget.wins = 0;
                        resultWidget.odd = ((processedPlayers.Count & 1) == 1);
                        resultWidget.Position = new Geom2d.Vector(0, processedPlayers.Count * resultWidget.Height);
                        processedPlayers.Add(member.heroId);
                    }
                }
            }

            // Blank rows are added while the next one still fits. For example, with a panel 300
            // high, rows 40 high and 3 listed players, rows 3 to 6 are added, and row 7 would need
            // 320.
            int i = processedPlayers.Count;
            for (var stubWidget = new ClanSubchallengeResultsItemWidget(); _panel.Height >= (i + 1) * stubWidget.Height; ++i, stubWidget = new ClanSubchallengeResultsItemWidget())
            {
                _panel.AddChild(stubWidget);
                stubWidget.odd = ((i & 1) == 1);
                stubWidget.Position = new Geom2d.Vector(0, i * stubWidget.Height);
            }

            var socialNetworkApi = GameCore.getSocialNetworkApi();
            // Exactly one of the share and OK buttons is shown, depending on whether the API
            // exists and supports sharing.
            bool _shareButtonVisible = socialNetworkApi != null && socialNetworkApi.IsSupportedShare();
            if (_shareButton != null && _btnOk != null)
            {
                if (_shareButtonVisible)
                {
                    _shareButton.Visible = true;
                    _btnOk.Visible = false;
                }
                else
                {
                    _shareButton.Visible = false;
                    _btnOk.Visible = true;
                }
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _btnClose || theButton == _btnOk)
                {
                    close();
                }
                else if (theButton == _shareButton)
                {
                    // Publishes text built from the wall post keys when an API exists, and closes
                    // the form in either case.
                    SharingInfo sharingInfo = new SharingInfo();
                    sharingInfo.Title = TextManager.Singleton.ParseAndFormat("CEFT_WallPost_title");
                    sharingInfo.Text = TextManager.Singleton.GetText("CEFT_WallPost_text");
                    sharingInfo.Description = TextManager.Singleton.ParseAndFormat("CEFT_WallPost_description");
                    sharingInfo.SharingType = SharingInfo.Type.Sharing;
                    SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
                    if (socialNetworkApi != null)
                    {
                        socialNetworkApi.Publish(sharingInfo.EventKey, sharingInfo.SocialNetworkID, sharingInfo.Title, sharingInfo.Text, sharingInfo.Description, sharingInfo.Image, sharingInfo.Properties, sharingInfo.Actions, sharingInfo.StatProperties, sharingInfo.SharingCallback);
                    }
                    close();
                }
            }
        }
    }
}
