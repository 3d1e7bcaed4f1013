/*
 * Shows a daily reward described by a KingReward in a single static form instance. Show activates
 * the form and hands over the data, which _updateWidget turns into five progress boxes, a
 * selection mark, the money reward, the first reward item's name, count, icon and tooltip.
 * OnDeactivate clears the static instance, and a click on closeBtn2 closes the form after every
 * click has been logged to statistics.
 */
using System;

namespace Gui
{
	public class DailyRewardForm : Form
	{
		public const string TypeName = "DailyRewardForm";
		/// <summary>
		/// Prefixed to the item's icon name with its extension removed.
		/// </summary>
		public const string resItemsFolder = "textures/";
		
		/// <summary>
		/// Set in OnActivate; _updateWidget does nothing until then.
		/// </summary>
		private bool _bControlsInited = false;
		private static DailyRewardForm _form = null;

        private SharedTypes.KingReward _data;

        [BindWidget("gain_text")]
        private RichTextWidget _gain_text;
        [BindWidget("count_text")]
        private RichTextWidget _count_text;
        [BindWidget("no_reward_text")]
        private RichTextWidget _no_reward_text;

        [BindWidget("reward_avatar_box")]
        private ImageWidget _reward_box_widget;
        [BindWidget("reward_avatar_box_button")]
        private ButtonWidget _reward_box_over_button_widget;

        /// <summary>
        /// Description of the first reward item, read by the tooltip through _OnContextParam.
        /// </summary>
        Loot.ItemDesc _item;

		private Logic.LogicSession _session = GameCore.getSession();
		public DailyRewardForm()
		{
			// Reset runs only for this exact type, not for subclasses.
			if (GetType() == typeof(DailyRewardForm))
				Reset();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			_bControlsInited = true;
		}

        private void _updateWidget()
        {
            if (!_bControlsInited)
                return;

            if(_data == null)
                return;

            _reward_box_over_button_widget.ToolTip.Context = _OnContextParam;
            _reward_box_over_button_widget.ToolTip.TextId = "SH_ItemTooltip";

            for (int i = 1; i <= 5; ++i)
            {
                string widgetId = "reward_box_" + i;
                Gui.CheckboxWidget checkboxWidget = FindWidget(widgetId) as Gui.CheckboxWidget;
                if (checkboxWidget != null)
                {
                    // Boxes above the reward level are checked: for rewardLevel 3, boxes 1 to 3
                    // stay unchecked, 4 and 5 are checked, and box 3's image is copied to the
                    // reward box.
                    checkboxWidget.Checked = i > _data.rewardLevel;
                    if((uint)i == _data.rewardLevel && _reward_box_widget != null)
                        _reward_box_widget.Image = checkboxWidget.Image;
                }
            }

            // Only the mark for the current level is made visible; no other mark is hidden here.
            string selectWidgetId = "reward_select_" + _data.rewardLevel;
            Gui.ImageWidget selectWidget = FindWidget(selectWidgetId) as Gui.ImageWidget;

            if(selectWidget != null)
                    selectWidget.Visible = true;

            Gui.RichTextWidget moneyWidget = FindWidget("money_reward_text") as Gui.RichTextWidget;
            if (moneyWidget != null)
            {
                moneyWidget.Format(_data.moneyReward);
            }

            if (_gain_text != null)
            {
                if(_data.rewardItems == null || _data.rewardItems.items == null || _data.rewardItems.items.Count == 0)
                {
                    _gain_text.Visible = false;
                    _no_reward_text.Visible = true;
                }
                else
                {
                    // Only the first reward item is shown, even when there are several.
                    Loot.ItemDesc item = _session.itemsCollection.getItemDefaults(_data.rewardItems.items[0].itemId);
                    if(item != null)
                    {
                        _gain_text.Visible = true;
                        _no_reward_text.Visible = false;
                        _gain_text.Format(item.getNameTag(), _getActualCount(item));

                        if (_count_text != null)
                        {
                            // The count label appears only for a raw count above 1, but it shows
                            // _getActualCount, which for crystals is scaled by the item value.
                            if (_data.rewardItems.items[0].count > 1)
                            {
                                _count_text.Text = _getActualCount(item).ToString();
                                _count_text.Visible = true;
                            }
                            else
                                _count_text.Visible = false;
                        }
                    }
                }
            }

            if(_data != null && _data.rewardItems != null && _data.rewardItems.items != null && _data.rewardItems.items.Count > 0)
            {
                _item = _session.itemsCollection.getItemDefaults(_data.rewardItems.items[0].itemId);

                // The icon extension is stripped, so "gem.png" becomes "textures/gem"; with no
                // reward items the box is hidden instead.
                if (_item != null)
                    _reward_box_widget.ImageId = DailyRewardForm.resItemsFolder + _item.icon.Remove(_item.icon.LastIndexOf('.'));
            }
            else if(_reward_box_widget != null)
                _reward_box_widget.Visible = false;
        }
		
		internal static DailyRewardForm Show(SharedTypes.KingReward data)
		{
            // The form takes the creation branch on the recursive call only once OnDeactivate has
            // cleared _form through _Clear.
            if (_form == null)
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as DailyRewardForm;
                _form._initData(data);
            }
            else
            {
                Close();
                _form = Show(data);
            }
			
			return _form;
		}
		
		public static void Close()
		{
            Manager.Singleton.DeactivateForm(_form);
		}
		
		/// <summary>
		/// True only while an instance exists and is visible.
		/// </summary>
		public static bool Active()
		{
			return _form != null && _form.Visible;
		}
		
		static void _Clear()
		{
			_form = null;
		}
		
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			_Clear ();
		}

        void _initData(SharedTypes.KingReward data)
		{
            _data = data;
            _updateWidget();
		}

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
		{
            base.OnButtonEvent(theButton, theEvent, theParam);
			switch (theEvent)
			{
			case ButtonEvent.Click:

                // Every click is logged with the button name before the close check.
                Common.Statistics.Statistics.OnDialogEvent(TypeName, null, theButton.Name);

                if(theButton.Name == "closeBtn2")
                {
					Close();
					return;
				}

				break;
			}
		}

        void _OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            Common.ItemTooltipHelper.OnContextParam(_item, null, null, null, true, theName, ref theValue, ref theResult);
        }

        /// <summary>
        /// Crystals count as item value times count, so value 10 and count 3 give 30; other items
        /// give the raw count, and missing data gives 0.
        /// </summary>
        System.UInt32 _getActualCount(Loot.ItemDesc itemDesc)
        {
            if (_data != null && _data.rewardItems != null && _data.rewardItems.items.Count > 0)
            {
                if(itemDesc.category == Loot.ItemDecl.ItemCategories.Crystal)
                {
                    return itemDesc.value * (uint)_data.rewardItems.items[0].count;
                }
                else
                {
                    return (uint)_data.rewardItems.items[0].count;
                }
            }
            else
                return 0;
        }
    }
}
