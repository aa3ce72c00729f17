// Support for the content-tool stand-in (Amanotes.ContentTool): the tool reads the song catalogue that stands in
// for the content service, a JSON file named by the environment variable CONTENT_TOOL_FILE: an array of
// {"songName", "singer", "urlSong", "urlContent", "lastUpdated"}. With none set, or without a key, the result is a
// failure. The answer comes at a later frame, as from the service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace StandIns
{
    public class ContentSong
    {
        public string songName;
        public string singer;
        public string urlSong;
        public string urlContent;
        public string lastUpdated;
    }

    public class ContentResult<TCode, TSong>
    {
        public TCode resultCode;
        public List<TSong> linkData;
        public string info;
    }

    // Each closed type keeps its own key and order, so each namespace's tool has its own.
    public abstract class ContentTool<TCode, TSong, TResult>
        where TSong : ContentSong, new() where TResult : ContentResult<TCode, TSong>, new()
    {
        const string Variable = "CONTENT_TOOL_FILE";

        static string key;
        static bool newestFirst;

        internal static void Restart()
        {
            key = null;
            newestFirst = false;
        }

        public static void InitKey(string contentKey) => key = contentKey;

        protected static void SortNewestFirst(bool on) => newestFirst = on;

        protected static void Load(Action<TResult> onDone, TCode success, TCode failure)
        {
            List<TSong> songs = Read(out string error);
            var result = new TResult { resultCode = failure, info = error, linkData = new List<TSong>() };
            if (songs != null)
            {
                result.resultCode = success;
                result.info = songs.Count + " songs";
                result.linkData = songs;
            }
            Debug.Log("Content tool: " + result.resultCode + ", " + result.info);
            Later.Run(() => onDone(result));
        }

        // The songs, newest first when newestFirst is set, else in file order; null with error set on failure.
        static List<TSong> Read(out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(key)) { error = "The content tool key is not set (InitKey)."; return null; }
            string path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path)) { error = "No content catalogue: " + Variable + " is not set."; return null; }
            if (!File.Exists(path)) { error = "No content catalogue at " + path; return null; }

            var json = new JSONObject(File.ReadAllText(path));
            if (!json.IsArray) { error = "The content catalogue is not a JSON array: " + path; return null; }
            var songs = new List<TSong>();
            for (int i = 0; i < json.Count; i++)
            {
                songs.Add(new TSong
                {
                    songName = Text(json[i], "songName"),
                    singer = Text(json[i], "singer"),
                    urlSong = Text(json[i], "urlSong"),
                    urlContent = Text(json[i], "urlContent"),
                    lastUpdated = Text(json[i], "lastUpdated"),
                });
            }
            if (newestFirst)
                songs = songs.OrderByDescending(s => s.lastUpdated, Comparer<string>.Create(CompareDates)).ToList();
            return songs;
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
