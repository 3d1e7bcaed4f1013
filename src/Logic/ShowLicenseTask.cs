/*
 * Announces a started or prolonged impact item in an AwardDialog. Once the dialog closes, it
 * starts the license effect on the adventure panel passed in. The item is taken from the session's
 * impact items by id, and a running tutorial, a missing session or a missing item ends the task
 * without a dialog.
 */
using System;
using Gui;
using Protocol;
using UnityEngine;
using Common;

using Loot;
using Resources = UnityEngine.Object;
using SharedTypes;

namespace Logic {
    class ShowLicenseTask : AdventureTask
    {

        public const string resItemsFolder = "textures/";

        private uint _data;
        /// <summary>
        /// Chooses between the prolongation text and the start text.
        /// </summary>
        private bool _prolongate;
        /// <summary>
        /// Panel that receives StartLicenseEffect when the dialog closes.
        /// </summary>
        private Gui.AdventurePanel _form;

        public ShowLicenseTask(uint data, Gui.AdventurePanel form, bool prolongate)
        {

            _data = data;
            _form = form;
            _prolongate = prolongate;
        }

		protected static bool _executing { get; set; }

        public override bool isExecuting
        {
			get {
				return _executing;
			}
			set {
				_executing = value;
			}
		}

        public override bool canHandle()
        {
            if (!base.canHandle()) {
				return false;
			}

			if (Gui.AwardDialog.Active()) {
				return false;
			}

			return true;
		}

        public override bool handleTask()
        {

            if (base.handleTask())
            {
                return true;
            }

            // Unlike the canHandle checks, a running tutorial ends the task here instead of making
            // it wait.
            if (TutorialManager.Singleton.Started)
            {
                return true;
            }

            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return true;
            }

            ItemDesc item_desc = null;
            // TryGetValue leaves item_desc null for an unknown id, and the next check turns that
            // into an early finish.
            session.impactItems.TryGetValue(_data, out item_desc);
            if (item_desc == null)
            {
                return true;
            }

            string title = TextManager.Singleton.GetText("item_system_" + item_desc.uid.ToString() + "_name");

            string text = null;
            // Prolongation formats "impact_prolongate" with the item's name key. A start uses the
            // per-item key instead, so uid 12 gives "impact_start_12".
            if (_prolongate)
            {
                text = TextManager.Singleton.ParseAndFormat("impact_prolongate", "item_system_" + item_desc.uid.ToString() + "_name");
            }
            else
            {
                text = TextManager.Singleton.GetText("impact_start_" + item_desc.uid.ToString());
            }

            string res_icon_name = string.Empty;
            if (!String.IsNullOrEmpty(item_desc.icon))
            {
                // Everything from the first "." onward is cut from the icon name. An icon name
                // without a "." is used whole.
                int dot_index = item_desc.icon.IndexOf(".");
                res_icon_name = dot_index < 0 ? item_desc.icon : item_desc.icon.Substring(0, dot_index);
                res_icon_name = resItemsFolder + res_icon_name;
            }

            AwardDialog.Show(title, text, res_icon_name, true, false, false, false, onAddAchievement);

            return false;
        }

        /// <summary>
        /// Starts the effect whatever the player chose, then removes the task.
        /// </summary>
        public void onAddAchievement(bool bApply) {

           _form.StartLicenseEffect(_data);
            removeTask();
        }
    }
}
