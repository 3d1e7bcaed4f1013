/*
 * Defines a scheduled PvP competition with its entry conditions and award tables, stored in
 * MongoDB and sent in binary form, together with the code that uses it. PvpCompetition holds the
 * schedule, which Reschedule shifts forward by frequency, and the points rules in
 * PointCalculationTerms. PvpCompetitionsData is a lazily loaded list of competition infos read
 * from resource data. PvpCompetitionHelper checks a hero's level against a competition and turns a
 * battle result into points, optionally scaled by the leadership cost of dead enemy and living own
 * creatures.
 */
using Common.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class PvpCompetition : IDataStruct
    {
        /// <summary>
        /// Grossmeister counts for all three restrictions tested by the IsWithout helpers below;
        /// LeadershipCapped is matched by none of them.
        /// </summary>
        public enum Condition
        {
            Unknown = 0,
            Grossmeister,
            LeadershipCapped,
            NoArmor,
            NoRunes,
            NoRunesNoArmor,
            NoLicenses
        }

        [BsonId]
        public uint _id = uint.MaxValue;

        [BsonElement("startTime")]
        public int startTime = 0;
        
        [BsonElement("endTime")]
        public int endTime = 0;

        /// <summary>
        /// int.MaxValue marks a competition that Reschedule never moves.
        /// </summary>
        [BsonElement("frequency")]
        public int frequency = int.MaxValue;

        [BsonElement("armyId")]
        public uint armyId = 0;

        /// <summary>
        /// Stored as an int and cast to and from Condition, so values outside the enum pass through
        /// unchanged.
        /// </summary>
        private int _competitionType = 0;
        [BsonElement("CompetitionType")]
        public Condition CompetitionType
        {
            get { return (Condition) _competitionType; }
            set { _competitionType = (int) value; }
        }

        /// <summary>
        /// For both level bounds, 0 means no limit in CheckConditionStartCompetition.
        /// </summary>
        [BsonElement("minPlayerLevel")]
        public int minPlayerLevel = 0;

        [BsonElement("maxPlayerLevel")]
        public int maxPlayerLevel = 0;

        [BsonElement("descriptions")]
        public List<ClanPvPChallenge.Subchallenge.Description> descriptions = null;

        [BsonElement("goldAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> goldAward = null;

        [BsonElement("silverAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> silverAward = null;

        [BsonElement("bronzeAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> bronzeAward = null;

        /// <summary>
        /// May stay null; CalculatePoints then falls back to DefaultPointCalculationTerms.
        /// </summary>
        [BsonElement("terms")]
        public PointCalculationTerms terms = null;

        /// <summary>
        /// Same values as a freshly constructed PointCalculationTerms, held as one shared instance.
        /// </summary>
        public static readonly PointCalculationTerms DefaultPointCalculationTerms = new PointCalculationTerms()
        {
            ComplexCalc = false,
            WinPoints = 2,
            EscapePoints = -1,
            LoosePoints = -1,
            DrawPoints = 0,
            LastGoldPlace = 5,
            LastSilverPlace = 30,
            LastBronzePlace = 100
        };

        [BsonIgnoreExtraElements]
        public class PointCalculationTerms : IDataStruct
        {
            [BsonElement("ComplexCalc")]
            public bool ComplexCalc = false;

            [BsonElement("WinPoints")]
            public int WinPoints = 2;

            [BsonElement("LoosePoints")]
            public int LoosePoints = -1;

            [BsonElement("EscapePoints")]
            public int EscapePoints = -1;

            [BsonElement("DrawPoints")]
            public int DrawPoints = 0;

            [BsonElement("LastGoldPlace")]
            public uint LastGoldPlace = 5;

            [BsonElement("LastSilverPlace")]
            public uint LastSilverPlace = 30;

            [BsonElement("LastBronzePlace")]
            public uint LastBronzePlace = 100;

            /// <summary>
            /// Draw points are written before loose and escape points, which differs from the
            /// declaration order; the order of these calls is the binary layout.
            /// </summary>
            public void serialize(ISaver saver)
            {
                saver.Add(ref ComplexCalc);
                saver.Add(ref WinPoints);
                saver.Add(ref DrawPoints);
                saver.Add(ref LoosePoints);
                saver.Add(ref EscapePoints);
                saver.Add(ref LastGoldPlace);
                saver.Add(ref LastSilverPlace);
                saver.Add(ref LastBronzePlace);
            }

            public override string ToString()
            {
                return $"ComplexCalc {ComplexCalc} \n WinPoints {WinPoints} \n DrawPoints {DrawPoints} \n " +
                       $"LoosePoints {LoosePoints} \n EscapePoints {EscapePoints} \n LastGoldPlace {LastGoldPlace} \n" +
                       $"LastSilverPlace {LastSilverPlace} \n LastBronzePlace {LastBronzePlace} \n";
            }
        }

        public PvpCompetition()
        {
        }

        /// <summary>
        /// Moves the window forward by one period and returns true. It returns false when frequency
        /// is int.MaxValue or is not longer than the window. For start 100, end 160 and frequency
        /// 200 the window becomes 300..360; with frequency 60 the call returns false.
        /// </summary>
        public bool Reschedule()
        {
            if (frequency == Int32.MaxValue || frequency <= (endTime - startTime))
                return false;

            startTime += frequency;
            endTime += frequency;
            return true;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref _id);
            saver.Add(ref startTime);
            saver.Add(ref endTime);
            saver.Add(ref frequency);
            saver.Add(ref armyId);
            saver.Add(ref _competitionType);
            saver.Add(ref minPlayerLevel);
            saver.Add(ref maxPlayerLevel);
            saver.Add(ref goldAward);
            saver.Add(ref silverAward);
            saver.Add(ref bronzeAward);
            saver.Add(ref descriptions);
            saver.Add(ref terms);
        }

        public static bool IsWithoutRunes(Condition condition)
        {
            return (condition == Condition.NoRunesNoArmor 
                    || condition == Condition.NoRunes 
                    || condition == Condition.Grossmeister);
        }

        public static bool IsWithoutLicences(Condition condition)
        {
			return (condition == Condition.NoLicenses || condition == Condition.Grossmeister);
        }

        public static bool IsWithoutEquipment(Condition condition)
        {
            return (condition == Condition.NoRunesNoArmor
                    || condition == Condition.NoArmor
                    || condition == Condition.Grossmeister);
        }
    }

	public class PvpCompetitionsData : Storage.IDeserialisable
	{
		public List<Logic.PveChallengeInfo> pvpCompetitions = new List<Logic.PveChallengeInfo>();

		/// <summary>
		/// Created on the first read of Instance.
		/// </summary>
		static PvpCompetitionsData _instance = null;

		/// <summary>
		/// The first access builds the instance and fills it from the "pvp_competitions" resource;
		/// later accesses return the same object. A null resource is logged as an error before
		/// Deserialize is called.
		/// </summary>
		public static PvpCompetitionsData Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PvpCompetitionsData();

					var folder = ResourceLoader.loadData("pvp_competitions");

					if (folder == null)
						_log.ErrorA("Feature pvp competitions data are empty");

					_instance.Deserialize(folder);
				}
				return _instance;
			}
		}

		private PvpCompetitionsData()
		{
		}

		/// <summary>
		/// Returns the first info whose armyId matches, or null when none does.
		/// </summary>
		public Logic.PveChallengeInfo GetPvpCompetitionInfoByArmyId(uint armyId)
		{
			return pvpCompetitions.FirstOrDefault(x => x.armyId == armyId);
		}

		/// <summary>
		/// Reads a storage file into a new folder and appends its competitions. Returns false for a
		/// null path (logged as a warning) or a failed load (logged as fatal).
		/// </summary>
		public bool Load(string fileName)
		{
			Storage.CStorageFolder folder = new Storage.CStorageFolder();
			if (fileName != null)
			{
				if (!Storage.CStorageSerializer.loadFromFile(fileName, folder))
				{
					_log.Fatal("Error loading file - '{0}'", (object)fileName);
					return false;
				}
				Deserialize(folder);
				return true;
			}
			else
			{
				_log.Warn("Pvp competitions Data config path is null.");
				return false;
			}
		}

		static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(PvpCompetitionsData));

		/// <summary>
		/// Empty; nothing is written.
		/// </summary>
		public void Serialize(Storage.CStorageFolder to, params object[] parameters)
		{
		}

		/// <summary>
		/// Each child folder becomes one PveChallengeInfo. Entries are appended, so a second call
		/// keeps the earlier ones.
		/// </summary>
		public void Deserialize(Storage.CStorageFolder prms, params object[] parameters)
		{
			foreach (Storage.CStorageFolder competition in prms.Items)
			{
				var info = new Logic.PveChallengeInfo();
				info.Deserialize(competition);
				pvpCompetitions.Add(info);
			}
		}
	}
}

