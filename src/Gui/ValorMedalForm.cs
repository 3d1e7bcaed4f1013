/*
 * Shows a valor medal reward dialog in one of two layouts and, when the player has a reward to
 * pick, reports the chosen unit to the session. Show is the entry point: it activates the form
 * through the manager, keeps the one open instance in a static field and hands the data to
 * _initData. _initData chooses between view mode (count/limit info present) and reward mode, then
 * lays out the unit slots. Picks come back through onRewardSelect, and closing in reward mode
 * sends the chosen index before deactivating; OnDeactivate clears the static instance so the next
 * Show creates a new form.
 */
using System.Collections.Generic;

using Logic;

using Log = Common.Logger.Logger;
using Audio;

namespace Gui
{
    public class ValorMedalForm : Form
    {
        private static Log _log = Log.get(typeof(ValorMedalForm));
        /// <summary>
        /// Index i of this array is the type name for Mode value i, so Small maps to
        /// "ValorMedalFormSmall" and Large to "ValorMedalFormLarge"; the enum values and this order
        /// must stay aligned.
        /// </summary>
        private static string[] _forms = new string[] { "ValorMedalFormSmall", "ValorMedalFormLarge" };

        public enum Mode : int
        {
            Unknown = -1,
            Small = 0,
            Large = 1
        }

        /// <summary>
        /// Slot counts: Large builds 6 reward slots in rows of 3, and Small builds 2 in a single
        /// row of 2.
        /// </summary>
        private const int _maxSelUnitsCount = 6;
        private const int _minSelUnitsCount = 2;

        // Node name.
        [Widget.BindWidget("nodeName")]
        private RichTextWidget _nodeName;
        // Additional info.
        [Widget.BindWidget("addInfo")]
        private RichTextWidget _addInfo;
        // Hero reward/ limits info.
        [Widget.BindWidget("rewardInfo")]
        private RichTextWidget _rewardInfo;
        // Close info button.
        [Widget.BindWidget("closeBtn")]
        private ButtonWidget _closeBtn;
        // Close from button.
        [Widget.BindWidget("globalCloseBtn")]
        private ButtonWidget _closeFormBtn;
        // Units panel.
        [Widget.BindWidget("rewardUnitsPanel")]
        private Widget _rewardUnitsPanel;

        private bool _bControlsInited = false;
        /// <summary>
        /// The one open instance. Show sets it and only OnDeactivate clears it; isActiveForm and
        /// Close act on it.
        /// </summary>
        private static ValorMedalForm _form = null;
        private SharedTypes.ValorMedalReward _data = null;
        private SharedTypes.CountLimitPair _valorInfo = null;
        private int _sessionId;
        private bool _viewMode = false;
        private Mode _mode = Mode.Unknown;
        private List<ValorMedalRewardWidget> _items = new List<ValorMedalRewardWidget>();
        /// <summary>
        /// Index of the chosen reward slot, or -1 while nothing is picked. Escape in reward mode is
        /// ignored until it becomes 0 or more.
        /// </summary>
        private int _selId = -1;

		public static bool isActiveForm {get{return _form != null;}}

        public ValorMedalForm()
        {
            if (GetType() == typeof(ValorMedalForm))
                Reset();
        }

        /// <summary>
        /// Maps formName to its index in _forms. A name not in the list leaves _mode Unknown, and
        /// GetTypeName then returns an empty string.
        /// </summary>
        public ValorMedalForm(string formName)
        {
            if (GetType() == typeof(ValorMedalForm))
                Reset();

            // Define mode.
            for (int i = 0; i < _forms.Length; ++i)
            {
                if (_forms[i] == formName)
                {
                    _mode = (Mode)i;
                    break;
                }
            }
        }

        public override void Reset()
        {
            base.Reset();

            _items.Clear();
        }

        public override string GetTypeName()
        {
            return GetTypeName(_mode);
        }

        public static string GetTypeName(Mode mode)
        {
            if (mode == Mode.Unknown)
                return string.Empty;

            return _forms[(int)mode];
        }

