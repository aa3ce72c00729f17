/*
 * Popup for the single current sale offer in GSetting.saleItem: it lays out the reward, an
 * optional bonus, the old and new store prices and a countdown, and closes itself when the sale
 * time runs out. Awake caches the child widgets by path once, and Init fills them from saleItem
 * each time the popup opens. Update ticks the countdown once per second. BtnBuyNow_Click records
 * where a reward fly effect should start and end, then starts the purchase of the discounted
 * product.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using DG.Tweening;

public class SaleShop : SettingUI
{
    public static SaleShop Instance;

    private Text title, lbTimer, salePercent, earn, priceOld, priceNew;
    private Image earnType;
    private Button btnBuyNow, btnCloseSub;
    private Transform tranBonus;
    private GameObject specialBonus, currencyBonus;

    /// <summary>
    /// Seconds accumulated since the countdown label was last refreshed.
    /// </summary>
    private float timer;

    private void Awake()
    {
        if (SaleShop.Instance == null)
        {
            SaleShop.Instance = this;
        }
        SettingWindow();

        title = window.Find("Title").gameObject.GetComponent<Text>();
        lbTimer = window.Find("Timer").gameObject.GetComponent<Text>();
        salePercent = window.Find("Board").Find("Value").gameObject.GetComponent<Text>();
        earnType = window.Find("Board").Find("Item").Find("EarnType").gameObject.GetComponent<Image>();
        earn = window.Find("Board").Find("Item").Find("Earn").gameObject.GetComponent<Text>();
        priceOld = window.Find("Board").Find("PriceOld").gameObject.GetComponent<Text>();
        priceNew = window.Find("Board").Find("PriceNew").gameObject.GetComponent<Text>();
        btnBuyNow = window.Find("btnBuyNow").gameObject.GetComponent<Button>();

        tranBonus = window.Find("Board").Find("Item").Find("Bonus");
        specialBonus = tranBonus.Find("Special").gameObject;
        currencyBonus = tranBonus.Find("Currency").gameObject;

        btnBuyNow.onClick.AddListener(BtnBuyNow_Click);

        btnCloseSub = window.Find("0.BtnClose").gameObject.GetComponent<Button>();
        // Closing hides the Item board before Close, and Init turns it back on.
        btnCloseSub.onClick.AddListener(() =>
        {
            SoundManager.instance.Play(SoundKey.CLICK);
            window.Find("Board").Find("Item").gameObject.SetActive(false);
            base.Close();
        });

        // The window's own Image leaves the shared fade list, so the generic fade does not touch
        // it.
        int i = aniFade.listImage.IndexOf(window.gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(i);
    }

    public void Init()
    {
        // The title depends only on GSetting.saleType: one text for GLOBAL_SALE, the other for
        // anything else.
        if (GSetting.saleType == SaleType.GLOBAL_SALE)
        {
            title.text = LocalizationManager.instance.GetString("GLOBAL_SALES");
        }
        else
        {
            title.text = LocalizationManager.instance.GetString("SPECIAL_OFFERS");
        }

        window.Find("Board").Find("Item").gameObject.SetActive(true);
        // With a bonus, the earn icon (scale 0.9) and the amount are stacked on the left at x
        // -135, at y 30 and -70, leaving room for the bonus. Without one, they sit side by side at
        // x -115 and 115.
        if (GSetting.saleItem.BonusType != Currency.NONE)
        {
            tranBonus.gameObject.SetActive(true);
            earnType.transform.SetScale(0.9f);
            earn.transform.SetScale(1f);
            earnType.transform.SetLocalPosition(new Vector3(-135f, 30f, 0f));
            earn.transform.SetLocalPosition(new Vector3(-135f, -70f, 0f));
            // GOLD, DIAMOND and LIVE bonuses show an amount and an icon. Any other bonus type uses
            // the special badge with only an icon, and types outside SONG, BALL and ROAD keep
            // whatever sprite it already had.
            if (GSetting.saleItem.BonusType == Currency.GOLD || GSetting.saleItem.BonusType == Currency.DIAMOND || GSetting.saleItem.BonusType == Currency.LIVE)
            {
                specialBonus.SetActive(false);
                currencyBonus.SetActive(true);
                Text lbBonus = currencyBonus.transform.Find("Lb").gameObject.GetComponent<Text>();
                Image iconBonus = currencyBonus.transform.Find("Icon").gameObject.GetComponent<Image>();
                lbBonus.text = GSetting.saleItem.Bonus.ToString();
                switch (GSetting.saleItem.BonusType)
                {
                    case Currency.GOLD:
                        iconBonus.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                        break;
                    case Currency.DIAMOND:
                        iconBonus.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                        break;
                    case Currency.LIVE:
                        iconBonus.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                        break;
                }
            }
            else
            {
                specialBonus.SetActive(true);
                currencyBonus.SetActive(false);
                Image icon = specialBonus.transform.Find("Icon").gameObject.GetComponent<Image>();
                switch (GSetting.saleItem.BonusType)
                {
                    case Currency.SONG:
                        icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_earn_song");
                        break;
                    case Currency.BALL:
                        icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_earn_ball");
                        break;
                    case Currency.ROAD:
                        icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_earn_road");
                        break;
                }
            }
        }
        else
        {
            tranBonus.gameObject.SetActive(false);
            earnType.transform.SetLocalPosition(new Vector3(-115f, 0f, 0f));
            earnType.transform.SetScale(1.05f);

            earn.transform.SetScale(1f);
            earn.transform.SetLocalPosition(new Vector3(115f, 0f, 0f)); 
        }

        salePercent.text = GSetting.saleItem.SalePercent.ToString();
        earnType.sprite = UISupport.Instance.GetIconByCurrency(GSetting.saleItem.EarnType);
        // SetNativeSize sizes the icon to the sprite just assigned, and the scales set above and
        // below still apply on top of it.
        earnType.SetNativeSize();

        // LIVE24H and VIP show localized text instead of a number; VIP also moves and shrinks the
        // icon, overriding the layout chosen above. Numeric amounts are drawn larger, at 1.3.
        if (GSetting.saleItem.EarnType == Currency.LIVE24H)
        {
            earn.text = LocalizationManager.instance.GetString("LIVE24H");
            earn.transform.SetScale(1f);
        }
        else if(GSetting.saleItem.EarnType == Currency.VIP)
        {
            earnType.transform.SetLocalPosition(new Vector3(-155f, 0f, 0f));
            earnType.transform.SetScale(0.7f);
            earn.text = LocalizationManager.instance.GetString("VipDes");
            earn.transform.SetScale(1f);
        }
        else
        {
            earn.text = GSetting.saleItem.Earn.ToString();
            earn.transform.SetScale(1.3f);
        }

        // Each price prefers the store's localized string and falls back to the configured number
        // after a "$" sign when the store has no product for that id.
        Product producOld = InAppPurchaser.instance.GetProduct(GSetting.saleItem.PriceIdOld);
        if (producOld != null)
        {
            Debug.Log(producOld.metadata.localizedPriceString);
            priceOld.text = producOld.metadata.localizedPriceString;
        }
        else
        {
            Debug.Log(GSetting.saleItem.PriceOld.ToString());
            priceOld.text = "$" + GSetting.saleItem.PriceOld.ToString();
        }

        Product producNew = InAppPurchaser.instance.GetProduct(GSetting.saleItem.PriceIdNew);
        if (producNew != null)
        {
            Debug.Log(producNew.metadata.localizedPriceString);
            priceNew.text = producNew.metadata.localizedPriceString;
        }
        else
        {
            Debug.Log(GSetting.saleItem.PriceNew.ToString());
            priceNew.text = "$" + GSetting.saleItem.PriceNew.ToString();
        }

        base.ShowUI();
    }

    private void Update()
    {
        // Runs only while the timer label is active and a sale exists; once the sale ends the
        // label is hidden, so this check stops further ticks.
        if (this.lbTimer != null && lbTimer.gameObject.activeSelf == true && GSetting.saleItem != null)
        {
            timer += Time.deltaTime;
            // Refreshes once per second; timer is reset to zero rather than reduced by one, so any
            // excess beyond a second is dropped.
            if(timer >= 1f)
            {
                timer = 0f;
                string saleTimeStr = PlayerData.Instance.GetSaleTimeString(true);
                // The countdown string is compared with the exact zero text, and reaching it hides
                // the label and the offer and closes the popup.
                if(saleTimeStr == "00 : 00 : 00")
                {
                    lbTimer.gameObject.SetActive(false);
                    window.Find("Board").Find("Item").gameObject.SetActive(false);
                    base.Close();
                }
                else
                {
                    lbTimer.text = saleTimeStr;
                }
            }
        }
    }

    private void BtnBuyNow_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        // The fly effect starts at the reward icon, converted from the UI camera's screen point
        // into the effect's space. The target is the matching currency bar icon for LIVE, GOLD or
        // DIAMOND, and other earn types leave targetPos as it was.
        UISupport.Instance.sourcePos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(earnType.transform.position));
        switch (GSetting.saleItem.EarnType)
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
        // Three effect items are requested, then the purchase starts with the new, discounted
        // price id.
        UISupport.Instance.flatEffectCount = 3;

        InAppPurchaser.instance.BuySale(GSetting.saleItem.PriceIdNew);
    }
}
