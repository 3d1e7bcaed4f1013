/*
 * Turns an ability's context parameters, looked up by tag name, into display strings for ability
 * info text. GetAbilityContextParam is the public entry point. It first fetches the raw value from
 * the ability instance. Then, depending on the tag, it compares the instance with the template
 * ability that has the same id, resolves localized text through Common.TextManager, builds a range
 * string, or falls back to the raw value's ToString. The formatters report failure by returning an
 * empty string, and the caller turns that into a false result plus a logged error.
 */
using System;
using System.Linq;

using UnityEngine;

public static class CtxParamHelper
{
    /// <summary>
    /// Failure paths in this class report through this logger and hand back empty text or a false
    /// result.
    /// </summary>
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get( typeof(CtxParamHelper) );

    /// <summary>
    /// Shared message for a tag that could not be resolved for a given ability id. It is used by
    /// the generic formatter and by most switch cases in GetAbilityContextParam.
    /// </summary>
    private static void _log_error( object theName, object abilityId )
    {
        _log.Error( "Problem with tag name {0}, ability={1}", theName, abilityId );
    }

    /// <summary>
    /// Format effect value text with tagName and brief instance ability.
    /// Example: '85 (70+15)'.
    /// </summary>
    /// <typeparam name="T">Type of ability template.</typeparam>
    /// <param name="tagName">Tag name</param>
    /// <param name="ability">Instance ability</param>
    private static string _formatAbilityEffectValueText<T>( string tagName, RPG.AbilityBase ability ) where T : RPG.AbilityBase
    {
        if ( ability == null )
        {
            _log.Error( "CtxParamHelper._formatAbilityEffectValueText(): not set instance ability, tag='{0}'", tagName );
            return string.Empty;
        }

        RPG.AbilityBase thisAbility= ability;
        // The template is the base ability definition with the same id, and its parameter value is
        // the reference (max) value the instance is compared against. The `as T` cast gives null
        // when the template is not of type T, which takes the error branch below.
        T templateAbility = RPG.AbilityBase.getAbilityById( thisAbility.id ) as T;

        if ( tagName == null || templateAbility == null )
        {
            _log_error( tagName, thisAbility.id );
            return string.Empty;
        }

        object currentValue = null;
        object maxValue = null;
        // Both lookups fill their ref argument, and their return values are ignored. A missing
        // parameter is therefore detected only by the null check that follows.
        thisAbility.getContextParam( tagName, ref currentValue );
        templateAbility.getContextParam( tagName, ref maxValue );
        if ( currentValue == null || maxValue == null )
        {
            _log_error( tagName, thisAbility.id );
            return string.Empty;
        }

        // Signs are dropped, so a negative parameter such as -20 shows as 20. The sign inside the
        // brackets is derived from the comparison below rather than from the raw values.
        int value = Math.Abs( Convert.ToInt32( currentValue ) );
        int maxValueInt = Math.Abs( Convert.ToInt32( maxValue ) );
        int divergence = Math.Abs( value - maxValueInt );

        string valueString = value.ToString();
        // Value 85 with template 70 gives divergence 15 and '(70+15)'. Value 60 with template 70
        // gives '(70-10)'. When both are equal the '-' branch is taken, but this text is not used.
        string divergenceString = String.Format( "({0}{2}{1})", maxValueInt, divergence, value > maxValueInt? "+" : "-" );
        // The bracketed breakdown is appended only for spells whose value differs from the
        // template, e.g. '85 (70+15)'. Non-spells and unchanged spells show just '85', because
        // String.Format ignores the unused second argument.
        string resultFormat = ( thisAbility.isSpell && divergence > 0 ) ? "{0} {1}" : "{0}";
        return String.Format( resultFormat, valueString, divergenceString );
    }

