/*
 * Builds directory names by joining a platform prefix directly to a fixed base name, with no
 * separator; for example, AT_ANDROID gives "AndroidApplication". AppDir picks the prefix from the
 * androidTarget field, while BundlesDir picks it from the VideoChip flags and does not read that
 * field.
 */
using UnityEngine;

namespace Common
{
	public static class PlatformDependentDirs
	{
		//------------------------------------------------------------------------
		// Public Data Types
		//------------------------------------------------------------------------
		public enum AndroidTarget
		{
			AT_TEGRA = 0,
			AT_POWER_VR,
			AT_ANDROID,
			AT_AMAZON,
			/// <summary>
			/// AT_ALL shares the AT_ANDROID value, so in the AppDir switch it selects the same
			/// prefix.
			/// </summary>
			AT_ALL = AT_ANDROID
		};

		//------------------------------------------------------------------------
		// Public Properties
		//------------------------------------------------------------------------
		public static string AppDir
		{
			get
			{
				switch(androidTarget)
				{
					case AndroidTarget.AT_TEGRA: return prefTegra + AppDirBase;
					case AndroidTarget.AT_POWER_VR: return prefPowerVR + AppDirBase;
					case AndroidTarget.AT_AMAZON: return prefAmazon + AppDirBase;
					case AndroidTarget.AT_ANDROID: return prefAndroid + AppDirBase;
					// Reached only for integers cast to AndroidTarget that match no defined value.
					default: return prefAndroid + AppDirBase;
				}
			}
		}

		public static string BundlesDir
		{
			get
			{
				// The flags are tested in order, so when several are true the earlier branch wins;
				// when none is true, the Android prefix is used.
				if(VideoChip.isTegra)
				{
					return prefTegra + BundlesDirBase;
				}
				else if(VideoChip.isAmazon)
				{
					return prefAmazon + BundlesDirBase;
				}
                else if (VideoChip.isPowerVR)
                {
                    return prefPowerVR + BundlesDirBase;
                }
				else
				{
					return prefAndroid + BundlesDirBase;
				}
			}
		}

		//------------------------------------------------------------------------
		// Public Members
		//------------------------------------------------------------------------
		public static AndroidTarget androidTarget = AndroidTarget.AT_ANDROID;

		//------------------------------------------------------------------------
		// Private/Protected Methods
		//------------------------------------------------------------------------

		//------------------------------------------------------------------------
		// Constants
		//------------------------------------------------------------------------
		private const string AppDirBase = "Application";
		private const string BundlesDirBase = "AssetBundles";

		private const string prefTegra = "Tegra";
		private const string prefPowerVR = "PowerVR";
		private const string prefAndroid = "Android";
		private const string prefAmazon = "Amazon";
		//------------------------------------------------------------------------
		// Static Members
		//------------------------------------------------------------------------
	}
}
