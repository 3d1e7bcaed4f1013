/*
 * Control ability of type Stun, built the same way as ControlShock: it adds a permanent effect
 * name and a remove-on-damage flag to ControlAbility. loadAbilityData reads both from the storage
 * folder once the base data has loaded, and _fillParamsForCopy copies them, so any new field needs
 * handling in both.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Common.Logger;
using Storage;

namespace RPG
{
    /// <summary>
    ///     Класс воздействия на управление - статус
    /// </summary>
    public class ControlStun : ControlAbility
    {
        #region EDITOR BEHAVIOUR

        /// <summary>
        /// Empty by default, and loading falls back to empty when the storage item is absent.
        /// </summary>
        public string permanentEffect = string.Empty;
        public bool removeByDamage;

        #endregion

        #region FIELDS KEYS

        private static Dictionary<string, int> fieldKeys;

        #endregion

        #region FIELDS CODE

        private static readonly Logger _log = Logger.get(typeof (ControlStun));

        #endregion

        #region CONSTRUCT

        public ControlStun()
        {
            type = ControlType.Stun;
        }

        #endregion

        #region Public Interface

        #region CONTEXT PARAMS

        /// <summary>
        /// Resolves no names itself; whatever the base class does not handle, null and empty
        /// included, returns false and leaves result unchanged.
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
            // Base loading must succeed first; on failure the stun settings are skipped.
            if (!base.loadAbilityData(entry)) return false;
            CStorageFolder nav = entry.GetFolder(STR_CONTROL);
            if (nav != null)
            {
                permanentEffect = nav.GetItemAsString(STR_CONTROL_PERMANENT_EFFECT, string.Empty);
                removeByDamage = nav.GetItemAsBool(STR_CONTROL_REMOVE_BY_DAMAGE);
                return true;
            }
            // When the control folder is missing, the error is logged and false returned, with the
            // two fields keeping their previous values.
            _log.Error("Can't get folder '{0}' for ControlStun ability, from ability id={1}", STR_CONTROL, id);
            return false;
        }

        #endregion

        #region COPY - FACTORY METHOD

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            base._fillParamsForCopy(ab);
            // Assumes the copy target is a ControlStun; another type throws InvalidCastException.
            var abl = (ControlStun) ab;
            abl.permanentEffect = permanentEffect;
            abl.removeByDamage = removeByDamage;
        }

        #endregion

        #endregion
    }
}
