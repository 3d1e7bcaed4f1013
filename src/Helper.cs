/*
 * Static helpers for a game client's UI. They map battle-start error codes to text keys, and they
 * read army level and weight from army or hero descriptions. They sort an enemy-to-player strength
 * ratio into ArmyPower buckets that feed localized labels, and they shorten text to fit a width
 * counted in characters or in rendered pixels. They also fill named context parameters for unit,
 * ability, global-impact and quest texts. Each context-parameter method takes a parameter name
 * plus ref value and ref result, writes the value and sets the result when it handles the name;
 * the two label methods both rely on getArmyRelativePower.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common;
using DataStructs;
using Gui;
using Logic;
using Graphics;
using Loot;
using RPG;
using Battle;
using SharedTypes;
using ZalsaRio;
using BattleStartErrorCodes = ZalsaRio.UnityClient.BattleStartErrorCodes;

public static class Helper
{
	/// <summary>
	/// Ordered strength buckets produced by getArmyRelativePower; member names are also spliced
	/// into text keys by the label methods, so renaming a member changes which keys are looked up.
	/// </summary>
	public enum ArmyPower
	{
		/// <summary>
		/// Returned only when the ratio matches no bucket, which happens when it is NaN (both
		/// powers zero).
		/// </summary>
		Unknown = 0,

		Weakest,
		Weak,
		BitMoreWeak,
		Equal,
		BitMoreStrong,
		Strong,
		Killing,
		Invincible,

		/// <summary>
		/// Follows the last bucket and is never returned by getArmyRelativePower.
		/// </summary>
		MAX
	};
		
	private static readonly Common.Logger.Logger	_log = Common.Logger.Logger.get(typeof(Helper));
	
	/// <summary>
	/// Returns a text key for a battle-start result, or null when the code needs no message.
	/// </summary>
	public static string getStartBattleError(BattleStartErrorCodes errorCode)
	{
		string res = null;
		
		switch(errorCode)
		{
			// Each of these codes, NoError included, maps to "MT_" plus the enum member name, e.g.
			// PlayerIsOffline gives "MT_PlayerIsOffline", so a text entry must exist under that
			// exact name.
			case BattleStartErrorCodes.InternalServerError:
			case BattleStartErrorCodes.PlayerIsOffline:
			case BattleStartErrorCodes.PlayerIsInBattle:
			case BattleStartErrorCodes.PlayerIsWalking:
			case BattleStartErrorCodes.OpponentIsOffline:
			case BattleStartErrorCodes.OpponentIsInBattle:
			case BattleStartErrorCodes.OpponentIsWalking:
			case BattleStartErrorCodes.OpponentCantJoinBattle:
			case BattleStartErrorCodes.OpponentDeclinedBattle:
			case BattleStartErrorCodes.OpponentCanceledHisBattleRequest:
			case BattleStartErrorCodes.CantCreateBattleInstance:
			case BattleStartErrorCodes.CantStartBattleWithMyself:
			case BattleStartErrorCodes.CantStartBattleWithEmptyPlayerArmy:
			case BattleStartErrorCodes.CantStartBattleWithEmptyEnemyArmy:
            case BattleStartErrorCodes.CantFindArmyById:
			case BattleStartErrorCodes.CantInitBattleArenaOnServerSide:
			case BattleStartErrorCodes.BattleInitTimeoutOnServerSide:
			case BattleStartErrorCodes.CantAddBattleOnBattleServer:
			case BattleStartErrorCodes.ClientsTimeoutOnBattleCreation:
			case BattleStartErrorCodes.OneOrMorePlayerHasDisconnected:
			case BattleStartErrorCodes.ArenaNameUndefined:
			case BattleStartErrorCodes.NotEnoughStaminaForPVEBattle:
			case BattleStartErrorCodes.DungeonArmyInfoNotFound:
			case BattleStartErrorCodes.DungeonArmyNotEnoughFriends:
			case BattleStartErrorCodes.ActiveArmyCooldown:
			case BattleStartErrorCodes.NoError:
				res = "MT_" + errorCode.ToString();
				break;

			// These codes deliberately produce null so the caller shows nothing.
			case BattleStartErrorCodes.ImCanceledMyBattleRequest:
			case BattleStartErrorCodes.BattleCanNotBeRestored:
			case BattleStartErrorCodes.InternalBattleInstanceErrorCode:
			case BattleStartErrorCodes.PlayerLeftPvPPool:
			case BattleStartErrorCodes.BattleStartAborted:
				res = null;
				break;
			
			// Any code not listed above still yields a usable key, but is logged so new enum
			// members get noticed.
			default:
				res = "MT_UnknownError";
				_log.Error("Unknown value ({0}) in enum 'BattleStartErrorCodes'", errorCode);
				break;
		}
		
		return res;
	}	
		
	/// <summary>
	/// Null gives level 0; a description without stacks falls back to its stored armyWeight
	/// converted by the static ArmyDescription.getArmyLevel; otherwise the level comes from the
	/// stacks.
	/// </summary>
	public static ulong  getArmyLevel (ArmyDescription desc)
	{	
		if (desc == null) {
				return 0;
				
		}else  if ((desc.stacks == null) || (desc.stacks.Count == 0)) {
				return ArmyDescription.getArmyLevel(desc.armyWeight);
				
		}else   {
				return desc.getArmyLevel();
		}
		
	}
	
	//---------------------------------
	
	public static ulong getArmyWeight(List<StackDescription> stacks)
	{
		if((stacks == null) || (stacks.Count == 0))
		{
			return 0;
		}
		// Null or empty stack lists short-circuit to 0 before the static leadership calculation is
		// reached.
		return ArmyDescription.getArmyMonsterLeadership(stacks);
	}
	
	/// <summary>
	/// Same three-way choice as getArmyLevel: null gives 0, no stacks gives the stored armyWeight,
	/// otherwise the weight is computed from the stacks.
	/// </summary>
	public static ulong getArmyWeight(ArmyDescription desc)
	{
		if (desc == null) {
				return 0;
		} else if ((desc.stacks == null) || (desc.stacks.Count == 0)) {
				return desc.armyWeight;
		} else {
				return desc.getArmyMonsterLeadership();
        }
    }

    /// <summary>
    /// Uses the hero's stored activeArmyWeight unless an active army with at least one stack is
    /// present, in which case the weight is computed through the ArmyDescription overload.
    /// </summary>
    public static ulong getArmyWeight(Protocol.SimpleHeroDescription desc)
    {
        if (desc == null)
        {
            return 0;
        }

        if (desc.activeArmyDescription == null || desc.activeArmyDescription.stacks == null || desc.activeArmyDescription.stacks.Count == 0)
        {
            return (uint)desc.activeArmyWeight;
        }
        else
        {
            return getArmyWeight(desc.activeArmyDescription);
        }
    }


    /// <summary>
    /// Divides enemy power by player power as floats and picks the bucket whose half-open range
    /// holds the ratio, e.g. 130 vs 100 gives 1.3, which lands in Strong, while 129 vs 100 gives
    /// 1.29 and BitMoreStrong.
    /// </summary>
    public static ArmyPower getArmyRelativePower (ulong enemyPower, ulong playerPower)
	{
        ArmyPower power = ArmyPower.Unknown;

        // A zero playerPower makes the ratio positive infinity (Invincible) for any nonzero enemy,
        // and NaN for a zero enemy, which fails every comparison and leaves Unknown.
        float ratio = (float)enemyPower / (float)playerPower;
        if (ratio < 0.6f)
        {
            power = ArmyPower.Weakest;
        }
        else if (ratio >= 0.6f && ratio < 0.8f)
        {
            power = ArmyPower.Weak;
        }
        else if (ratio >= 0.8f && ratio < 0.95f)
        {
            power = ArmyPower.BitMoreWeak;
        }
        else if (ratio >= 0.95f && ratio < 1.05f)
        {
            power = ArmyPower.Equal;
        }
        else if (ratio >= 1.05f && ratio < 1.3f)
        {
            power = ArmyPower.BitMoreStrong;
        }
        else if (ratio >= 1.3f && ratio < 1.5f)
        {
            power = ArmyPower.Strong;
        }
        else if (ratio >= 1.5f && ratio < 1.8f)
        {
            power = ArmyPower.Killing;
        }
        else if (ratio >= 1.8f)
        {
            power = ArmyPower.Invincible;
        }
        
        return power;
    }
	
	/// <summary>
	/// Formats the "AIF_PowerText" key with a colour key and a text key named after the bucket,
	/// e.g. Weak gives "AIF_LevelColor_Weak" and "AIF_LevelText_Weak".
	/// </summary>
	public static string getArmyWeightTextLabel (ulong enemyArmyWeight, ulong playerArmyWeight)
	{
        ArmyPower   rel     = getArmyRelativePower(enemyArmyWeight, playerArmyWeight);
        string      result  = TextManager.Singleton.ParseAndFormat("AIF_PowerText",
                                                                   "AIF_LevelColor_" + rel.ToString(),
                                                                   "AIF_LevelText_" + rel.ToString()
                                                                  );
        
        return result;
    }
	
	/// <summary>
	/// Same bucket colour as getArmyWeightTextLabel, but the shown value is the supplied player
	/// army level instead of a bucket text.
	/// </summary>
	public static string getArmyWeightLevelLabel (ulong enemyArmyWeight, ulong playerArmyWeight, ulong playerArmyLevel)
    {
        ArmyPower   rel     = getArmyRelativePower(enemyArmyWeight, playerArmyWeight);
        string      result  = TextManager.Singleton.ParseAndFormat("AIF_PowerLevel",
                                                                   "AIF_LevelColor_" + rel.ToString(),
                                                                   playerArmyLevel
                                                                  );

        return result;
    }

	/// <summary>
	/// Shortens text to at most length characters. In ellipsis mode it trims characters and appends
	/// "..."; in word mode it drops trailing words, keeping at least obligatoryWords (values of
	/// zero or below count as 1), and falls back to ellipsis mode when that is still too long.
	/// </summary>
	public static string getEllipsisWidgetText(int length, string text, bool forceEllipsis, int obligatoryWords)
	{
		if(obligatoryWords<=0) obligatoryWords=1;
		int size = text.Length;
        // Text that already fits is returned unchanged, so no ellipsis is ever added to short
        // text.
        if(size <= length) return text;

		if (forceEllipsis)
		{
			int len = text.Length;
			string sub = string.Empty;
			for(int i = 0; i <= len - 3; ++i)
			{
				// Each pass drops one more trailing character and appends "...", so the result
				// grows back by three; for a 10-character text and length 8 the first try keeps 7
				// characters plus "..." (10), the next keeps 6 plus "..." (9), then 5 plus "..."
				// (8) fits. The last try is "..." alone; if length is below 3 nothing fits and the
				// result is empty.
				sub = text.Substring(0, len - 3 - i);
				sub += "...";
				size = sub.Length;
				if(size <= length)
				{
					return sub;
				}
			}
		}
		else
		{
		    // Splitting on single spaces means consecutive spaces yield empty words, which are
		    // kept and rejoined with single spaces.
		    string [] wordList = text.Split(' ');
		    if(wordList == null || wordList.Length==0) return string.Empty;
			
			string newText = string.Empty;
			// Each pass removes only the last word and rechecks, e.g. "alpha beta gamma" with
			// length 10 and one obligatory word tries "alpha beta" (10 characters) and returns it.
			while(wordList.Length > obligatoryWords)
			{
				newText = string.Empty;
				for(int i=0; i<wordList.Length-1; i++)
				{
					if(i!=0) newText += " ";
					newText += wordList[i];
				}
				size = newText.Length;
				if(size <= length) return newText;

				wordList = newText.Split(' ');
			}
		    
			// No shortened word list fit, so only the first obligatoryWords words are kept and
			// then trimmed with "..." by the recursive call.
			newText = string.Empty;
            for (int i = 0; i < wordList.Length && i < obligatoryWords; i++)
            {
				if(i!=0) newText += " ";
                newText += wordList[i];
            }
			return getEllipsisWidgetText(length, newText, true, obligatoryWords);
		}
        return string.Empty;
	}
	
	/// <summary>
	/// Adapter for a widget: the available width is widget.Width minus offset, and the widget's own
	/// font, line spacing and wrapping are used for measuring; a null widget or empty text gives an
	/// empty string.
	/// </summary>
	public static string getEllipsisWidgetText(Gui.RichTextWidget widget, string text, bool forceEllipsis, int obligatoryWords, int offset)
	{
        if(widget == null || string.IsNullOrEmpty(text)) return string.Empty;
		
		return getEllipsisWidgetText(widget.Width - offset, text, widget.Font, widget.LineSpacing, widget.WordWrap, forceEllipsis, obligatoryWords);
	}

	/// <summary>
	/// Pixel version of the shortening: every candidate is measured with
	/// Graphics.Sequencer.GetTextSize and compared with width, using the same word-then-ellipsis
	/// strategy as the character overload.
	/// </summary>
	public static string getEllipsisWidgetText(int width, string text, Graphics.Font font, int lineSpacing, bool wordWrap, bool forceEllipsis, int obligatoryWords)
	{
        if (obligatoryWords <= 0) obligatoryWords = 1;
        int size = Graphics.Sequencer.GetTextSize(text, font, lineSpacing, 100000, wordWrap).Width;
        if (size <= width) return text;

        if (!forceEllipsis)
        {
            string[] wordList = text.Split(' ');
            if (wordList == null || wordList.Length == 0) return string.Empty;

            string newText = string.Empty;
            // Tries the first i words for i from the full count down to obligatoryWords; the first
            // try repeats the full text that was already measured.
            for (int i = wordList.Length; i >= obligatoryWords; i--)
            {
                newText = wordList[0];
                for (int j = 1; j < i; ++j)
                {
                    newText += " " + wordList[j];
                }
                size = Graphics.Sequencer.GetTextSize(newText, font, lineSpacing, 100000, wordWrap).Width;
                if (size <= width) return newText;
            }

            // After the loop newText holds the first obligatoryWords words, the last candidate
            // tried, and that prefix is what gets the ellipsis. If obligatoryWords exceeds the
            // word count the loop never runs, newText stays empty and the result is empty.
            forceEllipsis = true;
            text = newText;
        }

        int len = text.Length;
        string sub = string.Empty;
        for (int i = 0; i <= len - 3; ++i)
        {
            // Same trimming as the character-count overload, but each candidate is measured in
            // pixels with the widget font; when not even the rendered "..." fits, the result is
            // empty.
            sub = text.Substring(0, len - 3 - i);
            sub += "...";
            size = Graphics.Sequencer.GetTextSize(sub, font, lineSpacing, 100000, wordWrap).Width;
            if (size <= width)
            {
                return sub;
            }
        }
        return string.Empty;
    }

	/// <summary>
	/// Like the character overload, but writes each candidate straight into widget.Text and
	/// measures with the widget itself, so the widget is left holding whichever candidate was tried
	/// last.
	/// </summary>
	public static void setEllipsisWidgetText(Gui.RichTextWidget widget, string text, bool forceEllipsis, int obligatoryWords)
	{
		if(widget==null) return;
        if(obligatoryWords<=0) obligatoryWords=1;

		// The full text is assigned first so the widget's own measurement reflects it; when it
		// fits, nothing else changes.
		widget.Text = text;
        int width = widget.Width;
        int size = widget.GetTextSize().Width;
		if(size <= width) return;

		if (forceEllipsis)
		{
			int len = text.Length;
			string sub = string.Empty;
			// If no candidate fits, the widget ends up showing "..." alone; text shorter than
			// three characters skips the loop and keeps the full text.
			for(int i = 0; i <= len - 3; ++i)
			{
				sub = text.Substring(0, len - 3 - i);
				sub += "...";
				widget.Text = sub;
                size = widget.GetTextSize().Width;
                if(size <= width)
				{
					return;
				}
			}
		}
		else
		{
		    string [] wordList = text.Split(' ');
			if(wordList == null || wordList.Length==0) return;
			
			string newText = string.Empty;
			while(wordList.Length > obligatoryWords)
			{
				newText = string.Empty;
				for(int i=0; i<wordList.Length-1; i++)
				{
					if(i!=0) newText += " ";
					newText += wordList[i];
				}
				widget.Text = newText;
                size = widget.GetTextSize().Width;
                if(size <= width) return;

				wordList = newText.Split(' ');
			}
		    
			newText = string.Empty;
            for (int i = 0; i < wordList.Length && i < obligatoryWords; i++)
            {
				if(i!=0) newText += " ";
                newText += wordList[i];
            }			
			// Recursion reassigns the widget text, so the word-trimmed prefix is only an
			// intermediate state.
			setEllipsisWidgetText(widget, newText, true, obligatoryWords);
		}
	}

    /// <summary>
    /// Resolves a unit tooltip parameter by name. Numeric stats have three modes: with
    /// showUpgradeDelta the current description is compared with the base description found by
    /// creature id; without a stack the plain value is shown; with a battle stack the description
    /// value is compared with the live stack value and coloured. Unknown names set theResult to
    /// false and leave theValue unchanged.
    /// </summary>
    public static void GetUnitContextParam(DataStructs.ArmyUnit unitDesc, string theName, ref string theValue, ref bool theResult, bool showUpgradeDelta, Battle.UnitStack unitStack, bool includeResist)
    {
        // The base description is looked up for every name, even those that never use it, such as
        // unit_name and unit_desc.
        DataStructs.ArmyUnit baseUnitDesc = DataStructs.ArmyUnit.getDescByCreatureId(unitDesc.uid);
        switch (theName)
        {
            case "unit_name":
                theValue = Common.TextManager.Singleton.ParseAndFormat(unitDesc.name);
                break;
            case "unit_desc":
                // The description key is built from the unit id, e.g. uid 12 gives
                // "army_unit_12_desc".
                theValue = Common.TextManager.Singleton.ParseAndFormat("army_unit_" + unitDesc.uid.ToString() + "_desc");
                break;
            case "unit_leadership":
                if (showUpgradeDelta)
                {
                    theValue = _formatUnitParamForFullUnitForm(baseUnitDesc.leaderShipCost, unitDesc.leaderShipCost);
                }
                else if (unitStack == null)
                {
                    theValue = unitDesc.leaderShipCost.ToString();
                }
                else
                {
                    theValue = _formatUnitParam(unitDesc.leaderShipCost, unitStack.unitStackBase.unitBase.leaderCost);
                }
                break;
            case "unit_health":
                if (showUpgradeDelta)
                {
                    theValue = _formatUnitParamForFullUnitForm(baseUnitDesc.maxHealth, unitDesc.maxHealth);
                }
                else if (unitStack == null)
                {
                    theValue = unitDesc.maxHealth.ToString();
                }
                else
                {
                    // With a stack, health is shown as the stack's current health followed by the
                    // description's maximum in parentheses.
                    theValue = _formatUnitHealth(unitDesc.maxHealth, unitStack);
                }
                break;
            case "unit_attack":
                if (showUpgradeDelta)
                {
                    theValue = _formatUnitParamForFullUnitForm(baseUnitDesc.attack, unitDesc.attack);
                }
                else if (unitStack == null)
                {
                    theValue = unitDesc.attack.ToString();
                }
                else
                {
                    theValue = _formatUnitParam(unitDesc.attack, unitStack.unitStackBase.unitBase.attack);
                }
                break;
            case "unit_defence":
                if (showUpgradeDelta)
                {
                    theValue = _formatUnitParamForFullUnitForm(baseUnitDesc.defence, unitDesc.defence);
                }
                else if (unitStack == null)
                {
                    theValue = unitDesc.defence.ToString();
                }
                else
                {
                    theValue = _formatUnitParam(unitDesc.defence, unitStack.unitStackBase.unitBase.defence);
                }
                break;
            case "unit_initiative":
                if (showUpgradeDelta)
                {
                    theValue = _formatUnitParamForFullUnitForm(baseUnitDesc.initiative, unitDesc.initiative);
                }
                else if (unitStack == null)
                {
                    theValue = unitDesc.initiative.ToString();
                }
                else
                {
                    theValue = _formatUnitParam(unitDesc.initiative, unitStack.unitStackBase.unitBase.initiative);
                }
                break;
            case "unit_speed":
                if (showUpgradeDelta)
                {
                    theValue = _formatUnitParamForFullUnitForm((uint)baseUnitDesc.distance, (uint)unitDesc.distance);
                }
                else if (unitStack == null)
                {
                    theValue = unitDesc.distance.ToString();
                }
                else
                {
                    theValue = _formatUnitParam((uint)unitDesc.distance, unitStack.unitStackBase.unitBase.distance);
                }
                break;
            case "unit_critical":
                if (showUpgradeDelta)
                {
                    theValue = _formatUnitParamForFullUnitForm(baseUnitDesc.critChance, unitDesc.critChance) + "%";
                }
                else if (unitStack == null)
                {
                    theValue = unitDesc.critChance.ToString() + "%";
                }
                else
                {
                    theValue = _formatUnitParam(unitDesc.critChance, unitStack.unitStackBase.unitBase.criticalChance) + "%";
                }
                break;
            case "unit_res_physical":
                // Resist comparison with the base description needs includeResist as well;
                // otherwise the other branch runs even when showUpgradeDelta is set.
                if (showUpgradeDelta && includeResist)
                {
                    UInt32 currCount = unitDesc.resist[(int)ResistType.PHYSICAL_DAMAGE];
                    UInt32 baseCount = baseUnitDesc.resist[(int)ResistType.PHYSICAL_DAMAGE];
                    theValue = _formatUnitParamForFullUnitForm(baseCount, currCount) + "%";
                }
                else
                {
                    UInt32 currCount = unitDesc.resist[(int)ResistType.PHYSICAL_DAMAGE]; 
                    // Without a stack the description value is passed as both sides, so the delta
                    // is zero and the result is the plain number, or grey zero when the resist is
                    // 0.
                    int unit_stack = (unitStack == null) ? System.Convert.ToInt32(currCount) : unitStack.unitStackBase.unitBase.resistPhysic;
                    theValue = _formatUnitParam(currCount, unit_stack) + "%";
                }
                break;
            case "unit_res_magical":
                if (showUpgradeDelta && includeResist)
                {
                    UInt32 currCount = unitDesc.resist[(int)ResistType.MAGICAL_DAMAGE];
                    UInt32 baseCount = baseUnitDesc.resist[(int)ResistType.MAGICAL_DAMAGE];
                    theValue = _formatUnitParamForFullUnitForm(baseCount, currCount) + "%";
                }
                else
                {
                    UInt32 currCount = unitDesc.resist[(int)ResistType.MAGICAL_DAMAGE];
                    int unit_stack = (unitStack == null) ? System.Convert.ToInt32(currCount) : unitStack.unitStackBase.unitBase.resistMagic;
                    theValue = _formatUnitParam(currCount, unit_stack) + "%";
                }
                break;
            case "unit_res_alchemical":
                if (showUpgradeDelta && includeResist)
                {
                    UInt32 currCount = unitDesc.resist[(int)ResistType.ALCHEMICAL_DAMAGE];
                    UInt32 baseCount = baseUnitDesc.resist[(int)ResistType.ALCHEMICAL_DAMAGE];
                    theValue = _formatUnitParamForFullUnitForm(baseCount, currCount) + "%";
                }
                else
                {
                    UInt32 currCount = unitDesc.resist[(int)ResistType.ALCHEMICAL_DAMAGE];
                    int unit_stack = (unitStack == null) ? System.Convert.ToInt32(currCount) : unitStack.unitStackBase.unitBase.resistAlchemic;
                    theValue = _formatUnitParam(currCount, unit_stack) + "%";
                }
                break;
            default:
                theResult = false;
                return;
        }
        theResult = true;
    }

    /// <summary>
    /// Acts only while theResult is false on entry: it handles "scroll_upgrade_level" itself and
    /// passes any other name to CtxParamHelper, so callers must start with theResult false to get a
    /// value.
    /// </summary>
    public static void GetAbilityContextParam(RPG.AbilityBase ability, string theName, ref string theValue, ref bool theResult)
    {
        if(!theResult)
        {
            switch (theName)
            {
                case "scroll_upgrade_level":
                    // A positive upgrade level picks the upgrade-info key, a level of 0 or below
                    // picks the no-upgrades key; the level is passed as the format argument in
                    // both cases.
                    theValue = Common.TextManager.Singleton.ParseAndFormat((ability.currentUpgradeLevel > 0) ? "SpellbookScrollUpgradeInfoTooltip" : "SpellbookScrollNoUpgradesTooltip",
                        ability.currentUpgradeLevel);
                    theResult = true;
                    break;
            }
        }

        if(!theResult)
        {
            theResult = CtxParamHelper.GetAbilityContextParam(ability, theName, ref theValue);
        }
    }

    /// <summary>
    /// Handles three impact parameters; if the name is unhandled or the needed object is null,
    /// neither theValue nor theResult is touched.
    /// </summary>
    public static void GetGlobalImpactContextParam(SharedTypes.GlobalImpacts.GlobalImpactDescription impactDesc, Shared.GlobalImpacts.GlobalImpactBase impactBase, ItemDesc impactItem, string theName, ref string theValue, ref bool theResult)
    {
        switch (theName)
        {
            case "impact_name":
                if (impactItem != null)
                {
                    theValue = Common.TextManager.Singleton.GetText(impactItem.name);
                    theResult = true;
                }
                break;
            case "impact_desc2":
                if (impactItem != null)
                {
                    theValue = Common.TextManager.Singleton.GetText(impactItem.textDescription2);
                    theResult = true;
                }
                break;
            case "impact_time_left":
                if (impactDesc != null)
                {
                    // The span is used only to choose between the hours-minutes and days-hours
                    // keys. Adding 59 seconds moves the switch, e.g. 86341 seconds left becomes
                    // 86400, a full day, so the days-hours key is used.
                    TimeSpan t = TimeSpan.FromSeconds(impactDesc.expDateTime - ZENRAVIA.Server.Times.TimeManager.getUnixTime() + 59);
                    // The displayed numbers come from the context built on impactDesc, not from t;
                    // the result is then wrapped in the "ImpactTimeLeft" text.
                    theValue = Common.TextManager.Singleton.ParseAndFormat(t.Days < 1 ? "ImpactHoursMinutes" : "ImpactDaysHours", new Common.LicenseContext(impactDesc));
                    theValue = Common.TextManager.Singleton.ParseAndFormat("ImpactTimeLeft", theValue);
                    theResult = true;
                }
                break;
        }
    }

    /// <summary>
    /// Only damage abilities can show a penalty range; e.g. maxWithoutPenalty 4 and maxRange 6 give
    /// "4+", otherwise maxRange is printed.
    /// </summary>
    private static string _getRangeInfo(AbilityBase ability)
    {
        var damageAbility = ability as DamageAbility;
        var hasPenalty = false;
        if (damageAbility != null)
        {
            hasPenalty = ability.maxRange > ability.maxWithoutPenalty;
        }
        return hasPenalty ? ability.maxWithoutPenalty.ToString() + "+" : ability.maxRange.ToString();
    }

    /// <summary>
    /// Damage abilities give "min - max"; vampiric abilities give the sum of single and permanent
    /// values, e.g. 3 and 2 give "5"; any other class gives "0".
    /// </summary>
    private static string _getDamageInfo(AbilityBase ability)
    {
        if (ability.classAbility == ClassAbility.Damage)
        {
            DamageAbility dmgAbility = ability as DamageAbility;
            return dmgAbility.damageMin.ToString() + " - " + dmgAbility.damageMax.ToString();
        }
        else if(ability.classAbility == ClassAbility.Vampiric)
        {
            VampiricAbility vampiricAbility = ability as VampiricAbility;
            return (vampiricAbility.singleVal + vampiricAbility.permanentVal).ToString();
        }
        return "0";
    }

    /// <summary>
    /// Handles only names of the form "counter_limit_N": e.g. "counter_limit_2" returns the
    /// checkValue of counter 2. theResult is reset to false first, so every failure path reports
    /// the name as unresolved.
    /// </summary>
    public static void GetQuestContextParam(CQuest quest, string theName, ref string theValue, ref bool theResult)
    {
        theResult = false;
        if (quest == null)
        {
            return;
        }

        if (theName.StartsWith("counter_limit_"))
        {
            String counterIndStr = theName.Substring(("counter_limit_").Length);

            int counterInd = 0;
            // A suffix that is not an integer returns silently, while a parsed index outside the
            // counter range, negative ones included, is logged as an error.
            if (Int32.TryParse(counterIndStr, out counterInd) == false)
            {
                return;
            }

            if (quest.counters == null || quest.counters.Count == 0)
            {
                return;
            }

            if (counterInd >= 0 && counterInd < quest.counters.Count)
            {
                CCounter counter = quest.counters.getCounter(counterInd);
                if (counter == null)
                {
                    _log.Error("Counter {0} not found", counterInd);
                    return;
                }

                theValue = counter.checkValue.ToString();
                theResult = true;
            }
            else
            {
                _log.Error("Incorrect counter index {0}", counterInd);
                return;
            }
        }
    }

    /// <summary>
    /// Formats with invariant-culture thousands separators, e.g. 1234567 gives "1,234,567".
    /// </summary>
    internal static string GetFormattedMoneyString(uint count)
    {
        // The "#,#" format turns zero into an empty string, so zero is returned as "0" explicitly.
        if (count == 0)
        {
            return "0";
        }

        return count.ToString("#,#", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// E.g. current health 35 and base 50 give "35(50)"; without a stack only the base value is
    /// printed.
    /// </summary>
    private static string _formatUnitHealth(uint baseHealth, Battle.UnitStack unitStack)
    {
        string result = string.Empty;

        if (unitStack == null)
        {
            result = baseHealth.ToString();
        }
        else
        {
            result = string.Format("{0}({1})", unitStack.unitStackBase.currHealth, baseHealth);
        }
        return result;
    }

    /// <summary>
    /// Compares a description value with its base: equal values print plainly, different ones print
    /// as "current (base)", e.g. 12 and 10 give "12 (10)". A current value of zero is shown as grey
    /// formatted zero, followed by the base in parentheses when the base is not zero.
    /// </summary>
    private static string _formatUnitParamForFullUnitForm(uint baseVal, uint currVal)
    {
        if (currVal == 0)
        {
            string grayPlus = Common.TextManager.Singleton.ParseAndFormat("UI_UnitParamFormat", "UI_UnitGreyColor", 0);
            if (baseVal == 0)
            {
                return grayPlus;
            }
            else
            {
                return grayPlus + " (" + baseVal.ToString() + ")";
            }
        }

        if (baseVal == currVal)
        {
            return baseVal.ToString();
        }
        else
        {
            return currVal.ToString() + " (" + baseVal.ToString() + ")";
        }
    }

    /// <summary>
    /// Callers pass the description value as baseVal and the live stack value as currVal; e.g. 10
    /// and 12 give delta +2 and a green 12, while 10 and 8 give a red 8.
    /// </summary>
    private static string _formatUnitParam(uint baseVal, int currVal)
    {
        string result;
        int delta = currVal - System.Convert.ToInt32(baseVal);
        if (delta == 0)
        {
            // An unchanged zero is shown as grey formatted zero rather than a bare "0".
            if (baseVal > 0)
            {
                result = baseVal.ToString();
            }
            else
            {
                result = Common.TextManager.Singleton.ParseAndFormat("UI_UnitParamFormat", "UI_UnitGreyColor", 0);
            }
        }
        else
        {
            string color;
            if (delta > 0)
            {
                color = "UI_UnitGreenColor";
            }
            else
            {
                color = "UI_UnitRedColor";
            }
            result = Common.TextManager.Singleton.ParseAndFormat("UI_UnitParamFormat", color, currVal);
        }
        return result;
    }

	/// <summary>
	/// Returns how long the player must still wait before the asynchronous (forApvp) or the rated
	/// PvP start becomes available, never negative and never more than the escape penalty.
	/// </summary>
	public static TimeSpan getTimeRemainToAccessRaitingAsyncPvp(LogicSession session, bool forApvp)
	{
		
		HeroDescription heroDesc = session.playerData.description;

        // The stored next-access time is a binary-encoded DateTime, chosen by forApvp between the
        // async field and the other PvP field.
        System.DateTime timeAccessNextAsyncPvp = System.DateTime.FromBinary(forApvp? heroDesc.timeAccessNextAsyncPvp : heroDesc.timeAccessNextMMPvp);
		System.DateTime serverTime = session.serverTime;

        System.TimeSpan timeToAccess = timeAccessNextAsyncPvp - serverTime;

        // NOTE: in order to prevent errors on server side we add a small deleay.
        timeToAccess = timeToAccess.Add(new TimeSpan(0, 0, delayUnlockStartBtnRAPvp));

		BaseCoefficients baseCoeff = session.baseCoefficients;
		// The penalty coefficient is read as minutes; e.g. next access 5 minutes ahead plus the
		// 10-second delay is capped to 3 minutes when the penalty is 3.
		TimeSpan maxTimeToAccess = new TimeSpan(0, System.Convert.ToInt32((forApvp ? baseCoeff.penaltyNextAsyncPvpOfEscape : baseCoeff.penaltyNextRaitedPvpOfEscape)), 0);
		if (timeToAccess > maxTimeToAccess)
		{
			timeToAccess = maxTimeToAccess;
		}

		// An access time already past, e.g. one minute ago, gives -50 seconds after the delay and
		// is clamped to zero.
		if (timeToAccess > TimeSpan.Zero)
		{
			return timeToAccess;
		}
		
		return TimeSpan.Zero;
    }

    /// <summary>
    /// Seconds added to every wait computed by getTimeRemainToAccessRaitingAsyncPvp.
    /// </summary>
    public const int delayUnlockStartBtnRAPvp = 10;  // seconds

}
