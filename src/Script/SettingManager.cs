/*
 * Runs the settings screen. Start caches the child images and labels of the sound, music, god-mode
 * and language buttons, wires every button's click handler, and then calls LoadData. LoadData
 * redraws all toggles, the language list and the rate prompt from PlayerData, GSetting and remote
 * config. Each toggle handler flips its stored flag and calls LoadData again, so LoadData is the
 * one place where state becomes visuals. Two buttons act only after repeated taps: one shows the
 * Firebase instance token, the other swaps the song list between a local CSV and content loaded
 * through AmaContentTool, guarded by a 60-second timeout in Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;
using Firebase.Analytics;
using Firebase.InstanceId;
using Firebase.Extensions;
using Amanotes.ContentTool;

public class SettingManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance in Awake and read elsewhere to reach this manager.
    /// </summary>
    public static SettingManager Instance;
    public Button btnSound;
    public Button btnMusic;
    public Button btnLanguage;
    public GameObject objLanguage;
    public GameObject objCredit;
    Color colorOn;
    Color colorOff;
    Image sprSoundOn;
    Image sprSoundOff;
    Image sprMusicOn;
    Image sprMusicOff;
    Text lbSoundOn;
    Text lbSoundOff;
    Text lbMusicOn;
    Text lbMusicOff;

    Image sprArrowLanguage;
    Text lbLanguage;
    public Button[] btnChooseLanguage;
    public Button btnCloseLanguage;

    public Button btnShowAds;
    public Button btnSelect;
    public Button btnGodMode;
    public Button btnRemoveNoteEvent;

    Image sprGodModeOn;
    Image sprGodModeOff;
    Text lbGodModeOn;
    Text lbGodModeOff;

    public Text lbVersion;
    public Button btnRate;
    public Text lbRate;

    public Button btnShowFirebaseId;
    /// <summary>
    /// Taps counted toward showing the Firebase token; it returns to 0 when the token request
    /// fires.
    /// </summary>
    int countShowFirebaseId = 0;

    public Button btnSwitchContentMode;
    /// <summary>
    /// Same tap counter, for the content-mode switch.
    /// </summary>
    int countSwitchContentMode = 0;
    /// <summary>
    /// True only while a content-tool load is pending; Update then adds frame time to contentTimer
    /// until the load callback or the timeout clears both.
    /// </summary>
    bool isContentTimerCount;
    float contentTimer;

    private void Awake()
    {
        // Only the first instance registers; a later instance stays alive but is not reachable
        // through Instance.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    void Start()
    {
        colorOn = Color.white;
        colorOff = UISupport.Instance.GetRGBColor(252f, 39f, 156f, 255f);

        // Each toggle button needs children named "On" and "Off", each with its label Text as
        // first child; if a child is missing, Find returns null and these lines throw.
        sprSoundOn = btnSound.transform.Find("On").gameObject.GetComponent<Image>();
        sprSoundOff = btnSound.transform.Find("Off").gameObject.GetComponent<Image>();
        sprMusicOn = btnMusic.transform.Find("On").gameObject.GetComponent<Image>();
        sprMusicOff = btnMusic.transform.Find("Off").gameObject.GetComponent<Image>();

        lbSoundOn = btnSound.transform.Find("On").GetChild(0).gameObject.GetComponent<Text>();
        lbSoundOff = btnSound.transform.Find("Off").GetChild(0).gameObject.GetComponent<Text>();
        lbMusicOn = btnMusic.transform.Find("On").GetChild(0).gameObject.GetComponent<Text>();
        lbMusicOff = btnMusic.transform.Find("Off").GetChild(0).gameObject.GetComponent<Text>();

        sprArrowLanguage = btnLanguage.transform.Find("Arrow").gameObject.GetComponent<Image>();
        lbLanguage = btnLanguage.transform.Find("Lang").gameObject.GetComponent<Text>();

        sprGodModeOn = btnGodMode.transform.Find("On").gameObject.GetComponent<Image>();
        sprGodModeOff = btnGodMode.transform.Find("Off").gameObject.GetComponent<Image>();

        lbGodModeOn = btnGodMode.transform.Find("On").GetChild(0).gameObject.GetComponent<Text>();
        lbGodModeOff = btnGodMode.transform.Find("Off").GetChild(0).gameObject.GetComponent<Text>();

        btnSound.onClick.AddListener(this.BtnSound_Click);
        btnMusic.onClick.AddListener(this.BtnMusic_Click);
        btnLanguage.onClick.AddListener(this.BtnLanguage_Click);
        btnCloseLanguage.onClick.AddListener(this.BtnLanguage_Click);
        btnRate.onClick.AddListener(this.BtnRate_Click);

        btnShowAds.onClick.AddListener(this.BtnShowAds_Click);
        btnSelect.onClick.AddListener(this.BtnSelect_Click);
        btnGodMode.onClick.AddListener(this.BtnGodMode_Click);
        btnRemoveNoteEvent.onClick.AddListener(this.BtnRemoveNoteEvent_Click);
        btnShowFirebaseId.onClick.AddListener(this.BtnShowFirebaseId_Click);
        btnSwitchContentMode.onClick.AddListener(this.BtnSwitchContentMode_Click);

        // Release builds hide the debug buttons, and for god mode the whole parent row; their
        // click handlers stay registered.
        if (GSetting.IsRelease)
        {
            btnShowAds.gameObject.SetActive(false);
            btnSelect.gameObject.SetActive(false);
            btnGodMode.transform.parent.gameObject.SetActive(false);
            btnRemoveNoteEvent.gameObject.SetActive(false);
        }

        // Opens with the language panel closed, the arrow unrotated and the credits shown, the
        // same state as the closing branch of BtnLanguage_Click.
        sprArrowLanguage.transform.SetRotation(new Vector3(0, 0, 0), Space.World);
        objCredit.SetActive(true);
        objLanguage.SetActive(false);

        for (int i = 0; i < btnChooseLanguage.Length; i++)
        {
            // A per-iteration copy is needed because the lambda would otherwise capture the shared
            // loop variable i, and every button would pass btnChooseLanguage.Length.
            int btnId = i;
            btnChooseLanguage[i].onClick.AddListener(delegate { this.BtnChooseLanguage_Click(btnId); });
        }

        lbVersion.text = "V" + Application.version;

        // Must come after the caching above, because LoadData writes to those fields.
        LoadData();
    }

    void Update()
    {
        if (isContentTimerCount)
        {
            contentTimer += Time.deltaTime;
            // After more than 60 seconds of scaled frame time with no callback from LoadContent,
            // the overlay is removed and a restart notice is shown; IsUseContentTool and the song
            // list are left as they were.
            if (contentTimer > 60)
            {
                isContentTimerCount = false;
                contentTimer = 0f;

                UISupport.Instance.HideOverlay();

                UISupport.Instance.ShowNoticeMessage("Out of time! Load content from server fail please restart application to try again!");
            }
        }
    }

    /// <summary>
    /// Each toggle pair acts like a radio pair: the active side gets the "btn_bg_0" sprite and a
    /// white label, the other side the "transparent" sprite and a colorOff label. Every handler
    /// calls this after a change, so a new setting needs its branch here.
    /// </summary>
    void LoadData()
    {
        if (PlayerData.Instance.IsSoundOn)
        {
            sprSoundOn.sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_0");
            lbSoundOn.color = colorOn;
            sprSoundOff.sprite = UISupport.Instance.uiAtlas.GetSprite("transparent");
            lbSoundOff.color = colorOff;
        }
        else
        {
            sprSoundOn.sprite = UISupport.Instance.uiAtlas.GetSprite("transparent");
            lbSoundOn.color = colorOff;
            sprSoundOff.sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_0");
            lbSoundOff.color = colorOn;
        }

        if (PlayerData.Instance.IsMusicOn)
        {
            sprMusicOn.sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_0");
            lbMusicOn.color = colorOn;
            sprMusicOff.sprite = UISupport.Instance.uiAtlas.GetSprite("transparent");
            lbMusicOff.color = colorOff;
        }
        else
        {
            sprMusicOn.sprite = UISupport.Instance.uiAtlas.GetSprite("transparent");
            lbMusicOn.color = colorOff;
            sprMusicOff.sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_0");
            lbMusicOff.color = colorOn;
        }

        if (GSetting.IsGodMode)
        {
            sprGodModeOn.sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_0");
            lbGodModeOn.color = colorOn;
            sprGodModeOff.sprite = UISupport.Instance.uiAtlas.GetSprite("transparent");
            lbGodModeOff.color = colorOff;
        }
        else
        {
            sprGodModeOn.sprite = UISupport.Instance.uiAtlas.GetSprite("transparent");
            lbGodModeOn.color = colorOff;
            sprGodModeOff.sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_0");
            lbGodModeOff.color = colorOn;
        }

        // The two Chinese variants get readable names; any other language shows its raw enum
        // member name.
        if(PlayerData.Instance.Language == Language.ChineseSimplified)
        {
            lbLanguage.text = "Simplified Chinese";
        }
        else if (PlayerData.Instance.Language == Language.ChineseTraditional)
        {
            lbLanguage.text = "Traditional Chinese";
        }
        else
        {
            lbLanguage.text = Enum.GetName(PlayerData.Instance.Language.GetType(), PlayerData.Instance.Language);
        }

        // Button i is highlighted when i equals the numeric enum value, so btnChooseLanguage must
        // follow the Language enum order; with a value of 2, only button 2 gets white text and the
        // rest turn gray.
        int langId = (int)PlayerData.Instance.Language;
        for (int i = 0; i < btnChooseLanguage.Length; i++)
        {
            if (i == langId)
            {
                btnChooseLanguage[i].transform.GetChild(0).gameObject.GetComponent<Text>().color = Color.white;
            }
            else
            {
                btnChooseLanguage[i].transform.GetChild(0).gameObject.GetComponent<Text>().color = Color.gray;
            }
        }

        // Any mismatch with the remote LastVersion, not only an older local build, turns the rate
        // button into the update prompt; the texts come from LocalizationManager and follow the
        // current language.
        if (Application.version != RemoteCfg.GetString(RemoteKey.LastVersion))
        {
            lbRate.text = LocalizationManager.instance.GetString("NewVersion").ToUpper();
            btnRate.transform.Find("Lang").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetString("UpdateNow");
        }
        else
        {
            lbRate.text = LocalizationManager.instance.GetString("SupportUs").ToUpper();
            btnRate.transform.Find("Lang").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetString("RateNow");
        }
    }

    void BtnSound_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        // The flag is flipped before LoadSoundConfig and LoadData run, so both see the new value;
        // BtnMusic_Click follows the same order.
        PlayerData.Instance.SetSoundOn(!PlayerData.Instance.IsSoundOn);
        PlayerData.Instance.LoadSoundConfig();
        LoadData();
    }

    void BtnMusic_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        PlayerData.Instance.SetMusicOn(!PlayerData.Instance.IsMusicOn);
        PlayerData.Instance.LoadSoundConfig();
        LoadData();
    }

    void BtnGodMode_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        // God mode lives in GSetting rather than PlayerData; this handler only flips it and
        // redraws.
        GSetting.IsGodMode = !GSetting.IsGodMode;
        LoadData();
    }

    void BtnShowAds_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AdsManager.instance.ShowInterstitialVideo(VIDEOREWARD.SKIPABLE_ENDGAME);
    }

    void BtnSelect_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        UISupport.Instance.PrepareShowFileSelector(0);
    }

    /// <summary>
    /// Language list and credits take turns: opening the list hides the credits and turns the arrow
    /// 180 degrees about X. The close button uses this handler too, so closing always goes through
    /// the active branch.
    /// </summary>
    void BtnLanguage_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        if (objLanguage.activeSelf)
        {
            sprArrowLanguage.transform.SetRotation(new Vector3(0, 0, 0), Space.World);
            objLanguage.SetActive(false);
            objCredit.SetActive(true);
        }
        else
        {
            sprArrowLanguage.transform.SetRotation(new Vector3(180, 0, 0), Space.World);
            objLanguage.SetActive(true);
            objCredit.SetActive(false);
        }
    }

    void BtnChooseLanguage_Click(int btnId)
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        PlayerData.Instance.SetLanguage((Language)btnId);
        Debug.Log(PlayerData.Instance.Language.ToString());
        // After the change, the localization dictionary is rebuilt from
        // FileDownloader.LoadLanguageData() with "English" as the second argument, and LoadData
        // then redraws the language label and the rate texts.
        LocalizationManager.instance.GetDictionary(FileDownloader.LoadLanguageData(), "English");
        LoadData();
    }

    void BtnRate_Click()
    {
        // With no URL the tap does nothing, and unlike the other buttons no click sound plays.
        var url = UISupport.GetAppUrl();
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

    void BtnShowFirebaseId_Click()
    {
        // Taps one to five only raise the count from 0 to 5; the sixth resets it and requests the
        // token. The token is shown only if the task completed without fault or cancel, and
        // ContinueWithOnMainThread runs the callback on Unity's main thread for the UI call.
        if (countShowFirebaseId < 5)
        {
            Debug.Log("count: " + countShowFirebaseId);
            countShowFirebaseId++;
        }
        else
        {
            countShowFirebaseId = 0;
            FirebaseInstanceId.DefaultInstance.GetTokenAsync().ContinueWithOnMainThread(task =>
            {
                Debug.Log("Abc");
                if (!task.IsCanceled && !task.IsFaulted && task.IsCompleted)
                {
                    UISupport.Instance.ShowSystemMessage(task.Result);
                }
                else
                {
                    Debug.Log("Abc");
                }
            });
        }
    }

    void BtnSwitchContentMode_Click()
    {
        // As with the token button, the sixth tap switches the mode and then calls the home button
        // handler if a HomeController exists.
        if (countSwitchContentMode < 5)
        {
            countSwitchContentMode++;
        }
        else
        {
            countSwitchContentMode = 0;
            SwitchContentMode();
            if (HomeController.Instance)
            {
                HomeController.Instance.BtnHome_Click();
            }
        }
    }

    void BtnRemoveNoteEvent_Click()
    {
        // Sets the note-event achievement counter to 100 and the earned count to 0, then empties
        // the unlocked event song list and writes it.
        AchievementData.SetInt(AchievementType.NOTE_EVENT, 100);
        AchievementData.SetInt(AchievementType.NOTE_EVENT_EARN, 0);
        PlayerData.Instance.UnlockedEventSong = new List<Song>();
        PlayerData.Instance.WriteEventSong();
    }

    /// <summary>
    /// Going from local to content-tool songs is asynchronous, and the flag flips only in
    /// LoadContent's success callback. Going back is synchronous: the CSV is read and the flag
    /// flips at once.
    /// </summary>
    void SwitchContentMode()
    {
        if (!GSetting.IsUseContentTool)
        {
            // The key and sort order are registered once per run, guarded by
            // GSetting.IsInitContentTool.
            if (!GSetting.IsInitContentTool)
            {
                AmaContentTool.InitKey("YOUR_CONTENT_TOOL_KEY");
                AmaContentTool.InitSortingType(AmaContentSortingType.DESCENDING_BY_LATEST_UPDATED);
                GSetting.IsInitContentTool = true;
            }

            // The timeout starts and the overlay goes up before the request, so the screen stays
            // blocked until the callback or Update hides it.
            contentTimer = 0;
            isContentTimerCount = true;
            UISupport.Instance.ShowOverlay();

            LoadContent();
        }
        else
        {
            GSetting.ListSong = new List<Song>();
            // The first line is skipped as a header, and reading stops at end of file or at the
            // first empty line. Every other line is split on each comma into a Song. Example: a
            // header, two rows, a blank line and more rows give two songs.
            using (StreamReader reader = new StreamReader(UISupport.GetPersistentPath() + "songconfig.csv"))
            {
                string line;
                int i = 0;
                while ((line = reader.ReadLine()) != null && line != string.Empty)
                {
                    if (i != 0)
                    {
                        string[] parts = line.Split(',');
                        Song song = new Song(parts);
                        GSetting.ListSong.Add(song);
                    }
                    i++;
                }
            }

            // This branch runs only when the flag is true, so the flip always sets it to false.
            GSetting.IsUseContentTool = !GSetting.IsUseContentTool;
            if (HomeController.Instance)
            {
                HomeController.Instance.LoadSong(true);
                HomeController.Instance.BtnHome_Click();
            }
        }
    }

    /// <summary>
    /// On success the callback replaces GSetting.ListSong with one Song per returned link; on
    /// failure the current list and mode stay.
    /// </summary>
    void LoadContent()
    {
        AmaContentTool.LoadDataWithContentFiles((AmaInfoWithContentResult res) =>
        {
            if (res.resultCode == AmaContentResultCode.SUCCESS)
            {
                Debug.LogWarning("Content Tool Load Success With Total Song:" + res.linkData.Count);
                GSetting.ListSong = new List<Song>();

                for (var i = 0; i < res.linkData.Count; i++)
                {
                    var song = res.linkData[i];
                    Debug.LogWarning("Content Song " + (i + 1) + ":" + song.songName + "," + song.singer + "," + song.urlSong + "," + song.urlContent + "," + song.lastUpdated);

                    Song songConfig = new Song();
                    songConfig.Level = i;
                    // Path is the last '/' segment of urlSong, and Name drops ".mp3" and turns
                    // underscores into spaces: "a/b/my_song.mp3" gives Path "my_song.mp3" and Name
                    // "my song". Level is the index, starting at 0.
                    string[] nameSongSplit = song.urlSong.Split('/');
                    string nameSong = nameSongSplit[nameSongSplit.Length - 1];
                    songConfig.Path = nameSong;
                    songConfig.ContentPath = song.urlSong;
                    songConfig.Name = songConfig.Path.Replace(".mp3", string.Empty).Replace("_", " ");
                    songConfig.Theme = 3;
                    songConfig.PriceType = Currency.ADS;
                    GSetting.ListSong.Add(songConfig);
                }

                // The timeout is stopped before the overlay hides, so Update cannot show the
                // timeout notice after a successful load.
                isContentTimerCount = false;
                contentTimer = 0f;

                UISupport.Instance.HideOverlay();

                // The flag flips only here on success, and the home screen then reloads its songs
                // from the new list.
                GSetting.IsUseContentTool = !GSetting.IsUseContentTool;
                if (HomeController.Instance)
                {
                    HomeController.Instance.LoadSong(true);
                    HomeController.Instance.BtnHome_Click();
                }
            }
            else
            {
                Debug.LogError("Content Tool Load Song Have Error:" + res.info);
                // On error only the timeout and overlay are cleared, so the user stays in local
                // mode and can tap again.
                isContentTimerCount = false;
                contentTimer = 0f;

                UISupport.Instance.HideOverlay();
            }
        });
    }
}