        public static bool isSupportedForm(string formName)
        {
            for (int i = 0; i < _forms.Length; ++i)
                if (_forms[i] == formName)
                    return true;

            return false;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            _bControlsInited = true;
        }

        private void _initWidgets()
        {
            // Does nothing until OnActivate has set this flag, because the steps below use the
            // bound widgets; Show calls _initData only after ActivateForm returns.
            if (!_bControlsInited)
                return;

			uint si = Logic.PlayerPersistentData.getLocationId(_data.nodId);
			// A mismatch between the current location and the node's location is only logged, and
			// setup goes on to the node lookup.
			if (Location.instance.uid != si)
				_log.Error("Location id {0} not corresponds oc valor medal node location", Location.instance.uid, si);

			uint ni = Logic.PlayerPersistentData.getNodeId(_data.nodId);
			Logic.NodeDescription nd = Location.instance.getNodeDesc(ni);
            string nodeName = string.Empty;
            if (nd != null)
                nodeName = nd.label;
            else
                _log.Error("Node description not found for node {0}", ni);

            if (_data.units != null)
            {
                // Only logged: the slot loop builds at most six slots, so units beyond the sixth
                // get no widget.
                if (_data.units.Count > _maxSelUnitsCount)
                    _log.Error("Units count must be less or equal 6");
            }

            _nodeName.Format(nodeName);

            if (!_viewMode)
            {
                _addInfo.TextId = "VMF_MoneyReward";
                _addInfo.Format(Helper.GetFormattedMoneyString(_data.money));
            }
            else
            {
                _addInfo.TextId = "VMF_WinsInfo";
                _addInfo.Format(_valorInfo.count, _valorInfo.limit);
            }

            bool unitsActive = isUnitsActive();
            // This reduces to _viewMode || !unitsActive. The close button starts disabled only in
            // reward mode with a units list, where it waits for a pick.
            _closeBtn.Enabled = _viewMode || (!_viewMode && !unitsActive);
            _closeFormBtn.Visible = _viewMode;
            _rewardInfo.Visible = _viewMode;

            int maxUnitsCount = (_mode == Mode.Large) ? _maxSelUnitsCount : _minSelUnitsCount;
            int widPerRow = (_mode == Mode.Large) ? 3 : 2;
            int itemWidth = 0;
            int itemHeight = 0;
            int padding = 0;
            int parentWidth = _rewardUnitsPanel.Width;

            bool bFirstIter = true;

            for (int i = 0; i < maxUnitsCount; ++i)
            {
                ValorMedalRewardWidget rewWid = new ValorMedalRewardWidget();

                if (bFirstIter)
                {
                    bFirstIter = false;

                    itemWidth = rewWid.Width;
                    itemHeight = rewWid.Height;

                    // Spreads the leftover width evenly over widPerRow + 1 gaps. With a 300-wide
                    // panel, 80-wide items and 3 per row, padding is (300 - 240) / 4 = 15.
                    padding = (int)(parentWidth - widPerRow * itemWidth) / (widPerRow + 1);
                }

                SharedTypes.ValorMedalReward.RewardUnit rewUnit = _getRewardUnit(i);
                // Slots past the end of _data.units get a null reward unit, so Small always shows
                // 2 slots and Large 6, whatever the list size.
                rewWid.init(i, rewUnit, unitsActive);

                rewWid.Listener += new ValorMedalRewardWidget.SelectListener(onRewardSelect);

                _items.Add(rewWid);
                _rewardUnitsPanel.AddChild(rewWid);

                // Despite the names, row holds the column index (i % widPerRow) and col the row
                // index. With the example above, slot 4 of Large lands at x = 15 + 1 * 95 = 110
                // and y = 1 * itemHeight.
                int row = i % widPerRow;
                int col = i / widPerRow;

                rewWid.Position = new Geom2d.Vector(padding + row * (itemWidth + padding), col * itemHeight);
            }

            // One unit to select.
            if (_data.units != null)
            {
                // With a single unit there is nothing to choose, so slot 0 is picked and the close
                // button is enabled straight away.
                if (_data.units.Count == 1)
                {
                    _selId = 0;
                    _closeBtn.Enabled = true;
                    _updateSelection();
                }
            }
        }

