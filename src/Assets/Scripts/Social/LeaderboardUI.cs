/*
 * Shows a score leaderboard for the total score or for one song, with a friends tab filled from
 * CoreUser and a global tab loaded from Firebase Realtime Database. The global load queries
 * LeaderBoards/<board> by value from the player's score upward and keeps the last 2 * limit
 * entries, the ones nearest the player's score. If that gives fewer than 2 * limit entries, a
 * second query fills up with the highest scores below the player's. UpdateEntries then reads
 * Users/<auId> for every entry, and LoadContent draws once all the reads have answered. globalList
 * caches the global board and is cleared when the board changes, on a failed query and on close;
 * pending callbacks check it for null and stop. AchievementPreLoad runs the same two queries for
 * the Total board and passes rank strings to AchievementUI instead of drawing.
 */
using Facebook.Unity;
using Firebase.Database;
using Firebase.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : SettingUI
{
    public static LeaderboardUI Instance;

    private string selectedBoardId = string.Empty;

    public Text lbTitle;

    public Text lbMyScore;
    private string txtScore = "Score : ";

    public RectTransform viewPort;

    public RectTransform contents;

    private List<LeaderboardObject> allItems;

    public LeaderboardObject itemPrefab;

    private const float itemHeight = 200f;

    private const float itemDistance = 20f;

    /// <summary>
    /// Twice this value, 20 entries, is the size of the global board built by the queries.
    /// </summary>
    private int limit = 10;

    public Button btnGlobal;

    public Button btnFriend;

    private Button btnCloseSub;

    private List<UserEntry> globalList;

    private List<UserEntry> friendList;

    private long myRank = 0;

    private Song selectedSong;

    private LeaderboardType currLeaderboardType;

    /// <summary>
    /// Caps the first query; a fallback rank equal to it is shown as "999+".
    /// </summary>
    public static int maximumRankLoaded = 999;

    public GameObject objLoading;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        SettingWindow();
        allItems = new List<LeaderboardObject>();

        // Pools 10 row objects up front for Spawn and Recycle in LoadContent.
        itemPrefab.CreatePool(10);
        btnGlobal.onClick.AddListener(BtnGlobal_Click);
        btnFriend.onClick.AddListener(BtnFriend_Click);

        btnCloseSub = window.Find("0.BtnClose").gameObject.GetComponent<Button>();
        // Places the close button 110 units in from the right screen edge, at height 845.
        btnCloseSub.transform.SetLocalPosition(new Vector3(GSetting.ScreenWidth / 2 - 110, 845, 0));
        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);

        // Line1 and Line2 under YourScore are removed from the fade list so the window fade leaves
        // them alone; both images are expected to be in that list.
        int index = aniFade.listImage.IndexOf(window.transform.Find("YourScore").Find("Line1").gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(index);
        index = aniFade.listImage.IndexOf(window.transform.Find("YourScore").Find("Line2").gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(index);
    }

    public void Init(string boardId = "Total")
    {
        // Switching to another board drops the cached global list so it is queried again.
        if (boardId != selectedBoardId)
        {
            globalList = null;
        }
        selectedBoardId = boardId;
        if (boardId != "Total")
        {
            // A song board id is the song's file name without ".mp3".
            selectedSong = SongItemData.Instance.GetSongByPath(boardId + ".mp3");
        }

        // btn_bg_6 marks the active tab: Friends is active when logged in to Facebook, otherwise
        // Global.
        btnGlobal.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
        btnFriend.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");

        if (FB.IsLoggedIn)
        {
            LoadBoardById(LeaderboardType.FRIEND);
        }
        else
        {
            btnGlobal.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");
            btnFriend.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
            LoadBoardById(LeaderboardType.GLOBAL);
        }

        objLoading.SetActive(false);
        UISupport.Instance.header.gameObject.SetActive(false);
        ShowUI();
    }

    /// <summary>
    /// Fills friendList with ten named placeholder entries.
    /// </summary>
    private void CreateTestData()
    {
        friendList = new List<UserEntry>();
        for (int i = 0; i < 10; i++)
        {
            UserEntry item = new UserEntry();
            item.name = "User " + i;
            item.photoUrl = "https://photos.example/avatar.jpg";
            friendList.Add(item);
        }
    }

    private void BtnGlobal_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        btnGlobal.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");
        btnFriend.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
        LoadBoardById(LeaderboardType.GLOBAL);
    }

    private void BtnFriend_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        btnGlobal.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_8");
        btnFriend.gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("btn_bg_6");
        LoadBoardById(LeaderboardType.FRIEND);
    }

    public void AchievementPreLoad()
    {
        selectedBoardId = "Total";
        // The Total score is read from the CoreUser record and is the lower bound of the first
        // query.
        int myScore = CoreUser.instance.user.scores[selectedBoardId];
        globalList = new List<UserEntry>();
        objLoading.SetActive(true);
        long preRank = 0;
        Debug.Log("AchievementPreLoad 1");
        FirebaseSDK.instance.db.Child("LeaderBoards").Child(selectedBoardId).OrderByValue().StartAt(myScore)
        .LimitToFirst(maximumRankLoaded).GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task == null || task.IsFaulted || task.IsCanceled || task.Result == null)
            {
                Debug.Log("IsFaulted");
            }
            else if (task.IsCompleted)
            {
                long rank = 0;
                // The count of entries at or above the player's score, capped at 999, is kept as
                // the fallback rank when the player is not among the kept entries.
                preRank = task.Result.ChildrenCount;
                // Children arrive in ascending score order, and each gets rank count + 1 -
                // position. With 25 children, minIdx is 5, so children 6 to 25 are kept with ranks
                // 20 down to 1.
                long minIdx = task.Result.ChildrenCount - limit * 2;
                foreach (DataSnapshot item in task.Result.Children)
                {
                    rank++;
                    if (rank > minIdx)
                    {
                        UserEntry entry = new UserEntry(item, selectedBoardId, task.Result.ChildrenCount + 1 - rank);
                        globalList.Add(entry);
                    }
                }

                Debug.Log("AchievementPreLoad 2");
                if (globalList.Count < limit * 2)
                {
                    long newRank = globalList.Count;

                    // EndAt(myScore - 1) with LimitToLast takes the highest scores below the
                    // player's, just enough to reach 2 * limit entries.
                    FirebaseSDK.instance.db.Child("LeaderBoards").Child(selectedBoardId).OrderByValue().EndAt(myScore - 1)
                    .LimitToLast(limit * 2 - globalList.Count).GetValueAsync().ContinueWithOnMainThread(task2 =>
                    {
                        Debug.Log("AchievementPreLoad 3");
                        if (task2 == null || task2.IsFaulted || task2.IsCanceled || task2.Result == null)
                        {
                            Debug.Log("AchievementPreLoad 3_0");
                            AchievementPreDataDone(preRank);
                            HandleError(Convert.ToString(task2.Exception));
                        }
                        else if (task2.IsCompleted)
                        {
                            Debug.Log("AchievementPreLoad 3_1");
                            // Ranks continue below the kept entries. With 12 kept and 8 returned,
                            // newRank starts at 20, and the ascending children get 20, 19 and so
                            // on down to 13.
                            newRank += task2.Result.ChildrenCount;
                            foreach (DataSnapshot item in task2.Result.Children)
                            {
                                UserEntry entry = new UserEntry(item, selectedBoardId, newRank);
                                globalList.Add(entry);
                                newRank--;
                            }

                            AchievementPreDataDone(preRank);
                        }
                    });
                }
                else
                {
                    Debug.Log("AchievementPreLoad 4");
                    AchievementPreDataDone(preRank);
                }
            }
        });
    }

    private void AchievementPreDataDone(long _rank)
    {
        Debug.Log("AchievementPreLoad 5");

        // ranks[0] is the global rank and ranks[1] the friend rank taken from the CoreUser record.
        string[] ranks = new string[2];
        for (int i = 0; i < globalList.Count; i++)
        {
            // The player's own entry, matched by auId, overrides the fallback rank.
            if (globalList[i].auId == CoreUser.instance.user.auId)
            {
                _rank = globalList[i].ranks[selectedBoardId];
                break;
            }
        }

        if (_rank == maximumRankLoaded)
        {
            ranks[0] = maximumRankLoaded.ToString() + "+";
        }
        else
        {
            ranks[0] = _rank.ToString();
        }

        friendList = CoreUser.instance.GetFriendList(selectedBoardId);
        ranks[1] = CoreUser.instance.user.ranks[selectedBoardId].ToString();
        AchievementUI.Instance.OnLoadRankingDone(ranks);
    }

    private void LoadBoardById(LeaderboardType type)
    {
        int myScore = 0;
        if (selectedBoardId == "Total")
        {
            lbTitle.text = LocalizationManager.instance.GetString("LEADERBOARD");
            myScore = CoreUser.instance.user.scores[selectedBoardId];
        }
        else
        {
            lbTitle.text = selectedSong.Name;
            // A song board shows the locally stored best score, with negative values shown as 0.
            myScore = PlayerData.Instance.GetSongBestScore(selectedBoardId + ".mp3");
            if (myScore < 0)
            {
                myScore = 0;
            }
        }

        lbMyScore.text = txtScore + myScore;

        if (type == LeaderboardType.FRIEND)
        {
            friendList = CoreUser.instance.GetFriendList(selectedBoardId);
            LoadContent(friendList);
        }
        else if (type == LeaderboardType.GLOBAL)
        {
            // A cached global list is redrawn without querying again.
            if (globalList == null)
            {
                globalList = new List<UserEntry>();
                objLoading.SetActive(true);
                FirebaseSDK.instance.db.Child("LeaderBoards").Child(selectedBoardId).OrderByValue().StartAt(myScore)
                .LimitToFirst(maximumRankLoaded).GetValueAsync().ContinueWithOnMainThread(task =>
                {
                    if (task == null || task.IsFaulted || task.IsCanceled || task.Result == null)
                    {
                        Debug.Log("IsFaulted");
                        globalList = null;
                        objLoading.SetActive(false);
                    }
                    else if (task.IsCompleted && globalList != null)
                    {
                        long rank = 0;
                        long minIdx = task.Result.ChildrenCount - limit * 2;
                        foreach (DataSnapshot item in task.Result.Children)
                        {
                            rank++;
                            if (rank > minIdx)
                            {
                                UserEntry entry = new UserEntry(item, selectedBoardId, task.Result.ChildrenCount + 1 - rank);
                                globalList.Add(entry);
                            }
                        }

                        if (globalList.Count < limit * 2)
                        {
                            long newRank = globalList.Count;

                            FirebaseSDK.instance.db.Child("LeaderBoards").Child(selectedBoardId).OrderByValue().EndAt(myScore - 1)
                            .LimitToLast(limit * 2 - globalList.Count).GetValueAsync().ContinueWithOnMainThread(task2 =>
                            {
                                if (task2 == null || task2.IsFaulted || task2.IsCanceled || task2.Result == null)
                                {
                                    if (task2 != null)
                                    {
                                        HandleError(Convert.ToString(task2.Exception));
                                    }
                                    else
                                    {
                                        HandleError("Task Null");
                                    }
                                }
                                else if (task2.IsCompleted && globalList != null)
                                {
                                    newRank += task2.Result.ChildrenCount;
                                    foreach (DataSnapshot item in task2.Result.Children)
                                    {
                                        UserEntry entry = new UserEntry(item, selectedBoardId, newRank);
                                        globalList.Add(entry);
                                        newRank--;
                                    }
                                }

                                // Runs whether or not the second query succeeded, so the entries
                                // already kept are still drawn.
                                UpdateEntries();
                            });
                        }
                        else
                        {
                            UpdateEntries();
                        }
                    }
                });
            }
            else
            {
                UpdateEntries();
            }
        }
    }

    private void HandleError(string error)
    {
        Debug.Log(error);
    }

    private void UpdateEntries()
    {
        // Counts answered user reads, failed or not; the board is drawn only once the count
        // reaches the list size.
        int itemDone = 0;
        if (globalList == null)
        {
            return;
        }
        // An empty list is drawn at once, since no user read will ever reach the draw step.
        if (globalList.Count == 0)
        {
            LoadContent(globalList);
        }
        foreach (UserEntry entry in globalList)
        {
            FirebaseSDK.instance.db.Child("Users").Child(entry.auId).GetValueAsync().ContinueWithOnMainThread(task =>
            {
                if (task == null || task.IsFaulted || task.IsCanceled || task.Result == null)
                {
                    if (task != null)
                    {
                        HandleError(Convert.ToString(task.Exception));
                    }
                    else
                    {
                        HandleError("Task Null");
                    }
                }
                else if (task.IsCompleted)
                {
                    // Bind refreshes the entry from the Users record; the board score is saved
                    // first and put back so the leaderboard value wins.
                    int savedPoint = entry.scores[selectedBoardId];
                    entry.Bind(task.Result);
                    entry.scores[selectedBoardId] = savedPoint;
                }
                itemDone++;
                if (globalList != null && itemDone == globalList.Count)
                {
                    LoadContent(globalList);
                }
            });
        }
    }

    public void LoadContent(List<UserEntry> listItem)
    {
        // Rows are drawn in ascending rank order, rank 1 first.
        listItem.Sort((x, y) => x.ranks[selectedBoardId].CompareTo(y.ranks[selectedBoardId]));
        // Each row takes (200 + 20) times WidthRatio, never less than the viewport height. With
        // WidthRatio 1, 20 rows and a viewport of 1000, the height is 4400, the content moves to
        // 500 - 2200 = -1700 so its top meets the viewport top, and row i sits at 2100 - 220i.
        float newHeight = (itemHeight + itemDistance) * GSetting.WidthRatio * listItem.Count;

        if (newHeight < viewPort.sizeDelta.y)
        {
            newHeight = viewPort.sizeDelta.y;
        }

        contents.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);

        if (newHeight <= viewPort.sizeDelta.y)
        {
            contents.SetLocalPosition(Vector3.zero);
        }
        else
        {
            contents.SetLocalPosition(new Vector3(0, viewPort.sizeDelta.y / 2 - newHeight / 2, 0));
        }

        float posY = (newHeight - itemHeight * GSetting.WidthRatio) / 2;

        for (int i = 0; i < allItems.Count; i++)
        {
            allItems[i].Recycle();
        }

        allItems.Clear();

        for (int i = 0; i < listItem.Count; i++)
        {
            LeaderboardObject item = itemPrefab.Spawn();
            item.transform.SetParent(contents.transform);
            item.transform.SetScale(Vector3.one * GSetting.WidthRatio);
            item.transform.SetLocalPosition(new Vector3(0, posY - i * (itemHeight + itemDistance) * GSetting.WidthRatio, 0));
            item.itemInfor = listItem[i];
            item.Init(i, selectedBoardId);

            allItems.Add(item);
        }

        objLoading.SetActive(false);
    }

    public void BtnCloseSub_Click()
    {
        for (int i = 0; i < allItems.Count; i++)
        {
            allItems[i].Recycle();
        }

        allItems.Clear();

        UISupport.Instance.header.gameObject.SetActive(true);

        // Clearing globalList makes the next open query again and makes pending callbacks stop at
        // their null checks.
        if (globalList != null)
        {
            globalList.Clear();
            globalList = null;
        }

        objLoading.SetActive(false);

        BtnClose_Click();
    }

    public void SetProfilePhoto(string url)
    {
        LoadAvatar(window.Find("YourScore/Avatar/Mask/Pic").gameObject.GetComponent<RawImage>(), url, 0);
    }

    public void LoadAvatar(RawImage image, string url, int id)
    {
        StartCoroutine(_LoadAvatar(image, url, id));
    }

    IEnumerator _LoadAvatar(RawImage image, string url, int id)
    {
        // Waiting id * 0.1 seconds staggers the downloads when several avatars load together.
        yield return new WaitForSeconds(id * 0.1f);

        WWW www = new WWW(url);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else if (image)
        {
            image.texture = www.texture;
        }
        www.Dispose();
    }
}
