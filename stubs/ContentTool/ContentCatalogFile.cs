// Support for the two content-tool stand-ins (Evvezo.ContentTool and Amanotes.ContentTool): reads the song
// catalogue that stands in for the content service, a JSON file named by the environment variable
// CONTENT_TOOL_FILE: an array of {"songName", "singer", "urlSong", "urlContent", "lastUpdated"}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace StandIns
{
    internal sealed class ContentCatalogEntry
    {
        internal string songName, singer, urlSong, urlContent, lastUpdated;
    }

    internal static class ContentCatalogFile
    {
        internal const string Variable = "CONTENT_TOOL_FILE";

        // The entries, newest first when newestFirst is set, else in file order; null with error set on failure.
        internal static List<ContentCatalogEntry> Load(string key, bool newestFirst, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(key)) { error = "The content tool key is not set (InitKey)."; return null; }
            string path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path)) { error = "No content catalogue: " + Variable + " is not set."; return null; }
            if (!File.Exists(path)) { error = "No content catalogue at " + path; return null; }

            var json = new JSONObject(File.ReadAllText(path));
            if (!json.IsArray) { error = "The content catalogue is not a JSON array: " + path; return null; }
            var entries = new List<ContentCatalogEntry>();
            for (int i = 0; i < json.Count; i++)
            {
                entries.Add(new ContentCatalogEntry
                {
                    songName = Text(json[i], "songName"),
                    singer = Text(json[i], "singer"),
                    urlSong = Text(json[i], "urlSong"),
                    urlContent = Text(json[i], "urlContent"),
                    lastUpdated = Text(json[i], "lastUpdated"),
                });
            }
            if (newestFirst)
                entries = entries.OrderByDescending(e => e.lastUpdated, Comparer<string>.Create(CompareDates)).ToList();
            return entries;
        }

        static string Text(JSONObject item, string field)
        {
            JSONObject value = item.GetField(field);
            if (value == null) return null;
            return value.str ?? value.ToString();
        }

        // Numbers by value, dates by time, anything else as text.
        static int CompareDates(string a, string b)
        {
            if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out double x) &&
                double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
                return x.CompareTo(y);
            if (DateTimeOffset.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var p) &&
                DateTimeOffset.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var q))
                return p.CompareTo(q);
            return string.CompareOrdinal(a, b);
        }
    }
}
