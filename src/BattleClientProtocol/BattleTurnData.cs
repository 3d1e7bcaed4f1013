/*
 * Defines the binary messages a battle exchanges: the battle start setup with its unit stacks, a
 * unit's action request, the resolved action answer, and per-step round, timing and cooldown
 * state. Each class's serialize passes its fields by ref to one ISaver in a fixed sequence, and
 * that sequence is the layout both ends must share. Enum fields go through an int temporary that
 * is assigned back after the call. The getCopy methods build new objects field by field, copying
 * nested lists element by element and keeping null lists and null entries as null.
 */
using System.Collections.Generic;
using Protocol;
using Battle1;
using SharedTypes;


namespace BattleClientProtocol
{
	public class StartBattleData : Network.Core.BinSaver.IDataStruct
	{
		public string						arenaName		= string.Empty;
		public string						arenaGridName	= string.Empty;
		/// <summary>
		/// ObjectId fields are serialized through their value member, so only that number goes on
		/// the wire.
		/// </summary>
		public Protocol.ObjectId			objectId		= Protocol.ObjectId.invalidId;
		public Protocol.ObjectId			enemyId			= Protocol.ObjectId.invalidId;
		public bool							isPvP			= false;
		public bool							isRated			= false;
		public bool							isAgressor		= false;
		public System.Collections.Generic.List<StackUnits> stacks = new System.Collections.Generic.List<StackUnits>();
		public string						agressorName	= string.Empty;
		public string						agressorAvatar	= string.Empty;
		public uint							agressorLevel	= 0;
		public string						defenderName	= string.Empty;
		public string						defenderAvatar	= string.Empty;
		public uint							defenderLevel	= 0;
		public int							agressorSex		= 0;
		public int							defenderSex		= 0;
		public bool							showHealthBars	= false;
		public UpgradeUnitDataList			listUpgradeCreatures = new UpgradeUnitDataList();
		public bool							is1stTutorialBattle = false;
		public bool							is2stTutorialBattle = false;
		public System.Collections.Generic.List<DynamicObstacles>		dynamicObstacles = null;

		/// <summary>
		/// Defaults to uint.MaxValue and is serialized last, after dynamicObstacles.
		/// </summary>
		public uint restrictPlayerLvlForMM = uint.MaxValue;

		/// <summary>
		/// Fields go in exactly this sequence. A new field has to take the same slot on both ends,
		/// because moving one shifts every field read after it.
		/// </summary>
		public void serialize(Network.Core.BinSaver.ISaver saver)
		{
			saver.Add(ref this.arenaName);
			saver.Add(ref this.arenaGridName);
			saver.Add(ref this.objectId.value);
			saver.Add(ref this.enemyId.value);
			saver.Add(ref this.isPvP);
			saver.Add(ref this.isRated);
			saver.Add(ref this.isAgressor);
			saver.Add<StackUnits>(ref this.stacks);
			saver.Add(ref this.agressorName);
			saver.Add(ref this.agressorAvatar);
			saver.Add(ref this.agressorLevel);
			saver.Add(ref this.defenderName);
			saver.Add(ref this.defenderAvatar);
			saver.Add(ref this.defenderLevel);
			saver.Add(ref this.agressorSex);
			saver.Add(ref this.defenderSex);
			saver.Add(ref this.showHealthBars);
			saver.Add<UpgradeUnitDataList>(ref this.listUpgradeCreatures);
			saver.Add(ref this.is1stTutorialBattle);
			saver.Add(ref this.is2stTutorialBattle);
			saver.Add<DynamicObstacles>(ref this.dynamicObstacles);

			saver.Add(ref this.restrictPlayerLvlForMM);
		}

