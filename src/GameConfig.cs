/*
 * Builds the start-up settings in three layers: the field defaults, then the "key = value" lines
 * of a text resource, then environment variables. Load reads the resource once into a dictionary
 * whose keys ignore case. It then asks _get for each field in turn, passing the value already
 * there as the fallback. An empty value in any layer falls through to the layer below. After
 * loading, the web address always ends with a slash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

/// <summary>
/// The start-up settings: the front server's addresses, the web address (GameCore.gameCanvas),
/// the language and the Facebook application id. Defaults point at this machine; the TextAsset
/// "config/game" (lines "key = value", '#' starts a comment) and then environment variables
/// GAME_&lt;KEY&gt; (e.g. GAME_RELAY) override them.
/// </summary>
public class GameConfig
{
    private const string CONFIG_RESOURCE = "config/game";

    public string relay = "127.0.0.1:5055";
    public string relayInt = "127.0.0.1:5055";
    public string httpRelay = "127.0.0.1:8080";
    public string appName = "Relay";
    public string secretKey = "local";
    public string gameCanvas = "http://127.0.0.1:8080/";
    public string language = "en";
    public string fbAppID = string.Empty;
    public bool isTestUser = false;

    public static GameConfig Load()
    {
        GameConfig config = new GameConfig();
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        TextAsset asset = Resources.Load(CONFIG_RESOURCE, typeof(TextAsset)) as TextAsset;
        if (asset != null)
        {
            foreach (string rawLine in asset.text.Split('\n'))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                int eq = line.IndexOf('=');
                // eq <= 0 skips lines with no '=' and lines whose key would be empty, such as
                // "=x".
                if (eq <= 0)
                    continue;
                // A repeated key keeps its last value, and the value keeps any later '=', so "a =
                // b=c" gives "b=c".
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        config.relay = _get(values, "relay", config.relay);
        config.relayInt = _get(values, "relayInt", config.relayInt);
        config.httpRelay = _get(values, "httpRelay", config.httpRelay);
        config.appName = _get(values, "appName", config.appName);
        config.secretKey = _get(values, "secretKey", config.secretKey);
        config.gameCanvas = _get(values, "gameCanvas", config.gameCanvas);
        if (!config.gameCanvas.EndsWith("/"))
            config.gameCanvas += "/";
        config.language = _get(values, "language", config.language);
        config.fbAppID = _get(values, "fbAppID", config.fbAppID);
        bool testUser;
        // TryParse ignores case, so "TRUE" works; a value such as "yes" fails and leaves the
        // default untouched.
        if (bool.TryParse(_get(values, "isTestUser", config.isTestUser.ToString(CultureInfo.InvariantCulture)), out testUser))
            config.isTestUser = testUser;
        return config;
    }

    private static string _get(Dictionary<string, string> values, string key, string defaultValue)
    {
        // The variable name upper-cases the key, so "relayInt" is read from GAME_RELAYINT.
        string env = Environment.GetEnvironmentVariable("GAME_" + key.ToUpperInvariant());
        if (!string.IsNullOrEmpty(env))
            return env;
        string value;
        if (values.TryGetValue(key, out value) && value.Length > 0)
            return value;
        return defaultValue;
    }
}
