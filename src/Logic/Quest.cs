/*
 * Models quests loaded from a storage tree and tracks their runtime state. CQuest writes its
 * fields, reward container, stage list and counter container into one folder, and Clone copies a
 * quest by writing it to a fresh folder and reading it back. CQuestContainer keys quests by UID,
 * gives each quest its own subfolder and counts visible quests by state. CCounter is a goal value
 * tied to a quest and a stage, with naming helpers that join a category prefix and an id.
 * CQuestCounterContainer owns a quest's counters and updates them by name and stage UID.
 */
#region

using System;
using System.Collections;
// for List<>
using System.Collections.Generic;
using System.Linq;
using Common.Logger;
using Storage;

#endregion

namespace Logic
{
	public class CQuest
	{
		#region class member

		static readonly Logger _log = Logger.get(typeof(CQuest));

		public static readonly DateTime questStartDate = new DateTime(2011, 1, 1);
		static string QS_UID = "uid";
		static string QS_ACTOR_UID = "actor";
		static string QS_DIF = "dif";
		static string QS_FLAGS = "flg";
		static string QS_ENDTIME = "etm";
		static string QS_STATE = "sta";
		static string QS_NAME_LBL = "name";
		static string QS_TASK_LBL = "task";
		static string QS_DESC_LBL = "desc";
		static string QS_DONE_LBL = "done";
		static string QS_STAGELIST = "QSL";
		static string QS_REWARDS = "rewards";
		static string QS_DAILY = "daily";
		static string QS_COUNTERS = "counters";
		/// <summary>
		/// Bit masks applied to Flags; the constructor sets F_VISIBLE and IsVisible checks it,
		/// while IsPrimary checks F_PRIMARY.
		/// </summary>
		public static uint F_VISIBLE = CFlags.sSetBit(0);
		public static uint F_PRIMARY = CFlags.sSetBit(1);

		public bool IsPrimary()
		{
			return Flags.Is(F_PRIMARY);
		}

		public bool IsVisible()
		{
			// A quest counts as visible only while its visible flag is set and it has not been
			// rejected; CQuestContainer counts and lists only such quests.
			return Flags.Is(F_VISIBLE) && (QState != eQuestState.QUEST_REJECTED);
		}

		public bool IsRunning()
		{
			return (QState == eQuestState.QUEST_RUNNING);
		}

		#endregion

		public CFlags Flags { get; private set; }
		public eQuestState QState { get; private set; }

		public void setQuestState(eQuestState newState)
		{
			QState = newState;
		}

		public uint UID { get; private set; }
		public uint ActorUID { get; private set; }
		public uint orderID { get; private set; }
		public uint EndTime { get; private set; }
		public string NameLabel { get; private set; }
		public string TaskLabel { get; private set; }
		public string DescLabel { get; private set; }
		public string DoneLabel { get; private set; }
		public uint Difficulty { get; private set; }
		public CQuestStageList StageList { get; private set; }
		/// <summary>
		/// Stays null unless Deserialize finds a counters folder; Serialize and
		/// initByActiveQuestDescription check it for null before use.
		/// </summary>
		public CQuestCounterContainer counters { get; private set; }
		public CRewardsContainer Rewards { get; private set; }
		public bool isDaily { get; private set; }
		public uint StartPlayerLevel { get; set; }

		public enum DifficultyType
		{
			Invalid = 0,
			Easy,
			Normal,
			Hard
		};

		public CQuest()
		{
			Flags = new CFlags();
			StageList = new CQuestStageList();
			Rewards = new CRewardsContainer();

			// EndTime and ActorUID start at uint.MaxValue, the same fallback Deserialize uses for
			// a missing actor, and the state starts as QUEST_FAILED; counters stays null.
			Flags.Set(F_VISIBLE);
			EndTime = uint.MaxValue;
			QState = eQuestState.QUEST_FAILED;
			ActorUID = uint.MaxValue;
			StartPlayerLevel = 0;
		}

		public CQuest(uint uid) : this()
		{
			UID = uid;
		}

