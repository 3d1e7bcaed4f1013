/*
 * Holds the data for the entries of a patrol-mode list, one class per entry kind, each tagging
 * itself through the inherited itemType field. Start and Victory derive from Defeat, so they also
 * carry the army icon, name and level. Victory adds the reward fields, FindMoney adds a reward
 * parameter, and Finish adds a money amount.
 */
using UnityEngine;

namespace PatrolMode
{
	public class StartListViewInitData : DefeatListViewInitData
	{
		/// <summary>
		/// The base Defeat constructor runs first and sets Defeat, then this line overwrites it, so
		/// the most derived constructor decides the final kind.
		/// </summary>
		public StartListViewInitData()
		{
			itemType = Gui.PatrolModeListVeiwItem.ItemType.Start;
		}
	}

	public class VictoryListViewInitData : DefeatListViewInitData
	{
		public VictoryListViewInitData()
		{
			itemType = Gui.PatrolModeListVeiwItem.ItemType.Victory;
		}
		
		public string rewardIcon;
		public string rewardDescr;
		public uint rewardDescrParam;
		/// <summary>
		/// This is the only string field given an initial value; the others stay null until
		/// assigned.
		/// </summary>
		public string creatureName = string.Empty;
		public bool isCreatures;
		public bool isGold;
		public bool isExp;
	}
	
	public class DefeatListViewInitData : ListViewInitData
	{
		public DefeatListViewInitData()
		{
			itemType = Gui.PatrolModeListVeiwItem.ItemType.Defeat;
		}
		
		public string armyIcon;
		public string armyName;
		public uint armyLevel;
	}

	public class FindTreasureListViewInitData : ListViewInitData
	{
		public FindTreasureListViewInitData()
		{
			itemType = Gui.PatrolModeListVeiwItem.ItemType.FoundTreasure;
		}
	}

	public class FindMoneyListViewInitData : ListViewInitData
	{
		public FindMoneyListViewInitData()
		{
			itemType = Gui.PatrolModeListVeiwItem.ItemType.FoundMoney;
		}
		
		public uint rewardDescrParam;
	}

	public class FinishListViewInitData : ListViewInitData
	{
		public FinishListViewInitData()
		{
			itemType = Gui.PatrolModeListVeiwItem.ItemType.Finish;
		}
		
		public uint money;
	}
}
