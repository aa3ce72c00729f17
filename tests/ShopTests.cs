/*
 * Drives the shop screens through their buttons as a player would. Each test starts from Home
 * through StartAtHome, seeds balances with PlayerData.SetIntValue and taps by invoking onClick.
 * Engine.Step or Engine.RunUntil then advances frames before the test checks PlayerData,
 * PlayerPrefs, the header labels and which windows are active. Remote values and store payment are
 * set per test through RemoteConfig and StandInStore.Pays, and Restart checks what a later start
 * keeps. Every test asserts that Engine.Exceptions is empty, so any error logged during the frames
 * fails it.
 */
using System;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The shops as a player meets them from Home: the Shop tab's ball, road and treasure pages, the header's "+"
// shops, the free items, the sale and special offer, and the reward popups the purchases open.
public class ShopTests : GameTest
{
    /// <summary>
    /// Calls the click listeners directly, so a tap fires even on a hidden or non-interactable
    /// button; tests check visibility separately through activeSelf.
    /// </summary>
    static void Tap(Button button)
    {
        button.onClick.Invoke();
    }

    static Button ButtonAt(Component root, string path)
    {
        // Transform.Find takes a slash-separated path of child names under root. A missing child
        // gives null, and the chained call then throws, which fails the test here.
        return root.transform.Find(path).gameObject.GetComponent<Button>();
    }

    static string Label(Component root, string path)
    {
        // Reads the label as it stands now, so callers step frames first when the value is updated
        // by the game.
        return root.transform.Find(path).gameObject.GetComponent<Text>().text;
    }

    // The Home screen's Shop tab, on the given page (the treasure page is the one it opens on).
    static void OpenShop(string page = null)
    {
        // The Home Shop tab opens the shop, and Fps / 2 frames let it appear before its tab bar is
        // used.
        Tap(HomeController.Instance.btnShop);
        Engine.Step(Fps / 2);
        if (page != null)
        {
            // Page names are child buttons of ShopManager's TabBar, such as BtnBall and BtnRoad in
            // the tests below.
            Tap(ButtonAt(ShopManager.Instance, "TabBar/" + page));
            Engine.Step(Fps / 2);
        }
    }

    // The rows a shop list shows, top to bottom.
    static ShopObject[] Rows(RectTransform list)
    {
        // Rows are ordered by local y, highest first, so the order is the one on screen and not
        // the hierarchy's child order; rows at y 0, -120 and -240 come out in that order.
        return list.GetComponentsInChildren<ShopObject>()
            .Where(row => row.gameObject.activeInHierarchy)
            .OrderByDescending(row => row.transform.localPosition.y)
            .ToArray();
    }

    static ShopObject Row(RectTransform list, int id)
    {
        // Single throws if the visible list has no row with that Id or has more than one, so a
        // hidden or duplicated pack fails the test at this point.
        return Rows(list).Single(row => row.itemInfor.Id == id);
    }

    static string Stamp(DateTime time)
    {
        // Uses the invariant culture so that a current culture such as de-DE cannot change the
        // digits or separators of the stamps that GlobalSale builds from DateTime.Now.
        return time.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }

    // ---------------------------------------------------------------- ball and road shops

