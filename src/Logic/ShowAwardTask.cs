/*
 * Shows an achievement award as a queued adventure task and, when the social network supports
 * sharing, publishes it to the player's wall. The constructor records whether sharing is
 * supported. canHandle holds the task back while other reward windows are pending or open.
 * handleTask opens either the tutorial-end form (achievement 600) or an AwardDialog, and both call
 * onAddAchievement when closed. onAddAchievement passes the player's choice to addAchievement,
 * which either builds the wall texts and calls publishAchievement or reports an ignored share; it
 * then advances the tutorial and removes the task. Every text key passes through _checkText first.
 */
using System;
using System.Collections.Generic;
using Gui;
using Protocol;
using UnityEngine;

using Form = Gui.Form;
using Loot;
using Resources = UnityEngine.Object;
using SharedTypes;
using Common;

namespace Logic {
	class ShowAwardTask : AdventureTask {

        public const int AchievementWallRandomTextCount = 61;
        /// <summary>
        /// Dialog image path; the achievement id is appended, so id 601 gives
        /// "textures/awards/award_601".
        /// </summary>
        public const string IMAGE_NEW_ACHIEVEMENT_PREFIX = "textures/awards/award_";
        /// <summary>
        /// Wall post image path; the id and ".png" are appended, so id 601 gives
        /// "awards/award_601.png".
        /// </summary>
        public const string IMAGE_NEW_ACHIEVEMENT_WALL_PREFIX = "awards/award_";

		/// <summary>
		/// Achievement being shown. Its id selects text keys, images and statistics events, and its
		/// giftId selects an optional share reward.
		/// </summary>
		private AchievementData _data;
        /// <summary>
        /// Passed through to publishAchievement, which adds its st2 and st3 values to the
        /// statistics properties when it is not null.
        /// </summary>
        private AchievementInfo _a_Info;
        /// <summary>
        /// Set once in the constructor from the social network API; later changes to that API are
        /// not seen by this instance.
        /// </summary>
        private bool isSuportedShare = false;

		public ShowAwardTask(AchievementData data, AchievementInfo info) {

			_data = data;
            _a_Info = info;

            SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
            if (sn_api != null && sn_api.IsSupportedShare()) {
                isSuportedShare = true;
            }
		}

		/// <summary>
		/// Static, so one flag is shared by every ShowAwardTask instance; each task class in these
		/// files declares its own copy.
		/// </summary>
		protected static bool _executing { get; set; }

		public override bool isExecuting {
			get {
				return _executing;
			}
			set {
				_executing = value;
			}
		}

		/// <summary>
		/// Defers the award while a level-up, daily reward, booster or lottery box task is queued.
		/// It also defers while the level-up or daily reward form is open, or while another
		/// AwardDialog is showing, so these windows do not stack.
		/// </summary>
		public override bool canHandle()
		{
			if (!base.canHandle()) {
				return false;
			}

            if (GameCore.getSession().hasTaskOfType<ShowLeveUpTask>() ||
                LevelUpForm.Active()) {
				return false;
			}

            if (GameCore.getSession().hasTaskOfType<ShowDailyRewardTask>() || DailyRewardForm.Active()) {
				return false;
			}

            if (GameCore.getSession().hasTaskOfType<ShowBoosterFormTask>())
            {
                return false;
            }
            if (GameCore.getSession().hasTaskOfType<ShowLotteryBoxFormTask>())
            {
                return false;
            }

			if (Gui.AwardDialog.Active()) {
				return false;
			}


			return true;
		}

