/*
 * Drives one road tile in the shop. The road number comes from the item's Earn value, which picks
 * the tile and preview sprites and is checked against PlayerData.UnlockedRoad to show the tile as
 * locked. Init must run after itemInfor is assigned and before OnSelect or LoadBorder, since it
 * caches the child images and itemId. Selecting a tile writes the choice into ShopManager, redraws
 * every tile's border, and shows the one control that fits the road's lock state and price type.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoadShopObject : MonoBehaviour
{
    public ShopItem itemInfor;
    /// <summary>
    /// Road number from itemInfor.Earn, set in Init. Sprites are indexed from zero, so road 3 uses
    /// "road_2" and "road_buy_2".
    /// </summary>
    int itemId = 1;
    Image imgItem;
    Image imgBorder;
    GameObject lockObj;
    public bool isLock = true;
    Button btnSelect;

    public void Init()
    {
        btnSelect = gameObject.GetComponent<Button>();
        btnSelect.onClick.AddListener(OnSelect);

        // Requires children named Item, Border and Lock; Find returns null otherwise and the
        // .gameObject access throws.
        imgItem = transform.Find("Item").gameObject.GetComponent<Image>();
        imgBorder = transform.Find("Border").gameObject.GetComponent<Image>();
        lockObj = transform.Find("Lock").gameObject;

        itemId = (int)itemInfor.Earn;
        string spriteName = "road_" + (itemId - 1).ToString();
        // The tile sprite comes from HomeController's atlas, while every other sprite here comes
        // from UISupport's atlas.
        imgItem.sprite = HomeController.Instance.uiAtlas.GetSprite(spriteName);

        CheckLockItem();
        LoadBorder();
    }

    public void OnSelect()
    {
        ShopManager.Instance.demoRoadItem.sprite = UISupport.Instance.uiAtlas.GetSprite("road_buy_" + (itemId - 1).ToString());

        ShopManager.Instance.selectedRoadId = itemId;
        ShopManager.Instance.selectedRoadItem = itemInfor;

        // Every tile redraws its border, so only the newly selected one keeps road_border and
        // drives the preview's lock state.
        for (int i = 0; i < ShopManager.Instance.allRoadItem.Count; i++)
        {
            ShopManager.Instance.allRoadItem[i].LoadBorder();
        }

        // All road controls are hidden first; the branches below switch back on only the one that
        // applies.
        ShopManager.Instance.btnRoadSelect.gameObject.SetActive(false);
        ShopManager.Instance.objRoadSelected.SetActive(false);
        ShopManager.Instance.roadDescription.gameObject.SetActive(false);

        // An unlocked road shows the select button, or the selected marker when it is already the
        // current road.
        if (PlayerData.Instance.UnlockedRoad.Contains((int)itemInfor.Earn))
        {
            ShopManager.Instance.btnRoadUnlock.gameObject.SetActive(false);
            ShopManager.Instance.btnRoadUnlockAds.gameObject.SetActive(false);

            if (PlayerData.Instance.CurrRoad != itemId)
            {
                ShopManager.Instance.btnRoadSelect.gameObject.SetActive(true);
            }
            else
            {
                ShopManager.Instance.objRoadSelected.SetActive(true);
            }
        }
        else
        {
            // A locked road shows the ad unlock button for ADS, the achievement text with no
            // button for AV, and otherwise the regular unlock button with its currency icon and
            // price.
            if (itemInfor.PriceType == Currency.ADS)
            {
                ShopManager.Instance.btnRoadUnlock.gameObject.SetActive(false);
                ShopManager.Instance.btnRoadUnlockAds.gameObject.SetActive(true);

                ShopManager.Instance.btnRoadUnlockAds.transform.SetLocalPosition(new Vector3(0, -385, 0));
            }
            else
            if (itemInfor.PriceType == Currency.AV)
            {
                ShopManager.Instance.roadDescription.gameObject.SetActive(true);
                ShopManager.Instance.roadDescription.text = LocalizationManager.instance.GetString("UNLOCK_BY_ACHI");

                ShopManager.Instance.btnRoadUnlock.gameObject.SetActive(false);
                ShopManager.Instance.btnRoadUnlockAds.gameObject.SetActive(false);
            }
            else
            {
                ShopManager.Instance.btnRoadUnlock.gameObject.SetActive(true);
                ShopManager.Instance.btnRoadUnlockAds.gameObject.SetActive(false);

                ShopManager.Instance.btnRoadUnlock.transform.SetLocalPosition(new Vector3(0, -385, 0));

                // A price type other than GOLD, DIAMOND or LIVE leaves the icon as it was from its
                // last use.
                switch (itemInfor.PriceType)
                {
                    case Currency.GOLD:
                        ShopManager.Instance.btnRoadUnlock.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                        break;
                    case Currency.DIAMOND:
                        ShopManager.Instance.btnRoadUnlock.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                        break;
                    case Currency.LIVE:
                        ShopManager.Instance.btnRoadUnlock.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                        break;
                }

                ShopManager.Instance.btnRoadUnlock.transform.Find("Value").gameObject.GetComponent<Text>().text = itemInfor.Price.ToString();
            }
        }
    }

    /// <summary>
    /// Locked tiles are drawn at half alpha with the lock overlay shown; unlocked ones at full
    /// alpha.
    /// </summary>
    void CheckLockItem()
    {
        if (PlayerData.Instance.UnlockedRoad.Contains((int)itemInfor.Earn))
        {
            isLock = false;
        }
        else
        {
            isLock = true;
        }

        Color white = Color.white;

        if (isLock)
        {
            white.a = 0.5f;
            imgItem.color = white;

            lockObj.SetActive(true);
        }
        else
        {
            white.a = 1;
            imgItem.color = white;

            lockObj.SetActive(false);
        }
    }

    /// <summary>
    /// Only the tile whose itemId equals ShopManager.selectedRoadId gets the border and sets the
    /// shared preview's alpha and lock overlay; every other tile gets the transparent sprite.
    /// </summary>
    public void LoadBorder()
    {
        if (ShopManager.Instance.selectedRoadId == itemId)
        {
            ShopManager.Instance.selectedRoadId = itemId;
            imgBorder.sprite = UISupport.Instance.uiAtlas.GetSprite("road_border");

            // The lock state is recomputed so the preview reflects a road unlocked since Init.
            CheckLockItem();

            Color white = Color.white;

            if (isLock)
            {
                white.a = 0.5f;
                ShopManager.Instance.demoRoadItem.color = white;

                ShopManager.Instance.demoRoadItem.transform.parent.Find("Lock").gameObject.SetActive(true);
            }
            else
            {
                white.a = 1;
                ShopManager.Instance.demoRoadItem.color = white;

                ShopManager.Instance.demoRoadItem.transform.parent.Find("Lock").gameObject.SetActive(false);
            }
        }
        else
        {
            imgBorder.sprite = UISupport.Instance.uiAtlas.GetSprite("transparent");
        }
    }
}
