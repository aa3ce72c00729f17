// Stands in for UnityEngine.Application, RuntimePlatform, SystemInfo and Screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        Android = 11,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        /// <summary>The URLs the game asked to open, in order (nothing is opened). Not a Unity member.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        static string s_DataSetting, s_DataPath;

        public static string persistentDataPath
        {
            get
            {
                string setting = Engine.DataFolder ?? Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (s_DataPath != null && setting == s_DataSetting && Directory.Exists(s_DataPath)) return s_DataPath;
                // Unlike Unity's fixed per-app folder, this path follows Engine.DataFolder or
                // GAME_DATA_PATH. It is worked out again when that setting changes or the folder
                // is gone, and the folder is created on read.
                string path = string.IsNullOrEmpty(setting) ? Path.Combine(Path.GetTempPath(), "color-ball-run-data") : setting;
                path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
                Directory.CreateDirectory(path);
                s_DataSetting = setting;
                s_DataPath = path;
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_STREAMING_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
                return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            }
        }

        public static string version { get; set; } = "1.0";

        public static string identifier { get; set; } = "com.colorballrun.game";

        public static string productName { get; set; } = "Color Ball Run";

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isEditor => false;

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit() => Engine.QuitRequested = true;

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name) => Engine.LoadScene(name);

        [Obsolete("Use SceneManager.GetActiveScene")]
        public static string loadedLevelName => Engine.s_ActiveScene;

        // Answers on the engine's thread at the next frame with a local id.
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            string id = SystemInfo.deviceUniqueIdentifier;
            // This is no device advertising id: the 32 hex digits of deviceUniqueIdentifier are
            // cut into the 8-4-4-4-12 GUID layout, so the id follows the data folder.
            string adId = id.Substring(0, 8) + "-" + id.Substring(8, 4) + "-" + id.Substring(12, 4) + "-" + id.Substring(16, 4) + "-" + id.Substring(20, 12);
            Engine.Post(_ => delegateMethod(adId, true, ""), null);
            return true;
        }

        internal static void ResetState()
        {
            OpenedURLs.Clear();
            Engine.QuitRequested = false;
        }
    }

    public static class SystemInfo
    {
        // Stable for a data folder: derived from its path.
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Application.persistentDataPath));
                return Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
            }
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;

        public static int height { get; set; } = 1920;
    }
}
