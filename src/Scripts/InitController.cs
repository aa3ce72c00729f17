/*
 * Boots the game. Awake copies the inspector flags into the shared GSetting statics, works out
 * screen scaling values and makes sure the songs folder exists. It then either loads the song list
 * through AmaContentTool, retrying failures while a 60-second window counted in Update is open, or
 * goes straight to waiting for remote config. Update waits up to 10 seconds for RemoteCfg before
 * PlayerData.LoadAllValue runs. Once loadedSongData, loadedShopData and loadedAchievementData are
 * all true, it updates login-day achievements, migrates player data and starts AnimationLoading,
 * which opens either the game scene for a first play or the home scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Amanotes.ContentTool;
using UnityEngine;
using UnityEngine.UI;

public class InitController : MonoBehaviour
{
    /// <summary>
    /// Only the first Awake assigns this; a later instance leaves it pointing at the first.
    /// </summary>
    public static InitController Instance;

    public bool isRelease;

    public bool isDisableEndlessMode;

    public bool isActiveFacebook;

    public bool isShowChallenge;

    public bool isActiveAds;

    public bool isActiveNoteEvent;

    public bool isTest;

    public bool isActiveCurvyRemote;

    public bool isGodMode;

    public bool isUseContentTool;

    public bool isShowTimeInRoad;

    public bool isForScreenRecord;

    public bool isActiveCameraRadius;

    /// <summary>
    /// Nothing in this class sets these three to true, so the final block of Update waits for
    /// outside code to raise all of them.
    /// </summary>
    public bool loadedSongData;

    public bool loadedShopData;

    public bool loadedAchievementData;

    public Sprite loadingSpr;

    public Image sprLoadingBg;

    public Image sprLoading;

    private bool isLoadingSpr;

    /// <summary>
    /// While true, Update adds frame time to timerToSkip and polls RemoteCfg.
    /// </summary>
    private bool isCheckRemoteConfig;

    private float timerToSkip;

    /// <summary>
    /// Also acts as permission to retry: LoadContent only calls itself again while this is true.
    /// </summary>
    private bool isContentTimerCount;

    private float contentTimer;


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        GSetting.IsRelease = isRelease;
        GSetting.IsTest = isTest;
        GSetting.IsDisableEndlessMode = isDisableEndlessMode;
        GSetting.IsGodMode = isGodMode;
        GSetting.IsUseContentTool = isUseContentTool;
        // The content-tool path forces Facebook off whatever the inspector flag says.
        if (GSetting.IsUseContentTool)
        {
            GSetting.IsActiveFacebook = false;
        }
        else
        {
            GSetting.IsActiveFacebook = isActiveFacebook;
        }
        GSetting.IsShowTimeInRoad = isShowTimeInRoad;
        GSetting.IsForScreenRecord = isForScreenRecord;
        GSetting.IsActiveCameraRadius = isActiveCameraRadius;
        GSetting.IsActiveCurvyRemote = isActiveCurvyRemote;
        GSetting.IsActiveAds = isActiveAds;
        GSetting.IsActiveNoteEvent = isActiveNoteEvent;
        GSetting.Init();
        GSetting.ScreenHeight = 1920f;
        // Width scaled to a fixed 1920 height. For example, a 1125x2436 screen gives
        // 1125/2436*1920 ≈ 886.7, truncated to 886.
        GSetting.ScreenWidth = (int) (((float) Screen.width) / ((float) Screen.height) * GSetting.ScreenHeight);
        Debug.Log("ScreenWidth: " + GSetting.ScreenWidth);
        // 1920*0.5625 is 1080, the width of a 9:16 screen at that height, so a 1080x1920 screen
        // gives 1.0 and the 886 above gives about 0.82.
        GSetting.WidthRatio = GSetting.ScreenWidth / (1920f * 0.5625f);
        Debug.Log("WidthRatio: " + GSetting.WidthRatio);
        GSetting.ScreenRatio = ((float)Screen.height) / ((float)Screen.width);
        Debug.Log("Screen Ratio: " + GSetting.ScreenRatio);
        GSetting.LeftPos = new Vector3(-2160f, 0, 0);
        GSetting.RightPos = new Vector3(2160f, 0, 0);
        GSetting.TopPos = new Vector3(0, 1920f, 0);
        GSetting.BottomPos = new Vector3(0, -1920f, 0);
        Debug.Log(Application.persistentDataPath);
        this.sprLoadingBg.sprite = this.loadingSpr;
        // The loading image stays hidden until AnimationLoading blinks it.
        this.sprLoading.gameObject.SetActive(false);
        GSetting.SongPath = Path.Combine(Application.persistentDataPath, "Songs");
        // A failed create is caught and startup carries on. Only a message containing "Disk full"
        // shows a notice; any other error is just logged.
        if (!Directory.Exists(GSetting.SongPath))
        {
            try
            {
                Directory.CreateDirectory(GSetting.SongPath);
            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
                if (e.Message.Contains("Disk full"))
                {
                    UISupport.Instance.ShowNoticeMessage(LocalizationManager.instance.GetString("DISK_FULL"));
                }
            }
        }
        // The content-tool path starts the 60-second timeout before the first request. The other
        // path starts the remote-config wait right away.
        if (isUseContentTool)
        {
            AmaContentTool.InitKey("YOUR_CONTENT_TOOL_KEY");
            AmaContentTool.InitSortingType(AmaContentSortingType.DESCENDING_BY_LATEST_UPDATED);
            GSetting.IsInitContentTool = true;
            this.contentTimer = 0;
            this.isContentTimerCount = true;
            LoadContent();
        }
        else
        {
            timerToSkip = 0;
            isCheckRemoteConfig = true;
        }
    }

    private void LoadContent()
    {
        AmaContentTool.LoadDataWithContentFiles((res) =>
        {
            if (res.resultCode == AmaContentResultCode.SUCCESS)
            {
                Debug.LogWarning("Content Tool Load Success With Total Song:" + res.linkData.Count);
                // The list is replaced, not appended to. Level is the song's index in the
                // response.
                GSetting.ListSong = new List<Song>();
                for (int i = 0; i < res.linkData.Count; i++)
                {
                    AmaInfoWithContent amaInfo = res.linkData[i];
                    Debug.LogWarning("Content Song " + (i + 1) + ":" + amaInfo.songName + "," + amaInfo.singer + "," + amaInfo.urlSong + "," + amaInfo.urlContent + "," + amaInfo.lastUpdated);
                    Song newSong = new Song();
                    newSong.Level = i;
                    // The last URL segment becomes Path. For example, "a/b/My_Song.mp3" gives Path
                    // "My_Song.mp3" and Name "My Song".
                    string[] urlParts = amaInfo.urlSong.Split('/');
                    string songName = urlParts[urlParts.Length - 1];
                    newSong.Path = songName;
                    newSong.ContentPath = amaInfo.urlSong;
                    newSong.Name = newSong.Path.Replace(".mp3", string.Empty).Replace("_", " ");
                    newSong.Theme = 3;
                    newSong.PriceType = Currency.ADS;
                    GSetting.ListSong.Add(newSong);
                }
                // Success stops the content timeout and only then starts the remote-config wait,
                // so on this path the 10 seconds count from here.
                this.isContentTimerCount = false;
                this.contentTimer = 0;
                timerToSkip = 0;
                isCheckRemoteConfig = true;
            }
            else
            {
                Debug.LogError("Content Tool Load Song Have Error:"+res.info);
                // Failures retry immediately and with no delay for as long as the timeout window
                // is open. Once Update clears the flag, the next failure stops the chain.
                if (this.isContentTimerCount)
                {
                    LoadContent();
                }
            }
        });
    }

    void Start()
    {
        GameTime.StartTimer();
    }

    void Update()
    {
        if (this.isContentTimerCount)
        {
            this.contentTimer += Time.deltaTime;

            // After 60 seconds without a successful load, the retries stop and the user is told to
            // restart. The remote-config wait never starts in that case.
            if (this.contentTimer > 60)
            {
                this.isContentTimerCount = false;
                this.contentTimer = 0;
                UISupport.Instance.ShowNoticeMessage("Out of time! Load content from server fail please restart application to try again!");
            }
        }

        if (isCheckRemoteConfig)
        {
            this.timerToSkip += Time.deltaTime;
            // Either branch clears the flag, so LoadAllValue runs once, whether remote config
            // arrives in time or not. The return skips the rest of Update for this frame.
            if (this.timerToSkip >= 10)
            {
                Debug.Log("Skip Load Remote Config!");
                this.isCheckRemoteConfig = false;
                PlayerData.Instance.LoadAllValue();
                return;
            }
            else
            {
                if (RemoteCfg.loaded)
                {
                    Debug.Log("RemoteCfg.loaded");
                    this.isCheckRemoteConfig = false;
                    // The remote value overrides the IsActiveNoteEvent copied in Awake.
                    GSetting.IsActiveNoteEvent = RemoteCfg.GetBool(RemoteKey.ActiveMusicEvent);
                    PlayerData.Instance.LoadAllValue();
                }
            }
        }

        if (loadedSongData && loadedShopData && loadedAchievementData)
        {
            Debug.Log("Load Login Day");
            var curDate = PlayerData.DTimeToUTime(System.DateTime.Today);
            // True only on the first run of a later calendar day. That run counts a login day,
            // resets the daily home-load count and recalculates challenges.
            if (curDate > PlayerData.Instance.GetLastLoginDay())
            {
                AchievementData.SetInt(AchievementType.LOGIN_DAY, AchievementData.GetInt(AchievementType.LOGIN_DAY) + 1);
                AchievementData.SetInt(AchievementType.LOAD_HOME_IN_DAY, 0);
                PlayerData.Instance.SetLastLoginDay();
                PlayerData.Instance.SetFirstLoginTimeInDay();
                PlayerData.Instance.CalculateChallenge();
                GSetting.IsShowChallengeFirstLoginDay = true;
            }
            else
            {
                PlayerData.Instance.FirstLoginTimeInDay = PlayerData.Instance.GetFirstLoginTimeInDay();
            }

            if (PlayerData.Instance.GetVersion() < PlayerData.PlayerDataVersion)
            {
                // Runs every migration step in order. For example, stored version 2 with
                // PlayerDataVersion 4 calls UpdateVersion(3), then UpdateVersion(4), then saves 4.
                for (int i = PlayerData.Instance.GetVersion() + 1; i <= PlayerData.PlayerDataVersion; i++)
                {
                    PlayerData.Instance.UpdateVersion(i);
                }
                PlayerPrefs.SetInt("PlayerDataVersion", PlayerData.PlayerDataVersion);
            }

            // Clearing only this flag keeps the whole block, and a second AnimationLoading, from
            // running again next frame while the other two flags stay true.
            loadedSongData = false;
            FileDownloader.Instance.GetOnlineConfigFile();

            StartCoroutine(AnimationLoading());
        }
    }

    /// <summary>
    /// Loads the home scene after a one-second delay.
    /// </summary>
    IEnumerator StartGame()
    {
        yield return new WaitForSeconds(1);
        Application.LoadLevel("1.Home");
    }
    /// <summary>
    /// After 2 seconds it shows, hides, shows, hides and shows the image 0.2 seconds apart, ending
    /// visible. It waits 1 more second before reporting the game as loaded.
    /// </summary>
    IEnumerator AnimationLoading()
    {
        yield return new WaitForSeconds(2);
        SoundManager.instance.Play(SoundKey.LOADING);
        this.sprLoading.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        this.sprLoading.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        this.sprLoading.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        this.sprLoading.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        this.sprLoading.gameObject.SetActive(true);

        yield return new WaitForSeconds(1);
        Configuration.instance.GameLoaded();
       
        // A first play skips the home scene and starts NORMAL mode with three lines. SelectedId
        // goes to the last song whose Path equals FirstSong and is left unchanged if none match.
        if (GSetting.IsFirstPlay && !GSetting.IsUseContentTool)
        {
            GSetting.GameMode = GameMode.NORMAL;
            GSetting.LineMode = LineMode.THREE;
            
            for (int i = 0; i < GSetting.ListSong.Count; i++)
            {
                if (GSetting.ListSong[i].Path == GSetting.FirstSong)
                {
                    GSetting.SelectedId = i;
                }
            }
            AchievementData.SetInt(AchievementType.SONG_START, AchievementData.GetInt(AchievementType.SONG_START) + 1);
            UISupport.Instance.LoadLevel("2.Game");
        }
        else
        {
            Application.LoadLevel("1.Home");
        }
    }


    /// <summary>
    /// Initializes ads, waits five seconds, then requests a TEST rewarded video with null
    /// callbacks.
    /// </summary>
    IEnumerator TestAds()
    {
        AdsManager.instance.Init();
        yield return new WaitForSeconds(5);
        Debug.Log("ShowAds!!!!!!!!!!!!!!!!!!!!");
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.TEST, null, true, null);
    }
}
