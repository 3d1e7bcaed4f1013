/*
 * A passive ability that fires an action when a condition holds, with both chosen from a
 * passive-attack subfolder. loadAbilityData first reads a not-activated flag from the ability
 * entry itself, and if that flag is set it stops with success, loading no condition and no action.
 * Otherwise _loadCondition picks the first condition that applies, in a fixed priority order, and
 * _loadAction picks the first nonzero action value. Each of these sets only the fields its choice
 * needs. The chosen pair goes into condActionPair, and getContextParam answers its two names only
 * when the stored action matches. Copying rebuilds both lists element by element, so copy and
 * source share no list.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    public class PassiveAttackAbility : AbilityBase
    {
        private const string FN_PRM = "passive_attack_param_val";
        private const string FN_ABIL = "passive_attack_activate_abil";

        private static readonly Logger _log = Logger.get(typeof(PassiveAttackAbility));
        /// <summary>
        /// When true, condActionPair keeps its default, whose key is Always and whose value is
        /// ChangedRpgParam, because both are the first enum members.
        /// </summary>
        public bool notActivated { get; private set; }
        /// <summary>
        /// Lower-cased at load, so the stored group is always lower case.
        /// </summary>
        public string group { get; private set; }
        /// <summary>
        /// Holds only nonzero ability ids. It stays null unless the affected-ability branch of
        /// _loadCondition ran.
        /// </summary>
        public List<uint> listAffectedAbilities { get; private set; }
        /// <summary>
        /// A nonzero value selects the HealhLessOrEqal condition, and 0 means unset.
        /// </summary>
        public int relativeHealth { get; private set; }
        /// <summary>
        /// Holds only names that parsed to a ControlType. It stays null unless the control branch
        /// of _loadCondition ran.
        /// </summary>
        public List<ControlType> listAffectedControl { get; private set; }

        /// <summary>
        /// The key names the parameter that is changed, and the value is the signed amount.
        /// </summary>
        public KeyValuePair<RpgParams, int> changedRpgParam { get; private set; }
        /// <summary>
        /// Zero means no ability id was set.
        /// </summary>
        public uint activateAbilityId { get; private set; }

        /// <summary>
        /// MAX_VAL marks a condition that could not be loaded, and the load fails on it.
        /// </summary>
        public enum CondActivatePassive
        {
            Always,
            Group,
            AffectedAbility,
            HealhLessOrEqal,
            AffectedControl,
            MAX_VAL
        }

        /// <summary>
        /// MAX_VAL marks an action that could not be loaded, and the load fails on it.
        /// </summary>
        public enum ActionActivatePassive
        {
            ChangedRpgParam,
            ActivateAbility,
            MAX_VAL
        }

        /// <summary>
        /// The key is the chosen condition and the value is the chosen action. Both are set
        /// together, only when loading fully succeeds.
        /// </summary>
        public KeyValuePair<CondActivatePassive, ActionActivatePassive> condActionPair { get; private set; }

        public PassiveAttackAbility()
            : base()
        {
            group = string.Empty;
            listAffectedAbilities = null;
            relativeHealth = 0;
            listAffectedControl = null;
            activateAbilityId = 0u;
        }

#region AbilityBase
        public override bool getContextParam(string fieldName, ref object result)
        {
            if (base.getContextParam(fieldName, ref result))
            {
                return true;
            }
            if (string.IsNullOrEmpty(fieldName))
            {
                return false;
            }

            switch (fieldName)
            {
                case FN_PRM:
                    {
                        if (condActionPair.Value == ActionActivatePassive.ChangedRpgParam)
                        {
                            // The magnitude is returned, so a stored attack change of -15 reads as
                            // 15.
                            result = Math.Abs(changedRpgParam.Value);
                        }
                        else
                        {
                            // Returning false here leaves result untouched when the action is of
                            // the other kind.
                            return false;
                        }
                    }
                    break;
                case FN_ABIL:
                    {
                        if (condActionPair.Value == ActionActivatePassive.ActivateAbility)
                        {
                            result = activateAbilityId;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    break;
                default:
                    return false;
            }
            return true;
        }

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            PassiveAttackAbility paAb = (PassiveAttackAbility)ab;

            paAb.group = group;
            // A null list stays null in the copy, so the copy still shows which condition branch
            // never ran.
            if (listAffectedAbilities == null)
            {
                paAb.listAffectedAbilities = null;
            }
            else
            {
                int len = listAffectedAbilities.Count;
                paAb.listAffectedAbilities = new List<uint>(len);
                for (int i = 0; i < len; i++)
                {
                    paAb.listAffectedAbilities.Add(listAffectedAbilities[i]);
                }
            }
            paAb.relativeHealth = relativeHealth;
            if (listAffectedControl == null)
            {
                paAb.listAffectedControl = null;
            }
            else
            {
                int len = listAffectedControl.Count;
                paAb.listAffectedControl = new List<ControlType>(len);
                for (int i = 0; i < len; i++)
                {
                    paAb.listAffectedControl.Add(listAffectedControl[i]);
                }
            }
            // KeyValuePair is a struct, so this assignment copies the pair.
            paAb.changedRpgParam = changedRpgParam;
            paAb.activateAbilityId = activateAbilityId;
            paAb.condActionPair = condActionPair;
            paAb.notActivated = notActivated;
        }
#endregion

#region PassiveAttackAbility
        public override bool loadAbilityData(CStorageFolder entry)
        {
            CStorageItem baseItemPA = entry.GetItem(STR_PASSIVE_ATTACK);
            if (baseItemPA == null)
            {
                _log.Error("Can't get item '{1}' from ability id={0}", id, STR_PASSIVE_ATTACK);
                return false;
            }
            CStorageFolder pasAttFolder = (CStorageFolder)baseItemPA;
            // The flag is read from the entry, not from the passive-attack folder. That folder
            // must still exist, or the load has already failed above.
            notActivated = entry.GetItemAsBool(STR_PASSIVE_NAME_ATTACKNOTACTIVATED);
            if (notActivated)
            {
                return true;
            }

            // Condition fields are assigned while the condition is being chosen, so a later
            // failure can leave some of them filled.
            CondActivatePassive condActivateCodition = _loadCondition(pasAttFolder);
            if ( condActivateCodition == CondActivatePassive.MAX_VAL)
            {
                _log.Error("Can't load condition for '{0}', abilityId={1}.", ToString(), id  );
                return false;
            }

            ActionActivatePassive action = _loadAction(pasAttFolder);
            if (action == ActionActivatePassive.MAX_VAL)
            {
                _log.Error("Can't load action for '{0}', abilityId={1}.", ToString(), id  );
                return false;
            }

            condActionPair = new KeyValuePair<CondActivatePassive, ActionActivatePassive>(condActivateCodition, action);

            return true;
        }

        private CondActivatePassive _loadCondition(CStorageFolder data)
        {
            // Priority is always, then group, then health, then affected abilities, then affected
            // controls. The first one found wins, and the rest are not read.
            bool alwaysCond = data.GetItemAsBool(STR_PASSIVE_NAME_ATTACKANYTIME);
            if (alwaysCond)
            {
                return CondActivatePassive.Always;
            }

            // A missing or empty group falls through to the next condition, leaving group empty.
            group = data.GetItemAsString(STR_PASSIVE_NAME_ATTACKGROUP, string.Empty);
            if (!string.IsNullOrEmpty(group))
            {
                group = group.ToLower();
                return CondActivatePassive.Group;
            }

            // Any nonzero value counts, including negative ones.
            relativeHealth = data.GetItemAsInt(STR_PASSIVE_NAME_ATTACKHEALTH, 0);
            if (relativeHealth != 0)
            {
                return CondActivatePassive.HealhLessOrEqal;
            }
            
            // A missing affected-abilities item is an error. An empty folder, by contrast, falls
            // through to the control list.
            CStorageItem baseItemAffectedAbilities = data.GetItem(STR_PASSIVE_NAME_ATTACKDOTHOTBUFFDEBUFF);
            if (baseItemAffectedAbilities == null)
            {
                _log.Error("Can't get item '{1}' from ability id={0}", id, STR_PASSIVE_NAME_ATTACKDOTHOTBUFFDEBUFF);
                return CondActivatePassive.MAX_VAL;
            }
            CStorageFolder affectedAbarray = (CStorageFolder)baseItemAffectedAbilities;
            // Zero ids are skipped, so [0, 12, 0] gives [12]. If every id is zero, the list stays
            // allocated but empty and the control list is checked next.
            if (affectedAbarray.Count > 0)
            {
                listAffectedAbilities = new List<uint>(affectedAbarray.Count);
                for (int ii = 0; ii < affectedAbarray.Count; ii++)
                {
                    uint tTalentID = affectedAbarray.GetItem(ii).asUInt();
                    if (tTalentID == 0)
                    {
                        continue;
                    }
                    listAffectedAbilities.Add(tTalentID);
                }
                if (listAffectedAbilities.Count > 0)
                {
                    return CondActivatePassive.AffectedAbility;
                }
            }

            // A missing affected-control item is an error, even when the ability list was present
            // but held only zeros.
            CStorageItem baseItemAffectedControl = data.GetItem(STR_PASSIVE_NAME_ATTACKCONTROL);
            if (baseItemAffectedControl == null)
            {
                _log.Error("Can't get item '{1}' from ability id={0}", id, STR_PASSIVE_NAME_ATTACKCONTROL);
                return CondActivatePassive.MAX_VAL;
            }
            CStorageFolder affectedCarray = (CStorageFolder)baseItemAffectedControl;
            if (affectedCarray.Count > 0)
            {
                listAffectedControl = new List<ControlType>(affectedCarray.Count);
                for (int ii = 0; ii < affectedCarray.Count; ii++)
                {
                    // Names that do not parse are logged and skipped. If none parse, the list
                    // stays allocated but empty and the load fails below.
                    ControlType tTalentID = strToControlType(affectedCarray.GetItem(ii).asString());
                    if (tTalentID == ControlType.MAX_VAL)
                    {
                        _log.Error("Error cast string to 'ControlType', abilityId={0}", id);
                        continue;
                    }
                    listAffectedControl.Add(tTalentID);
                }
                if (listAffectedControl.Count > 0)
                {
                    return CondActivatePassive.AffectedControl;
                }
            }

            // Reached when no condition item held a usable value.
            _log.Error("Not set condition for abilityId={0}", id);
            return CondActivatePassive.MAX_VAL;
        }

        private ActionActivatePassive _loadAction(CStorageFolder data)
        {
            // The order is attack, damage, heal, then ability id, and the first nonzero value
            // wins. With attack 0, damage 5 and heal 3, the result is DamageSize 5 and the heal
            // value is ignored.
            int parameter = data.GetItemAsInt(STR_PASSIVE_NAME_ATTACKATTACK, 0);
            if (parameter != 0)
            {
                changedRpgParam = new KeyValuePair<RpgParams, int>(RpgParams.Attack, parameter);
                return ActionActivatePassive.ChangedRpgParam;
            }

            parameter = data.GetItemAsInt(STR_PASSIVE_NAME_ATTACKDAMAGE, 0);
            if (parameter != 0)
            {
                changedRpgParam = new KeyValuePair<RpgParams, int>(RpgParams.DamageSize, parameter);
                return ActionActivatePassive.ChangedRpgParam;
            }

            parameter = data.GetItemAsInt(STR_PASSIVE_NAME_ATTACKHEAL, 0);
            if (parameter != 0)
            {
                changedRpgParam = new KeyValuePair<RpgParams, int>(RpgParams.HealSize, parameter);
                return ActionActivatePassive.ChangedRpgParam;
            }

            activateAbilityId = data.GetItemAsUInt(STR_PASSIVE_NAME_ATTACKABILITY, 0);
            if (activateAbilityId != 0)
            {
                return ActionActivatePassive.ActivateAbility;
            }

            // All four values were zero or missing.
            return ActionActivatePassive.MAX_VAL;
        }
#endregion
    }
}
