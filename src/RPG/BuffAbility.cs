/*
 * Buff ability loaded from a 'buff' storage folder: a duration of at least 1 plus parameter
 * entries, each a stat and a delta, stored by position in a four-slot buffEntryes array.
 * getContextParam exposes the duration and, for names like buff_param_2, the magnitude of that
 * slot's delta. _fillParamsForCopy gives each clone its own array of copied entries.
 */
using System;

namespace RPG
{
	public class BuffAbility : AbilityBase 
	{
		static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BuffAbility));

		// Const values;
		private const string FN_BUFF_DURATION = "buff_duration";
		private const string FN_BUFF_PARAM = "buff_param_";

		// Fields
		public uint duration;

		// Properties
		public BuffData[] buffEntryes { get; private set; }

		// Constructors
		public BuffAbility()
			: base()
		{
			// Fixed at four slots; _loadEntry writes entry i to slot i.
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
			if (fieldName.StartsWith(FN_BUFF_PARAM) == true)
			{
				return this._getPamamValue(fieldName, ref result);
			}
			else
			{
				switch (fieldName)
				{
					case FN_BUFF_DURATION:
						result = duration;
						break;
					default:
						return false;
				}
			}
			return true;
		}
        
		/// <summary>
		/// Parses the suffix after buff_param_ as a slot index, so buff_param_2 reads slot 2. A
		/// non-numeric or empty suffix is logged and fails; an index outside the array or an empty
		/// slot fails without logging.
		/// </summary>
		private bool _getPamamValue(string fieldName, ref object result)
		{
			string idxStr = fieldName.Substring(FN_BUFF_PARAM.Length);
			int idxParam = Int32.MaxValue;
			
			try 
			{
				idxParam = Convert.ToInt32(idxStr);
			}
			catch (Exception e) 
			{
				_log.Error("Can't extract buff param index from tag='{0}', abilityId={1}, exeption message: {2}'",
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
			
			// Returns the magnitude as an int, so a delta of -5 is reported as 5.
			result = Math.Abs(Convert.ToInt32(bd.delta));

			return true;
		}

		public override bool loadAbilityData(Storage.CStorageFolder entry)
		{
			Storage.CStorageItem item = entry.GetItem("buff");
			
			if (item == null)
			{
				_log.Error("Can't get item 'buff' from ability id={0}", this.id);
				return false;
			}
			
			Storage.CStorageFolder folder = (Storage.CStorageFolder)item;
			
			// A missing or zero duration is logged and raised to 1.
			this.duration = folder.GetItemAsUInt(STR_BUFF_DURATION, 0);			
			if (this.duration < 1)
			{
				_showIncorrectVal(this.duration, STR_BUFF_DURATION);
				this.duration = 1;
			}
			
			item = folder.GetItem(STR_BUFF_ENTRYES);
			if (item == null)
			{
				_log.Error("Can't get item 'buffEntries' from ability id={0}", this.id);
				return false;
			}
			
			if (this._loadEntryes(item) == false)
			{
				_log.Error("Can't load 'buffEntries' from ability id={0}", this.id);
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Walks the entries folder in order and stops at the first missing or unloadable entry.
		/// Afterwards slot 0 must be filled, so an empty folder fails.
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
			
			// MAX_VAL is treated as an unrecognized parameter name, which fails this entry.
			RpgParams paramID = strToRpgParams(paramName, true);
			if (paramID == RpgParams.MAX_VAL)
			{
				_log.Error("Can't convert '{0}' to RPG.EnumUnitParams", paramName);
				return false;
			}
			
			int bd = folder.GetItemAsInt(STR_ENTRY_DELTA_VALUE, 0);

			// MissChance deltas are stored with the sign flipped, so a data value of 5 becomes -5;
			// other stats keep their sign.
			if (paramID == RpgParams.MissChance)
				bd *= -1;
			
			this.buffEntryes[index] = new BuffData(bd, paramID);
			
			return true;
		}

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            BuffAbility ba = (BuffAbility) ab;

            ba.duration = this.duration;

            // The clone gets a new array, and each non-null entry is replaced by its getCopy()
            // result.
            if (this.buffEntryes == null)
            {
                ba.buffEntryes = null;
            }
            else
            {
                int length = this.buffEntryes.Length;

                ba.buffEntryes = new BuffData[length];

                for (int i = 0; i < length; i++)
                {
                    if (this.buffEntryes[i] == null)
                        ba.buffEntryes[i] = null;
                    else
                        ba.buffEntryes[i] = this.buffEntryes[i].getCopy();
                }
            }
        }
	}
}