        /// <summary>
        /// Returns true when the base class handles the task or after the tutorial-end form is
        /// shown. Otherwise it opens an AwardDialog and returns false, and the dialog's callback
        /// later removes the task.
        /// </summary>
        public override bool handleTask() {
            
           	if (base.handleTask()) {
				return true;
			}

            // Achievement 600 ends the tutorial. The social network is notified, and the tutorial
            // gifts from the session's base coefficients are shown in the big tutorial form. On
            // Tegra 3 devices an extra informer message is also queued.
            if (_data.id == 600) {

                SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
                if (sn_api != null) {
                    sn_api.OnTutorialEnd(); 
                }
                TutorialBigForm.Show(TextManager.Singleton.ParseAndFormat("TUT_End_Title")
                    , TextManager.Singleton.ParseAndFormat("TUT_End_Text")
                    , GameCore.getSession().baseCoefficients.tutorialCompleteGifts
                    , isSuportedShare
                    , false
                    , onAddAchievement);



                if (VideoChip.isTegra3) {
                    string message = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_TUTORIAL_FINISH_TEGRA_3");
                    GameCore.getSession()._informer.addMessage(message);
                }

                return true;
            }

			// Keys are built from the id's group (id / 100) and from the id itself. For id 601,
			// the text of "AD_Achievement_Title_6" is formatted with "AD_Achievement_Title_601" as
			// its argument, and the text below is built the same way.
			string title = TextManager.Singleton.ParseAndFormat(_checkText("AD_Achievement_Title_"+_data.id/100), _checkText("AD_Achievement_Title_"+_data.id));
            string text = TextManager.Singleton.ParseAndFormat(_checkText("AD_Achievement_Text_" + _data.id / 100), _checkText("AD_Achievement_Text_"+_data.id));
            
            // When sharing is supported and the achievement has a share gift, a sentence naming
            // the reward item is appended. The item comes from the share reward info, and nothing
            // is appended if no item defaults exist for it.
            if (isSuportedShare && _data.giftId > 0) {

                LogicSession session = GameCore.getSession();
                if (session != null) {

                    uint item_id = session.getShareRewardInfo(_data.giftId).itemId;
                    Loot.ItemDesc itemdesc = session.itemsCollection.getItemDefaults(item_id);
                    if(null != itemdesc) {

                        text += TextManager.Singleton.ParseAndFormat(_checkText("AD_Achievement_Text_Share_Reward_" + _data.giftId), itemdesc.name);
                    }
                }
            }
            
            string heroname = GameCore.getSession().playerData.description.name;
            // Only the first word of the hero's name is substituted, so "Red Knight" gives "Red";
            // a name with no space is used whole.
            text = text.Replace("{hero_name}", heroname.Split(' ')[0]);

            // The share-reward flag is set only when sharing is supported and a gift id is
            // present.
            AwardDialog.Show(
                AwardDialogReason.Achievement,
                title,
                text,
                IMAGE_NEW_ACHIEVEMENT_PREFIX+_data.id,
                false,
                isSuportedShare,
                false,
                (isSuportedShare && _data.giftId != 0),
                false,
                _data.achievementId.achievementType,
                onAddAchievement
            );

            return false;
		}

