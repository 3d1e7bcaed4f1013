/*
 * Shows a notice about a purchased item in the award dialog. canHandle holds the task back while
 * another award dialog is open. handleTask translates the title and text when they are text keys,
 * builds the icon path from the item, and opens the dialog. The task then stays in place until the
 * dialog's close callback removes it.
 */
using Common.Logger;


using Loot;


namespace Logic
{
	internal class ItemPurchasedMessageTask : AdventureTask
	{
		private static Logger _log = Logger.get(typeof(ItemPurchasedMessageTask));

        private static readonly string _ImagesFolder = "textures/";

        private string _title;
        private string _text;
        private Loot.ItemDesc _item;

        public ItemPurchasedMessageTask(string title, string text, Loot.ItemDesc item)
            : base()
		{
            _title = title;
            _text = text;
            _item = item;
		}

        /// <summary>
        /// Static, so all ItemPurchasedMessageTask instances share one executing flag.
        /// </summary>
        protected static bool _isExecuting
        {
            get;
            set;
        }

        public override bool isExecuting
        {
            get
            {
                return _isExecuting;
            }
            set
            {
                _isExecuting = value;
            }
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }
            // Waits until the open award dialog closes, so this dialog does not appear over it.
            if (Gui.AwardDialog.Active())
            {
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

            LogicSession logicSession = GameCore.getSession();
            if (logicSession == null)
                return true;

            if (_item == null)
            {
                _log.Error("Item is null.");
                return true;
            }


            // Strings known to the text manager are replaced by their text; anything else is shown
            // as given.
            string strText = Common.TextManager.Singleton.IsText(_text) ? Common.TextManager.Singleton.GetText(_text) : _text;
            string strTitle = Common.TextManager.Singleton.IsText(_title) ? Common.TextManager.Singleton.GetText(_title) : _title;

            string strIconName = string.Empty;
            if (!string.IsNullOrEmpty(_item.icon))
            {
                // The extension is cut at the first dot and the folder prefix is added:
                // "sword.png" becomes "textures/sword", "a.b.png" becomes "textures/a". An empty
                // icon leaves the path empty.
                int dotIndex = _item.icon.IndexOf(".");
                strIconName = dotIndex >= 0 ? _item.icon.Substring(0, dotIndex) : _item.icon;
                strIconName = _ImagesFolder + strIconName;
            }

            Gui.AwardDialog.Show(strTitle, strText, strIconName, true, false, false, false, new Gui.AwardDialog.OnClose(onClose));
            // False keeps the task alive until onClose runs.
            return false;
        }

        /// <summary>
        /// bApply is ignored; any way of closing the dialog removes the task.
        /// </summary>
        public void onClose(bool bApply) {
            removeTask();
        }
    }


}
