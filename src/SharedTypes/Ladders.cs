/*
 * Defines serializable records for PvP competitions and PvE challenges: per-battle info, a
 * player's per-competition or per-challenge stats, lists of those stats with deep copy and lookup,
 * and ladder records grouped into top lists stored under a BSON id. The stat lists copy element by
 * element through each stat's getCopy and find entries by id with List.Find. Ladder records expose
 * hero names with angle brackets replaced, and PvE records supply a comparison for ranking.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class PvpCompetitionBattleInfo : IDataStruct
	{
		public uint pvpCompetitionArmyId;
		
		public PvpCompetitionStat agressorCompetitionStat;
		public PvpCompetitionStat defenderCompetitionStat;
		
		public uint pvpCompetitionId = UInt32.MaxValue;
        public PvpCompetition.PointCalculationTerms terms;
		
		public PvpCompetitionBattleInfo() {}

		/// <summary>
		/// The write order differs from declaration order (id, army id, terms, then aggressor and
		/// defender stats), and a reader must follow it.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref pvpCompetitionId);
			saver.Add(ref pvpCompetitionArmyId);
			saver.Add(ref terms);
			saver.Add(ref agressorCompetitionStat);
			saver.Add(ref defenderCompetitionStat);
		}			
	}

	public class PvpCompetitionStatList : IDataStruct
	{
		public List<PvpCompetitionStat> listPvpCompetitions = new List<PvpCompetitionStat>();

		public PvpCompetitionStatList()
		{
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref listPvpCompetitions);
		}
        
		/// <summary>
		/// Produces a deep copy. A null list stays null; otherwise each stat is replaced by its own
		/// getCopy, so edits to the copy do not reach this list. A null element would throw at
		/// getCopy.
		/// </summary>
		public PvpCompetitionStatList getCopy()
		{
			var listPvpCompetitionsCopy = new PvpCompetitionStatList();
            
			if(listPvpCompetitions == null)
				listPvpCompetitionsCopy.listPvpCompetitions = null;
			else {
				int listSize                          = listPvpCompetitions.Count;
                listPvpCompetitionsCopy.listPvpCompetitions = new List<PvpCompetitionStat>(listSize);
				for(int i = 0; i < listSize; i++)
                    listPvpCompetitionsCopy.listPvpCompetitions.Add(listPvpCompetitions[i].getCopy());
			}
			return listPvpCompetitionsCopy;
		}

		/// <summary>
		/// Returns the first stat whose pvpCompetitionId matches, or null when the list is null,
		/// empty or has no match.
		/// </summary>
		public PvpCompetitionStat findData(uint competitionId)
		{
			if(listPvpCompetitions != null) {
				int list_size = listPvpCompetitions.Count;
				if(list_size > 0)
				{
					return listPvpCompetitions.Find(
						u => { return competitionId == u.pvpCompetitionId; });
				}
			}
			return null;
		}
	}

	public class PvpCompetitionStat : IDataStruct
	{			
		public uint startPlayerLevel;
		public uint elo;
		public uint points;
		public int battles;
		public int startTime;		
		public int endTime;		
		/// <summary>
		/// Defaults to UInt32.MaxValue, so a fresh stat never matches findData for competition id
		/// 0.
		/// </summary>
		public uint pvpCompetitionId = UInt32.MaxValue;

		public PvpCompetitionStat() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref pvpCompetitionId);
			saver.Add(ref startPlayerLevel);
			saver.Add(ref elo);
			saver.Add(ref points);
			saver.Add(ref battles);
			saver.Add(ref startTime);
			saver.Add(ref endTime);
		}

		/// <summary>
		/// Copies all seven fields, giving an independent instance because every field is a value
		/// type.
		/// </summary>
		public PvpCompetitionStat getCopy()
		{
			return new PvpCompetitionStat()
			{
				pvpCompetitionId    = this.pvpCompetitionId,
				startPlayerLevel = this.startPlayerLevel,
				battles          = this.battles,
				points           = this.points,
				elo              = this.elo,
				startTime        = this.startTime,
				endTime          = this.endTime
			};
		}
	}

	public class PvpCompetitionLadderRecord : IDataStruct
	{
		public string heroName;

		/// <summary>
		/// Replaces every '&lt;' and '&gt;' with '_', so "&lt;b&gt;x" becomes "_b_x"; a null name
		/// yields null.
		/// </summary>
		public string SaferHeroName
		{
			get
			{
				string safeHeroName = null;
				if (heroName != null)
				{
					safeHeroName = heroName.Replace('<', '_');
					safeHeroName = safeHeroName.Replace('>', '_');
				}

				return safeHeroName;
			}
		}

		public UInt32 heroLevel;
		public uint elo;
		public uint points;
		public int battles;

		public UInt64 heroId;

		public Int32 clientId;
		public PvpCompetitionLadderRecord() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref heroName);
			saver.Add(ref heroLevel);
			saver.Add(ref elo);
			saver.Add(ref points);
			saver.Add(ref battles);
			saver.Add(ref heroId);
			saver.Add(ref clientId);
		}
	}

	/// <summary>
	/// Top list for one competition; BsonId marks _id as the MongoDB document key.
	/// </summary>
	public class PvpCompetitionLadder : IDataStruct
	{
		[BsonId]
		public ObjectId _id { get; set; }

		public uint pvpCompetitionId;
		public List<PvpCompetitionLadderRecord> top = new List<PvpCompetitionLadderRecord>();

		public PvpCompetitionLadder()
		{}

		/// <summary>
		/// The top list is written before the competition id, and _id is not part of this
		/// serialization.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref top);
			saver.Add(ref pvpCompetitionId);
		}
	}
	
	public class PveChallengeStatList : IDataStruct
	{
		public List<PveChallengeStat> listPveChallenges = new List<PveChallengeStat>();

		public PveChallengeStatList()
		{
		}

		public void serialize(ISaver saver)
		{
			saver.Add(ref listPveChallenges);
		}
        
		/// <summary>
		/// Follows the same deep-copy rule as the PvP stat list: null stays null, and each element
		/// goes through PveChallengeStat.getCopy.
		/// </summary>
		public PveChallengeStatList getCopy()
		{
			var listPveChallengesCopy = new PveChallengeStatList();
            
			if(listPveChallenges == null)
				listPveChallengesCopy.listPveChallenges = null;
			else {
				int listSize                          = listPveChallenges.Count;
                listPveChallengesCopy.listPveChallenges = new List<PveChallengeStat>(listSize);
				for(int i = 0; i < listSize; i++)
                    listPveChallengesCopy.listPveChallenges.Add(listPveChallenges[i].getCopy());
			}
			return listPveChallengesCopy;
		}

		/// <summary>
		/// Matches on pveChallengeArmyId rather than a challenge id, returning the first hit or
		/// null.
		/// </summary>
		public PveChallengeStat findData(uint armyId)
		{
			if(listPveChallenges != null)
            {
                int list_size = listPveChallenges.Count;
                if (list_size > 0)
                {
                    return listPveChallenges.Find(
                        u => { return armyId == u.pveChallengeArmyId; });
                }
            }
            return null;
        }
    }

    public class PveChallengeStat : IDataStruct
	{		
		public uint pveChallengeArmyId;
		public uint startPlayerLevel;

		public int maxWinWave;
		public int numWinWaves;
		public int lastWinTime;
		public int endTime;
		
		public PveChallengeStat() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref pveChallengeArmyId);
			saver.Add(ref startPlayerLevel);
			saver.Add(ref maxWinWave);
			saver.Add(ref numWinWaves);
			saver.Add(ref lastWinTime);
			saver.Add(ref endTime);
		}

		/// <summary>
		/// Copies all six value fields into a new instance.
		/// </summary>
		public PveChallengeStat getCopy()
		{
			return new PveChallengeStat()
			{
				pveChallengeArmyId   = this.pveChallengeArmyId,
				startPlayerLevel     = this.startPlayerLevel,
				maxWinWave           = this.maxWinWave,
				numWinWaves          = this.numWinWaves,
				lastWinTime          = this.lastWinTime,
				endTime              = this.endTime
			};
		}
	}

	public class PveChallengeLadderRecord : IDataStruct
	{
		public string heroName;

		public string SaferHeroName
		{
			get
			{
				string safeHeroName = null;
				if (heroName != null)
				{
					safeHeroName = heroName.Replace('<', '_');
					safeHeroName = safeHeroName.Replace('>', '_');
				}

				return safeHeroName;
			}
		}

		public UInt32 heroLevel;
		public int maxWavesDefeated;
		public int numWavesDefeated;
		public int time;

		public UInt64 heroId;
		
		public Int32 clientId;
		public PveChallengeLadderRecord() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref heroName);
			saver.Add(ref heroLevel);
			saver.Add(ref maxWavesDefeated);
			saver.Add(ref numWavesDefeated);
			saver.Add(ref time);
			saver.Add(ref heroId);
			saver.Add(ref clientId);
		}

		/// <summary>
		/// Comparison for sorting: higher maxWavesDefeated first, then higher numWavesDefeated,
		/// then lower time. Example: records with waves 5/3 and 5/7 put the 7 first, and on a full
		/// tie the smaller time comes first.
		/// </summary>
		public static int Sort(PveChallengeLadderRecord l1, PveChallengeLadderRecord l2)
		{
			if (l1.maxWavesDefeated != l2.maxWavesDefeated)
			{
				return l2.maxWavesDefeated - l1.maxWavesDefeated;
			}
			if (l1.numWavesDefeated != l2.numWavesDefeated)
			{
				return l2.numWavesDefeated - l1.numWavesDefeated;
			}
			return l1.time - l2.time;
		}
	}

	public class PveChallengeLadder : IDataStruct
	{
		[BsonId]
		public ObjectId _id { get; set; }
		
		public uint pveChallengeId;
		public List<PveChallengeLadderRecord> top = new List<PveChallengeLadderRecord>();
		
		public PveChallengeLadder()
		{}

		/// <summary>
		/// As with the PvP ladder, the top list precedes the id and _id is not serialized.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref top);
			saver.Add(ref pveChallengeId);
		}	
	}

	public class PveChallengeBattleInfo : IDataStruct
	{
		public uint challengeArmyId;
		public uint startWave;

		public PveChallengeBattleInfo() {}

		public void serialize(ISaver saver)
		{
			saver.Add(ref challengeArmyId);
			saver.Add(ref startWave);
		}	
	}
}
