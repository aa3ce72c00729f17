using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using Facebook.Unity;
using System.IO;
using UnityEngine.Purchasing;
using UnityEngine.U2D;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.Networking;
using Firebase;
using Firebase.InstanceId;
using Firebase.Messaging;
using Firebase.Database;
using Firebase.Analytics;


public class UISupport : MonoBehaviour
{
    public static UISupport Instance = null;

    public const string SCENE_HOME = "1.Home";
    public const string SCENE_GAME = "2.Game";

    [SerializeField]
    public SpriteAtlas uiAtlas;
    [SerializeField]
    public SpriteAtlas eventAtlas;

    bool isMoveRight = true;

    public int screenHeight = 1920;
    private Transform popupParent;
    private Image BlackBackground;
    private Text LoadingText;

    public Image TutorialBackground;

    private Image currBackground;
    private Text[] tutorialLbs;
    public Image[] handSprs;

    private bool isLoadingResource = false;
    private Image LoadingBg;
    private Image LoadingFill;
    private Image LoadingPin;
    private GameObject LbDownloading;
    private GameObject LbLoading;

    public static Vector3 rightPos;
    public static Vector3 leftPos;
    public static Vector3 topPos;
    public static Vector3 bottomPos;

    //popup name
    public string videoUnlockLevel = string.Empty;
    public const string POPUP_PAUSE = "PauseGame";
    public const string POPUP_NOTICE = "NoticeMessage";
    public const string POPUP_CONTINUE_PLAY = "ContinuePlay";
    public const string POPUP_CHOOSE_LANGUAGE = "ChooseLanguage";
    public const string POPUP_REMOVE_ADS = "RemoveADS";
    public const string POPUP_IMPORT_MUSIC = "ImportMusic";
    public const string POPUP_CHOOSE_BTN_MODE = "ChooseBtnMode";
    public const string POPUP_DELETE_SONG = "DeleteSong";
    public const string POPUP_ACHIEVEMENT_UNLOCK = "AchievementUnlock";
    public const string POPUP_ACHIEVEMENT_NOTICE = "AchievementNotice";
    public const string POPUP_RECEIVE_CURRENCY = "ReceiveCurrency";
    public const string POPUP_RECEIVE_SPECIAL = "ReceiveSpecial";
    public const string POPUP_RATE_US = "RateUs";
    public const string POPUP_FORCE_UPDATE = "ForceUpdate";
    public const string POPUP_SYSTEM_NOTICE = "SystemMessage";
    public const string POPUP_SALE = "SalePopup";
    public const string POPUP_UNLOCK_EVENT_SONG = "UnlockEventSong";
    public const string POPUP_NOTE_EVENT_UI = "NoteEventUI";
    public const string POPUP_NOTE_EVENT_TRY = "NoteEventTry";

    //popup state
    public bool isPausePopupShow = false;
    public bool isNeedGameResume = false;

    private float musicTimer = 0;

    [HideInInspector]
    public int lastMoveId;

    public int screenWidth;

    public FileObject fileObjectPrefab;
    public VIDEOREWARD videoReward;
    public GameObject objAdsSupport;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        DontDestroyOnLoad(gameObject);

        rightPos = new Vector3(1080, 0, 0);
        leftPos = new Vector3(-1080, 0, 0);
        topPos = new Vector3(0, 1920, 0);
        bottomPos = new Vector3(0, -1920, 0);

        uiCamera.transform.SetPosition(Vector3.zero);

        BlackBackground = transform.Find("1.BlackBackground").gameObject.GetComponent<Image>();
        LoadingText = BlackBackground.transform.Find("Loading").gameObject.GetComponent<Text>();

        TutorialBackground = transform.Find("2.TutorialBackground").gameObject.GetComponent<Image>();
        tutorialLbs = TutorialBackground.transform.Find("Label").gameObject.GetComponentsInChildren<Text>();
        
        LoadingBg = TutorialBackground.transform.Find("Loading").gameObject.GetComponent<Image>();
        LoadingFill = TutorialBackground.transform.Find("Loading").Find("Fill").gameObject.GetComponent<Image>();
        LoadingPin = TutorialBackground.transform.Find("Loading").Find("Pin").gameObject.GetComponent<Image>();

        LbDownloading = TutorialBackground.transform.Find("Label").Find("LbDownloading").gameObject;
        LbLoading = TutorialBackground.transform.Find("Label").Find("LbLoading").gameObject;

        LbLoading.SetActive(false);

        popupParent = transform.Find("PopupUI");


        screenWidth = (int)(((float)Screen.width / (float)Screen.height) * screenHeight);

        btnMoreGold.onClick.AddListener(() =>
        {
            SoundManager.instance.Play(SoundKey.CLICK);
            AnalyticHelper.Button_Click("more_gold");
            PremiumShop.Instance.Init(ShopType.NONE, Currency.GOLD);
        });
        btnMoreDiamon.onClick.AddListener(() =>
        {
            SoundManager.instance.Play(SoundKey.CLICK);
            AnalyticHelper.Button_Click("more_diamond");
            PremiumShop.Instance.Init(ShopType.NONE, Currency.DIAMOND);
        });
        btnMoreLive.onClick.AddListener(() =>
        {
            SoundManager.instance.Play(SoundKey.CLICK);
            AnalyticHelper.Button_Click("more_live");
            PremiumShop.Instance.Init(ShopType.NONE, Currency.LIVE);
        });

