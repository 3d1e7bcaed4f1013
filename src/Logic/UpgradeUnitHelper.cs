using System;
using System.Collections.Generic;

using Common;
using DataStructs;
using DataStructs.UpgradeUnit;
using RPG;

namespace Logic
{
    /// <summary>
    /// Texts of a creature's upgrade level: its parameter changes ("UU_Param_&lt;param&gt;" with
    /// the signed value), its ability upgrades and the tooltips of the upgrade button.
    /// </summary>
    public static class UpgradeUnitHelper
    {
        private const string PARAM_ICON_PATH = "textures/interface/common/icons/param_";

        /// <summary>
        /// One line for a parameter change, e.g. "+5 Attack"; imageId is the parameter's icon.
        /// </summary>
        public static string getUnitParamDesc(UpgradeDescOneLevel.Pair d, out string imageId)
        {
            imageId = PARAM_ICON_PATH + d.prm.ToString().ToLower();
            return TextManager.Singleton.ParseAndFormat("UU_Param_" + d.prm.ToString(), _sign(d.val), Math.Abs(d.val));
        }

        public static string getTagParamTooltip(RpgParams prm)
        {
            return "UU_ParamTooltip_" + prm.ToString();
        }

        /// <summary>
        /// The lines of an ability's upgrade to the level d names; null when the ability has no
        /// such level.
        /// </summary>
        public static List<string> getUpgrAbilParamDesc(UpgradeDescOneLevel.UpgrAbil d, UpgradeAbilityManager.FormatMethod formatMethod)
        {
            UpgradeAbilityData data = UpgradeAbilityManager.getDataForAbility(d.abilityId);
            if (data == null || d.upgradeLevel <= 0)
                return null;
            UpgradeAbilityData.OneLevel level = data.getUpgradeDataByLevel((uint)d.upgradeLevel);
            if (level == null)
                return null;
            return UpgradeAbilityManager.getUpgradeParamDescr(level.listParams, formatMethod);
        }

        /// <summary>
        /// Every change of the level, one a line: parameters first, then abilities.
        /// </summary>
        public static string getUpgradedParams(UpgradeDescOneLevel desc, ArmyUnit creatureDesc)
        {
            if (desc == null)
                return string.Empty;

            List<string> lines = new List<string>();
            if (desc.listParams != null)
            {
                foreach (UpgradeDescOneLevel.Pair pair in desc.listParams)
                {
                    string imageId;
                    lines.Add(getUnitParamDesc(pair, out imageId));
                }
            }
            if (desc.listAbilityUpgrades != null && creatureDesc != null)
            {
                foreach (UpgradeDescOneLevel.UpgrAbil abil in desc.listAbilityUpgrades)
                {
                    AbilityBase parentAbil;
                    AbilityBase childAbil;
                    creatureDesc.getInstanceAbilityByIdEx(abil.abilityId, out parentAbil, out childAbil);
                    string abilName = parentAbil == null ? string.Empty : parentAbil.getNameTag();
                    List<string> abilLines = getUpgrAbilParamDesc(abil, delegate(string sign, string value, string name)
                    {
                        return TextManager.Singleton.ParseAndFormat("UU_AbilityUpgradeDescr", abilName, sign, value, name);
                    });
                    if (abilLines != null)
                        lines.AddRange(abilLines);
                }
            }
            return string.Join("\n", lines.ToArray());
        }

        /// <summary>
        /// The upgrade button's tooltip: the next level's changes and cost while an upgrade is
        /// available, otherwise the text of the state ("UU_Tooltip_&lt;state&gt;").
        /// </summary>
        public static string getTooltipString(UpgradeDescOneLevel upgradeLevel, UpgradeUnitState state, ArmyUnit unitDesc)
        {
            if (state == UpgradeUnitState.Active && upgradeLevel != null)
                return TextManager.Singleton.ParseAndFormat("UU_Tooltip_Active", getUpgradedParams(upgradeLevel, unitDesc), upgradeLevel.cost);
            return TextManager.Singleton.ParseAndFormat("UU_Tooltip_" + state.ToString());
        }

        private static string _sign(int value)
        {
            return value < 0 ? "-" : "+";
        }
    }
}
