/*
 * Popup shop that lists configured ShopItem entries, filtered either by currency or by free
 * ad-rewarded availability, spawns a pooled ShopObject row for each, and fades itself in and out.
 * Init picks a layout and a currency label, then calls one of the Load* filters. Each filter
 * rebuilds listItem and hands off to LoadContent, which recycles the old rows and positions the
 * new ones from the top down. listItem and allShopItem are shared state, and CompletePurchase
 * indexes listItem, so purchase ids follow the current filtered order. Init relies on popupBg and
 * title being found in Start, so it must run after Start.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Firebase.Analytics;

public class PremiumShop : SettingUI
{
    /// <summary>
    /// Set by the first PremiumShop to wake; later instances leave it pointing at the first one.
    /// </summary>
    public static PremiumShop Instance;
    private Text title;
    public Button btnCloseSub;
    private Image popupBg;

    public RectTransform shopList;
    public RectTransform viewPort;
    private List<ShopItem> listItem;
    public ShopObject shopPrefab;
    public List<ShopObject> allShopItem;
    /// <summary>
    /// Together with the gap below, each row takes 195 + 20 = 215 units of content height.
    /// </summary>
    const float shopItemHeight = 195f;
    const float shopItemDistance = 20f;

    /// <summary>
    /// The currency whose balance lbCurrency shows; UpdateCurrency reads it to refresh the label.
    /// </summary>
    private Currency currCurrency = Currency.DIAMOND;
    public Image sprCurrency;
    public Text lbCurrency;
    [HideInInspector] public int processId = -1;
    public bool isFreeShop = false;

    /// <summary>
    /// Remembers whether Init hid the snow effect, so closing re-enables it only when it was
    /// showing before.
    /// </summary>
    private bool isNeedActiveEffectWhenClose = false;

    public Sprite bg_popup_diamon;
    public Sprite bg_shop_other;

    private void Awake()
    {
        if (PremiumShop.Instance == null)
        {
            PremiumShop.Instance = this;
        }

        SettingWindow();
        // Removes the window's own Image and the close button's Image from the shared fade list,
        // so the generic fade does not drive them; this class animates the window background alpha
        // itself in its coroutines.
        int i = aniFade.listImage.IndexOf(window.gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(i);

        i = aniFade.listImage.IndexOf(window.Find("0.BtnClose").gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(i);
    }

    private void Start()
    {
        // These lookups happen in Start rather than Awake, so an Init call made before Start would
        // find popupBg and title still unset.
        popupBg = window.Find("Background").gameObject.GetComponent<Image>();
        title = popupBg.transform.Find("Title").gameObject.GetComponent<Text>();

        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);
    }

    public void Init(ShopType shopType = ShopType.NONE, Currency currency = Currency.NONE)
    {
        window.gameObject.SetActive(true);

        // The snow effect stays hidden while the shop is open, and its earlier state is saved for
        // BtnCloseSub_Click.
        if(FlatEffect.Instance.snowDrop.gameObject.activeSelf == true)
        {
            isNeedActiveEffectWhenClose = true;
            FlatEffect.Instance.snowDrop.gameObject.SetActive(false);
        }
        else
        {
            isNeedActiveEffectWhenClose = false;
        }

        switch (currency)
        {
            // GOLD, DIAMOND and LIVE share the same background size and an 1100-tall viewport;
            // only the icon, the balance and the filter differ.
            case Currency.GOLD:
                popupBg.sprite = bg_shop_other;
                popupBg.transform.SetLocalPosition(new Vector3(0f, 30f, 0f));
                popupBg.rectTransform.sizeDelta = new Vector2(936f, 1324f);
                viewPort.transform.SetLocalPosition(new Vector3(0f, -95f, 0f));
                viewPort.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1100f);

                sprCurrency.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                lbCurrency.text = PlayerData.Instance.Gold.ToString();
                currCurrency = Currency.GOLD;
                this.isFreeShop = false;
                this.LoadShopByCurrency(currency);
                break;
            case Currency.DIAMOND:
                popupBg.sprite = bg_shop_other;
                popupBg.transform.SetLocalPosition(new Vector3(0f, 30f, 0f));
                popupBg.rectTransform.sizeDelta = new Vector2(936f, 1324f);
                viewPort.transform.SetLocalPosition(new Vector3(0f, -95f, 0f));
                viewPort.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1100f);

                sprCurrency.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                lbCurrency.text = PlayerData.Instance.Diamond.ToString();
                currCurrency = Currency.DIAMOND;
                this.isFreeShop = false;
                this.LoadShopByCurrency(currency);
                break;
            case Currency.LIVE:
                popupBg.sprite = bg_shop_other;
                popupBg.transform.SetLocalPosition(new Vector3(0f, 30f, 0f));
                popupBg.rectTransform.sizeDelta = new Vector2(936f, 1324f);
                viewPort.transform.SetLocalPosition(new Vector3(0f, -95f, 0f));
                viewPort.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 1100f);

                sprCurrency.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                lbCurrency.text = PlayerData.Instance.Live.ToString();
                currCurrency = Currency.LIVE;
                this.isFreeShop = false;
                this.LoadShopByCurrency(currency);
                break;
            // The free shop shows the diamond balance. When shopType is also NONE, nothing is
            // loaded and the rows from the previous opening stay as they were.
            case Currency.NONE:
                if(shopType != ShopType.NONE)
                {
                    sprCurrency.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                    lbCurrency.text = PlayerData.Instance.Diamond.ToString();
                    currCurrency = Currency.DIAMOND;
                    this.isFreeShop = true;
                    this.LoadFreeShop();
                }
                break;
            // Other currencies go straight to the filter without changing the layout, the icon or
            // currCurrency.
            default:
                this.isFreeShop = false;
                this.LoadShopByCurrency(currency);
                break;
        }

        // The fade starts before ShowUI and cancels any fade-out still running, because FadeIn
        // stops all coroutines on this component.
        this.FadeIn();
        SoundManager.instance.Play(SoundKey.POPUP_OPEN);
        base.ShowUI();
    }

    public void UpdateCurrency()
    {
        // Currencies other than GOLD, DIAMOND and LIVE leave the label unchanged.
        switch (currCurrency)
        {
            case Currency.GOLD:
                {
                    lbCurrency.text = PlayerData.Instance.Gold.ToString();
                    break;
                }
            case Currency.DIAMOND:
                {
                    lbCurrency.text = PlayerData.Instance.Diamond.ToString();
                    break;
                }
            case Currency.LIVE:
                {
                    lbCurrency.text = PlayerData.Instance.Live.ToString();
                    break;
                }
        }
    }

    private void FadeIn()
    {
        // StopAllCoroutines ends every coroutine on this component, so a fade-in and a fade-out
        // never run at the same time.
        base.StopAllCoroutines();
        base.StartCoroutine(_FadeInAnimation(this.moveTime));
    }

    private void FadeOut()
    {
        base.StopAllCoroutines();
        base.StartCoroutine(_FadeOutAnimation(this.moveTime));
    }

    public void BtnCloseSub_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);

        // Restores the snow effect only if Init was the one that hid it.
        if (isNeedActiveEffectWhenClose)
        {
            FlatEffect.Instance.snowDrop.gameObject.SetActive(true);
        }

        // Rows go back to the pool before closing, so the next LoadContent starts from an empty
        // allShopItem.
        for(int i = 0; i < allShopItem.Count; ++i)
        {
            allShopItem[i].Recycle();
        }
        allShopItem.Clear();

        FadeOut();
        // When a ContinuePlay window exists, it is shown again over the same moveTime as the
        // fade-out.
        if (ContinuePlay.instance != null)
        {
            ContinuePlay.instance.ShowWindow(moveTime);
            ContinuePlay.instance.isShowNotice = false;
        }
        base.Close();
    }

    private IEnumerator _FadeInAnimation(float timer)
    {
        Color bgColor = Color.black;
        Color popupColor = Color.white;

        Image bg = window.gameObject.GetComponent<Image>();

        bgColor.a = 0f;
        bg.color = bgColor;
        popupColor.a = 0f;
        popupBg.color = popupColor;

        // t advances by deltaTime/timer, so the loop spans about timer seconds; with timer 0.5 at
        // 60 fps that is roughly 30 frames. The backdrop ends at 0.9 alpha black and the popup at
        // full opacity.
        if (timer > 0f)
        {
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / timer;

                bgColor.a = Mathf.Lerp(0f, 0.9f, t);
                bg.color = bgColor;
                popupColor.a = Mathf.Lerp(0f, 1f, t);
                popupBg.color = popupColor;
                yield return null;
            }

        }
        // The final values are set after the loop, so the end state is exact even when timer is
        // zero or negative and the loop is skipped.
        bgColor.a = 0.9f;
        bg.color = bgColor;
        popupColor.a = 1f;
        popupBg.color = popupColor;
    }

    private IEnumerator _FadeOutAnimation(float timer)
    {
        Color bgColor = Color.black;
        Color popupColor = Color.white;

        Image bg = window.gameObject.GetComponent<Image>();

        // Mirrors the fade-in: it starts fully shown and ends with both images fully transparent.
        bgColor.a = 0.9f;
        bg.color = bgColor;
        popupColor.a = 1f;
        popupBg.color = popupColor;

        if (timer > 0f)
        {
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / timer;

                bgColor.a = Mathf.Lerp(0.9f, 0f, t);
                bg.color = bgColor;
                popupColor.a = Mathf.Lerp(1f, 0f, t);
                popupBg.color = popupColor;
                yield return null;
            }

        }
        bgColor.a = 0f;
        bg.color = bgColor;
        popupColor.a = 0f;
        popupBg.color = popupColor;
    }

    public void LoadShopByCurrency(Currency currency)
    {
        this.isFreeShop = false;
        // The title is the enum name plus "S", so GOLD becomes "GOLDS".
        title.text = currency.ToString() + "S";
        this.listItem = new List<ShopItem>();
        for (int i = 0; i < GSetting.ListShopItem.Count; i++)
        {
            // && binds tighter than ||, so for LIVE this keeps TREASURE items earning LIVE,
            // LIVE24H or VIP; every other currency keeps TREASURE items whose EarnType equals it
            // exactly.
            if (currency == Currency.LIVE)
            {
                if (GSetting.ListShopItem[i].ShopType == ShopType.TREASURE && GSetting.ListShopItem[i].EarnType == Currency.LIVE
                    || GSetting.ListShopItem[i].ShopType == ShopType.TREASURE && GSetting.ListShopItem[i].EarnType == Currency.LIVE24H
                    || GSetting.ListShopItem[i].ShopType == ShopType.TREASURE && GSetting.ListShopItem[i].EarnType == Currency.VIP)
                {
                    this.listItem.Add(GSetting.ListShopItem[i]);
                }
            }
            else if (GSetting.ListShopItem[i].ShopType == ShopType.TREASURE && GSetting.ListShopItem[i].EarnType == currency)
            {
                this.listItem.Add(GSetting.ListShopItem[i]);
            }
        }

        this.LoadContent();
    }

    public void LoadFreeShop()
    {
        this.isFreeShop = true;
        title.text = LocalizationManager.instance.GetString("FREE_ITEMS");
        this.listItem = new List<ShopItem>();
        for (int i = 0; i < GSetting.ListShopItem.Count; i++)
        {
            // Only ADS-priced items qualify. BALL and ROAD rewards are skipped when Earn, cast to
            // int as an id, is already in the player's unlocked list, while every other ADS item
            // is listed.
            if (GSetting.ListShopItem[i].PriceType == Currency.ADS)
            {
                if(GSetting.ListShopItem[i].EarnType == Currency.BALL)
                {
                    if(PlayerData.Instance.UnlockedBall.Contains((int)GSetting.ListShopItem[i].Earn) == false)
                    {
                        this.listItem.Add(GSetting.ListShopItem[i]);
                    }
                }
                else if(GSetting.ListShopItem[i].EarnType == Currency.ROAD)
                {
                    if(PlayerData.Instance.UnlockedRoad.Contains((int)GSetting.ListShopItem[i].Earn) == false)
                    {
                        this.listItem.Add(GSetting.ListShopItem[i]);
                    }
                }
                else
                {
                    this.listItem.Add(GSetting.ListShopItem[i]);
                }
            }
        }

        this.LoadContent();
    }

    public void LoadShopByType(ShopType shopType)
    {
        // Only FREE changes the title; other types keep whatever title was set last, and
        // isFreeShop is left as it is.
        if(shopType == ShopType.FREE)
        {
            title.text = LocalizationManager.instance.GetString("FREE_ITEMS");
        }
        this.listItem = new List<ShopItem>();
        for (int i = 0; i < GSetting.ListShopItem.Count; i++)
        {
            if (GSetting.ListShopItem[i].ShopType == shopType)
            {
                this.listItem.Add(GSetting.ListShopItem[i]);
            }
        }

        this.LoadContent();
    }

    public void LoadContent()
    {
        Debug.Log("Shop Count: " + GSetting.ListShopItem.Count);
        if (this.listItem != null)
        {
            // With 5 items the height is 5 * 215 = 1075; against a viewport sizeDelta.y of 1100
            // the list fits and is centred at zero. With 8 items the height is 1720, and the list
            // moves by 550 - 860 = -310 so its top edge meets the viewport's top edge.
            float contentHeight = (shopItemHeight + shopItemDistance) * this.listItem.Count;
            this.shopList.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
            if (contentHeight <= viewPort.sizeDelta.y)
            {
                shopList.SetLocalPosition(Vector3.zero);
            }
            else
            {
                shopList.SetLocalPosition(new Vector3(0f, viewPort.sizeDelta.y / 2f - contentHeight / 2f, 0f));
            }

            // y is the centre of the first row; at a height of 1075 it is 537.5 - 97.5 = 440, and
            // each following row sits 215 lower.
            float y = contentHeight / 2f - shopItemHeight / 2f;

            // Old rows are recycled here too, so calling a Load* method twice does not stack rows.
            for (int i = 0; i < allShopItem.Count; ++i)
            {
                allShopItem[i].Recycle();
            }
            allShopItem.Clear();

            for (int i = 0; i < this.listItem.Count; i++)
            {
                ShopObject item = shopPrefab.Spawn();
                item.transform.SetParent(this.shopList.transform);
                item.transform.SetScale(Vector3.one);
                item.transform.SetLocalPosition(new Vector3(0f, y - i * (shopItemHeight + shopItemDistance), 0f));

                item.itemInfor = this.listItem[i];
                // itemInfor must be assigned before Init, which receives the free-shop flag.
                item.Init(isFreeShop);

                this.allShopItem.Add(item);
            }
        }
    }

    public void CompletePurchase(int id)
    {
        // id indexes the filtered listItem, not GSetting.ListShopItem, so it is valid only against
        // the list built by the latest Load* call. Only DIAMOND rewards change player data here;
        // other earn types do nothing.
        ShopItem item = this.listItem[id];
        Debug.Log(id + " - " + item.EarnType);

        switch (item.EarnType)
        {
            case Currency.DIAMOND:
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + (int)item.Earn);
                break;
        }
    }
}
