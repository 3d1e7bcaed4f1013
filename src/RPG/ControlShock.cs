/*
 * Control ability of type Shock that adds two settings on top of ControlAbility: the name of a
 * permanent effect and whether damage removes the shock. loadAbilityData reads them from the
 * storage folder after the base data loads, and _fillParamsForCopy carries them into copies, so a
 * new field needs handling in both places.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Common.Logger;
using Storage;

namespace RPG
{
    /// <summary>
    ///     Класс содержит данные и поведение умения воздействия на управление бойца. Управление - встряска
    /// </summary>
    public class ControlShock : ControlAbility
    {
        #region EDITOR BEHAVIOUR

        /// <summary>
        /// Empty by default; loading also falls back to empty when the storage item is missing.
        /// </summary>
        public string permanentEffect = string.Empty;
        public bool removeByDamage;

        #endregion

        #region FIELDS KEYS

        private static Dictionary<string, int> fieldKeys;

        #endregion

        #region FIELDS CODE

        private static readonly Logger _log = Logger.get(typeof (ControlShock));

        #endregion

        #region CONSTRUCT

        public ControlShock()
        {
            type = ControlType.Shock;
        }

        #endregion

        #region Public Interface

        #region CONTEXT PARAMS

        /// <summary>
        /// Adds no parameter names of its own: any name the base class does not resolve, including
        /// null or empty, returns false with result unchanged.
        /// </summary>
        public override bool getContextParam(string fieldName, ref object result)
        {
            if (base.getContextParam(fieldName, ref result)) return true;
            if (string.IsNullOrEmpty(fieldName)) return false;
            switch (fieldName)
            {
                default:
                    return false;
            }
        }

        #endregion

        #region ABILITY DATA

        /// <summary>
        ///     Загружает параметры умения из папки хранилища
        /// </summary>
        /// <param name="entry">Папка хранилища с данными умения</param>
        /// <returns></returns>
        public override bool loadAbilityData(CStorageFolder entry)
        {
            // Base data must load first; if it fails, the control settings are not read at all.
            if (!base.loadAbilityData(entry)) return false;
            CStorageFolder nav = entry.GetFolder(STR_CONTROL);
            if (nav != null)
            {
                permanentEffect = nav.GetItemAsString(STR_CONTROL_PERMANENT_EFFECT, string.Empty);
                removeByDamage = nav.GetItemAsBool(STR_CONTROL_REMOVE_BY_DAMAGE);
                return true;
            }
            // Without the control folder the method logs and returns false, leaving
            // permanentEffect and removeByDamage at their previous values.
            _log.Error("Can't get folder '{0}' for ControlShock ability, from ability id={1}", STR_CONTROL, id);
            return false;
        }

        #endregion

        #region COPY - FACTORY METHOD

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            base._fillParamsForCopy(ab);
            // The cast assumes the copy target is a ControlShock; any other type throws
            // InvalidCastException.
            var abl = (ControlShock) ab;
            abl.permanentEffect = permanentEffect;
            abl.removeByDamage = removeByDamage;
        }

        #endregion

        #endregion
    }
}
