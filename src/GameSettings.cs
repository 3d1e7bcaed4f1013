/*
 * Keeps a fixed set of typed game options, each a bool or an int, in memory and in PlayerPrefs
 * under the option's enum name. The static constructor fills the in-memory table from the
 * descriptor list before any member is used. It reads each stored value, or writes the default
 * when the key is missing. Setters persist a changed value at once and then notify static
 * subscribers with the boxed new value. A separate render-quality preset, stored under its own key
 * and read lazily, drives four rendering options through the same setters, so applying a preset
 * also fires change callbacks.
 */
using UnityEngine;

public class GameSettings
{
    // Game settings
    private static int nWaterMirrorQuality = (VideoChip.getType == VideoChipTypes.NVIDIA_TEGRA_2) ? 8 : 9;
    /// <summary>
    /// Pairs an option with its stored type and default; only bool and int types are handled by the
    /// loader and the accessors.
    /// </summary>
    private struct OptionDesc
    {
        public Options name;
        public System.Type type;
        public object defValue;
        public OptionDesc(Options name, System.Type type, object defValue)
        {
            this.name = name;
            this.type = type;
            this.defValue = defValue;
        }
    };

    /// <summary>
    /// Source table for the static constructor. Entries are placed by enum value, so each Options
    /// value should appear exactly once; an option left out keeps a null type, and every access to
    /// it logs an error and returns false or 0.
    /// </summary>
    private static readonly OptionDesc[] vOptionsList = new OptionDesc[] 
    {
        new OptionDesc( Options.SOUND_MUTE,                         typeof(bool),   false ),
        new OptionDesc( Options.MUSIC_MUTE,                         typeof(bool),   false ),
        new OptionDesc( Options.CAMERA_FLY,                         typeof(bool),   true ),
        new OptionDesc( Options.FULL_SCREEN,                        typeof(bool),   false),
        new OptionDesc( Options.HD_MODE,                            typeof(bool),   true),

        new OptionDesc( Options.RENDER_WATER_MIRROR_RESOLUTION,     typeof(int),    nWaterMirrorQuality),
        new OptionDesc( Options.RENDER_IMAGE_POSTPROCESS,           typeof(bool),   true),
        new OptionDesc( Options.RENDER_FOG,                         typeof(bool),   true),
        new OptionDesc( Options.RENDER_BEAUTIFUL_CLOUDS,            typeof(bool),   true),

        new OptionDesc( Options.SESSIONS_COUNT,                     typeof(int),    0 ), 
        new OptionDesc( Options.TEXT_EVENT_LAST_TIME,               typeof(int),    0 )
    };

    private static readonly string sRQPresetParamName = "GameSettings_RenderQualityPreset";

    /// <summary>
    /// Runtime slot for one option; value holds a boxed bool or int matching type, or stays null
    /// when the type is unsupported.
    /// </summary>
    private struct OptionInfo
    {
        public System.Type type;
        public object defValue;
        public object value;
    };

    /// <summary>
    /// Cached preset; -1 marks that it has not yet been read from or written to PlayerPrefs.
    /// </summary>
    private static int renderQualityPreset = -1; // default = not set

    public enum RenderQualityPreset
    {
        FAST = 0,
        GOOD = 1
    };

    // Enumerations
    public enum Options
    {
        SOUND_MUTE,
        MUSIC_MUTE,
        CAMERA_FLY,
        FULL_SCREEN,
        HD_MODE,
        RENDER_WATER_MIRROR_RESOLUTION,
        RENDER_IMAGE_POSTPROCESS,
        RENDER_FOG,
        RENDER_BEAUTIFUL_CLOUDS,

        SESSIONS_COUNT,
        TEXT_EVENT_LAST_TIME
    };

    /// <summary>
    /// Indexed directly by (int)Options, so the enum values must run from 0 to one less than the
    /// list length with no gaps.
    /// </summary>
    private static OptionInfo[] vOptions;

    static GameSettings()
    {
        int nNumOptions = vOptionsList.Length;
        vOptions = new OptionInfo[nNumOptions];

        // Copy from list to array
        for (int i = 0; i < nNumOptions; ++i)
        {
            // Placing entries by enum value rather than by list position lets the descriptor list
            // be in any order.
            int index = (int)vOptionsList[i].name;
            vOptions[index].type     = vOptionsList[i].type;
            vOptions[index].defValue = vOptionsList[i].defValue;

            // The PlayerPrefs key is the enum member name, so renaming a member leaves its stored
            // value unread and writes the default under the new name.
            string sKey = vOptionsList[i].name.ToString();
            if (PlayerPrefs.HasKey(sKey))
            {
                if (vOptions[index].type == typeof(bool))
                {
                    // Bools are stored as ints; any nonzero stored value reads as true.
                    bool bValue = (0 != PlayerPrefs.GetInt(sKey)) ? true: false;
                    vOptions[index].value = bValue;
                }
                else if (vOptions[index].type == typeof(int))
                {
                    int nValue = PlayerPrefs.GetInt(sKey);
                    vOptions[index].value = nValue;
                }
                else
                {
                    Debug.LogError("Unsuported option type: " + vOptions[index].type);
                }
            }
            else
            {
                // Option value is not set - save default value
                if (vOptions[index].type == typeof(bool))
                {
                    // Writes the default so the key exists afterwards, and also sets the in-memory
                    // value so accessors never see null for a listed bool or int option.
                    bool bValue = (bool)vOptions[index].defValue;
                    PlayerPrefs.SetInt(sKey, bValue ? 1 : 0);
                    vOptions[index].value = bValue;
                }
                else if (vOptions[index].type == typeof(int))
                {
                    int nValue = (int)vOptions[index].defValue;
                    PlayerPrefs.SetInt(sKey, nValue);
                    vOptions[index].value = nValue;
                }
                else
                {
                    Debug.LogError("Unsuported option type: " + vOptions[index].type);
                }
            }
        }
    }

