/*
 * Confirms and carries out deletion of the selected song. The popup shows the song's name. The
 * delete button removes its audio and data files from persistent storage, drops it from the song
 * list, saves and refreshes the home list.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class DeleteSong : PopupUI
{
    public static DeleteSong instance;

    private Text songName;
    private Button btnDeleteSong;

    public void Init()
    {
        if (instance == null)
        {
            instance = this;
        }

        SettingWindow();

        songName = window.Find("3.Name").gameObject.GetComponent<Text>();
        string name = GSetting.ListSong[GSetting.SelectedId].Name;

        // Names over 50 characters are cut to the first 50 plus "...", so a 60-character name
        // shows as 53 characters.
        if (name.Length > 50)
        {
            name = name.Remove(50, name.Length - 50);
            name += "...";
        }

        songName.text = name;

        btnDeleteSong = window.Find("4.BtnDelete").gameObject.GetComponent<Button>();

        btnDeleteSong.onClick.AddListener(BtnDeleteSong_Click);

        ShowPopup();
    }

    void BtnDeleteSong_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);

        // Stripping ".mp3" and adding it back gives the same file name whether Path is stored with
        // or without the extension. The .bin file shares that stem.
        if (File.Exists(UISupport.GetPersistentPath() + "Songs/" + GSetting.ListSong[GSetting.SelectedId].Path.Replace(".mp3", string.Empty) + ".mp3"))
        {
            File.Delete(UISupport.GetPersistentPath() + "Songs/" + GSetting.ListSong[GSetting.SelectedId].Path.Replace(".mp3", string.Empty) + ".mp3");
        }

        if (File.Exists(UISupport.GetPersistentPath() + "Songs/" + GSetting.ListSong[GSetting.SelectedId].Path.Replace(".mp3", string.Empty) + ".bin"))
        {
            File.Delete(UISupport.GetPersistentPath() + "Songs/" + GSetting.ListSong[GSetting.SelectedId].Path.Replace(".mp3", string.Empty) + ".bin");
        }

        // The song is removed from the list after its files are deleted, using the same SelectedId
        // as the path lookups above.
        GSetting.ListSong.RemoveAt(GSetting.SelectedId);
        SongItemData.Instance.SaveData();
        HomeController.Instance.LoadSong(true);

        Close();
    }
}
