/*
 * Holds two client feature flags; the shared Default instance turns transliteration on and Win8
 * purchases off-switch off.
 */
using UnityEngine;

public class ClientSettings
{
    public ClientSettings() { }

    public bool useAutoTranslit { get; set; }
    public bool disableWin8Purchases { get; set; }

    public static readonly ClientSettings Default = new ClientSettings()
    {
        useAutoTranslit = true,
        disableWin8Purchases = false,
    };
}
