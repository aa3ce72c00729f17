/*
 * Drives one row of the shop UI for the ShopItem assigned to itemInfor. Init finds the row's child
 * objects by name, wires the three pay buttons, and shows only the button that matches the item's
 * price currency. It then sets the icon and texts from the reward currency and hides the buttons
 * of rewards already claimed. For gold, diamond and live treasure items, the row's position among
 * treasure items of the same currency picks a bigger icon tier, which is kept in flatEffectCount.
 * Each click handler calls CheckFlatEffect to leave the reward animation's source, target and tier
 * on UISupport before handing the purchase to PlayerData, InAppPurchaser or AdsManager.
 */
using UnityEngine;

using UnityEngine.UI;


using System;



public class ShopObject : MonoBehaviour {

    /// <summary>
    /// Must be assigned before Init runs, because Init and every click handler read it.
    /// </summary>
    public ShopItem itemInfor;

    private Image icon;

    private Text earn;

    private Text earnType;

    private Button btnPayUSD;

    private Button btnPayADS;

    private Button btnPay;

    private Text payADSValue;

    private Text lbReceived;

    public bool IsFreeShop = false;



    /// <summary>
    /// Guards listener wiring so that calling Init again does not add a second listener to each
    /// button, which would run each handler twice per click.
    /// </summary>
    private bool isLoaded = false;



    /// <summary>
    /// Icon tier from 1 upward, set by Init for gold, diamond and live rewards and copied to
    /// UISupport by CheckFlatEffect. It stays at 1 for other rewards.
    /// </summary>
    private int flatEffectCount = 1;



