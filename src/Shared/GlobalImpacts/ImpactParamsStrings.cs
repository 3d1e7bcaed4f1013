/*
 * Holds buff parameters as text, grouped by level name, and converts them on demand.
 * getImpactParamsByLevel creates a level's dictionary when it is missing, while the find and
 * get-as methods only read. The numeric getters return false and 0 when a value is absent or
 * empty. findNumericLevelsRange scans the level names that are one or two digits and reports the
 * lowest and highest.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;


namespace Shared.GlobalImpacts {
public class ImpactParamsStrings {

    /// <summary>
    /// Parameter names are stored in StringDictionary, which compares keys without regard to case.
    /// </summary>
    private Dictionary<string, StringDictionary> _impactParams = new Dictionary<string, StringDictionary>();


    public ImpactParamsStrings() {

    }

    public StringDictionary findImpactParamsByLevel(string strLevel) {

        StringDictionary outValue;

        _impactParams.TryGetValue(strLevel, out outValue);

        return outValue;
    }

    public StringDictionary getImpactParamsByLevel(string strLevel) {

        StringDictionary outValue;

        if (!_impactParams.TryGetValue(strLevel, out outValue)) {

            outValue = new StringDictionary();
            _impactParams.Add(strLevel, outValue);
        }

        return outValue;
    }

    public string getImpactParamAsString(string strLevel, string paramName) {

        string result = null;

        StringDictionary impactDictOnLevel;

        if (_impactParams.TryGetValue(strLevel, out impactDictOnLevel)) {

            if (impactDictOnLevel.ContainsKey(paramName)) {

                result = impactDictOnLevel[paramName];
            }
        }

        return result;
    }

    public bool getImpactParamAsDouble(string strLevel, string paramName, out double paramValue) {

        bool result = false;

        paramValue = 0;

        string strValue = getImpactParamAsString(strLevel, paramName);

        if (!string.IsNullOrEmpty(strValue)) {

            // XmlConvert uses the invariant XML number format, so 1.5 parses but 1,5 throws
            // FormatException instead of returning false.
            paramValue = XmlConvert.ToDouble(strValue);
            result = true;
        }

        return result;
    }

    public bool getImpactParamAsInteger(string strLevel, string paramName, out int paramValue) {

        bool result = false;

        paramValue = 0;

        string strValue = getImpactParamAsString(strLevel, paramName);

        if (!string.IsNullOrEmpty(strValue)) {

            paramValue = XmlConvert.ToInt32(strValue);
            result = true;
        }

        return result;
    }


    public bool findNumericLevelsRange(out uint levelMin, out uint levelMax) {

        levelMin = uint.MaxValue;
        levelMax = 0;

        foreach (var strLevel in _impactParams.Keys) {

            if (_checkIsLevelNumber(strLevel)) {

                uint outValue = XmlConvert.ToUInt32(strLevel);
                levelMin = Math.Min(levelMin, outValue);
                levelMax = Math.Max(levelMax, outValue);
            }
        }

        // Levels 1, 2 and 10 give min 1, max 10 and true. No numeric level at all, or only level
        // 0, gives false.
        return levelMin != uint.MaxValue && levelMax != 0;
    }

    public Dictionary<string, StringDictionary>.KeyCollection getLevelsNamesList() {
        return _impactParams.Keys;
    }

    private static bool _checkIsLevelNumber(string str) {

        bool result = false;

        // A length below 3 limits numeric levels to 0 through 99, so a name like 100 is treated as
        // non-numeric.
        if (!string.IsNullOrEmpty(str) && str.Length < 3) {

            result = true;

            foreach (char ch in str) {
                if (!Char.IsDigit(ch)) {
                    result = false;
                    break;
                }
            }
        }

        return result;
    }

}


}
