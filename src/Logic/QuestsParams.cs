/*
 * Loads quest reward tables and computes quest rewards from them. QuestsParams.Deserialize fills a
 * per-level table of base experience and money plus a table of reward coefficients, and it must
 * run before getRewardValue. getRewardValue looks up the base value for the quest level and the
 * named parameter, scales it by the coefficient for the reward level, and rounds the result. It
 * pays nothing when the player's level is more than questLevelDelta above the quest level. Lookups
 * that miss log an error and contribute 0, which makes the reward 0.
 */
using System;
using System.Collections.Generic;
using Common.Logger;

namespace Logic
{
	public class QuestsLevelInfo : Storage.IDeserialisable, Storage.IUid
	{
		private const string STR_QUEST_LEVEL = "level";
		private const string STR_QUEST_EXP = "quest_exp";
		private const string STR_QUEST_MONEY = "quest_money";

		public uint level { get; private set; }
		public uint experience { get; private set; }
		public uint money { get; private set; }

		public void Deserialize(Storage.CStorageFolder from, params object[] parameters)
		{
			level = from.GetItemAsUInt(STR_QUEST_LEVEL);
			experience = from.GetItemAsUInt(STR_QUEST_EXP);
			money = from.GetItemAsUInt(STR_QUEST_MONEY);
		}

		public void Serialize(Storage.CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new Storage.CStorageUInt(STR_QUEST_LEVEL, level));
			to.AddItem(new Storage.CStorageUInt(STR_QUEST_EXP, experience));
			to.AddItem(new Storage.CStorageUInt(STR_QUEST_MONEY, money));
		}

		/// <summary>
		/// Exposes level as this record's uid.
		/// </summary>
		public uint getUid()
		{
			return level;
		}
	}

	public class RewardCoeff : Storage.IDeserialisable, Storage.IUid
	{
		private const string STR_REWARD_LEVEL = "level";
		private const string STR_REWARD_COEFF = "coeff";

		public uint level { get; private set; }
		public double coeff { get; private set; }

		public void Deserialize(Storage.CStorageFolder from, params object[] parameters)
		{
			level = from.GetItemAsUInt(STR_REWARD_LEVEL);
			coeff = from.GetItemAsDouble(STR_REWARD_COEFF);
		}

		public void Serialize(Storage.CStorageFolder to, params object[] parameters)
		{
			to.AddItem(new Storage.CStorageUInt(STR_REWARD_LEVEL, level));
			// coeff is written narrowed to float, so a value read back from storage can differ
			// from the in-memory double in its low digits.
			to.AddItem(new Storage.CStorageDouble(STR_REWARD_COEFF, (float)coeff));
		}

		public uint getUid()
		{
			return level;
		}
	}

	public class QuestsParams
	{
		private const string STR_QUEST_REWARD_COEFFS = "reward_coeff";
		private const string STR_QUEST_LEVELS = "quest_levels";
		private const string STR_QUEST_PLAYER_LEVEL_DELTA = "quest_playerLevelDelta";

		private static readonly Logger _log = Logger.get(typeof(QuestsParams));

		public QuestsLevelInfoContainer questsParams { get; private set; }
		public QuestsRewardsCoeffContainer questRewardCoeffs { get; private set; }
		public uint questLevelDelta { get; private set; }

		/// <summary>
		/// Returns false for a null folder. Otherwise it loads both tables even when the first
		/// fails, and returns true only when both loaded non-empty.
		/// </summary>
		public bool Deserialize(Storage.CStorageFolder from)
		{
			if (from == null)
			{
				return false;
			}
			questLevelDelta = from.GetItemAsUInt(STR_QUEST_PLAYER_LEVEL_DELTA);
			questsParams = new QuestsLevelInfoContainer();
			bool loaded = questsParams.Deserialize(from.GetFolder(STR_QUEST_LEVELS));
			if (!loaded)
			{
				_log.Error("Quests params not loaded");
			}
			questRewardCoeffs = new QuestsRewardsCoeffContainer();
			loaded &= questRewardCoeffs.Deserialize(from.GetFolder(STR_QUEST_REWARD_COEFFS));
			if (!loaded)
			{
				_log.Error("Quests reward coefficients not loaded");
			}
			return loaded;
		}

		/// <summary>
		/// Example: base 100 and coefficient 1.25 give 125. For quest level 5 with delta 3, player
		/// level 8 still receives 125, while player level 9 receives 0. Math.Round rounds halves to
		/// even, so 2.5 becomes 2.
		/// </summary>
		public long getRewardValue(uint questLevel, string baseParamName, uint rewardLevel, uint playerLevel)
		{
			uint baseValue = questsParams.getBaseRewardValue(questLevel, baseParamName);
			double rewardCoeff = questRewardCoeffs.getRewardCoeff(rewardLevel);
			long reward = Convert.ToInt64(Math.Round(rewardCoeff * baseValue));
			if (playerLevel > questLevel + questLevelDelta)
			{
				_log.Debug("Player level {0} is match greater then quest level {1}. Reward is 0", playerLevel, questLevel);
				reward = 0L;
			}
			return reward;
		}
	}

	public class QuestsLevelInfoContainer
	{
		private static readonly Logger _log = Logger.get(typeof(QuestsLevelInfoContainer));

		private Dictionary<uint, QuestsLevelInfo> _items;

		public bool Deserialize(Storage.CStorageFolder from)
		{
			_items = Storage.InfoDictionaryLoader<QuestsLevelInfo>.Load(from);
			return _items != null && _items.Count > 0;
		}

		/// <summary>
		/// Only the storage key names quest_exp and quest_money select a field. Any other non-empty
		/// name, or an unknown level, yields 0.
		/// </summary>
		public uint getBaseRewardValue(uint level, string baseParamName)
		{
			if (string.IsNullOrEmpty(baseParamName))
			{
				return 0u;
			}
			QuestsLevelInfo info;
			if (!_items.TryGetValue(level, out info))
			{
				_log.Error("Quest level info not found for quest level {0}", level);
				return 0u;
			}
			if (baseParamName == "quest_exp")
			{
				return info.experience;
			}
			if (baseParamName == "quest_money")
			{
				return info.money;
			}
			return 0u;
		}
	}

	public class QuestsRewardsCoeffContainer
	{
		private static readonly Logger _log = Logger.get(typeof(QuestsRewardsCoeffContainer));

		private Dictionary<uint, RewardCoeff> _items;

		public bool Deserialize(Storage.CStorageFolder from)
		{
			_items = Storage.InfoDictionaryLoader<RewardCoeff>.Load(from);
			return _items != null && _items.Count > 0;
		}

		/// <summary>
		/// An unknown reward level logs an error and returns 0, which zeroes the reward.
		/// </summary>
		public double getRewardCoeff(uint level)
		{
			RewardCoeff rewardCoeff;
			if (!_items.TryGetValue(level, out rewardCoeff))
			{
				_log.Error("Reward coefficient not found for reward level {0}", level);
				return 0d;
			}
			return rewardCoeff.coeff;
		}
	}
}
