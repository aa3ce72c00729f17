/*
 * Shows one ball in the shop grid and drives the shared ShopManager panel when it is picked. Init
 * caches the child images, loads the ball sprite named from the item's Earn id and draws the lock
 * and border state. OnSelect records this ball as ShopManager's selection, previews it in
 * View3DBall and redraws the border of every ball in allBallItem. It then shows exactly one of the
 * shared action widgets, chosen by ownership and price type.
 */
using UnityEngine;

public class BallShopObject : MonoBehaviour
{
    /// <summary>
    /// Shop entry whose Earn value serves as the ball id. Its PriceType and Price decide how a
    /// locked ball is offered.
    /// </summary>
    public ShopItem itemInfor;

    UnityEngine.UI.Image imgItem;
    UnityEngine.UI.Image imgBorder;
    GameObject lockObj;
    UnityEngine.UI.Button btnSelect;
    /// <summary>
    /// Recomputed from the player's unlocked balls on each CheckLockItem call.
    /// </summary>
    public bool isLock = true;
    private int itemId = 1;
    /// <summary>
    /// Must run after itemInfor is set. For example, Earn 3 gives itemId 3 and the sprite "ball_3".
    /// </summary>
    public void Init()
    {
        btnSelect = gameObject.GetComponent<UnityEngine.UI.Button>();
        btnSelect.onClick.AddListener(OnSelect);

        imgItem = transform.Find("Item").gameObject.GetComponent<UnityEngine.UI.Image>();
        imgBorder = transform.Find("Border").gameObject.GetComponent<UnityEngine.UI.Image>();
        lockObj = transform.Find("Lock").gameObject;

        itemId = (int)itemInfor.Earn;
        string spriteName = "ball_" + itemId.ToString();
        imgItem.sprite = HomeController.Instance.uiAtlas.GetSprite(spriteName);

        CheckLockItem();
        LoadBorder();
    }

    public void OnSelect()
    {
        View3DBall.Instance.LoadBall(itemId);
        // The selection is stored before the border loop, because LoadBorder compares each item
        // against selectedBallId.
        ShopManager.Instance.selectedBallId = itemId;
        ShopManager.Instance.selectedBallItem = itemInfor;


        //lay cac item dang de highlight
        for (int i = 0; i < ShopManager.Instance.allBallItem.Count; i++)
        {
            ShopManager.Instance.allBallItem[i].LoadBorder();
        }

        // All shared widgets are hidden first, so only the branch below decides which one appears.
        ShopManager.Instance.btnBallSelect.gameObject.SetActive(false);
        ShopManager.Instance.objBallSelected.SetActive(false);
        ShopManager.Instance.ballDescription.gameObject.SetActive(false);



        if (PlayerData.Instance.UnlockedBall.Contains((int)itemInfor.Earn))
        {
            ShopManager.Instance.btnBallUnlock.gameObject.SetActive(false);
            ShopManager.Instance.btnBallUnlockAds.gameObject.SetActive(false);

            // An owned ball offers the select button, unless it is already the current ball, in
            // which case the selected marker is shown.
            if (PlayerData.Instance.CurrBall != itemId)
            {
                ShopManager.Instance.btnBallSelect.gameObject.SetActive(true);
            }
            else
            {
                ShopManager.Instance.objBallSelected.SetActive(true);
            }
        }
        else
        {
            // For a locked ball, ADS shows the watch-ad button and AV shows the
            // unlock-by-achievement text with no button. Any other price type shows the priced
            // unlock button.
            if (itemInfor.PriceType == Currency.ADS)
            {
                ShopManager.Instance.btnBallUnlock.gameObject.SetActive(false);
                ShopManager.Instance.btnBallUnlockAds.gameObject.SetActive(true);

                ShopManager.Instance.btnBallUnlockAds.transform.SetLocalPosition(new Vector3(0, -385, 0));
            }
            else
            if (itemInfor.PriceType == Currency.AV)
            {
                ShopManager.Instance.ballDescription.gameObject.SetActive(true);
                ShopManager.Instance.ballDescription.text = LocalizationManager.instance.GetString("UNLOCK_BY_ACHI");
                ShopManager.Instance.btnBallUnlock.gameObject.SetActive(false);
                ShopManager.Instance.btnBallUnlockAds.gameObject.SetActive(false);
            }
            else
            {


                ShopManager.Instance.btnBallUnlock.gameObject.SetActive(true);
                ShopManager.Instance.btnBallUnlockAds.gameObject.SetActive(false);

                ShopManager.Instance.btnBallUnlock.transform.SetLocalPosition(new Vector3(0, -385, 0));

                // Only GOLD, DIAMOND and LIVE set the price icon. Any other type leaves the icon
                // from the previous selection on the button.
                switch (itemInfor.PriceType)
                {
                    case Currency.GOLD:
                        ShopManager.Instance.btnBallUnlock.transform.Find("Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                        break;
                    case Currency.DIAMOND:
                        ShopManager.Instance.btnBallUnlock.transform.Find("Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                        break;
                    case Currency.LIVE:
                        ShopManager.Instance.btnBallUnlock.transform.Find("Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                        break;
                }

                ShopManager.Instance.btnBallUnlock.transform.Find("Value").gameObject.GetComponent<UnityEngine.UI.Text>().text = itemInfor.Price.ToString();
            }
        }


    }

    void OnEquip()
    {

    }

    /// <summary>
    /// Locked balls are drawn at half opacity with the lock overlay, and unlocked balls at full
    /// opacity without it.
    /// </summary>
    void CheckLockItem()
    {

        if (PlayerData.Instance.UnlockedBall.Contains((int)itemInfor.Earn))
        {
            isLock = false;
        }
        else
        {
            isLock = true;
        }




        var tmpColor = Color.white;
        if (isLock)
        {
            tmpColor.a = 0.5f;
            imgItem.color = tmpColor;

            lockObj.SetActive(true);
        }
        else
        {
            tmpColor.a = 1;
            imgItem.color = tmpColor;

            lockObj.SetActive(false);
        }
    }

    /// <summary>
    /// Runs on every item after a selection. The selected item gets the border sprite and a fresh
    /// lock check, and the rest get a transparent border.
    /// </summary>
    public void LoadBorder()
    {
        if (ShopManager.Instance.selectedBallId == itemId)
        {
            ShopManager.Instance.selectedBallId = itemId;
            imgBorder.sprite = UISupport.Instance.uiAtlas.GetSprite("ball_border");
            CheckLockItem();
        }
        else
        {
            imgBorder.sprite = UISupport.Instance.uiAtlas.GetSprite("transparent");
        }
    }

}