namespace SharedTypes
{
    public class PvpCompetitionHelper
    {
        public const uint BLITZKRIEG_LEADERSHIP = 2000;

        /// <summary>
        /// Checks run in order. A missing competition, hero, active army or stack list gives
        /// Error_Unknown; after that come a level below minPlayerLevel and a level above
        /// maxPlayerLevel, and a bound of 0 is skipped. For min 10, max 20 and hero level 25, the
        /// result is false with PlayerLevelAboveAllowable.
        /// </summary>
        internal static bool CheckConditionStartCompetition(PvpCompetition comp, HeroDescription hd,
            out TryJoinPvPPoolResult.JoinPoolResult error)
        {
            var result = false;
            error = TryJoinPvPPoolResult.JoinPoolResult.Error_Unknown;

            if (comp == null || hd == null || hd.activeArmyDescription == null ||
                 hd.activeArmyDescription.stacks == null)
            {
            }
            else if (comp.minPlayerLevel > 0 && hd.level < comp.minPlayerLevel)
            {
                error = TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelLessAllowable;
            }
            else if (comp.maxPlayerLevel > 0 && hd.level > comp.maxPlayerLevel)
            {
                error = TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelAboveAllowable;
            }
            else
            {
                error = TryJoinPvPPoolResult.JoinPoolResult.Ok;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Picks base points by the hero's end type: loss, inactive hero and error all use
        /// LoosePoints, and any type not listed uses DrawPoints. With default terms a win gives 2
        /// and an escape gives -1.
        /// </summary>
        public static int CalculatePoints(BattleResult battleResult,
            PvpCompetition.PointCalculationTerms terms = null)
        {
            if (terms == null)
                terms = PvpCompetition.DefaultPointCalculationTerms;

            int points = 0;
            switch (battleResult.heroBattleEndType)
            {
                case BattleEndType.WinHero:
                    points = terms.WinPoints;
                    break;
                case BattleEndType.EscapeHero:
                    points = terms.EscapePoints;
                    break;
                case BattleEndType.LooseHero:
                case BattleEndType.NotActiveHero:
                case BattleEndType.Error:
                    points = terms.LoosePoints;
                    break;
                default:
                    points = terms.DrawPoints;
                    break;
            }

            // The multiplier can be 0 or large, so complex mode can zero out or scale up the base
            // points.
            if (terms.ComplexCalc)
            {
                int complexPoints = CalculateComplexPoints(battleResult);

                points *= complexPoints;
            }

            return points;
        }

        /// <summary>
        /// A null result or army list gives 1. Otherwise the army whose ownerId equals heroId is
        /// the player's, and every other entry, null included, overwrites opponentArmy, so the last
        /// one wins. The opponent's dead and the player's living leadership costs are summed and
        /// truncated to int. With no armies found, both costs are float.Epsilon and the result is
        /// 0.
        /// </summary>
        private static int CalculateComplexPoints(BattleResult br)
        {
            int result = 1;
            if (br == null || br.armiesState == null)
            {
                return result;
            }

            BattleResult.ArmyState playerArmy = null;
            BattleResult.ArmyState opponentArmy = null;

            for (int i = 0; i < br.armiesState.Count; i++)
            {
                var tmp = br.armiesState[i];
                if (tmp != null && tmp.ownerId == br.heroId)
                    playerArmy = tmp;
                else opponentArmy = tmp;
            }

            float opponentPointsModifier = CalcLeadershipCost(opponentArmy, true);
            float playerPointsModifier = CalcLeadershipCost(playerArmy, false);

            result = (int)(opponentPointsModifier + playerPointsModifier);
            return result;
        }

        /// <summary>
        /// Starts from float.Epsilon, so an empty or null army adds almost nothing. Each creature
        /// adds cost times tier multiplier times count, using dead or living count according to the
        /// flag; cost 10, multiplier 1.5 and 4 creatures add 60.
        /// </summary>
        private static float CalcLeadershipCost(BattleResult.ArmyState armyState, bool dead)
        {
            const float modifier = float.Epsilon;
            float result = modifier;

            if (armyState == null || armyState.creatures == null || armyState.creatures.Count == 0)
            {
                return result;
            }

            Logic.BaseCoefficients coeff = BattleLogic1.BattleLogic.getBaseCoefficients();

            foreach (var creatureDesc in armyState.creatures)
            {
                uint cost = StackDescription.getCreatureLeadershipCost(creatureDesc.creatureId);
                float tierCoeff = coeff.getExpTierMult(creatureDesc.tier);
                uint creatureCount = (dead) ? creatureDesc.deadCountForClient : creatureDesc.livingCount;

                result += cost * tierCoeff * creatureCount;
            }

            return result;
        }
    }
}
