/*
 * Runs the home screen of a song game. Start sizes the background to the screen ratio, wires every
 * button, puts the home panel at the centre with shop and settings parked to the right, and fills
 * a scroll list of pooled SongObject rows named "song-N". LoadSong sizes the list content and
 * spawns the first rows, ScrollMoved keeps only a window of eight indices around the view, and
 * LoadSongById places each row by its index. When a note event is on and fewer than three
 * note-event earns are counted, index 0 becomes an event row and song data shifts down by one.
 * Each way into a game frees the pooled rows, sets normal three-line mode and loads the "2.Game"
 * scene, while Update drives the achievement reminder and the sale countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class HomeController : MonoBehaviour
{
    /// <summary>
    /// Set only by the first Awake, so a later instance leaves it pointing at the first; the play
    /// paths call Instance.BackupItem through it.
    /// </summary>
    public static HomeController Instance;
    [SerializeField]
    public UnityEngine.U2D.SpriteAtlas uiAtlas;
    public Image Background;
    public Button btnPlay;
    public GameObject objHead;
    public GameObject objHeadLoggedIn;
    public Button btnFreeItem;
    public Button btnAchievement;
    public Button btnFreeItemLoggedIn;
    public Button btnAchievementLoggedIn;

    public Button btnLetgo;
    
    public Button btnChallenge;
    public Button btnNoteEvent;

    private string lastSongId;
    public Text lastSongName;

    public Button btnHome, btnShop, btnSettings;
    public Image sprLine1, sprLine2;
    public ScrollRect levelScroll;
    private RectTransform viewPort;
    private RectTransform contents;
    public Transform headItem;

    /// <summary>
    /// Pooled row template; the pool is created with 6 instances in Start and rows are spawned and
    /// recycled through ObjectPoolExtensions.
    /// </summary>
    public SongObject songPrefab;
    /// <summary>
    /// The rows spawned right now. ScrollMoved tells them apart only by their GameObject name
    /// "song-N", so every spawn must set that name.
    /// </summary>
    public List<SongObject> allSongItem;
    /// <summary>
    /// True while LoadSongById spawns a row; ScrollMoved returns at once while it is set, so a
    /// scroll callback raised during a spawn cannot start another recycle pass.
    /// </summary>
    private bool isLoadingItem = false;
    private bool isLoadListSongDone = false;
    /// <summary>
    /// Row height plus gap gives a pitch of 290 between row centres, used both for placing rows and
    /// for turning the content position back into a row index.
    /// </summary>
    const float songItemHeight = 275f;
    const float songItemDistance = 15f;

    /// <summary>
    /// Total content height set by LoadSong; ScrollMoved needs it to turn the content's y into a
    /// row index.
    /// </summary>
    private float levelListHeight;
    /// <summary>
    /// Local y of row 0; row N sits at startY - 290 * N.
    /// </summary>
    private float startY;

    private float itemScale;
    /// <summary>
    /// Update restarts the button coroutine whenever this is false, so the loop runs for as long as
    /// the screen exists.
    /// </summary>
    private bool isAniLetgoRun = false;
    /// <summary>
    /// Lock for the panel switch handlers; set when a switch starts and cleared by SetMoveTime, so
    /// a second tap during a move is ignored.
    /// </summary>
    private bool isMoving = false;

    public Camera uiCamera;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    // Use this for initialization
    void Start()
    {
        Application.targetFrameRate = 45;
        Input.multiTouchEnabled = false;
        Resources.UnloadUnusedAssets();

        // This counter is read by three delayed checks: the daily reward opens only when it is 1,
        // the sale shop auto-opens only at 2 and the challenge auto-opens only at 3, so each popup
        // appears on a different visit to this screen.
        AchievementData.SetInt(AchievementType.LOAD_HOME_IN_DAY, AchievementData.GetInt(AchievementType.LOAD_HOME_IN_DAY) + 1);
        Debug.Log("LOAD_HOME_IN_DAY " + AchievementData.GetInt(AchievementType.LOAD_HOME_IN_DAY));

        // At a ratio of 16/9 or less the background stretches horizontally and its height becomes
        // ratio times ScreenHeight; above that it stretches vertically and its width becomes ratio
        // times ScreenWidth.
        if (GSetting.ScreenRatio <= 16f / 9f)
        {
            RectTransformExtensions.SetAnchor(Background.rectTransform, AnchorPresets.HorStretchMiddle, 0, 0);
            Background.rectTransform.sizeDelta = new Vector2(0, GSetting.ScreenRatio * GSetting.ScreenHeight);

        }
        else
        {
            RectTransformExtensions.SetAnchor(Background.rectTransform, AnchorPresets.VertStretchCenter, 0, 0);
            Background.rectTransform.sizeDelta = new Vector2(GSetting.ScreenRatio * GSetting.ScreenWidth, 0);
        }

        UISupport.Instance.header.gameObject.SetActive(true);

        UISupport.Instance.LoadLevelDone();

        btnPlay.onClick.AddListener(BtnPlay_Click);
        btnFreeItem.onClick.AddListener(BtnFreeItem_Click);
        btnAchievement.onClick.AddListener(BtnAchievement_Click);
        // The logged-in head variants share the same handlers as the plain ones.
        btnFreeItemLoggedIn.onClick.AddListener(BtnFreeItem_Click);
        btnAchievementLoggedIn.onClick.AddListener(BtnAchievement_Click);
        btnLetgo.onClick.AddListener(BtnLetgo_Click);
        
        btnChallenge.onClick.AddListener(BtnChallenge_Click);
        btnNoteEvent.onClick.AddListener(BtnNoteEvent_Click);

        btnHome.onClick.AddListener(BtnHome_Click);
        btnShop.onClick.AddListener(BtnShop_Click);
        btnSettings.onClick.AddListener(BtnSettings_Click);

        AniBtnLetgo();

        // Home starts at the centre with both other panels parked at RightPos; each switch handler
        // re-parks the panel that is not moving before it animates.
        SetButton(btnHome);
        currentCenter = homeTrans;

        homeTrans.SetLocalPosition(Vector3.zero);
        shopTrans.SetLocalPosition(GSetting.RightPos);
        settingTrans.SetLocalPosition(GSetting.RightPos);

        // The scroll parts are found by child name, so renaming "Viewport", "Content" or "Head" in
        // the scene makes these lookups fail.
        viewPort = levelScroll.transform.Find("Viewport").gameObject.GetComponent<RectTransform>();
        contents = viewPort.transform.Find("Content").gameObject.GetComponent<RectTransform>();
        headItem = contents.transform.Find("Head");
        allSongItem = new List<SongObject>();
        ObjectPoolExtensions.CreatePool(songPrefab, 6);

        if (GSetting.IsActiveNoteEvent && !GSetting.isEventNote)
        {
            PlayerData.Instance.LoadNoteEvent();
        }

        // The reward, sale and challenge checks run 0.5 seconds after Start, in that order.
        StartCoroutine(LoadDailyReward());

        // The list is filled before the scroll listener is attached, so the first layout does not
        // run ScrollMoved. LoadSong(true) also loads the song data that LoadLastSong reads next.
        LoadSong(true);
        levelScroll.onValueChanged.AddListener(ScrollMoved);

        LoadLastSong();
        UISupport.Instance.ShowCurrency();

        // Opens the shop panel right away when the flag asks for it.
        if (GSetting.IsNeedShowTreasureShop)
        {
            BtnShop_Click();
        }
        CheckHasAchivementClaim();
        if (SuperpoweredSDK.Instance.IsPlaying())
        {
            SuperpoweredSDK.Instance.PauseMusic();
        }
        AchievementData.Instance.SetCanShow(true);

        RateUs.CheckAndOpenRate();

        CheckLoggedIn();
        if (GSetting.IsActiveFacebook && FB.IsLoggedIn && CoreUser.instance.user != null)
        {
            ShowLoggedInPlayerInfor(CoreUser.instance.user);
        }

        btnSale.onClick.AddListener(BtnSale_Click);
        // The force-update popup needs the app version to differ from the remote LastVersion and
        // ForceUpdate to be non-zero. Clearing IsCanShowForceUpdate keeps it from showing again
        // while that flag stays false.
        if (Application.version != RemoteCfg.GetString(RemoteKey.LastVersion) && RemoteCfg.GetInt(RemoteKey.ForceUpdate) != 0 && GSetting.IsCanShowForceUpdate)
        {
            GSetting.IsCanShowForceUpdate = false;
            UISupport.Instance.ShowPopup("ForceUpdate", 0);
        }

        Debug.Log("ActiveDirectContinue " + RemoteCfg.GetBool(RemoteKey.ActiveDirectContinue));
    }

    /// <summary>
    /// Starting at the maximum makes the first frame with a pending claim show the reminder at
    /// once; after that it repeats every 3 seconds.
    /// </summary>
    private float achievementClaimTimer = 3;
    const float achievementClaimMaxTimer = 3;

    private void Update()
    {
        if (!isAniLetgoRun)
        {
            AniBtnLetgo();
        }

        if (hasAchievementClaim)
        {
            achievementClaimTimer += Time.deltaTime;
            if (achievementClaimTimer >= achievementClaimMaxTimer)
            {
                achievementClaimTimer = 0;
                ShowHasAchievementClaim();
            }
        }

        // The countdown text refreshes once a second while the sale button is shown. When the
        // remaining time string reads all zeros, the button is hidden, and that also stops this
        // block from running.
        if (btnSale.gameObject.activeSelf && GSetting.saleItem != null)
        {
            saleTimer += Time.deltaTime;
            if (saleTimer >= 1)
            {
                saleTimer = 0;
                string timeString = PlayerData.Instance.GetSaleTimeString(false);
                if (timeString == "00 : 00 : 00")
                {
                    btnSale.gameObject.SetActive(false);
                }
                else
                {
                    lbSaleTime.text = timeString;
                }
            }
        }
    }

    public Button btnLeaderboard;
    public RawImage sprAvatar;
    public Text lbRank;
    public Button btnSale;
    public Text lbSaleTime;
    float saleTimer = 0;

    public void CheckLoggedIn()
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            objHead.SetActive(true);
            objHeadLoggedIn.SetActive(false);
        }
        else
        {
            objHead.SetActive(true);
            objHeadLoggedIn.SetActive(false);
        }
    }

    public bool isSendShowBanner = false;

    /// <summary>
    /// Loads the avatar only when an avatar image is assigned.
    /// </summary>
    public void ShowLoggedInPlayerInfor(UserEntry user)
    {
        if (sprAvatar != null)
        {
            StartCoroutine(LoadAvatar(user.photoUrl));
        }
    }

    /// <summary>
    /// Downloads the image; on an error it logs and leaves the current texture in place. The
    /// request is disposed in both cases.
    /// </summary>
    IEnumerator LoadAvatar(string url)
    {
        var www = new WWW(url);

        yield return www;

        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("LoadAvatar");
            sprAvatar.texture = www.texture;
        }
        www.Dispose();
    }

    private void BtnFreeItem_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("home_free_item");
        PremiumShop.Instance.Init(ShopType.FREE, Currency.NONE);
    }

    private void BtnAchievement_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("home_achievement");
        AchievementUI.Instance.Init();
    }

    /// <summary>
    /// Selects the first song whose Level is 0. If none matches, SelectedId keeps its previous
    /// value. Unlike PlaySong, this path takes no live.
    /// </summary>
    private void BtnPlay_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if (GSetting.ListSong[i].Level == 0)
            {
                GSetting.SelectedId = i;
                break;
            }
        }
        GSetting.GameMode = GameMode.NORMAL;
        GSetting.LineMode = LineMode.THREE;
        UISupport.Instance.LoadLevel("2.Game");
    }

    /// <summary>
    /// The live cost is waived for VIP players and while the current time is before
    /// Infinite24hLive. Otherwise one live is taken: with Live 1 the count drops to 0 and the song
    /// starts, and with Live 0 the premium shop opens on lives and no game starts.
    /// </summary>
    public void PlaySong(string songPath, bool isWasteLive)
    {
        if (PlayerData.Instance.IsVIP)
        {
            isWasteLive = false;
        }

        if (PlayerData.DTimeToUTime(DateTime.Now) < PlayerData.Instance.Infinite24hLive)
        {
            isWasteLive = false;
        }

        if (isWasteLive)
        {
            if (PlayerData.Instance.Live >= 1)
            {
                AchievementData.Instance.SetCanShow(false);
                PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live - 1);
                PlaySong(songPath);
            }
            else
            {
                PremiumShop.Instance.Init(ShopType.NONE, Currency.LIVE);
            }
        }
        else
        {
            AchievementData.Instance.SetCanShow(false);
            PlaySong(songPath);
        }
    }

    /// <summary>
    /// Loads song data if the list is empty, finds the song by exact Path and falls back to index 0
    /// when no path matches.
    /// </summary>
    private void PlaySong(string songPath)
    {
        if (GSetting.ListSong == null || GSetting.ListSong.Count == 0)
        {
            SongItemData.Instance.LoadData();
        }
        GSetting.GameMode = GameMode.NORMAL;
        GSetting.LineMode = LineMode.THREE;

        int selectId = -1;
        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if (GSetting.ListSong[i].Path == songPath)
            {
                selectId = i;
                break;
            }
        }

        if (selectId == -1)
        {
            selectId = 0;
        }

        GSetting.SelectedId = selectId;

        // Shared file objects from earlier play are recycled and the list cleared before leaving
        // the scene.
        for (int i = 0; i < GSetting.AllFileObject.Count; i++)
        {
            ObjectPoolExtensions.Recycle(GSetting.AllFileObject[i]);
        }
        GSetting.AllFileObject.Clear();

        SuperpoweredSDK.Instance.SmoothStop(0.5f);

        PlayerData.Instance.SetLastSongId(songPath);

        ShopManager.Instance.BackupItem();
        // Recycles this screen's song rows (see BackupItem) before the scene change.
        Instance.BackupItem();

        AchievementData.SetInt(AchievementType.SONG_START, AchievementData.GetInt(AchievementType.SONG_START) + 1);
        UISupport.Instance.LoadLevel("2.Game");
    }

    public bool hasAchievementClaim = false;

    /// <summary>
    /// A claim is pending if any unlocked achievement id is missing from the received set; the
    /// result drives both the red dot and the timed reminder in Update.
    /// </summary>
    public void CheckHasAchivementClaim()
    {
        bool hasClaim = false;
        foreach (var id in PlayerData.Instance.UnlockedAchievement)
        {
            if (!PlayerData.Instance.ReceivedAchievement.Contains(id))
            {
                hasClaim = true;
                break;
            }
        }

        hasAchievementClaim = hasClaim;
        achievementClaimDot.SetActive(hasClaim);
    }

    public GameObject achievementClaimDot;
    public Text achievementCount;

    /// <summary>
    /// The badge number is unlocked count minus received count, for example 5 unlocked and 3
    /// received shows "2", followed by a half-second shake of the button.
    /// </summary>
    void ShowHasAchievementClaim()
    {
        int count = PlayerData.Instance.UnlockedAchievement.Count - PlayerData.Instance.ReceivedAchievement.Count;
        achievementCount.text = count.ToString();
        Shake(btnAchievement.transform, 0.5f);
    }

    /// <summary>
    /// Needs a non-empty song list, since an empty LastSongId falls back to ListSong[0]. If the
    /// stored id matches no path, SelectedId is left as it was and the label shows that song.
    /// </summary>
    private void LoadLastSong()
    {
        if (PlayerData.Instance.LastSongId == string.Empty)
        {
            lastSongId = GSetting.ListSong[0].Path;
        }
        else
        {
            lastSongId = PlayerData.Instance.LastSongId;
        }

        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if (GSetting.ListSong[i].Path == lastSongId)
            {
                GSetting.SelectedId = i;
                break;
            }
        }

        lastSongName.text = GSetting.ListSong[GSetting.SelectedId].Name;
    }

    /// <summary>
    /// The daily reward opens only when a gift is unlocked but not yet received and this is the
    /// first home visit counted.
    /// </summary>
    IEnumerator LoadDailyReward()
    {
        yield return new WaitForSeconds(0.5f);
        Debug.Log("Received: " + PlayerData.Instance.DailyGiftReceived + " Unlocked: " + PlayerData.Instance.DailyGiftUnlocked);
        if (PlayerData.Instance.DailyGiftReceived < PlayerData.Instance.DailyGiftUnlocked && AchievementData.GetInt(AchievementType.LOAD_HOME_IN_DAY) == 1)
        {
            DailyReward.Instance.Init();
        }
        LoadSale();
        LoadChallenge();
    }

    /// <summary>
    /// Runs only when ACTIVE_CHALLENGE is 1 and no note event is in progress; otherwise the
    /// challenge button keeps whatever state it had.
    /// </summary>
    public void LoadChallenge()
    {
        Debug.Log("LoadChallenge " + AchievementData.GetInt(AchievementType.ACTIVE_CHALLENGE));
        if (AchievementData.GetInt(AchievementType.ACTIVE_CHALLENGE) == 1 && !GSetting.isEventNote)
        {
            Debug.Log("LoadChallenge");
            GSetting.CurrentChallenge = PlayerData.Instance.GetCurrChallenge();
            if (GSetting.CurrentChallenge != null && RemoteCfg.GetBool(RemoteKey.ChallengeAutoShow) && AchievementData.GetInt(AchievementType.LOAD_HOME_IN_DAY) == 3)
            {
                Debug.Log(GSetting.CurrentChallenge.Path);
                ChallengeUI.Instance.Init();
            }
            if (GSetting.CurrentChallenge == null)
            {
                Debug.Log("Null");
                btnChallenge.gameObject.SetActive(false);
            }
            else
            {
                Debug.Log("1111");
                // A challenge with Cap 3 and Earn 3 hides the button; any other pair keeps it
                // shown.
                if (GSetting.CurrentChallenge.Cap == 3 && GSetting.CurrentChallenge.Earn == 3)
                {
                    btnChallenge.gameObject.SetActive(false);
                }
                else
                {
                    btnChallenge.gameObject.SetActive(true);
                }
            }
            // Each visible row re-checks its own challenge state against the challenge just
            // loaded.
            for (int i = 0; i < allSongItem.Count; i++)
            {
                allSongItem[i].CheckChallenge();
            }
        }
    }

    /// <summary>
    /// Picks at most one offer. A global sale comes first, then a special offer for the current
    /// login day, and the chosen offer is dropped if the player already has what it grants.
    /// </summary>
    public void LoadSale()
    {
        GSetting.saleItem = null;

        Debug.Log("GlobalSale: " + GSetting.ListGlobalSale.Count);
        Debug.Log("SpecialOffer: " + GSetting.ListSpecialOffer.Count);

        // Despite its name this holds the current time, and a global sale counts only when that
        // time lies strictly between its start and end.
        double endTime = PlayerData.DTimeToUTime(DateTime.Now);

        foreach (var item in GSetting.ListGlobalSale)
        {
            if (endTime > item.StartTime && endTime < item.EndTime)
            {
                Debug.Log("GlobalSaleItem");
                GSetting.saleType = SaleType.GLOBAL_SALE;
                GSetting.saleItem = new SaleItem(item)
                {
                    EndCheck = item.EndTime
                };
                break;
            }
        }

        if (GSetting.saleItem != null)
        {
            // A 24-hour-live sale is dropped while infinite lives are active, and a VIP sale is
            // dropped for VIP players.
            if (GSetting.saleItem.EarnType == Currency.LIVE24H && PlayerData.DTimeToUTime(DateTime.Now) < PlayerData.Instance.Infinite24hLive)
            {
                GSetting.saleItem = null;
            }

            if (GSetting.saleItem != null && GSetting.saleItem.EarnType == Currency.VIP && PlayerData.Instance.IsVIP)
            {
                GSetting.saleItem = null;
            }
        }

        if (GSetting.saleItem == null)
        {
            int currLoginDay = AchievementData.GetInt(AchievementType.LOGIN_DAY);
            Debug.Log("currLoginDay " + currLoginDay);

            foreach (var item in GSetting.ListSpecialOffer)
            {
                if (item.LoginDay == currLoginDay)
                {
                    Debug.Log("SpecialOfferItem");
                    GSetting.saleType = SaleType.SPECIAL_OFFER;
                    GSetting.saleItem = new SaleItem(item);
                    // A special offer lasts Hours from the first login of the day; with Hours 6
                    // and a first login at T, EndCheck is T + 21600.
                    GSetting.saleItem.EndCheck = PlayerData.Instance.FirstLoginTimeInDay + GSetting.saleItem.Hours * 3600;
                    break;
                }
            }

            double currTime = PlayerData.DTimeToUTime(DateTime.Now);
            float hoursInDay = (float)(currTime - PlayerData.Instance.FirstLoginTimeInDay) / 3600;
            Debug.Log(PlayerData.UTimeToDTime(PlayerData.Instance.FirstLoginTimeInDay));
            // With Hours 6, an offer seen 6.5 hours after the first login of the day is dropped,
            // because 6.5 is greater than 6.
            if (GSetting.saleItem != null && hoursInDay > GSetting.saleItem.Hours)
            {
                GSetting.saleItem = null;
                Debug.Log("Set Null");
            }
        }

        // The same two filters as above, here also applied to a special offer chosen in the
        // previous block.
        if (GSetting.saleItem != null)
        {
            if (GSetting.saleItem.EarnType == Currency.LIVE24H && PlayerData.DTimeToUTime(DateTime.Now) < PlayerData.Instance.Infinite24hLive)
            {
                GSetting.saleItem = null;
            }

            if (GSetting.saleItem != null && GSetting.saleItem.EarnType == Currency.VIP && PlayerData.Instance.IsVIP)
            {
                GSetting.saleItem = null;
            }
        }

        if (GSetting.saleItem != null)
        {
            Debug.Log(GSetting.saleItem.PackName);
            lbSaleTime.text = PlayerData.Instance.GetSaleTimeString(false);
            btnSale.gameObject.SetActive(true);

            // Auto-opens the sale shop only when the remote switch is on, the login day has
            // reached the remote threshold and this is the second home visit counted.
            if (RemoteCfg.GetBool(RemoteKey.SaleAutoShow) && AchievementData.GetInt(AchievementType.LOGIN_DAY) >= RemoteCfg.GetInt(RemoteKey.SaleAutoShowDay) && AchievementData.GetInt(AchievementType.LOAD_HOME_IN_DAY) == 2)
            {
                SaleShop.Instance.Init();
            }
        }
        else
        {
            btnSale.gameObject.SetActive(false);
        }
    }

    private void BtnChallenge_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.ChallengeClick();
        AnalyticHelper.Button_Click("home_challenge");
        ChallengeUI.Instance.Init();
    }

    /// <summary>
    /// Panels moved by the switch handlers; currentCenter is the one at local zero.
    /// </summary>
    public Transform homeTrans, shopTrans, settingTrans;
    [HideInInspector]
    public Transform currentCenter;
    /// <summary>
    /// Duration used both for the panel moves and for releasing the isMoving lock.
    /// </summary>
    public const float switchScreenTimer = 0.0f;

    /// <summary>
    /// The click sound and analytics fire even when a move blocks the switch. From the shop, home
    /// enters from the right while the shop leaves left; from settings, home enters from the left
    /// while settings leaves right.
    /// </summary>
    public void BtnHome_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("home_home");
        if (isMoving)
        {
            return;
        }
        isMoving = true;

        SetButton(btnHome);
        if (currentCenter == homeTrans)
        {
            isMoving = false;
            return;
        }
        else if (currentCenter == shopTrans)
        {
            homeTrans.SetLocalPosition(GSetting.RightPos);
            settingTrans.SetLocalPosition(GSetting.RightPos);

            UISupport.Instance.MoveToPos(shopTrans, GSetting.LeftPos, switchScreenTimer);
            UISupport.Instance.MoveToPos(homeTrans, Vector3.zero, switchScreenTimer);
            StartCoroutine(SetMoveTime(switchScreenTimer));
        }
        else if (currentCenter == settingTrans)
        {
            homeTrans.SetLocalPosition(GSetting.LeftPos);
            shopTrans.SetLocalPosition(GSetting.RightPos);

            UISupport.Instance.MoveToPos(settingTrans, GSetting.RightPos, switchScreenTimer);
            UISupport.Instance.MoveToPos(homeTrans, Vector3.zero, switchScreenTimer);
            StartCoroutine(SetMoveTime(switchScreenTimer));
        }
        currentCenter = homeTrans;
        View3DBall.Instance.Hide3DBall();
    }

    /// <summary>
    /// Reloads the shop before it slides in from the left, while the current panel leaves to the
    /// right. The 3D ball check runs after currentCenter is updated.
    /// </summary>
    public void BtnShop_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("home_shop");
        if (isMoving)
        {
            return;
        }
        isMoving = true;

        SetButton(btnShop);
        if (currentCenter == shopTrans)
        {
            isMoving = false;
            return;
        }
        else if (currentCenter == homeTrans)
        {
            ShopManager.Instance.ReloadCurrShop();
            shopTrans.SetLocalPosition(GSetting.LeftPos);
            settingTrans.SetLocalPosition(GSetting.RightPos);

            UISupport.Instance.MoveToPos(homeTrans, GSetting.RightPos, switchScreenTimer);
            UISupport.Instance.MoveToPos(shopTrans, Vector3.zero, switchScreenTimer);
            StartCoroutine(SetMoveTime(switchScreenTimer));
        }
        else if (currentCenter == settingTrans)
        {
            ShopManager.Instance.ReloadCurrShop();
            shopTrans.SetLocalPosition(GSetting.LeftPos);
            homeTrans.SetLocalPosition(GSetting.RightPos);

            UISupport.Instance.MoveToPos(settingTrans, GSetting.RightPos, switchScreenTimer);
            UISupport.Instance.MoveToPos(shopTrans, Vector3.zero, switchScreenTimer);
            StartCoroutine(SetMoveTime(switchScreenTimer));
        }
        currentCenter = shopTrans;
        ShopManager.Instance.CheckShow3DBall();
    }

    /// <summary>
    /// Settings always enters from the right, while home or the shop leaves to the left.
    /// </summary>
    public void BtnSettings_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("home_setting");
        if (isMoving)
        {
            return;
        }
        isMoving = true;

        SetButton(btnSettings);
        if (currentCenter == settingTrans)
        {
            isMoving = false;
            return;
        }
        else if (currentCenter == homeTrans)
        {
            settingTrans.SetLocalPosition(GSetting.RightPos);
            shopTrans.SetLocalPosition(GSetting.RightPos);

            UISupport.Instance.MoveToPos(homeTrans, GSetting.LeftPos, switchScreenTimer);
            UISupport.Instance.MoveToPos(settingTrans, Vector3.zero, switchScreenTimer);
            StartCoroutine(SetMoveTime(switchScreenTimer));
        }
        else if (currentCenter == shopTrans)
        {
            settingTrans.SetLocalPosition(GSetting.RightPos);
            homeTrans.SetLocalPosition(GSetting.LeftPos);

            UISupport.Instance.MoveToPos(shopTrans, GSetting.LeftPos, switchScreenTimer);
            UISupport.Instance.MoveToPos(settingTrans, Vector3.zero, switchScreenTimer);
            StartCoroutine(SetMoveTime(switchScreenTimer));
        }
        currentCenter = settingTrans;
        View3DBall.Instance.Hide3DBall();
    }

    /// <summary>
    /// The chosen tab gets the "_click" background and active icon, and the others get their base
    /// sprites. Backgrounds come from this class's atlas, icons from UISupport's atlas. Any other
    /// button changes nothing.
    /// </summary>
    private void SetButton(Button button)
    {
        if (button == btnHome)
        {
            btnHome.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_left_click");
            btnShop.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_center");
            btnSettings.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_right");

            btnHome.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_music_active");
            btnShop.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_shop_deactive");
            btnSettings.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_setting_deactive");

            sprLine1.sprite = uiAtlas.GetSprite("line_3");
            sprLine2.sprite = uiAtlas.GetSprite("line_2");

            // SetNativeSize makes each separator take the size of its newly assigned sprite.
            sprLine1.SetNativeSize();
            sprLine2.SetNativeSize();
        }
        else if (button == btnShop)
        {
            btnHome.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_left");
            btnShop.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_center_click");
            btnSettings.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_right");

            btnHome.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_music_deactive");
            btnShop.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_shop_active");
            btnSettings.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_setting_deactive");

            sprLine1.sprite = uiAtlas.GetSprite("line_3");
            sprLine2.sprite = uiAtlas.GetSprite("line_4");

            sprLine1.SetNativeSize();
            sprLine2.SetNativeSize();
        }
        else if (button == btnSettings)
        {
            btnHome.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_left");
            btnShop.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_center");
            btnSettings.GetComponent<Image>().sprite = uiAtlas.GetSprite("btn_home_right_click");

            btnHome.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_music_deactive");
            btnShop.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_shop_deactive");
            btnSettings.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_setting_active");

            sprLine1.sprite = uiAtlas.GetSprite("line_1");
            sprLine2.sprite = uiAtlas.GetSprite("line_4");

            sprLine1.SetNativeSize();
            sprLine2.SetNativeSize();
        }
    }

    /// <summary>
    /// Releases the switch lock after the move time has passed.
    /// </summary>
    IEnumerator SetMoveTime(float timer)
    {
        yield return new WaitForSeconds(timer);
        isMoving = false;
    }

    /// <summary>
    /// Plays the current SelectedId. It always takes one live, with no VIP or infinite-live check,
    /// and opens the lives shop when none are left.
    /// </summary>
    private void BtnLetgo_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("home_lets_go");
        if (PlayerData.Instance.Live >= 1)
        {
            AchievementData.Instance.SetCanShow(false);
            PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live - 1);
            for (int i = 0; i < GSetting.AllFileObject.Count; i++)
            {
                ObjectPoolExtensions.Recycle(GSetting.AllFileObject[i]);
            }
            GSetting.AllFileObject.Clear();
            ShopManager.Instance.BackupItem();
            Instance.BackupItem();

            GSetting.GameMode = GameMode.NORMAL;
            GSetting.LineMode = LineMode.THREE;

            AchievementData.SetInt(AchievementType.SONG_START, AchievementData.GetInt(AchievementType.SONG_START) + 1);
            UISupport.Instance.LoadLevel("2.Game");
        }
        else
        {
            PremiumShop.Instance.Init(ShopType.NONE, Currency.LIVE);
        }
    }

    private void BtnLeaderboard_Click()
    {
    }

    /// <summary>
    /// Switches to the shop panel and, 0.3 seconds later, opens the treasure tab. The tab is opened
    /// even if the switch was blocked by a running move.
    /// </summary>
    public void MoveToTreasureShop()
    {
        StartCoroutine(_MoveToTreasureShop());
    }

    IEnumerator _MoveToTreasureShop()
    {
        BtnShop_Click();
        yield return new WaitForSeconds(0.3f);
        ShopManager.Instance.ShowShop(ShopType.TREASURE);
    }

    private void BtnSale_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        // Analytics are split by the sale type that LoadSale chose.
        if (GSetting.saleType == SaleType.GLOBAL_SALE)
        {
            AnalyticHelper.BtnGlobalSale();
        }
        else
        {
            AnalyticHelper.BtnSpecialOffer();
        }
        SaleShop.Instance.Init();
    }

    private void BtnNoteEvent_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        UISupport.Instance.ShowPopup("NoteEventUI", 0);
    }

    /// <summary>
    /// Turns the content's y into a middle row index and keeps rows from middle-2 to middle+5. With
    /// 10 songs, L is 3280 and the first content y is -830, so (1640 - 900 - 830) / 290 = -0.31
    /// truncates to 0. Scrolling to y -250 gives 490 / 290 = 1.69, so the middle index becomes 1.
    /// </summary>
    private void ScrollMoved(Vector2 delta)
    {
        if (isLoadingItem)
        {
            return;
        }
        float currentY = contents.transform.localPosition.y;
        int middleIndex = (int)(-(-levelListHeight / 2 + 900 - currentY) / (songItemHeight + songItemDistance));

        int[] middleIndexs = { middleIndex - 2, middleIndex - 1, middleIndex, middleIndex + 1, middleIndex + 2, middleIndex + 3, middleIndex + 4, middleIndex + 5 };

        // Walks backwards so removing a row does not skip the next one.
        for (int i = allSongItem.Count - 1; i >= 0; i--)
        {
            bool isCanRecycle = true;
            for (int j = 0; j < middleIndexs.Length; j++)
            {
                if (allSongItem[i].name == "song-" + middleIndexs[j].ToString())
                {
                    isCanRecycle = false;
                    break;
                }
            }

            if (isCanRecycle)
            {
                var item = allSongItem[i];
                allSongItem.Remove(item);
                ObjectPoolExtensions.Recycle(item);
            }
        }

        // The event row adds one index past the song list.
        int maxIndex = GSetting.ListSong.Count - 1;

        if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3 && !GSetting.IsUseContentTool)
        {
            maxIndex += 1;
        }

        for (int i = 0; i < middleIndexs.Length; i++)
        {
            bool isCanAdd = true;

            for (int j = 0; j < allSongItem.Count; j++)
            {
                if (allSongItem[j].name == "song-" + middleIndexs[i].ToString())
                {
                    isCanAdd = false;
                    break;
                }
            }

            // Spawns only indices that are inside the list range and not already present, so no
            // row index is spawned twice.
            if (isCanAdd && middleIndexs[i] >= 0 && middleIndexs[i] <= maxIndex)
            {
                LoadSongById(middleIndexs[i]);
            }
        }
    }

    /// <summary>
    /// Content height is 290 per row plus 380 for the head band, for example 10 songs give 3280,
    /// and it is never less than the viewport height. Only the first call moves the head and
    /// content; later calls keep the scroll position and rebuild the rows.
    /// </summary>
    public void LoadSong(bool isFirst)
    {
        isLoadListSongDone = false;
        if (isFirst && !GSetting.IsUseContentTool)
        {
            SongItemData.Instance.LoadData();
        }

        int songCount = GSetting.ListSong.Count;

        if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3 && !GSetting.IsUseContentTool)
        {
            songCount += 1;
        }

        levelListHeight = songItemHeight * songCount + songItemDistance * songCount + 380;

        if (levelListHeight < viewPort.sizeDelta.y)
        {
            levelListHeight = viewPort.sizeDelta.y;
        }

        contents.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, levelListHeight);

        if (isFirst)
        {
            // The head goes 190 below the content's top edge, the middle of the 380 band.
            headItem.SetLocalPosition(new Vector3(0, levelListHeight / 2 - 190));
        }

        if (isFirst)
        {
            contents.SetLocalPosition(new Vector3(0, -levelListHeight / 2 + 960 - 150, 0));
        }

        // With L 3280, startY is (3280 - 275) / 2 - 380 = 1122.5, so row 0's top edge sits 380
        // below the content's top and row 1 is at 832.5.
        startY = (levelListHeight - songItemHeight) / 2 - 380;

        for (int i = 0; i < allSongItem.Count; i++)
        {
            ObjectPoolExtensions.Recycle(allSongItem[i]);
        }

        allSongItem.Clear();

        // Asks for rows 0 to 6; LoadSongById returns null past the last index, so short lists
        // spawn fewer.
        for (int i = 0; i < 7; i++)
        {
            LoadSongById(i);
        }
        isLoadListSongDone = true;
    }

    /// <summary>
    /// Returns null for an index outside 0 to maxIndex and otherwise spawns, names, parents and
    /// places one row.
    /// </summary>
    public SongObject LoadSongById(int id)
    {
        int maxIndex = GSetting.ListSong.Count - 1;

        if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3 && !GSetting.IsUseContentTool)
        {
            maxIndex += 1;
        }

        if (id < 0 || id > maxIndex)
        {
            return null;
        }

        isLoadingItem = true;
        SongObject song = ObjectPoolExtensions.Spawn(songPrefab);

        // With the content tool, indices map straight to ListSong, with no event row.
        if (GSetting.IsUseContentTool)
        {
            song.name = "song-" + id;
            song.transform.SetParent(contents);
            song.transform.SetScale(Vector3.one);
            song.transform.SetLocalPosition(new Vector3(0, startY - (songItemHeight + songItemDistance) * id));
            song.songInfor = GSetting.ListSong[id];
            song.objectType = (int)ObjectType.SONG;
            song.Init();
        }
        else
        if (id == 0)
        {
            // During a note event with fewer than three earns, index 0 is the event row and gets
            // no song data.
            if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3)
            {
                song.name = "song-" + id;
                song.transform.SetParent(contents);
                song.transform.SetScale(Vector3.one);
                song.transform.SetLocalPosition(new Vector3(0, startY));
                song.objectType = (int)ObjectType.EVENT_NOTE;
                song.Init();
            }
            else
            {
                song.name = "song-" + id;
                song.transform.SetParent(contents);
                song.transform.SetScale(Vector3.one);
                song.transform.SetLocalPosition(new Vector3(0, startY));
                song.songInfor = GSetting.ListSong[id];
                song.objectType = (int)ObjectType.SONG;
                song.Init();
            }
        }
        else
        {
            // Song data shifts by one while the event row exists; id 3 gets ListSong[2] and sits
            // at startY - 870.
            if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3)
            {
                song.name = "song-" + id;
                song.transform.SetParent(contents);
                song.transform.SetScale(Vector3.one);
                song.transform.SetLocalPosition(new Vector3(0, startY - (songItemHeight + songItemDistance) * id));
                song.songInfor = GSetting.ListSong[id - 1];
                song.objectType = (int)ObjectType.SONG;
                song.Init();
            }
            else
            {
                song.name = "song-" + id;
                song.transform.SetParent(contents);
                song.transform.SetScale(Vector3.one);
                song.transform.SetLocalPosition(new Vector3(0, startY - (songItemHeight + songItemDistance) * id));
                song.songInfor = GSetting.ListSong[id];
                song.objectType = (int)ObjectType.SONG;
                song.Init();
            }
        }
        allSongItem.Add(song);
        isLoadingItem = false;
        return song;
    }

    /// <summary>
    /// Recycles every row before the game scene loads; an exception is only logged, so the caller
    /// still goes on to load the scene.
    /// </summary>
    public void BackupItem()
    {
        try
        {
            for (int i = 0; i < allSongItem.Count; i++)
            {
                ObjectPoolExtensions.Recycle(allSongItem[i]);
            }
            allSongItem.Clear();
        }
        catch (Exception eException)
        {
            Debug.Log(eException.Message);
        }
    }

    void AniBtnLetgo()
    {
        isAniLetgoRun = true;
        StartCoroutine(_AniBtnLetgo(0.5f));
    }

    /// <summary>
    /// Runs for about timer seconds, as t grows by deltaTime / timer each frame, then clears the
    /// flag so that Update starts it again.
    /// </summary>
    IEnumerator _AniBtnLetgo(float timer)
    {
        if (timer > 0)
        {
            float t = 0;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;


                yield return null;
            }
        }
        isAniLetgoRun = false;
    }

    public void Shake(Transform transform, float timer)
    {
        StartCoroutine(_Shake(transform, timer));
    }

    /// <summary>
    /// Each frame sets a random z tilt between -10 and 10 degrees on top of the starting rotation.
    /// The starting rotation is restored at the end, or at once when timer is 0 or less.
    /// </summary>
    private IEnumerator _Shake(Transform transform, float timer)
    {
        float shakeRange = 20;
        Quaternion originalRotation = transform.rotation;
        if (timer > 0)
        {
            float t = 0.0f;
            while (t < 1.0f)
            {
                t += Time.deltaTime / timer;
                float z = UnityEngine.Random.value * shakeRange - shakeRange / 2f;
                transform.rotation = originalRotation * Quaternion.Euler(0f, 0f, z);

                yield return null;
            }
        }
        transform.rotation = originalRotation;
    }

    /// <summary>
    /// Frees assets left unreferenced once this screen is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
    }
}
