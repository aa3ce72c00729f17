/*
 * Shows a scrollable list with one row per entry in GSetting.ListAchievement. When Facebook is
 * logged in and a user record exists, it also shows a ranking header with the user's name, avatar
 * and two rank labels. Init hides the snow effect and remembers whether it was on, rebuilds the
 * rows through LoadContent, fills the header and shows the window; BtnCloseSub_Click restores the
 * effect, recycles the rows and closes. Rows are spawned from itemPrefab and kept in allItems so
 * they can be recycled before the next rebuild. Ranks arrive later through OnLoadRankingDone, and
 * the avatar through the LoadAvatar coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class AchievementUI : SettingUI
{
    /// <summary>
    /// Set only when still null, so the first AchievementUI to run Awake keeps the reference.
    /// </summary>
    public static AchievementUI Instance;

    [SerializeField]
    private Text title;
    [SerializeField]
    public RectTransform viewPort, contents;
    [SerializeField]
    public AchievementObject itemPrefab;
    private List<AchievementObject> allItems;
    /// <summary>
    /// Each row takes 195 + 20 = 215 units of content height.
    /// </summary>
    private const float itemHeight = 195, itemDistance = 20;

    public GameObject objRanking;
    public Button btnRanking;
    public RawImage sprAvatar;
    public Text lbName, lbRankGlobal, lbRankFriend;

    public Button btnCloseSub;
    public Button btnFacebookLogin;

    private void Awake()
    {
        if (Instance == null) Instance = this;
        SettingWindow();

        allItems = new List<AchievementObject>();
        // LoadContent spawns rows from this prefab and recycles them back.
        itemPrefab.CreatePool(10);

        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);
        btnRanking.onClick.AddListener(delegate { LeaderboardUI.Instance.Init("Total"); });

        btnFacebookLogin.onClick.AddListener(delegate
        {
            AnalyticHelper.Button_Click("song_facebook_login");
            CoreUser.instance.FacebookLogin();
        });
    }

    /// <summary>
    /// Written by Init and read when closing, so the snow effect comes back only if it was active
    /// when the window opened.
    /// </summary>
    private bool isNeedActiveEffectWhenClose;

    public void Init()
    {
        if (FlatEffect.Instance.snowDrop.gameObject.activeSelf)
        {
            isNeedActiveEffectWhenClose = true;
            FlatEffect.Instance.snowDrop.gameObject.SetActive(false);
        }
        else isNeedActiveEffectWhenClose = false;

        LoadContent(true);

        if (FB.IsLoggedIn && CoreUser.instance.user != null)
        {
            objRanking.SetActive(true);
            btnFacebookLogin.gameObject.SetActive(false);

            lbName.text = CoreUser.instance.user.name;
            StartCoroutine(LoadAvatar(CoreUser.instance.user.photoUrl));
            // The dash stays until OnLoadRankingDone writes the real ranks.
            lbRankGlobal.text = "-";
            lbRankFriend.text = "-";
            LeaderboardUI.Instance.AchievementPreLoad();

            viewPort.offsetMin = new Vector2(0, 200);
            viewPort.offsetMax = new Vector2(0, -690);
        }
        else
        {
            objRanking.SetActive(false);
            btnFacebookLogin.gameObject.SetActive(true);

            viewPort.offsetMin = new Vector2(0, 200);
            viewPort.offsetMax = new Vector2(0, -690);
        }

        ShowUI();
    }

    public void BtnCloseSub_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        if (isNeedActiveEffectWhenClose) FlatEffect.Instance.snowDrop.gameObject.SetActive(true);

        for (int i = 0; i < allItems.Count; i++)
            allItems[i].Recycle();
        allItems.Clear();

        if (objRanking.activeSelf)
            objRanking.SetActive(false);

        Close();
    }

    /// <summary>
    /// Expects at least two strings: index 0 is the global rank and index 1 the friend rank.
    /// </summary>
    public void OnLoadRankingDone(string[] strs)
    {
        lbRankGlobal.text = strs[0];
        lbRankFriend.text = strs[1];
    }

    private IEnumerator LoadAvatar(string url)
    {
        WWW www = new WWW(url);
        yield return www;

        // On error the message is only logged, and the avatar keeps whatever texture it had.
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log($"LoadAvatar");
            sprAvatar.texture = www.texture;
        }
        www.Dispose();
    }

    public void LoadContent(bool isFirstTime)
    {
        // For example, 10 achievements give 10 * 215 = 2150 units of height.
        float totalSize = (GSetting.ListAchievement.Count) * (itemHeight + itemDistance);
        contents.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalSize);
        if (isFirstTime)
        {
            // If the list fits, it sits at zero. Otherwise it sits at viewport/2 - total/2; a
            // 1000-high viewport and 2150 total give 500 - 1075 = -575.
            if (totalSize <= viewPort.sizeDelta.y)
                contents.SetLocalPosition(Vector3.zero);
            else contents.SetLocalPosition(new Vector3(0, viewPort.sizeDelta.y / 2 - totalSize / 2, 0));
        }

        // The first row's y relative to the content centre. With 2150 total, (2150 - 195) / 2 =
        // 977.5, and each later row sits 215 lower.
        float y = (totalSize - itemHeight) / 2;
        // Old rows are returned first, so a repeated call does not stack duplicate rows.
        for (int i = 0; i < allItems.Count; i++)
            allItems[i].Recycle();
        allItems.Clear();

        for (int i = 0; i < GSetting.ListAchievement.Count; i++)
        {
            AchievementObject achievement = itemPrefab.Spawn();
            achievement.transform.SetParent(contents.transform);
            achievement.transform.SetScale(Vector3.one);
            achievement.transform.SetLocalPosition(new Vector3(0, y - i * (itemHeight + itemDistance), 0));

            // itemInfor must be assigned before Init so the row can read its entry.
            achievement.itemInfor = GSetting.ListAchievement[i];
            achievement.Init();
            allItems.Add(achievement);
        }
    }
}
