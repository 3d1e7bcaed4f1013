/*
 * Describes how long a rune effect lasts: a lowercased effect name paired with a lifetime, loaded
 * from and saved to a Storage folder, with the constants naming where these records are kept.
 */
using System;

using uint32 = System.UInt32;


namespace Battle1 {
public class RuneEffectLength : Storage.IDeserialisable {
    public const string FOLDER_NAME = "runes";
    public const string FILE_NAME = "runes_timeouts.xml";

    private const string RUNE_EFFECT_NAME = "runeEffectName";
    private const string RUNE_EFFECT_LIFETIME = "runeEffectLifeTime";

    public string name = string.Empty;
    public float lifeTime = float.Epsilon; // при создании объекта хмли строго нада установить

    public RuneEffectLength() {
        name = string.Empty;
        lifeTime = float.Epsilon;
    }

    public RuneEffectLength(string name, float lifeTime) {
        // ToLower throws on a null name; Deserialize also lowercases, so names from both paths
        // compare the same whatever case they arrived in.
        this.name = name.ToLower();
        this.lifeTime = lifeTime;
    }

    void Storage.IDeserialisable.Deserialize(Storage.CStorageFolder from, params object[] parameters) {
        name = from.GetItemAsString(RUNE_EFFECT_NAME, string.Empty).ToLower();
        lifeTime = from.GetItemAsFloat(RUNE_EFFECT_LIFETIME);
    }

    void Storage.IDeserialisable.Serialize(Storage.CStorageFolder to, params object[] parameters) {
        to.AddItem(new Storage.CStorageString(RUNE_EFFECT_NAME, name));
        to.AddItem(new Storage.CStorageFloat(RUNE_EFFECT_LIFETIME, lifeTime));
    }
}

}