    /// <summary>
    /// Each transform.Find must hit a child with that exact name; a missing child makes the chained
    /// .gameObject throw. Init can be called again to refresh the row, because every visibility
    /// flag is set anew on each call.
    /// </summary>
    public void Init(bool isFreeShop) {
        IsFreeShop = isFreeShop;



        icon = transform.Find("Icon").gameObject.GetComponent<Image>();

        earn = transform.Find("Value").gameObject.GetComponent<Text>();

        earnType = transform.Find("Type").gameObject.GetComponent<Text>();



        btnPay = transform.Find("BtnPay").gameObject.GetComponent<Button>();

        btnPayUSD = transform.Find("BtnPayUSD").gameObject.GetComponent<Button>();

        btnPayADS = transform.Find("BtnPayADS").gameObject.GetComponent<Button>();

        payADSValue = btnPayADS.transform.Find("Value").Find("Lb").gameObject.GetComponent<Text>();



        lbReceived = transform.Find("LbReceived").gameObject.GetComponent<Text>();

        // Starts hidden so that only the claimed-reward checks below can show it.
        lbReceived.gameObject.SetActive(false);



        if (!isLoaded) {

            isLoaded = true;

            btnPay.onClick.AddListener(BtnPay_Click);

            btnPayUSD.onClick.AddListener(BtnPayUSD_Click);

            btnPayADS.onClick.AddListener(BtnPayADS_Click);

        }



        if (itemInfor.PriceType == Currency.ADS) {

            btnPay.gameObject.SetActive(false);

            btnPayUSD.gameObject.SetActive(false);

            btnPayADS.gameObject.SetActive(true);



            // The count badge appears only when more than one ad is needed. A price of 1 or less
            // hides the badge's parent object.
            if (itemInfor.Price > 1) {

                payADSValue.transform.parent.gameObject.SetActive(true);

                payADSValue.text = itemInfor.Price.ToString();

            }

            else {

                payADSValue.transform.parent.gameObject.SetActive(false);

            }



            if (itemInfor.EarnType == Currency.GOLD) {

                // Both sides are converted to the same time units by DTimeToUTime. While now is
                // before the stored reset time, the free gold counts as taken, so the ad button is
                // replaced by the received label.
                if (PlayerData.DTimeToUTime(DateTime.Now) < PlayerData.Instance.TimeResetFreeGold) {

                    btnPayADS.gameObject.SetActive(false);

                    lbReceived.gameObject.SetActive(true);

                }

            }

            else if (itemInfor.EarnType == Currency.DIAMOND) {

                if (PlayerData.DTimeToUTime(DateTime.Now) < PlayerData.Instance.TimeResetFreeDiamon) {

                    btnPayADS.gameObject.SetActive(false);

                    lbReceived.gameObject.SetActive(true);

                }

            }

        }

        else if (itemInfor.PriceType == Currency.USD) {

            btnPay.gameObject.SetActive(false);

            btnPayUSD.gameObject.SetActive(true);

            btnPayADS.gameObject.SetActive(false);



            // The store product id is a fixed prefix plus the item Id. When the store knows the
            // product, its localized price string is shown; otherwise the label falls back to "$"
            // plus Price, for example "$5".
            UnityEngine.Purchasing.Product product = InAppPurchaser.instance.GetProduct("com.evvezo.pamadr.pk" + itemInfor.Id);



            if (product != null) {

                btnPayUSD.transform.Find("Value").gameObject.GetComponent<Text>().text = product.metadata.localizedPriceString;

            }

            else {

                btnPayUSD.transform.Find("Value").gameObject.GetComponent<Text>().text = "$" + itemInfor.Price.ToString();

            }

        }



        else if (itemInfor.PriceType == Currency.DIAMOND || itemInfor.PriceType == Currency.LIVE || itemInfor.PriceType == Currency.GOLD) {

            // In-game currencies use the generic pay button, whose small icon is swapped to match
            // the currency being spent.
            btnPay.gameObject.SetActive(true);

            btnPayUSD.gameObject.SetActive(false);

            btnPayADS.gameObject.SetActive(false);



            if (itemInfor.PriceType == Currency.GOLD) {

                btnPay.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");

            }

            else if (itemInfor.PriceType == Currency.DIAMOND) {

                btnPay.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");

            }

            else if (itemInfor.PriceType == Currency.LIVE) {

                btnPay.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");

            }



            btnPay.transform.Find("Value").gameObject.GetComponent<Text>().text = itemInfor.Price.ToString();

        }



        // Non-currency rewards get a 120 by 120 icon, and the others get 100 by 100. For gold,
        // diamond and live, the tier blocks below override that size again.
        if (itemInfor.EarnType == Currency.LIVE24H || itemInfor.EarnType == Currency.VIP || itemInfor.EarnType == Currency.BALL || itemInfor.EarnType == Currency.ROAD || itemInfor.EarnType == Currency.SONG) {

            icon.transform.SetLocalPosition(new Vector3(-350f, 0f));



            icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 120);

            icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 120);

        }

        else {

            icon.transform.SetLocalPosition(new Vector3(-350f, 0f));



            icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);

            icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);

        }



        // Tier equals this item's rank among gold treasure items in list order. For the list
        // [diamond treasure, gold treasure A, gold treasure B], item B has index 2. The loop
        // counts A and B, which gives 2, so the icon is icon_gold_x2 at 135 by 100.
        if (itemInfor.EarnType == Currency.GOLD) {

            int index = 1;

            int count = 0;

            for (int i = 0; i < GSetting.ListShopItem.Count; i++) {

                if (GSetting.ListShopItem[i].Id == itemInfor.Id) {

                    index = i;

                    break;

                }

            }



            // The bound is inclusive, so the item counts itself when it is a gold treasure. Any
            // count of 3 or more uses the x3 icon.
            for (int i = 0; i <= index; i++) {

                if (GSetting.ListShopItem[i].EarnType == Currency.GOLD && GSetting.ListShopItem[i].ShopType == ShopType.TREASURE) {

                    count++;

                }

            }



            if (count == 1) {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");

            }

            else if (count == 2) {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 135);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold_x2");

            }

            else {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 175);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 90);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold_x3");

            }

            flatEffectCount = count;

            earn.text = itemInfor.Earn.ToString();

            earnType.text = LocalizationManager.instance.GetString("Golds");

        }

        else if (itemInfor.EarnType == Currency.DIAMOND) {

            int index = 1;

            int count = 0;

            for (int i = 0; i < GSetting.ListShopItem.Count; i++) {

                if (GSetting.ListShopItem[i].Id == itemInfor.Id) {

                    index = i;

                    break;

                }

            }



            for (int i = 0; i <= index; i++) {

                if (GSetting.ListShopItem[i].EarnType == Currency.DIAMOND && GSetting.ListShopItem[i].ShopType == ShopType.TREASURE) {

                    count++;

                }

            }



            // Diamonds have a fourth tier. A count of 4 or more gets icon_diamond_x4 at 175 by
            // 120.
            if (count == 1) {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");

            }

            else if (count == 2) {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 135);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond_x2");

            }

            else if (count == 3) {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 175);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 90);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond_x3");

            }

            else {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 175);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 120);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond_x4");

            }



            flatEffectCount = count;

            earn.text = itemInfor.Earn.ToString();

            earnType.text = LocalizationManager.instance.GetString("Diamonds");

        }

        else if (itemInfor.EarnType == Currency.LIVE) {

            int index = 1;

            int count = 0;

            for (int i = 0; i < GSetting.ListShopItem.Count; i++) {

                if (GSetting.ListShopItem[i].Id == itemInfor.Id) {

                    index = i;

                    break;

                }

            }



            for (int i = 0; i <= index; i++) {

                if (GSetting.ListShopItem[i].EarnType == Currency.LIVE && GSetting.ListShopItem[i].ShopType == ShopType.TREASURE) {

                    count++;

                }

            }



            if (count == 1) {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");

            }

            else if (count == 2) {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 135);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live_x2");

            }

            else {

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 175);

                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 90);

                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live_x3");

            }

            flatEffectCount = count;

            earn.text = itemInfor.Earn.ToString();

            earnType.text = LocalizationManager.instance.GetString("Lives");

        }

        else if (itemInfor.EarnType == Currency.LIVE24H) {

            icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_infinity");

            earn.text = "Infinite Lives";

            earnType.text = LocalizationManager.instance.GetString("InfiniteDes");



            // While now is before the Infinite24hLive end time, the bundle is still active, so the
            // USD button is hidden and the received label shows instead.
            if (PlayerData.DTimeToUTime(DateTime.Now) < PlayerData.Instance.Infinite24hLive) {

                btnPayUSD.gameObject.SetActive(false);

                lbReceived.gameObject.SetActive(true);

            }

        }

        else if (itemInfor.EarnType == Currency.VIP) {

            icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_vip");

            earn.text = "VIP";

            earnType.text = LocalizationManager.instance.GetString("VipDes");



            // VIP is bought once, so an owner sees the received label instead of the price.
            if (PlayerData.Instance.IsVIP == true) {

                btnPayUSD.gameObject.SetActive(false);

                lbReceived.gameObject.SetActive(true);

            }

        }

        else if (itemInfor.EarnType == Currency.BALL) {

            icon.sprite = UISupport.Instance.uiAtlas.GetSprite("achi_7");

            earn.text = itemInfor.Name;

            earnType.text = LocalizationManager.instance.GetString("Ball");

        }

        else if (itemInfor.EarnType == Currency.ROAD) {

            icon.sprite = UISupport.Instance.uiAtlas.GetSprite("achi_8");

            earn.text = itemInfor.Name;

            earnType.text = LocalizationManager.instance.GetString("Road");

        }



		if (itemInfor.PriceType == Currency.ADS && itemInfor.EarnType == Currency.GOLD) {

            if (PlayerData.DTimeToUTime(DateTime.Now) < PlayerData.Instance.TimeResetFreeGold) {

                btnPayADS.gameObject.SetActive(false);

                lbReceived.gameObject.SetActive(true);

            }

        }

        else if (itemInfor.PriceType == Currency.ADS && itemInfor.EarnType == Currency.DIAMOND) {

            if (PlayerData.DTimeToUTime(DateTime.Now) < PlayerData.Instance.TimeResetFreeDiamon) {

                btnPayADS.gameObject.SetActive(false);

                lbReceived.gameObject.SetActive(true);

            }

        }

    }



    /// <summary>
    /// Spends in-game currency. An equal balance is enough: with Gold 100 and Price 100 the
    /// purchase goes through and leaves 0. A short balance opens PremiumShop on that currency
    /// instead of charging. Other price types fall through the switch and do nothing.
    /// </summary>
    private void BtnPay_Click() {

        SoundManager.instance.Play(SoundKey.BUY);



        AnalyticHelper.Button_Click("shop_pay");



        switch (itemInfor.PriceType) {

            case Currency.GOLD:

            if (PlayerData.Instance.Gold < itemInfor.Price) {

                PremiumShop.Instance.Init(ShopType.NONE, Currency.GOLD);

            }

            else {

                // The new balance is written through SetIntValue under the currency's key.
                // CheckFlatEffect runs before OnPayFinish, so the animation positions are already
                // on UISupport when the purchase finish is reported.
                PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold - (int)itemInfor.Price);

                CheckFlatEffect();

                UISupport.Instance.OnPayFinish(itemInfor);

            }

            break;

            case Currency.DIAMOND:

            if (PlayerData.Instance.Diamond < itemInfor.Price) {

                PremiumShop.Instance.Init(ShopType.NONE, Currency.DIAMOND);

            }

            else {

                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond - (int)itemInfor.Price);

                CheckFlatEffect();

                UISupport.Instance.OnPayFinish(itemInfor);

            }

            break;

            case Currency.LIVE:

            if (PlayerData.Instance.Live < itemInfor.Price) {

                PremiumShop.Instance.Init(ShopType.NONE, Currency.LIVE);

            }

            else {

                PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live - (int)itemInfor.Price);

                CheckFlatEffect();

                UISupport.Instance.OnPayFinish(itemInfor);

            }

            break;

        }

    }



    /// <summary>
    /// The animation setup is stored before BuyItem is called, so it is in place before the store
    /// reports a result.
    /// </summary>
    private void BtnPayUSD_Click() {

        SoundManager.instance.Play(SoundKey.BUY);



        AnalyticHelper.Button_Click("shop_pay_usd");



        CheckFlatEffect();



        InAppPurchaser.instance.BuyItem(itemInfor);

    }



    private void BtnPayADS_Click() {

        SoundManager.instance.Play(SoundKey.BUY);



        AnalyticHelper.Button_Click("shop_pay_ads");

        CheckFlatEffect();

        // Passes the item so the ad reward path knows what to grant. The null and true arguments
        // are passed as they stand.
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.BUY_ITEM, null, true, itemInfor);

    }



    /// <summary>
    /// Acts only for live, gold and diamond rewards and leaves UISupport untouched for the others.
    /// The source is this row's icon, converted from world space to screen space through uiCamera
    /// and then by FlatEffect.WorldToAnimationPos. The target is the Icon child of the matching
    /// currency bar, converted the same way, and the tier count goes with them.
    /// </summary>
    private void CheckFlatEffect(){

        if (itemInfor.EarnType != Currency.LIVE && itemInfor.EarnType != Currency.GOLD && itemInfor.EarnType != Currency.DIAMOND) return;



        UISupport.Instance.sourcePos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(icon.transform.position));

        switch (itemInfor.EarnType)

        {

            case Currency.LIVE:

            UISupport.Instance.targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.liveBar.Find("Icon").position));

            break;

            case Currency.GOLD:

            UISupport.Instance.targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.goldBar.Find("Icon").position));

            break;

            case Currency.DIAMOND:

            UISupport.Instance.targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.diamondBar.Find("Icon").position));

            break;

        }

        UISupport.Instance.flatEffectCount = flatEffectCount;

    }
}
