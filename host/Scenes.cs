// The scenes Unity would load from its scene files: one builder per scene name the game loads.
// Each creates the scene's objects with their components, parents them as the scripts expect,
// and sets the Inspector values the scripts read. Serialized object fields left null here are
// filled by the stand-in's data rule (see shared/ENGINE.md, "Scenes").
using System;
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds each scene's objects in code. Register binds a builder to each scene name, and each
    /// builder makes roots and paths through Child and At and fills component fields. Objects that
    /// must start switched off go into the shared hidden list, and every builder ends with Finish,
    /// which deactivates them all before the scene is woken.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// These are the keys Register files the builders under. Program loads Init by this
        /// constant, and any other load must pass the same string to reach its builder.
        /// </summary>
        public const string Init = "0.Init";
        public const string Home = "1.Home";
        public const string Game = "2.Game";

        // The build the start makes: the release build unless the start asks for the developers' build.
        public static bool Release = true;

        // Objects that start hidden (closed windows, loading screens, the pause overlay).
        static readonly List<GameObject> hidden = new List<GameObject>();

        /// <summary>Registers a builder for each scene the game loads.</summary>
        public static void Register()
        {
            // Registering only binds the method; nothing is built until LoadScene asks for that
            // name. This is why Program calls Register before LoadScene.
            SceneManager.RegisterScene(Init, BuildInit);
            SceneManager.RegisterScene(Home, BuildHome);
            SceneManager.RegisterScene(Game, BuildGame);
        }

        // ---------------------------------------------------------------- 0.Init

        public static void BuildInit()
        {
            // Runs first so the popup prefabs loaded from Resources already have their
            // RectTransform, Window and extra children before anything in the scene can
            // instantiate them.
            ShapePopups();

            // The boot screen and its controller (ads on, release on unless the developers' build is asked for, content tool off).
            GameObject init = UiRoot("InitController");
            InitController ic = init.AddComponent<InitController>();
            // Copies the flag Program set; "--developer" turns it false, and otherwise it stays
            // true.
            ic.isRelease = Release;
            ic.isTest = false;
            ic.isGodMode = false;
            ic.isActiveAds = true;
            ic.isUseContentTool = false;
            ic.isActiveFacebook = true;
            ic.isShowChallenge = true;
            ic.isActiveNoteEvent = true;
            ic.isDisableEndlessMode = false;
            ic.isActiveCurvyRemote = true;
            ic.isShowTimeInRoad = false;
            ic.isForScreenRecord = false;
            ic.isActiveCameraRadius = false;
            ic.loadedSongData = false;
            ic.loadedShopData = false;
            ic.loadedAchievementData = false;
            // Both children are made under a UiRoot, so Child gives each of them a RectTransform
            // before the Image is added.
            ic.sprLoadingBg = At<Image>(init, "Background");
            ic.sprLoading = At<Image>(init, "Background/Loading");

            // Data, services and assets the game keeps across scenes: one root kept by
            // GameSupport's DontDestroyOnLoad, as their own Awake keeps nothing.
            GameObject support = Root("GameSupport");
            // All of these components sit on one GameObject, so anything that keeps this object
            // across scene loads keeps every one of them together.
            support.AddComponent<GameSupport>();
            support.AddComponent<PlayerData>();
            support.AddComponent<SongItemData>();
            support.AddComponent<ShopData>();
            support.AddComponent<AchievementData>();
            support.AddComponent<FileDownloader>();
            support.AddComponent<RemoteCfg>();
            support.AddComponent<LocalizationManager>();
            support.AddComponent<SoundManager>();
            support.AddComponent<SuperpoweredSDK>();
            support.AddComponent<InAppPurchaser>();
            // The new PrefabSupport is handed over and filled in place; its ball and road counts
            // come from the shop table.
            BuildPrefabSupport(support.AddComponent<PrefabSupport>());

            // The UI root kept across scenes: loading screens, header bars, popups, fly-to-header effects.
            BuildUISupport();

            // The icons that fly into the header bars (it keeps itself).
            Root("FlatEffect").AddComponent<FlatEffect>();

            // Analytics, attribution, notifications, sign-in and cloud, ads: each keeps itself.
            Root("AnalyticHelper").AddComponent<AnalyticHelper>();
            AppsFlyerInit appsFlyer = Root("AppsFlyerInit").AddComponent<AppsFlyerInit>();
            appsFlyer.appsFlyerKey = "YOUR_APPSFLYER_DEV_KEY";
            Root("Configuration").AddComponent<Configuration>();
            Root("CoreUser").AddComponent<CoreUser>();
            Root("FirebaseSDK").AddComponent<FirebaseSDK>();

            GameObject ads = Root("AdsManager");
            AdsManager adsManager = ads.AddComponent<AdsManager>();
            // A single AdNetwork child is made under the ads root, and the same instance is put
            // into all three network slots below.
            AdNetwork network = Child(ads, "AdNetwork").AddComponent<AdNetwork>();
            adsManager.mainAdn = network;
            adsManager.secondaryAdn = network;
            adsManager.adn = network;
            // Set to an empty list rather than left null.
            adsManager.secondaryCountries = new List<string>();
            adsManager.allowBanner = true;

            // Deactivates what BuildUISupport queued (BlackBackground, TutorialBackground,
            // AdsSupport) before the engine wakes the scene.
            Finish();
        }

        // Popups load from Resources as prefabs: what their prefab files hold is laid out here — a UI window,
        // the children the code reaches by index, and the Inspector's fade-in for the popups whose Init takes
        // some of the window's Images and Texts out of the fade.
        static void ShapePopups()
        {
            // These eleven popups get only the common shape from PopupPrefab: a RectTransform on
            // the root and an Image on "Window".
            foreach (string name in new[] { "PauseGame", "NoticeMessage", "SystemMessage", "RateUs", "QuitGame", "ForceUpdate",
                "RemoveADS", "ImportMusic", "DeleteSong", "AchievementUnlock", "AchievementNotice" })
                PopupPrefab(name);

            GameObject continuePlay = PopupPrefab("ContinuePlay");
            // The three shine stars are children named "0", "1" and "2" under
            // Window/Stars/ShineStars of the prefab returned just above.
            for (int i = 0; i < 3; i++) Child(continuePlay, "Window/Stars/ShineStars/" + i);

            // FadingPopup and the At call on the next line both go through PopupPrefab for the
            // same name. Child and At reuse children and components that already exist, so the
            // second pass adds only the extra path, here Window/BtnClaim.
            FadingPopup<NoteEventUI>("NoteEventUI");
            At<Image>(PopupPrefab("NoteEventUI"), "Window/BtnClaim");
            FadingPopup<NoteEventTry>("NoteEventTry");
            At<Text>(PopupPrefab("NoteEventTry"), "Window/SongNameShadow");
            FadingPopup<UnlockEventSong>("UnlockEventSong");
            At<Text>(PopupPrefab("UnlockEventSong"), "Window/SongNameShadow");
            FadingPopup<ReceiveCurrency>("ReceiveCurrency");
            FadingPopup<ReceiveSpecial>("ReceiveSpecial");
        }

        /// <summary>
        /// The loaded prefab object is edited in place. For example, "RateUs" loads
        /// "Prefabs/Popup/RateUs" and then gets its Window Image.
        /// </summary>
        static GameObject PopupPrefab(string name)
        {
            GameObject prefab = Resources.Load<GameObject>("Prefabs/Popup/" + name);
            // The RectTransform must be added before At makes "Window", because Child gives a new
            // child a RectTransform only when its parent already has one.
            if (!(prefab.transform is RectTransform)) prefab.AddComponent<RectTransform>();
            At<Image>(prefab, "Window");
            return prefab;
        }

        static void FadingPopup<T>(string name) where T : PopupUI
        {
            GameObject prefab = PopupPrefab(name);
            // Reuses a T that is already on the prefab, so calling this twice never stacks a
            // second popup component. The first one found gets the fade-in.
            T popup = prefab.GetComponents<T>().Length > 0 ? prefab.GetComponents<T>()[0] : prefab.AddComponent<T>();
            popup.animate = PopUpAnimate.FADEIN;
        }

        static void BuildUISupport()
        {
            // The root is made by UiRoot, so the header, loading screens and overlay made under it
            // all carry RectTransforms.
            GameObject root = UiRoot("UISupport");
            UISupport ui = root.AddComponent<UISupport>();
            ui.screenHeight = 1920;
            ui.uiCamera = Child(root, "UICamera").AddComponent<Camera>();

            // Only the BlackBackground object is queued; its Loading text is its child and goes
            // off with it.
            hidden.Add(At<Image>(root, "1.BlackBackground").gameObject);
            At<Text>(root, "1.BlackBackground/Loading");
            ui.TutorialBackground = At<Image>(root, "2.TutorialBackground");
            hidden.Add(ui.TutorialBackground.gameObject);
            At<Text>(root, "2.TutorialBackground/Label/LbDownloading");
            At<Text>(root, "2.TutorialBackground/Label/LbLoading");
            At<Image>(root, "2.TutorialBackground/Loading");
            At<Image>(root, "2.TutorialBackground/Loading/Fill");
            At<Image>(root, "2.TutorialBackground/Loading/Pin");
            // Exactly two hand images, the children "0" and "1" of Hand, in that order.
            ui.handSprs = new[] { At<Image>(root, "2.TutorialBackground/Hand/0"), At<Image>(root, "2.TutorialBackground/Hand/1") };
            // Only ensures the PopupUI child exists under the root; the object is not kept here.
            Child(root, "PopupUI");

            // Header: lives, gold and diamond bars with their icons, values and "more" buttons.
            ui.header = Child(root, "Header").transform;
            // The out parameters write straight into UISupport's fields. "Header/Gold", for
            // example, yields the Header/Gold transform, the Text on Header/Gold/Value and the
            // Button on Header/Gold/BtnMore, plus an Icon Image.
            ui.liveBar = Bar(root, "Header/Live", out ui.lbLive, out ui.btnMoreLive);
            ui.goldBar = Bar(root, "Header/Gold", out ui.lbGold, out ui.btnMoreGold);
            ui.diamondBar = Bar(root, "Header/Diamond", out ui.lbDiamon, out ui.btnMoreDiamon);
            // The Live bar made by the Bar call above is reused here; CountDown becomes one more
            // child of it, beside Icon and Value.
            ui.lbLiveCountDown = At<Text>(root, "Header/Live/CountDown");

            GameObject adsOverlay = Child(root, "AdsSupport");
            ui.objAdsSupport = adsOverlay;
            hidden.Add(adsOverlay);

        }

        /// <summary>
        /// The path is relative to root, and the three parts are built as its children "Icon",
        /// "Value" and "BtnMore".
        /// </summary>
        static Transform Bar(GameObject root, string path, out Text value, out Button more)
        {
            Transform bar = Child(root, path).transform;
            At<Image>(root, path + "/Icon");
            value = At<Text>(root, path + "/Value");
            more = At<Button>(root, path + "/BtnMore");
            return bar;
        }

        // The ball prefabs (one per ball of the shop table, each with its own material), their skins, one road material per road.
        static void BuildPrefabSupport(PrefabSupport prefabs)
        {
            // Counts the BALL and ROAD rows of the shop table; both counts are zero when the table
            // is missing.
            CountShopRows(out int balls, out int roads);
            GameObject holder = Child(prefabs.gameObject, "Prefabs");
            // Switched off at once, so every template under it stays inactive in the scene without
            // being queued in hidden.
            holder.SetActive(false);
            // At least one ball is always made. With no table or no BALL rows, balls is 0, the
            // array gets length 1, and only ball_1 is created.
            var ballPrefabs = new GameObject[Math.Max(balls, 1)];
            for (int i = 0; i < ballPrefabs.Length; i++)
            {
                // Names and material paths are 1-based: index 0 makes "ball_1" with
                // "Materials/Ball_1", and index 2 makes "ball_3".
                GameObject ball = Child(holder, "ball_" + (i + 1));
                ball.AddComponent<BoxCollider>();
                GameObject body = Child(ball, "Body");
                // Each ball's Body renderer holds exactly one material.
                body.AddComponent<Renderer>().sharedMaterials = new[] { Resources.Load<Material>("Materials/Ball_" + (i + 1)) };
                ballPrefabs[i] = ball;
            }
            prefabs.ballPrefabs = ballPrefabs;

            prefabs.roadMaterials = new List<Material>();
            // Uses the same minimum of one: roads = 0 loads Road_1 only, while roads = 3 loads
            // Road_1, Road_2 and Road_3 in that order.
            for (int i = 0; i < Math.Max(roads, 1); i++)
                prefabs.roadMaterials.Add(Resources.Load<Material>("Materials/Road_" + (i + 1)));

            // The shadow template sits under the same inactive holder as the balls.
            GameObject shadow = Child(holder, "shadow");
            shadow.AddComponent<SpriteRenderer>();
            prefabs.shadowPrefab = shadow;
        }

        /// <summary>
        /// Reads the "shopconfig" text asset as comma-separated rows and tallies the type column.
        /// </summary>
        static void CountShopRows(out int balls, out int roads)
        {
            balls = 0;
            roads = 0;
            TextAsset table = Resources.Load<TextAsset>("shopconfig");
            // With no table both counts stay zero, and BuildPrefabSupport still makes one ball and
            // one road material.
            if (table == null) return;
            // Carriage returns are removed before splitting on '\n', so the table gives the same
            // rows whichever line ending it uses.
            string[] lines = table.text.Replace("\r", string.Empty).Split('\n');
            // Starts at 1, so the first line is treated as a header and never counted.
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split(',');
                // The type is the seventh cell (index 6). Rows with fewer than seven cells, such
                // as a trailing blank line, are skipped.
                if (cells.Length < 7) continue;
                // The match is exact after trimming; a row whose type is neither "BALL" nor "ROAD"
                // counts toward nothing.
                string type = cells[6].Trim();
                if (type == "BALL") balls++;
                else if (type == "ROAD") roads++;
            }
        }

        // ---------------------------------------------------------------- 1.Home

        public static void BuildHome()
        {
            // The home canvas is a UiRoot, so every tab, button and window made under it carries a
            // RectTransform.
            GameObject canvas = UiRoot("Canvas");
            HomeController home = canvas.AddComponent<HomeController>();
            home.Background = At<Image>(canvas, "Background");

            // The three tabs: song list, shops, settings.
            GameObject homeTab = Child(canvas, "Home");
            home.homeTrans = homeTab.transform;
            home.levelScroll = At<ScrollRect>(homeTab, "levelScroll");
            // Fixes the song list's visible area at 1080 by 1500.
            At<RectTransform>(homeTab, "levelScroll/Viewport").sizeDelta = new Vector2(1080f, 1500f);
            At<RectTransform>(homeTab, "levelScroll/Viewport/Content");
            At<RectTransform>(homeTab, "levelScroll/Viewport/Content/Head");
            // Find returns the same Head transform that At made on the line above.
            home.headItem = homeTab.transform.Find("levelScroll/Viewport/Content/Head");
            // A song row of the list (the prefab the list pools): its three stars in order.
            for (int i = 0; i < 3; i++) At<Image>(home.songPrefab.gameObject, "Stars/" + i);
            home.btnPlay = At<Button>(homeTab, "BtnPlay");
            home.btnLetgo = At<Button>(homeTab, "BtnLetgo");
            home.lastSongName = At<Text>(homeTab, "BtnLetgo/SongName");
            home.btnChallenge = At<Button>(homeTab, "BtnChallenge");
            hidden.Add(home.btnChallenge.gameObject); // shown once a challenge is on
            home.btnNoteEvent = At<Button>(homeTab, "BtnNoteEvent");
            home.btnSale = At<Button>(homeTab, "BtnSale");
            home.lbSaleTime = At<Text>(homeTab, "BtnSale/Time");
            home.objHead = Child(homeTab, "Head");
            home.btnFreeItem = At<Button>(homeTab, "Head/BtnFreeItem");
            home.btnAchievement = At<Button>(homeTab, "Head/BtnAchievement");
            home.achievementClaimDot = Child(homeTab, "Head/BtnAchievement/Dot");
            home.achievementCount = At<Text>(homeTab, "Head/BtnAchievement/Dot/Count");
            // The logged-in head mirrors Head with its own FreeItem and Achievement buttons, plus
            // avatar, rank and leaderboard.
            home.objHeadLoggedIn = Child(homeTab, "HeadLoggedIn");
            home.btnFreeItemLoggedIn = At<Button>(homeTab, "HeadLoggedIn/BtnFreeItem");
            home.btnAchievementLoggedIn = At<Button>(homeTab, "HeadLoggedIn/BtnAchievement");
            home.sprAvatar = At<RawImage>(homeTab, "HeadLoggedIn/Avatar");
            home.lbRank = At<Text>(homeTab, "HeadLoggedIn/Rank");
            home.btnLeaderboard = At<Button>(homeTab, "HeadLoggedIn/BtnLeaderboard");

            GameObject shopTab = Child(canvas, "Shop");
            home.shopTrans = shopTab.transform;
            // ShopManager goes onto the Shop tab object itself, and its lists live under that tab.
            BuildShop(shopTab);

            GameObject settingTab = Child(canvas, "Settings");
            home.settingTrans = settingTab.transform;
            BuildSettings(settingTab);

            // Tab bar.
            home.btnHome = TabButton(canvas, "TabBar/BtnHome");
            home.btnShop = TabButton(canvas, "TabBar/BtnShop");
            home.btnSettings = TabButton(canvas, "TabBar/BtnSettings");
            home.sprLine1 = At<Image>(canvas, "TabBar/Line1");
            home.sprLine2 = At<Image>(canvas, "TabBar/Line2");

            // Windows opened over the home screen.
            DailyReward daily = Panel<DailyReward>(canvas, "DailyReward");
            daily.giftParent = Child(daily.gameObject, "Window/Gifts").transform;
            // Five gift slots, 0 to 4. Only the last one (i == 4) gets the extra "image" child.
            for (int i = 0; i < 5; i++)
            {
                string gift = "Window/Gifts/" + i;
                At<Image>(daily.gameObject, gift);
                if (i == 4) At<Image>(daily.gameObject, gift + "/image");
                At<Image>(daily.gameObject, gift + "/check");
                At<Text>(daily.gameObject, gift + "/day");
                At<Text>(daily.gameObject, gift + "/value");
            }
            daily.iconTrans = new Transform[5];
            // Five icon transforms, one per gift slot, under Window/Icons.
            for (int i = 0; i < 5; i++) daily.iconTrans[i] = Child(daily.gameObject, "Window/Icons/" + i).transform;
            daily.btnClaim = At<Button>(daily.gameObject, "Window/BtnClaim");
            daily.btnDoubleReward = At<Button>(daily.gameObject, "Window/BtnDoubleReward");
            daily.lbCountDown = At<Text>(daily.gameObject, "Window/CountDown");

            // BuildGame calls this too, so each scene's canvas gets its own ChallengeUI.
            BuildChallenge(canvas);

            // Achievements, with the player's ranking in place of the login button once signed in.
            AchievementUI achievements = Panel<AchievementUI>(canvas, "AchievementUI");
            achievements.objRanking = Child(achievements.gameObject, "Window/Ranking");
            achievements.btnRanking = At<Button>(achievements.gameObject, "Window/Ranking/BtnRanking");
            achievements.sprAvatar = At<RawImage>(achievements.gameObject, "Window/Ranking/Avatar");
            achievements.lbName = At<Text>(achievements.gameObject, "Window/Ranking/Name");
            achievements.lbRankGlobal = At<Text>(achievements.gameObject, "Window/Ranking/RankGlobal");
            achievements.lbRankFriend = At<Text>(achievements.gameObject, "Window/Ranking/RankFriend");
            achievements.btnFacebookLogin = At<Button>(achievements.gameObject, "Window/BtnFacebookLogin");

            LeaderboardUI leaderboard = Panel<LeaderboardUI>(canvas, "LeaderboardUI");
            At<Image>(leaderboard.gameObject, "Window/YourScore/Line1");
            At<Image>(leaderboard.gameObject, "Window/YourScore/Line2");

            BuildPremiumShop(canvas);

            // These two panels get only what Panel gives them.
            Panel<SaleShop>(canvas, "SaleShop");
            Panel<FileSelector>(canvas, "FileSelector");

            // The shop's 3D ball preview.
            GameObject view = Root("View3DBall");
            View3DBall view3D = view.AddComponent<View3DBall>();
            view3D.camera = Child(view, "Camera").AddComponent<Camera>();

            // Hides the panel windows and the challenge button queued above.
            Finish();
        }

        // The challenge window: over Home, and over the end screen when a challenged song ends.
        static void BuildChallenge(GameObject canvas)
        {
            ChallengeUI challenge = Panel<ChallengeUI>(canvas, "ChallengeUI");
            // Each array has three entries, taken from children "0", "1" and "2" of its path.
            challenge.lbScores = AtArray<Text>(challenge.gameObject, "Window/Scores", 3);
            challenge.lbEarnValues = AtArray<Text>(challenge.gameObject, "Window/EarnValues", 3);
            challenge.sprPoints = AtArray<Image>(challenge.gameObject, "Window/Points", 3);
            challenge.sprEarnStatus = AtArray<Image>(challenge.gameObject, "Window/EarnStatus", 3);
            // Reaches the same EarnStatus children as the line above, so each child carries both
            // an Image and an Animator.
            challenge.aniEarnStatus = AtArray<Animator>(challenge.gameObject, "Window/EarnStatus", 3);
            challenge.objEarn = ObjArray(challenge.gameObject, "Window/Earn", 3);
            challenge.objDone = ObjArray(challenge.gameObject, "Window/Done", 3);
        }

        // The premium shop: over Home, and in the game when a continue, a replay or the next song asks for more than the player has.
        static void BuildPremiumShop(GameObject canvas)
        {
            // Like BuildChallenge, this runs in both Home and Game, making a separate shop under
            // each canvas.
            PremiumShop premium = Panel<PremiumShop>(canvas, "PremiumShop");
            At<Image>(premium.gameObject, "Window/Background");
            At<Text>(premium.gameObject, "Window/Background/Title");
        }

        /// <summary>
        /// The returned Button sits on the path itself; the Icon Image is its child.
        /// </summary>
        static Button TabButton(GameObject root, string path)
        {
            Button button = At<Button>(root, path);
            At<Image>(root, path + "/Icon");
            return button;
        }

        static void BuildShop(GameObject shopTab)
        {
            ShopManager shop = shopTab.AddComponent<ShopManager>();
            // The three tab buttons and their icons are made but not stored in any field.
            foreach (string tab in new[] { "BtnBall", "BtnRoad", "BtnTreasure" })
            {
                At<Button>(shopTab, "TabBar/" + tab);
                At<Image>(shopTab, "TabBar/" + tab + "/Icon");
            }
            shop.ballShopTrans = Child(shopTab, "BallShop").transform;
            shop.roadShopTrans = Child(shopTab, "RoadShop").transform;
            shop.treasureShopTrans = Child(shopTab, "TreasureShop").transform;
            // Each shop's list is a RectTransform under its own section (BallShop, RoadShop,
            // TreasureShop).
            shop.ballList = At<RectTransform>(shopTab, "BallShop/List");
            shop.ballDescription = At<Text>(shopTab, "BallShop/Description");
            shop.btnBallUnlock = At<Button>(shopTab, "BallShop/BtnUnlock");
            shop.btnBallUnlockAds = At<Button>(shopTab, "BallShop/BtnUnlockADS");
            shop.btnBallSelect = At<Button>(shopTab, "BallShop/BtnSelect");
            shop.objBallSelected = Child(shopTab, "BallShop/Selected");
            shop.roadList = At<RectTransform>(shopTab, "RoadShop/List");
            shop.roadDescription = At<Text>(shopTab, "RoadShop/Description");
            shop.demoRoadItem = At<Image>(shopTab, "RoadShop/Demo");
            shop.btnRoadUnlock = At<Button>(shopTab, "RoadShop/BtnUnlock");
            shop.btnRoadUnlockAds = At<Button>(shopTab, "RoadShop/BtnUnlockADS");
            shop.btnRoadSelect = At<Button>(shopTab, "RoadShop/BtnSelect");
            shop.objRoadSelected = Child(shopTab, "RoadShop/Selected");
            shop.shopList = At<RectTransform>(shopTab, "TreasureShop/List");
            // The three section titles are children of the treasure list.
            shop.titleDiamond = Child(shopTab, "TreasureShop/List/TitleDiamond").transform;
            shop.titleGold = Child(shopTab, "TreasureShop/List/TitleGold").transform;
            shop.titleLive = Child(shopTab, "TreasureShop/List/TitleLive").transform;
            shop.btnPayVIP = At<Button>(shopTab, "TreasureShop/BtnPayVIP");
            shop.lbVIPPrice = At<Text>(shopTab, "TreasureShop/BtnPayVIP/Price");
        }

        static void BuildSettings(GameObject settingTab)
        {
            // SettingManager goes onto the Settings tab object.
            SettingManager settings = settingTab.AddComponent<SettingManager>();
            settings.btnSound = Toggle(settingTab, "BtnSound");
            settings.btnMusic = Toggle(settingTab, "BtnMusic");
            settings.btnLanguage = At<Button>(settingTab, "BtnLanguage");
            At<Image>(settingTab, "BtnLanguage/Arrow");
            At<Text>(settingTab, "BtnLanguage/Lang");
            settings.objLanguage = Child(settingTab, "Language");
            settings.objCredit = Child(settingTab, "Credit");
            // The number of language buttons follows the Language enum. With five values, buttons
            // and labels "0" to "4" are made under Language/List.
            int languages = Enum.GetValues(typeof(Language)).Length;
            settings.btnChooseLanguage = AtArray<Button>(settingTab, "Language/List", languages);
            for (int i = 0; i < languages; i++) At<Text>(settingTab, "Language/List/" + i + "/Label");
            settings.btnCloseLanguage = At<Button>(settingTab, "Language/BtnClose");
            // The Debug buttons are built whatever the Release flag says.
            settings.btnShowAds = At<Button>(settingTab, "Debug/BtnShowAds");
            settings.btnSelect = At<Button>(settingTab, "Debug/BtnSelect");
            settings.btnGodMode = Toggle(settingTab, "Debug/GodMode/BtnGodMode");
            settings.btnRemoveNoteEvent = At<Button>(settingTab, "Debug/BtnRemoveNoteEvent");
            settings.lbVersion = At<Text>(settingTab, "Version");
            settings.btnRate = At<Button>(settingTab, "BtnRate");
            settings.lbRate = At<Text>(settingTab, "BtnRate/Label");
            settings.btnShowFirebaseId = At<Button>(settingTab, "BtnShowFirebaseId");
            settings.btnSwitchContentMode = At<Button>(settingTab, "BtnSwitchContentMode");
        }

        // A button with "On"/"Off" images, each with a label as its first child.
        static Button Toggle(GameObject root, string path)
        {
            // Returns the Button on the path; the On and Off images, each with its Label, are its
            // children.
            Button button = At<Button>(root, path);
            At<Image>(root, path + "/On");
            At<Text>(root, path + "/On/Label");
            At<Image>(root, path + "/Off");
            At<Text>(root, path + "/Off/Label");
            return button;
        }

        // ---------------------------------------------------------------- 2.Game

        public static void BuildGame()
        {
            // The road: three splines one after another, the runner that carries the ball along them.
            GameObject runnerRoot = Root("Runner");
            // The Ball and Main Camera below are made as children of this root.
            RunnerController runner = runnerRoot.AddComponent<RunnerController>();

            GameObject ballObject = Child(runnerRoot, "Ball");
            BallController ball = BuildBall(ballObject);

            GameObject cameraObject = Child(runnerRoot, "Main Camera");
            Camera mainCamera = cameraObject.AddComponent<Camera>();
            // The "MainCamera" tag is what Unity's Camera.main looks up.
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<GameCam>();

            GameObject track = Root("InfiniteRun");
            InfiniteRun run = track.AddComponent<InfiniteRun>();
            // Only ensures this child exists under the track; the name is used as spelled.
            Child(track, "Obstascle");
            run.ListSplines = new List<CurvySpline>();
            // Three splines named Spline0 to Spline2. The first one serves as both TrackSpline and
            // CurrSpline at start.
            for (int i = 0; i < 3; i++) run.ListSplines.Add(Child(track, "Spline" + i).AddComponent<CurvySpline>());
            run.TrackSpline = run.ListSplines[0];
            run.CurrSpline = run.ListSplines[0];
            run.Controller = runner;
            run.speedDefault = 40f;
            run.colorSpeed = 2f;
            // Set to empty lists rather than left null.
            run.listSwitchLineNumber = new List<SwitchLineNumber>();
            run.ListSplineSettings = new List<SplineSetting>();
            run.roundSupport = At<Image>(track, "RoundSupport");
            BuildRoadObjects(run);

            // The song's player: reads the chart and hands the note tracks to the game.
            Root("SongController").AddComponent<SongController>();

            // The in-game UI: HUD, tutorial, pause, end screen, mystery box reward.
            GameObject canvas = UiRoot("Canvas");
            GameController game = canvas.AddComponent<GameController>();
            game.ball = ball;
            game.mainCamera = mainCamera;
            // The UI camera is a child of the game canvas.
            game.uiCamera = Child(canvas, "UICamera").AddComponent<Camera>();
            game.timeScale = 1f;
            game.btnPlay = At<Button>(canvas, "BtnPlay");
            game.btnNextAction = At<Button>(canvas, "BtnNextAction");
            // The Image goes on EndlessMode itself, and its Label is a child.
            GameObject endless = Child(canvas, "EndlessMode");
            endless.AddComponent<Image>();
            At<Text>(endless, "Label");
            game.endlessMode = endless;
            GameObject progress = Child(canvas, "ProgressBar");
            At<Image>(progress, "fill");
            // Three star images under ProgressBar/stars, named "0" to "2".
            for (int i = 0; i < 3; i++) At<Image>(progress, "stars/" + i);
            game.progressBar = progress;
            game.scoreLb = At<Text>(canvas, "Score");
            game.lbScoreStatus = At<Text>(canvas, "ScoreStatus");
            // This uses the two-argument Bar overload, which makes only Icon and Value, with no
            // "more" button.
            game.goldBar = Bar(canvas, "Bars/Gold");
            game.misteryBar = Bar(canvas, "Bars/Mistery");
            game.noteBar = Bar(canvas, "Bars/Note");
            game.tutorialTrans = Child(canvas, "Tutorial").transform;
            game.sprTutorialBg = At<Image>(canvas, "Tutorial/Background");
            game.sprTutorial = At<Image>(canvas, "Tutorial/Hand");
            game.btnGo = At<Button>(canvas, "Tutorial/BtnGo");
            game.subTutorial = Child(canvas, "SubTutorial");
            // Pause carries both its Image and the AniFade used as aniPause, and it is queued
            // hidden further down.
            GameObject pause = Child(canvas, "Pause");
            pause.AddComponent<Image>();
            game.objPause = pause;
            game.aniPause = pause.AddComponent<AniFade>();
            game.btnResume = At<Button>(canvas, "Pause/BtnResume");
            game.fadeEndGameEffect = At<Image>(canvas, "FadeEndGame");
            // The gate at the end of the song: the ball sets off its effect, then the white fade.
            GameObject gate = Child(track, "GateEndGame");
            game.gateEndGame = gate.transform;
            game.gateEndGameEffect = At<ParticleSystem>(gate, "Effect");
            // Two 12 by 4 by 1 triggers, both raised 1 unit. The effect collider sits 20 units
            // back along the gate's local z and is tagged "Untagged"; the gate itself sits at z 0
            // and is tagged "EndGameObj".
            Trigger(gate, "EndGameEffectCollider", "Untagged", new Vector3(12f, 4f, 1f)).transform.localPosition = new Vector3(0, 1f, -20f);
            Trigger(gate, "Gate", "EndGameObj", new Vector3(12f, 4f, 1f)).transform.localPosition = new Vector3(0, 1f, 0);
            hidden.Add(gate);
            game.objEndGameEffect_1 = Child(track, "EndGameEffect_1");
            game.objEndGameEffect_2 = Child(track, "EndGameEffect_2");
            hidden.Add(pause);
            hidden.Add(game.tutorialTrans.gameObject);

            // The end screen's window is made by Panel and hides until opened.
            EndGame end = Panel<EndGame>(canvas, "EndGame");
            end.stars = AtArray<Image>(end.gameObject, "Window/Stars", 3);
            end.btnHome = At<Button>(end.gameObject, "Window/Buttons/BtnHome");
            At<Image>(end.gameObject, "Window/Buttons/BtnHome/Icon");
            end.btnShare = At<Button>(end.gameObject, "Window/Buttons/BtnShare");
            At<Image>(end.gameObject, "Window/Buttons/BtnShare/Icon");
            end.btnReplay = At<Button>(end.gameObject, "Window/Buttons/BtnReplay");
            end.btnReplayAds = At<Button>(end.gameObject, "Window/Buttons/BtnReplayAds");
            // Find returns the Buttons transform that the At calls above created.
            end.tranButtons = end.transform.Find("Window/Buttons");
            At<Image>(end.gameObject, "Window/SongUnlock/BG");
            At<Image>(end.gameObject, "Window/SongUnlock/Line/0");
            At<Image>(end.gameObject, "Window/SongUnlock/Line/1");
            BuildChallenge(canvas);
            BuildPremiumShop(canvas);

            MisteryBoxReward mistery = Panel<MisteryBoxReward>(canvas, "MisteryBoxReward");
            mistery.objEarn = Child(mistery.gameObject, "Window/Earn").transform;
            // Two earn slots, "0" and "1", each with an Icon and a Value.
            for (int i = 0; i < 2; i++)
            {
                At<Image>(mistery.gameObject, "Window/Earn/" + i + "/Icon");
                At<Text>(mistery.gameObject, "Window/Earn/" + i + "/Value");
            }

            // Shares the end screen's picture.
            Root("ScreenShot").AddComponent<ScreenShot>();

            // Hides the end gate, pause, tutorial and every panel window queued in this builder.
            Finish();
        }

        // What the ball meets on the road, as the prefabs hold it: triggers tagged as BallController
        // tells them apart, named so that a ball's parent tells its kind.
        static void BuildRoadObjects(InfiniteRun run)
        {
            // The road templates sit under this inactive holder, so none of them runs as a live
            // scene object.
            GameObject prefabs = Child(run.gameObject, "Prefabs");
            prefabs.SetActive(false);

            GameObject staticBall = Child(prefabs, "staticball");
            run.staticBallTrapPrefab = staticBall.AddComponent<StaticBall>();
            At<TextMesh>(staticBall, "TimeAppear");
            Child(staticBall, "Arrow");
            At<SpriteRenderer>(staticBall, "Shadow");
            // The miss tracker is raised 1 unit and set 3 units along local z. Its tag,
            // "MissStaticTracker" here and "MissMoveTracker" below, is what separates the two trap
            // kinds.
            Trigger(staticBall, "MissTracker", "MissStaticTracker", new Vector3(11.5f, 2f, 0.5f)).transform.localPosition = new Vector3(0, 1f, 3f);

            GameObject moveBall = Child(prefabs, "moveball");
            run.moveBallTrapPrefab = moveBall.AddComponent<MoveBall>();
            At<TextMesh>(moveBall, "TimeAppear");
            Child(moveBall, "Arrow");
            At<SpriteRenderer>(moveBall, "Shadow");
            Trigger(moveBall, "MissTracker", "MissMoveTracker", new Vector3(11.5f, 2f, 0.5f)).transform.localPosition = new Vector3(0, 1f, 3f);

            GameObject whiteGate = Child(prefabs, "whitegate");
            // The white gate's trigger sits on the template root itself, not on a child made by
            // Trigger, so the tag and collider share the object that carries WhiteGate.
            BoxCollider gate = whiteGate.AddComponent<BoxCollider>();
            gate.isTrigger = true;
            gate.size = new Vector3(11.5f, 4f, 0.5f);
            whiteGate.tag = "WhiteGate";
            run.whiteGatePrefab = whiteGate.AddComponent<WhiteGate>();
            At<Renderer>(whiteGate, "Body");
            At<TextMesh>(whiteGate, "TimeAppear");

            GameObject box = Child(prefabs, "misterybox");
            run.misteryBoxPrefab = box.AddComponent<MisteryBox>();
            Trigger(box, "Box", "Mistery", new Vector3(2f, 4f, 2f)); // tall enough to meet the ball wherever the box bobs (1 to 3 up)
            At<ParticleSystem>(box, "Explore");
            At<TextMesh>(box, "TimeAppear");

            GameObject explore = Child(prefabs, "ballexplore");
            run.ballExplorePrefab = explore.AddComponent<BallExplore>();
            // Five particle systems, one at "Explore" and four nested beneath it, each made by At.
            foreach (string part in new[] { "Explore", "Explore/Beam", "Explore/Dust", "Explore/InnerRing", "Explore/GrowRing" })
                At<ParticleSystem>(explore, part);

            // As wide as the road and tall enough to meet the ball in any lane, however it flies over the note (hung 2 below the flight path).
            GameObject note = Trigger(prefabs, "note", "NoteEvent", new Vector3(11.5f, 8f, 2f));
            // The explosion effect is a child of the note trigger.
            At<ParticleSystem>(note, "Explore");
            run.notePrefab = note;
        }

        /// <summary>
        /// Makes the child, gives it a trigger BoxCollider of the given size, sets its tag and
        /// returns the child.
        /// </summary>
        static GameObject Trigger(GameObject parent, string name, string tag, Vector3 size)
        {
            GameObject go = Child(parent, name);
            BoxCollider collider = go.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            collider.size = size;
            go.tag = tag;
            return go;
        }

        static BallController BuildBall(GameObject ballObject)
        {
            // Unity reports trigger contacts only when one side has a Rigidbody. None of the road
            // triggers made here gets one, so the ball's Rigidbody is what lets them fire.
            BoxCollider collider = ballObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            ballObject.AddComponent<Rigidbody>();
            Child(ballObject, "UVFake");
            At<TrailRenderer>(ballObject, "Trail");
            At<ParticleSystem>(ballObject, "Die");
            At<SpriteRenderer>(ballObject, "Shadow");
            At<TextMesh>(ballObject, "Score");
            At<ParticleSystem>(ballObject, "Earn");
            // Nested effects: Earn/0 and Earn/1, with Earn/1 holding children 0 and 1.
            At<ParticleSystem>(ballObject, "Earn/0");
            At<ParticleSystem>(ballObject, "Earn/1");
            At<ParticleSystem>(ballObject, "Earn/1/0");
            At<ParticleSystem>(ballObject, "Earn/1/1");
            At<ParticleSystem>(ballObject, "Hit");
            At<ParticleSystem>(ballObject, "EarnGold");
            // BallController is added last, once all its child objects exist.
            return ballObject.AddComponent<BallController>();
        }

        /// <summary>
        /// The variant without a button: the bar's transform, an Icon Image and a Value Text.
        /// </summary>
        static Transform Bar(GameObject root, string path)
        {
            Transform bar = Child(root, path).transform;
            At<Image>(root, path + "/Icon");
            At<Text>(root, path + "/Value");
            return bar;
        }

        // ---------------------------------------------------------------- building blocks

        // A panel in SettingUI's form: a "Window" (Image) with its "0.BtnClose", fading in and out,
        // hidden until opened.
        static T Panel<T>(GameObject parent, string name) where T : SettingUI
        {
            // The Window Image and the close button are made before T is added.
            GameObject panel = Child(parent, name);
            GameObject window = Child(panel, "Window");
            window.AddComponent<Image>();
            At<Button>(panel, "Window/0.BtnClose");
            At<Image>(panel, "Window/0.BtnClose");
            T ui = panel.AddComponent<T>();
            ui.windowAnimation = WAnimation.FADE;
            ui.windowStartPos = WStartPos.TOP;
            ui.hasBtnClose = true;
            ui.needSetAnchor = false;
            ui.moveTime = 0.2f;
            // These five fields are set to null, and the loop below leaves any children carrying
            // these exact names where they are.
            ui.aniFade = null;
            ui.window = null;
            ui.background = null;
            ui.btnClose = null;
            ui.btnCloseGround = null;
            // What the panel's other fields got from the data rule sits in its window, as in the prefab,
            // and hides with it.
            var made = new List<Transform>();
            // The children are copied to a list first, because reparenting while looping over the
            // live indices would shift them.
            for (int i = 0; i < panel.transform.childCount; i++) made.Add(panel.transform.GetChild(i));
            // Every other child of the panel moves under Window and keeps its local values. For
            // example, a "Description" child ends up at Window/Description and hides with the
            // window.
            foreach (Transform t in made)
                if (t.gameObject != window && t.name != "window" && t.name != "background" && t.name != "btnClose"
                    && t.name != "btnCloseGround" && t.name != "aniFade")
                    t.SetParent(window.transform, false);
            // Only the window is queued; the panel root and its component stay active.
            hidden.Add(window);
            return ui;
        }

        /// <summary>
        /// A plain-Transform root; children made under it through Child stay plain Transforms.
        /// </summary>
        static GameObject Root(string name) => new GameObject(name);

        // The root of a UI (a canvas): it and every object made under it carry a RectTransform, as in Unity,
        // so no Transform the scripts hold is swapped for one later.
        static GameObject UiRoot(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            return go;
        }

        // The object at a '/'-separated path under root, made where missing.
        static GameObject Child(GameObject root, string path)
        {
            // Walks the path one part at a time: "a/b" finds or makes "a" under root, then "b"
            // under "a".
            Transform current = root.transform;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                for (int i = 0; i < current.childCount; i++)
                    if (current.GetChild(i).name == part) { next = current.GetChild(i); break; }
                if (next == null)
                {
                    var go = new GameObject(part);
                    // A new child gets a RectTransform only when its parent has one, so a UiRoot's
                    // subtree is all RectTransforms and a Root's subtree is all plain.
                    if (current is RectTransform) go.AddComponent<RectTransform>();
                    // Passing false keeps the new child's local position, rotation and scale
                    // instead of its world ones.
                    go.transform.SetParent(current, false);
                    next = go.transform;
                }
                current = next;
            }
            // An empty path splits into one empty part, so a child named "" is found or made.
            return current.gameObject;
        }

        // The component T of the object at that path, added where missing.
        static T At<T>(GameObject root, string path) where T : Component
        {
            GameObject go = Child(root, path);
            T[] existing = go.GetComponents<T>();
            // Returns the first T already there, so repeated calls on the same path never add a
            // second T.
            return existing.Length > 0 ? existing[0] : go.AddComponent<T>();
        }

        static T[] AtArray<T>(GameObject root, string path, int count) where T : Component
        {
            // With count 0 the result is an empty array.
            var items = new T[count];
            for (int i = 0; i < count; i++) items[i] = At<T>(root, path + "/" + i);
            return items;
        }

        static GameObject[] ObjArray(GameObject root, string path, int count)
        {
            var items = new GameObject[count];
            for (int i = 0; i < count; i++) items[i] = Child(root, path + "/" + i);
            return items;
        }

        // The engine wakes the scene up once its builder returns; what starts hidden is switched off first
        // (AniFade still finds the Images and Texts of a closed window).
        static void Finish()
        {
            // An object queued twice is just switched off twice. Clearing the list afterward means
            // the next scene starts with it empty.
            foreach (GameObject go in hidden) go.SetActive(false);
            hidden.Clear();
        }
    }
}
