/*
 * Holds the data for a social-network post or Open Graph event, and for achievements fills in
 * reward, wall and stat properties plus a callback that reports the user's choice.
 * PrepareAchievement creates any missing lists. Only when a social network API is available does
 * it do the rest: put the hero's first name into Description, add reward lines chosen by the gift
 * item's kind, add a wall parameter keyed by achievement id, add the st2/st3 stats, and install
 * SharingCallback.
 */
using Common;
using Loot;
using Logic;
using System.Collections.Generic;
using UnityEngine;


public class SharingInfo
{
    private const string IMAGE_NEW_ACHIEVEMENT_WALL_PREFIX = "awards/award_";
    /// <summary>
    /// The values are distinct bits, but the is* properties test for equality, so a combined value
    /// matches none of them.
    /// </summary>
    public enum Type
    {
        Implicit = 0x1,
        Explicit = 0x2,
        Sharing = 0x4,
        Achievement = 0x8
    }
    public string OpenGraphEventUID { set; get; }
    public string OpenGraphType { set; get; }
    public string EventKey { set; get; }
    public string SocialNetworkID { set; get; }
    public string Title { set; get; }
    public string Text { set; get; }
    public string Description { set; get; }
    public string Image { set; get; }
    public List<PublishProperty> Properties { set; get; }
    public List<PublishAction> Actions { set; get; }
    public List<PublishProperty> StatProperties { set; get; }
    public SharedTypes.AchievementData AchievementData { set; get; }
    public SharedTypes.AchievementInfo AchievementInfo { set; get; }
    
    public publishDelegate SharingCallback { get; set; }
    public publishOpenGraphActivityDelegate OpenGraphCallback { get; set; }
    public bool WallpostConfirmation { get; set; }
    public SharingInfo.Type SharingType { get; set; }
    public bool isImplicit { get { return SharingType == SharingInfo.Type.Implicit; } }
    public bool isExplicit { get { return SharingType == SharingInfo.Type.Explicit; } }
    public bool isSharing { get { return SharingType == SharingInfo.Type.Sharing; } }
    /// <summary>
    /// Besides the type, both achievement objects must be set.
    /// </summary>
    public bool isAchievement { get { return SharingType == SharingInfo.Type.Achievement && AchievementData != null && AchievementInfo != null; } }

    /// <summary>
    /// When a social network API exists, AchievementData and Description are dereferenced without
    /// null checks, so both must be set before calling.
    /// </summary>
    public void PrepareAchievement()
    {
        if (Properties == null)
        {
            Properties = new List<PublishProperty>();
        }

        if (Actions == null)
        {
            Actions = new List<PublishAction>();
        }

        if (StatProperties == null)
        {
            StatProperties = new List<PublishProperty>();
        }

        SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
        if (sn_api != null)
        {
            if (string.IsNullOrEmpty(Image))
            {
                Image = "graduated.png";
            }

            Logic.LogicSession session = GameCore.getSession();
            string full_name = session != null ? session.playerData.description.name : string.Empty;
            // Takes the first space-separated word; with no session full_name is empty, Split
            // returns one empty string, and name becomes "".
            string name = full_name.Split(' ')[0];

            Description = Description.Replace("{hero_name}", name);
            // A giftId of 0 means no gift, and the reward lookups need a session.
            if (AchievementData.giftId > 0 && session != null)
            {
                uint item_id = session.getShareRewardInfo(AchievementData.giftId).itemId;
                ItemDesc item_desc = session.itemsCollection.getItemDefaults(item_id);
                if (item_desc != null)
                {
                    string gift_name = string.Empty;
                    // Money and Creature categories get their own label; among other items,
                    // boosters reuse the creature label and everything else gets the generic item
                    // label.
                    switch (item_desc.category)
                    {
                        case ItemDecl.ItemCategories.Money:
                            gift_name = TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_Achievement_Type_Coins"));
                            break;
                        case ItemDecl.ItemCategories.Creature:
                            gift_name = TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_Achievement_Type_Creature"));
                            break;
                        default:
                            switch (item_desc.type)
                            {
                                case ItemDecl.ItemTypes.Booster:
                                    gift_name = TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_Achievement_Type_Creature"));
                                    break;
                                default:
                                    gift_name = TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_Achievement_Type_Item"));
                                    break;
                            }
                            break;
                    }
                    Properties.Add(new PublishProperty(TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_Achievement_Reward")), gift_name));
                    Actions.Add(new PublishAction(TextManager.Singleton.ParseAndFormat(ShowAwardTask._checkText("AD_Achievement_Action"), new object[] { gift_name })));
                }
            }

            // Integer division picks a group key, for example id 601 checks
            // AD_Achievement_Wall_Param_6; the property's name is that group's text and its value
            // is the text for the full id 601. Nothing is added if the group text does not exist.
            if (TextManager.Singleton.IsText(ShowAwardTask._checkText("AD_Achievement_Wall_Param_" + AchievementData.id / 100)))
            {
                Properties.Add(new PublishProperty(
                                    TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_Achievement_Wall_Param_" + AchievementData.id / 100)),
                                    TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_Achievement_Wall_Param_" + AchievementData.id))
                                    ));
            }

            if (AchievementInfo != null)
            {
                StatProperties.Add(new PublishProperty("st2", AchievementInfo.st2));
                StatProperties.Add(new PublishProperty("st3", AchievementInfo.st3));
            }

            // The lambda captures sn_api, session and this, so AchievementData.id is read when the
            // callback runs, not when it is assigned.
            SharingCallback = (result) =>
            {
                Debug.Log("Publish achievement callback. Result: " + (result ?? "[null]"));
                // A result of "0" counts as Ignore; any other value, null included, counts as
                // Accept.
                string btn_name = (result == "0") ? "Ignore" : "Accept";
                string achievement_type_sn_name = null;
                switch (AchievementData.id)
                {
                    case 800:
                        achievement_type_sn_name = "StartedPlay";
                        break;
                    case 601:
                        achievement_type_sn_name = "VsFightWin";
                        break;
                    case 600:
                        achievement_type_sn_name = "TutorialFinished";
                        break;
                    // Only ids 800, 601 and 600 send statistics; any other achievement returns
                    // without reporting.
                    default:
                        return;
                }
                // The player level is sent as text, or null when there is no session.
                sn_api.SendCustomEventStatisticsJS(btn_name, "Basic", "Share", achievement_type_sn_name, null, session != null ? session.playerData.description.level.ToString() : null);
            };
        }
    }
}
