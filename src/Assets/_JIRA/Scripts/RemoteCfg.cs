/*
 * Holds remote config values as strings keyed by RemoteKey name, filled from the CSV defaults in
 * Awake or on first read, whichever comes first. LoadRemoteConfig hands those defaults to
 * Firebase, fetches, and on activation overwrites every RemoteKey entry with the fetched string.
 * loaded turns true after any fetch outcome, or at once through EndLoad. The typed getters parse
 * the stored string again on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Firebase.RemoteConfig;
using UnityEngine;

// Remote config: every RemoteKey has a default in Resources/remoteconfig.csv (Key,Value; the value is the rest of
// the line, JSON values included). Firebase Remote Config may override them once fetched and activated.
public class RemoteCfg : MonoBehaviour
{
    public static RemoteCfg instance;

    public static bool loaded;

    public const string DataVersion_Local = "1";
    public const string LanguageVersion_Local = "1";

    const string defaultFileName = "remoteconfig";

    static Dictionary<string, string> values;

    void Awake()
    {
        // Only the first instance loads the defaults and resets loaded; a later one leaves the
        // shared state alone.
        if (instance == null)
        {
            instance = this;
            loaded = false;
            values = LoadDefaults();
        }
    }

    public void LoadRemoteConfig()
    {
        Dictionary<string, object> defaults = new Dictionary<string, object>();
        foreach (KeyValuePair<string, string> pair in Values)
        {
            defaults[pair.Key] = pair.Value;
        }
        FirebaseRemoteConfig.SetDefaults(defaults);

        // A zero cache expiration asks Firebase for fresh values rather than a cached fetch.
        FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero).ContinueWith(task =>
        {
            if (task.IsFaulted || task.IsCanceled)
            {
                Debug.Log("Remote config fetch failed, keep defaults");
            }
            else if (FirebaseRemoteConfig.ActivateFetched())
            {
                foreach (RemoteKey key in Enum.GetValues(typeof(RemoteKey)))
                {
                    Values[key.ToString()] = FirebaseRemoteConfig.GetValue(key.ToString()).StringValue;
                }
                Debug.Log("Remote config fetched and activated");
            }
            else
            {
                Debug.Log("Remote config: nothing new, keep defaults");
            }
            loaded = true;
        });
    }

    public void EndLoad()
    {
        Debug.Log("Remote config unavailable, keep defaults");
        loaded = true;
    }

    static Dictionary<string, string> Values
    {
        get
        {
            if (values == null)
            {
                values = LoadDefaults();
            }
            return values;
        }
    }

    static Dictionary<string, string> LoadDefaults()
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        TextAsset asset = Resources.Load<TextAsset>(defaultFileName);
        string[] lines = asset.text.Split('\n');
        // Starts at 1 to skip the header row; TrimEnd drops the carriage return left by CRLF line
        // endings.
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i].TrimEnd('\r');
            int comma = line.IndexOf(',');
            // Only the first comma splits, so a value like {"a":1,"b":2} stays whole; lines with
            // no comma or an empty key are dropped, and a repeated key keeps its last value.
            if (comma > 0)
            {
                result[line.Substring(0, comma)] = line.Substring(comma + 1);
            }
        }
        return result;
    }

    public static string GetString(RemoteKey key)
    {
        string value;
        return Values.TryGetValue(key.ToString(), out value) ? value : string.Empty;
    }

    public static int GetInt(RemoteKey key)
    {
        // Parsed as a double, then truncated: "2.9" gives 2 and "-2.9" gives -2; an empty or
        // missing value throws FormatException.
        return (int)double.Parse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static float GetFloat(RemoteKey key)
    {
        return float.Parse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static bool GetBool(RemoteKey key)
    {
        string value = GetString(key).Trim().ToLowerInvariant();
        // Case and surrounding spaces are ignored: " TRUE " and "1" are true, anything else, a
        // missing key included, is false.
        return value == "true" || value == "1";
    }

    public static JSONObject GetJson(RemoteKey key)
    {
        return new JSONObject(GetString(key));
    }
}
