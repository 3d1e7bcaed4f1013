/*
 * Shows a gift item to the player in an AwardDialog, with the title and text chosen by the task
 * type. The item is looked up by id in the session's item defaults, and if the session or item is
 * missing the task ends without showing anything. The task waits while other reward windows are
 * queued or open, and the dialog's callback removes it.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;

using Form = Gui.Form;
using Loot;
using Resources = UnityEngine.Object;
using SharedTypes;
using Common;
namespace Logic {
    class ShowExternalLinkGiftTask : AdventureTask {

        /// <summary>
        /// Prefix for icon resource paths built from the item's icon name.
        /// </summary>
        public const string resItemsFolder = "textures/";

		/// <summary>
		/// Item id looked up in the session's item defaults.
		/// </summary>
		private uint _data;
        private TaskType _type;

        public enum TaskType {
            Custom = 0,
            Dungeon = 1,
            Gift = 2
        }

        /// <summary>
        /// Public fields filled in by handleTask; both stay empty for TaskType.Custom.
        /// </summary>
        public string title = string.Empty;
        public string text = string.Empty;

        public ShowExternalLinkGiftTask(uint data, TaskType type) {
			
			_data = data;
            _type = type;
		}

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
        /// Same deferral rules as ShowAwardTask: it waits for pending level-up, daily reward,
        /// booster and lottery box tasks, for open level-up or daily reward forms, and for any open
        /// AwardDialog.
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

        public override bool handleTask() {
            
           	if (base.handleTask()) {
				return true;
			}

            LogicSession session = GameCore.getSession();
            if (session == null) {
                return true;
            }

            ItemDesc item_desc = session.itemsCollection.getItemDefaults(_data);
            if (item_desc == null) {
                return true;
            }

            // Dungeon and Gift texts are formatted with the item name. Custom has no case, so it
            // keeps the empty strings and the dialog shows only the icon.
            switch (_type) {

                case TaskType.Dungeon:
                    title = TextManager.Singleton.GetText("MESSAGE_TYPE_DANGEON_GIFT_TITLE");
                    text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_DANGEON_GIFT", item_desc.name);
                    break;

                case TaskType.Gift:
                    title = TextManager.Singleton.GetText("MESSAGE_TYPE_EXTERNAL_LINK_GIFT_TITLE");
                    text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_EXTERNAL_LINK_GIFT", item_desc.name);
                    break;

            }

            string res_icon_name = string.Empty;
            if (!String.IsNullOrEmpty(item_desc.icon)) {
                // Everything from the first "." onward is cut from the icon name, so "gift.png"
                // becomes "textures/gift". An icon name with no "." is used whole.
                int dot_index = item_desc.icon.IndexOf(".");
                res_icon_name = dot_index >= 0 ? item_desc.icon.Substring(0, dot_index) : item_desc.icon;
                res_icon_name = resItemsFolder + res_icon_name;
            }

            AwardDialog.Show(title, text, res_icon_name, true, false, false, false, onAddAchievement);

            return false;
		}
		/// <summary>
		/// Ignores the player's choice; closing the dialog only removes the task.
		/// </summary>
		public void onAddAchievement(bool bApply)
		{
			removeTask();
		}
	}
}