		/// <summary>
		/// Copies the plain fields one to one and builds fresh stack and upgrade lists, so changing
		/// the copy's lists leaves this instance untouched.
		/// </summary>
		public StartBattleData getCopy()
		{
			StartBattleData ret			= new StartBattleData();
			ret.agressorAvatar			= this.agressorAvatar;
			ret.agressorLevel			= this.agressorLevel;
			ret.agressorName			= this.agressorName;
			ret.agressorSex				= this.agressorSex;
			ret.arenaName				= this.arenaName;
			ret.arenaGridName			= this.arenaGridName;
			ret.defenderAvatar			= this.defenderAvatar;
			ret.defenderLevel			= this.defenderLevel;
			ret.defenderName			= this.defenderName;
			ret.defenderSex				= this.defenderSex;
			ret.isAgressor				= this.isAgressor;
			ret.isPvP					= this.isPvP;
			ret.isRated					= this.isRated;
			ret.objectId				= this.objectId;
			ret.showHealthBars			= this.showHealthBars;
			// A null stacks list stays null in the copy instead of becoming empty. Null entries
			// are added as null, so the copy has the same Count and the same positions.
			if(null == this.stacks)
			{
				ret.stacks				= null;
			}
			else
			{
				int maxJ				= this.stacks.Count;
				ret.stacks				= new System.Collections.Generic.List<StackUnits>(maxJ);
				for(int j = 0; j < maxJ; ++j)
				{
					StackUnits su		= this.stacks[j];
					if(null == su)
					{
						ret.stacks.Add(null);
					}
					else
					{
						ret.stacks.Add(su.getCopy());
					}
				}
			}
			// Called without a null check, so listUpgradeCreatures must be non-null when copying.
			ret.listUpgradeCreatures	= this.listUpgradeCreatures.getCopy();
			ret.is1stTutorialBattle		= this.is1stTutorialBattle;
			ret.is2stTutorialBattle		= this.is2stTutorialBattle;
			ret.restrictPlayerLvlForMM	= this.restrictPlayerLvlForMM;
			
			return ret;
		}
	}
	
	public class StackUnits : Network.Core.BinSaver.IDataStruct
	{
		public uint				currCountUnits = 0;
		public uint				maxCountUnits = 0;
		public uint				id = 0;
		public int				cellId = -1;
		/// <summary>
		/// The cellId of -1 and the MAX_VAL enum values are the initial values until the stack is
		/// filled in.
		/// </summary>
		public Neighbors		direction = Neighbors.MAX_VAL;

		public uint				creatureId = 0;
		public uint				maxHealth = 0;
		public uint				currHealth = 0;
		public SideType			side = SideType.MAX_VAL;
		public Protocol.ObjectId	controllerId = Protocol.ObjectId.invalidId;
		public Protocol.ObjectId	owner = Protocol.ObjectId.invalidId;
		public string			ownerName = string.Empty;
		/// <summary>
		/// The wire order differs from the declaration order: direction and side come right after
		/// currHealth, and the two ObjectIds and ownerName close the record.
		/// </summary>
		public void serialize(Network.Core.BinSaver.ISaver saver)
		{
			saver.Add(ref this.currCountUnits);
			saver.Add(ref this.maxCountUnits);
			saver.Add(ref this.id);
			saver.Add(ref this.cellId);
			saver.Add(ref this.creatureId);
			saver.Add(ref this.maxHealth);
			saver.Add(ref this.currHealth);
			// Add works on a ref int, so the enum is copied into tmp and then assigned back from
			// it. When the saver fills tmp, that assignment is what moves the value into
			// direction. The same tmp is reused for side below.
			int tmp = (int)this.direction;
			saver.Add(ref tmp);
			this.direction = (Neighbors)tmp;
			tmp = (int)this.side;
			saver.Add(ref tmp);
			this.side = (SideType)tmp;
			saver.Add(ref this.controllerId.value);
			saver.Add(ref this.owner.value);
			saver.Add(ref this.ownerName);
		}

		/// <summary>
		/// Copies every declared field one to one into a new instance.
		/// </summary>
		public StackUnits	getCopy()
		{
			StackUnits ret				= new StackUnits();
			ret.cellId					= this.cellId;
			ret.controllerId			= this.controllerId;
			ret.creatureId				= this.creatureId;
			ret.currCountUnits			= this.currCountUnits;
			ret.currHealth				= this.currHealth;
			ret.direction				= this.direction;
			ret.id						= this.id;
			ret.maxCountUnits			= this.maxCountUnits;
			ret.maxHealth				= this.maxHealth;
			ret.owner					= this.owner;
			ret.ownerName				= this.ownerName;
			ret.side					= this.side;
			return ret;
		}
	}

