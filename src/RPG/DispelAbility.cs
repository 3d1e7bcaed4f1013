using System;
using System.Collections.Generic;
using Common.Logger;
using Copy;
using Storage;

namespace RPG
{
    /// <summary>
    /// Removes effects from a target. Its settings decide which effects qualify: all positive, all
    /// negative, or those of listed ability classes.
    /// </summary>
    public class DispelAbility : AbilityBase
    {
        private static readonly Logger _log = Logger.get(typeof(DispelAbility));
        public bool dispelPositive { get; private set; }
        public bool dispelNegative { get; private set; }
        public List<ClassAbility> dispelClassList { get; private set; }

        public DispelAbility()
            : base()
        {
            classAbility = ClassAbility.Dispel;
            dispelPositive = false;
            dispelNegative = false;
            // Null means no class was listed. It stays null until the first class flagged true is
            // read in loadAbilityData.
            dispelClassList = null;
        }

#region AbilityBase

        /// <summary>
        /// No field names of its own, so anything the base does not answer returns false.
        /// </summary>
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
                default:            return false;
            }
        }
#endregion

#region DispelAbility
        private static Logger _logger
        {
            get { return _log; }
        }

        /// <summary>
        /// Reads the "dispel" folder. Each item is a flag that is either a positive/negative switch
        /// or an ability class name. It fails on a missing or empty folder, or on any name that is
        /// not one of the allowed classes.
        /// </summary>
        public override bool loadAbilityData(CStorageFolder entry)
        {
            CStorageItem baseItemDispel = entry.GetItem("dispel");
            if (baseItemDispel == null)
            {
                _log.Error("DispelAbility.loadAbilityData(): Can't get item '{0}' from ability id={1}", "dispel", id);
                return false;
            }
            // A direct cast, so a "dispel" item that is not a folder throws instead of returning
            // false.
            CStorageFolder baseFolderDispel = (CStorageFolder)baseItemDispel;
            // получаем список пар<Имя элемента, Значение элемента> из папки по смещению
            if (baseFolderDispel.Items.Count <= 0)
            {
                _log.Error("DispelAbility.loadAbilityData(): Items for DispelAbility not found, ability id={0}", id);
                return false;
            }
            // перебираем эти элементы
            foreach (CStorageItem item in baseFolderDispel.Items)
            {
                // получаем имя элемента
                string itemName = item.Name;
                // получаем значение элемента
                bool itemValue = item.asBool();
                // Dispel-эффект положительный или отрицательный
                if (String.Compare(itemName, STR_DISPEL_NEGATIVE, true) == 0)
                {
                    // Name matching is case-insensitive, so "Negative" and "NEGATIVE" both set
                    // this flag.
                    dispelNegative = itemValue;
                }
                else if (String.Compare(itemName, STR_DISPEL_POSITIVE, true) == 0)
                {
                    dispelPositive = itemValue;
                }
                else
                {
                    // Dispel-эффект определённых классов
                    ClassAbility cAbility = ClassAbility.MAX_VAL;
                    // Для псевдо-имунитета и иммунитета структура одинакова
                    if (String.Compare(itemName, STR_FAKE_IMMUNE, true) == 0)
                    {
                        // The fake-immune name is mapped by hand before the general string lookup.
                        cAbility = ClassAbility.FakeControlImmune;
                    }
                    else
                    {
                        cAbility = strToClassAbility(itemName, false);
                    }

                    // Устанавливаем положительность эффекта
                    switch (cAbility)
                    {
                        case ClassAbility.Dot:
                        case ClassAbility.Hot:
                        case ClassAbility.Buff:
                        case ClassAbility.Debuff:
                        case ClassAbility.Control:
                        case ClassAbility.FakeControlImmune:
                            {
                                // для данного класса способностей указано true - выбираем такие эффекты
                                if (itemValue)
                                {
                                    // Если это первое срабатывание - выделяем память
                                    if (dispelClassList == null)
                                    {
                                        dispelClassList = new List<ClassAbility>();
                                    }
                                    // Записываем элемент в список для проверки
                                    dispelClassList.Add(cAbility);
                                }
                            }
                            // A class flagged false is accepted but not stored. Duplicate names
                            // are added twice, which is harmless for Contains.
                            break;
                        default:
                            {
                                // значение рассчитано некорректно - такое значение отсутствует
                                _showIncorrectVal<bool>(itemValue, itemName);
                                // One unknown class name fails the whole load, even if earlier
                                // items were applied.
                                return false;
                            }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Срабатывает данная способность на данный тип способности или нет.
        /// </summary>
        /// <param name="abil">Тип способности для проверки</param>
        /// <returns>Да или нет</returns>
        public bool isCanDispel(AbilityBase abil)
        {
            if (abil == null)
            {
                return false;
            }
            // Defence abilities are never dispelled, whatever the flags say.
            if (abil.classAbility == ClassAbility.Defence)
            {
                return false; // это у него блок - на этом ДИСПЕЛ сломается
            }
            // Passive abilities are skipped. FakeControlImmune is the only one allowed through,
            // even when inactive.
            if (!abil.isActive && abil.classAbility != ClassAbility.FakeControlImmune)
            {
                return false; // пассивку не убьёшь (кроме псевдо-имунитета)
            }
            // The positive and negative flags are checked before the class list. Either flag alone
            // is enough to match.
            if (dispelPositive && abil.isPositive)
            {
                return true; // данная способность убирает положительные эффекты и данная способность - положительна
            }
            if (dispelNegative && !abil.isPositive)
            {
                return true; // данная способность убирает отрицательные эффекты и данная способность - отрицательная
            }
            if (dispelClassList != null && dispelClassList.Contains(abil.classAbility))
            {
                return true; // данный клас способностей и способность принадлежит данному классу
            }
            return false;
        }

#endregion

#region AbilityBase

        protected override void _fillParamsForCopy(AbilityBase ab)
        {
            DispelAbility dAb = (DispelAbility)ab;

            dAb.dispelPositive = dispelPositive;
            dAb.dispelNegative = dispelNegative;
            // The list is copied, so adding to it at runtime does not change the template.
            dAb.dispelClassList = Copy.Copy.getListCopyStruct<ClassAbility>(dispelClassList);
        }

#endregion
    }
}
