/*
 * Lets the user browse device storage folders and pick mp3 files. Init turns the storage root
 * string from Ultilities into local paths in mainFolder, clears a saved folder that is unusable,
 * then calls LoadFolder. LoadFolder recycles the entries already shown and gathers the new ones
 * into allFileObjectItems through CreateItem: a back entry, then either the storage roots or the
 * current folder's subfolders and mp3 files. CreateAllItem then sizes the scroll content and asks
 * UISupport to spawn one entry per item. The current folder is read from and written to
 * PlayerData.Instance.CurrentFolderPath, so each LoadFolder pass starts from whatever that value
 * holds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FileSelector : SettingUI
{
    /// <summary>
    /// Set in Awake only when still empty, so a later instance leaves the first one in place.
    /// </summary>
    public static FileSelector Instance;

    private RectTransform contentParent;

    private const float startY = 430f;

    private const float stepY = 165f;

    private string lastFolder = string.Empty;

    private Transform title;

    private Button btnCloseSub;

    private const float titleDistance = 150f;

    public string[] mainFolder;

    /// <summary>
    /// Grows by stepY for every entry CreateAllItem spawns and is not reset between loads;
    /// LoadFolder uses it for an interim content height.
    /// </summary>
    private float positionY = 0f;

    /// <summary>
    /// Items for the current view, cleared at the start of each LoadFolder, filled by CreateItem
    /// and turned into UI by CreateAllItem.
    /// </summary>
    private List<FileObjectItem> allFileObjectItems;

    public string selectedSong;

    public string selectedSongPath;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        SettingWindow();
        allFileObjectItems = new List<FileObjectItem>();
        // These lookups expect the 1.Scroll/Viewport/Content/Title hierarchy under window; a
        // missing child makes Find return null and the chained call throw.
        contentParent = window.Find("1.Scroll").Find("Viewport").Find("Content").gameObject.GetComponent<RectTransform>();
        title = window.Find("1.Scroll").Find("Viewport").Find("Content").Find("Title");
        btnCloseSub = title.Find("BtnClose").gameObject.GetComponent<Button>();
        btnCloseSub.onClick.AddListener(BtnClose_Click);
    }

    public void Init()
    {
        window.gameObject.SetActive(value: true);
        string androidExternalStoragePath = Ultilities.GetAndroidExternalStoragePath();
        Debug.Log(androidExternalStoragePath + " - " + PlayerData.Instance.CurrentFolderPath);
        if (!string.IsNullOrEmpty(androidExternalStoragePath))
        {
            // The returned string can hold several storage roots separated by '|'; each is parsed
            // as a URI and reduced to its local path.
            mainFolder = androidExternalStoragePath.Split('|');

            for (int i = 0; i < mainFolder.Length; i++)
            {
                Uri uri = new Uri(mainFolder[i]);
                mainFolder[i] = uri.LocalPath;

                // Any "%20" left in the local path is turned back into a space.
                if (mainFolder[i].Contains("%20"))
                {
                    mainFolder[i] = mainFolder[i].Replace("%20", " ");
                }
            }
        }

        // The bare "/storage/emulated" folder is treated as having no folder, so browsing restarts
        // from the storage roots.
        if (PlayerData.Instance.CurrentFolderPath == "/storage/emulated")
        {
            PlayerData.Instance.SetCurrentFolderPath(null);
        }

        try
        {
            // A saved folder that no longer exists is cleared so LoadFolder lists the roots
            // instead of failing.
            if (!string.IsNullOrEmpty(PlayerData.Instance.CurrentFolderPath) && !System.IO.Directory.Exists(PlayerData.Instance.CurrentFolderPath))
            {
                Debug.Log("Step 1");
                PlayerData.Instance.SetCurrentFolderPath(null);
                LoadFolder();
            }
            else
            {
                Debug.Log("Step 1_1");
                LoadFolder();
            }
        }
        catch (Exception ex)
        {
            // Any exception from the first load is logged, the saved folder is cleared and the
            // load is retried from the roots.
            Debug.Log(ex.Message);
            Debug.Log("Step 1_2");
            PlayerData.Instance.SetCurrentFolderPath(null);

            LoadFolder();
        }

        ShowUI();
    }

    public void LoadFolder()
    {
        // Entries spawned for the previous view sit in the shared GSetting.AllFileObject list and
        // are recycled before the new view is built.
        for (int i = 0; i < GSetting.AllFileObject.Count; i++)
        {
            GSetting.AllFileObject[i].Recycle();
        }

        GSetting.AllFileObject.Clear();
        allFileObjectItems.Clear();

        bool showBackFolder = true;
        if (string.IsNullOrEmpty(PlayerData.Instance.CurrentFolderPath))
        {
            showBackFolder = false;
        }
        else
        {
            // The saved path is reduced to a local path with a trailing slash so it can be
            // compared with the root paths below.
            Uri uri = new System.Uri(PlayerData.Instance.CurrentFolderPath);
            string currFolder = uri.LocalPath;
            if (!currFolder.Contains("file://"))
            {
                currFolder = currFolder.Replace("file://", string.Empty);
            }
            if (currFolder[currFolder.Length - 1].ToString() != "/")
            {
                currFolder += "/";
            }

            // With one storage root, reaching that root counts as the top level: the saved path is
            // cleared and no back entry is added.
            if (mainFolder.Length == 1 && currFolder == mainFolder[0])
            {
                PlayerData.Instance.SetCurrentFolderPath(null);
                showBackFolder = false;
            }
            else if (mainFolder.Length > 1)
            {
                // With several roots, the parent of the first root, that parent plus "emulated/",
                // and that parent with "emulated/" removed all count as the top level and reset
                // the view to the root list.
                string emulatedFolder = Ultilities.GetParentFolder(mainFolder[0]);
                if (emulatedFolder[emulatedFolder.Length - 1].ToString() != "/")
                {
                    emulatedFolder += "/";
                }

                Debug.Log(emulatedFolder + " - " + currFolder);
                if (currFolder == emulatedFolder || currFolder == emulatedFolder + "emulated/" || currFolder == emulatedFolder.Replace("emulated/", string.Empty))
                {
                    PlayerData.Instance.SetCurrentFolderPath(null);
                    showBackFolder = false;
                }
            }
        }

        if (showBackFolder)
        {
            // The "..." entry is added first so it appears at the top and points at the parent of
            // the current folder.
            CreateItem("...", Ultilities.GetParentFolder(PlayerData.Instance.CurrentFolderPath), FileObjectType.Folder);
        }

        // With only one root, an empty path opens that root directly instead of listing a single
        // storage entry.
        if (string.IsNullOrEmpty(PlayerData.Instance.CurrentFolderPath) && mainFolder.Length == 1)
        {
            PlayerData.Instance.SetCurrentFolderPath(mainFolder[0]);
        }

        if (string.IsNullOrEmpty(PlayerData.Instance.CurrentFolderPath))
        {
            for (int i = 0; i < mainFolder.Length; i++)
            {
                if (Ultilities.CanReadDirectory(mainFolder[i]))
                {
                    // Labels keep the root's index, so if root 0 is unreadable the list starts at
                    // "Storage 1".
                    CreateItem("Storage " + i, mainFolder[i], FileObjectType.Folder);
                }
            }
            CreateAllItem();
        }
        else
        {
            if (!System.IO.Directory.Exists(PlayerData.Instance.CurrentFolderPath))
            {
                // A missing folder shows a notice and returns with an empty view, since the old
                // entries were already recycled.
                UISupport.Instance.ShowNoticeMessage(NoticeMessageId.FAILED_LOAD_FOLDER);
                return;
            }

            try
            {
                System.IO.DirectoryInfo dInfo = new System.IO.DirectoryInfo(PlayerData.Instance.CurrentFolderPath);
                System.IO.DirectoryInfo[] subDirs = dInfo.GetDirectories();
                for (int i = 0; i < subDirs.Length; i++)
                {
                    if (Ultilities.CanReadDirectory(subDirs[i].FullName))
                    {
                        CreateItem(subDirs[i].Name, subDirs[i].FullName, FileObjectType.Folder);
                    }
                }

                System.IO.FileInfo[] files = dInfo.GetFiles();
                for (int i = 0; i < files.Length; i++)
                {
                    bool isAdd = true;
                    // Files already in GSetting.ListSong, matched by full path, are left out of
                    // the list.
                    foreach (Song song in GSetting.ListSong)
                    {
                        if (song.Path == files[i].FullName)
                        {
                            isAdd = false;
                            break;
                        }
                    }

                    if (isAdd)
                    {
                        // The extension is the text after the last dot and must be exactly "mp3"
                        // or "MP3"; "a.Mp3" is skipped, and a name with no dot uses the whole
                        // name.
                        string[] split = files[i].Name.Split('.');
                        string extension = split[split.Length - 1];

                        if (extension == "mp3" || extension == "MP3")
                        {
                            CreateItem(files[i].Name, files[i].FullName, FileObjectType.File);
                        }
                    }
                }

                contentParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, positionY + 300);
                CreateAllItem();
            }
            catch (Exception ex)
            {
                // Any failure while reading the folder is shown to the user as the exception text.
                UISupport.Instance.ShowNoticeMessage(ex.ToString());
            }
        }
    }

    private void CreateItem(string name, string path, FileObjectType type)
    {
        allFileObjectItems.Add(new FileObjectItem(name, path, type));
    }

    private void CreateAllItem()
    {
        Vector3 contentPos = Vector3.zero;
        // Height is one row per item plus one for the title, plus 300, with a floor of 1378. For
        // example, 5 items give 1290, raised to 1378 with the content at y 0; 10 items give 2115,
        // and the content moves down by (2115 - 1378) / 2 = 368.5 so its top lines up with the
        // view.
        float newHeight = (allFileObjectItems.Count + 1) * stepY + 300;
        if (newHeight < 1378f)
        {
            newHeight = 1378f;
        }
        else
        {
            contentPos.y = -(newHeight - 1378f) / 2;
        }

        contentParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
        // The title sits titleDistance below the top edge of the content.
        title.SetLocalPosition(new Vector3(0, newHeight / 2 - titleDistance, 0));

        contentParent.transform.localPosition = contentPos;

        for (int i = 0; i < allFileObjectItems.Count; i++)
        {
            // Item i sits titleDistance below the title plus i rows of stepY, and its index string
            // is passed as its name.
            Vector3 itemPos = new Vector3(0, title.localPosition.y - i * stepY - titleDistance, 0);
            UISupport.Instance.CreateFileObjectItem(allFileObjectItems[i], contentParent.transform, itemPos, i.ToString());
            positionY += stepY;
        }
    }
}

public class FileObjectItem
{
    public string Name;

    public string Path;

    public FileObjectType Type;

    public FileObjectItem(string name, string path, FileObjectType type)
    {
        Name = name;
        Path = path;
        Type = type;
    }
}