        avatarHolderTex = Resources.Load("Textures/UI/avatar_holder", typeof(Texture2D)) as Texture2D;
    }

    void Start()
    {
        Application.targetFrameRate = 60;

        if (GSetting.ScreenRatio <= 16.0f / 9.0f)
        {
            BlackBackground.rectTransform.SetAnchor(AnchorPresets.HorStretchMiddle);
            BlackBackground.rectTransform.sizeDelta = new Vector2(0, GSetting.ScreenRatio * GSetting.ScreenHeight);
            TutorialBackground.rectTransform.SetAnchor(AnchorPresets.HorStretchMiddle);
            TutorialBackground.rectTransform.sizeDelta = new Vector2(0, GSetting.ScreenRatio * GSetting.ScreenHeight);
        }
        else
        {
            BlackBackground.rectTransform.SetAnchor(AnchorPresets.VertStretchCenter);
            BlackBackground.rectTransform.sizeDelta = new Vector2(GSetting.ScreenRatio * GSetting.ScreenWidth, 0);
            TutorialBackground.rectTransform.SetAnchor(AnchorPresets.VertStretchCenter);
            TutorialBackground.rectTransform.sizeDelta = new Vector2(GSetting.ScreenRatio * GSetting.ScreenWidth, 0); 
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {

            if (GameController.Instance != null)
            {
                if (ContinuePlay.instance == null && !EndGame.Instance.window.gameObject.activeSelf && GameController.Instance.isPlaying)
                {
                    if (!isPausePopupShow)
                    {
                        GameController.Instance.isPlaying = false;
                        isNeedGameResume = true;

                        musicTimer = SuperpoweredSDK.Instance.GetPosition();
                        SuperpoweredSDK.Instance.SmoothStop(0.3f);

                        InfiniteRun.Instance.StopRun();
                        ShowPopup(POPUP_PAUSE, 0);
                    }
                    else
                    {
                        if (PauseGame.instance != null)
                        {
                            isPausePopupShow = false;
                            PauseGame.instance.BtnResume_Click();
                        }
                    }
                }

            }
            else
            {
                if (Application.loadedLevelName == SCENE_HOME)
                {
                    bool needShowPopup = false;

                    if (DailyReward.Instance.window.gameObject.activeSelf)
                    {
                        needShowPopup = true;
                        DailyReward.Instance.BtnClose_Click();
                    }

                    if (HomeController.Instance.currentCenter != HomeController.Instance.homeTrans)
                    {
                        needShowPopup = true;
                        HomeController.Instance.BtnHome_Click();
                    }

                    if (AchievementUI.Instance.window.gameObject.activeSelf)
                    {
                        needShowPopup = true;
                        AchievementUI.Instance.BtnCloseSub_Click();
                    }

                    if (ChallengeUI.Instance.window.gameObject.activeSelf)
                    {
                        needShowPopup = true;
                        ChallengeUI.Instance.BtnClose_Click();
                    }

                    if (LeaderboardUI.Instance.window.gameObject.activeSelf)
                    {
                        needShowPopup = true;
                        LeaderboardUI.Instance.BtnCloseSub_Click();
                    }

                    if (PremiumShop.Instance.window.gameObject.activeSelf)
                    {
                        needShowPopup = true;
                        PremiumShop.Instance.BtnCloseSub_Click();
                    }

                    if (!needShowPopup)
                    {
                        ShowPopup(POPUP_PAUSE, 0);
                    }
                }
            }

        }

        if (isLoadingResource)
        {
            SetFillAmount(FileDownloader.Instance.GetProgress());
        }
    }

    void LateUpdate()
    {

    }

    private void SetFillAmount(float amount)
    {
        LoadingFill.fillAmount = amount;

        Vector3 pinPos = Vector3.zero;
        pinPos.x = -355 + amount * 710;
        LoadingPin.transform.SetLocalPosition(pinPos);
    }

    public void CreateFileObjectItem(FileObjectItem itemInfor, Transform parent, Vector3 pos, string name)
    {
        FileObject file = fileObjectPrefab.Spawn();
        file.name = name;
        file.transform.SetParent(parent);
        file.transform.SetLocalPosition(pos);
        file.transform.SetScale(1f);
        file.gameObject.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GSetting.ScreenWidth - 50);
        file.Init(itemInfor);

        GSetting.AllFileObject.Add(file);
    }

    void CheckResource()
    {
        Debug.Log("CheckResource");

        isLoadingResource = true;
        LbDownloading.SetActive(true);
        LbLoading.SetActive(false);
        SetFillAmount(0);

        FileDownloader.Instance.PrepareData(GSetting.SelectedId);
    }

    public void LoadResourceDone()
    {
        Debug.Log("LoadResourceDone");

        isLoadingResource = false;
        LbDownloading.SetActive(false);
        LbLoading.SetActive(true);
        SetFillAmount(1);

        Application.LoadLevel(SCENE_GAME);
    }

    public void LoadLevel(string sceneName)
    {
        if (sceneName == SCENE_GAME)
        {
            TutorialBackground.gameObject.SetActive(true);
            currBackground = TutorialBackground;

            header.gameObject.SetActive(false);

            GSetting.StartPlayTime = GameTime.GetTime();

            PlayerData.Instance.SetBallTexture(PlayerData.Instance.CurrBall);
        }
        else
        {
            BlackBackground.gameObject.SetActive(true);
            currBackground = BlackBackground;
        }

        StartCoroutine(_LoadLevel(sceneName, 0.5f));
    }

    public void LoadLevelDone()
    {
        if (currBackground == null)
        {
            return;
        }

        StartCoroutine(_LoadLevelDone(0.5f));
    }

    IEnumerator _LoadLevel(string sceneName, float timer)
    {
        Color bgColor = currBackground.color;
        Color loadingColor = LoadingText.color;

        bgColor.a = 0;

        if (currBackground == TutorialBackground)
        {
            SetTutorialAlpha(0);
        }
        else
        {
            currBackground.color = bgColor;
            loadingColor.a = bgColor.a;
            LoadingText.color = loadingColor;
        }

        if (timer > 0)
        {
            float rate = 0f;
            while (rate < 1)
            {
                rate += Time.deltaTime / timer;
                float alpha = Mathf.Lerp(0, 1, rate);

                bgColor.a = alpha;

                if (currBackground == TutorialBackground)
                {
                    SetTutorialAlpha(bgColor.a);
                }
                else
                {
                    currBackground.color = bgColor;
                    loadingColor.a = bgColor.a;
                    LoadingText.color = loadingColor;
                }

                yield return null;
            }
        }

        bgColor.a = 1;

        if (currBackground == TutorialBackground)
        {
            SetTutorialAlpha(1);
        }
        else
        {
            currBackground.color = bgColor;
            loadingColor.a = bgColor.a;
            LoadingText.color = loadingColor;
        }

        if (sceneName == SCENE_GAME)
        {
            CheckResource();
        }
        else
        {
            Application.LoadLevel(sceneName);
        }
    }

    IEnumerator _LoadLevelDone(float timer)
    {
        Color bgColor = currBackground.color;
       
        Color loadingColor = LoadingText.color;

        bgColor.a = 1;

        if (currBackground == TutorialBackground)
        {
            SetTutorialAlpha(1);
        }
        else
        {
            currBackground.color = bgColor;
            loadingColor.a = bgColor.a;
            LoadingText.color = loadingColor;
        }

        if (timer > 0)
        {
            float rate = 0f;
            while (rate < 1)
            {
                rate += Time.deltaTime / timer;
                float alpha = Mathf.Lerp(0, 1, rate);

                bgColor.a = 1 - alpha;

                if (currBackground == TutorialBackground)
                {
                    SetTutorialAlpha(bgColor.a);
                }
                else
                {
                    currBackground.color = bgColor;
                    loadingColor.a = bgColor.a;
                    LoadingText.color = loadingColor;
                }

                yield return null;
            }
        }

        bgColor.a = 0;

        if (currBackground == TutorialBackground)
        {
            SetTutorialAlpha(0);
        }
        else
        {
            currBackground.color = bgColor;
            loadingColor.a = bgColor.a;
            LoadingText.color = loadingColor;
        }

        currBackground.gameObject.SetActive(false);
    }

    void SetTutorialAlpha(float alpha)
    {
        for (int i = 0; i < tutorialLbs.Length; i++)
        {
            Color color = tutorialLbs[i].color;
            color.a = alpha;
            tutorialLbs[i].color = color;
        }

        Color bgColor = TutorialBackground.color;
        bgColor.a = alpha;
        TutorialBackground.color = bgColor;

        LoadingBg.color = bgColor;
        LoadingFill.color = bgColor;
        LoadingPin.color = bgColor;

        for (int i = 0; i < handSprs.Length; i++)
        {
            Color color = handSprs[i].color;
            color.a = alpha;
            handSprs[i].color = color;
        }
    }

    public void Resume()
    {
        if (GameController.Instance != null)
        {
            SuperpoweredSDK.Instance.SetPosition(musicTimer, true);
            GameController.Instance.Play();
        }
    }

    public void ShowPopup(string name, float delay = 0)
    {
        StartCoroutine(_ShowPopup(name, delay));
    }

    public void ShowNoticeMessage(NoticeMessageId messageId)
    {
        GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/Popup/" + "NoticeMessage"), Vector3.zero, Quaternion.identity);
        popup.transform.SetParent(popupParent);
        popup.transform.localScale = Vector3.one;
        popup.transform.localPosition = Vector3.zero;
        popup.GetComponent<RectTransform>().SetAnchor(AnchorPresets.StretchAll);
        popup.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

        var noticeMessage = popup.GetComponent<NoticeMessage>();
        noticeMessage.Init();
        noticeMessage.ShowMessage(messageId);
    }

    public void ShowAchievementNotice(Achievement achievement)
    {
        GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/Popup/" + "AchievementNotice"), Vector3.zero, Quaternion.identity);
        popup.transform.SetParent(popupParent);
        popup.transform.localScale = Vector3.one;
        popup.transform.localPosition = Vector3.zero;
        popup.GetComponent<RectTransform>().SetAnchor(AnchorPresets.StretchAll);
        popup.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

        var achievementNotice = popup.GetComponent<AchievementNotice>();
        achievementNotice.itemInfor = achievement;
        achievementNotice.Init();
    }

    public void ShowNoticeMessage(string message)
    {
        GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/Popup/" + "NoticeMessage"), Vector3.zero, Quaternion.identity);
        popup.transform.SetParent(popupParent);
        popup.transform.localScale = Vector3.one;
        popup.transform.localPosition = Vector3.zero;
        popup.GetComponent<RectTransform>().SetAnchor(AnchorPresets.StretchAll);
        popup.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

        var noticeMessage = popup.GetComponent<NoticeMessage>();
        noticeMessage.Init();
        noticeMessage.ShowMessage(message);
    }

    public void ShowSystemMessage(string message)
    {
        GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/Popup/" + "SystemMessage"), Vector3.zero, Quaternion.identity);
        popup.transform.SetParent(popupParent);
        popup.transform.localScale = Vector3.one;
        popup.transform.localPosition = Vector3.zero;
        popup.GetComponent<RectTransform>().SetAnchor(AnchorPresets.StretchAll);
        popup.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

        var systemMessage = popup.GetComponent<SystemMessage>();
        systemMessage.Init(message);
    }

    public void ShowReceiveCurrency(Currency earnType1, int earn1, int count1, Currency earnType2 = Currency.NONE, int earn2 = 0, int count2 = 0)
    {
        GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/Popup/" + "ReceiveCurrency"), Vector3.zero, Quaternion.identity);
        popup.transform.SetParent(popupParent);
        popup.transform.localScale = Vector3.one;
        popup.transform.localPosition = Vector3.zero;
        popup.GetComponent<RectTransform>().SetAnchor(AnchorPresets.StretchAll);
        popup.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

        var receiveCurrency = popup.GetComponent<ReceiveCurrency>();
        receiveCurrency.Init(earnType1, earn1, count1, earnType2, earn2, count2);
    }

    public void ShowReceiveSpecial(Currency earnType, int earnId)
    {
        GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/Popup/" + "ReceiveSpecial"), Vector3.zero, Quaternion.identity);
        popup.transform.SetParent(popupParent);
        popup.transform.localScale = Vector3.one;
        popup.transform.localPosition = Vector3.zero;
        popup.GetComponent<RectTransform>().SetAnchor(AnchorPresets.StretchAll);
        popup.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);

        var receiveSpecial = popup.GetComponent<ReceiveSpecial>();
        receiveSpecial.Init(earnType, earnId);
    }

    IEnumerator _ShowPopup(string name, float delay)
    {
        yield return new WaitForSeconds(delay);

        GameObject popup = Instantiate(Resources.Load<GameObject>("Prefabs/Popup/" + name), Vector3.zero, Quaternion.identity);
        popup.transform.SetParent(popupParent);
        popup.transform.SetScale(0f);

        popup.transform.localPosition = Vector3.zero;
        popup.GetComponent<RectTransform>().SetAnchor(AnchorPresets.StretchAll);
        popup.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
        popup.transform.Find("Window").localPosition = topPos;

        switch (name)
        {
            case POPUP_PAUSE:
                if (!isPausePopupShow)
                {
                    PauseGame pause = popup.GetComponent<PauseGame>();
                    pause.Init();
                }
                break;
            case POPUP_CHOOSE_LANGUAGE:
                break;
            case POPUP_REMOVE_ADS:
                if (HomeController.Instance != null)
                {
                    RemoveADS removeADS = popup.GetComponent<RemoveADS>();
                    removeADS.Init();
                }
                break;
            case POPUP_CONTINUE_PLAY:
                if (GameController.Instance != null)
                {
                    ContinuePlay continuePlay = popup.GetComponent<ContinuePlay>();
                    continuePlay.Init();
                }
                break;
            case POPUP_IMPORT_MUSIC:
                if (HomeController.Instance != null)
                {
                    ImportMusic importMusic = popup.GetComponent<ImportMusic>();
                    importMusic.Init();
                }
                break;
            case POPUP_DELETE_SONG:
                if (HomeController.Instance != null)
                {
                    DeleteSong deleteSong = popup.GetComponent<DeleteSong>();
                    deleteSong.Init();
                }
                break;
            case POPUP_ACHIEVEMENT_UNLOCK:
                AchievementUnlock unlockPopup = popup.GetComponent<AchievementUnlock>();
                unlockPopup.Init();
                break;
            case POPUP_FORCE_UPDATE:
                ForceUpdate forceUpdate = popup.GetComponent<ForceUpdate>();
                forceUpdate.Init();
                break;
            case POPUP_RATE_US:
                RateUs rateUs = popup.GetComponent<RateUs>();
                rateUs.Init();
                break;
            case POPUP_UNLOCK_EVENT_SONG:
                UnlockEventSong unlockEventSong = popup.GetComponent<UnlockEventSong>();
                unlockEventSong.Init();
                break;
            case POPUP_NOTE_EVENT_UI:
               NoteEventUI noteEventUI = popup.GetComponent<NoteEventUI>();
                noteEventUI.Init();
                break;
            case POPUP_NOTE_EVENT_TRY:
                NoteEventTry noteEventTry = popup.GetComponent<NoteEventTry>();
                noteEventTry.Init();
                break;
        }
    }

    public void PlayWithDelay(float delay)
    {
        StartCoroutine(_PlayWithDelay(delay));
    }

    IEnumerator _PlayWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        SuperpoweredSDK.Instance.SmoothStop(0.5f);

        //remove unuse gameobject
        GSetting.AllFileObject.Clear();

        PlayerData.Instance.SetLastSongId(GSetting.ListSong[GSetting.SelectedId].Path);

        UISupport.Instance.LoadLevel(SCENE_GAME);
    }

    public Color GetRGBColor(float R, float G, float B, float A)
    {
        return new Color(R / 255f, G / 255f, B / 255f, A / 255);
    }

    public bool RandomByPercent(int percent)
    {
        int n = UnityEngine.Random.RandomRange(0, 100);
        if (n < percent)
        {
            return true;
        }

        return false;
    }

    public float FloadRandom(float min, float max)
    {
        return UnityEngine.Random.RandomRange(min * 100, max * 100) / 100;
    }

    public void DestroyGOByTag(string tag)
    {
        GameObject[] block = GameObject.FindGameObjectsWithTag(tag);
        if (block.Length >= 1)
        {
            for (int i = 0; i < block.Length; i++)
            {
                Destroy(block[i]);
            }
        }
    }

    public void ShowCurrency()
    {
        if (isPassShowCurrency)
        {
            isPassShowCurrency = false;
        }
        else
        {
            lbGold.text = PlayerData.Instance.Gold.ToString();
            lbDiamon.text = PlayerData.Instance.Diamond.ToString();

            if (!PlayerData.Instance.isInfiniteLive())
            {
                lbLive.resizeTextMaxSize = 50;
                lbLive.text = PlayerData.Instance.Live.ToString() + "/" + RemoteCfg.GetInt(RemoteKey.MaxLive).ToString();
            }
            else
            {
                lbLive.resizeTextMaxSize = 55;
                lbLive.text = "∞";
            }
        }
    }

    public void ShowLiveCountDown(string text, bool isInfinite)
    {
        if (!isInfinite)
        {
            if (PlayerData.Instance.Live >= RemoteCfg.GetInt(RemoteKey.MaxLive))
            {
                if (lbLiveCountDown.gameObject.activeSelf)
                {
                    lbLiveCountDown.gameObject.SetActive(false);
                    Vector3 livePos = lbLive.transform.localPosition;
                    livePos.y = 0;
                    lbLive.transform.SetLocalPosition(livePos);
                }
            }
            else
            {
                if (!lbLiveCountDown.gameObject.activeSelf)
                {
                    lbLiveCountDown.gameObject.SetActive(true);
                    Vector3 livePos = lbLive.transform.localPosition;
                    livePos.y = 6.5f;
                    lbLive.transform.SetLocalPosition(livePos);
                }

                lbLiveCountDown.text = text;
            }
        }
        else
        {
            lbLiveCountDown.gameObject.SetActive(true);
            Vector3 livePos = lbLive.transform.localPosition;

            if (text == string.Empty)
            {
                livePos.y = 0;
            }
            else
            {
                livePos.y = 6.5f;
            }


            lbLive.transform.SetLocalPosition(livePos);
            lbLiveCountDown.text = text;

            lbLive.resizeTextMaxSize = 75;
            lbLive.text = "∞";
        }
    }

    public void ShareScreenShot()
    {
        StartCoroutine(_ShareScreenshotAndroid());
    }

    IEnumerator _ShareScreenshot()
    {
        ShowOverlay();
        yield return new WaitForEndOfFrame();
        ScreenCapture.CaptureScreenshot("screenshot.png", 2);
        string destination = System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");
        byte[] imgData = File.ReadAllBytes(GetPersistentPath() + "screenshot.png");

        Texture2D imgtex = new Texture2D(333, 333);
        imgtex.LoadImage(imgData);

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", imgData, "temp.png");

        FB.API("me/photos", HttpMethod.POST, ShareCallBack, wwwForm);
    }

    protected void ShareCallBack(IGraphResult result)
    {
        HideOverlay();
    }

    bool isProcessing = false;
    bool isFocus = false;

    void OnApplicationFocus(bool focus)
    {
        isFocus = focus;
    }

    IEnumerator _ShareScreenshotAndroid()
    {
        yield return null;
        isProcessing = true;

        yield return new WaitForEndOfFrame();

        ScreenCapture.CaptureScreenshot("screenshot.png", 2);
        string destination = System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");

        yield return new WaitForSecondsRealtime(.3f);

        if (!Application.isEditor)
        {
            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "Can you beat my score?");
            intentObject.Call<AndroidJavaObject>("setType", "image/png");
            AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share your new score");
            currentActivity.Call("startActivity", chooser);
            yield return new WaitForSecondsRealtime(1);
        }


        yield return new WaitUntil(() => isFocus);

        isProcessing = false;
    }

    public void OnShareScreenDone()
    {
        AchievementData.SetInt(AchievementType.SHARE_SONG, AchievementData.GetInt(AchievementType.SHARE_SONG) + 1);
    }

    public static String GetAppUrl()
    {
        string urlString =
#if UNITY_IOS
           "http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id={0}";
#else
           "http://play.google.com/store/apps/details?id={0}";
#endif
        return urlString.Replace("{0}", Application.identifier);
    }

    #region Animation
    public void MoveRectAnimation(RectTransform transform, Vector3 srcPos, Vector3 desPos, float timer)
    {
        StartCoroutine(_MoveRectAnimation(transform, srcPos, desPos, timer));
    }

    IEnumerator _MoveRectAnimation(RectTransform transform, Vector3 srcPos, Vector3 desPos, float timer)
    {
        transform.SetLocalPosition(srcPos);
        if (timer > 0)
        {
            float rate = 0f;
            
            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                transform.SetLocalPosition(Vector3.Lerp(srcPos, desPos, rate));

                yield return null;
            }
        }

        transform.SetLocalPosition(desPos);
    }

    public void ScaleAnimation(Transform transform, Vector3 startScale, Vector3 endScale, float timer)
    {

    }

    public void Scale(Transform transform, float scaleFrom, float scaleTo, float timer)
    {
        StartCoroutine(_Scale(transform, scaleFrom, scaleTo, timer));
    }

    IEnumerator _Scale(Transform transform, float scaleFrom, float scaleTo, float timer)
    {
        transform.SetScale(scaleFrom);
        if (timer > 0)
        {
            float rate = 0f;

            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                float scale = Mathf.Lerp(scaleFrom, scaleTo, rate);

                transform.SetScale(scale);

                yield return null;
            }
        }

        transform.SetScale(scaleTo);
    }

    public void MoveToPos(Transform trans, Vector3 pos, float timer)
    {
        StartCoroutine(_MoveToPos(trans, pos, timer));
    }

    IEnumerator _MoveToPos(Transform trans, Vector3 pos, float timer)
    {
        Vector3 oldPos = trans.localPosition;

        if (timer > 0)
        {
            float rate = 0f;

            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                trans.SetLocalPosition(Vector3.Lerp(oldPos, pos, rate));
                yield return null;
            }
        }

        trans.SetLocalPosition(pos);
    }

    public void Move(Transform transform, Vector3 moveFrom, Vector3 moveTo, float timer)
    {
        StartCoroutine(_Move(transform, moveFrom, moveTo, timer));
    }

    IEnumerator _Move(Transform transform, Vector3 moveFrom, Vector3 moveTo, float timer)
    {
        transform.SetLocalPosition(moveFrom);

        if (timer > 0)
        {
            float rate = 0f;

            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                transform.SetLocalPosition(Vector3.Lerp(moveFrom, moveTo, rate));
                yield return null;
            }
        }

        transform.SetLocalPosition(moveTo);
    }

    public void Fade(Image image, float alphaFrom, float alphaTo, float timer)
    {
        StartCoroutine(_Fade(image, alphaFrom, alphaTo, timer));
    }

    IEnumerator _Fade(Image image, float alphaFrom, float alphaTo, float timer)
    {
        Color color = image.color;
        color.a = alphaFrom;
        image.color = color;

        if (timer > 0)
        {
            float rate = 0f;

            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                color.a = Mathf.Lerp(alphaFrom, alphaTo, rate);
                image.color = color;
                yield return null;
            }
        }

        color.a = alphaTo;
        image.color = color;
    }

    public void FadeText(Text text, float alphaFrom, float alphaTo, float timer)
    {
        StartCoroutine(_FadeText(text, alphaFrom, alphaTo, timer));
    }

    IEnumerator _FadeText(Text text, float alphaFrom, float alphaTo, float timer)
    {
        Color color = text.color;
        color.a = alphaFrom;
        text.color = color;

        if (timer > 0)
        {
            float rate = 0f;

            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                color.a = Mathf.Lerp(alphaFrom, alphaTo, rate);
                text.color = color;
                yield return null;
            }
        }

        color.a = alphaTo;
        text.color = color;
    }

    public void Shake(Transform transform, float timer)
    {
        StartCoroutine(_Shake(transform, timer));
    }

    IEnumerator _Shake(Transform transform, float timer)
    {
        float shakeRange = 20f;

        Quaternion originalRotation = transform.rotation;

        if (timer > 0)
        {
            float rate = 0f;

            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                float amount = UnityEngine.Random.value * shakeRange - shakeRange / 2;

                transform.rotation = originalRotation * Quaternion.Euler(0f, 0f, amount);
                yield return null;
            }
        }

        transform.rotation = originalRotation;
    }



    public void Rotate(Transform transform, Vector3 from, Vector3 to, float timer)
    {
        StartCoroutine(_Rotate(transform, from, to, timer));
    }

    IEnumerator _Rotate(Transform transform, Vector3 from, Vector3 to, float timer)
    {
        transform.SetRotation(from);

        if (timer > 0)
        {
            float rate = 0f;

            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                transform.SetRotation(Vector3.Lerp(from, to, rate));
                yield return null;
            }
        }

        transform.SetRotation(to);
    }

    public void ChangeTextSize(Text text, int startSize, int endSize, float timer)
    {
        StartCoroutine(_ChangeTextSize(text, startSize, endSize, timer));
    }

    IEnumerator _ChangeTextSize(Text text, int startSize, int endSize, float timer)
    {
        text.fontSize = startSize;
        if (timer > 0)
        {
            float rate = 0f;

            while (rate < 1)
            {
                rate += Time.deltaTime / timer;

                text.fontSize = (int)Mathf.Lerp(startSize, endSize, rate);

                yield return null;
            }
        }

        text.fontSize = endSize;
    }
    #endregion

    #region Copy File
    public static string GetStreamingPath()
    {
        string path = Application.streamingAssetsPath + "/";

#if UNITY_ANDROID
        path = "jar:file://" + Application.dataPath + "!/assets/";
#endif
        return path;
    }

    public static string GetPersistentPath()
    {
        return Application.persistentDataPath + "/";
    }

    public void CopyFile(string sourcePath, string desPath)
    {
        StartCoroutine(_CopyFile(sourcePath, desPath));
    }

    IEnumerator _CopyFile(string sourcePath, string desPath)
    {
        Debug.Log(sourcePath);

        var uri = new Uri(sourcePath);

        WWW www = new WWW(uri.AbsoluteUri);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
            if (ImportMusic.instance && ImportMusic.instance.isImporting)
            {
                ImportMusic.instance.isImporting = false;
                ImportMusic.instance.ImportFailed();
            }
        }
        else
        {
            Debug.Log("Copy file from " + sourcePath + " to " + desPath);
            File.WriteAllBytes(desPath, www.bytes);

            if (ImportMusic.instance && ImportMusic.instance.isImporting)
            {
                if (desPath.Contains(".mp3"))
                {
                    ImportMusic.instance.isImportMp3Done = true;
                }
                else if (desPath.Contains(".bin"))
                {
                    ImportMusic.instance.isImportBinDone = true;
                }
            }
        }
        www.Dispose();
    }

    #endregion

    #region File Selector
    public void PrepareShowFileSelector(float waitTime = 0)
    {
        StartCoroutine(ShowFileSelector(waitTime));
    }

    IEnumerator ShowFileSelector(float waitTime)
    {
        yield return new WaitForSeconds(waitTime); 

        if (Application.platform == RuntimePlatform.Android)
        {
            if (!AndroidPermissionsManager.IsPermissionGranted("android.permission.READ_EXTERNAL_STORAGE"))
            {
                AndroidPermissionsManager.RequestPermission(new[] { "android.permission.READ_EXTERNAL_STORAGE" }, new AndroidPermissionCallback(
                    grantedPermission => {
                        FileSelector.Instance.Init();
                    },
                    deniedPermission => {
                    }));
            }
            else
            {
                FileSelector.Instance.Init();
            }
        }
        else
        {
            FileSelector.Instance.Init();
        }
    }

    #endregion

    #region AdsSupport
    public void ShowOverlay()
    {
        objAdsSupport.gameObject.SetActive(true);
    }

    public void HideOverlay()
    {
        GameTime.ContinueTimer();
        objAdsSupport.gameObject.SetActive(false);
    }

    public void OnPayFinish(SaleItem item, SaleType saleType)
    {
        ShopItem sellItem = new ShopItem();
        sellItem.Name = item.PackName;
        sellItem.PriceType = Currency.USD;
        sellItem.Price = item.PriceNew;
        sellItem.EarnType = item.EarnType;
        sellItem.Earn = item.Earn;
        Pay(sellItem);

        ShopItem bonusItem = new ShopItem();
        bonusItem.Name = item.PackName;
        bonusItem.PriceType = Currency.USD;
        bonusItem.Price = item.PriceNew;
        bonusItem.EarnType = item.BonusType;
        bonusItem.Earn = item.Bonus;
        Debug.Log(item.BonusType.ToString());
        switch (item.BonusType)
        {
            case Currency.GOLD:
                isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + item.Bonus);
                PayShowReceiveCurrency(bonusItem);
                break;
            case Currency.DIAMOND:
                isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + item.Bonus);
                PayShowReceiveCurrency(bonusItem);
                break;
            case Currency.LIVE:
                isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live + item.Bonus);
                PayShowReceiveCurrency(bonusItem);
                break;
            case Currency.SONG:

                break;
            case Currency.BALL:
                if (!PlayerData.Instance.UnlockedBall.Contains(item.Bonus))
                {
                    PlayerData.Instance.UnlockBall(item.Bonus);
                    AchievementData.SetInt(AchievementType.BUY_BALL, AchievementData.GetInt(AchievementType.BUY_BALL) + 1);
                }
                break;
            case Currency.ROAD:
                if (!PlayerData.Instance.UnlockedRoad.Contains(item.Bonus))
                {
                    PlayerData.Instance.UnlockRoad(item.Bonus);
                    AchievementData.SetInt(AchievementType.BUY_ROAD, AchievementData.GetInt(AchievementType.BUY_ROAD) + 1);
                }
                break;
        }

        if (saleType == SaleType.GLOBAL_SALE)
        {
            AnalyticHelper.BuyGlobalSale(sellItem.Name);
        }
        else
        {
            AnalyticHelper.BuySpecialOffer(sellItem.Name);
        }
    }

    public void OnPayFinish(ShopItem itemInfor)
    {
        Pay(itemInfor);
        AnalyticHelper.Item_Buy(itemInfor.Name, itemInfor.EarnType.ToString(), itemInfor.Price, itemInfor.PriceType);

        if (PremiumShop.Instance.window.gameObject.activeSelf)
        {
            PremiumShop.Instance.UpdateCurrency();
        }
    }

    private void Pay(ShopItem itemInfor)
    {
        switch (itemInfor.EarnType)
        {
            case Currency.GOLD:
                isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + (int)itemInfor.Earn);
                // show receive currency popup Shop

                PayShowReceiveCurrency(itemInfor);

                if (itemInfor.PriceType == Currency.ADS)
                {
                    PlayerData.Instance.SetTimeResetFreeGold();

                    if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.treasureShopTrans)
                    {
                        ShopManager.Instance.LoadTreasureShop();
                    }

                    if (PremiumShop.Instance.window.gameObject.activeSelf)
                    {
                        if (PremiumShop.Instance.isFreeShop)
                        {
                            PremiumShop.Instance.LoadFreeShop();
                        }
                        else
                        {
                            PremiumShop.Instance.LoadShopByCurrency(itemInfor.EarnType);
                        }
                    }
                }

                if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.treasureShopTrans)
                {
                    AnalyticHelper.Currency_Income(Currency.GOLD, "treasure_shop", (int)itemInfor.Earn);
                }

                if (PremiumShop.Instance.window.gameObject.activeSelf && PremiumShop.Instance.window.localPosition == Vector3.zero)
                {
                    if (PremiumShop.Instance.isFreeShop)
                    {
                        AnalyticHelper.Currency_Income(Currency.GOLD, "free_shop", (int)itemInfor.Earn);
                    }
                    else
                    {
                        AnalyticHelper.Currency_Income(Currency.GOLD, "currency_shop", (int)itemInfor.Earn);
                    }
                }
                break;
            case Currency.DIAMOND:
                isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + (int)itemInfor.Earn);
                // show receive currency popup Shop

                PayShowReceiveCurrency(itemInfor);

                if (itemInfor.PriceType == Currency.ADS)
                {
                    PlayerData.Instance.SetTimeResetFreeDiamon();

                    if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.treasureShopTrans)
                    {
                        ShopManager.Instance.LoadTreasureShop();
                    }

                    if (PremiumShop.Instance.window.gameObject.activeSelf)
                    {
                        if (PremiumShop.Instance.isFreeShop)
                        {
                            PremiumShop.Instance.LoadFreeShop();
                        }
                        else
                        {
                            PremiumShop.Instance.LoadShopByCurrency(itemInfor.EarnType);
                        }
                    }
                }


                if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.treasureShopTrans)
                {
                    if (itemInfor.PriceType == Currency.USD)
                    {
                        AnalyticHelper.Currency_Income(Currency.DIAMOND, "iap", (int)itemInfor.Earn);
                    }
                    else
                    {
                        AnalyticHelper.Currency_Income(Currency.DIAMOND, "treasure_shop", (int)itemInfor.Earn);
                    }
                }

                if (PremiumShop.Instance.window.gameObject.activeSelf && PremiumShop.Instance.window.localPosition == Vector3.zero)
                {
                    if (PremiumShop.Instance.isFreeShop)
                    {
                        AnalyticHelper.Currency_Income(Currency.DIAMOND, "free_shop", (int)itemInfor.Earn);
                    }
                    else if (itemInfor.PriceType == Currency.USD)
                    {
                        AnalyticHelper.Currency_Income(Currency.DIAMOND, "iap", (int)itemInfor.Earn);
                    }
                    else
                    {
                        AnalyticHelper.Currency_Income(Currency.DIAMOND, "currency_shop", (int)itemInfor.Earn);
                    }
                }
                break;
            case Currency.LIVE:
                isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live + (int)itemInfor.Earn);
                // show receive currency popup Shop
                PayShowReceiveCurrency(itemInfor);
                break;
            case Currency.SONG:
                break;
            case Currency.BALL:
                PlayerData.Instance.UnlockBall((int)itemInfor.Earn);
                AchievementData.SetInt(AchievementType.BUY_BALL, AchievementData.GetInt(AchievementType.BUY_BALL) + 1);

                if (PremiumShop.Instance.window.gameObject.activeSelf)
                {
                    if (PremiumShop.Instance.isFreeShop)
                    {
                        PremiumShop.Instance.LoadFreeShop();
                    }
                }
                break;
            case Currency.ROAD:
                PlayerData.Instance.UnlockRoad((int)itemInfor.Earn);
                AchievementData.SetInt(AchievementType.BUY_ROAD, AchievementData.GetInt(AchievementType.BUY_ROAD) + 1);

                if (PremiumShop.Instance.window.gameObject.activeSelf)
                {
                    if (PremiumShop.Instance.isFreeShop)
                    {
                        PremiumShop.Instance.LoadFreeShop();
                    }
                }
                break;
            case Currency.NOADS:
                PlayerData.Instance.SetADSOn(false);
                if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.treasureShopTrans)
                {
                    ShopManager.Instance.LoadTreasureShop();
                }
                break;
            case Currency.LIVE24H:
                PlayerData.Instance.SetInfinite24hLive();

                if (PremiumShop.Instance.window.gameObject.activeSelf)
                {
                    PremiumShop.Instance.LoadShopByCurrency(Currency.LIVE);
                }

                if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.treasureShopTrans)
                {
                    ShopManager.Instance.LoadTreasureShop();
                }
                break;
            case Currency.VIP:
                PlayerData.Instance.SetVIP(true);
                if (PremiumShop.Instance.window.gameObject.activeSelf)
                {
                    PremiumShop.Instance.LoadShopByCurrency(Currency.LIVE);
                }

                if (HomeController.Instance && HomeController.Instance.currentCenter == HomeController.Instance.shopTrans && ShopManager.Instance.currentCenter == ShopManager.Instance.treasureShopTrans)
                {
                    ShopManager.Instance.LoadTreasureShop();
                }
                break;
        }

        if (SaleShop.Instance)
        {
            StartCoroutine(CloseSalePopup());
        }
    }

    IEnumerator CloseSalePopup()
    {
        yield return new WaitForSeconds(0.5f);
        SaleShop.Instance.Close();
        if (HomeController.Instance)
        {
            HomeController.Instance.LoadSale();
        }
    }

    public Sprite GetIconByCurrency(Currency currency)
    {
        Sprite iconSprite = null;

        switch (currency)
        {
            case Currency.GOLD:
                iconSprite = uiAtlas.GetSprite("icon_gold_x3");
                break;
            case Currency.DIAMOND:
                iconSprite = uiAtlas.GetSprite("icon_diamond_x4");
                break;
            case Currency.LIVE:
                iconSprite = uiAtlas.GetSprite("icon_live_x3");
                break;
            case Currency.LIVE24H:
                iconSprite = uiAtlas.GetSprite("24H");
                break;
            case Currency.VIP:
                iconSprite = uiAtlas.GetSprite("VIP");
                break;
        }

        return iconSprite;
    }

    #endregion

    #region Flat Effect
    public Texture2D avatarHolderTex;

    public Button btnMoreGold;
    public Button btnMoreDiamon;
    public Button btnMoreLive;

    public int flatEffectCount = 1;

    public Camera uiCamera;
    public Transform header;

    public Transform liveBar;
    public Transform goldBar;
    public Transform diamondBar;

    public Text lbGold;
    public Text lbDiamon;
    public Text lbLive;
    public Text lbLiveCountDown;

    public bool isPassShowCurrency;

    public Vector3 sourcePos;

    public Vector3 targetPos;

    public void PayShowReceiveCurrency(ShopItem item)
    {

        switch (item.EarnType)
        {
            case Currency.LIVE:
                targetPos = FlatEffect.WorldToAnimationPos(uiCamera.WorldToScreenPoint(liveBar.Find("Icon").position));
                for (int i = 0; i < flatEffectCount; ++i)
                {
                    StartCoroutine(_ShowReceiveCurrency(i * .1f, targetPos, sourcePos, liveBar, item.EarnType));
                }
                break;
            case Currency.GOLD:
                targetPos = FlatEffect.WorldToAnimationPos(uiCamera.WorldToScreenPoint(goldBar.Find("Icon").position));
                for (int i = 0; i < flatEffectCount; ++i)
                {
                    StartCoroutine(_ShowReceiveCurrency(i * .1f, targetPos, sourcePos, goldBar, item.EarnType));
                }
                break;
            case Currency.DIAMOND:
                targetPos = FlatEffect.WorldToAnimationPos(uiCamera.WorldToScreenPoint(diamondBar.Find("Icon").position));
                for (int i = 0; i < flatEffectCount; ++i)
                {
                    StartCoroutine(_ShowReceiveCurrency(i * .1f, targetPos, sourcePos, diamondBar, item.EarnType));
                }
                break;
        }
    }

    public void DailyShowReceiveCurrency()
    {
        for (int i = 0; i < flatEffectCount; ++i)
        {
            StartCoroutine(_ShowReceiveCurrency(i * .1f, targetPos, sourcePos, diamondBar, Currency.DIAMOND));
        }
    }

    public void AchievementShowReceiveCurrency(Currency currency, int count)
    {
        switch (currency)
        {
            case Currency.LIVE:
                for (int i = 0; i < count; ++i)
                {
                    StartCoroutine(_ShowReceiveCurrency(i * .1f, targetPos, sourcePos, liveBar, currency));
                }
                break;
            case Currency.GOLD:
                for (int i = 0; i < count; ++i)
                {
                    StartCoroutine(_ShowReceiveCurrency(i * .1f, targetPos, sourcePos, goldBar, currency));
                }
                break;
            case Currency.DIAMOND:
                for (int i = 0; i < count; ++i)
                {
                    StartCoroutine(_ShowReceiveCurrency(i * .1f, targetPos, sourcePos, diamondBar, currency));
                }
                break;
        }
    }

    IEnumerator _ShowReceiveCurrency(float delay, Vector3 toPos, Vector3 fromPos, Transform trans, Currency currency)
    {
        yield return new WaitForSeconds(delay);
        FlatEffect.Instance.ReceiveCurrency(toPos, fromPos, trans, currency);
    }
    #endregion
}
