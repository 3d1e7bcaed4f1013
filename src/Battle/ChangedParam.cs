/*
 * Turns the result of an ability use into presentation text: battle-log lines and floating
 * fly-text entries, each with a screen velocity. Each prepareData overload handles its own set of
 * ability classes and fills a ChangedParamsData whose lists start empty. The first covers buff,
 * debuff, defence and control; the second damage and healing over time; the third direct damage,
 * healing and vampiric. Log keys combine plain ability, spell or friendly spell with whether
 * caster and target belong to the arena's current player. Text comes from TextManager, with
 * caster, target and ability names substituted afterwards.
 */
namespace Battle
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Common.Logger;
    using RPG;
    using Units;
    using Battle1;
    using Common;

    public class FlyTextParamsData
    {
        #region [vars]
        /// <summary>
        /// Дельта движения текста по полету.
        /// </summary>
        public Vector2 flyVelocity;

        /// <summary>
        /// Текст который будет показан текстом полета.
        /// </summary>
        public string forFlyText;
        #endregion

        #region [class prop]
        public FlyTextParamsData(string text, Vector2 velocity)
        {
            this.forFlyText = text;
            this.flyVelocity = velocity;
        }
        #endregion
    }

	/// <summary>
	/// Holds prepareData's output. Both lists stay null on a bare instance and are only created by
	/// prepareData.
	/// </summary>
	public class ChangedParamsData
	{
		#region [vars]
        public List<string> forLog = null;
        public List<FlyTextParamsData> forFlyText = null;
        #endregion
	}


	public class ChangedParamsParser
	{
	    #region [vars]
        private static Logger _log = Logger.get(typeof(ChangedParamsParser));
        /// <summary>
        /// Shared by all parser instances; it picks one of four phrasing variants for plain
        /// abilities.
        /// </summary>
        private static System.Random _random = new System.Random(); // use for generate phrase
		#endregion
	    
	    #region [class prop]
		/// <summary>
		/// prepareData reads arena.currPlayer for ownership and arena.arenaForm for fly velocities,
		/// so both must be available when it runs.
		/// </summary>
		public ChangedParamsParser(Arena arena)
		{
		    this.arena = arena;
		}

        public Arena arena { get; private set; }
	    #endregion
	    
        #region [public]
	    /// <summary>
	    /// Returns null when either argument is null. A count above 1 selects the template that
	    /// also shows the count; 0 and 1 both use the plain one.
	    /// </summary>
	    public string prepareLootData(Loot.ItemDesc itemDesc, UnitStackBase us, uint count)
        {
	        string result = null;
	        
            if (itemDesc != null && us != null)
            {
                if (count > 1)
                {
                    result = TextManager.Singleton.ParseAndFormat("BattleLog_Loot_count", itemDesc.name, count, us.unitBase.name);
                }
                else
                {
                    result = TextManager.Singleton.ParseAndFormat("BattleLog_Loot", itemDesc.name, us.unitBase.name);  
                }
            }
            
            return result;
        }
	    
        /// <summary>
        /// Variant for abilities that change no numbers. Null arguments give null, and ability
        /// classes not listed give empty lists.
        /// </summary>
        public ChangedParamsData prepareData (AbilityBase ability, bool isFriendSpell, 
             UnitStackBase caster, UnitStackBase target)
        {
            if (ability == null || caster == null || target == null)
            {
                _log.Error("ChangedParamsParser.prepareData(): null parameter passed.");
                return null;
            }
            
            AbilityUsingType type = _getAbilityUsingType(ability, isFriendSpell);
            
            ChangedParamsData resultData = null;
            resultData = new ChangedParamsData();
            resultData.forFlyText = new List<FlyTextParamsData>();
            resultData.forLog = new List<string>();

            string textKeyTemplate = null;
            string logText = null;
            FlyTextParamsData flyTextPD = null;
            // данные составлены эмпирически, и вполне вероятно что будут меняться.
            bool callerIsMy = (caster.owner == this.arena.currPlayer.objectId);
            bool targetIsMy = (target.owner == this.arena.currPlayer.objectId);
            
            switch (ability.classAbility)
            {
            case ClassAbility.Buff:
            case ClassAbility.Debuff:
                // Example: a plain ability used by the current player on an enemy gives
                // BattleLog_AbilityUsed_MO_ plus a digit 0–3. An opponent's spell on the player's
                // stack gives BattleLog_SpellUsed_OM with no suffix, since only
                // AbilityUsingType.Ability, value 0, has variants.
                textKeyTemplate = 
                    string.Format("BattleLog_{0}Used_{1}{2}",
                                  type.ToString(),
                                  (callerIsMy ? "M" : "O") + (targetIsMy ? "M" : "O"),
                                  ((int)type == 0) ? "_" + _random.Next(4) : string.Empty);
                logText = _generateLogText(ability, caster, target, textKeyTemplate);
                if (logText != null)
                {
                    resultData.forLog.Add(logText);
                }
                break;
                
            case ClassAbility.Defence:
                DefenceAbility da = ability as DefenceAbility;
                if (da == null)
                    break;
                
                // The defence message depends only on the caster's side, and defenceDelta is the
                // single value formatted in.
                textKeyTemplate = callerIsMy ? "ChatMsg_Defence_M" : "ChatMsg_Defence_O";
                logText = _generateLogText(ability, caster, target, textKeyTemplate, da.defenceDelta);
                if (logText != null)
                {
                    resultData.forLog.Add(logText);
                }
                break;
                
            case ClassAbility.Control:
                ControlAbility ca = ability as ControlAbility;
                if (ca == null)
                    break;
                
                // Root, stun and shock add only fly text showing the duration, while a distance
                // move adds only a log line. Other control types add nothing.
                switch (ca.type)
                {
                case ControlType.Root:
                    textKeyTemplate = "ChangedParam_Root";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocityFast, textKeyTemplate, ca.duration);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                    break;
                    
                case ControlType.Stun:
                    // Stun and shock that are removed by damage are both shown as sleep.
                    textKeyTemplate = ((ControlStun)ca).removeByDamage ? "ChangedParam_Sleep" : "ChangedParam_Stun";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocityFast, textKeyTemplate, ca.duration);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                    break;
                    
                case ControlType.Shock:
                    textKeyTemplate = ((ControlShock)ca).removeByDamage ? "ChangedParam_Sleep" : "ChangedParam_Shock";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocityFast, textKeyTemplate, ca.duration);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                    break;
                    
                case ControlType.DistanceStackMove:
                    textKeyTemplate = 
                        string.Format("BattleLog_{0}Used_{1}{2}",
                                      type.ToString(),
                                      (callerIsMy ? "M" : "O") + (targetIsMy ? "M" : "O"),
                                      ((int)type == 0) ? "_" + _random.Next(4) : string.Empty);
                    logText = _generateLogText(ability, caster, target, textKeyTemplate);
                    if (logText != null)
                    {
                        resultData.forLog.Add(logText);
                    }
                    break;
                }
                break;
            }
            
            return resultData;
        }
        
        /// <summary>
        /// Variant for effects over time. All deltas are turned into absolute values, so their sign
        /// never chooses the wording; the ability class does.
        /// </summary>
        public ChangedParamsData prepareData (AbilityBase ability, bool isFriendSpell,
             UnitStackBase caster, UnitStackBase target, 
             int targetHealthDelta, int targetPrevUnitCount,
             int durableHealthDelta, int durableEffectTurnsCount,
             global::Battle1.InteractionCalc.ActionResult actionResult, bool parseForLog)
        {
            if (ability == null || caster == null || target == null)
            {
                _log.Error("ChangedParamsParser.prepareData(): null parameter passed.");
                return null;
            }
            
            AbilityUsingType type = _getAbilityUsingType(ability, isFriendSpell);
            
            ChangedParamsData resultData = null;
            resultData = new ChangedParamsData();
            resultData.forFlyText = new List<FlyTextParamsData>();
            resultData.forLog = new List<string>();

            string textKeyTemplate = null;
            string logText = null;
            FlyTextParamsData flyTextPD = null;
            int modDelta = Mathf.Abs(targetHealthDelta);
            // Kills are the change in stack count: 10 units before and 7 now gives 3. Healing
            // reuses the same value for units brought back, so 5 before and 7 now gives 2.
            int modKills = Mathf.Abs(target.currCount - targetPrevUnitCount);
            int modDelDelta = Mathf.Abs(durableHealthDelta);
            int modDelEffect = Mathf.Abs(durableEffectTurnsCount);
            // данные составлены эмпирически, и вполне вероятно что будут меняться.
            bool callerIsMy = (caster.owner == this.arena.currPlayer.objectId);
            bool targetIsMy = (target.owner == this.arena.currPlayer.objectId);
            bool isBonusAttack = false;
            // Only non-spell abilities can be bonus attacks, decided from the caster's and
            // target's unit classes.
            if (!ability.isSpell)
            {
                isBonusAttack = ArenaHelper.isBonusAttack(
                    caster.unitBase.unitClass,
                    target.unitBase.unitClass);
            }
            
            switch (ability.classAbility)
            {
            case ClassAbility.Dot:
                // parseForLog gates only the log line; fly text is produced either way.
                if (parseForLog == true)
                {
                    textKeyTemplate = 
                        string.Format("BattleLog_{0}Used_{1}{2}",
                                      type.ToString(),
                                      (callerIsMy ? "M" : "O") + (targetIsMy ? "M" : "O"),
                                      ((int)type == 0) ? "_" + _random.Next(4) : string.Empty);
                    logText = _generateLogText(ability, caster, target, textKeyTemplate) + " ";
                    logText += _generateLogText("BattleLog_DamageDone", modDelta) + " ";
                    logText += _generateLogText("BattleLog_DamageDot", modDelEffect) + " ";
                    logText += _generateLogText("BattleLog_Killed", modKills);
                    if (logText != null)
                    {
                        resultData.forLog.Add(logText);
                    }
                }

                // The damage number flies fast, and kills, when there are any, get a second,
                // slower entry.
                textKeyTemplate = isBonusAttack ? "ChangedParam_DamageNoKills_Bonus" : "ChangedParam_DamageNoKills";
                flyTextPD = _generateFlyText(arena.arenaForm.flyVelocityFast, textKeyTemplate, modDelta);
                if (flyTextPD != null)
                {
                    resultData.forFlyText.Add(flyTextPD);
                }

                if (modKills > 0)
                {
                    textKeyTemplate = isBonusAttack ? "ChangedParam_Kills_Bonus" : "ChangedParam_Kills";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocitySlow, textKeyTemplate, modKills);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                }
                break;

            case ClassAbility.Hot:
                if (parseForLog == true)
                {
                    textKeyTemplate =
                        string.Format(	"BattleLog_{0}Used_{1}{2}",
                                      type.ToString(),
                                      (callerIsMy ? "M" : "O") + (targetIsMy ? "M" : "O"),
                                      ((int)type == 0) ? "_" + _random.Next(4) : string.Empty);
                    logText = _generateLogText(ability, caster, target, textKeyTemplate);
                    if (logText != null)
                    {
                        resultData.forLog.Add(logText);
                    }

                    // m~m{Возвращает {HP} здоровья}
                    logText = _generateLogText("BattleLog_HealingDone", modDelta) + " ";
                    // The heal-over-time line adds the durable heal and its turn count after the
                    // immediate healing, then any resurrections.
                    logText += _generateLogText("BattleLog_HealingHot", modDelDelta, modDelEffect);
                    if (modKills > 0)
                    {
                        logText += _generateLogText("BattleLog_Ressurected", modKills);
                    }
                    if (logText != null)
                    {
                        resultData.forLog.Add(logText);
                    }
                }

                if (modKills > 0)
                {
                    textKeyTemplate = "ChangedParam_Healed";
                    // With resurrections, one slow entry carries both the healed amount and the
                    // number of units brought back.
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocitySlow, textKeyTemplate, modDelta, modKills);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                }
                else
                {
                    // выводить в отдельный тип, так как связанное воскрешение снимется на player с кого будет использована способность,
                    // если она вампирическая, способность будет проиграть на них и сдвинет анимационную очередь.
                    textKeyTemplate = "ChangedParam_HealedNoRessurection";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocityFast, textKeyTemplate, modDelta);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                }
                break;
            }

            return resultData;
        }

        public ChangedParamsData prepareData(RPG.AbilityBase ability, bool isFriendSpell, 
		 	UnitStackBase caster, UnitStackBase target, 
		 	int targetHealthDelta, int targetPrevUnitCount, 
                                             Battle1.InteractionCalc.ActionResult actionType, bool parseForLog)
		{
            if (ability == null || caster == null || target == null)
            {
                _log.Error("ChangedParamsParser.prepareData(): null parameter passed.");
                return null;
            }
            
            AbilityUsingType type = _getAbilityUsingType(ability, isFriendSpell);

			ChangedParamsData resultData = null;
            resultData = new ChangedParamsData();
            resultData.forFlyText = new List<FlyTextParamsData>();
            resultData.forLog = new List<string>();

            string textKeyTemplate = null;
            string logText = null;
            FlyTextParamsData flyTextPD = null;
			int modDelta = Mathf.Abs(targetHealthDelta);
			int modKills = Mathf.Abs(target.currCount - targetPrevUnitCount);
            // данные составлены эмпирически, и вполне вероятно что будут меняться.
            bool callerIsMy = (caster.owner == this.arena.currPlayer.objectId);
            bool targetIsMy = (target.owner == this.arena.currPlayer.objectId);
            bool isBonusAttack = false;
            if (!ability.isSpell)
            {
                isBonusAttack = ArenaHelper.isBonusAttack(
                    caster.unitBase.unitClass,
                    target.unitBase.unitClass);
            }

            // A critical hit only adds a phrase to the log; the fly text stays the same.
            bool isCritical = (actionType == global::Battle1.InteractionCalc.ActionResult.DoneCrit);

            switch (ability.classAbility)
            {
            case ClassAbility.Damage:
                if (parseForLog == true)
                {
                    //n{нанес {урон} {скилл} по {цель}. Убил {n count} цели.
                    textKeyTemplate =
                        string.Format(	"BattleLog_{0}Used_{1}{2}",
                                      type.ToString(),
                                      (callerIsMy ? "M" : "O") + (targetIsMy ? "M" : "O"),
                                      ((int)type == 0) ? "_" + _random.Next(4) : string.Empty);
                    logText = _generateLogText(ability, caster, target, textKeyTemplate) + " ";
                    if (isCritical == true)
                    {
                        logText += _generateLogText("BattleLog_CriticalHit") + " ";
                    }

                    logText += _generateLogText("BattleLog_DamageDone", modDelta) + " ";
                    logText += _generateLogText("BattleLog_Killed", modKills);
                    if (logText != null)
                    {
                        resultData.forLog.Add(logText);
                    }
                }

                textKeyTemplate = isBonusAttack ? "ChangedParam_DamageNoKills_Bonus" : "ChangedParam_DamageNoKills";
                flyTextPD = _generateFlyText(arena.arenaForm.flyVelocityFast, textKeyTemplate, modDelta);
                if (flyTextPD != null)
                {
                    resultData.forFlyText.Add(flyTextPD);
                }

                if (modKills > 0)
                {
                    textKeyTemplate = isBonusAttack ? "ChangedParam_Kills_Bonus" : "ChangedParam_Kills";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocitySlow, textKeyTemplate, modKills);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                }
                break;

			case ClassAbility.Healing:
                if (parseForLog == true)
                {
                    //n{Вылечил {FriendSpell} {цель}. Вернул его на ноги. {Возвращает {HP}%}
                    textKeyTemplate =
                        string.Format("BattleLog_{0}Used_{1}{2}",
                                      type.ToString(),
                                      (callerIsMy ? "M" : "O") + (targetIsMy ? "M" : "O"),
                                      ((int)type == 0) ? "_" + _random.Next(4) : string.Empty);
                    logText = _generateLogText(ability, caster, target, textKeyTemplate) + " ";
                    logText += _generateLogText("BattleLog_HealingDone", modDelta) + " ";
                    if (modKills > 0)
                    {
                        logText += _generateLogText("BattleLog_Ressurected", modKills);
                    }
                    if (logText != null)
                    {
                        resultData.forLog.Add(logText);
                    }
                }

                // Same split as for healing over time: resurrections get a slow two-value entry,
                // and plain healing gets a fast one.
                if (modKills > 0)
                {
                    textKeyTemplate = "ChangedParam_Healed";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocitySlow, textKeyTemplate, modDelta, modKills);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                }
                else
                {
                    // выводить в отдельный тип, так как связанное воскрешение сниметься на player с кого будет использована способность,
                    // если она вампирическая, способность будет проиграть на них и сдвинет анимационную очередь.
                    textKeyTemplate = "ChangedParam_HealedNoRessurection";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocityFast, textKeyTemplate, modDelta);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                }
                break;

            // The caster can be its own target here, which is the healing side; a different target
            // is the damage side. The log picks HealingDone or DamageDone to match.
            case ClassAbility.Vampiric:
                if (parseForLog == true)
                {
                    //n{нанесло {урон} {скилл} по {цель}. Убило {жертв}. Исцелило {жрица} на {Возвращаемое здоровье}. {Enemy velocity}
                    textKeyTemplate =
                        string.Format("BattleLog_{0}Used_{1}{2}",
                                      type.ToString(),
                                      (callerIsMy ? "M" : "O") + (targetIsMy ? "M" : "O"),
                                      ((int)type == 0) ? "_" + _random.Next(4) : string.Empty);
                    logText = _generateLogText(ability, caster, target, textKeyTemplate) + " ";
                    logText += _generateLogText((caster.id == target.id ? "BattleLog_HealingDone" : "BattleLog_DamageDone"), modDelta) + " ";
                    if (logText != null)
                    {
                        resultData.forLog.Add(logText);
                    }
                }

                // On the caster itself this is Healed when units came back and
                // HealedNoRessurection otherwise; on another stack it is DamageNoKills. Every case
                // receives modDelta and modKills and flies slowly.
                textKeyTemplate = 
                    (caster.id == target.id) ? 
                    ((modKills > 0) ? "ChangedParam_Healed" : "ChangedParam_HealedNoRessurection") : 
                    "ChangedParam_DamageNoKills";
                flyTextPD = _generateFlyText(arena.arenaForm.flyVelocitySlow, textKeyTemplate, modDelta, modKills);
                if (flyTextPD != null)
                {
                    resultData.forFlyText.Add(flyTextPD);
                }

                // A kills entry is added only when caster and target are on opposite sides
                // relative to the current player.
                if (callerIsMy != targetIsMy && modKills > 0)
                {
                    textKeyTemplate = "ChangedParam_Kills";
                    flyTextPD = _generateFlyText(arena.arenaForm.flyVelocityFast, textKeyTemplate, modKills);
                    if (flyTextPD != null)
                    {
                        resultData.forFlyText.Add(flyTextPD);
                    }
                }
                break;
            }
            
            return resultData;
		}
        #endregion

        #region [private]

        /// <summary>
        /// Генерирует текст по шаблону получаемого ключа, и данных данных.
        /// </summary>
        /// <param name="templateKey">Ключ шаблона текста в TextManager.</param>
        /// <param name="textIncludes">Тексты для вложения в другие тексты используют в качестве ключа, как назится в TextManager.</param>
        /// <returns>Сформированный текст.</returns>
        private string _generateLogText(string templateKey, params object[] textIncludes)
        {
            // Short form for text pieces without names. It passes null ability, caster and target,
            // so no placeholder is replaced.
            if (templateKey == null)
            {   // шаблона, нет возвращаем пустую строку, по приоритетуной сборки текста.
                return string.Empty;
            }

            return _generateLogText(null, null, null, templateKey, textIncludes);
        }
        
        /// <summary>
        /// Formats the TextManager entry for templateKey and then fills {caster}, {target} and
        /// {ability} with localized names. Names go in only when all three objects are given and
        /// all three lookups succeed; otherwise the placeholders stay. A null key gives an empty
        /// string, and a failed lookup gives null.
        /// </summary>
        private string _generateLogText(AbilityBase ability, UnitStackBase caster, UnitStackBase target, string templateKey, params object[] textIncludes)
        {
            if (templateKey == null)
            {   // шаблона, нет возвращаем пустую строку, по приоритетуной сборки текста.
                return string.Empty;
            }
            
            string key = templateKey;
            string logText = null;
            
            // A call with no extra arguments still passes an empty array, not null, so GetText is
            // reached only when null is passed explicitly.
            if (textIncludes == null)
            {
                logText = TextManager.Singleton.GetText(key);
            }
            else
            {
                logText = TextManager.Singleton.ParseAndFormat(key, textIncludes);
            }
            
            if (logText == null)
            {
                return null;
            }
            
            if (caster != null && target != null && ability != null)
            {
                string casterName = TextManager.Singleton.GetText(caster.unitBase.name);
                string targetName = TextManager.Singleton.GetText(target.unitBase.name);
                // Ability names are looked up under abilityName_ plus the id, for example
                // abilityName_12 for id 12.
                string abilityName = TextManager.Singleton.GetText("abilityName_" + ability.id);
                if (casterName != null && targetName != null && abilityName != null)
                {
                    logText = logText.Replace("{caster}", casterName);
                    logText = logText.Replace("{target}", targetName);
                    logText = logText.Replace("{ability}", abilityName);
                }
            }
            
            return logText;
        }
        
        /// <summary>
        /// Returns null instead of an entry when the key is null or the lookup fails, and callers
        /// then skip adding it.
        /// </summary>
        private FlyTextParamsData _generateFlyText(Vector2 velocity, string templateKey, params object[] textIncludes)
        {
            if (templateKey == null)
            {   // шаблона не существует, возвращаем null
                return null;
            }
            
            string text = _generateLogText(templateKey, textIncludes);
            if (text == null)
            {
                return null;
            }
            
            return new FlyTextParamsData(text, velocity);
        }
		
        /// <summary>
        /// A non-spell is always Ability, whatever isFriendSpell says. Spells split on it into
        /// FriendSpell or Spell.
        /// </summary>
        private AbilityUsingType _getAbilityUsingType(AbilityBase ability, bool isFriendSpell)
        {
            AbilityUsingType type = AbilityUsingType.Ability;
            if (ability.isSpell)
			{
                if (isFriendSpell)
                {
                    type = AbilityUsingType.FriendSpell;
                }
                else
                {
                    type = AbilityUsingType.Spell;
                }
			}
            return type;
        }
        #endregion
        
        #region enum AbilityUsingType
        /// <summary>
        /// ToString writes these names into log keys, and Ability must stay first, value 0, for the
        /// random-variant check.
        /// </summary>
        public enum AbilityUsingType
        {
            Ability,   //exmp. {abilityName}
            Spell,     //exmp. {enemyAbilityName}
            FriendSpell//exmp. {ourAbilityName}
        }
        #endregion
    }
}
