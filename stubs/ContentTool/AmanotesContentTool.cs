// Stands in for Amanotes.ContentTool (the Amanotes name of the content tool; SettingManager uses it): the remote song catalogue.
// The catalogue comes from the JSON file named by the environment variable CONTENT_TOOL_FILE (see
// ContentCatalogFile.cs); with none set, or without a key, the result is a failure. The answer comes at a
// later frame, as from the service.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIns;
using UnityEngine;

namespace Amanotes.ContentTool
{
    public enum AmaContentResultCode { SUCCESS, FAIL }

    public enum AmaContentSortingType { DESCENDING_BY_LATEST_UPDATED }

    public class AmaInfoWithContent
    {
        public string songName;
        public string singer;
        public string urlSong;
        public string urlContent;
        public string lastUpdated;
    }

    public class AmaInfoWithContentResult
    {
        public AmaContentResultCode resultCode;
        public List<AmaInfoWithContent> linkData;
        public string info;
    }

    public static class AmaContentTool
    {
        static string key;
        static bool newestFirst;

        internal static void Restart()
        {
            key = null;
            newestFirst = false;
        }

        public static void InitKey(string contentKey) => key = contentKey;

        public static void InitSortingType(AmaContentSortingType sortingType) => newestFirst = sortingType == AmaContentSortingType.DESCENDING_BY_LATEST_UPDATED;

        public static void LoadDataWithContentFiles(Action<AmaInfoWithContentResult> onDone)
        {
            List<ContentCatalogEntry> entries = ContentCatalogFile.Load(key, newestFirst, out string error);
            var result = new AmaInfoWithContentResult { resultCode = AmaContentResultCode.FAIL, info = error, linkData = new List<AmaInfoWithContent>() };
            if (entries != null)
            {
                result.resultCode = AmaContentResultCode.SUCCESS;
                result.info = entries.Count + " songs";
                result.linkData = entries.Select(e => new AmaInfoWithContent
                {
                    songName = e.songName, singer = e.singer, urlSong = e.urlSong, urlContent = e.urlContent, lastUpdated = e.lastUpdated,
                }).ToList();
            }
            Debug.Log("Content tool: " + result.resultCode + ", " + result.info);
            Later.Run(() => onDone(result));
        }
    }
}