    [Fact]
    public void BallShopUnlocksWithGoldSelectsTheBallAndKeepsItAtTheNextStart()
    {
        StartAtHome();
        // 600 covers ball 2's price of 500 and leaves the 100 gold asserted after the unlock: 600
        // − 500 = 100.
        PlayerData.Instance.SetIntValue("PlayerGold", 600);
        OpenShop("BtnBall");
        ShopManager shop = ShopManager.Instance;
        // currentCenter holds the page the shop shows now, and the BtnBall tab must put the ball
        // page there.
        Assert.Equal(shop.ballShopTrans, shop.currentCenter);
        Assert.True(shop.objBallSelected.activeSelf);
        Assert.True(View3DBall.Instance.transform.Find("Stage").gameObject.activeSelf);

        // Balls are picked by their table Earn value, not by position in allBallItem; in a fresh
        // save ball 1 is open and ball 2 is locked.
        BallShopObject ball2 = shop.allBallItem.Single(b => b.itemInfor.Earn == 2);
        Assert.True(ball2.isLock);
        Assert.False(shop.allBallItem.Single(b => b.itemInfor.Earn == 1).isLock);
        // Tapping a locked ball selects it for preview and shows the gold unlock button with its
        // price.
        Tap(ball2.GetComponent<Button>());
        Assert.Equal(2, shop.selectedBallId);
        Assert.True(shop.btnBallUnlock.gameObject.activeSelf);
        Assert.Equal("500", Label(shop.btnBallUnlock, "Value"));
        // One frame lets the preview stage swap its model, and Unity names an instantiated copy
        // with the (Clone) suffix.
        Engine.Step(1);
        Assert.Equal("ball_2(Clone)", View3DBall.Instance.transform.Find("Stage").GetChild(0).name);

        // The unlock spends the gold, records the ball and counts BUY_BALL once, and Fps frames
        // let it settle before the checks.
        Tap(shop.btnBallUnlock);
        Engine.Step(Fps);
        Assert.Equal(100, PlayerData.Instance.Gold);
        Assert.Contains(2, PlayerData.Instance.UnlockedBall);
        Assert.Equal(1, AchievementData.GetInt(AchievementType.BUY_BALL));
        Assert.False(ball2.isLock);
        Assert.True(shop.btnBallSelect.gameObject.activeSelf);

        // The Select tap is what writes CurrBall, and Restart must read that value back from the
        // save.
        Tap(shop.btnBallSelect);
        Assert.Equal(2, PlayerData.Instance.CurrBall);
        Assert.True(shop.objBallSelected.activeSelf);
        Assert.Empty(Engine.Exceptions);

        // Restart boots the game again, so the ball, the unlock and the gold must come from what
        // was saved.
        Restart();
        Assert.Equal(2, PlayerData.Instance.CurrBall);
        Assert.Contains(2, PlayerData.Instance.UnlockedBall);
        Assert.Equal(100, PlayerData.Instance.Gold);

        // The game rolls the selected ball.
        Tap(HomeController.Instance.btnLetgo);
        // RunUntil steps frames until the condition holds and gives false after 20 × Fps frames;
        // the message then names the scene the game stayed in.
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 20 * Fps), "still in " + ActiveScene);
        Engine.Step(Fps);
        // Unity appends (Instance) to a material's name when Renderer.materials hands out copies,
        // so the name still shows the chosen ball's Ball_2 material.
        Assert.Equal("Ball_2 (Instance)", BallController.Instance.transform.Find("Body/Body").GetComponent<Renderer>().materials[0].name);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void BallShopUnlocksABallByAdAndOpensTheDiamondShopWhenShort()
    {
        StartAtHome();
        // 20 diamonds is below the 30 that ball 3 costs, which drives the short-funds path.
        PlayerData.Instance.SetIntValue("PlayerDiamond", 20);
        OpenShop("BtnBall");
        ShopManager shop = ShopManager.Instance;

        // Ball 3 costs 30 diamonds: the diamond shop opens and nothing is spent.
        Tap(shop.allBallItem.Single(b => b.itemInfor.Earn == 3).GetComponent<Button>());
        Tap(shop.btnBallUnlock);
        Engine.Step(Fps / 2);
        Assert.Equal(20, PlayerData.Instance.Diamond);
        Assert.DoesNotContain(3, PlayerData.Instance.UnlockedBall);
        // Being short opens PremiumShop on its diamond page, the same window the header buttons
        // open in the premium test.
        Assert.True(PremiumShop.Instance.window.gameObject.activeSelf);
        Assert.Equal("DIAMONDS", PremiumShop.Instance.window.Find("Background/Title").gameObject.GetComponent<Text>().text);
        Tap(PremiumShop.Instance.btnCloseSub);
        Engine.Step(Fps / 2);

        // Ball 4 comes with a rewarded video.
        Tap(shop.allBallItem.Single(b => b.itemInfor.Earn == 4).GetComponent<Button>());
        // For a ball unlocked by video, the ad button takes the place of the price button.
        Assert.True(shop.btnBallUnlockAds.gameObject.activeSelf);
        Assert.False(shop.btnBallUnlock.gameObject.activeSelf);
        Tap(shop.btnBallUnlockAds);
        // The video reward arrives over several frames, so the test waits up to 5 × Fps frames for
        // ball 4 instead of stepping a fixed count.
        Assert.True(Engine.RunUntil(() => PlayerData.Instance.UnlockedBall.Contains(4), 5 * Fps));
        // The count is 1 because the failed diamond attempt on ball 3 spent nothing and was not
        // counted.
        Assert.Equal(1, AchievementData.GetInt(AchievementType.BUY_BALL));
        Assert.True(shop.btnBallSelect.gameObject.activeSelf);
        // The ad unlock leaves the diamonds at the seeded 20.
        Assert.Equal(20, PlayerData.Instance.Diamond);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RoadShopUnlocksWithGoldAndTheGameRunsOnTheSelectedRoad()
    {
        StartAtHome();
        // 1000 gold less road 2's price of 800 leaves the 200 asserted after the unlock.
        PlayerData.Instance.SetIntValue("PlayerGold", 1000);
        OpenShop("BtnRoad");
        ShopManager shop = ShopManager.Instance;
        Assert.Equal(shop.roadShopTrans, shop.currentCenter);

        RoadShopObject road2 = shop.allRoadItem.Single(r => r.itemInfor.Earn == 2);
        Assert.True(road2.isLock);
        Tap(road2.GetComponent<Button>());
        Assert.Equal("800", Label(shop.btnRoadUnlock, "Value"));
        Tap(shop.btnRoadUnlock);
        Engine.Step(Fps);
        Assert.Equal(200, PlayerData.Instance.Gold);
        Assert.Contains(2, PlayerData.Instance.UnlockedRoad);
        Assert.Equal(1, AchievementData.GetInt(AchievementType.BUY_ROAD));
        Assert.False(road2.isLock);

        Tap(shop.btnRoadSelect);
        Assert.Equal(2, PlayerData.Instance.CurrRoad);
        // The road is read from PlayerPrefs right after the tap, so the choice must be stored when
        // it is selected.
        Assert.Equal(2, PlayerPrefs.GetInt("CurrRoad"));
        Assert.True(shop.objRoadSelected.activeSelf);

        Tap(HomeController.Instance.btnLetgo);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 20 * Fps), "still in " + ActiveScene);
        Engine.Step(Fps);
        // InfiniteRun keeps its road material in a non-public instance field, so the test reads it
        // by reflection. If that field is absent, GetField returns null and the next line throws.
        var field = typeof(InfiniteRun).GetField("RoadMaterial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.Equal("Road_2", ((Material)field.GetValue(InfiniteRun.Instance)).name);
        Assert.Empty(Engine.Exceptions);
    }

    // ---------------------------------------------------------------- treasure shop

    [Fact]
    public void TreasureShopListsThePacksInTableOrderAndPaysDiamondsForGold()
    {
        StartAtHome();
        // Diamonds start at 100 and gold at 0, so pack 5's trade is exact: 100 − 10 = 90 diamonds
        // and 0 + 500 = 500 gold.
        PlayerData.Instance.SetIntValue("PlayerDiamond", 100);
        PlayerData.Instance.SetIntValue("PlayerGold", 0);
        OpenShop();
        ShopManager shop = ShopManager.Instance;
        Assert.Equal(shop.treasureShopTrans, shop.currentCenter);

        // All ten packs must show from top to bottom in Id order, 1 through 10.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, Rows(shop.shopList).Select(r => r.itemInfor.Id));
        Assert.Equal("$4.99", shop.lbVIPPrice.text);
        // Pack 5 sells 500 gold for 10 diamonds, and its BtnPay child shows the diamond price;
        // dollar packs such as pack 1 use BtnPayUSD instead.
        ShopObject gold = Row(shop.shopList, 5);
        Assert.Equal("500", Label(gold, "Value"));
        Assert.Equal("10", Label(gold, "BtnPay/Value"));
        Assert.Equal("$0.99", Label(Row(shop.shopList, 1), "BtnPayUSD/Value"));

        Tap(ButtonAt(gold, "BtnPay"));
        Engine.Step(Fps);
        Assert.Equal(90, PlayerData.Instance.Diamond);
        Assert.Equal(500, PlayerData.Instance.Gold);
        // The header labels must follow the balances after the purchase, not only PlayerData.
        Assert.Equal("500", UISupport.Instance.lbGold.text);
        Assert.Equal("90", UISupport.Instance.lbDiamon.text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OnACommaDecimalDeviceThePacksKeepTheirPricesThroughTheSavedTable()
    {
        System.Globalization.CultureInfo before = System.Globalization.CultureInfo.CurrentCulture;
        // de-DE uses a comma as the decimal separator and a dot as the group separator, so a
        // number printed or parsed with the current culture differs from the dot forms asserted
        // below.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            // A start fetches the shop table online, as the game ships it, and saves it; the next start is offline.
            string online = System.IO.Path.Combine(dataFolder, "shop-online.csv");
            // The online table is a copy of the shipped shopconfig resource, so the expected
            // prices are the same as in the treasure test.
            System.IO.File.WriteAllText(online, Resources.Load<TextAsset>("shopconfig").text);
            RemoteConfig("{\"ShopConfigPath\": \"" + online + "\"}");
            StartAtHome();
            // Deleting the file before Restart leaves only the copy saved by the first start for
            // the second start to read.
            System.IO.File.Delete(online);
            Restart();
            OpenShop();
            ShopManager shop = ShopManager.Instance;
            Assert.Equal("$0.99", Label(Row(shop.shopList, 1), "BtnPayUSD/Value"));
            Assert.Equal("$4.99", shop.lbVIPPrice.text);
            Assert.Equal("500", Label(Row(shop.shopList, 5), "Value"));
            Assert.Equal("10", Label(Row(shop.shopList, 5), "BtnPay/Value"));
            Assert.Empty(Engine.Exceptions);
        }
        finally
        {
            // CurrentCulture is set per thread and the tests run one at a time. Restoring it in
            // finally keeps the next test on the earlier culture even when an assert throws.
            System.Globalization.CultureInfo.CurrentCulture = before;
        }
    }

    [Fact]
    public void TreasureShopDollarPackIsCreditedOnlyWhenTheStorePays()
    {
        StartAtHome();
        // 10 diamonds plus pack 1's 50 gives the 60 expected once the store pays.
        PlayerData.Instance.SetIntValue("PlayerDiamond", 10);
        OpenShop();
        ShopManager shop = ShopManager.Instance;

        // The store refuses: nothing changes.
        Tap(ButtonAt(Row(shop.shopList, 1), "BtnPayUSD"));
        Engine.Step(Fps);
        Assert.Equal(10, PlayerData.Instance.Diamond);
        Assert.Equal(10, PlayerPrefs.GetInt("PlayerDiamond"));

        // From here on the store completes purchases for the rest of the test.
        StandInStore.Pays = true;
        Tap(ButtonAt(Row(shop.shopList, 1), "BtnPayUSD"));
        Engine.Step(Fps);
        Assert.Equal(60, PlayerData.Instance.Diamond);
        Assert.Equal(60, PlayerPrefs.GetInt("PlayerDiamond"));
        Assert.Equal("60", UISupport.Instance.lbDiamon.text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TreasureShopVipTurnsAdsOffAndLivesInfiniteAnd24HourLivesStart()
    {
        StartAtHome();
        OpenShop();
        ShopManager shop = ShopManager.Instance;
        // Lives are finite before the purchase, so the infinite state checked below comes from
        // VIP.
        Assert.False(PlayerData.Instance.isInfiniteLive());
        StandInStore.Pays = true;

        Tap(shop.btnPayVIP);
        Engine.Step(Fps);
        Assert.True(PlayerData.Instance.IsVIP);
        Assert.Equal(1, PlayerPrefs.GetInt("VIP"));
        Assert.False(PlayerData.Instance.IsAdsOn);
        Assert.True(PlayerData.Instance.isInfiniteLive());
        Assert.Equal("∞", UISupport.Instance.lbLive.text);
        // An alpha of 0.5 dims the VIP button once it is owned.
        Assert.Equal(0.5f, shop.btnPayVIP.GetComponent<Image>().color.a);

        Tap(ButtonAt(Row(shop.shopList, 10), "BtnPayUSD"));
        Engine.Step(Fps);
        // Infinite24hLive is compared in the units that DTimeToUTime converts to. Being later than
        // now plus 23 hours shows that about a day was granted, without pinning the exact second.
        Assert.True(PlayerData.Instance.Infinite24hLive > PlayerData.DTimeToUTime(DateTime.Now.AddHours(23)));
        // Once bought, pack 10's row shows LbReceived in place of its dollar button.
        Assert.True(Row(shop.shopList, 10).transform.Find("LbReceived").gameObject.activeSelf);
        Assert.False(Row(shop.shopList, 10).transform.Find("BtnPayUSD").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // ---------------------------------------------------------------- premium shop

    [Fact]
    public void PremiumShopFromTheHeaderListsThatCurrencysPacksAndOpensDiamondsWhenShort()
    {
        StartAtHome();
        // 40 diamonds buys pack 5 for 10 and leaves 30, which is short of pack 6's 50.
        PlayerData.Instance.SetIntValue("PlayerDiamond", 40);
        PremiumShop premium = PremiumShop.Instance;

        Tap(UISupport.Instance.btnMoreLive);
        Engine.Step(Fps / 2);
        Assert.True(premium.window.gameObject.activeSelf);
        Assert.Equal("LIVES", premium.window.Find("Background/Title").gameObject.GetComponent<Text>().text);
        // Each header button fills the same window with one currency's packs: 8–11 for lives, 5–7
        // for gold, 1–4 for diamonds.
        Assert.Equal(new[] { 8, 9, 10, 11 }, Rows(premium.shopList).Select(r => r.itemInfor.Id));
        // lbCurrency shows the balance of the page's currency.
        Assert.Equal(PlayerData.Instance.Live.ToString(), premium.lbCurrency.text);
        Tap(premium.btnCloseSub);
        Engine.Step(Fps / 2);

        Tap(UISupport.Instance.btnMoreGold);
        Engine.Step(Fps / 2);
        Assert.Equal("GOLDS", premium.window.Find("Background/Title").gameObject.GetComponent<Text>().text);
        Assert.Equal(new[] { 5, 6, 7 }, Rows(premium.shopList).Select(r => r.itemInfor.Id));
        // Gold is read here rather than seeded, so the checks below are relative to it.
        int gold = PlayerData.Instance.Gold;

        Tap(ButtonAt(Row(premium.shopList, 5), "BtnPay"));
        Engine.Step(Fps);
        Assert.Equal(30, PlayerData.Instance.Diamond);
        Assert.Equal(gold + 500, PlayerData.Instance.Gold);
        // The window's balance label must update after the purchase as well.
        Assert.Equal((gold + 500).ToString(), premium.lbCurrency.text);

        // 50 diamonds for the next pack: only 30 left, so the diamond packs come up instead.
        Tap(ButtonAt(Row(premium.shopList, 6), "BtnPay"));
        Engine.Step(Fps / 2);
        Assert.Equal(30, PlayerData.Instance.Diamond);
        Assert.Equal(gold + 500, PlayerData.Instance.Gold);
        Assert.Equal("DIAMONDS", premium.window.Find("Background/Title").gameObject.GetComponent<Text>().text);
        Assert.Equal(new[] { 1, 2, 3, 4 }, Rows(premium.shopList).Select(r => r.itemInfor.Id));
        Assert.Empty(Engine.Exceptions);
    }

    // ---------------------------------------------------------------- free items

    [Fact]
    public void FreeItemsCreditTheRemoteAmountAfterTheVideoThenWaitForTheCooldown()
    {
        // The remote values are set before StartAtHome, so the free gold row shows 150 from them.
        RemoteConfig("{\"AdsGold\": 150, \"AdsDiamond\": 7, \"AdsLive\": 2}");
        StartAtHome();
        int gold = PlayerData.Instance.Gold;
        PremiumShop premium = PremiumShop.Instance;

        Tap(HomeController.Instance.btnFreeItem);
        Engine.Step(Fps / 2);
        Assert.True(premium.isFreeShop);
        // The free page shows rows 13, 14, 15, 19 and 24; the tests use 14 for gold and 13 for
        // diamonds.
        Assert.Equal(new[] { 13, 14, 15, 19, 24 }, Rows(premium.shopList).Select(r => r.itemInfor.Id));
        ShopObject goldRow = Row(premium.shopList, 14);
        Assert.Equal("150", Label(goldRow, "Value"));
        Assert.True(goldRow.transform.Find("BtnPayADS").gameObject.activeSelf);

        Tap(ButtonAt(goldRow, "BtnPayADS"));
        // The credit waits for the video to finish, for up to 5 × Fps frames.
        Assert.True(Engine.RunUntil(() => PlayerData.Instance.Gold == gold + 150, 5 * Fps));
        Engine.Step(Fps);
        // TimeResetFreeGold moves past now, which starts the cooldown that hides the gold row's ad
        // button.
        Assert.True(PlayerData.Instance.TimeResetFreeGold > PlayerData.DTimeToUTime(DateTime.Now));
        // The row is fetched again rather than reusing goldRow, so the checks read the row the
        // list shows now.
        goldRow = Row(premium.shopList, 14);
        Assert.False(goldRow.transform.Find("BtnPayADS").gameObject.activeSelf);
        Assert.True(goldRow.transform.Find("LbReceived").gameObject.activeSelf);
        // Only the claimed item cools down, and the diamond row keeps its ad button.
        Assert.True(Row(premium.shopList, 13).transform.Find("BtnPayADS").gameObject.activeSelf);
        Assert.Equal((gold + 150).ToString(), UISupport.Instance.lbGold.text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void FreeDiamondsWithNoCooldownDayStayOnOffer()
    {
        // With DayResetFreeDiamond at 0 there is no cooldown, so after a claim the diamond row
        // must still offer its video and must not show LbReceived.
        RemoteConfig("{\"AdsDiamond\": 7, \"DayResetFreeDiamond\": 0}");
        StartAtHome();
        int diamond = PlayerData.Instance.Diamond;
        PremiumShop premium = PremiumShop.Instance;

        Tap(HomeController.Instance.btnFreeItem);
        Engine.Step(Fps / 2);
        Tap(ButtonAt(Row(premium.shopList, 13), "BtnPayADS"));
        Assert.True(Engine.RunUntil(() => PlayerData.Instance.Diamond == diamond + 7, 5 * Fps));
        Engine.Step(Fps);
        Assert.True(Row(premium.shopList, 13).transform.Find("BtnPayADS").gameObject.activeSelf);
        Assert.False(Row(premium.shopList, 13).transform.Find("LbReceived").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // ---------------------------------------------------------------- sale and special offer

    string GlobalSale(string earnType, int earn, string bonusType, int bonus)
    {
        // Builds one sale that began an hour ago and ends in five hours, at 50 percent off from
        // 9.99 to 4.99; only the earn and bonus types and amounts vary. GlobalSale("DIAMOND", 500,
        // "GOLD", 1000) sells 500 diamonds with a 1000 gold bonus.
        return "{\"StartTime\": \"" + Stamp(DateTime.Now.AddHours(-1)) + "\", \"EndTime\": \"" + Stamp(DateTime.Now.AddHours(5)) + "\", "
            + "\"PackName\": \"TEST SALE\", \"SalePercent\": 50, \"PriceOld\": 9.99, \"PriceIdOld\": \"sale.old\", "
            + "\"PriceNew\": 4.99, \"PriceIdNew\": \"sale.new\", \"EarnType\": \"" + earnType + "\", \"Earn\": " + earn + ", "
            + "\"BonusType\": \"" + bonusType + "\", \"Bonus\": " + bonus + ", \"Hours\": 6}";
    }

    [Fact]
    public void GlobalSaleShowsItsPackAndCountdownAndPaysEarnAndBonusOnlyWhenTheStorePays()
    {
        // SpecialOffers is empty, so the global sale is the only one offered and saleType must be
        // GLOBAL_SALE.
        RemoteConfig("{\"GlobalSales\": [" + GlobalSale("DIAMOND", 500, "GOLD", 1000) + "], \"SpecialOffers\": []}");
        StartAtHome();
        int gold = PlayerData.Instance.Gold;
        int diamond = PlayerData.Instance.Diamond;
        HomeController home = HomeController.Instance;
        Assert.True(home.btnSale.gameObject.activeSelf);
        Assert.Equal(SaleType.GLOBAL_SALE, GSetting.saleType);

        Tap(home.btnSale);
        Engine.Step(2 * Fps);
        SaleShop sale = SaleShop.Instance;
        Assert.True(sale.window.gameObject.activeSelf);
        Assert.Equal(LocalizationManager.instance.GetString("GLOBAL_SALES"), Label(sale.window, "Title"));
        Assert.Equal("50", Label(sale.window, "Board/Value"));
        Assert.Equal("500", Label(sale.window, "Board/Item/Earn"));
        Assert.Equal("1000", Label(sale.window, "Board/Item/Bonus/Currency/Lb"));
        Assert.Equal("$9.99", Label(sale.window, "Board/PriceOld"));
        Assert.Equal("$4.99", Label(sale.window, "Board/PriceNew"));
        // The sale ends five hours after the test began, and a few seconds have passed, so the
        // timer reads 04 : 59 : ss. Only the 04 : 5 prefix is checked, so the running seconds do
        // not matter.
        Assert.StartsWith("04 : 5", Label(sale.window, "Timer"));
        Assert.StartsWith("04 : 5", home.lbSaleTime.text);

        // Before the store pays, buying changes neither balance and the window stays open.
        Tap(ButtonAt(sale.window, "btnBuyNow"));
        Engine.Step(Fps);
        Assert.Equal(gold, PlayerData.Instance.Gold);
        Assert.Equal(diamond, PlayerData.Instance.Diamond);
        Assert.True(sale.window.gameObject.activeSelf);

        StandInStore.Pays = true;
        Tap(ButtonAt(sale.window, "btnBuyNow"));
        // A paid purchase adds the earn (500 diamonds) and the bonus (1000 gold) and closes the
        // window.
        Engine.Step(2 * Fps);
        Assert.Equal(gold + 1000, PlayerData.Instance.Gold);
        Assert.Equal(diamond + 500, PlayerData.Instance.Diamond);
        Assert.Equal((gold + 1000).ToString(), UISupport.Instance.lbGold.text);
        Assert.Equal((diamond + 500).ToString(), UISupport.Instance.lbDiamon.text);
        Assert.False(sale.window.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void BuyingA24HourLivesSaleEndsTheSale()
    {
        // This sale earns 24-hour lives with a 30-diamond bonus.
        RemoteConfig("{\"GlobalSales\": [" + GlobalSale("LIVE24H", 1, "DIAMOND", 30) + "], \"SpecialOffers\": []}");
        StartAtHome();
        int diamond = PlayerData.Instance.Diamond;
        Tap(HomeController.Instance.btnSale);
        Engine.Step(Fps / 2);

        StandInStore.Pays = true;
        Tap(ButtonAt(SaleShop.Instance.window, "btnBuyNow"));
        Engine.Step(2 * Fps);
        Assert.True(PlayerData.Instance.isInfiniteLive());
        Assert.Equal(diamond + 30, PlayerData.Instance.Diamond);
        Assert.Empty(Engine.Exceptions);
        // After the purchase the sale is cleared and Home hides its sale button.
        Assert.Null(GSetting.saleItem);
        Assert.False(HomeController.Instance.btnSale.gameObject.activeSelf);
    }

    [Fact]
    public void SpecialOfferRunsOnItsLoginDayForItsHours()
    {
        // HOURS is a token replaced below, so the same offer is tried with 24 hours and then with
        // 0.
        string offer = "{\"LoginDay\": 1, \"PackName\": \"FIRST DAY\", \"SalePercent\": 40, \"PriceOld\": 3.99, \"PriceIdOld\": \"offer.old\", "
            + "\"PriceNew\": 1.99, \"PriceIdNew\": \"offer.new\", \"EarnType\": \"GOLD\", \"Earn\": 300, \"BonusType\": \"BALL\", \"Bonus\": 6, \"Hours\": HOURS}";
        RemoteConfig("{\"GlobalSales\": [], \"SpecialOffers\": [" + offer.Replace("HOURS", "24") + "]}");
        StartAtHome();
        Assert.Equal(SaleType.SPECIAL_OFFER, GSetting.saleType);
        Assert.True(HomeController.Instance.btnSale.gameObject.activeSelf);
        // EndCheck is FirstLoginTimeInDay plus the offer's hours in seconds: 24 × 3600 = 86400.
        Assert.Equal(PlayerData.Instance.FirstLoginTimeInDay + 24 * 3600, GSetting.saleItem.EndCheck);

        Tap(HomeController.Instance.btnSale);
        Engine.Step(Fps / 2);
        SaleShop sale = SaleShop.Instance;
        Assert.Equal(LocalizationManager.instance.GetString("SPECIAL_OFFERS"), Label(sale.window, "Title"));
        // A BALL bonus shows the Special slot instead of the Currency slot.
        Assert.True(sale.window.Find("Board/Item/Bonus/Special").gameObject.activeSelf);
        Assert.False(sale.window.Find("Board/Item/Bonus/Currency").gameObject.activeSelf);

        StandInStore.Pays = true;
        int gold = PlayerData.Instance.Gold;
        Tap(ButtonAt(sale.window, "btnBuyNow"));
        Engine.Step(2 * Fps);
        Assert.Equal(gold + 300, PlayerData.Instance.Gold);
        // BonusType BALL with Bonus 6 unlocks ball 6 along with the 300 gold earned.
        Assert.Contains(6, PlayerData.Instance.UnlockedBall);
        Assert.Empty(Engine.Exceptions);

        // An offer whose hours are over is not shown.
        RemoteConfig("{\"GlobalSales\": [], \"SpecialOffers\": [" + offer.Replace("HOURS", "0") + "]}");
        Restart();
        Assert.Empty(Engine.Exceptions);
        Assert.Null(GSetting.saleItem);
        Assert.False(HomeController.Instance.btnSale.gameObject.activeSelf);
    }

    // ---------------------------------------------------------------- reward popups

    [Fact]
    public void ReceiveSpecialSelectEquipsTheNewBallAndRoadForTheNextStart()
    {
        StartAtHome();
        // 2000 gold covers ball 2 at 500 and road 2 at 800.
        PlayerData.Instance.SetIntValue("PlayerGold", 2000);
        OpenShop("BtnBall");
        ShopManager shop = ShopManager.Instance;
        Tap(shop.allBallItem.Single(b => b.itemInfor.Earn == 2).GetComponent<Button>());
        Tap(shop.btnBallUnlock);
        Engine.Step(Fps);
        // Unlocking a ball opens the ReceiveSpecial popup, which hides the header while it shows.
        ReceiveSpecial popup = ReceiveSpecial.instance;
        Assert.NotNull(popup);
        Assert.False(UISupport.Instance.header.gameObject.activeSelf);
        Assert.Equal(LocalizationManager.instance.GetString("SELECT"), Label(popup.window, "BtnSelect/Lb"));
        Tap(ButtonAt(popup.window, "BtnSelect"));
        Engine.Step(Fps);
        Assert.Equal(2, PlayerData.Instance.CurrBall);
        Assert.True(shop.objBallSelected.activeSelf);
        Assert.True(UISupport.Instance.header.gameObject.activeSelf);
        // Assert.False uses UnityEngine.Object's bool conversion, which is false once the object
        // is destroyed, so the popup must be gone after Select.
        Assert.False(popup);

        Tap(ButtonAt(shop, "TabBar/BtnRoad"));
        Engine.Step(Fps / 2);
        Tap(shop.allRoadItem.Single(r => r.itemInfor.Earn == 2).GetComponent<Button>());
        Tap(shop.btnRoadUnlock);
        Engine.Step(Fps);
        // The road reward hides the 3D ball stage.
        Assert.False(View3DBall.Instance.transform.Find("Stage").gameObject.activeSelf);
        // The popup is found under PopupUI, and Single requires exactly one there, so the ball
        // popup must not linger.
        popup = UISupport.Instance.transform.Find("PopupUI").GetComponentsInChildren<ReceiveSpecial>().Single();
        Tap(ButtonAt(popup.window, "BtnSelect"));
        Engine.Step(Fps);
        Assert.Equal(2, PlayerData.Instance.CurrRoad);
        Assert.Empty(Engine.Exceptions);

        Restart();
        Assert.Equal(2, PlayerData.Instance.CurrBall);
        Assert.Equal(2, PlayerData.Instance.CurrRoad);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ReceiveCurrencyClaimFliesTheRewardIntoTheHeaderBars()
    {
        StartAtHome();
        // The test depends on a fresh save having a daily reward to claim on its first Home.
        Assert.True(DailyReward.Instance.window.gameObject.activeSelf, "no daily reward to claim");
        int diamond = PlayerData.Instance.Diamond;

        Tap(DailyReward.Instance.btnDoubleReward);
        // Doubling the reward opens ReceiveCurrency once the video is done.
        Assert.True(Engine.RunUntil(() => ReceiveCurrency.instance != null, 5 * Fps));
        ReceiveCurrency popup = ReceiveCurrency.instance;
        // The reward is the rise in diamonds, because the balance is already credited while the
        // popup shows.
        int reward = PlayerData.Instance.Diamond - diamond;
        Assert.True(reward > 0);
        Assert.Equal(reward.ToString(), Label(popup.window, "Earn1/Value"));
        // The popup's Diamond label shows the old balance and the header has not caught up; the
        // claim brings both to the new value.
        Assert.Equal(diamond.ToString(), Label(popup.window, "Diamond/Value"));
        Assert.NotEqual(PlayerData.Instance.Diamond.ToString(), UISupport.Instance.lbDiamon.text);

        Tap(ButtonAt(popup.window, "BtnClaim"));
        // 2 × Fps frames let the reward finish flying into the header before the labels are
        // compared.
        Engine.Step(2 * Fps);
        Assert.Equal(PlayerData.Instance.Diamond.ToString(), UISupport.Instance.lbDiamon.text);
        Assert.Equal(PlayerData.Instance.Gold.ToString(), UISupport.Instance.lbGold.text);
        Assert.False(popup);
        // Claiming also closes the daily reward window.
        Assert.False(DailyReward.Instance.window.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }
}
