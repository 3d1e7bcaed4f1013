/*
 * Parses the bracketed tags in an atlas resource path into per-platform compression settings and
 * keeps only the result for the current platform. The constructor splits the path into tags and
 * passes each tag to TryToParseMetaInfo. Each accepted tag writes one slot, or all unset slots, of
 * per-platform arrays indexed like vPlatformFlag. The slot at index nCurrentPlatform then decides
 * validity, the special label and the compression type, which the three getters return.
 */
using System;
using System.Linq;

using UnityEngine;

public class AtlasResourceInfo
{
    /// <summary>
    /// CT_UNDEFINED is 0, the default enum value, so freshly allocated arrays start with every
    /// platform marked as having no tag yet.
    /// </summary>
    public enum CompessionType
    {
        CT_UNDEFINED = 0,
        CT_MAXIMUM = 1,
        CT_GOODQUALITY = 2,
        CT_NONE = 3
    };

    /// <summary>
    /// Index into vPlatformFlag, so 1 selects "ANDROID".
    /// </summary>
    private const int nCurrentPlatform = 1;
    private static readonly string[] vPlatformFlag = { "IOS", "ANDROID", "PC" };

    private bool bValidForCurrentPlatform;
    private string sSpecialForCurrentPlatform;
    private CompessionType cType;

    /// <summary>
    /// Example: "atlas[ANDROID,HD-QUALITY]" splits on ']' into "atlas[ANDROID,HD-QUALITY" and "",
    /// and the text after the last '[' is "ANDROID,HD-QUALITY". This gives slot 1 CT_GOODQUALITY
    /// with special "HD".
    /// </summary>
    public AtlasResourceInfo(string sPath)
    {
        CompessionType[] vTypes = new CompessionType[vPlatformFlag.Length];
        string[] vSpecial = new string[vPlatformFlag.Length];
        string[] vResourcePath = sPath.Split(']');
        for (int i = 0; i < vResourcePath.Length; ++i)
        {
            int suffixPosition = vResourcePath[i].LastIndexOf('[');
            if (suffixPosition >= 0)
            {
                string sToken = vResourcePath[i].Substring(suffixPosition + 1);
                int nPlatformId = 0;
                string sSpecial = "ALL";
                // This local hides the field of the same name inside the loop; the field is only
                // assigned after the loop. All three locals are reset for every tag.
                CompessionType cType = CompessionType.CT_MAXIMUM;
                if (sToken.Contains("-"))
                {
                    if (TryToParseMetaInfo(sToken, ref nPlatformId, ref sSpecial, ref cType))
                    {
                        // An "ALL" tag fills only slots that are still undefined, so a platform
                        // tag already seen keeps its value, while a platform tag seen later
                        // overwrites the ALL value. Any special label given with ALL is not
                        // stored.
                        if (nPlatformId == -1)
                        {
                            for (int j = 0; j < vTypes.Length; ++j)
                            {
                                if (vTypes[j] == CompessionType.CT_UNDEFINED)
                                {
                                    vTypes[j] = cType;
                                    vSpecial[j] = "ALL";
                                }
                            }

                        }
                        else
                        {
                            vTypes[nPlatformId] = cType;
                            vSpecial[nPlatformId] = sSpecial;
                        }
                    }
                }
                else
                {
                    // Only tags without '-' are reported; tags that contain '-' but fail to parse
                    // are dropped silently.
                    Debug.LogError("Can't process meta info of atlas " + sPath + " : " + sToken);
                }
            }
        }
        
        if (vTypes[nCurrentPlatform] != AtlasResourceInfo.CompessionType.CT_UNDEFINED)
		{
            bValidForCurrentPlatform = true;
            sSpecialForCurrentPlatform = vSpecial[1];
			cType = vTypes[1];
		}
		else
		{
			// No tag names the current platform. The atlas stays valid only if no slot is defined
			// at all, for example a path with no brackets, which gets "ALL" and CT_MAXIMUM. A path
			// with only "[IOS-COMPRESSED]" is invalid here.
			bValidForCurrentPlatform = true;
		    for (int i = 0; i < vTypes.Length; ++i)
		    {
		        if (vTypes[i] != AtlasResourceInfo.CompessionType.CT_UNDEFINED)
		        {
		            bValidForCurrentPlatform = false;
		            break;
		        }
		    }	
		    
            sSpecialForCurrentPlatform = "ALL";
			cType = CompessionType.CT_MAXIMUM;
		}
    }

	/// <summary>
	/// Expects exactly one '-', as "PLATFORM[,SPECIAL]-COMPRESSION". Leaves nPlatformId at -1 for
	/// "ALL". Returns false for an unknown platform or compression word, and the caller then
	/// ignores any ref values already written.
	/// </summary>
	private bool TryToParseMetaInfo(string sMeta, ref int nPlatformId, ref string sSpecial, ref CompessionType compression)
    {
        string[] vPlatformAndType = sMeta.Split('-');
        if (vPlatformAndType.Length != 2)
            return false;

        // try to find platform
        string[] vPlatformAndSpecial = vPlatformAndType[0].Split(',');
        nPlatformId = -1;
        for (int i = 0; i < vPlatformFlag.Length; ++i)
        {
            if (vPlatformFlag[i] == vPlatformAndSpecial[0])
            {
                nPlatformId = i;
                break;
            }
        }

        if (nPlatformId == -1)
        {
            // means that platform not sepcidfied in meta
            if (vPlatformAndSpecial[0] != "ALL")
                return false;
        }

        // Text after a second comma is discarded, because only index 1 is read.
        if (vPlatformAndSpecial.Length == 2)
        {
            sSpecial = vPlatformAndSpecial[1];
        }
        else
        {
            sSpecial = "ALL";
        }

        // try to find compression
        if (vPlatformAndType[1] == "COMPRESSED")
        {
            compression = CompessionType.CT_MAXIMUM;
        }
        else if (vPlatformAndType[1] == "QUALITY")
        {
            compression = CompessionType.CT_GOODQUALITY;
        }
        else if (vPlatformAndType[1] == "UNCOMPRESSED")
        {
            compression = CompessionType.CT_NONE;
        }
        else
        {
            return false;
        }

        return true;
    }


    public bool IsValidForCurrentPlatform()
    {
        return bValidForCurrentPlatform;
    }

    public string GetSpecialForCurrentPlatform()
    {
        return sSpecialForCurrentPlatform;
    }

	public CompessionType CompressionType()
	{
		return cType;
	}
}
