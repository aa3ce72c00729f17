/*
 * Shows an achievement banner that slides in from the bottom, stays about three seconds and slides
 * out, then destroys its own GameObject. Init fills the labels in one of two ways. With itemInfor
 * set it shows a reward line; without it, it shows only a title. Init then starts the show
 * coroutine and the delayed hide coroutine together. The hide coroutine is the one exit path: it
 * clears AchievementData.Instance.isShowing and destroys the object, whether the timer, a claim
 * click or Update starts it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementNotice : MonoBehaviour
{
    public static AchievementNotice instance;

    /// <summary>
    /// Achievement to announce. When it is null the banner shows only its title, and a claim opens
    /// the achievement screen instead of granting a reward.
    /// </summary>
    public Achievement itemInfor;

    Transform window;
    Text lbTitle;
    Text lbName;
    Text lbStatus;
    Image sprEarnType;
    Button btnClaim;
    Vector3 startPos;
    Vector3 endPos;
    /// <summary>
    /// Set once Update has started an early hide, so Update does not start a new hide coroutine
    /// every frame.
    /// </summary>
    bool isDestroying;

    public void Init()
    {
        window = transform.Find("Window");
        Debug.Log("sizeDelta: " + transform.parent.gameObject.GetComponent<RectTransform>().anchoredPosition);
        startPos = new Vector3(0f, -(GSetting.ScreenHeight / 2f + 300f), 0f);
        endPos = new Vector3(0f, -(GSetting.ScreenHeight / 2f - 138f), 0f);
        lbTitle = window.Find("Title").gameObject.GetComponent<Text>();
        lbName = window.Find("Name").gameObject.GetComponent<Text>();
        lbStatus = window.Find("Status").gameObject.GetComponent<Text>();
        sprEarnType = window.Find("EarnType").gameObject.GetComponent<Image>();
        btnClaim = window.Find("BtnClaim").gameObject.GetComponent<Button>();
        btnClaim.onClick.AddListener(BtnClaim_Click);

        // With an achievement, the title is hidden and the claim button moves right, beside the
        // name, the reward amount and the currency icon.
        if (itemInfor != null)
        {
            lbTitle.gameObject.SetActive(false);
            btnClaim.transform.SetLocalPosition(new Vector3(325f, -17f, 0f));

            lbName.text = LocalizationManager.instance.GetString("ACHI_" + itemInfor.Id);
            lbStatus.text = "+" + itemInfor.Earn.ToString();
            // Currency values outside these five leave the icon sprite as it was in the prefab.
            switch (itemInfor.EarnType)
            {
                case Currency.GOLD:
                    sprEarnType.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                    break;
                case Currency.DIAMOND:
                    sprEarnType.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                    break;
                case Currency.LIVE:
                    sprEarnType.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                    break;
                case Currency.BALL:
                    sprEarnType.sprite = UISupport.Instance.uiAtlas.GetSprite("achi_7");
                    break;
                case Currency.ROAD:
                    sprEarnType.sprite = UISupport.Instance.uiAtlas.GetSprite("achi_8");
                    break;
                default:
                    break;
            }
        }
        else
        {
            lbTitle.gameObject.SetActive(true);
            lbName.gameObject.SetActive(false);
            lbStatus.gameObject.SetActive(false);
            sprEarnType.gameObject.SetActive(false);
            btnClaim.transform.SetLocalPosition(new Vector3(0f, -20f, 0f));
        }

        // Both coroutines start now. The hide waits 3 seconds before sliding out, so after the 0.2
        // s slide-in the banner stays fully shown for about 2.8 s.
        ShowUI();
        HideUI(3f);
    }

    void Update()
    {
        // Hides at once, a single time, as soon as AchievementData reports that notices may not be
        // shown.
        if (!AchievementData.Instance.GetCanShow() && !isDestroying)
        {
            isDestroying = true;
            HideUI(0f);
        }
    }

    void BtnClaim_Click()
    {
        // The button is hidden first so a second click cannot grant the reward twice.
        btnClaim.gameObject.SetActive(false);
        if (itemInfor != null)
        {
            SoundManager.instance.Play(SoundKey.BUY);
            PlayerData.Instance.ReceiveAchievement(itemInfor.Id);
            // Gold, diamonds and lives add Earn to the stored total, while ball and road pass Earn
            // to the unlock call instead. Other currencies grant nothing.
            switch (itemInfor.EarnType)
            {
                case Currency.GOLD:
                    PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + itemInfor.Earn);
                    break;
                case Currency.DIAMOND:
                    PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + itemInfor.Earn);
                    break;
                case Currency.LIVE:
                    PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live + itemInfor.Earn);
                    break;
                case Currency.BALL:
                    PlayerData.Instance.UnlockBall(itemInfor.Earn);
                    break;
                case Currency.ROAD:
                    PlayerData.Instance.UnlockRoad(itemInfor.Earn);
                    break;
                default:
                    break;
            }
        }
        else
        {
            AchievementUI.Instance.Init();
        }

        // The claim badge refresh is skipped when no HomeController instance exists.
        if (HomeController.Instance)
        {
            HomeController.Instance.CheckHasAchivementClaim();
        }

        // A zero delay starts the slide-out at once, and the object is destroyed when it ends.
        HideUI(0f);
    }

    void ShowUI()
    {
        StartCoroutine(_ShowUI(0.2f));
    }

    IEnumerator _ShowUI(float timer)
    {
        Debug.Log("Show Achievement Notice!");
        RectTransform rect = window.gameObject.GetComponent<RectTransform>();

        // Starts from the hidden offset -200, the same offset the hide coroutine ends on.
        rect.SetAnchor(AnchorPresets.BottonCenter, 0, -200);
        if (timer > 0f)
        {
            float t = 0f;
            while (t < 1f)
            {
                // t grows by the fraction of the duration that passed this frame. With timer 0.2
                // and a 0.02 s frame it grows by 0.1, so the slide takes about ten frames, and at
                // t = 0.5 y is (int)Lerp(-200, 138, 0.5) = -31.
                t += Time.deltaTime / timer;
                int y = (int)Mathf.Lerp(-200f, 138f, t);
                rect.SetAnchor(AnchorPresets.BottonCenter, 0, y);
                yield return null;
            }
        }
        // Snaps to the exact end offset. This covers rounding from the int cast and the case where
        // timer is zero or negative and nothing animates.
        rect.SetAnchor(AnchorPresets.BottonCenter, 0, 138);
    }

    void HideUI(float delay)
    {
        StartCoroutine(_HideUI(delay, 0.2f));
    }

    IEnumerator _HideUI(float delay, float timer)
    {
        // The wait runs before any movement, so with a three-second delay the banner stays fully
        // shown until the delay ends.
        yield return new WaitForSeconds(delay);
        Debug.Log("Hide Achievement Notice!");
        RectTransform rect = window.gameObject.GetComponent<RectTransform>();

        rect.SetAnchor(AnchorPresets.BottonCenter, 0, 138);
        if (timer > 0f)
        {
            float t = 0f;
            while (t < 1f)
            {
                t += Time.deltaTime / timer;
                int y = (int)Mathf.Lerp(138f, -200f, t);
                rect.SetAnchor(AnchorPresets.BottonCenter, 0, y);
                yield return null;
            }
        }
        rect.SetAnchor(AnchorPresets.BottonCenter, 0, -200);
        // The shared showing flag is cleared before the object is destroyed.
        AchievementData.Instance.isShowing = false;
        Destroy(gameObject);
    }
}
