/*
 * Debuff counterpart of the buff loader. It reads a 'debuff' folder into a duration of at least 1
 * and four buffEntryes slots, filled by position. Deltas are stored negated, except MissChance,
 * whose two sign flips keep the data's sign. getContextParam answers debuff_duration and
 * debuff_param_N, the latter with the magnitude of slot N's delta, and clones get their own array
 * of copied entries.
 */
using System;

namespace RPG
{
	public class DebuffAbility : AbilityBase
	{
		static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(DebuffAbility));

		// Const values;
		private const string FN_DEBUFF_DURATION = "debuff_duration";
		private const string FN_DEBUFF_PARAM = "debuff_param_";
        
		// Fields
		public uint duration;

		// Properties
		public BuffData[] buffEntryes { get; private set; }

		// Constructors
		public DebuffAbility()
			: base()
		{
			// Four slots; entry i from the data goes to slot i.
			buffEntryes = new BuffData[4];
		}

		// Methods
		public override bool getContextParam(string fieldName, ref object result)
		{
			if (base.getContextParam(fieldName, ref result) == true)
				return true;
            
			if (string.IsNullOrEmpty(fieldName) == true)
				return false;
            
			// Names with the prefix are routed to the indexed lookup before the fixed-name switch.
			if (fieldName.StartsWith(FN_DEBUFF_PARAM) == true)
			{
				return this._getPamamValue(fieldName, ref result);
			}
			else
			{
				switch (fieldName)
				{
					case FN_DEBUFF_DURATION:
						result = duration;
						break;
					default:
						return false;
				}
			}
			return true;
		}
        
		/// <summary>
		/// debuff_param_1 reads slot 1. A suffix that Convert.ToInt32 cannot parse is logged and
		/// fails; an index outside the array or an empty slot fails without logging.
		/// </summary>
		private bool _getPamamValue(string fieldName, ref object result)
		{
			string idxStr = fieldName.Substring(FN_DEBUFF_PARAM.Length);
			int idxParam = Int32.MaxValue;
			
			try 
			{
				idxParam = Convert.ToInt32(idxStr);
			}
			catch (Exception e) 
			{
				_log.Error("Can't extract debuff param index from tag='{0}', abilityId={1}, exeption message: {2}'",
				           fieldName, this.id, e.Message);
				return false;
			}
			
			if (this.buffEntryes == null || this.buffEntryes.Length == 0 || idxParam >= this.buffEntryes.Length ||
			    idxParam < 0)
			{
				return false;
			}
			
			BuffData bd = this.buffEntryes[idxParam];
			
			if (bd == null)
				return false;
			
			// Reports the magnitude only, so the stored negative sign is dropped: -5 reads as 5.
			result = Math.Abs(Convert.ToInt32(bd.delta));
            
			return true;
		}

		public override bool loadAbilityData(Storage.CStorageFolder entry)
		{
			Storage.CStorageItem item = entry.GetItem("debuff");
			
			if (item == null)
			{
				_log.Error("Can't get item '{0}' from ability id={1}", "debuff", this.id);
				return false;
			}
			
			Storage.CStorageFolder folder = (Storage.CStorageFolder)item;
			this.duration = folder.GetItemAsUInt(STR_DEBUFF_DURATION, 0);
			// A missing or zero duration becomes 1 and is then logged.
			if (this.duration < 1)
			{
				this.duration = 1;
				_showIncorrectVal(this.duration, STR_DEBUFF_DURATION);
			}
			item = folder.GetItem(STR_DEBUFF_ENTRYES);
			if (item == null)
			{
				_log.Error("Can't get item 'debuffEntries' from ability id={0}", this.id);
				return false;
			}
			
			if (this._loadEntryes(item) == false)
			{
				_log.Error("Can't load 'debuffEntries' from ability id={0}", this.id);
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Stops at the first missing or unloadable entry. Slot 0 must end up filled, so an empty
		/// entries folder fails.
		/// </summary>
		private bool _loadEntryes(Storage.CStorageItem item)
		{
			_log.Assert(null != item, "Need comment");
			
			Storage.CStorageFolder folder = (Storage.CStorageFolder)item;
			
			for (int i=0; i<folder.Count; ++i)
			{
				Storage.CStorageItem subItem = folder.GetItem(i);
				if (subItem == null)
				{
					_log.Error("Can't get item 'entry' index {0}", i);
					return false;
				}
				
				if (this._loadEntry(i, subItem) == false)
				{
					_log.Error("Can't load 'entry' index {0}", i);
					return false;
				}
			}
			
			if (this.buffEntryes[0] == null)
			{
				_log.Error("Not found created 'buffEntryes' abilityId={0}", this.id);
				return false;
			}
			return true;
		}

		private bool _loadEntry(int index, Storage.CStorageItem item)
		{
			_log.Assert(null != item, "Need comment");
			
			Storage.CStorageFolder folder = (Storage.CStorageFolder)item;
			
			string paramName = folder.GetItemAsString(STR_ENTRY_PARAM_NAME);
			
			RpgParams paramID = strToRpgParams(paramName, true);
			if (paramID == RpgParams.MAX_VAL)
			{
				_log.Error("Can't convert '{0}' to RPG.EnumUnitParams", paramName);
				return false;
			}
			
			int bd = folder.GetItemAsInt(STR_ENTRY_DELTA_VALUE, 0);
			// Sign handling: a data delta of 5 is stored as -5 for most stats, while MissChance
			// flips twice and is stored as 5.
			if (paramID == RpgParams.MissChance)
				bd *= -1;
			
			this.buffEntryes[index] = new BuffData(-bd, paramID);
			
			return true;
		}

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            DebuffAbility da = (DebuffAbility) ab;

            da.duration = this.duration;

            // The clone gets a new array holding getCopy() of each non-null entry.
            if (this.buffEntryes == null)
            {
                da.buffEntryes = null;
            }
            else
            {
                int length = this.buffEntryes.Length;

                da.buffEntryes = new BuffData[length];

                for (int i = 0; i < length; i++)
                {
                    if (this.buffEntryes[i] == null)
                        da.buffEntryes[i] = null;
                    else
                        da.buffEntryes[i] = this.buffEntryes[i].getCopy();
                }
            }
        }
	}
}
