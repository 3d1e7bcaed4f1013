/*
 * Supplies the folder prefixes that ResourcesEx prepends for platform-dependent resource paths.
 * getPlatformPrefix always returns the Android prefix, "Tablets/". The opponent list is the fixed
 * "PC_Web/".
 */
using UnityEngine;


using Storage;
	
public static class PlatformDefiner
{
    /// <summary>
    /// ResourcesEx uses this for every platform-dependent lookup, turning "ui/star" into
    /// "Tablets/ui/star".
    /// </summary>
    public static string getPlatformPrefix()
    {
        return _androidPlatformPrefix;
    }

    public static string[] getOpponentPlatformPrefixes()
    {
        return new string[] { "PC_Web/" };
    }

    #region PC WEB resources paths
    public const string PcWebFolderName = "PC_Web";
    #endregion
    #region ANDROID resources paths
    public const string AndroidFolderName = "Tablets";
    /// <summary>
    /// Android and iPad share one folder name, so their prefixes are equal.
    /// </summary>
    public const string IPadFolderName = "Tablets";
    #endregion
    #region DESKTOP resources paths
    public const string DesktopFolderName = "PC_Web";
    #endregion

    #region PC WEB paths prefixes
    private const string _pcWebPlatformPrefix = PlatformDefiner.PcWebFolderName + "/";
    #endregion
    #region ANDROID paths prefixes
    private const string _androidPlatformPrefix = AndroidFolderName + "/";
    #endregion
    #region IPAD paths prefixes
    private const string _iPadPlatformPrefix = IPadFolderName + "/";
    #endregion
    #region DESKTOP paths prefixes
    private const string _desktopPlatformPrefix = DesktopFolderName + "/";
    #endregion
};
