/*
 * Maps each CustomFlag to one bit inside an integer value per flag type, and keeps the hero's flag
 * values in a list. The constructor registers the known mappings and init copies the hero's
 * ClientFlag entries once. After that, Is reads single bits and Set or setInternal write them
 * through CFlags. Before init, Is returns false and Set returns null.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using SharedTypes;

namespace Logic
{
	public class CustomSettings
	{
		private Logger _log = Logger.get(typeof(CustomSettings));

		protected List<SharedTypes.ClientFlag> _settings;
		
		protected Dictionary<CustomFlag, CustomFlagDescription> _descrptions = new Dictionary<CustomFlag, CustomFlagDescription>();

		#region Init

		/// <summary>
		/// Client flags use type 0, bits 0 to 2, and statistics flags use type 1, bits 0 to 1; a
		/// new flag needs an unused type and bit pair, or _addFlagDescription logs and drops it.
		/// </summary>
		public CustomSettings()
		{
			//client
			_addFlagDescription(CustomFlag.AutoReinforceDisabled,		0, 0);
			_addFlagDescription(CustomFlag.AdjustLeadershipInBattles,	0, 1);
			_addFlagDescription(CustomFlag.InitiateFacebookAchievmentPosting, 0, 2);
			
			//stats
			_addFlagDescription(CustomFlag.Stat_OpenArmyManagement,		1, 0);
			_addFlagDescription(CustomFlag.Stat_CloseArmyManagement,	1, 1);
		}

		/// <summary>
		/// Rejects, with a log entry, a bit of 32 or more, an enum value already registered, or a
		/// type and bit pair already taken by another flag; only a registration passing all three
		/// checks is added.
		/// </summary>
		protected void _addFlagDescription(CustomFlag enumFlag, int flagType, byte flagBit)
		{
			if (flagBit >= 32)
			{
				_log.ErrorA("flagBit must be less then 32: {0}", enumFlag);
				return;
			}

			CustomFlagDescription flagDescrtption = null;
			
			if (_descrptions.TryGetValue(enumFlag, out flagDescrtption))
			{
				_log.ErrorA("Custom flag description already set: {0}", enumFlag);
			}
			else
			{
				foreach (KeyValuePair<CustomFlag, CustomFlagDescription> pair in _descrptions)
				{
					if (pair.Value.flagType == flagType && pair.Value.flagBit == flagBit)
					{
						_log.ErrorA("Custom flag description already set: {0}, flagType={1}, flagBit={2}",
						            enumFlag, flagType, flagBit);
						return;
					}
				}
				
				_descrptions.Add(enumFlag, new CustomFlagDescription(flagType, flagBit));
			}

		}

		#endregion

		#region Activate

		/// <summary>
		/// Runs only once: a null description or an already filled list makes it return at once.
		/// Each entry is stored as the result of its Clone().
		/// </summary>
		public void init(HeroDescription description)
		{
			if (description == null || _settings != null)
				return;

			_settings = new List<SharedTypes.ClientFlag>();
			foreach (SharedTypes.ClientFlag cgf in description.clientFlags)
			{
				_settings.Add(cgf.Clone());
			}
		}

		#endregion

		protected CustomFlagDescription _getFlagDescription(CustomFlag enumFlag)
		{
			CustomFlagDescription flagDescrtption = null;
			
			if (!_descrptions.TryGetValue(enumFlag, out flagDescrtption))
			{
				_log.ErrorA("Custom flag description not found; {0}", enumFlag);
			}
			
			return flagDescrtption;
		}


		#region Getter

		/// <summary>
		/// Uses the first stored entry whose flagType matches and tests the registered bit through
		/// CFlags; if no entry matches, the result is false. For example, AdjustLeadershipInBattles
		/// checks bit 1 of the type 0 value.
		/// </summary>
		public bool Is(CustomFlag enumFlag)
		{
            if (_settings == null)
                return false;
            
            CustomFlagDescription flagDesc = this._getFlagDescription(enumFlag);
            if (flagDesc == null)
            	return false;

			foreach (SharedTypes.ClientFlag flagData in _settings)
			{
				if (flagData.flagType == flagDesc.flagType)
				{
					CFlags flags = new CFlags();
					flags.Set(flagData.flagValue);
					return flags.Is(CFlags.sSetBit(flagDesc.flagBit));
				}
			}
			return false;
		}

		#endregion

		#region Setter

		/// <summary>
		/// Performs the same update as Set but takes a raw type and bit, skipping the description
		/// lookup; _settings must already exist through init.
		/// </summary>
		public void setInternal(int flagType, byte flagBit, bool isEnable)
		{
			SharedTypes.ClientFlag destData = null;
			
			foreach (SharedTypes.ClientFlag srcData in _settings)
			{
				if (srcData.flagType == flagType)
				{
					destData = srcData;
					break;
				}
			}

			// init if no data were found
			if (destData == null)
			{
				destData = new SharedTypes.ClientFlag();
				destData.flagType = flagType;
				_settings.Add(destData);
			}

			CFlags destFlags = new CFlags();
			destFlags.Set(destData.flagValue);
			destFlags.Init(CFlags.sSetBit(flagBit), isEnable);
			destData.flagValue = destFlags.Flags;
		}

		/// <summary>
		/// Finds or appends the entry for the flag's type, rewrites its value with the bit on or
		/// off, and returns that stored entry itself.
		/// </summary>
		public SharedTypes.ClientFlag Set(CustomFlag enumFlag, bool isEnable)
		{
			if (_settings == null)
                return null;
            
            CustomFlagDescription flagDesc = this._getFlagDescription(enumFlag);
            if (flagDesc == null)
            	return null;
			
			SharedTypes.ClientFlag destData = null;
			
			foreach (SharedTypes.ClientFlag srcData in _settings)
			{
				if (srcData.flagType == flagDesc.flagType)
				{
					destData = srcData;
					break;
				}
			}
			
			// init if no data were found
			if (destData == null)
			{
				destData = new SharedTypes.ClientFlag();
				destData.flagType = flagDesc.flagType;
				_settings.Add(destData);
			}
			
			CFlags destFlags = new CFlags();
			destFlags.Set(destData.flagValue);
			destFlags.Init(CFlags.sSetBit(flagDesc.flagBit), isEnable);
			destData.flagValue = destFlags.Flags;
			
			return destData;
		}
		#endregion
	}

}