        /// <summary>
        /// Builds the wall post for an achievement and hands it to the social network API; nothing
        /// happens when no API is available. Reward and wall-parameter properties are gathered
        /// first, followed by a callback that reports the player's choice. Publish is then called
        /// directly or, for achievements with a share gift, after the server returns a share reward
        /// link id.
        /// </summary>
        public static void publishAchievement(AchievementData achievementData, AchievementInfo achievementInfo,
                                      string title, string text, string description) {

            SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
            if (sn_api != null) {

                LogicSession session = GameCore.getSession();
                // With no session the hero name is empty, so "{hero_name}" is replaced by an empty
                // string.
                string heroname = session != null ? session.playerData.description.name : string.Empty;
                description = description.Replace("{hero_name}", heroname.Split(' ')[0]);

                var properties = new List<PublishProperty>();
                var actions = new List<PublishAction>();
                var stat_properties = new List<PublishProperty>();

                // The reward property and action are added only when a gift exists and its item
                // defaults are found.
                if (achievementData.giftId > 0 && session != null) {

                    uint item_id = session.getShareRewardInfo(achievementData.giftId).itemId;
                    Loot.ItemDesc itemdesc = session.itemsCollection.getItemDefaults(item_id);
                    if (itemdesc != null) {

                        string gift_str = string.Empty;

                        // Money maps to the coins label and creatures to the creature label. Other
                        // categories are labelled by item type: potions use the stamina label,
                        // boosters share the creature label, and everything else uses the generic
                        // item label.
                        switch (itemdesc.category) {

                            case Loot.ItemDecl.ItemCategories.Money: 
                                gift_str = TextManager.Singleton.GetText(_checkText("AD_Achievement_Type_Coins"));
                                break;


                            case Loot.ItemDecl.ItemCategories.Creature: 
                                gift_str = TextManager.Singleton.GetText(_checkText("AD_Achievement_Type_Creature"));
                                break;

                            default:

                                switch (itemdesc.type) {

                                    case Loot.ItemDecl.ItemTypes.Potion:
                                        gift_str = TextManager.Singleton.GetText(_checkText("AD_Achievement_Type_Stamina")); 
                                        break;

                                    case Loot.ItemDecl.ItemTypes.Booster:
                                        gift_str = TextManager.Singleton.GetText(_checkText("AD_Achievement_Type_Creature")); 
                                        break;

                                    default:
                                        gift_str = TextManager.Singleton.GetText(_checkText("AD_Achievement_Type_Item")); 
                                        break;
                                }

                                break;
                        }

                        properties.Add(new PublishProperty(TextManager.Singleton.GetText(_checkText("AD_Achievement_Reward")), gift_str));
                        actions.Add(new PublishAction(TextManager.Singleton.ParseAndFormat(_checkText("AD_Achievement_Action"), gift_str)));
                        
                    }
                }

                // The wall parameter is optional and is added only if a text exists for the group
                // key (id / 100). The group text becomes the property name and the per-id text its
                // value.
                if(TextManager.Singleton.IsText(_checkText("AD_Achievement_Wall_Param_" + achievementData.id / 100))) {
                    properties.Add(new PublishProperty(TextManager.Singleton.GetText(_checkText("AD_Achievement_Wall_Param_" + achievementData.id / 100))
                        , TextManager.Singleton.GetText(_checkText("AD_Achievement_Wall_Param_" + achievementData.id))
                    ));
                }

                // Statistics properties carry st2 and st3 from the achievement info and stay empty
                // when no info is given.
                if(null != achievementInfo) {

                    stat_properties.Add(new PublishProperty("st2", achievementInfo.st2));
                    stat_properties.Add(new PublishProperty("st3", achievementInfo.st3));
                }

                // Reports the share result: "0" counts as Ignore, and any other value, null
                // included, counts as Accept. Only achievements 800, 601 and 600 have an event id;
                // for any other id the callback returns without sending statistics.
                publishDelegate publishCallback = delegate(string result) {

                    Debug.Log("Publish achievement callback. Result: " + (result == null ?  "[null]" : result.ToString()));

                    string button_name = result == "0" ? "Ignore" : "Accept";                   
                    string acievement_event_str_id = null;
                    switch (achievementData.id) {
                        case 800:
                            acievement_event_str_id = "StartedPlay";
                            break;
                        case 601:
                            acievement_event_str_id = "VsFightWin";
                            break;
                        case 600:
                            acievement_event_str_id = "TutorialFinished";
                            break;
                        default:
                            return;
                    }
                    
                    sn_api.SendCustomEventStatisticsJS(
                        button_name,
                        "Basic",
                        "Share", 
                        acievement_event_str_id,
                        null,
                        session != null ? session.playerData.description.level.ToString() : null
                    );

                };
                
                // With a share gift, publishing waits for the server to return a share reward link
                // id, which becomes Publish's first argument; if the session or its server
                // location is missing, nothing is published. Without a gift, Publish is called at
                // once with no link.
                if (achievementData.giftId > 0) {

                    if (session != null) {
                        
                        AI.RAILocation session_serverLocation = session.serverLocation;
                        if (session_serverLocation != null) {

                            session.serverLocation.getShareRewardLinkId(achievementData.giftId, delegate(string result, int status) {

                                Debug.Log("Publish achievement: " + ((GlobalImpacts.AchievementIds)achievementData.id).ToString());

                                sn_api.Publish(result, null, title, text, description,
                                    IMAGE_NEW_ACHIEVEMENT_WALL_PREFIX + achievementData.id + ".png", properties, actions, 
                                    stat_properties, publishCallback);
                            });
                        }
                    }
  
                } else {

                    Debug.Log("Publish achievement: " + ((GlobalImpacts.AchievementIds)achievementData.id).ToString());

                    sn_api.Publish(null, null, title, text, description,
                        IMAGE_NEW_ACHIEVEMENT_WALL_PREFIX + achievementData.id + ".png", properties, actions,
                        stat_properties, publishCallback);
                }
            }
        }
        /// <summary>
        /// Appends "_Avocado" to the key when the current social network has the id checked below
        /// and a text exists under the suffixed key; otherwise the key is returned unchanged. For
        /// example, "AD_KB_Wall_Text" becomes "AD_KB_Wall_Text_Avocado" only if that text is
        /// defined.
        /// </summary>
        public static string _checkText(string text) {
            string out_text = text;
            if (GameCore._sn_api != null && GameCore._sn_api.GetSocialNetworkId() == SocialNetworkApi.SocialNetworkId.SocialNetworkAvocado) {
                out_text += "_Avocado";
                if (!TextManager.Singleton.IsText(out_text)) {
                    out_text = text;
                }
            }
            return out_text;
        }
        