		public CQuest Clone()
		{
			// Copying through a temporary storage folder means the clone shares no containers with
			// this quest; orderID and StartPlayerLevel are not serialized, so they come back as 0
			// in the clone.
			var folder = new CStorageFolder();
			Serialize(folder);
			var quest = new CQuest();
			quest.Deserialize(folder);
			return quest;
		}

		public void Deserialize(CStorageFolder @from)
		{
			UID = @from.GetItemAsUInt(QS_UID);
			// A missing actor item falls back to uint.MaxValue, matching the constructor default.
			ActorUID = @from.GetItemAsUInt(QS_ACTOR_UID, uint.MaxValue);
			Difficulty = @from.GetItemAsUInt(QS_DIF);
			QState = (eQuestState) @from.GetItemAsInt(QS_STATE);
			Flags.Flags = @from.GetItemAsUInt(QS_FLAGS);

			NameLabel = @from.GetItemAsString(QS_NAME_LBL);
			TaskLabel = @from.GetItemAsString(QS_TASK_LBL);
			DescLabel = @from.GetItemAsString(QS_DESC_LBL);
			DoneLabel = @from.GetItemAsString(QS_DONE_LBL);

			EndTime = @from.GetItemAsUInt(QS_ENDTIME);

			// Serialize stores this flag as the int 1 or 0.
			isDaily = @from.GetItemAsBool(QS_DAILY);

			// Rewards is filled in place and is not cleared first here, unlike StageList below.
			CStorageFolder tRew = @from.GetFolder(QS_REWARDS);
			if(tRew != null) {
				Rewards.Deserialize(tRew);
			}

			// The stage list is emptied before reading so stages from an earlier load do not
			// remain; a missing stage folder leaves it empty.
			StageList.Clear();
			CStorageFolder tQSL = @from.GetFolder(QS_STAGELIST);
			if(tQSL != null) {
				StageList.Deserialize(tQSL);
			}
			// When there is no counters folder, the current counters object is kept as it was,
			// whether null or not.
			CStorageFolder tCnt = @from.GetFolder(QS_COUNTERS);
			if(tCnt != null) {
				counters = new CQuestCounterContainer();
				counters.Deserialize(this, tCnt);
			}
		}

		public void Serialize(CStorageFolder to)
		{
			to.AddItem(new CStorageUInt(QS_UID, UID));
			to.AddItem(new CStorageUInt(QS_ACTOR_UID, ActorUID));
			to.AddItem(new CStorageUInt(QS_DIF, Difficulty));
			to.AddItem(new CStorageInt(QS_STATE, (int) QState));
			to.AddItem(new CStorageUInt(QS_FLAGS, Flags.Flags));

			to.AddItem(new CStorageString(QS_NAME_LBL, NameLabel));
			to.AddItem(new CStorageString(QS_TASK_LBL, TaskLabel));
			to.AddItem(new CStorageString(QS_DESC_LBL, DescLabel));
			to.AddItem(new CStorageString(QS_DONE_LBL, DoneLabel));

			to.AddItem(new CStorageUInt(QS_ENDTIME, EndTime));
			to.AddItem(new CStorageInt(QS_DAILY, isDaily ? 1 : 0));

			// Optional sections are written only when non-empty, which is why Deserialize treats
			// their folders as possibly absent; each subfolder is attached to the parent before it
			// is filled.
			if(!Rewards.isEmpty()) {
				var tRew = new CStorageFolder(QS_REWARDS);
				to.AddItem(tRew);
				Rewards.Serialize(tRew);
			}

			if(StageList.Count > 0) {
				var tQSL = new CStorageFolder(QS_STAGELIST);
				to.AddItem(tQSL);
				StageList.Serialize(tQSL);
			}
			if(counters != null && !counters.isEmpty()) {
				var tCnt = new CStorageFolder(QS_COUNTERS);
				to.AddItem(tCnt);
				counters.Serialize(tCnt);
			}
		}

		private void _begin()
		{
			StageList.Reset();
		}

