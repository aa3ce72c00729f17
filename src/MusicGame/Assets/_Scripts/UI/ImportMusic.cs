/*
 * Imports a user-picked MP3 and its matching .bin file into the persistent Songs folder and adds
 * the song to the song list. The import click checks that both files exist and starts the two
 * copies. The public flags isImportMp3Done and isImportBinDone are set from outside. ImportDone
 * records the song and starts reading its audio. Update finishes the import only once isImporting
 * and both done flags are true, then resets them and closes with a message.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ImportMusic : PopupUI
{
    public static ImportMusic instance;

    private Text songName;
    private Button btnImport;
    public bool isImporting;
    public bool isImportMp3Done;
    public bool isImportBinDone;
    private int newLevel;
    private GameObject rotateCircle;
    private Text lbStatus;

    public void Init()
    {
        if (instance == null)
        {
            instance = this;
        }

        SettingWindow();

        songName = window.Find("3.Name").gameObject.GetComponent<Text>();

        string name = FileSelector.Instance.selectedSong;

        // Names longer than 20 characters are cut to 20 plus "...", so a 25-character name shows
        // as 23.
        if (name.Length > 20)
        {
            name = name.Remove(20, name.Length - 20);
            name += "...";
        }

        songName.text = name;

        btnImport = window.Find("4.BtnImport").gameObject.GetComponent<Button>();
        btnImport.gameObject.SetActive(true);
        btnImport.onClick.AddListener(BtnImport_Click);

        rotateCircle = window.Find("5.RotateCircle").gameObject;
        rotateCircle.SetActive(false);

        btnClose.gameObject.SetActive(true);
        lbStatus = window.Find("6.LbStatus").gameObject.GetComponent<Text>();
        lbStatus.text = string.Empty;
        ShowPopup();
    }

    void Update()
    {
        // The flags are cleared before finishing so ReadAudioFileDone runs only once per import.
        if (isImporting && isImportMp3Done && isImportBinDone)
        {
            isImporting = false;
            isImportMp3Done = false;
            isImportBinDone = false;

            ReadAudioFileDone();
        }
    }

    void BtnImport_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);

        // The button is hidden so the import cannot be started twice.
        btnImport.gameObject.SetActive(false);
        isImporting = true;
        isImportMp3Done = false;
        isImportBinDone = false;

        newLevel = SongItemData.Instance.GetNewAddId();
        lbStatus.text = "LOADING MP3 FILE...";
        // The .bin file must sit next to the MP3 with the same name. If either file is missing,
        // the popup closes before anything is deleted or copied.
        if (!File.Exists(FileSelector.Instance.selectedSongPath))
        {
            Close();
            UISupport.Instance.ShowNoticeMessage("MISSING MP3 FILE!");
            return;
        }

        if (!File.Exists(Path.ChangeExtension(FileSelector.Instance.selectedSongPath, ".bin")))
        {
            Close();
            UISupport.Instance.ShowNoticeMessage("MISSING BIN FILE!");
            return;
        }

        // Xóa file local nếu đã tồn tại trong PersistantStorage
        string songPath = GSetting.ListSong[SongItemData.Instance.GetIndexByLevel(0)].Path.Replace(".mp3", string.Empty);
        if (File.Exists(UISupport.GetPersistentPath() + "Songs/" + songPath + ".mp3"))
        {
            File.Delete(UISupport.GetPersistentPath() + "Songs/" + songPath + ".mp3");
        }
        if (File.Exists(UISupport.GetPersistentPath() + "Songs/" + songPath + ".bin"))
        {
            File.Delete(UISupport.GetPersistentPath() + "Songs/" + songPath + ".bin");
        }

        UISupport.Instance.CopyFile(FileSelector.Instance.selectedSongPath, UISupport.GetPersistentPath() + "Songs/" + songPath + ".mp3");
        UISupport.Instance.CopyFile(Path.ChangeExtension(FileSelector.Instance.selectedSongPath, ".bin"), UISupport.GetPersistentPath() + "Songs/" + songPath + ".bin");
    }

    public void ImportDone()
    {
        lbStatus.text = "READING MUSIC SHEET...";

        PlayerData.Instance.UnlockLevel(GSetting.ListSong[SongItemData.Instance.GetIndexByLevel(0)].Path);

        Song song = new Song();
        song.Level = newLevel;
        // Only an all-lowercase or all-uppercase extension is stripped, and Replace removes every
        // occurrence, so "a.mp3.mp3" becomes "a". A mixed-case ".Mp3" stays in the name.
        if (FileSelector.Instance.selectedSong.Contains(".mp3"))
        {
            song.Name = FileSelector.Instance.selectedSong.Replace(".mp3", string.Empty);
        }
        else if (FileSelector.Instance.selectedSong.Contains(".MP3"))
        {
            song.Name = FileSelector.Instance.selectedSong.Replace(".MP3", string.Empty);
        }
        else
        {
            song.Name = FileSelector.Instance.selectedSong;
        }
        song.Path = FileSelector.Instance.selectedSongPath;
        song.Version = 1;

        GSetting.ListSong.Add(song);
        SongItemData.Instance.Sort();
        SongItemData.Instance.SaveData();
        SongController.Instance.ReadAudioFile(UISupport.GetPersistentPath() + "Songs/" + newLevel + ".mp3", newLevel);

        // The spinner shows and the close button hides while the audio is read, so the popup
        // cannot be closed mid-read.
        rotateCircle.SetActive(true);
        btnClose.gameObject.SetActive(false);

        if (HomeController.Instance != null)
        {
            HomeController.Instance.LoadSong(true);
        }
    }

    public void ReadAudioFileDone()
    {
        lbStatus.text = "DONE!";
        // Reached from Update once all the completion flags are set. It closes the popup and
        // reports success.
        Close();
        UISupport.Instance.ShowNoticeMessage("IMPORT FILE DONE!");
    }

    public void ImportFailed()
    {
        // Reports the failure in the status label and the log, closes the popup and shows the
        // folder-load failure notice.
        lbStatus.text = "FAILED!";
        Debug.Log("Import Failed!");
        Close();
        UISupport.Instance.ShowNoticeMessage(NoticeMessageId.FAILED_LOAD_FOLDER);
    }
}
