/*
 * Holds one creature's battle stats and abilities, built from an ArmyUnit description. Each
 * RpgParams stat has a slot with a raw value and a clamped value. setParam and changeParam update
 * the raw value and recompute the clamped one from static per-param ranges, and the read-only
 * properties return the clamped value. setUnitData must run after construction: it scales pawn
 * stats by the owner's leadership, stores the description, loads the stats, then fetches groups,
 * builds the ordered ability list and picks a counterattack ability. canUseAtLeastOneAbility then
 * checks the parent's stacks for one that a non-defence ability accepts.
 */
using System;
using System.Collections.Generic;
using DataStructs;
using RPG;


namespace Units
{
	public class UnitBase
	{
		static private readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitBase));

		#region Decl
		private string _name = string.Empty;
		private UnitClass _unitClass = UnitClass.MAX_VAL;
		private UnitTir _tier = UnitTir.MAX_VAL;
		private UnitRace _race = UnitRace.MAX_VAL;
		private int _leaderCost = 0;
		private uint _creatureId = 0;
		/// <summary>
		/// Stays null until setUnitData loads the groups.
		/// </summary>
		private System.Collections.Generic.List<string>		_groups			= null;
		#endregion

		#region Prms unit
		#region Decl
		/// <summary>
		/// Each of these reads the clamped value. MaxHealth has a minimum of 1, so the uint cast
		/// never receives a negative number.
		/// </summary>
		private uint			_maxHealth { get { return (uint)getParam(RpgParams.MaxHealth); } }
		private int				_attack { get { return getParam(RpgParams.Attack); } }
		private int				_defence { get { return getParam(RpgParams.Defence); } }
		private int				_criticalChance { get { return getParam(RpgParams.CriticalChance); } }
		private int				_initiative { get { return getParam(RpgParams.Initiative); } }
		private int				_resistPhysic { get { return getParam(RpgParams.PhysicResist); } }
		private int				_resistAlchemic { get { return getParam(RpgParams.AlchmicResist); } }
		private int				_resistMagic { get { return getParam(RpgParams.MagicResist); } }
		private int				_distance { get { return getParam(RpgParams.DistMove); } }
		private int				_missChance { get { return getParam(RpgParams.MissChance); } }
		private int				_damageSize { get { return getParam(RpgParams.DamageSize); } }
		private int				_healSize { get { return getParam(RpgParams.HealSize); } }
		#endregion

		/// <summary>
		/// Adds to the raw value, not the clamped one, then clamps again. Example: Defence raw 70
		/// reads as 50; changeParam(Defence, -30) gives raw 40 and returns 40, whereas adding to
		/// the clamped 50 would have given 20.
		/// </summary>
		public int changeParam(RpgParams param, int value)
		{
			// A value outside 0..MAX_VAL-1, such as one cast from an int, would index past
			// _listParams, so it is logged and answered with 0.
			if(param < 0 || param >= RpgParams.MAX_VAL)
			{
				_log.Error("UnitBase.changeParam(): unknown unit param={0}", param.ToString());
				return 0;
			}
			// Prms is a class, so paramData refers to the stored entry and the writes below update
			// it in place.
			Prms paramData = _listParams[(int)param];
			paramData.realParam += value;
			paramData.actualParam = _correctParam(param, paramData.realParam);
			return paramData.actualParam;
		}
		public int getParam(RpgParams param)
		{
			if(param < 0 || param >= RpgParams.MAX_VAL)
			{
				_log.Error("UnitBase.getParam(): - Unknown unit param = {0}", param.ToString());
				return 0;
			}
			return _listParams[(int)param].actualParam;
		}
		/// <summary>
		/// Replaces the raw value and stores its clamped form. An out-of-range param is only
		/// logged.
		/// </summary>
		public void setParam(RpgParams param, int value)
		{
			if(param < 0 || param >= RpgParams.MAX_VAL)
			{
				_log.Error("UnitBase.setParam(): unknown unit param={0}", param.ToString());
				return;
			}
			Prms paramData = _listParams[(int)param];
			paramData.realParam = value;
			paramData.actualParam = _correctParam(param, paramData.realParam);
		}

		/// <summary>
		/// Returns raw values, not clamped ones. Passing the list to setAllParams restores both
		/// values exactly, including any part that lies outside the range.
		/// </summary>
		public System.Collections.Generic.List<int>	getCopyAllParams()
		{
			System.Collections.Generic.List<int> ret = new System.Collections.Generic.List<int>((int)RpgParams.MAX_VAL);
			for(int jj = 0; jj < (int)RpgParams.MAX_VAL; ++jj)
				ret.Add(_listParams[jj].realParam);
			return ret;
		}
		/// <summary>
		/// Each index jj is read as an RpgParams value. Entries past MAX_VAL fail the range check
		/// in setParam and are logged and skipped, and a shorter list leaves the remaining params
		/// unchanged.
		/// </summary>
		public void	setAllParams(System.Collections.Generic.List<int> prms)
		{
			for(int jj = 0, maxJ = prms.Count; jj < maxJ; ++jj)
				setParam((RpgParams)jj, prms[jj]);
		}
		/// <summary>
		/// Creates one zeroed Prms per RpgParams value. This has to run before any get or set call,
		/// and the constructor makes sure it does.
		/// </summary>
		private void _initParams()
		{
			_listParams = new System.Collections.Generic.List<Prms>((int)RpgParams.MAX_VAL);
			for(int jj = 0; jj < (int)RpgParams.MAX_VAL; ++jj)
			{
				_listParams.Add(new Prms());
			}
		}
		/// <summary>
		/// Clamps into the static [min, max] range; for example, CriticalChance 120 becomes 99 and
		/// -150 becomes -99. For a pawn description DistMove is forced to 0 whatever the input,
		/// which only works once unitDescription is set.
		/// </summary>
		private int _correctParam(RpgParams param, int val)
		{
			int res = System.Math.Min(System.Math.Max(val, _minValueParam[(int)param]), _maxValueParam[(int)param]);
			if(this.unitDescription != null && this.unitDescription.isPawn)
			{
				if(param == RpgParams.DistMove)
				{
					res = 0;
				}
			}
			return res;
		}

		/// <summary>
		/// realParam is the value as set or summed; actualParam is its clamped form, which the
		/// getters return.
		/// </summary>
		private class Prms
		{
			public int actualParam		= 0;
			public int realParam		= 0;
		}
		#region Range
		/// <summary>
		/// Any slot the static constructor does not fill keeps 0 for both min and max, so such a
		/// param would always clamp to 0.
		/// </summary>
		private static readonly int[]	_minValueParam = new int[(int)RpgParams.MAX_VAL];
		private static readonly int[]	_maxValueParam = new int[(int)RpgParams.MAX_VAL];

		/// <summary>
		/// Fills the range tables once for the type. Stats with an upper bound of int.MaxValue are
		/// in effect limited only from below.
		/// </summary>
		static UnitBase()
		{
			_minValueParam[(int)RpgParams.MaxHealth] = 1;
			_maxValueParam[(int)RpgParams.MaxHealth] = int.MaxValue;
			
			_minValueParam[(int)RpgParams.Attack] = 1;
			_maxValueParam[(int)RpgParams.Attack] = int.MaxValue;

			_minValueParam[(int)RpgParams.Defence] = 0;
			_maxValueParam[(int)RpgParams.Defence] = 50;

			_minValueParam[(int)RpgParams.CriticalChance] = -99;
			_maxValueParam[(int)RpgParams.CriticalChance] = 99;

			_minValueParam[(int)RpgParams.Initiative] = 1;
			_maxValueParam[(int)RpgParams.Initiative] = int.MaxValue;

			_minValueParam[(int)RpgParams.PhysicResist] = 1;
			_maxValueParam[(int)RpgParams.PhysicResist] = int.MaxValue;

			_minValueParam[(int)RpgParams.AlchmicResist] = 1;
			_maxValueParam[(int)RpgParams.AlchmicResist] = int.MaxValue;

			_minValueParam[(int)RpgParams.MagicResist] = 1;
			_maxValueParam[(int)RpgParams.MagicResist] = int.MaxValue;

			_minValueParam[(int)RpgParams.DistMove] = 0;
			_maxValueParam[(int)RpgParams.DistMove] = 99;

			_minValueParam[(int)RpgParams.MissChance] = -99;
			_maxValueParam[(int)RpgParams.MissChance] = 99;

			_minValueParam[(int)RpgParams.DamageSize] = -99;
			_maxValueParam[(int)RpgParams.DamageSize] = 99;

			_minValueParam[(int)RpgParams.HealSize] = -99;
			_maxValueParam[(int)RpgParams.HealSize] = 99;

			// SpellPower (1..int.MaxValue) was a param of another version; this RpgParams has none.
		}
		#endregion
		#endregion

		public CooldownsChecker                             cooldownsChecker { get; private set; }
		public CounterAttackChecker                         counterAttackChecker { get; private set; }

		private List<Prms>									_listParams = null;

		public System.Collections.Generic.List<AbilityBase>	abilities { get; private set; }
		public AbilityBase									defaultAbility { get; private set; }
		public DefenceAbility								defenceAbility { get; private set; }

		/// <summary>
		/// All three init calls must finish before setUnitData is called; _initParams creates the
		/// slots that setParam writes into.
		/// </summary>
		public UnitBase(UnitStackBase parent)
		{
			this.parent = parent;
			_initParamsDecl();
			_initHelper();
			_initParams();
		}

		#region Init methods
		private void _initParamsDecl()
		{
			_name			= string.Empty;
			_unitClass		= UnitClass.MAX_VAL;
			_tier			= UnitTir.MAX_VAL;
			_race			= UnitRace.MAX_VAL;
			_leaderCost		= 0;
			_creatureId		= 0;
			unitDescription	= null;
			// The changer is given this unit here, but its init runs only at the end of
			// setUnitData, once the abilities exist.
			abilityChanger	= new Battle1.AbilityChanger(this);
		}

		/// <summary>
		/// Returns false when a pawn's owner is not an ArmyOwnerPawn, when groups are unavailable,
		/// or when abilities fail to load. Anything assigned before the failure point stays
		/// assigned.
		/// </summary>
		public bool			setUnitData(DataStructs.ArmyUnit au, BattleLogic1.ArmyOwnerBase armyOwner)
		{
			int ds = Convert.ToInt32(au.damageSize);
			int hs = Convert.ToInt32(au.healSize);
			int maxHealth = Convert.ToInt32(au.maxHealth);
			if(au.isPawn)
			{
				BattleLogic1.ArmyOwnerPawn owner = armyOwner as BattleLogic1.ArmyOwnerPawn;
				if(owner == null)
				{
					_log.ErrorA("UnitBase.setUnitData(): can't cast ArmyOwnerBase to ArmyOwnerBasePawn");
					return false;
				}

				// The multiplier is coeff times leadership, with a floor of 1, so a pawn never
				// falls below its base values. Coeff 0.2 with leadership 3 gives 0.6, raised to 1;
				// leadership 10 gives 2, which doubles the base. Convert.ToInt32 rounds the float
				// to the nearest integer, with ties going to even.
				ds = Convert.ToInt32(System.Math.Max(au.damageSizeCoeff * owner.leadership, 1.0f) * au.damageSize);
				hs = Convert.ToInt32(System.Math.Max(au.healSizeCoeff * owner.leadership, 1.0f) * au.healSize);
				maxHealth = Convert.ToInt32(System.Math.Max(au.maxHealthCoeff * owner.leadership, 1.0f) * au.maxHealth);

				// Snaps health to a step size. Below 10 it becomes 10; below 100 it rounds up to
				// the next 10 (37 to 40); below 1000 up to the next 50 (420 to 450); from 1000 on
				// it goes to a multiple of 100, where a remainder under 50 is dropped (1234 to
				// 1200) and 50 or more rounds up (1250 to 1300).
				if(maxHealth < 10)
				{
					maxHealth = 10;
				}
				else if(maxHealth < 100)
				{
					if(maxHealth % 10 > 0)
					{
						maxHealth = ((maxHealth / 10) + 1) * 10;
					}
				}
				else if(maxHealth < 1000)
				{
					if(maxHealth % 50 > 0)
					{
						maxHealth = ((maxHealth / 50) + 1) * 50;
					}
				}
				else
				{
					int mod = maxHealth % 100;
					if(mod > 0)
					{
						int upPow = 1;
						if(mod < 50)
						{
							upPow = 0;
						}
						maxHealth = ((maxHealth / 100) + upPow) * 100;
					}
				}
			}
			
			#region Read origin data
			this._name			= au.name;
			this._unitClass		= au.unitClass;
			this._tier			= au.tier;
			this._race			= au.race;
			this._leaderCost	= (int)au.leaderShipCost;
			this._creatureId	= au.uid;

			// Set before the setParam calls so that _correctParam sees isPawn and zeroes DistMove.
			this.unitDescription = au;
			#endregion
			#region Prms unit
			// The resist array is read by index: 0 is physical, 1 is magic and 2 is alchemic.
			setParam(RpgParams.AlchmicResist, (int)au.resist[2]);
			setParam(RpgParams.Attack, (int)au.attack);
			setParam(RpgParams.CriticalChance, (int)au.critChance);
			setParam(RpgParams.DamageSize, ds);
			setParam(RpgParams.Defence, (int)au.defence);
			setParam(RpgParams.DistMove, (int)au.distance);
			setParam(RpgParams.HealSize, hs);
			setParam(RpgParams.Initiative, (int)au.initiative);
			setParam(RpgParams.MagicResist, (int)au.resist[1]);
			setParam(RpgParams.MaxHealth, maxHealth);
			setParam(RpgParams.MissChance, (int)au.missChance);
			setParam(RpgParams.PhysicResist, (int)au.resist[0]);
			#endregion
			#region Get required data

			_groups = _getUnitGroups(_creatureId);
			if(null == _groups)
			{
				_log.Error("Can't get unit groups, creatureId={0}", _creatureId);
				return false;
			}

			if(!_getAbilities())
			{
				_log.Error("Error in 'get unit abilities', creatureId={0}", _creatureId);
				return false;
			}

			// Runs after _getAbilities because it scans the finished abilities list.
			_getCounterAttack();
			#endregion
			abilityChanger.init();
			return true;
		}

		/// <summary>
		/// Returns null when GroupsArmyUnit is not initialised; otherwise it sorts the returned
		/// list in place.
		/// </summary>
		private List<string>	_getUnitGroups(uint id)
		{
			if(!GroupsArmyUnit.isInit)
			{
				_log.Error("GroupsArmyUnit not inited.");
				return null;
			}
			System.Collections.Generic.List<string> g = GroupsArmyUnit.getUnitGroups(id);
			g.Sort();
			return g;
		}
		/// <summary>
		/// The first listed ability becomes defaultAbility, the first Defence-class one after it
		/// becomes defenceAbility, and the rest go into abilities. Unknown ids are logged and
		/// skipped. If index 0 yields no ability, defaultAbility stays null and the check below
		/// fails.
		/// </summary>
		private bool _getAbilities()
		{
			int count_ 	= unitDescription.abilities.Count;
			if(0 == count_)
			{
				_log.Error("Zero count studied abilities, creatureId={0}", _creatureId);
				return false;
			}

			this.abilities						= new List<AbilityBase>(count_);
			bool fined_def						= false;
			for(int jj = 0; jj < count_; ++jj)
			{
				uint tmpAbId					= unitDescription.abilities[jj];
				AbilityBase ab					= UpgradeAbilityManager.getInstanceAbilityFromTemplate(tmpAbId, unitDescription);
				if(null == ab)
				{
					_log.Error("Unknown abilityId={0}, creatureId={1}", tmpAbId, _creatureId);
				}
				else if(0 == jj)
				{
					this.defaultAbility			= ab;
				}
				else if(ab.classAbility == ClassAbility.Defence)
				{
					// Later Defence-class abilities are logged and dropped, and the first one is
					// kept.
					if(fined_def)
					{
						_log.Error("Dublicate defence ability firstDefence={0} secondDefence={1}, creatureId={2}",
							this.defenceAbility.id, tmpAbId, _creatureId);
					}
					else
					{
						this.defenceAbility		= (DefenceAbility)ab;
						fined_def				= true;
					}
				}
				else
				{
					this.abilities.Add(ab);
				}
			}

			if(null == this.defaultAbility)
			{
				_log.Error("Default ability not found, creatureId={0}", _creatureId);
				return false;
			}

			// If no defence ability is listed, the shared default defence template is instantiated
			// for this unit.
			if(!fined_def)
			{
				uint tmpAbId						= AbilityBase.defaultDefenceAbility.id;
				this.defenceAbility					= (DefenceAbility)UpgradeAbilityManager.getInstanceAbilityFromTemplate(tmpAbId, unitDescription);
				if(null == this.defenceAbility)
				{
					_log.Error("Can't get default ability, creatureId={0}", _creatureId);
					return false;
				}
			}

			// Puts active abilities before passive ones. List.Sort is not stable, so the order
			// within each group may change.
			this.abilities.Sort((it1, it2) =>
			{
				int ret = 0;
				if(it1.isActive && !it2.isActive) ret = -1;
				else if(!it1.isActive && it2.isActive) ret = 1;
				return ret;
			});

			// The final layout is defaultAbility at index 0, then the sorted rest, then
			// defenceAbility last. For example, the listed sequence default, passive P, defence D,
			// active A becomes default, A, P, D.
			this.abilities.Insert(0, this.defaultAbility);
			this.abilities.Add(this.defenceAbility);

			#region Checking
			// A pawn with any ability flagged movedAttack, including the default and defence ones,
			// fails the whole load.
			if(unitDescription.isPawn)
			{
				bool foundMovedAbil					= false;
				this.abilities.ForEach(ab =>
				{
					if(ab.movedAttack)
					{
						foundMovedAbil				= true;
					}
				});
				if(foundMovedAbil)
				{
					_log.Error("Units.UnitBase._getAbilities(): found 'moved' ability for pawn, creatureId={0}", creatureId);
					return false;
				}
			}
			#endregion

			return true;
		}
		/// <summary>
		/// Uses only the first CounterAttack-class ability. The as cast yields null if that object
		/// is not a CounterattackAbility.
		/// </summary>
		private void _getCounterAttack()
		{
			for(int jj = 0, maxJ = this.abilities.Count; jj < maxJ; ++jj)
			{
				if(this.abilities[jj].classAbility == ClassAbility.CounterAttack)
				{
					counterAttackChecker.setCounterAttack(this.abilities[jj] as CounterattackAbility);
					break;
				}
			}
		}

		/// <summary>
		/// Abilities missing from the list get int.MaxValue shots, and so do all of them when the
		/// list is null. The abilities list must already be built by setUnitData.
		/// </summary>
		internal void synchroAbilityShotCount(List<BattleClientProtocol.UnitData.AbilityShotCount> list)
		{
			this.abilities.ForEach(ab =>
			{
				int shotCount = int.MaxValue;
				if(null != list)
				{
					BattleClientProtocol.UnitData.AbilityShotCount finded = list.Find(a => a.abilityId == ab.id);
					if(null != finded)
					{
						shotCount = finded.remainShotCount;
					}
				}
				ab.shotCount = shotCount;
			});
		}

		/// <summary>
		/// Leaves abilities null until setUnitData builds it, so lookups made before then have no
		/// list to search.
		/// </summary>
		private void _initHelper()
		{
			cooldownsChecker = new CooldownsChecker(this);
			counterAttackChecker = new CounterAttackChecker();
			this.abilities						= null;
			this.defaultAbility					= null;
			this.defenceAbility					= null;
		}

		/// <summary>
		/// Returns the first ability with that id, or null. defaultAbility and defenceAbility are
		/// also in this list.
		/// </summary>
		public AbilityBase getAbility(uint abilityId)
		{
			return abilities.Find(ab => abilityId == ab.id);
		}

		/// <summary>
		/// Looks through each ability's post abilities in list order and returns the first match
		/// that has an instance. If an ability's first entry with that id has no instance, the
		/// search moves on to the next ability.
		/// </summary>
		public AbilityBase getPostAbility(uint abilityId)
		{
			int maxJ = abilities.Count;
			for(int j = 0; j < maxJ; ++j)
			{
				AbilityBase ma = abilities[j];
				if(null != ma.postAbilities)
				{
					AbilityBase.PostAbility res = ma.postAbilities.Find(pa => abilityId == pa.abilityId);
					if(null != res && null != res.instance)
					{
						return res.instance;
					}
				}
			}
			return null;
		}
		#endregion

		#region Prms general
		public string						name			{ get { return _name; } }
		public UnitClass					unitClass		{ get { return _unitClass; } }
		public UnitTir						tier			{ get { return _tier; } }
		public UnitRace						race			{ get { return _race; } }
		public int							leaderCost		{ get { return _leaderCost; } }
		public uint							maxHealth		{ get { return _maxHealth; } }
		public int							attack			{ get { return _attack; } }
		public int							defence			{ get { return _defence; } }
		public int							criticalChance	{ get { return _criticalChance; } }
		public int							initiative		{ get { return _initiative; } }
		public int							resistPhysic	{ get { return _resistPhysic; } }
		public int							resistAlchemic	{ get { return _resistAlchemic; } }
		public int							resistMagic		{ get { return _resistMagic; } }
		public int							distance		{ get { return _distance; } }
		public int							missChance		{ get { return _missChance; } }
		public int							damageSize		{ get { return _damageSize; } }
		public int							healSize		{ get { return _healSize; } }
		public uint							creatureId		{ get { return _creatureId; } }
		public UnitStackBase				parent			{ get; private set; }
		public DataStructs.ArmyUnit			unitDescription { get; private set; }
		public List<string>					groups			{ get { return _groups; } }
		public Battle1.AbilityChanger abilityChanger   { get; private set; }

		/// <summary>
		/// Skips Defence-class abilities. For each other ability, the parent's stacks are
		/// enumerated, and the callback returns true at the first living stack that
		/// canUseLite_notMoved accepts for this parent; the method then returns true straight away.
		/// </summary>
		public bool canUseAtLeastOneAbility()
		{
			int maxJ = this.abilities.Count;
			for(int j = 0; j < maxJ; ++j)
			{
				AbilityBase ability = this.abilities[j];
				if(ability.classAbility == ClassAbility.Defence)
				{
					continue;
				}

				bool isFound = false;
				parent.bl.stackContainer.enumStacks(u =>
				{
					if(!u.isDead && ability.canUseLite_notMoved(u, this.parent))
					{
						isFound = true;
						return true;
					}
					return false;
				}, null, true);

				if(isFound)
				{
					return true;
				}
			}

			return false;
		}
		#endregion
	}
}