		/// <summary>
		/// Compares quest difficulty with the player level using the session's questLevelDelta;
		/// without a session the result is Invalid.
		/// </summary>
		public DifficultyType getRelativeDifficulty(uint playerLevel)
		{
			LogicSession session = GameCore.getSession();
			if(session == null) {
				return DifficultyType.Invalid;
			}
			// The unsigned subtraction wraps in the default unchecked context, and the cast to int
			// restores the signed gap: Difficulty 5 and level 8 give 4294967293, which becomes -3,
			// so with a delta of 2 the result is Easy, while any gap from -2 to 2 gives Normal.
			int dif = (int)(Difficulty - playerLevel);
			int delta = (int)session.baseCoefficients.questsParams.questLevelDelta;
			if(dif > delta) {
				return DifficultyType.Hard;
			} else if(dif < -delta) {
				return DifficultyType.Easy;
			} else {
				return DifficultyType.Normal;
			}
		}

		/// <summary>
		/// Applies an active-quest snapshot to this quest, which must already hold matching stages
		/// and counters; it logs and returns false when the UID, stage count, a stage uid, the
		/// counter count or a counter key does not match.
		/// </summary>
		internal bool initByActiveQuestDescription(SharedTypes.ActiveQuestDescription desc)
		{
			if(UID != desc.UID) {
				_log.ErrorA("Active quest description {0} not equivalent to quest {1}", desc.UID, UID);
				return false;
			}
			// QState and orderID are assigned before the stage and counter checks, so a false
			// return can come after those fields, and possibly some stage states, have changed.
			_begin();
			QState = (eQuestState)desc.qState;
			orderID = desc.orderID;

			// Stages are matched by uid, so the snapshot must list exactly as many stages as the
			// quest has; a null list fails.
			if(desc.stages == null || desc.stages.Count != StageList.Count) {
				_log.ErrorA("Stages for active quest description {0} not not equivalent to quest {1}", desc.UID, UID);
				return false;
			}

			foreach(var stageDesc in desc.stages) {
				var stage = StageList.GetStageByUID(stageDesc.uid);
				if(stage == null) {
					_log.Error("Unknown stage uid[{0}] for quest[{1}]", stageDesc.uid, UID);
					return false;
				}
				stage.state = (eQuestStageState)stageDesc.state;
			}

			// Both sides must be null, or both present with equal counts; each snapshot counter is
			// then matched by its name and stage UID pair.
			if((counters == null && desc.counters != null) || (counters != null && desc.counters == null) || (counters != null && desc.counters != null && counters.Count != desc.counters.Count)) {
				_log.ErrorA("Counters for active quest description {0} not not equivalent to quest {1}", desc.UID, UID);
				return false;
			}

			// counters is non-null here because the check above rules out a null container paired
			// with a non-null snapshot list.
			if(desc.counters != null) {
				foreach(var counterDesc in desc.counters) {
					if(!counters.setCounterValue(counterDesc.name, counterDesc.stageUID, counterDesc.value)) {
						_log.Error("Unknown counter[{0}, {1}] for quest[{2}]", counterDesc.name, counterDesc.stageUID, UID.ToString());
						return false;
					}
				};
			}

			// Set only after every check has passed.
			StartPlayerLevel = desc.startPlayerLevel;

			return true;
		}
	};

	/// <summary>
	/// Quests are keyed by UID, and enumeration yields the CQuest values in dictionary order.
	/// </summary>
	public class CQuestContainer : IEnumerable
	{
		#region Private data members

		// dictionary with Quests by UID
		private Dictionary<uint, CQuest> /* Dictionary< UID, Quest >*/ m_Quests = new Dictionary<uint, CQuest>();

		#endregion

		#region Serialization

		public const string STR_SER_QUESTS = "quest";

		#endregion

