// Support shared by the SDK stand-ins (no SDK of its own): ids of this install, files of the data folder, and
// callbacks handed to the frame loop's scheduler, the way an SDK answers on Unity's thread at a later frame.
using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace StandIns
{
    internal static class LocalFiles
    {
        internal static string PathOf(string fileName) => Path.Combine(Application.persistentDataPath, fileName);

        internal static string Read(string fileName)
        {
            string path = PathOf(fileName);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        internal static void Write(string fileName, string text)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(PathOf(fileName), text);
        }

        internal static void Delete(string fileName)
        {
            string path = PathOf(fileName);
            if (File.Exists(path)) File.Delete(path);
        }
    }

    // Ids of this install (its data folder) for a purpose: the same at every start, another for another folder.
    internal static class InstallIds
    {
        static byte[] Hash(string purpose) =>
            SHA256.HashData(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier + ":" + purpose));

        internal static string Hex(string purpose, int length) =>
            Convert.ToHexString(Hash(purpose)).ToLowerInvariant().Substring(0, length);

        internal static string Digits(string purpose, int length) =>
            new BigInteger(Hash(purpose), isUnsigned: true).ToString().Substring(0, length);
    }

    // A new start of the app (the engine's Reset): what the SDKs keep in the app's memory goes; what their
    // services keep (Facebook's accounts and friends, the database, scheduled notifications) stays.
    internal static class SdkStandIns
    {
        internal static void Restart()
        {
            Facebook.Unity.FB.Restart();
            Firebase.Auth.FirebaseAuth.Restart();
            Firebase.Messaging.FirebaseMessaging.Restart();
            UTNotifications.Manager.Instance.Restart();
            Amanotes.ContentTool.AmaContentTool.Restart();
            IronSource.Restart();
            UnityEngine.Purchasing.StandInStore.Restart();
        }
    }

    internal static class Later
    {
        // Runs at the next frame's pump of the engine's scheduler (its exceptions are logged as Unity logs them).
        internal static void Run(Action action) => Engine.Post(_ => action(), null);
    }
}
