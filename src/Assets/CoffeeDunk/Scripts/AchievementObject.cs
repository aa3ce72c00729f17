/*
 * Renders one achievement row and handles claiming its reward. Init looks up the child widgets by
 * name. It then picks one of three display states (done, claimable or locked) from the player's
 * unlocked and received achievement lists. Claiming records the achievement as received and grants
 * the reward. It also sets the start and end points of the reward fly animation on the shared
 * UISupport and asks AchievementUI to reload its content. The rate-five-star achievement gets an
 * extra button that opens the URL from UISupport.GetAppUrl and sets that achievement's own
 * progress counter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

public class AchievementObject : MonoBehaviour
{
    /// <summary>
    /// Achievement shown by this row. It must be assigned before Init, which reads its Id,
    /// Condition, EarnType, Earn and ConditionValue.
    /// </summary>
    public Achievement itemInfor;

    Image sprIcon;
    Text lbName;
    /// <summary>
    /// Reward widgets for the claimable state. The parent of each icon is the group that is
    /// switched on and off as a unit.
    /// </summary>
    Image sprEarnType;
    Text lbEarnValue;

    /// <summary>
    /// Lock variants of the reward widgets, shown while the achievement is not yet unlocked.
    /// </summary>
    Image sprEarnTypeLock;
    Text lbEarnValueLock;
    /// <summary>
    /// Single-image reward display for BALL, ROAD and SONG rewards, which show an icon but no
    /// amount.
    /// </summary>
    Image sprEarnSpecial;
    Image sprEarnSpecialLock;

    
    Text lbLockStatus;
    Button btnClaim;
    GameObject objDone;



    /// <summary>
    /// Set on the first Init so the click listeners are added only once, even when Init runs again
    /// on the same row.
    /// </summary>
    bool isLoaded;


    Button btnSpecial;

    /// <summary>
    /// Can be called repeatedly to refresh the row, and the widget lookups are redone each time. A
    /// named child missing from the prefab makes its lookup throw.
    /// </summary>
    public void Init()
    {
        sprIcon = transform.Find("Icon").gameObject.GetComponent<Image>();
        lbName = transform.Find("Name").gameObject.GetComponent<Text>();


        sprEarnType = transform.Find("Earn").Find("Icon").gameObject.GetComponent<Image>();
        lbEarnValue = transform.Find("Earn").Find("Value").gameObject.GetComponent<Text>();

        sprEarnTypeLock = transform.Find("EarnLock").Find("Icon").gameObject.GetComponent<Image>();
        lbEarnValueLock = transform.Find("EarnLock").Find("Value").gameObject.GetComponent<Text>();

        sprEarnSpecial = transform.Find("EarnSpecial").gameObject.GetComponent<Image>();
        sprEarnSpecialLock = transform.Find("EarnSpecialLock").gameObject.GetComponent<Image>();

        btnClaim = transform.Find("BtnClaim").gameObject.GetComponent<Button>();
        objDone = transform.Find("Done").gameObject;
        lbLockStatus = transform.Find("LbLockStatus").gameObject.GetComponent<Text>();

        btnSpecial = transform.Find("BtnSpecial").gameObject.GetComponent<Button>();


        // Only the rate-five-star achievement shows the special button and a cyan name. Every
        // other row resets both, so a reused row does not keep them.
        if (itemInfor.Condition == AchievementType.RATE_FIVE_STAR)
        {
            btnSpecial.gameObject.SetActive(true);
            lbName.color = Color.cyan;
        }
        else
        {
            btnSpecial.gameObject.SetActive(false);
            lbName.color = Color.white;
        }

        if (!isLoaded)
        {
            isLoaded = true;

            btnClaim.onClick.AddListener(BtnClaim_Click);
            btnSpecial.onClick.AddListener(BtnSpecial_Click);

        }

        lbName.text = LocalizationManager.instance.GetString("ACHI_" + itemInfor.Id);

        sprIcon.sprite = AchievementData.Instance.GetSprite(itemInfor.Condition);

        // Done state: the achievement is both unlocked and received, so the claim button gives way
        // to the done mark and every reward widget is hidden.
        if (PlayerData.Instance.UnlockedAchievement.Contains(itemInfor.Id) &&
            PlayerData.Instance.ReceivedAchievement.Contains(itemInfor.Id))
        {
            btnClaim.gameObject.SetActive(false);
            objDone.SetActive(true);
            sprEarnType.transform.parent.gameObject.SetActive(false);
            sprEarnTypeLock.transform.parent.gameObject.SetActive(false);
            sprEarnSpecial.gameObject.SetActive(false);
            sprEarnSpecialLock.gameObject.SetActive(false);
        }
        else
        {
            // Claimable state: unlocked but not yet received.
            if (PlayerData.Instance.UnlockedAchievement.Contains(itemInfor.Id) &&
            !PlayerData.Instance.ReceivedAchievement.Contains(itemInfor.Id))
            {
                btnClaim.gameObject.SetActive(true);
                objDone.SetActive(false);

                // Currency rewards show an icon plus an amount, e.g. GOLD with Earn 50 shows the
                // gold icon and "+50". BALL, ROAD and SONG rewards show only their icon in the
                // special slot.
                if (itemInfor.EarnType != Currency.BALL &&
                    itemInfor.EarnType != Currency.ROAD &&
                    itemInfor.EarnType != Currency.SONG)
                {
                    sprEarnType.transform.parent.gameObject.SetActive(true);
                    sprEarnTypeLock.transform.parent.gameObject.SetActive(false);
                    sprEarnSpecial.gameObject.SetActive(false);
                    sprEarnSpecialLock.gameObject.SetActive(false);
                    sprEarnType.sprite = GetSprite(itemInfor.EarnType);
                    lbEarnValue.text = "+" + itemInfor.Earn.ToString();
                }
                else
                {
                    sprEarnType.transform.parent.gameObject.SetActive(false);
                    sprEarnTypeLock.transform.parent.gameObject.SetActive(false);
                    sprEarnSpecial.gameObject.SetActive(true);
                    sprEarnSpecialLock.gameObject.SetActive(false);
                    sprEarnSpecial.sprite = GetSprite(itemInfor.EarnType);
                }

            }
            else
            {
                // Any other case, including an id that is received but not unlocked, is shown as
                // locked, using the lock variants of the same two layouts.
                btnClaim.gameObject.SetActive(false);
                objDone.SetActive(false);

                if (itemInfor.EarnType != Currency.BALL &&
                    itemInfor.EarnType != Currency.ROAD &&
                    itemInfor.EarnType != Currency.SONG)
                {
                    sprEarnType.transform.parent.gameObject.SetActive(false);
                    sprEarnTypeLock.transform.parent.gameObject.SetActive(true);
                    sprEarnSpecial.gameObject.SetActive(false);
                    sprEarnSpecialLock.gameObject.SetActive(false);
                    sprEarnTypeLock.sprite = GetSprite(itemInfor.EarnType);
                    lbEarnValueLock.text = "+" + itemInfor.Earn.ToString();
                }
                else
                {
                    sprEarnType.transform.parent.gameObject.SetActive(false);
                    sprEarnTypeLock.transform.parent.gameObject.SetActive(false);
                    sprEarnSpecial.gameObject.SetActive(false);
                    sprEarnSpecialLock.gameObject.SetActive(true);
                    sprEarnSpecialLock.sprite = GetSprite(itemInfor.EarnType);
                }

            }
        }

        // Progress text is the tracked counter for this condition over the target, e.g. 3 of 10
        // gives "3/10". It is set in every state.
        lbLockStatus.text = AchievementData.GetInt(itemInfor.Condition).ToString() + "/" + itemInfor.ConditionValue.ToString();
    }
    /// <summary>
    /// Reachable only in the claimable state, because Init hides the claim button otherwise.
    /// </summary>
    void BtnClaim_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("achievement_claim");
        // The reward is marked received before it is granted. The LoadContent call at the end
        // therefore happens after this achievement is already in the received list.
        PlayerData.Instance.ReceiveAchievement(itemInfor.Id);
        // The animation starts at whichever reward icon was visible in the claimable state,
        // converted from world to screen to animation coordinates.
        if (itemInfor.EarnType != Currency.BALL &&
                    itemInfor.EarnType != Currency.ROAD &&
                    itemInfor.EarnType != Currency.SONG)
        {
            UISupport.Instance.sourcePos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(sprEarnType.transform.position));
        }
        else
        {
            UISupport.Instance.sourcePos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(sprEarnSpecial.transform.position));
        }
        switch (itemInfor.EarnType)
        {
            case Currency.GOLD:
                // Currency rewards add Earn to the stored total, aim the fly animation at the
                // matching top-bar icon, and start it with a count of 1.
                UISupport.Instance.isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + itemInfor.Earn);
                UISupport.Instance.targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.goldBar.Find("Icon").position));
                UISupport.Instance.AchievementShowReceiveCurrency(itemInfor.EarnType, 1);
                break;
            case Currency.DIAMOND:
                UISupport.Instance.isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + itemInfor.Earn);
                UISupport.Instance.targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.diamondBar.Find("Icon").position));
                UISupport.Instance.AchievementShowReceiveCurrency(itemInfor.EarnType, 1);
                break;
            case Currency.LIVE:
                UISupport.Instance.isPassShowCurrency = true;
                PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live + itemInfor.Earn);
                UISupport.Instance.targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.liveBar.Find("Icon").position));
                UISupport.Instance.AchievementShowReceiveCurrency(itemInfor.EarnType, 1);
                break;
            case Currency.BALL:
                // Ball and road rewards use Earn as the id to unlock.
                PlayerData.Instance.UnlockBall(itemInfor.Earn);
                break;
            case Currency.ROAD:
                PlayerData.Instance.UnlockRoad(itemInfor.Earn);
                break;
            case Currency.SONG:
                // Song rewards use Earn as a level number. Every song in GSetting.ListSong with
                // that Level is unlocked by path, and the home song list is reloaded once per
                // match. If no song matches, nothing is granted.
                for (int i = 0; i < GSetting.ListSong.Count; i++)
                {
                    if (GSetting.ListSong[i].Level == itemInfor.Earn)
                    {
                        PlayerData.Instance.UnlockLevel(GSetting.ListSong[i].Path);
                        HomeController.Instance.LoadSong(false);
                    }
                }
                break;
        }

        AchievementUI.Instance.LoadContent(false);

        // The home-screen claim check runs only when a HomeController instance exists.
        if(HomeController.Instance)
        {
            HomeController.Instance.CheckHasAchivementClaim();
        }
    }
    /// <summary>
    /// Maps a reward currency to its atlas icon. Any currency not listed, such as ADS, returns
    /// null.
    /// </summary>
    static Sprite GetSprite(Currency currency)
    {
        Sprite spr = null;
        switch (currency)
        {
            case Currency.GOLD:
                spr = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                break;
            case Currency.DIAMOND:
                spr = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                break;
            case Currency.LIVE:
                spr = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                break;
            case Currency.BALL:
                spr = UISupport.Instance.uiAtlas.GetSprite("icon_earn_ball");
                break;
            case Currency.ROAD:
                spr = UISupport.Instance.uiAtlas.GetSprite("icon_earn_road");
                break;
            case Currency.SONG:
                spr = UISupport.Instance.uiAtlas.GetSprite("icon_earn_song");
                break;
        }

        return spr;
    }
    /// <summary>
    /// Opens the URL only when one is available. The RateLater value and the rate-five-star counter
    /// of 1 are stored either way, and then the list is reloaded.
    /// </summary>
    void BtnSpecial_Click()
    {
        if (itemInfor.Condition == AchievementType.RATE_FIVE_STAR)
        {
            string url = UISupport.GetAppUrl();
            if (!string.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
            }
            PlayerPrefs.SetInt("RateLater", 99);
            AchievementData.SetInt(AchievementType.RATE_FIVE_STAR, 1);
            AnalyticHelper.Button_Click("rate_us");
            AchievementUI.Instance.LoadContent(false);
        }
    }
}