        private SharedTypes.ValorMedalReward.RewardUnit _getRewardUnit(int unitIndex)
        {
            if ((_data.units == null)
                || (_data.units.Count <= unitIndex))
                return null;

            return _data.units[unitIndex];
        }

        internal bool isUnitsActive()
        {
            return !_viewMode && _data.units != null;
        }

        internal static ValorMedalForm Show(Mode mode, SharedTypes.ValorMedalReward data,
            SharedTypes.CountLimitPair valorInfo, int sessionId)
        {
            if (_form == null)
            {
                if (mode == Mode.Unknown)
                    return null;

                _form = Manager.Singleton.ActivateForm(GetTypeName(mode), true) as ValorMedalForm;
                _form._initData(data, valorInfo, sessionId);
            }
            else
            {
                // An open form of another mode is closed and Show recurses; the recursive call
                // relies on Close having reached OnDeactivate and cleared _form, so that it takes
                // the creation branch. An open form of the same mode is returned unchanged, and
                // the new data, valorInfo and sessionId are not applied.
                if (_form._mode != mode)
                {
                    Close();

                    _form = Show(mode, data, valorInfo, sessionId);
                }
            }

            return _form;
        }

        public static void Close()
        {
            Manager.Singleton.DeactivateForm(_form);
        }

        private static void _Clear()
        {
            _form = null;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _Clear();
        }

        private void _initData(SharedTypes.ValorMedalReward data, SharedTypes.CountLimitPair valorInfo, int sessionId)
        {
            _data = data;
            _valorInfo = valorInfo;
            _sessionId = sessionId;
            // A non-null valorInfo means view mode, where count and limit are shown and nothing is
            // selected. Null means reward mode, which plays the level-up sound unless LevelUpForm
            // is already showing.
            _viewMode = _valorInfo != null;
            if (!_viewMode && !LevelUpForm.isActiveForm)
            {
                SoundManager.Singleton.PlaySound("level_up");
            }

            _initWidgets();
        }

        public void onRewardSelect(ValorMedalRewardWidget theWidget, int index)
        {
            // Picks are ignored in view mode, when the data has no units list, or for a null
            // widget.
            bool unitsActive = isUnitsActive();

            // Reward has been selected.
            if (!unitsActive || theWidget == null)
                return;

            _selId = index;
            _closeBtn.Enabled = true;

            _updateSelection();
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                // _closeBtn is the confirm path and sends the pick in reward mode before closing.
                // _closeFormBtn, visible only in view mode, just closes.
                if (theButton == _closeBtn)
                {
                    _closeForm();
                    return;
                }

                if (theButton == _closeFormBtn)
                {
                    Close();
                    return;
                }
            }
        }

        public override void KeyDown(UnityEngine.KeyCode key)
        {
            if (key == UnityEngine.KeyCode.Escape)
            {
                // In reward mode Escape acts as confirm only after a pick; before that it is
                // swallowed, so the dialog cannot be dismissed by Escape without choosing. View
                // mode hands Escape to the base form.
                if (_viewMode)
                    base.KeyDown(key);
                else
                {
                    if (_selId >= 0)
                        _closeForm();
                }

                return;
            }

            base.KeyDown(key);
        }

        private void _updateSelection()
        {
            for (int i = 0; i < _items.Count; ++i)
            {
                ValorMedalRewardWidget itemWidget = _items[i];
                itemWidget.Selected = _selId == i;
            }
        }

        private void _closeForm()
        {
            // Sends only when units are active, and each route here then has a pick: the close
            // button is enabled only after a pick or the single-unit auto-pick, and Escape checks
            // _selId. The index goes as a string, along with the session id received in Show.
            bool unitsActive = isUnitsActive();

            // Send message if units has been selected.
            if (unitsActive)
                GameCore.getSession().sendMessage(Protocol.MessageTypes.ValorMedalSelectUnit, Protocol.ObjectId.invalidId, _selId.ToString(), _sessionId);

            Close();
        }
    }
}
