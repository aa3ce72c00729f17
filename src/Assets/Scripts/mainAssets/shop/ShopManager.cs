/*
 * Runs a shop screen with three panels: balls, roads, and a treasure list of currency packs plus a
 * VIP purchase. Start builds each panel's item rows from GSetting.ListShopItem, filtered by
 * ShopType, and spawns them from prefab pools. The tab buttons slide one panel out and the next
 * in, and then reload the panel that arrives. currentCenter holds the visible panel and isMoving
 * blocks further tab clicks while a slide runs. Unlocks are paid from PlayerData balances through
 * Pay, or granted through a rewarded ad whose completion calls the OnXxxUnlockAdsDone methods. The
 * VIP button hands the item to InAppPurchaser.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour
{
    /// <summary>
    /// Set only by the first instance to run Awake; a later instance leaves it unchanged.
    /// </summary>
    public static ShopManager Instance;
    private Button btnBall;
    private Button btnRoad;
    private Button btnTreasure;

    public List<BallShopObject> allBallItem;
    public int selectedBallId = 1;
    public ShopItem selectedBallItem;
    private List<ShopItem> listBallItem;
    public RectTransform ballList;
    public BallShopObject ballPrefab;
    public Text ballDescription;
    public Button btnBallUnlock;
    public Button btnBallUnlockAds;
    /// <summary>
    /// Ball cards are laid out left to right, each 230 wide with a 20 gap, so one card plus its gap
    /// takes 250 units.
    /// </summary>
    private const float ballItemWidth = 230;
    private const float ballItemDistance = 20;
    public Button btnBallSelect;
    public GameObject objBallSelected;

    public List<RoadShopObject> allRoadItem;
    public int selectedRoadId = 1;
    public ShopItem selectedRoadItem;
    private List<ShopItem> listRoadItem;
    public RectTransform roadList;
    public RoadShopObject roadPrefab;
    public Text roadDescription;
    public Image demoRoadItem;
    public Button btnRoadUnlock;
    public Button btnRoadUnlockAds;
    private const float roadItemWidth = 230;
    private const float roadItemDistance = 20;
    public Button btnRoadSelect;
    public GameObject objRoadSelected;

    /// <summary>
    /// Rows currently spawned in the treasure list; they are recycled before each reload and by
    /// BackupItem.
    /// </summary>
    private List<ShopObject> allShopItem;
    private List<ShopItem> listTreasureItem;
    public RectTransform shopList;
    public ShopObject shopPrefab;
    /// <summary>
    /// Treasure rows stack vertically and are scaled by GSetting.WidthRatio, so the 195 height and
    /// 20 gap are multiplied by that ratio in LoadTreasureShop.
    /// </summary>
    private const float shopItemHeight = 195;
    private const float shopItemDistance = 20;
    /// <summary>
    /// The first ShopItem whose EarnType is VIP; LoadTreasureShop sets it and BtnPayVIP_Click buys
    /// it.
    /// </summary>
    private ShopItem vipItem;
    /// <summary>
    /// Makes the treasure list scroll to its starting position only on the first load, so later
    /// reloads keep the current scroll offset.
    /// </summary>
    private bool isFirstLoadTreasureShop = true;
    public Button btnPayVIP;
    public Text lbVIPPrice;
    /// <summary>
    /// Vertical room taken by each section title (diamond, gold, live) before WidthRatio scaling.
    /// </summary>
    private const float titleDistance = 200;
    public Transform titleDiamond;
    public Transform titleGold;
    public Transform titleLive;

    [HideInInspector]
    public Transform ballShopTrans;

    [HideInInspector]
    public Transform roadShopTrans;

    [HideInInspector]
    public Transform treasureShopTrans;

    /// <summary>
    /// The panel that is, or is sliding to be, at the centre. Transition sets it before the slide
    /// ends, and ReloadCurrShop, OnMoveDone and CheckShow3DBall branch on it.
    /// </summary>
    [HideInInspector]
    public Transform currentCenter;

    /// <summary>
    /// True from Transition until SetMoveTime finishes; while it is set, the tab handlers return at
    /// once so two slides cannot overlap.
    /// </summary>
    private bool isMoving;
    private const float animationTime = 0.2f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        // The whole shop starts at GSetting.RightPos, the off-screen slot that the panels also
        // use.
        transform.SetLocalPosition(GSetting.RightPos);
    }

    private void Start()
    {
        // Pools are created before any LoadXxxShop call uses Spawn on these prefabs.
        ballPrefab.CreatePool(5);
        roadPrefab.CreatePool(5);
        shopPrefab.CreatePool(10);

        ballShopTrans = transform.Find("BallShop");
        roadShopTrans = transform.Find("RoadShop");
        treasureShopTrans = transform.Find("TreasureShop");

        btnBall = transform.Find("TabBar").Find("BtnBall").gameObject.GetComponent<Button>();
        btnRoad = transform.Find("TabBar").Find("BtnRoad").gameObject.GetComponent<Button>();
        btnTreasure = transform.Find("TabBar").Find("BtnTreasure").gameObject.GetComponent<Button>();

        btnBall.onClick.AddListener(BtnBall_Click);
        btnRoad.onClick.AddListener(BtnRoad_Click);
        btnTreasure.onClick.AddListener(BtnTreasure_Click);

        // These unlock buttons are public but are overwritten here by child lookups.
        // btnBallSelect, btnRoadSelect and btnPayVIP are not looked up, so they must be assigned
        // in the inspector or the AddListener calls below fail.
        btnBallUnlock = transform.Find("BallShop").Find("BtnUnlock").gameObject.GetComponent<Button>();
        btnBallUnlockAds = transform.Find("BallShop").Find("BtnUnlockADS").gameObject.GetComponent<Button>();
        btnRoadUnlock = transform.Find("RoadShop").Find("BtnUnlock").gameObject.GetComponent<Button>();
        btnRoadUnlockAds = transform.Find("RoadShop").Find("BtnUnlockADS").gameObject.GetComponent<Button>();

        btnBallUnlock.onClick.AddListener(BtnBallUnlock_Click);
        btnBallUnlockAds.onClick.AddListener(BtnBallUnlockADS_Click);
        btnRoadUnlock.onClick.AddListener(BtnRoadUnlock_Click);
        btnRoadUnlockAds.onClick.AddListener(BtnRoadUnlockADS_Click);
        btnBallSelect.onClick.AddListener(BtnBallSelect_Click);
        btnRoadSelect.onClick.AddListener(BtnRoadSelect_Click);

        // The spawned-item lists are created here, before the three Load calls, because each load
        // recycles the contents of its list first.
        allBallItem = new List<BallShopObject>();
        allRoadItem = new List<RoadShopObject>();
        allShopItem = new List<ShopObject>();

        // The treasure panel is the initial centre. The other two sit off to the right and
        // inactive until a tab brings them in.
        currentCenter = treasureShopTrans;
        treasureShopTrans.SetLocalPosition(Vector3.zero);
        ballShopTrans.SetLocalPosition(GSetting.RightPos);
        roadShopTrans.SetLocalPosition(GSetting.RightPos);
        ballShopTrans.gameObject.SetActive(false);
        roadShopTrans.gameObject.SetActive(false);

        // Sprite btn_bg_6 marks the active tab and btn_bg_8 the inactive ones, matching SetButton.
        btnBall.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
        btnRoad.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
        btnTreasure.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");

        btnPayVIP.onClick.AddListener(BtnPayVIP_Click);

        LoadBallShop();
        LoadRoadShop();
        LoadTreasureShop();
    }

    public void ShowShop(ShopType shopType)
    {
        // Opening the shop on a given tab goes through a coroutine, so the tab switch runs after a
        // delay.
        StartCoroutine(_ShowShop(shopType));
    }

    private IEnumerator _ShowShop(ShopType shopType)
    {
        // Waits animationTime (0.2 s) before the tab handler runs. If the requested tab is already
        // the centre, that handler returns without doing anything.
        yield return new WaitForSeconds(animationTime);

        switch (shopType)
        {
            case ShopType.BALL:
                BtnBall_Click();
                break;

            case ShopType.ROAD:
                BtnRoad_Click();
                break;

            case ShopType.TREASURE:
                BtnTreasure_Click();
                break;
        }
    }

    /// <summary>
    /// Called after a slide ends. It deactivates the two panels that are not at the centre;
    /// Transition activated both the outgoing and incoming panels for the slide.
    /// </summary>
    private void OnMoveDone()
    {
        if (currentCenter == ballShopTrans)
        {
            roadShopTrans.gameObject.SetActive(false);
            treasureShopTrans.gameObject.SetActive(false);
        }
        else if (currentCenter == roadShopTrans)
        {
            ballShopTrans.gameObject.SetActive(false);
            treasureShopTrans.gameObject.SetActive(false);
        }
        else if (currentCenter == treasureShopTrans)
        {
            ballShopTrans.gameObject.SetActive(false);
            roadShopTrans.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the ball panel at the centre and the others off to the right, and marks the ball tab
    /// active. currentCenter and the panels' active states are left unchanged.
    /// </summary>
    private void ResetValue()
    {
        ballShopTrans.SetLocalPosition(Vector3.zero);
        roadShopTrans.SetLocalPosition(GSetting.RightPos);
        treasureShopTrans.SetLocalPosition(GSetting.RightPos);

        btnBall.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");
        btnRoad.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
        btnTreasure.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
    }

    /// <summary>
    /// Rebuilds only the panel in currentCenter. The tab handlers call it right after Transition
    /// has already switched currentCenter to the incoming panel.
    /// </summary>
    public void ReloadCurrShop()
    {
        if (currentCenter == ballShopTrans)
        {
            LoadBallShop();
        }
        else if (currentCenter == roadShopTrans)
        {
            LoadRoadShop();
        }
        else if (currentCenter == treasureShopTrans)
        {
            LoadTreasureShop();
        }
    }

    public void CheckShow3DBall()
    {
        if (currentCenter == ballShopTrans)
        {
            // The 3D ball preview is tied to the ball panel; any other centre hides it.
            View3DBall.Instance.Show3DBall(0.4f);
        }
        else
        {
            View3DBall.Instance.Hide3DBall();
        }
    }

    /**
     * EVENTS HERE
     * 
     * */

    private void BtnBall_Click()
    {
        AnalyticHelper.Button_Click("shop_ball");

        // The analytics event is logged even when the click is ignored because a slide is running
        // or the ball panel is already shown.
        if (isMoving || currentCenter == ballShopTrans) return;
        // The ball tab is leftmost, so coming from road or treasure passes forward = false: the
        // ball panel enters from the left and the old panel exits right.
        if (currentCenter == roadShopTrans)
        {
            Transition(roadShopTrans, ballShopTrans, false);
            ReloadCurrShop();
        }
        else
        {
            Transition(treasureShopTrans, ballShopTrans, false);
            ReloadCurrShop();
        }
        SetButton(ShopType.BALL);
        View3DBall.Instance.Show3DBall(.3f);
    }

    private void BtnRoad_Click()
    {
        AnalyticHelper.Button_Click("shop_road");

        // The road tab sits between ball and treasure. Coming from ball slides forward (enter from
        // right), and coming from treasure slides backward (enter from left).
        if (isMoving || currentCenter == roadShopTrans) return;
        if (currentCenter == ballShopTrans)
        {
            Transition(ballShopTrans, roadShopTrans, true);
            ReloadCurrShop();
        }
        else
        {
            Transition(treasureShopTrans, roadShopTrans, false);
            ReloadCurrShop();
        }
        SetButton(ShopType.ROAD);
        View3DBall.Instance.Hide3DBall();
    }

    private void BtnTreasure_Click()
    {
        AnalyticHelper.Button_Click("shop_treasure");

        // Treasure is the rightmost tab, so both possible sources slide forward.
        if (isMoving || currentCenter == treasureShopTrans) return;
        if (currentCenter == ballShopTrans)
        {
            Transition(ballShopTrans, treasureShopTrans, true);
            ReloadCurrShop();
        }
        else
        {
            Transition(roadShopTrans, treasureShopTrans, true);
            ReloadCurrShop();
        }
        SetButton(ShopType.TREASURE);
        View3DBall.Instance.Hide3DBall();
    }

    private void BtnPayVIP_Click()
    {
        AnalyticHelper.Button_Click("shop_treasure_pay_vip");

        // Already-VIP players get no purchase attempt. vipItem must have been set by
        // LoadTreasureShop before this click.
        if (PlayerData.Instance.IsVIP == true) return;
        SoundManager.instance.Play(SoundKey.BUY);
        InAppPurchaser.instance.BuyItem(vipItem);
    }

    /**
     * HELPER
     * 
     * */

    private void Transition(Transform from, Transform to, bool forward)
    {
        // currentCenter switches immediately, not when the slide ends, so a ReloadCurrShop call
        // right after this loads the incoming panel.
        currentCenter = to;
        SoundManager.instance.Play(SoundKey.CLICK);
        isMoving = true;
        // Both panels are active during the slide, and OnMoveDone deactivates the outgoing one
        // afterward.
        from.gameObject.SetActive(true);
        to.gameObject.SetActive(true);
        from.SetLocalPosition(Vector3.zero);
        // forward = true: 'to' starts at RightPos and 'from' moves to LeftPos, so content moves
        // leftward. forward = false mirrors this.
        to.SetLocalPosition(forward ? GSetting.RightPos : GSetting.LeftPos);
        MoveToPos(from, forward ? GSetting.LeftPos : GSetting.RightPos, animationTime);
        MoveToPos(to, Vector3.zero, animationTime);
        // Clears isMoving slightly after the two 0.2 s moves have had time to finish.
        StartCoroutine(SetMoveTime(animationTime));
    }

    private void SetButton(ShopType shopType)
    {
        switch (shopType)
        {
            case ShopType.BALL:
                btnBall.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");
                btnRoad.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
                btnTreasure.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
                break;

            case ShopType.ROAD:
                btnBall.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
                btnRoad.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");
                btnTreasure.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
                break;

            case ShopType.TREASURE:
                btnBall.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
                btnRoad.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
                btnTreasure.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");
                break;
        }
    }

    /// <summary>
    /// Places the chosen panel at the centre and the other two at RightPos, with no animation and
    /// without changing currentCenter or active states.
    /// </summary>
    private void SetBaseTransform(ShopType shopType)
    {
        switch (shopType)
        {
            case ShopType.BALL:
                ballShopTrans.SetLocalPosition(Vector3.zero);
                roadShopTrans.SetLocalPosition(GSetting.RightPos);
                treasureShopTrans.SetLocalPosition(GSetting.RightPos);
                break;

            case ShopType.ROAD:
                ballShopTrans.SetLocalPosition(GSetting.RightPos);
                roadShopTrans.SetLocalPosition(Vector3.zero);
                treasureShopTrans.SetLocalPosition(GSetting.RightPos);
                break;

            case ShopType.TREASURE:
                ballShopTrans.SetLocalPosition(GSetting.RightPos);
                roadShopTrans.SetLocalPosition(GSetting.RightPos);
                treasureShopTrans.SetLocalPosition(Vector3.zero);
                break;
        }
    }

    /// <summary>
    /// Charges item.Price in the currency named by item.PriceType; the type argument is not read.
    /// On success it writes the reduced balance and returns true. If the balance is too low, it
    /// opens PremiumShop for that currency and returns false. A PriceType other than GOLD, DIAMOND
    /// or LIVE returns false and opens nothing.
    /// </summary>
    private bool Pay(ShopItem item, Currency type)
    {
        bool isSuccess = false;

        if (item.PriceType == Currency.GOLD)
        {
            //check gold
            if (PlayerData.Instance.Gold >= item.Price)
            {
                // The deduction casts Price to int, so a fractional Price is truncated. For
                // example, Gold 500 and Price 120 leaves 380.
                PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold - (int)item.Price);
                isSuccess = true;
            }
            else
            {
                PremiumShop.Instance.Init(ShopType.NONE, Currency.GOLD);
            }
        }
        else if (item.PriceType == Currency.DIAMOND)
        {
            //check kim cuong
            if (PlayerData.Instance.Diamond >= item.Price)
            {
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond - (int)item.Price);
                isSuccess = true;
            }
            else
            {
                PremiumShop.Instance.Init(ShopType.NONE, Currency.DIAMOND);
            }
        }
        else if (item.PriceType == Currency.LIVE)
        {
            //check tim
            if (PlayerData.Instance.Live >= item.Price)
            {
                PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live - (int)item.Price);
                isSuccess = true;
            }
            else
            {
                PremiumShop.Instance.Init(ShopType.NONE, Currency.LIVE);
            }
        }

        return isSuccess;
    }

    /// <summary>
    /// Ball purchase with in-game currency for selectedBallId and selectedBallItem, which are
    /// expected to be set by the selected BallShopObject.
    /// </summary>
    private void BtnBallUnlock_Click()
    {
        //analytics
        SoundManager.instance.Play(SoundKey.BUY);
        AnalyticHelper.Button_Click("shop_ball_unlock");

        //kiem tra neu ball da mo khoa ball.selectid roi thi ko tru tien nua
        if (PlayerData.Instance.UnlockedBall.Contains(selectedBallId)) return;

        // The sound and analytics above play even when the ball is already owned; the ownership
        // check stops a second charge.
        bool isSuccess = Pay(selectedBallItem, Currency.BALL);
        if (isSuccess == true)
        {
            // The unlock buttons are hidden and Select is shown, so the player can equip the ball
            // they just bought.
            btnBallUnlock.gameObject.SetActive(false);
            btnBallUnlockAds.gameObject.SetActive(false);
            btnBallSelect.gameObject.SetActive(true);

            PlayerData.Instance.UnlockBall(selectedBallId);
            AchievementData.SetInt(AchievementType.BUY_BALL, AchievementData.GetInt(AchievementType.BUY_BALL) + 1);
            // Every ball card reloads its border, because ownership changed for one of them.
            for (int i = 0; i < allBallItem.Count; i++)
            {
                allBallItem[i].LoadBorder();
            }

            // Logs the purchase for the first catalogue item that grants this ball id; later
            // matches are ignored.
            foreach (ShopItem item in GSetting.ListShopItem)
            {
                if (item.EarnType == Currency.BALL && (int)item.Earn == selectedBallId)
                {
                    AnalyticHelper.Item_Buy(item.Name, item.EarnType.ToString(), item.Price, item.PriceType);
                    break;
                }
            }
        }
    }

    private void BtnBallUnlockADS_Click()
    {
        //analytics
        SoundManager.instance.Play(SoundKey.BUY);
        AnalyticHelper.Button_Click("shop_ball_unlock_ads");

        if (PlayerData.Instance.UnlockedBall.Contains(selectedBallId)) return;

        // Only the ad is requested here. The unlock itself happens in OnBallUnlockAdsDone.
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCK_BALL, null, true, null);
    }

    /// <summary>
    /// The rewarded-ad success path: the same UI, unlock, achievement and analytics steps as a paid
    /// unlock, without Pay. It unlocks whatever selectedBallId holds when it is called, so the
    /// selection should not change while the ad plays.
    /// </summary>
    public void OnBallUnlockAdsDone()
    {
        btnBallUnlock.gameObject.SetActive(false);
        btnBallUnlockAds.gameObject.SetActive(false);
        btnBallSelect.gameObject.SetActive(true);
        PlayerData.Instance.UnlockBall(selectedBallId);

        AchievementData.SetInt(AchievementType.BUY_BALL, AchievementData.GetInt(AchievementType.BUY_BALL) + 1);
        for (int i = 0; i < allBallItem.Count; i++)
        {
            allBallItem[i].LoadBorder();
        }

        foreach (ShopItem item in GSetting.ListShopItem)
        {
            if (item.EarnType == Currency.BALL && (int)item.Earn == selectedBallId)
            {
                AnalyticHelper.Item_Buy(item.Name, item.EarnType.ToString(), item.Price, item.PriceType);
                break;
            }
        }
    }

    /// <summary>
    /// Equips selectedBallId and swaps the Select button for the 'selected' marker. No ownership
    /// check is made here; the button is only shown after an unlock.
    /// </summary>
    private void BtnBallSelect_Click()
    {
        //analytics
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("shop_ball_select");

        PlayerData.Instance.SetCurrBall(selectedBallId);
        btnBallSelect.gameObject.SetActive(false);
        objBallSelected.SetActive(true);

        foreach (ShopItem item in GSetting.ListShopItem)
        {
            if (item.EarnType == Currency.BALL && (int)item.Earn == selectedBallId)
            {
                AnalyticHelper.Item_Usage(item.Name, item.EarnType.ToString());
                break;
            }
        }
    }

    /// <summary>
    /// Road purchase with currency, following the same steps as the ball version but using
    /// selectedRoadId, UnlockedRoad and the BUY_ROAD achievement.
    /// </summary>
    private void BtnRoadUnlock_Click()
    {
        SoundManager.instance.Play(SoundKey.BUY);
        AnalyticHelper.Button_Click("shop_road_unlock");
        if (PlayerData.Instance.UnlockedRoad.Contains(selectedRoadId)) return;

        bool isSuccess = Pay(selectedRoadItem, Currency.ROAD);
        if (isSuccess == true)
        {
            btnRoadUnlock.gameObject.SetActive(false);
            btnRoadUnlockAds.gameObject.SetActive(false);
            btnRoadSelect.gameObject.SetActive(true);

            PlayerData.Instance.UnlockRoad(selectedRoadId);
            AchievementData.SetInt(AchievementType.BUY_ROAD, AchievementData.GetInt(AchievementType.BUY_ROAD) + 1);
            for (int i = 0; i < allRoadItem.Count; i++)
            {
                allRoadItem[i].LoadBorder();
            }

            foreach (ShopItem item in GSetting.ListShopItem)
            {
                if (item.EarnType == Currency.ROAD && (int)item.Earn == selectedRoadId)
                {
                    AnalyticHelper.Item_Buy(item.Name, item.EarnType.ToString(), item.Price, item.PriceType);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Requests a rewarded ad for the road. OnRoadUnlockAdsDone grants the unlock.
    /// </summary>
    private void BtnRoadUnlockADS_Click()
    {
        SoundManager.instance.Play(SoundKey.BUY);
        AnalyticHelper.Button_Click("shop_road_unlock_ads");
        if (PlayerData.Instance.UnlockedRoad.Contains(selectedRoadId)) return;

        AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCK_ROAD, null, true, null);
    }

    /// <summary>
    /// Grants selectedRoadId without payment, as the road counterpart of OnBallUnlockAdsDone.
    /// </summary>
    public void OnRoadUnlockAdsDone()
    {
        btnRoadUnlock.gameObject.SetActive(false);
        btnRoadUnlockAds.gameObject.SetActive(false);
        btnRoadSelect.gameObject.SetActive(true);
        PlayerData.Instance.UnlockRoad(selectedRoadId);

        AchievementData.SetInt(AchievementType.BUY_ROAD, AchievementData.GetInt(AchievementType.BUY_ROAD) + 1);
        for (int i = 0; i < allRoadItem.Count; i++)
        {
            allRoadItem[i].LoadBorder();
        }

        foreach (ShopItem item in GSetting.ListShopItem)
        {
            if (item.EarnType == Currency.ROAD && (int)item.Earn == selectedRoadId)
            {
                AnalyticHelper.Item_Buy(item.Name, item.EarnType.ToString(), item.Price, item.PriceType);
                break;
            }
        }
    }

    /// <summary>
    /// Equips the selected road and shows the 'selected' marker in place of the Select button.
    /// </summary>
    private void BtnRoadSelect_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("shop_road_select");

        PlayerData.Instance.SetCurrRoad(selectedRoadId);
        btnRoadSelect.gameObject.SetActive(false);
        objRoadSelected.SetActive(true);

        foreach (ShopItem item in GSetting.ListShopItem)
        {
            if (item.EarnType == Currency.ROAD && (int)item.Earn == selectedRoadId)
            {
                AnalyticHelper.Item_Usage(item.Name, item.EarnType.ToString());
                break;
            }
        }
    }

    /**
     * LOAD DATA
     * 
     * */

    private IEnumerator SetMoveTime(float timer)
    {
        // Waits the slide time plus 0.1 s. For example, 0.2 becomes 0.3 s before isMoving is
        // cleared and the hidden panels are deactivated.
        yield return new WaitForSeconds(timer + .1f);
        isMoving = false;
        OnMoveDone();
    }

    /// <summary>
    /// Rebuilds the ball strip from the catalogue entries with ShopType BALL, kept in catalogue
    /// order.
    /// </summary>
    private void LoadBallShop()
    {
        listBallItem = new List<ShopItem>();
        for (int i = 0; i < GSetting.ListShopItem.Count; i++)
        {
            if (GSetting.ListShopItem[i].ShopType == ShopType.BALL)
            {
                listBallItem.Add(GSetting.ListShopItem[i]);
            }
        }

        // Width is 250 per card plus 60 of margin. For 4 balls: 250*4+60 = 1060.
        float listWidth = (ballItemWidth + ballItemDistance) * (listBallItem.Count) + 60;
        ballList.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, listWidth);
        // Shifts the strip so its left edge sits near the screen's left. With width 1060 and
        // ScreenWidth 720, x = (1060-720)/2+30 = 200.
        ballList.SetLocalPosition(new Vector3((listWidth - GSetting.ScreenWidth) / 2 + 30, 0, 0));

        // The centre of the first card, measured from the strip's centre. For width 1060:
        // -(1060-230)/2+30 = -385, so the cards sit at -385, -135, 115 and 365.
        float firstItemX = -(listWidth - ballItemWidth) / 2 + 30;

        // Old cards are recycled before the list is cleared; clearing without recycling would lose
        // the references while they stay spawned.
        for (int i = 0; i < allBallItem.Count; i++)
        {
            allBallItem[i].Recycle();
        }

        allBallItem.Clear();

        for (int i = 0; i < listBallItem.Count; i++)
        {
            BallShopObject go = ballPrefab.Spawn();
            go.transform.SetParent(ballList.transform);
            go.transform.SetScale(Vector3.one);
            go.transform.SetLocalPosition(new Vector3(firstItemX + i * (ballItemWidth + ballItemDistance), 0, 0));
            // itemInfor must be assigned before Init, which presumably reads it to fill the card.
            go.itemInfor = listBallItem[i];
            go.Init();

            allBallItem.Add(go);
        }

        // Only the first card whose Earn equals the equipped ball is marked selected. If none
        // matches, no card is selected.
        foreach (BallShopObject item in allBallItem)
        {
            if (item.itemInfor.Earn == PlayerData.Instance.CurrBall)
            {
                item.OnSelect();
                break;
            }
        }
    }

    /// <summary>
    /// Same layout as the ball strip, using road entries and the road width and gap constants.
    /// </summary>
    private void LoadRoadShop()
    {
        listRoadItem = new List<ShopItem>();
        for (int i = 0; i < GSetting.ListShopItem.Count; i++)
        {
            if (GSetting.ListShopItem[i].ShopType == ShopType.ROAD)
            {
                listRoadItem.Add(GSetting.ListShopItem[i]);
            }
        }

        // With 3 roads: 250*3+60 = 810 wide, and the first card's centre is at -(810-230)/2+30 =
        // -260.
        float listWidth = (roadItemWidth + roadItemDistance) * (listRoadItem.Count) + 60;
        roadList.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, listWidth);
        roadList.SetLocalPosition(new Vector3((listWidth - GSetting.ScreenWidth) / 2 + 30, 0, 0));

        float firstItemX = -(listWidth - roadItemWidth) / 2 + 30;

        for (int i = 0; i < allRoadItem.Count; i++)
        {
            allRoadItem[i].Recycle();
        }

        allRoadItem.Clear();

        for (int i = 0; i < listRoadItem.Count; i++)
        {
            RoadShopObject go = roadPrefab.Spawn();
            go.transform.SetParent(roadList.transform);
            go.transform.SetScale(Vector3.one);
            go.transform.SetLocalPosition(new Vector3(firstItemX + i * (roadItemWidth + roadItemDistance), 0, 0));
            go.itemInfor = listRoadItem[i];
            go.Init();

            allRoadItem.Add(go);
        }

        foreach (RoadShopObject item in allRoadItem)
        {
            if (item.itemInfor.Earn == PlayerData.Instance.CurrRoad)
            {
                item.OnSelect();
                break;
            }
        }
    }

    /// <summary>
    /// Builds the vertical treasure list of diamond, gold and live packs, with a title above each
    /// group. VIP entries are skipped here and shown only on btnPayVIP. Any exception in this
    /// method is caught and only its message is logged, so the steps after the failing one do not
    /// run.
    /// </summary>
    public void LoadTreasureShop()
    {
        try
        {
            listTreasureItem = new List<ShopItem>();
            for (int i = 0; i < GSetting.ListShopItem.Count; i++)
            {
                if (GSetting.ListShopItem[i].ShopType == ShopType.TREASURE && GSetting.ListShopItem[i].EarnType != Currency.VIP)
                {
                    listTreasureItem.Add(GSetting.ListShopItem[i]);
                }
            }

            // Each row takes 215*WidthRatio, plus 600*WidthRatio, which equals three 200-unit
            // titles. With ratio 1 and 6 items: 215*6+600 = 1890.
            float listHeight = (shopItemHeight + shopItemDistance) * GSetting.WidthRatio * (listTreasureItem.Count) + 600 * GSetting.WidthRatio;
            shopList.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, listHeight);

            // This value aligns the list's top with the top of its parent, assuming centred
            // pivots. It is applied only on the first load.
            float firstItemY = (shopList.transform.parent.gameObject.GetComponent<RectTransform>().sizeDelta.y / 2) - listHeight / 2;
            Debug.Log("listHeight: " + listHeight + " - " + firstItemY);
            if (isFirstLoadTreasureShop)
            {
                isFirstLoadTreasureShop = false;
                shopList.SetLocalPosition(new Vector3(0, firstItemY, 0));
            }

            // Reused as the top row's centre relative to the list's centre. For 1890 and ratio 1:
            // (1890-195)/2 = 847.5.
            firstItemY = (listHeight - shopItemHeight * GSetting.WidthRatio) / 2;

            for (int i = 0; i < allShopItem.Count; i++)
            {
                allShopItem[i].Recycle();
            }

            allShopItem.Clear();

            float itemHeight = (shopItemHeight + shopItemDistance) * GSetting.WidthRatio;
            float titleHeight = titleDistance * GSetting.WidthRatio;
            // > title diamond
            titleDiamond.SetScale(GSetting.WidthRatio);
            // The diamond title always goes first, centred in the top slot: 847.5 + (215-200)/2 =
            // 855. Every row below then moves down by titleHeight, so firstItemY becomes 647.5.
            titleDiamond.SetLocalPosition(new Vector3(0, firstItemY + (itemHeight - titleHeight) / 2, 0));
            firstItemY -= titleHeight;

            for (int i = 0; i < listTreasureItem.Count; i++)
            {
                // Titles are placed where the EarnType changes from DIAMOND to GOLD or from GOLD
                // to LIVE, which assumes the catalogue lists treasure items grouped in that order.
                // Another order places no gold or live title.
                if (i > 0)
                {
                    if (listTreasureItem[i].EarnType == Currency.GOLD && listTreasureItem[i - 1].EarnType == Currency.DIAMOND)
                    {
                        // > title gold
                        titleGold.SetScale(GSetting.WidthRatio);
                        // If gold starts at i = 2 with ratio 1: 647.5 - 430 + 7.5 = 225 for the
                        // title. firstItemY then drops to 447.5, so row 2 sits at 17.5.
                        titleGold.SetLocalPosition(new Vector3(0, firstItemY - i * itemHeight + (itemHeight - titleHeight) / 2, 0));
                        firstItemY -= titleHeight;
                    }
                    else if (listTreasureItem[i].EarnType == Currency.LIVE && listTreasureItem[i - 1].EarnType == Currency.GOLD)
                    {
                        // > title live
                        titleLive.SetScale(GSetting.WidthRatio);
                        titleLive.SetLocalPosition(new Vector3(0, firstItemY - i * itemHeight + (itemHeight - titleHeight) / 2, 0));
                        firstItemY -= titleHeight;
                    }
                }

                ShopObject go = shopPrefab.Spawn();
                go.transform.SetParent(shopList.transform);
                go.transform.SetScale(Vector3.one * GSetting.WidthRatio);
                // Row i is placed at the current firstItemY minus i row heights, which already
                // includes every title inserted above it.
                go.transform.SetLocalPosition(new Vector3(0, firstItemY - i * itemHeight, 0));
                go.itemInfor = listTreasureItem[i];
                go.Init(false);

                // Each row has a separator line under it. It is hidden on the last row of the
                // diamond and gold groups, where a title follows instead. The last row of the
                // whole list keeps whatever state its pooled object already had.
                GameObject lineGo = go.transform.Find("Support").Find("Line_2").gameObject;

                if (i < listTreasureItem.Count - 1)
                {
                    if (listTreasureItem[i].EarnType == Currency.DIAMOND && listTreasureItem[i + 1].EarnType == Currency.GOLD)
                    {
                        lineGo.SetActive(false);
                    }
                    else if (listTreasureItem[i].EarnType == Currency.GOLD && listTreasureItem[i + 1].EarnType == Currency.LIVE)
                    {
                        lineGo.SetActive(false);
                    }
                    else
                    {
                        lineGo.SetActive(true);
                    }
                }

                allShopItem.Add(go);
            }

            // Picks the first VIP entry in the catalogue; it is used for the price label here and
            // for the purchase in BtnPayVIP_Click.
            foreach (ShopItem item in GSetting.ListShopItem)
            {
                if (item.EarnType == Currency.VIP)
                {
                    vipItem = item;
                    break;
                }
            }

            // The store product id is a fixed prefix followed by vipItem.Id. If the store has no
            // such product, the label falls back to "$" plus the catalogue price.
            Product product = InAppPurchaser.instance.GetProduct("com.evvezo.pamadr.pk" + vipItem.Id);
            if (product != null)
            {
                lbVIPPrice.text = product.metadata.localizedPriceString;
            }
            else
            {
                lbVIPPrice.text = "$" + vipItem.Price;
            }

            // The button is dimmed to half alpha for VIP owners. Nothing here sets the alpha back.
            if (PlayerData.Instance.IsVIP)
            {
                Color color = Color.white;
                color.a = 0.5f;
                btnPayVIP.gameObject.GetComponent<Image>().color = color;
            }
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
        }
    }

    /// <summary>
    /// Returns every spawned ball, road and treasure row to its pool and empties the three lists.
    /// The next LoadXxxShop call respawns them.
    /// </summary>
    public void BackupItem()
    {
        for (int i = 0; i < allBallItem.Count; i++)
        {
            allBallItem[i].Recycle();
        }

        allBallItem.Clear();

        for (int i = 0; i < allRoadItem.Count; i++)
        {
            allRoadItem[i].Recycle();
        }

        allRoadItem.Clear();

        for (int i = 0; i < allShopItem.Count; i++)
        {
            allShopItem[i].Recycle();
        }

        allShopItem.Clear();
    }

    public void MoveToPos(Transform trans, Vector3 pos, float timer)
    {
        StartCoroutine(_MoveToPos(trans, pos, timer));
    }

    /// <summary>
    /// Linear move from the current local position to pos over timer seconds. Each frame adds
    /// deltaTime/timer to t. At 60 fps and 0.2 s, that is about 0.083 per frame, so the move takes
    /// about 12 frames.
    /// </summary>
    private IEnumerator _MoveToPos(Transform trans, Vector3 pos, float timer)
    {
        Vector3 oldPos = trans.localPosition;

        if (timer > 0)
        {
            float t = 0;

            while (t < 1)
            {
                t += Time.deltaTime / timer;
                // Vector3.Lerp clamps t to 1, so an overshooting last step still lands on pos.
                trans.SetLocalPosition(Vector3.Lerp(oldPos, pos, t));
                yield return null;
            }
        }

        // Setting pos at the end guarantees the exact target, and it is the only step when timer
        // is 0 or negative.
        trans.SetLocalPosition(pos);
    }
}
