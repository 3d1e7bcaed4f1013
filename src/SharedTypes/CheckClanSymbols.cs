namespace SharedTypes
{
    using System.Collections.Generic;

    /// <summary>
    /// Checks clan names and the message of the day against the length limits in the session's base
    /// coefficients and against an allowed character set.
    /// </summary>
    public static class CheckClanSymbols
    {
        /// <summary>
        /// Brackets and braces are refused even in extended mode, where other punctuation is
        /// allowed.
        /// </summary>
        private static List<char> _extChar = new List<char> {'[', ']', '{', '}'};

        #region Создание клана

        private const char _spaceBar = ' ';

        /// <summary>
        /// Метод для проверки имён клана.
        /// </summary>
        /// <param name="fullName"> Полное имя клана </param>
        /// <param name="shortName"> Короткое имя клана </param>
        /// <param name="forCreate"> true - происходит попытка создать новый клан, false - попытка обновить информацию о текущем клане </param>
        /// <returns> true - в случае удачной проверки имен </returns>
        public static bool checkClanNames(string fullName, string shortName, bool forCreate)
        {
            // Creating a clan needs both names valid. When updating, an empty name means that
            // field is left unchanged and is not checked.
            if (forCreate) // новый клан
                return checkFullName(fullName) && checkShortName(shortName);

            if (string.IsNullOrEmpty(fullName))
                return checkShortName(shortName); // если полное имя не задано - проверяем только короткое имя

            if (!checkFullName(fullName))
                return false;

            if (string.IsNullOrEmpty(shortName))
                return true;

            return checkShortName(shortName);
        }

        /// <summary>
        /// Проверяет полное имя клана.
        /// </summary>
        /// <param name="name"> Полное имя клана </param>
        public static bool checkFullName(string name)
        {
            bool result = false;
            if (string.IsNullOrEmpty(name))
                return result;

            int min = _getBaseCoeff().clan_fullNameSymbolsMinCount;
            int max = _getBaseCoeff().clan_fullNameSymbolsMaxCount;
            // The length is counted in UTF-16 code units, so characters outside the BMP count as
            // two.
            if (checkNameLength(name.Length, min, max) && cheskString(name)) result = true;
            return result;
        }

        /// <summary>
        /// Проверяет короткое имя клана.
        /// </summary>
        /// <param name="name"> Короткое имя клана </param>
        public static bool checkShortName(string name)
        {
            bool result = false;
            if (string.IsNullOrEmpty(name))
                return result;

            int min = _getBaseCoeff().clan_shortNameSymbolsMinCount;
            int max = _getBaseCoeff().clan_shortNameSymbolsMaxCount;
            if (checkNameLength(name.Length, min, max) && cheskString(name)) result = true;
            return result;
        }

        /// <summary>
        /// Проверка текущей длины имени.
        /// </summary>
        /// <param name="currLen"> Текущая длина имени </param>
        /// <param name="minLen"> Минимальное количество символов в имени </param>
        /// <param name="maxLen"> Максимальное количество символов в имени </param>
        public static bool checkNameLength(int currLen, int minLen, int maxLen)
        {
            return currLen >= minLen && currLen <= maxLen;
        }

        /// <summary>
        /// Проверка сообщения дня
        /// </summary>
        public static bool checkMsgOfTheDay(string msg)
        {
            bool result = false;
            if (string.IsNullOrEmpty(msg))
                return result;
            if (msg.Length > _getBaseCoeff().clan_maxLengthMsgOfTheDay)
                return result;
            result = cheskString(msg, true);
            return result;
        }

        /// <summary>
        /// Проверка, подходит ли символ
        /// </summary>
        public static bool checkChar(char ch, bool isExtended)
        {
            bool result = false;
            // Letters, digits and a plain space are always allowed. Tabs and other whitespace are
            // not.
            if (char.IsLetterOrDigit(ch) || ch == _spaceBar)
                result = true;
            else if (isExtended && char.IsPunctuation(ch) && !_extChar.Contains(ch))
                result = true;
            else
                result = false;
            return result;
        }

        /// <summary>
        /// Проверка строки на наличие недопустимых символов.
        /// </summary>
        /// <param name="text"> Строка для проверки </param>
        public static bool cheskString(string text, bool isExtended = false)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            int strLen = text.Length;
            for (int i = 0; i < strLen; ++i)
            {
                if (!checkChar(text[i], isExtended))
                    return false;
            }

            return true;
        }

        private static Logic.BaseCoefficients _getBaseCoeff()
        {
            // Needs a live game session; calling this before one exists would fail.
            return GameCore.getSession().baseCoefficients;
        }

        #endregion
    }
}
