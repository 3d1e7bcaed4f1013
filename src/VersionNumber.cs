/*
 * Fixed client version and protocol numbers, readable either as packed integers or as display
 * strings.
 */
using UnityEngine;

public static class VersionNumber
{
    public static readonly int major = 1; // 4 bits
    public static readonly int minor = 5; // 4 bits

    public static readonly int build = 20; // 8 bits
    public static readonly int protocolVersion = 28;
    public static int getVersionInt()
    {
        // Packs major into bits 12 to 15, minor into bits 8 to 11 and build into the low byte:
        // (1*16+5)*256+20 = 5396.
        return ((major & 0xF) * 16 + (minor & 0xf)) * 256 + (build & 0xFF);
    }

    public static string getVersionString()
    {
        return "v" + major + "." + minor + "." + build;
    }

    public static int getProtocolVersionInt()
    {
        return protocolVersion;
    }

    public static string getProtocolVersionString()
    {
        return protocolVersion.ToString();
    }
}