		#region implement IEnumerable

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator) m_Quests.Values.GetEnumerator();
		}

		#endregion

		#region class member

		#endregion

		#region Properties

		public int Count
		{
			get { return m_Quests.Count; }
		}

		#endregion

		#region Public API

		/// <summary>
		/// Clear container
		/// </summary>
		public void Clear()
		{
			m_Quests.Clear();
		}

		// Adds quest. Back compatibility
		public void Add(CQuest quest)
		{
			// Dictionary.Add throws ArgumentException if a quest with the same UID is already
			// present; Set overwrites instead.
			m_Quests.Add(quest.UID, quest);
		}

		/// <summary>
		/// Deserialize quest container from the folder
		/// </summary>
		public void Deserialize(CStorageFolder from)
		{
			// Replaces all contents; only folder children are read, one quest each, and a
			// duplicate UID among them throws as in Add.
			Clear();

			foreach(CStorageItem tItem in @from.Items) {
				if(tItem.Type == eStags.eSTAG_FOLDER) {
					// try to deserialize actor
					CQuest tQuest = new CQuest();
					tQuest.Deserialize(tItem as CStorageFolder);
					m_Quests.Add(tQuest.UID, tQuest);
				} // if
			} // foreach
		}

		public CStorageFolder Serialize()
		{
			// Each quest gets its own unnamed subfolder under a folder named by STR_SER_QUESTS,
			// which is the layout Deserialize reads back.
			CStorageFolder tRes = new CStorageFolder(STR_SER_QUESTS);

			foreach(KeyValuePair<uint, CQuest> kvp in m_Quests) {
				CStorageFolder tQF = new CStorageFolder();
				tRes.AddItem(tQF);

				kvp.Value.Serialize(tQF);
			}

			return tRes;
		}

		/// <summary>
		/// Only visible quests are counted, so rejected quests and quests without the visible flag
		/// never appear in CountSuccess, CountFailed or CountInProgress.
		/// </summary>
		private int _countByState(eQuestState state)
		{
			int res = 0;
			foreach(KeyValuePair<uint, CQuest> kvp in m_Quests) {
				if(!kvp.Value.IsVisible()) {
					continue;
				}
				if(kvp.Value.QState == state) {
					res++;
				}
			}
			return res;
		}

		private List<uint> _getByStage(eQuestState state)
		{
			// Collects UIDs of visible quests in the given state, in dictionary enumeration order.
			List<uint> tRes = new List<uint>(32);
			foreach(KeyValuePair<uint, CQuest> kvp in m_Quests) {
				if(kvp.Value.IsVisible() && kvp.Value.QState == state) {
					tRes.Add(kvp.Value.UID);
				}
			}
			return tRes;
		}

		public int CountSuccess()
		{
			return _countByState(eQuestState.QUEST_SUCCEED);
		}

		public int CountFailed()
		{
			return _countByState(eQuestState.QUEST_FAILED);
		}

		public int CountInProgress()
		{
			return _countByState(eQuestState.QUEST_RUNNING);
		}

		public List<uint> getQuestsInProgress()
		{
			return _getByStage(eQuestState.QUEST_RUNNING);
		}

		// Checks if quest with such UID present in a collection
		public bool Present(uint uid)
		{
			return (Find(uid) != null);
		}

		// Searches for the quest
		public CQuest Find(uint uid)
		{
			CQuest res = null;
			if(!m_Quests.TryGetValue(uid, out res)) {
				return null;
			}
			return res;
		}

		// Searches for the quest
		public CQuest Find(System.Predicate<CQuest> predicate)
		{
			// Returns the first match in dictionary enumeration order, which Dictionary does not
			// define, so with several matches the one returned is unspecified.
			foreach(CQuest item in m_Quests.Values) {
				if(item == null) {
					continue;
				}
				if(predicate(item)) {
					return item;
				}
			}
			return null;
		}

		// Searches for all quest
		public IEnumerable<CQuest> FindAll(System.Predicate<CQuest> predicate)
		{
			// The predicate runs lazily as the result is enumerated, not when FindAll is called.
			if(m_Quests != null) {
				foreach(CQuest quest in m_Quests.Values) {
					if(quest == null) {
						continue;
					}
					if(predicate(quest)) {
						yield return quest;
					}
				}
			}
		}

		// Returns new instance of quest with given UID
		public CQuest GetNewInstance(uint uid)
		{
			CQuest tRes = Find(uid);
			// Returns a clone rather than the stored quest, so changes to the instance do not
			// reach the container; an unknown UID gives null.
			return ((tRes == null) ? tRes : tRes.Clone());
		} // GetNewInstance()

		public bool Delete(uint uid)
		{
			return m_Quests.Remove(uid);
		} // Delete()

		/// <summary>
		/// Set quest by UID. If item already present - overwrite it
		/// </summary>
		public CQuest Set(CQuest quest)
		{
			// Stores a clone, so later changes to the argument do not reach the container; the
			// returned object is the stored one.
			CQuest tRes = quest.Clone();
			m_Quests[tRes.UID] = tRes;
			return tRes;
		}

		#endregion
	}

	/// <summary>
	///  quest counter
	/// </summary>
	public class CCounter
	{
		const string QC_NAME = "n";
		const string QC_DESC = "desc";
		const string QC_CHECK_VALUE = "cv"; // < x;
		const string QC_CHECK_TYPE = "ct"; // подтип, чтобы сравнивать равно, или число
		const string QC_STAGE = "st"; // UID стадии квеста с которой он связан
		const string QC_IS_GLOBAL = "glob";

		public CCounter(CQuest owner)
		{
			quest = owner;
			// stageUID stays -1 until Deserialize reads the stored stage.
			stageUID = -1;
		}

		public enum eCheckType
		{
			CheckEqual = 0, CheckDifference = 1
		}

		public static string getItemPrefixName()
		{
			return "item";
		}

		public static string getStoreUnitPrefixName()
		{
			return "storeUnit";
		}

		public static string getActorPrefixName()
		{
			return "actor";
		}

		public static string getKilledArmyPrefixName()
		{
			return "army";
		}

		public static string getKilledUnitPrefixName()
		{
			return "unit";
		}

		public static string getParamPrefixName()
		{
			return "param";
		}

		static readonly Logger _log = Logger.get(typeof(CCounter));

		public CQuest quest { get; private set; }
		public string name { get; private set; }
		public string description { get; private set; }
		public long checkValue { get; private set; }
		public eCheckType checkType { get; private set; }
		/// <summary>
		/// value is progress and is not serialized; it changes only through setValue, for example
		/// when setCounterValue applies a snapshot.
		/// </summary>
		public long value { get; private set; }
		public int stageUID { get; private set; }
		public bool isGlobal { get; private set; }

		public void Deserialize(CStorageFolder @from)
		{
			name = @from.GetItemAsString(QC_NAME);
			description = @from.GetItemAsString(QC_DESC);
			checkValue = @from.GetItemAsInt64(QC_CHECK_VALUE);
			checkType = (eCheckType)@from.GetItemAsInt(QC_CHECK_TYPE);
			stageUID = @from.GetItemAsInt(QC_STAGE);
			isGlobal = @from.GetItemAsBool(QC_IS_GLOBAL);
		}

		public void Serialize(CStorageFolder to)
		{
			to.AddItem(new CStorageString(QC_NAME, name));
			to.AddItem(new CStorageString(QC_DESC, description));
			to.AddItem(new CStorageInt64(QC_CHECK_VALUE, checkValue));
			to.AddItem(new CStorageInt(QC_CHECK_TYPE, (int)checkType));
			to.AddItem(new CStorageInt(QC_STAGE, stageUID));
			to.AddItem(new CStorageInt(QC_IS_GLOBAL, isGlobal ? 1 : 0));
		}

		public void setValue(long _val)
		{
			value = _val;
		}

		public void setCheckValue(long _val)
		{
			checkValue = _val;
		}

		public bool isCounterComplete()
		{
			// The counter is complete once value reaches checkValue; for getNeedValue, checkValue
			// 10 and value 7 give 3, and any value of 10 or more gives 0.
			return (value >= checkValue);
		}

		public long getNeedValue()
		{
			return isCounterComplete() ? 0 : (checkValue - value);
		}

		/// <summary>
		/// Counter names are a category prefix, an underscore and an id, so getItemCounterName(42)
		/// gives "item_42"; the matching is-helpers test only the prefix.
		/// </summary>
		public static string getKilledActorCounterName(uint actorID)
		{
			return getActorPrefixName() + "_" + actorID.ToString();
		}

		public static bool isActor(string name)
		{
			return name.StartsWith(getActorPrefixName());
		}

		public static string getItemCounterName(uint itemID)
		{
			return getItemPrefixName() + "_" + itemID.ToString();
		}

		public static bool isItem(string name)
		{
			return name.StartsWith(getItemPrefixName());
		}

		public static string getKilledArmyCounterName(ulong armyID)
		{
			return getKilledArmyPrefixName() + "_" + armyID.ToString();
		}

		public static bool isKilledArmy(string name)
		{
			return name.StartsWith(getKilledArmyPrefixName());
		}

		public static string getStoreUnitCounterName(ulong unitID)
		{
			return getStoreUnitPrefixName() + "_" + unitID.ToString();
		}

		public static bool isStoreUnit(string name)
		{
			return name.StartsWith(getStoreUnitPrefixName());
		}

		public static string getKilledUnitCounterName(ulong unitID)
		{
			return getKilledUnitPrefixName() + "_" + unitID.ToString();
		}

		public static bool isKilledUnit(string name)
		{
			return name.StartsWith(getKilledUnitPrefixName());
		}

		public static string getParam(ePlayerParamType type)
		{
			return getParamPrefixName() + "_" + ((int)type).ToString();
		}

		public static bool isParam(string name)
		{
			return name.StartsWith(getParamPrefixName());
		}

		/// <summary>
		/// Parses the text after the last underscore, so "army_17" gives 17; a name without an
		/// underscore gives 0, and a non-numeric tail makes uint.Parse throw FormatException.
		/// </summary>
		public static uint extractCounterID(string name)
		{
			int pos = name.LastIndexOf("_");
			if(pos < 0) {
				return 0;
			}
			string id = name.Substring(pos + 1);
			return uint.Parse(id);
		}

		/// <summary>
		/// Turns a counter name into display text: actors use their name label, armies, units and
		/// items build a text key from the id, and parameters use the player parameter's name; any
		/// other prefix gives an empty string.
		/// </summary>
		public static string getReadableCounterName(string label, bool bFull = false)
		{
			var logic = GameCore.getSession();
			string name = string.Empty;
			if(isActor(label)) {
				uint actorID = extractCounterID(label);
				CActor actor = logic.actorsContainer.getActor(actorID);
				_log.Assert(actor != null, "Actor not found");
				name = Common.TextManager.Singleton.GetText(actor.nameLabel);
			} else if(isKilledArmy(label)) {
				uint armyID = extractCounterID(label);
				// For example "army_17" looks up the text key army_template_17_name.
				string armyLabel = "army_template_" + armyID.ToString() + "_name";
				name = Common.TextManager.Singleton.GetText(armyLabel);
			} else if(isKilledUnit(label) || isStoreUnit(label)) {
				uint unitId = extractCounterID(label);
				string unitLabel = "army_unit_" + unitId.ToString() + "_name";
				name = Common.TextManager.Singleton.GetText(unitLabel);
			} else if(isItem(label)) {
				uint itemID = extractCounterID(label);
				string itemLabel = "item_system_" + itemID.ToString() + "_name";
				name = Common.TextManager.Singleton.GetText(itemLabel);
			} else if(isParam(label)) {
				// Parameters take everything after the first underscore as the id, so "param_3"
				// looks up "3", the integer form that getParam writes.
				int pos = label.IndexOf("_");
				string paramId = label.Substring(pos + 1);
				CPlayerParam param = logic.playerParams.parameter(paramId);
				if(param != null) {
					if(bFull) {
						name = param.getFullQualifiedName();
					} else {
						name = param.getName();
					}
				} else {
					_log.ErrorA("Player parameter {0} not found", label);
				}
			}
			return name;
		}

		/// <summary>
		/// Builds a texture path without extension for a counter name; cols stays 1 except for
		/// actors, where getActorImage sets it, and missing army, unit or item data logs an error
		/// and returns an empty string.
		/// </summary>
		public static string getCounterImageName(string label, out uint cols)
		{
			var logic = GameCore.getSession();
			string name = string.Empty;
			cols = 1;
			if(isActor(label)) {
				uint actorID = extractCounterID(label);
				CActor actor = logic.actorsContainer.getActor(actorID);
				_log.Assert(actor != null, "Actor {0} not found", actorID);
				name = actor.getActorImage(true, out cols);
			} else if(isKilledArmy(label)) {
				uint armyID = extractCounterID(label);
				ArmyTemplate army = logic.armiesContainer.getArmy(armyID);
				if(army == null) {
					_log.ErrorA("Army template {0} not found", armyID);
					return string.Empty;
				}
				string path = "textures/units_avatars/" + army.icon;
				name = path;
			} else if(isKilledUnit(label) || isStoreUnit(label)) {
				uint unitID = extractCounterID(label);
				var unit = DataStructs.ArmyUnit.getDescByCreatureId(unitID);
				if(unit == null) {
					_log.ErrorA("Army description id {0} not found", unitID);
					return string.Empty;
				}
				// Unit icons are returned as stored, skipping the extension removal at the end.
				return ("textures/units_avatars/" + unit.icon);
			} else if(isItem(label)) {
				uint itemID = extractCounterID(label);
				Loot.ItemDesc item = logic.itemsCollection.getItemDefaults(itemID);
				if(item == null) {
					_log.ErrorA("Item description {0} not found", itemID);
					return string.Empty;
				}
				string path = item.icon;
				if(!string.IsNullOrEmpty(path)) {
					// Item icons are cut at the first dot and returned early, so "loot/sword.png"
					// becomes "textures/loot/sword".
					int extPos = path.IndexOf(".");
					if(extPos >= 0) {
						path = path.Substring(0, extPos);
					}
				}
				return ("textures/" + path);
			} else if(isParam(label)) {
				int pos = label.IndexOf("_");
				string paramId = label.Substring(pos + 1);
				CPlayerParam param = logic.playerParams.parameter(paramId);
				if(param != null) {
					name = "textures/interface/common/icons/" + param.getImageName();
				} else {
					_log.ErrorA("Player parameter {0} not found", label);
				}
			}

			// Actor, army and parameter paths reach this point and lose everything from the last
			// dot, so "textures/units_avatars/orc.png" becomes "textures/units_avatars/orc".
			int dotPos = name.LastIndexOf(".");
			if(dotPos >= 0) {
				name = name.Remove(dotPos);
			}
			return name;
		}
	};

	public class CQuestCounterContainer : IEnumerable
	{
		/// <summary>
		/// Null until Deserialize reads a non-empty folder; Count, GetEnumerator, setCounterValue
		/// and getCounter by name use it without a null check, while isEmpty and getCounter by
		/// index handle null.
		/// </summary>
		List<CCounter> _counters = null;

		public bool isEmpty()
		{
			return _counters == null || _counters.Count == 0;
		}

		public int Count
		{
			get { return _counters.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return _counters.GetEnumerator();
		}

		public void Deserialize(CQuest quest, CStorageFolder from)
		{
			// A null or empty folder returns early and leaves any earlier list untouched;
			// otherwise a new list replaces it, and every folder child becomes a counter owned by
			// quest.
			if(from == null || from.Count == 0) {
				return;
			}
			_counters = new List<CCounter>();
			foreach(CStorageItem item in from.Items) {
				if(item.Type != eStags.eSTAG_FOLDER) {
					continue;
				}
				var counterFolder = item as CStorageFolder;
				var counter = new CCounter(quest);
				counter.Deserialize(counterFolder);
				_counters.Add(counter);
			}
		}

		public void Serialize(CStorageFolder to)
		{
			if(to == null || _counters == null || _counters.Count == 0) {
				return;
			}
			foreach(CCounter counter in _counters) {
				var counterFolder = new CStorageFolder();
				to.AddItem(counterFolder);
				counter.Serialize(counterFolder);
			}
		}

		public bool setCounterValue(string nameCounter, int stageUID, long value)
		{
			// Updates the first counter whose name and stage UID both match; false means no such
			// counter exists.
			foreach(CCounter counter in _counters) {
				if(counter.name == nameCounter && counter.stageUID == stageUID) {
					counter.setValue(value);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// get counter by index
		/// </summary>
		public CCounter getCounter(int index)
		{
			if(_counters == null || _counters.Count == 0 || index < 0 || index >= _counters.Count) {
				return null;
			}
			return _counters[index];
		}

		internal CCounter getCounter(string nameCounter, int stageUID)
		{
			foreach(CCounter counter in _counters) {
				if(counter.name == nameCounter && counter.stageUID == stageUID) {
					return counter;
				}
			}
			return null;
		}
	};
}
