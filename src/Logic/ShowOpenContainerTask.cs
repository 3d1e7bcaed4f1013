/*
 * Asks the player to confirm opening a container item in an AwardDialog and, on confirmation,
 * sends the use-item request for it. The item is looked up by id in the session's item defaults,
 * and a missing session or item ends the task without a dialog. The task waits while any
 * AwardDialog is open and is removed when the dialog closes, whichever choice is made.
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
using AI;
using Common.Logger;

namespace Logic {
    class ShowOpenContainerTask : AdventureTask {

        public const string resItemsFolder = "textures/";

		/// <summary>
		/// Container item id, used both for the lookup and for the use request.
		/// </summary>
		private uint _data;

        public ShowOpenContainerTask(uint data) {
			
			_data = data;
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

            string title = TextManager.Singleton.GetText(item_desc.name);
            // The confirmation text is formatted with the item's description.
            string text = TextManager.Singleton.ParseAndFormat("InventoryForm_ConfirmUseContainer", item_desc.textDescription);
            string res_icon_name = string.Empty;
            if (!String.IsNullOrEmpty(item_desc.icon)) {
                // The file extension is stripped from the icon name and the textures folder is
                // prefixed. An icon name with no "." is used whole.
                int dot_index = item_desc.icon.IndexOf(".");
                res_icon_name = dot_index >= 0 ? item_desc.icon.Substring(0, dot_index) : item_desc.icon;
                res_icon_name = resItemsFolder + res_icon_name;
            }

            AwardDialog.Show(title, text, res_icon_name, true, false, false, true, onAddAchievement);

            return false;
		}
		public void onAddAchievement(bool bApply) {

            // Only an applied choice sends the request, and only if a session still exists;
            // declining just closes the dialog.
            if (bApply) {

                LogicSession session = GameCore.getSession();
                if (session != null) {
                    session.sendUseInventoryItem(_data);
                }
            }

			removeTask();
		}
	}
}
