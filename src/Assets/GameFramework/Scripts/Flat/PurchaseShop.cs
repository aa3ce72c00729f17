/*
 * Builds a scrolling list of every entry in GSetting.ListShopItem from the Prefabs/ShopItem
 * resource, with either an ads button or a store-priced purchase button on each row. Init shows
 * the window and rebuilds the list, and LoadContent first destroys the previous rows by tag.
 * CompletePurchase indexes the full GSetting.ListShopItem, so ids match the row order here.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Serialization;
using UnityEngine.Purchasing;
using Firebase.Analytics;

public class PurchaseShop : SettingUI
{
    public static PurchaseShop Instance;
    private RectTransform contentParent;

    [HideInInspector] public int processId = -1;

    private const float startY = 430f;
    private const float stepY = 165f;

    private Transform title;
    private Button btnCloseSub;
    private const float titleDistance = 150f;



    private void Awake()
    {
        if (PurchaseShop.Instance == null)
        {
            PurchaseShop.Instance = this;
        }

        SettingWindow();

        // The title and its close button sit inside the scrolled Content, so they scroll with the
        // rows.
        title = window.Find("1.Scroll").Find("Viewport").Find("Content").Find("Title");
        btnCloseSub = title.Find("BtnClose").gameObject.GetComponent<Button>();
        btnCloseSub.onClick.AddListener(BtnClose_Click);
    }

    

    public void Init()
    {
        this.window.gameObject.SetActive(true);
        this.LoadContent();
        base.ShowUI();
    }

    public void LoadContent()
    {
        // Rows are tagged "ShopItem" below, so destroying by that tag clears the previous build
        // before new rows are made.
        UISupport.Instance.DestroyGOByTag("ShopItem");

        this.contentParent = window.Find("1.Scroll").Find("Viewport").Find("Content").gameObject.GetComponent<RectTransform>();

        if (GSetting.ListShopItem != null)
        {
            Vector3 contentPos = Vector3.zero;
            // The height is one step per item plus one, plus 300, with a floor of 1378. With 5
            // items it is 6 * 165 + 300 = 1290, raised to 1378 with no offset. With 10 items it is
            // 2115, and Content moves down by (2115 - 1378) / 2 = 368.5 so its top lines up.
            float height = (GSetting.ListShopItem.Count + 1) * stepY + 300f;
            if (height < 1378f)
            {
                height = 1378f;
            }
            else
            {
                contentPos.y = -(height - 1378f) / 2f;
            }
            contentParent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            // The title sits 150 below the top edge; at a height of 1378 that is 539, so row 0
            // lands at 389 and row 1 at 224.
            title.SetLocalPosition(new Vector3(0f, height / 2f - titleDistance, 0f));

            this.contentParent.transform.localPosition = contentPos;


            for (int i = 0; i < GSetting.ListShopItem.Count; i++)
            {
                // The prefab's child order matters: 0 is the icon, 1 the name, 2 the ads button
                // and 3 the purchase button.
                GameObject item = Instantiate<GameObject>(Resources.Load("Prefabs/ShopItem") as GameObject, Vector3.zero, Quaternion.identity);
                item.gameObject.name = "shop_" + i.ToString();
                item.gameObject.tag = "ShopItem";
                item.transform.SetParent(contentParent);
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = new Vector3(0f, title.localPosition.y - i * stepY - titleDistance, 0f);
                Image itemBg = item.GetComponent<Image>();
                itemBg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GSetting.ScreenWidth - 100f);

                Image itemIcon = item.transform.GetChild(0).gameObject.GetComponent<Image>();
                itemIcon.sprite = UISupport.Instance.uiAtlas.GetSprite("diamond");
                Text name = item.transform.GetChild(1).gameObject.GetComponent<Text>();
                name.text = GSetting.ListShopItem[i].Name;
                Button buyBtnAds = item.transform.GetChild(2).gameObject.GetComponent<Button>();
                Button buyBtnIap = item.transform.GetChild(3).gameObject.GetComponent<Button>();

                // Items whose PriceType is neither ADS nor USD leave both buttons in the prefab's
                // default state.
                if (GSetting.ListShopItem[i].PriceType == Currency.ADS)
                {
                    buyBtnAds.gameObject.SetActive(true);
                    buyBtnIap.gameObject.SetActive(false);
                }
                else if (GSetting.ListShopItem[i].PriceType == Currency.USD)
                {
                    buyBtnAds.gameObject.SetActive(false);
                    buyBtnIap.gameObject.SetActive(true);

                    Text buttonIapText = buyBtnIap.transform.GetChild(0).gameObject.GetComponent<Text>();
                    // The store product id is a fixed prefix followed by the item Id. If the store
                    // has no such product, the configured Price is shown after a "$" sign.
                    Product product = InAppPurchaser.instance.GetProduct("com.evvezo.pamadr.pk" + GSetting.ListShopItem[i].Id);
                    if (product != null)
                    {
                        buttonIapText.text = product.metadata.localizedPriceString;
                    }
                    else
                    {
                        buttonIapText.text = "$" + GSetting.ListShopItem[i].Price.ToString();
                    }
                }
            }
        }
    }

    public void CompletePurchase(int id)
    {
        // Only DIAMOND rewards are applied, and the new balance is written under "PlayerDiamond".
        ShopItem item = GSetting.ListShopItem[id];
        Debug.Log(id + " - " + item.EarnType);

        switch (item.EarnType)
        {
            case Currency.DIAMOND:
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + (int)item.Earn);
                break;
        }
    }
}