	public class ActionRequest : Network.Core.BinSaver.IDataStruct
	{
		public uint						unitId = 0;
		public System.Collections.Generic.List<int> path = new System.Collections.Generic.List<int>();
		public int						targetCellId = -1;
		public ActionType				typeAction = ActionType.MAX_VAL;
		public uint						actionParam = 0;
		public float					addParam = 0.0f;
		public void serialize(Network.Core.BinSaver.ISaver saver)
		{
			saver.Add(ref this.unitId);
			saver.Add(ref this.path);
			saver.Add(ref this.targetCellId);
			int tmp = (int)this.typeAction;
			saver.Add(ref tmp);
			this.typeAction = (ActionType)tmp;
			saver.Add(ref this.actionParam);
			saver.Add(ref this.addParam);
		}
		/// <summary>
		/// Restores the same values as the field initializers. path is emptied in place rather than
		/// replaced, so any other reference to that list sees it emptied too.
		/// </summary>
		public void clear()
		{
			this.unitId					= 0;
			this.path.Clear();
			this.targetCellId			= -1;
			this.typeAction				= ActionType.MAX_VAL;
			this.actionParam			= 0;
			this.addParam				= 0.0f;
		}
	}

	public class ActionAnswer : Network.Core.BinSaver.IDataStruct
	{
		public uint						unitId = 0;
		public Neighbors				direction = Neighbors.MAX_VAL;
		public System.Collections.Generic.List<int> path = new System.Collections.Generic.List<int>();
		public int						targetCellId = -1;
		public ActionType				typeAction = ActionType.MAX_VAL;
		public uint						actionParam = 0;
		public float					addParam = 0.0f;
		public System.Collections.Generic.List<Target> mainAbilityTargets = new System.Collections.Generic.List<Target>();
		public System.Collections.Generic.List<SecondAbility> secondAbility = new System.Collections.Generic.List<SecondAbility>();
		public AffectedToStacks			effects = new AffectedToStacks();
		/// <summary>
		/// Stores the raw ulong of ObjectId.invalidId rather than an ObjectId, and is serialized
		/// directly as that number.
		/// </summary>
		public ulong					friendSpellHeroId = ObjectId.invalidId.value;

		/// <summary>
		/// Starts like ActionRequest except that direction sits right after unitId. The two lists,
		/// effects and friendSpellHeroId follow, with friendSpellHeroId last.
		/// </summary>
		public void serialize(Network.Core.BinSaver.ISaver saver)
		{
			saver.Add(ref this.unitId);
			int tmp = (int)this.direction;
			saver.Add(ref tmp);
			this.direction = (Neighbors)tmp;
			saver.Add(ref this.path);
			saver.Add(ref this.targetCellId);
			tmp = (int)this.typeAction;
			saver.Add(ref tmp);
			this.typeAction = (ActionType)tmp;
			saver.Add(ref this.actionParam);
			saver.Add(ref this.addParam);
			saver.Add<Target>(ref this.mainAbilityTargets);
			saver.Add<SecondAbility>(ref this.secondAbility);
			saver.Add<AffectedToStacks>(ref this.effects);
			saver.Add(ref this.friendSpellHeroId);
		}

		/// <summary>
		/// Each path entry ends in a comma, so a path of 3 and 4 prints "3,4,". Each target and
		/// second ability is followed by a newline.
		/// </summary>
		public override string ToString()
		{
			string ret = string.Format("ActionAnswer: stackId={0} direction={1} targetCellId={2} typeAction={3} actionParam={4} addParam={5}\nPath=", this.unitId, this.direction, this.targetCellId, this.typeAction, this.actionParam, this.addParam);
			foreach(int i in this.path)
			{
				ret = ret + i.ToString() + ",";
			}
			ret += "\nMainAbilityTargets: ";
			foreach(Target mt in this.mainAbilityTargets)
			{
				ret = ret + mt.ToString() + "\n";
			}
			ret += "SecondAbilityTargets: ";
			foreach(SecondAbility sa in this.secondAbility)
			{
				ret = ret + sa.ToString() + "\n";
			}
			ret += "\nEffects: ";
			ret += this.effects.ToString();
			return ret;
		}

