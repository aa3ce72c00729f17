/*
 * Shows the shop items marked FREE and credits the reward when one is claimed. Init opens the
 * window and calls LoadContent, which filters GSetting.ListShopItem into listFreeItem, resizes
 * shopList, recycles the previous ShopObjects and spawns one per free item from freeItemPrefab,
 * top to bottom. CompletePurchase takes an index into listFreeItem, so it relies on the order
 * built by the last LoadContent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FreeItemShop : SettingUI
{
    public static FreeItemShop Instance;

    private RectTransform contentParent;

    private const float startY = 430f;

    private const float stepY = 165f;

    private Button btnCloseSub;

    private const float titleDistance = 150f;

    [HideInInspector]
    public int processId = -1;

    /// <summary>
    /// Free items in the order of GSetting.ListShopItem; rebuilt on every LoadContent.
    /// </summary>
    private List<ShopItem> listFreeItem;

    public RectTransform shopList;

    public ShopObject freeItemPrefab;

    public List<ShopObject> allShopItem;

    private const float shopItemHeight = 150f;

    private const float shopItemDistance = 20f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        SettingWindow();
    }

    public void Init()
    {
        window.gameObject.SetActive(true);

        LoadContent();

        ShowUI();
    }

    private void LoadContent()
    {
        listFreeItem = new List<ShopItem>();
        for (int i = 0; i < GSetting.ListShopItem.Count; i++)
        {
            if (GSetting.ListShopItem[i].ShopType == ShopType.FREE)
            {
                listFreeItem.Add(GSetting.ListShopItem[i]);
            }
        }

        Debug.Log("Shop Count: " + GSetting.ListShopItem.Count);

        if (listFreeItem != null)
        {
            // Each row takes (150 + 20) times WidthRatio. With WidthRatio 1 and 3 items, the
            // height is 510, the list moves to y 510/2 - 730 = -475, and posY is (510 - 150) / 2 =
            // 180, so the rows sit at 180, 10 and -160.
            float newHeight = (shopItemHeight + shopItemDistance) * GSetting.WidthRatio * listFreeItem.Count;

            shopList.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
            shopList.SetLocalPosition(new Vector3(0, newHeight / 2 - 730f));

            float posY = (newHeight - shopItemHeight * GSetting.WidthRatio) / 2;

            // Recycling the previous spawns first keeps repeated Init calls from stacking rows.
            for (int i = 0; i < allShopItem.Count; i++)
            {
                allShopItem[i].Recycle();
            }

            allShopItem.Clear();

            for (int i = 0; i < listFreeItem.Count; i++)
            {
                ShopObject item = freeItemPrefab.Spawn();
                item.transform.SetParent(shopList.transform);
                item.transform.SetScale(Vector3.one * GSetting.WidthRatio);
                item.transform.SetLocalPosition(new Vector3(0, posY - i * (shopItemHeight + shopItemDistance) * GSetting.WidthRatio, 0));
                item.itemInfor = listFreeItem[i];
                item.Init(true);

                allShopItem.Add(item);
            }
        }
    }

    public void CompletePurchase(int id)
    {
        // id indexes the filtered free list, not GSetting.ListShopItem.
        ShopItem shopItem = listFreeItem[id];
        Debug.Log(id + " - " + shopItem.EarnType);
        switch (shopItem.EarnType)
        {
            // Only DIAMOND rewards are credited: Earn is cast to int and added to the current
            // diamond count under the "PlayerDiamond" key. Any other earn type does nothing.
            case Currency.DIAMOND:
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + (int)shopItem.Earn);
                break;
            default:
                break;
        }
    }
}