        /// <summary>
        /// Acts on the player's choice. Publishing happens only when sharing is supported and the
        /// player applied. Every other case, including an applied choice without share support,
        /// sends an Ignore statistics event for achievements 800, 601 and 600 and does nothing for
        /// other ids.
        /// </summary>
        public void addAchievement(bool bApply) {

            Debug.Log("Action on achievement [" + ((GlobalImpacts.AchievementIds)(_data.id)).ToString() + "], Supported share: " + isSuportedShare.ToString() + "; Button Pressed: " + (bApply ? "Publish" : "Ignore"));
            if (isSuportedShare && bApply) {
                // The wall title and description use the same group-and-id key scheme as the
                // dialog texts, while the wall text key is fixed.
                string title = TextManager.Singleton.ParseAndFormat(_checkText("AD_Achievement_Wall_Title_"+_data.id/100), _checkText("AD_Achievement_Wall_Title_"+_data.id));
				string text = TextManager.Singleton.GetText(_checkText("AD_KB_Wall_Text"));
				string description = string.Empty;
				
				description += TextManager.Singleton.ParseAndFormat(_checkText("AD_Achievement_Wall_Desc_"+_data.id/100), _checkText("AD_Achievement_Wall_Desc_"+_data.id));

                publishAchievement(_data, _a_Info, title, text, description);
            } else {

                SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
                if (sn_api != null) {

                    bool isAchievement = true;
                    string acievement_event_str_id = null;
                    switch (_data.id) {
                        case 800:
                            acievement_event_str_id = "StartedPlay";
                            break;
                        case 601:
                            acievement_event_str_id = "VsFightWin";
                            break;
                        case 600:
                            acievement_event_str_id = "TutorialFinished";
                            break;
                        default:
                            isAchievement = false;
                            break;
                    }

                    if (isAchievement) {

                        LogicSession session = GameCore.getSession();
                        sn_api.SendCustomEventStatisticsJS(
                            "Ignore",
                            "Basic",
                            "Share",
                            acievement_event_str_id,
                            null,
                            session != null ? session.playerData.description.level.ToString() : null
                        );
                    } 
                }


            }
        }
		/// <summary>
		/// Callback for both the AwardDialog and the tutorial-end form. The choice is handled
		/// first, then the Post tutorial part is marked finished and the Quest_Army part is shown,
		/// and only after that is the task removed.
		/// </summary>
		public void onAddAchievement(bool bApply)
		{
            addAchievement(bApply);
            TutorialManager.Singleton.SetFinished(TutorialPart.Post);
            TutorialManager.Singleton.Show(TutorialPart.Quest_Army);
			removeTask();
		}
	}
}