    /// <summary>
    /// Formats the damage ability effect values text.
    /// Example: '11-24', '30'.
    /// </summary>
    /// <param name="thisAbility">Instance ability</param>
    private static string _formatDamageAbilityEffectValuesText( RPG.DamageAbility thisAbility )
    {
        if ( thisAbility == null )
        {
            _log.Error( "CtxParamHelper._formatDamageAbilityEffectValuesText(): not set instance ability" );
            return string.Empty;
        }

        // Template lookup by id, as in the generic formatter. A template that is not a
        // DamageAbility yields empty text.
        RPG.DamageAbility templateAbility =  RPG.AbilityBase.getAbilityById( thisAbility.id ) as RPG.DamageAbility;

        if ( templateAbility == null )
        {
            _log.Error( "CtxParamHelper._formatDamageAbilityEffectValuesText(): can't get ability template by id={0}", thisAbility.id );
            return string.Empty;
        }

        ///<summary>Maximum damage from this ability's = value of price</summary>
        int maxDamageMin = Convert.ToInt32( templateAbility.damageMin );
        ///<summary>Maximum damage from this ability's = value of price</summary>
        int maxDamageMax = Convert.ToInt32( templateAbility.damageMax );

        //workaround:  Limit the maximum damage dealt by spells in PvP
        if ( templateAbility.isSpell )
        {
            // The template bounds are scaled by attenuateSpellForPvp only when a session with an
            // arena exists and that arena is friendly or rated PvP. For example, 40-80 with a
            // factor of 0.5 becomes 20-40 before the comparisons below.
            if ( GameCore.getSession()!=null && GameCore.getSession().arena!=null )
            {
                if ( GameCore.getSession().arena.bl.isFriendPvp || GameCore.getSession().arena.bl.isRatedPvp )
                {
                    maxDamageMin = Convert.ToInt32( templateAbility.damageMin * templateAbility.attenuateSpellForPvp );
                    maxDamageMax = Convert.ToInt32( templateAbility.damageMax * templateAbility.attenuateSpellForPvp );   
                }
            }
        }

        ///<summary>Currect damage min from this ability</summary>
        int dmgMin = Convert.ToInt32( thisAbility.damageMin );
        ///<summary>Currect damage max from this ability</summary>
        int dmgMax = Convert.ToInt32( thisAbility.damageMax );

        // only one value. Exp: min=40, max-40
        if ( maxDamageMin == maxDamageMax &&  dmgMin == dmgMax && maxDamageMin == dmgMin )
        {
            return maxDamageMin.ToString();
        }
        
        // The current instance range comes first, e.g. '11-24' or '30'.
        string resultFormat = _formatDmgDotAbilHelp( dmgMin, dmgMax );

        // The template range is appended through the UPS_InfoDmgDotUpgr text template only when a
        // spell's min and max both differ from the template. If just one bound differs, only the
        // current range is shown.
        if ( thisAbility.isSpell && maxDamageMin != dmgMin && maxDamageMax != dmgMax )
        {   //check dmg current/max for spell
            string upgradedDmgVal = _formatDmgDotAbilHelp( maxDamageMin, maxDamageMax );
            string upgradedDmgText = Common.TextManager.Singleton.ParseAndFormat( "UPS_InfoDmgDotUpgr", upgradedDmgVal );
            resultFormat = resultFormat + upgradedDmgText;
        }

        return resultFormat;
    }

    /// <summary>
    /// Formats damage text by min and max values
    /// </summary>
    /// <param name="min">min value</param>
    /// <param name="max">max value</param>
    private static string _formatDmgDotAbilHelp( int min, int max )
    {
        // Equal bounds collapse to one number: (30,30) gives '30' and (11,24) gives '11-24'.
        if ( min == max )
        {
            return min.ToString();
        }

        return string.Format( "{0}-{1}", min, max );
    }

    /// <summary>
    /// Formats the dot ability effect values text.
    /// </summary>
    /// <param name="thisAbility">Instance ability</param>
    private static string _formatDotAbilityEffectValuesText( RPG.DotAbility thisAbility )
    {
        if ( thisAbility == null )
        {
            _log.Error( "CtxParamHelper._formatDotAbilityEffectValuesText(): not set instance ability" );
            return string.Empty;
        }

        // Template lookup by id. A template that is not a DotAbility yields empty text.
        RPG.DotAbility templateAbility =  RPG.AbilityBase.getAbilityById( thisAbility.id ) as RPG.DotAbility;

        if ( templateAbility == null )
        {
            _log.Error( "CtxParamHelper._formatDotAbilityEffectValuesText(): can't get ability template by id={0}", thisAbility.id );
            return string.Empty;
        }

        ///<summary>Maximum damage from this ability's = value of price</summary>
        int maxDamageMin = Convert.ToInt32( templateAbility.singleValMin );
        ///<summary>Maximum damage from this ability's = value of price</summary>
        int maxDamageMax = Convert.ToInt32( templateAbility.singleValMax );

        ///<summary>Currect damage from this ability</summary>
        int currMin = Convert.ToInt32( thisAbility.singleValMin );
        ///<summary>Currect damage from this ability</summary>
        int currMax = Convert.ToInt32( thisAbility.singleValMax );

        // only one value. Exp: min=40, max-40
        if ( maxDamageMin == maxDamageMax &&  currMin == currMax && maxDamageMin == currMin )
        {
            return maxDamageMin.ToString();
        }

        // The current instance range comes first, formatted the same way as damage.
        string resultFormat = _formatDmgDotAbilHelp( currMin, currMax );

        // Unlike the damage formatter, every spell that gets past the single-value check has the
        // template range appended. For example, current 5-5 with template 5-8 gives '5' followed
        // by the formatted '5-8'.
        if ( thisAbility.isSpell )
        {   //check dmg current/max for spell
            string upgradedDmgVal = _formatDmgDotAbilHelp( maxDamageMin, maxDamageMax );
            string upgradedDmgText = Common.TextManager.Singleton.ParseAndFormat( "UPS_InfoDmgDotUpgr", upgradedDmgVal );
            resultFormat = resultFormat + upgradedDmgText;
        }

        return resultFormat;
    }

