using PatrolMode;

namespace Gui
{
	/// <summary>
	/// One line of the patrol log (PatrolModeProcessForm): the time of the event, its icon (army or
	/// reward) and its text, with a mark when the reward is doubled.
	/// </summary>
	public class PatrolModeListVeiwItem : ListViewItemWidget
	{
		public new const string TypeName = "PatrolModeListVeiwItem";

		/// <summary>
		/// Kind of a log line, set by the ListViewInitData subclass that describes it.
		/// </summary>
		public enum ItemType
		{
			Start,
			Victory,
			Defeat,
			FoundTreasure,
			FoundMoney,
			FoundCreature,
			FoundItem,
			Finish,
		}

		[Widget.BindWidget("time")]
		protected RichTextWidget _time;

		[Widget.BindWidget("icon")]
		protected ImageWidget _icon;

		[Widget.BindWidget("text")]
		protected RichTextWidget _text;

		[Widget.BindWidget("double_reward")]
		protected ImageWidget _doubleReward;

		private ItemType _itemType = ItemType.Defeat;

		public PatrolModeListVeiwItem()
		{
			if (GetType() == typeof(PatrolModeListVeiwItem))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public ItemType itemType
		{
			get { return _itemType; }
		}

		/// <summary>
		/// Fills the line from one parsed patrol event (PatrolModeDataParser). The text key is
		/// "PMP_ListItem_" + the item type, formatted with the event's own values.
		/// </summary>
		public void init(ListViewInitData data)
		{
			_itemType = data.itemType;
			if (_time != null)
				_time.Text = data.time;
			if (_doubleReward != null)
				_doubleReward.Visible = data.doubleReward;

			string icon = string.Empty;
			string key = "PMP_ListItem_" + data.itemType;
			object[] args = new object[0];

			VictoryListViewInitData victory = data as VictoryListViewInitData;
			DefeatListViewInitData army = data as DefeatListViewInitData;
			FindMoneyListViewInitData money = data as FindMoneyListViewInitData;
			FinishListViewInitData finish = data as FinishListViewInitData;
			FindItemListViewInitData item = data as FindItemListViewInitData;
			FindCreatureListViewInitData creature = data as FindCreatureListViewInitData;
			if (victory != null)
			{
				icon = victory.rewardIcon;
				key = victory.rewardDescr;
				args = new object[] { victory.rewardDescrParam, victory.creatureName, victory.armyName, victory.armyLevel };
			}
			else if (army != null)
			{
				icon = army.armyIcon;
				args = new object[] { army.armyName, army.armyLevel };
			}
			else if (money != null)
			{
				args = new object[] { money.rewardDescrParam };
			}
			else if (finish != null)
			{
				args = new object[] { finish.money };
			}
			else if (item != null)
			{
				args = new object[] { item.rewardDescrParam, item.rewardDescrAddParam };
			}
			else if (creature != null)
			{
				args = new object[] { creature.rewardDescrParam, creature.rewardDescrAddParam };
			}

			if (_icon != null)
			{
				_icon.Visible = !string.IsNullOrEmpty(icon);
				_icon.ImageId = icon ?? string.Empty;
			}
			if (_text != null)
				_text.Text = Common.TextManager.Singleton.ParseAndFormat(key, args);
		}
	}
}