		/// <summary>
		/// The lists are cleared in place, but effects is replaced with a new AffectedToStacks, so
		/// anyone holding the old one keeps its contents.
		/// </summary>
		public void clear()
		{
			this.unitId				= 0;
			this.direction			= Neighbors.MAX_VAL;
			this.path.Clear();
			this.targetCellId		= -1;
			this.typeAction			= ActionType.MAX_VAL;
			this.actionParam		= 0;
			this.addParam			= 0.0f;
			this.mainAbilityTargets.Clear();
			this.secondAbility.Clear();
			this.effects			= new AffectedToStacks();
		}

		public ActionAnswer getCopy()
		{
			ActionAnswer ret	= new ActionAnswer();
			ret.actionParam		= this.actionParam;
			ret.addParam		= this.addParam;
			ret.direction		= this.direction;
			// effects is copied without a null check, so it must be non-null.
			ret.effects			= this.effects.getCopy();
			if(null == this.mainAbilityTargets)
			{
				ret.mainAbilityTargets	= null;
			}
			else
			{
				int maxJ		= this.mainAbilityTargets.Count;
				ret.mainAbilityTargets	= new System.Collections.Generic.List<Target>(maxJ);
				for(int j = 0; j < maxJ; ++j)
				{
					Target t	= this.mainAbilityTargets[j];
					// Null entries are added as null, keeping indices aligned with the source
					// list.
					if(null != t)
					{
						t		= t.getCopy();
					}
					ret.mainAbilityTargets.Add(t);
				}
			}
			if(null == this.path)
			{
				ret.path		= null;
			}
			else
			{
				// Building a new List<int> from the old one gives an independent list with the
				// same values.
				ret.path		= new System.Collections.Generic.List<int>(this.path);
			}
			if(null == this.secondAbility)
			{
				ret.secondAbility	= null;
			}
			else
			{
				int maxJ		= this.secondAbility.Count;
				ret.secondAbility	= new System.Collections.Generic.List<SecondAbility>(maxJ);
				for(int j = 0; j < maxJ; ++j)
				{
					SecondAbility s	= this.secondAbility[j];
					if(null != s)
					{
						s			= s.getCopy();
					}
					ret.secondAbility.Add(s);
				}
			}
			ret.targetCellId	= this.targetCellId;
			ret.typeAction		= this.typeAction;
			ret.unitId			= this.unitId;
			ret.friendSpellHeroId	= this.friendSpellHeroId;
			return ret;
		}
	}
	public class RoundData : Network.Core.BinSaver.IDataStruct
	{
		public int roundNum = 0;
		public int turnNum = 0;
		public List<uint> queue = new List<uint>();
		/// <summary>
		/// Stores the caller's list itself, not a copy, so later changes to that list show up in
		/// queue.
		/// </summary>
		public void init(int round, int turn, List<uint> list)
		{
			roundNum = round;
			turnNum = turn;
			queue = list;
		}
		public void serialize( Network.Core.BinSaver.ISaver saver )
		{
			saver.Add( ref roundNum );
			saver.Add( ref turnNum );
			saver.Add(ref queue);
		}
		public override string ToString( )
		{
			// With roundNum 2, turnNum 5 and queue 7, 9 this produces "Round-2,Turn-5:queue-> 7,
			// 9,".
			string ret = string.Format("Round-{0},Turn-{1}:queue->", roundNum, turnNum);
			foreach(uint creatureId in queue)
			{
				ret += string.Format(" {0},", creatureId);
			}
			return ret;
		}
	}
	public class StepData : Network.Core.BinSaver.IDataStruct
	{
		public RoundData roundData = new RoundData();
		/// <summary>
		/// float.Epsilon is the smallest positive float, so the default step time is not zero.
		/// </summary>
		public float timeStep = float.Epsilon;
		public float commonStepTime = float.Epsilon;
		public int maxDist = 0;
		public CooldownsData abilityCooldowns = new CooldownsData();
		public bool isFreez = false;
		public bool canPostponementStep = false;
		public bool casterAlreadyMoved = false;
		public CooldownsData hotSpellCooldowns = new CooldownsData();
		public bool currMoverCanUseSpell = false;
		public bool currMoverCanUseFriendSpell = false;
		public int usedFriendSpellCountInBattle = 0;
		public int friendSpellStartCooldown = 0;

