/*
 * Reward popup for one or two currency amounts. Init places one centred slot or two side-by-side
 * slots, writes each earned amount and rolls the matching header bar back to its pre-reward total.
 * After moveTime, the slots and the effect grow from scale 0 to 1. Claiming hides the button,
 * starts staggered fly-to-bar items for each reward and, 0.75 s later, closes other open reward
 * screens and then this popup.
 */
using UnityEngine.UI;
using UnityEngine;

public class ReceiveCurrency : PopupUI
{
    /// <summary>
    /// Assigned only while still null, so the first initialised popup stays the shared instance.
    /// </summary>
    public static ReceiveCurrency instance;

    Transform liveBar;
    Transform goldBar;
    Transform diamondBar;

    Transform transEarn1;
    Transform transEarn2;
    Transform transEffect;

    int itemCount1;
    Currency earnType_1;
    int earn_1;
    int itemCount2 = 1;
    Currency earnType_2;
    int earn_2;

    Button btnClaim;

    /// <summary>
    /// earnType2 defaults to Currency.NONE, which selects the single-reward layout. count1 and
    /// count2 set how many flying items the claim spawns; they are separate from earn1 and earn2,
    /// the amounts shown as text.
    /// </summary>
    public void Init(Currency earnType1, int earn1, int count1, Currency earnType2 = Currency.NONE, int earn2 = 0, int count2 = 0)
    {
        if (instance == null)
        {
            instance = this;
        }

        SettingWindow();

        itemCount1 = count1;
        itemCount2 = count2;

        // The window's Image must be in aniFade.listImage. Otherwise IndexOf gives -1 and RemoveAt
        // throws.
        int index = aniFade.listImage.IndexOf(window.gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(index);

        liveBar = window.Find("Live");
        goldBar = window.Find("Gold");
        diamondBar = window.Find("Diamond");

        // Bars start at the player's current totals. SetValue below then overwrites the bar of
        // each earned currency with its pre-reward amount.
        liveBar.Find("Value").gameObject.GetComponent<Text>().text = PlayerData.Instance.Live.ToString();
        goldBar.Find("Value").gameObject.GetComponent<Text>().text = PlayerData.Instance.Gold.ToString();
        diamondBar.Find("Value").gameObject.GetComponent<Text>().text = PlayerData.Instance.Diamond.ToString();

        transEarn1 = window.Find("Earn1");
        transEarn2 = window.Find("Earn2");
        transEarn1.SetScale(0);
        transEarn2.SetScale(0);

        transEffect = window.Find("Effect");
        transEffect.SetScale(0);

        // Single reward: slot 1 is centred at (0, -100) and slot 2 is hidden. Two rewards: the
        // slots sit at x = -100 and x = 100, both at y = -100.
        if (earnType2 == Currency.NONE)
        {
            transEarn1.SetLocalPosition(new Vector3(0, -100));
            transEarn2.gameObject.SetActive(false);
            SetIcon(transEarn1.Find("Icon").gameObject.GetComponent<Image>(), earnType1);
            SetValue(transEarn1.Find("Value").gameObject.GetComponent<Text>(), earnType1, earn1);
        }
        else
        {
            transEarn1.SetLocalPosition(new Vector3(-100, -100));
            transEarn2.SetLocalPosition(new Vector3(100, -100));
            SetIcon(transEarn1.Find("Icon").gameObject.GetComponent<Image>(), earnType1);
            SetIcon(transEarn2.Find("Icon").gameObject.GetComponent<Image>(), earnType2);
            SetValue(transEarn1.Find("Value").gameObject.GetComponent<Text>(), earnType1, earn1);
            SetValue(transEarn2.Find("Value").gameObject.GetComponent<Text>(), earnType2, earn2);
        }

        btnClaim = window.Find("BtnClaim").gameObject.GetComponent<Button>();
        btnClaim.onClick.AddListener(BtnClaim_Click);

        this.earnType_1 = earnType1;
        this.earn_1 = earn1;
        this.earnType_2 = earnType2;
        this.earn_2 = earn2;
        Load();
        ShowPopup();
    }

    private void BtnClaim_Click()
    {
        // Hiding the button stops a second press from starting another set of flying items.
        btnClaim.gameObject.SetActive(false);
        SoundManager.instance.Play(SoundKey.BUY);
        if (earnType_2 == Currency.NONE)
        {
            Vector3 sourcePos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(transEarn1.Find("Icon").position));

            // Item i waits i × 0.1 s, so itemCount1 = 5 spawns items at 0, 0.1, 0.2, 0.3 and 0.4 s
            // from the first slot's icon. A count of 0 spawns none.
            for (int i = 0; i < itemCount1; i++)
            {
                StartCoroutine(_LoadItem(i * 0.1f, sourcePos, earnType_1));
            }
            
        }
        else
        {
            // Both reward loops start at the same moment, so their items fly in parallel, each
            // from its own slot's icon.
            Vector3 sourcePos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(transEarn1.Find("Icon").position));
            for (int i = 0; i < itemCount1; i++)
            {
                StartCoroutine(_LoadItem(i * 0.1f, sourcePos, earnType_1));
            }
            sourcePos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(transEarn2.Find("Icon").position));
            for (int i = 0; i < itemCount2; i++)
            {
                StartCoroutine(_LoadItem(i * 0.1f, sourcePos, earnType_2));
            }
        }

        // Closing is scheduled 0.75 s after the click whatever the item counts, while a reward's
        // ninth item (delay 0.8 s) is only due after that.
        StartCoroutine(_DelayClose(0.75f));
    }

    /// <summary>
    /// Closes the daily-reward and challenge screens if they exist and are visible, and tells a
    /// visible mystery-box reward screen to finish its double reward. Only then does it close this
    /// popup.
    /// </summary>
    System.Collections.IEnumerator _DelayClose(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (DailyReward.Instance && DailyReward.Instance.window.gameObject.activeSelf)
        {
            DailyReward.Instance.Close();
        }

        if (MisteryBoxReward.Instance && MisteryBoxReward.Instance.window.gameObject.activeSelf)
        {
            MisteryBoxReward.Instance.FinishDoubleReward();
        }

        if (ChallengeUI.Instance && ChallengeUI.Instance.window.gameObject.activeSelf)
        {
            ChallengeUI.Instance.Close();
        }

        Close();
    }

    void Load()
    {
        StartCoroutine(_Load());
    }

    /// <summary>
    /// After waiting moveTime, scales the effect and both slots together over 0.3 s. t grows by
    /// deltaTime / 0.3 each frame, about 0.056 at 60 fps, which is roughly 18 frames. Lerp clamps
    /// t, and the last assignments leave each scale at exactly 1.
    /// </summary>
    System.Collections.IEnumerator _Load()
    {
        yield return new WaitForSeconds(moveTime);
        float timer = 0.3f;
        float t = 0;
        while (t < 1)
        {
            t += Time.deltaTime / timer;
            transEffect.SetScale(Mathf.Lerp(0, 1, t));
            transEarn1.SetScale(Mathf.Lerp(0, 1, t));
            transEarn2.SetScale(Mathf.Lerp(0, 1, t));
            yield return null;
        }

        transEffect.SetScale(1);
        transEarn1.SetScale(1);
        transEarn2.SetScale(1);
    }

    /// <summary>
    /// After the stagger delay, flies one item from sourcePos to the header icon for LIVE, GOLD or
    /// DIAMOND, converting screen points through FlatEffect.WorldToAnimationPos. Any other
    /// currency, such as NOTE, spawns nothing.
    /// </summary>
    System.Collections.IEnumerator _LoadItem(float delay, Vector3 sourcePos, Currency currency)
    {
        yield return new WaitForSeconds(delay);
        Vector3 targetPos = Vector3.zero;
        switch (currency)
        {
            case Currency.LIVE:
                targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.liveBar.Find("Icon").position));
                FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.liveBar, currency);
                break;
            case Currency.GOLD:
                targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.goldBar.Find("Icon").position));
                FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.goldBar, currency);
                break;
            case Currency.DIAMOND:
                targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.diamondBar.Find("Icon").position));
                FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.diamondBar, currency);
                break;
        }
    }

    /// <summary>
    /// Live, gold and diamond icons are sized 80 × 80 and the note icon 150 × 150. Other currencies
    /// keep the prefab's sprite and size.
    /// </summary>
    void SetIcon(Image icon, Currency currency)
    {
        switch (currency)
        {
            case Currency.LIVE:
                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 80);
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 80);
                break;
            case Currency.GOLD:
                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 80);
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 80);
                break;
            case Currency.DIAMOND:
                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 80);
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 80);
                break;
            case Currency.NOTE:
                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_note");
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 150);
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 150);
                break;
        }
    }

    /// <summary>
    /// Shows the pre-reward total on the earned currency's bar by subtracting earn from the
    /// player's current value, so that value must already include the reward. For example, gold 500
    /// with earn 100 shows 400. Live also shows the remote MaxLive cap, as in "4/5". NOTE has no
    /// bar and only gets its earn text.
    /// </summary>
    void SetValue(Text value, Currency currency, int earn)
    {
        int amountBefore = 0;
        switch (currency)
        {
            case Currency.LIVE:
                amountBefore = PlayerData.Instance.Live - earn;
                liveBar.Find("Value").gameObject.GetComponent<Text>().text = amountBefore.ToString() + "/" + RemoteCfg.GetInt(RemoteKey.MaxLive).ToString();
                break;
            case Currency.GOLD:
                amountBefore = PlayerData.Instance.Gold - earn;
                goldBar.Find("Value").gameObject.GetComponent<Text>().text = amountBefore.ToString();
                break;
            case Currency.DIAMOND:
                amountBefore = PlayerData.Instance.Diamond - earn;
                diamondBar.Find("Value").gameObject.GetComponent<Text>().text = amountBefore.ToString();
                break;
        }

        value.text = earn.ToString();
    }
}
