/*
 * Stores one animation's timeout and an optional projectile velocity as a record read from and
 * written to a Storage folder under three fixed keys.
 */
namespace Battle1 {
// пока для xml storage
public class TimeoutData : Storage.IDeserialisable {
    public const string FOLDER_NAME = "allData";

    private const string NAME_ANIMATION     = "nameAnimation";
    private const string TIMEOUT_ANIMATION  = "timeoutAnimation";
    private const string THROWABLE_VELOCITY = "throwableVelocity";

    public string nameAnimation = string.Empty;
    public float timeoutAnimation = float.Epsilon;
    /// <summary>
    /// NaN marks an unset velocity; NaN never compares equal, even to itself, so readers must test
    /// it with float.IsNaN.
    /// </summary>
    public float throwableVelocity = float.NaN;

    public TimeoutData() {
        nameAnimation = string.Empty;
        timeoutAnimation = float.Epsilon;
        throwableVelocity = float.NaN;
    }

    public TimeoutData(string nameAnimation, float timeoutAnimation, float throwableVelocity) {
        this.nameAnimation = nameAnimation;
        this.timeoutAnimation = timeoutAnimation;
        this.throwableVelocity = throwableVelocity;
    }

    /// <summary>
    /// Leaves the velocity NaN, the same value the parameterless constructor gives.
    /// </summary>
    public TimeoutData(string nameAnimation, float timeoutAnimation) {
        this.nameAnimation = nameAnimation;
        this.timeoutAnimation = timeoutAnimation;
        this.throwableVelocity = float.NaN;
    }
    
    /// <summary>
    /// Passes no default values to the getters, and keeps the name in its stored case, unlike
    /// RuneEffectLength, which lowercases it.
    /// </summary>
    void Storage.IDeserialisable.Deserialize(Storage.CStorageFolder from, params object[] parameters) {
        nameAnimation = from.GetItemAsString(NAME_ANIMATION);
        timeoutAnimation = from.GetItemAsFloat(TIMEOUT_ANIMATION);
        throwableVelocity = from.GetItemAsFloat(THROWABLE_VELOCITY);
    }

    void Storage.IDeserialisable.Serialize(Storage.CStorageFolder to, params object[] parameters) {
        to.AddItem(new Storage.CStorageString(NAME_ANIMATION, nameAnimation));
        to.AddItem(new Storage.CStorageFloat(TIMEOUT_ANIMATION, timeoutAnimation));
        // The velocity key is written whether or not it is NaN, so every saved record carries all
        // three keys.
        to.AddItem(new Storage.CStorageFloat(THROWABLE_VELOCITY, throwableVelocity));
    }
}

}