    /// <summary>
    /// Get context param for key <code>theName</code> by ability.
    /// </summary>
    /// <param name="ability">Instance ability</param>
    /// <param name="theName">Name of context param</param>
    /// <param name="theValue">Formatted value of context param</param>
    /// <returns>bool</returns>
    public static bool GetAbilityContextParam( RPG.AbilityBase ability, string theName, ref string theValue )
    {
        object obj = null;
        // The raw lookup runs for every tag. Its result is the default return value, and obj is
        // read only by the ability_affection and default branches. Most other cases replace result
        // with their own outcome.
        bool result = ability.getContextParam( theName, ref obj );

        // Tags of the form buff_param_X share one switch label. The suffix X is kept in
        // buffParamKey, and theName becomes the pattern 'buff_param_{0}', which the case
        // re-expands with String.Format. For 'buff_param_armor' the key is 'armor' and the lookup
        // name is again 'buff_param_armor'.
        string buffParamKey = theName.StartsWith( "buff_param_" ) ? theName.Substring( "buff_param_".Length ) : string.Empty;
        theName = theName.StartsWith( "buff_param_" ) ? "buff_param_{0}" : theName;

        switch( theName )
        {
            case( "buff_param_{0}" ):
            {
                theValue = _formatAbilityEffectValueText<RPG.BuffAbility>( String.Format( theName, buffParamKey ), ability );
                // Empty text from the formatter is the failure signal, so result tracks whether
                // formatting succeeded.
                result = theValue != string.Empty ? true : false;

                if ( !result )
                {
                    _log_error( theName, ability.id);
                }
            }
            break;

            case ( "buff_duration" ):
            {
                theValue = _formatAbilityEffectValueText<RPG.BuffAbility>( theName, ability );
                result = theValue != string.Empty ? true : false;

                if ( !result )
                {
                    _log_error( theName, ability.id);
                }
            }
            break;

            case( "target_count_for_chain" ):
                {
                    // This case and cooldown_base use AbilityBase as the template type, so any
                    // template with that id qualifies.
                    theValue = _formatAbilityEffectValueText<RPG.AbilityBase>( theName, ability );
                    result = theValue != string.Empty ? true : false;

                    if ( !result )
                    {
                        _log_error( theName, ability.id);
                    }
                }
                break;
            case( "control_duration" ):
            {
                theValue = _formatAbilityEffectValueText<RPG.ControlAbility>( theName, ability );
                result = theValue != string.Empty ? true : false;

                if ( !result )
                {
                    _log_error( theName, ability.id);
                }
            }
            break;

            case( "ability_damage" ):
            {
                // `as DamageAbility` gives null for other ability kinds, which the formatter logs
                // and turns into empty text.
                theValue = _formatDamageAbilityEffectValuesText( ability as RPG.DamageAbility );
                result = theValue != string.Empty ? true : false;

                if ( !result )
                {
                    _log_error( theName, ability.id);
                }
            }
            break;

            case( "dot_single" ):
            {
                // `as DotAbility` gives null for other ability kinds, and the formatter then
                // returns empty text.
                theValue = _formatDotAbilityEffectValuesText( ability as RPG.DotAbility );
                result = theValue != string.Empty ? true : false;

                if ( !result )
                {
                    _log_error( theName, ability.id);
                }
            }
            break;

            case( "heal_heal" ):
                {
                    theValue = _formatAbilityEffectValueText<RPG.HealAbility>( theName, ability );
                    result = theValue != string.Empty ? true : false;

                    if ( !result )
                    {
                        _log_error( theName, ability.id);
                    }
                }
            break;

            case( "cooldown_base" ):
                {
                    theValue = _formatAbilityEffectValueText<RPG.AbilityBase>( theName, ability );
                    result = theValue != string.Empty ? true : false;

                    if ( !result )
                    {
                        _log_error( theName, ability.id);
                    }
                }
            break;

            case ( "ability_affection" ):
            {
                // Affection must be stored as a bool: true maps to the [AbilityGood] tag and false
                // to [AbilityEvil]. Any other type leaves theValue untouched and keeps the raw
                // lookup's result.
                if ( obj is bool )
                {
                    bool affection = (bool)obj;
                    theValue = affection ? "[AbilityGood]" : "[AbilityEvil]";
                    result = true;                        
                }
                else 
                {
                    _log_error( theName, ability.id);
                }
            }
            break;

            case( "ability_name" ):
            {
                // The name and description cases set result to true whatever text the lookup
                // returns.
                string nameTag = ability.getNameTag();
                theValue = Common.TextManager.Singleton.GetText(nameTag);
                result = true;
            }
            break;

            case( "ability_range" ):
            {
                object max_range = null;
                object min_range = null;
                object penalty_max_range = null;
                // max_withoutPenalty is optional. When present, the texts below show it before the
                // full maximum. The range values are unboxed as uint, so they must be stored as
                // uint.
                bool is_penalty_exist = ability.getContextParam( "max_withoutPenalty", ref penalty_max_range );

                if ( ability.getContextParam( "min_range", ref min_range ) && ability.getContextParam( "max_range", ref max_range ) )
                {
                    // Self-only abilities show the [AbilitySelfOnly] tag whatever their ranges
                    // are.
                    if( ability.availableCastTarget == RPG.AvailableTarget.SelfOnly )
                    {
                        theValue = "[AbilitySelfOnly]";
                    }
                    else
                    {
                        // A minimum of 0 or 1 counts as no minimum, so only the maximum is shown.
                        // A max of uint.MaxValue with penalty 10 gives '10+', and without a
                        // penalty gives '[max]'. A max of 20 with penalty 15 gives '15(20)', and
                        // with penalty 20 gives '20'.
                        if ( (uint)min_range <= 1 )
                        {
                            if ( (uint)max_range == uint.MaxValue )
                            {
                                theValue = is_penalty_exist && (uint)max_range > (uint)penalty_max_range? penalty_max_range.ToString() + "+" : "[max]";
                            }
                            else
                            {
                                if ( penalty_max_range == null )
                                    theValue = max_range.ToString();
                                else
                                    theValue = (uint)max_range == (uint)penalty_max_range ? max_range.ToString() : penalty_max_range + "(" + max_range + ")";
                            }
                        }
                        else
                        {
                            // With a real minimum the text starts with 'min-'. Min 5, max 20 and
                            // penalty 15 give '5-15(20)'. An unlimited max gives '5-15+' with a
                            // penalty, or '5-4294967295+' without one.
                            theValue = min_range + "-";
                            if ( (uint)max_range == uint.MaxValue )
                            {
                                theValue += penalty_max_range != null ? penalty_max_range.ToString() + "+" : max_range.ToString() + "+";
                            }
                            else if ( penalty_max_range != null )
                            {
                                theValue = (uint)max_range == (uint)penalty_max_range ? theValue + max_range.ToString() : theValue + penalty_max_range + "(" + max_range + ")";
                            }
                            else
                            {
                                theValue += max_range.ToString();
                            }
                        }
                    }

                    // result is set only when both range parameters were found; otherwise the raw
                    // lookup's result stands.
                    result = true;                        
                }
                else {
                    _log_error( theName, ability.id);
                }
            }
            break;

            case( "ability_text_description" ):
            {
                string descTag = ability.getDescriptionTag();
                theValue = Common.TextManager.Singleton.GetText(descTag);
                result = true;
            }
            break;

            default:
                // Any unlisted tag passes the raw value through ToString. On a failed lookup the
                // tag name itself becomes the text.
                if ( result )
                {
                    theValue = obj.ToString ();
                }
                else
                {
                    _log.Warn("Error parsing parameter {0}, ability {1} ", theName, ability.id);
                    theValue = theName;
                }
            break;
        }

        return result;
    }
}
