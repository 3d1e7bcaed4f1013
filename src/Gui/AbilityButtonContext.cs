/*
 * Resolves named text parameters for an ability button, answering remaining time and hotkey
 * locally and passing other names, with the ability, to Helper.GetAbilityContextParam.
 */
using System.Collections.Generic;
using RPG;

namespace Gui
{
	public class AbilityButtonContext
	{
		public RPG.AbilityBase ability = null;
		public int remainTime = 0;

		public AbilityButtonContext()
		{

		}

		static Dictionary<string, int> contextParamMap;

		#region event

		public void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			switch (theName) 
			{
				case "ability_remain":
					theValue = ((int)remainTime).ToString();
					theResult = true;
					break;
				case "hotkey_info":
					theValue = string.Empty;
					theResult = true;
					break;
				default:
					break;
			}

			// Helper is skipped if a case above matched or if the caller passed theResult already
			// true.
			if ( !theResult )
			{
				Helper.GetAbilityContextParam (ability, theName, ref theValue, ref theResult);
			}
		}
		
		#endregion

	}
}
