/*
 * Path helpers. GetAndroidExternalStoragePath turns each root into an absolute path with forward
 * slashes and a trailing '/'. GetParentFolder goes up one level, and CanReadDirectory tests a
 * folder by listing it.
 */
using System;
using System.IO;
using UnityEngine;

// File-system helpers of the song importer. The storage roots are those the environment variable STORAGE_PATH
// names ('|'-separated), else the app's data folder.
public class Ultilities
{
    public static string GetAndroidExternalStoragePath()
    {
        string roots = Environment.GetEnvironmentVariable("STORAGE_PATH");
        if (string.IsNullOrEmpty(roots))
        {
            roots = Application.persistentDataPath;
        }

        string[] folders = roots.Split('|');
        for (int i = 0; i < folders.Length; i++)
        {
            folders[i] = Path.GetFullPath(folders[i]).Replace('\\', '/');
            if (!folders[i].EndsWith("/"))
            {
                folders[i] += "/";
            }
        }
        return string.Join("|", folders);
    }

    public static string GetParentFolder(string path)
    {
        string folder = path.Replace('\\', '/').TrimEnd('/');
        int index = folder.LastIndexOf('/');
        // Example: "/sdcard/Music/" trims to "/sdcard/Music" and gives "/sdcard". "/sdcard" finds
        // its slash at index 0 and gives "/", as does a path with no slash at all (index -1).
        return index <= 0 ? "/" : folder.Substring(0, index);
    }

    public static bool CanReadDirectory(string path)
    {
        try
        {
            Directory.GetFileSystemEntries(path);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
