/*
 * Renders one entry of the file browser, which is a folder, the back entry named "...", or a music
 * file, and acts on a click. Init picks the icon from the entry type and name and shortens long
 * names for display. Clicking a folder stores its path as the player's current folder and asks
 * FileSelector to reload. Clicking a file hands its name and path to FileSelector and opens the
 * ImportMusic popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class FileObject : MonoBehaviour
{
    public string Path;

    Text lbName;
    Image imgIcon;
    Image imgBackground;
    Button btnSelect;
    public bool isDirectory = true;

    bool isLoaded;


    FileObjectItem itemInfor;
    /// <summary>
    /// The click listener is added only on the first Init, guarded by isLoaded, so a reused row is
    /// not wired twice.
    /// </summary>
    public void Init(FileObjectItem infor)
    {
        lbName = transform.Find("1.lb").gameObject.GetComponent<Text>();
        imgIcon = transform.Find("0.icon").gameObject.GetComponent<Image>();
        imgBackground = gameObject.GetComponent<Image>();
        btnSelect = gameObject.GetComponent<Button>();

        if (!isLoaded)
        {
            btnSelect.onClick.AddListener(BtnSelect_Click);
            isLoaded = true;
        }


        itemInfor = infor;

        if (infor.Type == FileObjectType.Folder)
        {
            if (infor.Name == "...")
            {
                imgIcon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_folder_back");
            }
            else
            {
                imgIcon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_folder");
            }
        }
        else
        {
            imgIcon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_cd");
        }


        imgBackground.sprite = UISupport.Instance.uiAtlas.GetSprite("btn_unlocked");
        string displayName = itemInfor.Name;
        // Names over 20 characters are cut to their first 20 plus "...", so a 25-character name
        // shows as 23 characters. Names of 20 or fewer are shown whole.
        if (displayName.Length > 20)
        {
            displayName = displayName.Remove(20, displayName.Length - 20);
            displayName += "...";
        }
        else
        {
            displayName = itemInfor.Name;
        }
        lbName.text = displayName;

    }

    private void BtnSelect_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        if (itemInfor.Type == FileObjectType.Folder)
        {
            PlayerData.Instance.SetCurrentFolderPath(itemInfor.Path);
            if (itemInfor.Name != "...")
            {
                FileSelector.Instance.LoadFolder();
            }
            else
            {
                // For the back entry, the stored path is reworked before reloading: it is parsed
                // as a URI, its local path is taken, and a trailing slash is added if missing. An
                // empty stored path skips the reload.
                if (!string.IsNullOrEmpty(PlayerData.Instance.CurrentFolderPath))
                {
                    var uri = new System.Uri(PlayerData.Instance.CurrentFolderPath);
                    string folderPath = uri.LocalPath;
                    if (!folderPath.Contains("file://"))
                    {
                        folderPath = folderPath.Replace("file://", string.Empty);
                    }

                    if (folderPath[folderPath.Length - 1].ToString() != "/")
                    {
                        folderPath += "/";
                    }

                    PlayerData.Instance.SetCurrentFolderPath(folderPath);
                    FileSelector.Instance.LoadFolder();
                }
            }
        }
        else if (itemInfor.Type == FileObjectType.File)
        {
            FileSelector.Instance.selectedSong = itemInfor.Name;
            FileSelector.Instance.selectedSongPath = itemInfor.Path;
            UISupport.Instance.ShowPopup("ImportMusic", 0);
        }
    }
}
