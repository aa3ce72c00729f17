// Stands in for Firebase Remote Config (Firebase.RemoteConfig, the static FirebaseRemoteConfig API of the Unity SDK).
// The Firebase console is a JSON object in the file that the environment variable REMOTE_CONFIG_FILE names:
// each member is a parameter; a string value is taken as is, any other value (number, bool, object, array) as its
// JSON text. A fetch reads that file; with no variable or no file it brings nothing new and the defaults stay.
// Tasks are complete when returned.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        readonly string value;

        internal ConfigValue(string value)
        {
            this.value = value;
        }

        public string StringValue => value ?? string.Empty;
    }

    public sealed class FirebaseRemoteConfig
    {
        public const string EnvironmentVariable = "REMOTE_CONFIG_FILE";

        static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        static readonly Dictionary<string, string> active = new Dictionary<string, string>();
        static Dictionary<string, string> fetched;

        public static void SetDefaults(IDictionary<string, object> values)
        {
            defaults.Clear();
            foreach (var pair in values)
            {
                defaults[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
        }

        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            string file = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                Console.WriteLine("[Firebase.RemoteConfig] fetch: no console file (" + EnvironmentVariable + "), nothing new");
                return Task.CompletedTask;
            }
            try
            {
                var values = new Dictionary<string, string>();
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    foreach (JsonProperty property in doc.RootElement.EnumerateObject())
                    {
                        values[property.Name] = property.Value.ValueKind == JsonValueKind.String
                            ? property.Value.GetString()
                            : property.Value.GetRawText();
                    }
                }
                fetched = values;
                Console.WriteLine("[Firebase.RemoteConfig] fetched " + values.Count + " values from " + file);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                Console.WriteLine("[Firebase.RemoteConfig] fetch failed: " + e.Message);
                return Task.FromException(e);
            }
        }

        public static bool ActivateFetched()
        {
            if (fetched == null)
            {
                return false;
            }
            active.Clear();
            foreach (var pair in fetched)
            {
                active[pair.Key] = pair.Value;
            }
            fetched = null;
            return true;
        }

        public static ConfigValue GetValue(string key)
        {
            string value;
            if (active.TryGetValue(key, out value))
            {
                return new ConfigValue(value);
            }
            if (defaults.TryGetValue(key, out value))
            {
                return new ConfigValue(value);
            }
            return new ConfigValue(string.Empty);
        }
    }
}
