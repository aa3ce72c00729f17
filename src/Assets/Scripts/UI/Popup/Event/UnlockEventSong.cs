/*
 * Popup announcing an unlocked event song. Init finds the song's entry in the remote-config JSON
 * list by matching its path, fills the name, shadow and author texts, picks a background sprite,
 * turns on the snow-drop effect and shows the window. Both buttons turn the snow effect off again
 * before closing. Play also starts the song on the home screen and closes the note-event screen,
 * when each of them exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockEventSong : PopupUI
{
    Text txtSongName;
    Text txtSongNameShadow;
    Text txtSongAuthor;
    Button btnPlay;
    Button btnCloseSub;

    public void Init()
    {
        SettingWindow();
        // The window's own Image and the shadow text must already be in aniFade's lists. Otherwise
        // IndexOf returns -1 and RemoveAt(-1) throws.
        int index = aniFade.listImage.IndexOf(window.gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(index);

        index = aniFade.listText.IndexOf(window.Find("SongNameShadow").gameObject.GetComponent<Text>());
        aniFade.listText.RemoveAt(index);

        btnPlay = window.Find("BtnPlay").gameObject.GetComponent<Button>();
        btnPlay.onClick.AddListener(BtnPlay_Click);

        btnCloseSub = window.Find("0.BtnClose").gameObject.GetComponent<Button>();
        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);

        txtSongName = window.Find("SongName").gameObject.GetComponent<Text>();
        txtSongNameShadow = window.Find("SongNameShadow").gameObject.GetComponent<Text>();
        txtSongAuthor = window.Find("SongAuthor").gameObject.GetComponent<Text>();


        // The texts start empty, so if no entry's path matches, the popup shows blanks instead of
        // prefab text and the background is left as it is.
        txtSongName.text = string.Empty;
        txtSongNameShadow.text = string.Empty;
        txtSongAuthor.text = string.Empty;
        JSONObject list = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent), -2, false, false);

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].GetField("path").str == GSetting.EventSongUnlocking.Path)
            {
                txtSongName.text = list[i].GetField("name").str;
                txtSongNameShadow.text = list[i].GetField("name").str;
                txtSongAuthor.text = list[i].GetField("author").str;
                // A background value containing "theme_" uses the normal sprite. Any other value
                // is appended to the prefix, so "winter" would load "bg_popup_note_event_winter".
                if (list[i].GetField("background").str.Contains("theme_"))
                {
                    window.Find("Background").gameObject.GetComponent<Image>().sprite = UISupport.Instance.eventAtlas.GetSprite("bg_popup_note_event_normal");
                }
                else
                {
                    window.Find("Background").gameObject.GetComponent<Image>().sprite = UISupport.Instance.eventAtlas.GetSprite("bg_popup_note_event_" + list[i].GetField("background").str);
                }
                break;
            }
        }

        FlatEffect.Instance.snowDrop.gameObject.SetActive(true);

        ShowPopup();
    }

    void BtnPlay_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);

        if(HomeController.Instance)
        {
            HomeController.Instance.PlaySong(GSetting.NoteEventUnlockSong, true);
        }

        if (NoteEventUI.instance)
        {
            NoteEventUI.instance.Close();
        }

        FlatEffect.Instance.snowDrop.gameObject.SetActive(false);
        Close();
    }

    public void BtnCloseSub_Click()
    {
        FlatEffect.Instance.snowDrop.gameObject.SetActive(false);
        Close();
    }
}