		public void serialize(Network.Core.BinSaver.ISaver saver)
		{
			saver.Add<RoundData>(ref roundData);
			saver.Add(ref timeStep);
			saver.Add(ref commonStepTime);
			saver.Add(ref maxDist);
			saver.Add<CooldownsData>(ref abilityCooldowns);
			saver.Add(ref isFreez);
			saver.Add(ref canPostponementStep);
			saver.Add(ref casterAlreadyMoved);

			saver.Add<CooldownsData>(ref hotSpellCooldowns);
			saver.Add(ref currMoverCanUseSpell);
			saver.Add(ref currMoverCanUseFriendSpell);
			saver.Add(ref usedFriendSpellCountInBattle);
			saver.Add(ref friendSpellStartCooldown);
		}

		/// <summary>
		/// Prints only part of the state: commonStepTime and the spell and friend-spell fields are
		/// left out.
		/// </summary>
		public override string ToString( )
		{
			return string.Format("{0}\nTimeStep={1} maxDist={2} isFreeze={3} canPostponementStep={4} casterAlreadyMoved={5} \n{6}\n{7}", roundData.ToString(), timeStep, maxDist, isFreez, canPostponementStep, casterAlreadyMoved, abilityCooldowns.ToString(), hotSpellCooldowns.ToString());
		}

	}
	public class CooldownsData : Network.Core.BinSaver.IDataStruct
	{
		public List<AbilCooldownData> cooldowns;
		/// <summary>
		/// Keeps the given list by reference. For a null list ToString returns just its prefix, but
		/// isCooldown and getData read Count and Find directly and so need a list.
		/// </summary>
		public CooldownsData(List<AbilCooldownData> list)
		{
			this.cooldowns = list;
		}
		public CooldownsData()
		{
			this.cooldowns = new List<AbilCooldownData>();
		}
		public void serialize( Network.Core.BinSaver.ISaver saver )
		{
			saver.Add<AbilCooldownData>(ref this.cooldowns);
		}
		public override string ToString()
		{
			string ret = "Cooldowns:";
			if(null == this.cooldowns)
			{
				return ret;
			}
			foreach(AbilCooldownData abilCoolDown in this.cooldowns)
			{
				ret = ret + " " + abilCoolDown.ToString();
			}
			return ret;
		}
		/// <summary>
		/// An empty list returns false at once. Otherwise any entry with a matching abilId counts
		/// as a cooldown, whatever its remain value.
		/// </summary>
		public bool isCooldown(uint abilId)
		{
			if (this.cooldowns.Count == 0)
			{
				return false;
			}
			return null != getData(abilId);
		}
		/// <summary>
		/// List.Find returns the first matching entry, or null when none matches, since
		/// AbilCooldownData is a class.
		/// </summary>
		public AbilCooldownData getData(uint abilId)
		{
			return this.cooldowns.Find(acd => acd.abilId == abilId);
		}
	}
	public class AbilCooldownData : Copy.ICopy, Network.Core.BinSaver.IDataStruct
	{
		public int remain;
		public int total;
		public uint abilId;
		public bool freez;
		public void serialize(Network.Core.BinSaver.ISaver saver)
		{
			saver.Add(ref this.remain);
			saver.Add(ref this.total);
			saver.Add(ref this.abilId);
			saver.Add(ref this.freez);
		}
		public override string ToString()
		{
			return string.Format("id={0}-time={1}-total{2}-freez{3}", this.abilId, this.remain, this.total, this.freez);
		}
		/// <summary>
		/// Returns ICopy, so callers must cast the result back to AbilCooldownData.
		/// </summary>
		public Copy.ICopy getCopy()
		{
			AbilCooldownData ret	= new AbilCooldownData();
			ret.abilId				= this.abilId;
			ret.freez				= this.freez;
			ret.remain				= this.remain;
			ret.total				= this.total;
			return ret;
		}
	}
}
