/*
 * Builds, once in the static constructor, lookup tables of texture paths under the arena unit-data
 * folder: one path per upgrade level from 0 to 15, and for each unit class one path per tier. The
 * getters index these tables. On out-of-range or missing input they log an error and return an
 * empty string instead of throwing. ImageIdByTier uses the outer class's logger and path prefix,
 * and builds its full paths when it is created.
 */
using System.Collections.Generic;

using Common.Logger;

using Units;

namespace HelperData
{
    // Helper class for UnitData image info
    public static class UnitDataHelper
    {
        /// <summary>
        /// Highest upgrade level with an image; the upgrade table holds levels 0 through 15, so it
        /// has 16 entries.
        /// </summary>
        private const int _maxUpgradesCount = 15;
        private const string UnitByClassIconPath = "textures/interface/arena/unitdata/";
        private static Logger _log;

        // Image info list for unit upgrades
        private static List<string> _imageIdByUpgradeLevel;

        // Image info list for unit classes, stored into array withc is indexed with UnitClass enumeration
        private static ImageIdByTier[] _imageIdClassList;

        #region constructor

        /// <summary>
        /// Fills both tables before any getter can run, building the class table first.
        /// </summary>
        static UnitDataHelper()
        {
            _log = Logger.@get(typeof (UnitDataHelper));

            _imageIdByUpgradeLevel = null;
            _imageIdClassList = null;

            _initImageIdByClass();
            _initImageIdByUpgradeLevel();
        }

        #endregion

        /// <summary>
        /// Maps a level straight to its path, e.g. 3 gives
        /// "textures/interface/arena/unitdata/upg3". A level of 16 or more logs an error and
        /// returns an empty string. The parameter is unsigned, so only the upper bound is checked.
        /// </summary>
        public static string getUpgradeImageId(uint upgradeLvl)
        {
            if (upgradeLvl >= _imageIdByUpgradeLevel.Count)
            {
                _log.Error("getUpgradeImageId(): Can't get image by upgrade level = {0}", upgradeLvl);
                return string.Empty;
            }

            return _imageIdByUpgradeLevel[(int) upgradeLvl];
        }

        private static void _initImageIdByUpgradeLevel()
        {
            _imageIdByUpgradeLevel = new List<string>(_maxUpgradesCount + 1);

            for (int i = 0; i <= _maxUpgradesCount; ++i)
            {
                _imageIdByUpgradeLevel.Add(UnitByClassIconPath + "upg" + i);
            }
        }

        /// <summary>
        /// Makes three checks in turn: the class index is in range, the class has an entry, and the
        /// tier gives a non-empty path. The first two return an empty string. The third logs but
        /// returns whatever the tier lookup gave, which is null for a tier slot that was never
        /// filled. Example: Mage with T2 gives "textures/interface/arena/unitdata/klass_mage_tir2".
        /// </summary>
        public static string getClassImageId(UnitClass unitClass, UnitTir unitTier)
        {
            if (unitClass < 0 || (int) unitClass >= _imageIdClassList.Length)
            {
                _log.Error("getClassImageId(): Can't get imageId by class='{0}'.", unitClass);
                return string.Empty;
            }

            ImageIdByTier imgByTier = _imageIdClassList[(int) unitClass];
            if (imgByTier == null)
            {
                _log.Error("getClassImageId(): Data for class='{0}' not found.", unitClass);
                return string.Empty;
            }

            string imgPath = imgByTier.getDataByTier(unitTier);
            if (string.IsNullOrEmpty(imgPath))
                _log.Error("getClassImageId(): Can't get imageId, class='{0}', tier='{1}'", unitClass, unitTier);
            
            return imgPath;
        }

        private static void _initImageIdByClass()
        {
            // The array length is UnitClass.MAX_VAL. Slots for classes not assigned below stay
            // null, and getClassImageId reports them as not found.
            _imageIdClassList = new ImageIdByTier[(int) UnitClass.MAX_VAL];

            // Note: keep strong order!
            _imageIdClassList[(int) UnitClass.Defender] = new ImageIdByTier("klass_defender_tir1", "klass_defender_tir2",
                                                                            "klass_defender_tir3");

            _imageIdClassList[(int) UnitClass.Gunner] = new ImageIdByTier("klass_gunner_tir1", "klass_gunner_tir2",
                                                                          "klass_gunner_tir3");

            _imageIdClassList[(int) UnitClass.Mage] = new ImageIdByTier("klass_mage_tir1", "klass_mage_tir2",
                                                                        "klass_mage_tir3");

            _imageIdClassList[(int) UnitClass.Support] = new ImageIdByTier("klass_support_tir1", "klass_support_tir2",
                                                                           "klass_support_tir3");

            _imageIdClassList[(int) UnitClass.Warrior] = new ImageIdByTier("klass_warrior_tir1", "klass_warrior_tir2",
                                                                           "klass_warrior_tir3");
        }

        // Helper class for storing image Id by unit tier
        private class ImageIdByTier
        {
            private string[] _imgByTier;

            /// <summary>
            /// The slot count is UnitTir.MAX_VAL; only T1, T2 and T3 are filled, each with the
            /// folder prefix added.
            /// </summary>
            public ImageIdByTier(string tier1Img, string tier2Img, string tier3Img)
            {
                _imgByTier = new string[(int) UnitTir.MAX_VAL];
                _imgByTier[(int) UnitTir.T1] = UnitByClassIconPath + tier1Img;
                _imgByTier[(int) UnitTir.T2] = UnitByClassIconPath + tier2Img;
                _imgByTier[(int) UnitTir.T3] = UnitByClassIconPath + tier3Img;
            }

            /// <summary>
            /// An out-of-range tier logs and returns an empty string; an in-range slot that was
            /// never filled returns null.
            /// </summary>
            public string getDataByTier(UnitTir unitTier)
            {
                if (unitTier < 0 || (int) unitTier >= _imgByTier.Length)
                {
                    _log.Error("ImageIdByTier.getDataByTier(): Can't get imageId by tier='{0}' not found.", unitTier);
                    return string.Empty;
                }

                return _imgByTier[(int) unitTier];
            }
        }
    }
}