    // Set quality preset and change graphics options
    public static void SetRenderQuality(RenderQualityPreset preset)
    {
        // Cached first so GetRenderQuality returns it without touching PlayerPrefs.
        renderQualityPreset = (int)preset;

        PlayerPrefs.SetInt(sRQPresetParamName, renderQualityPreset);
        PlayerPrefs.Save();

        // Each Set call below persists and raises callbacks only when the value actually changes,
        // so reapplying the current preset notifies nobody.
        switch (preset)
        {
	    case RenderQualityPreset.FAST:
            // FAST lowers the mirror resolution by one step and turns off postprocessing and
            // clouds; fog stays on in both presets.
            SetIntOption(Options.RENDER_WATER_MIRROR_RESOLUTION, nWaterMirrorQuality - 1);
            SetBoolOption(Options.RENDER_IMAGE_POSTPROCESS, false);
            SetBoolOption(Options.RENDER_FOG, true);
            SetBoolOption(Options.RENDER_BEAUTIFUL_CLOUDS, false);
            break;
        case RenderQualityPreset.GOOD:
            SetIntOption(Options.RENDER_WATER_MIRROR_RESOLUTION, nWaterMirrorQuality);
            SetBoolOption(Options.RENDER_IMAGE_POSTPROCESS, true);
            SetBoolOption(Options.RENDER_FOG, true);
            SetBoolOption(Options.RENDER_BEAUTIFUL_CLOUDS, true);
            break;
        }
    }

    public static RenderQualityPreset GetRenderQuality()
    {
        // On the first call this reads the stored preset, or stores GOOD when none exists; later
        // calls return the cached value.
        if (renderQualityPreset == -1)
        {
            if (PlayerPrefs.HasKey(sRQPresetParamName))
            {
                renderQualityPreset = PlayerPrefs.GetInt(sRQPresetParamName);
            }
            else
            {
                renderQualityPreset = (int)RenderQualityPreset.GOOD;
                PlayerPrefs.SetInt(sRQPresetParamName, renderQualityPreset);
            }
        }

        return (RenderQualityPreset)renderQualityPreset;
    }

    // Sets bool option - returns true if value has been changed
    public static bool SetBoolOption(Options optionName, bool bValue)
    {
        // A type mismatch logs an error and returns false, the same result as an unchanged value.
        if (CheckOption(optionName, typeof(bool)))
        {
            bool bCurrentValue = (bool)vOptions[(int)optionName].value;
            if (bCurrentValue != bValue)
            {
                // The value is updated and saved before callbacks run, so a subscriber that calls
                // GetBoolOption sees the new value.
                vOptions[(int)optionName].value = bValue;
                PlayerPrefs.SetInt(optionName.ToString(), bValue ? 1 : 0);
                PlayerPrefs.Save();
                InvokeCallbacks(optionName, bValue);
                return true;
            }
        }
        return false;
    }

    // Sets int option - returns true if value has been changed
    public static bool SetIntOption(Options optionName, int nValue)
    {
        if (CheckOption(optionName, typeof(int)))
        {
            int nCurrentValue = (int)vOptions[(int)optionName].value;
            if (nCurrentValue != nValue)
            {
                vOptions[(int)optionName].value = nValue;
                PlayerPrefs.SetInt(optionName.ToString(), nValue);
                PlayerPrefs.Save();
                InvokeCallbacks(optionName, nValue);
                return true;
            }
        }
        return false;
    }

    // Get boolean option
    public static bool GetBoolOption(Options optionName)
    {
        // Returns false on a type mismatch, which cannot be told apart from a stored false;
        // GetIntOption likewise returns 0.
        if (CheckOption(optionName, typeof(bool)))
        {
            return (bool)vOptions[(int)optionName].value;
        }
        return false;
    }

    // Get int option
    public static int GetIntOption(Options optionName)
    {
        if (CheckOption(optionName, typeof(int)))
        {
            return (int)vOptions[(int)optionName].value;
        }
        return 0;
    }

    /// <summary>
    /// newValue arrives boxed as bool or int according to the option's type.
    /// </summary>
    public delegate void OnOptionUpdate(Options option, object newValue);
    /// <summary>
    /// Static event: subscribers stay referenced until they unsubscribe.
    /// </summary>
    private static event OnOptionUpdate vOnUpdateEvents;
    public static void SubscribeOnOptionChange(OnOptionUpdate callback)
    {
        vOnUpdateEvents += callback;
    }
    public static void UnsubscribeOnOptionChange(OnOptionUpdate callback)
    {
        vOnUpdateEvents -= callback;
    }

    private static void InvokeCallbacks(Options option, object newValue)
    {
        // The event field is null when nobody is subscribed.
        if (vOnUpdateEvents != null)
        {
            vOnUpdateEvents(option, newValue);
        }
    }

    /// <summary>
    /// Compares the declared type of the option's slot with the type the caller expects; the enum
    /// value is used directly as the array index.
    /// </summary>
    private static bool CheckOption(Options optionName, System.Type type)
    {
        int nIndex = (int)optionName;
        if (vOptions[nIndex].type != type)
        {
            Debug.LogError("Can't find option [" + optionName.ToString() + "] of type " + type.ToString());
            return false;
        }
        return true;
    }
}
