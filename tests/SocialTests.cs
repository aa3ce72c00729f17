/*
 * Exercises Facebook login, cloud backup and restore, leaderboards and the achievements window
 * from the player's side, reading and seeding the Firebase Realtime Database directly. The tree
 * used is Users/{auId} for name, fbId, score, createdDate and gameData; Links/{fbId} for the auId
 * linked to a Facebook id; and LeaderBoards/{board}/{auId}, where Total is the overall board and a
 * song's name is that song's board. The Facebook identity comes from FacebookStandIn's environment
 * variables, and friends come from its FriendIds, both set in the constructor and cleared in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using Facebook.Unity;
using Firebase.Database;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Facebook login, cloud save and leaderboards, through CoreUser, LeaderboardUI and AchievementUI on the
// Facebook and Firebase stand-ins. The stand-in database is one per process: each test clears it first.
public class SocialTests : GameTest
{
    /// <summary>
    /// The song's file name without .mp3; the same string names its leaderboard, as in
    /// LeaderBoards/{Song}/{auId}.
    /// </summary>
    const string Song = "CantSlowDown_ReaktorProductions";
    static DatabaseReference Db => FirebaseDatabase.DefaultInstance.RootReference;
    /// <summary>
    /// Data folders made by StartAtHomeOnAnotherPhone, deleted in Dispose.
    /// </summary>
    readonly List<string> otherFolders = new List<string>();

    public SocialTests()
    {
        Db.RemoveValueAsync();
        FacebookStandIn.FriendIds.Clear();
        // xUnit builds a new instance for each test, so every test signs in as id 1001 named Ana
        // unless it changes these variables.
        Environment.SetEnvironmentVariable(FacebookStandIn.UserIdVariable, "1001");
        Environment.SetEnvironmentVariable(FacebookStandIn.UserNameVariable, "Ana");
    }

    public override void Dispose()
    {
        // Environment variables are process-wide, so clearing them keeps later test classes from
        // signing in as Ana.
        Environment.SetEnvironmentVariable(FacebookStandIn.UserIdVariable, null);
        Environment.SetEnvironmentVariable(FacebookStandIn.UserNameVariable, null);
        FacebookStandIn.FriendIds.Clear();
        base.Dispose();
        // Folders are deleted after base.Dispose, and an IOException such as a locked file is
        // swallowed so that cleanup does not fail the test.
        foreach (string folder in otherFolders)
            try { Directory.Delete(folder, true); } catch (IOException) { }
    }

    /// <summary>
    /// .Result blocks until the read completes. Firebase gives null for a missing path and returns
    /// whole numbers as long, hence 0L and similar values in the asserts.
    /// </summary>
    static object Read(string path) => Db.Child(path).GetValueAsync().Result.Value;

    /// <summary>
    /// UpdateChildrenAsync with a slash path writes only that leaf and keeps its siblings, so
    /// successive seeds add up.
    /// </summary>
    static void Seed(string path, object value) =>
        Db.UpdateChildrenAsync(new Dictionary<string, object> { { path, value } });

    // A player already in the cloud: name, Facebook link, scores on the boards.
    static void SeedPlayer(string auId, string name, string fbId, Dictionary<string, int> scores)
    {
        // With a null fbId the player has no Links entry, so the player can appear on global
        // boards but cannot be found as a friend.
        Seed("Users/" + auId + "/name", name);
        if (fbId != null)
        {
            Seed("Users/" + auId + "/fbId", fbId);
            Seed("Links/" + fbId, auId);
        }
        foreach (var score in scores)
        {
            // Each score goes both to the player's own score node and to that board's entry.
            Seed("Users/" + auId + "/score/" + score.Key, score.Value);
            Seed("LeaderBoards/" + score.Key + "/" + auId, score.Value);
        }
    }

    // The same player on another phone: a new install on a data folder of its own, past the tutorial, in Home.
    void StartAtHomeOnAnotherPhone()
    {
        // A random folder name keeps this phone's save apart from dataFolder and from other tests.
        string folder = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        otherFolders.Add(folder);
        // The new install first reaches the Game scene; after PlayerPrefs are saved, a second boot
        // on the same folder reaches Home, each on a freshly reset engine.
        foreach (Func<bool> start in new Func<bool>[] { () => Boot(Scenes.Game), () => Boot(Scenes.Home) })
        {
            Engine.Reset();
            Engine.DataFolder = folder;
            Scenes.Register();
            Assert.True(start(), "still in " + ActiveScene);
            PlayerPrefs.Save();
        }
        Engine.Step(Fps);
    }

    // The Facebook button of the achievements window, until the friends are loaded.
    static void LogInFromAchievements()
    {
        HomeController.Instance.btnAchievement.onClick.Invoke();
        Engine.Step(Fps / 2);
        Assert.True(AchievementUI.Instance.btnFacebookLogin.gameObject.activeSelf);
        AchievementUI.Instance.btnFacebookLogin.onClick.Invoke();
        // The wait ends on CoreUser's loadedFriend flag, the last step of the login that the tests
        // rely on.
        Assert.True(Engine.RunUntil(() => CoreUser.instance.loadedFriend, 5 * Fps), "friends never loaded");
        Engine.Step(Fps / 2);
    }

    // The song's row in Home's list.
    static SongObject SongCard() => HomeController.Instance.allSongItem
        .First(s => s.objectType == 0 && s.songInfor != null && s.songInfor.Path == Song + ".mp3");

    // The rows the leaderboard shows, top to bottom.
    static List<LeaderboardObject> Rows() =>
        LeaderboardUI.Instance.contents.GetComponentsInChildren<LeaderboardObject>()
            .OrderByDescending(row => row.transform.localPosition.y).ToList();

    static string Label(LeaderboardObject row, string child) => row.transform.Find(child).GetComponent<Text>().text;

    /// <summary>
    /// gameData is stored as one JSON string. MiniJSON turns it into a dictionary with whole
    /// numbers as long, hence the long casts and 777L in the asserts.
    /// </summary>
    static Dictionary<string, object> GameData(string auId) =>
        (Dictionary<string, object>)Json.Deserialize((string)Read("Users/" + auId + "/gameData"));

    [Fact]
    public void FirstLoginCreatesAndBacksUpTheCloudProfileRewardsAndLoadsFriends()
    {
        // Bo is in the cloud, linked to 2002. Friend 3003 has no Links entry, so only Bo can be
        // found among the friends.
        SeedPlayer("bo-uid", "Bo", "2002", new Dictionary<string, int> { { "Total", 500 } });
        FacebookStandIn.FriendIds.Add("2002");
        FacebookStandIn.FriendIds.Add("3003");
        StartAtHome();
        int diamonds = PlayerData.Instance.Diamond;
        // Before login the song card hides its ranking button.
        Assert.False(SongCard().transform.Find("BtnRanking").gameObject.activeSelf);

        LogInFromAchievements();

        UserEntry me = CoreUser.instance.user;
        Assert.Equal("Ana", me.name);
        Assert.Equal("1001", me.fbId);
        Assert.Equal("Ana", Read("Users/" + me.auId + "/name"));
        Assert.Equal("1001", Read("Users/" + me.auId + "/fbId"));
        Assert.Equal(me.auId, Read("Links/1001"));
        // A new profile starts at 0 on the Total board.
        Assert.Equal(0L, Read("LeaderBoards/Total/" + me.auId));
        Assert.NotNull(Read("Users/" + me.auId + "/createdDate"));
        // The first backup holds this phone's diamonds under the PlayerDiamond key.
        Assert.Equal((long)diamonds, GameData(me.auId)["PlayerDiamond"]);
        // The first login unlocks its achievement, to claim in the window (which shows the player now).
        Assert.Equal(1, AchievementData.GetInt(AchievementType.FIRST_CONNECT_SOCIAL));
        Assert.Contains(1, PlayerData.Instance.UnlockedAchievement);
        Assert.True(AchievementUI.Instance.objRanking.activeSelf);
        Assert.Equal("Ana", AchievementUI.Instance.lbName.text);
        // Home shows the claim and the songs' boards.
        Assert.True(HomeController.Instance.achievementClaimDot.activeSelf);
        Assert.True(SongCard().transform.Find("BtnRanking").gameObject.activeSelf);
        // Friends from /me/friends through Links (one never played), ranked with the player.
        List<UserEntry> friends = CoreUser.instance.GetFriendList("Total");
        // Ranked on Total, Bo's 500 beats Ana's 0, which gives ranks 1 and 2.
        Assert.Equal(new[] { "Bo", "Ana" }, friends.Select(u => u.name));
        Assert.Equal(new long[] { 1, 2 }, friends.Select(u => u.ranks["Total"]));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PauseBacksUpTheSaveAndALoginOnAnotherPhoneRestoresIt()
    {
        StartAtHome();
        LogInFromAchievements();
        string auId = CoreUser.instance.user.auId;
        PlayerData.Instance.SetIntValue("PlayerGold", 777);
        PlayerData.Instance.SetSongScore(Song + ".mp3", 0.5f, 2, 420);
        AchievementData.SetInt(AchievementType.SHARE_SONG, 1);

        // Pausing triggers the backup, which is read back from gameData straight away.
        Engine.Pause(true);
        Dictionary<string, object> backup = GameData(auId);
        Assert.Equal(777L, backup["PlayerGold"]);
        // SongScore is text in which an entry joins the file name, the two values and the score
        // with commas, as SetSongScore was given them.
        Assert.Contains(Song + ".mp3,0.5,2,420", (string)backup["SongScore"]);

        StartAtHomeOnAnotherPhone();
        // The other phone starts with its own save, so its gold is not yet 777.
        Assert.NotEqual(777, PlayerData.Instance.Gold);
        LogInFromAchievements();

        // The same Facebook id leads through Links to the same auId, and its backup is restored.
        Assert.Equal(auId, CoreUser.instance.user.auId);
        Assert.Equal(777, PlayerData.Instance.Gold);
        Assert.Equal(420, PlayerData.Instance.GetSongBestScore(Song + ".mp3"));
        Assert.Equal(1, AchievementData.GetInt(AchievementType.SHARE_SONG));
        // The restored phone backs up the same save.
        Engine.Pause(true);
        Dictionary<string, object> again = GameData(auId);
        // Every key of the first backup must come back equal; keys found only in the second backup
        // are not checked.
        foreach (var pair in backup)
            Assert.True(Equals(pair.Value, again[pair.Key]), pair.Key + ": " + pair.Value + " then " + again[pair.Key]);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ALoggedInPlayerIsSignedInAgainAtTheNextStartAndKeepsTheSaveOfThisPhone()
    {
        StartAtHome();
        LogInFromAchievements();
        string auId = CoreUser.instance.user.auId;
        PlayerData.Instance.SetIntValue("PlayerGold", 555);
        PlayerData.Instance.SetSongScore(Song + ".mp3", 0.5f, 1, 40);
        // Saving first keeps the edited gold and score on disk for the boot below.
        PlayerPrefs.Save();

        // Reset, DataFolder, Register and Boot start the game again on this phone's own folder.
        Engine.Reset();
        Engine.DataFolder = dataFolder;
        Scenes.Register();
        Assert.True(Boot(Scenes.Home));
        Assert.True(Engine.RunUntil(() => CoreUser.instance.loadedFriend, 5 * Fps), "friends never loaded");
        Engine.Step(Fps);

        // No tap: the kept session signs in; the cloud save (gold 200) is not restored over this phone's.
        Assert.Equal(auId, CoreUser.instance.user.auId);
        Assert.Equal(555, PlayerData.Instance.Gold);
        // The cloud save stays as the first login left it: it is not pulled over the phone's 555,
        // and it is not overwritten with 555 either.
        Assert.NotEqual(555L, GameData(auId)["PlayerGold"]);
        // The profile's scores are brought up to date.
        Assert.Equal(40L, Read("LeaderBoards/Total/" + auId));
        // Both boards get 40, because Total sums the best scores and this is the only song scored.
        Assert.Equal(40L, Read("LeaderBoards/" + Song + "/" + auId));
        Assert.True(SongCard().transform.Find("BtnRanking").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LeaderboardsRankThePlayerAmongGlobalAndFriendsScoresPerBoard()
    {
        // Totals are Cy 900, Bo 500, Ana 300, Di 200, Ed 100 and Fi 50, so Ana is third overall;
        // among friends only Bo is above her, so she is second.
        SeedPlayer("p900", "Cy", null, new Dictionary<string, int> { { "Total", 900 }, { Song, 1000 } });
        SeedPlayer("bo-uid", "Bo", "2002", new Dictionary<string, int> { { "Total", 500 }, { Song, 400 } });
        SeedPlayer("p200", "Di", null, new Dictionary<string, int> { { "Total", 200 }, { Song, 250 } });
        SeedPlayer("p100", "Ed", null, new Dictionary<string, int> { { "Total", 100 } });
        SeedPlayer("p50", "Fi", null, new Dictionary<string, int> { { "Total", 50 } });
        FacebookStandIn.FriendIds.Add("2002");
        StartAtHome();
        // Ana's only score, 300 on the song, is also her Total.
        PlayerData.Instance.SetSongScore(Song + ".mp3", 0.5f, 1, 300);

        LogInFromAchievements();
        AchievementUI.Instance.btnCloseSub.onClick.Invoke();
        Engine.Step(Fps / 2);
        // The achievements header, opened again with the friends loaded: third of all, second among friends.
        HomeController.Instance.btnAchievement.onClick.Invoke();
        // The rank labels read - until the ranks load, so the test waits for that text to change.
        Assert.True(Engine.RunUntil(() => AchievementUI.Instance.lbRankGlobal.text != "-", Fps));
        Assert.Equal("3", AchievementUI.Instance.lbRankGlobal.text);
        Assert.Equal("2", AchievementUI.Instance.lbRankFriend.text);
        AchievementUI.Instance.btnCloseSub.onClick.Invoke();
        Engine.Step(Fps / 2);

        // A song's board: friends first, then everyone on that song (not the Total entries the header loaded).
        SongCard().transform.Find("BtnRanking").GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps / 2);
        // The title shows the song's display name, not its file name.
        Assert.Equal("Can't Slow Down", LeaderboardUI.Instance.lbTitle.text);
        Assert.Equal(new[] { "Bo", "Ana" }, Rows().Select(r => Label(r, "Name")));
        LeaderboardUI.Instance.btnGlobal.onClick.Invoke();
        // Global rows load over several frames, so the test waits on the row count.
        Assert.True(Engine.RunUntil(() => Rows().Count == 4, Fps), "rows: " + string.Join(",", Rows().Select(r => Label(r, "Name"))));
        Assert.Equal(new[] { "Cy", "Bo", "Ana", "Di" }, Rows().Select(r => Label(r, "Name")));
        Assert.Equal(new[] { "Score: 1000", "Score: 400", "Score: 300", "Score: 250" }, Rows().Select(r => Label(r, "Score")));
        Assert.Equal(new long[] { 1, 2, 3, 4 }, Rows().Select(r => r.itemInfor.ranks[Song]));
        // The Id label shows the rank followed by a dot.
        Assert.Equal("4.", Label(Rows()[3], "Id"));
        LeaderboardUI.Instance.BtnCloseSub_Click();
        Engine.Step(Fps / 2);

        // The Total board from the achievements window.
        HomeController.Instance.btnAchievement.onClick.Invoke();
        Engine.Step(Fps / 2);
        AchievementUI.Instance.btnRanking.onClick.Invoke();
        Engine.Step(Fps / 2);
        // The Total board shows the player's own score of 300 above the rows.
        Assert.Equal("Score : 300", LeaderboardUI.Instance.lbMyScore.text);
        Assert.Equal(new[] { "Bo", "Ana" }, Rows().Select(r => Label(r, "Name")));
        LeaderboardUI.Instance.btnGlobal.onClick.Invoke();
        // Ed and Fi have only Total scores, so they appear here but not on the song's board.
        Assert.True(Engine.RunUntil(() => Rows().Count == 6, Fps), "rows: " + Rows().Count);
        Assert.Equal(new[] { "Cy", "Bo", "Ana", "Di", "Ed", "Fi" }, Rows().Select(r => Label(r, "Name")));
        Assert.Equal(new long[] { 1, 2, 3, 4, 5, 6 }, Rows().Select(r => r.itemInfor.ranks["Total"]));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASongsGlobalBoardWithNoScoresYetStopsLoadingAndShowsNoRows()
    {
        StartAtHome();
        LogInFromAchievements();
        AchievementUI.Instance.btnCloseSub.onClick.Invoke();
        Engine.Step(Fps / 2);

        SongCard().transform.Find("BtnRanking").GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps / 2);
        LeaderboardUI.Instance.btnGlobal.onClick.Invoke();
        // The loading indicator is on right after the tap and must turn off even though the song's
        // board has no entries.
        Assert.True(LeaderboardUI.Instance.objLoading.activeSelf);
        Assert.True(Engine.RunUntil(() => !LeaderboardUI.Instance.objLoading.activeSelf, Fps), "still loading");
        Assert.Empty(Rows());
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// First throws if no shown row has that Id.
    /// </summary>
    static AchievementObject AchievementRow(int id) =>
        AchievementUI.Instance.contents.GetComponentsInChildren<AchievementObject>().First(a => a.itemInfor.Id == id);

    /// <summary>
    /// Invokes the click of the named child button under a row, the same direct call as the other
    /// taps.
    /// </summary>
    static void Tap(Component row, string button) => row.transform.Find(button).GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void AchievementsWindowShowsProgressAndClaimsCurrencyAndBallRewards()
    {
        StartAtHome();
        LogInFromAchievements();
        int diamonds = PlayerData.Instance.Diamond;

        // The login's achievement: done 1/1, its 5 diamonds fly to the header.
        Assert.Equal("1/1", AchievementRow(1).transform.Find("LbLockStatus").GetComponent<Text>().text);
        // Achievement 2 is not yet met, so its claim button stays hidden.
        Assert.Equal("0/1", AchievementRow(2).transform.Find("LbLockStatus").GetComponent<Text>().text);
        Assert.False(AchievementRow(2).transform.Find("BtnClaim").gameObject.activeSelf);
        Tap(AchievementRow(1), "BtnClaim");
        // The diamonds are credited on the tap itself, before any frame is stepped; the header
        // label catches up later.
        Assert.Equal(diamonds + 5, PlayerData.Instance.Diamond);
        Assert.Contains(1, PlayerData.Instance.ReceivedAchievement);
        Assert.True(AchievementRow(1).transform.Find("Done").gameObject.activeSelf);
        Assert.False(AchievementRow(1).transform.Find("BtnClaim").gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => UISupport.Instance.lbDiamon.text == (diamonds + 5).ToString(), 3 * Fps));

        // The special row sends the player to rate the game, and its reward can be claimed.
        Tap(AchievementRow(3), "BtnSpecial");
        // OpenedURLs lists what the game opened, and the app URL must be among the entries.
        Assert.Contains(UISupport.GetAppUrl(), Application.OpenedURLs);
        Assert.True(AchievementRow(3).transform.Find("BtnClaim").gameObject.activeSelf);

        // A ball reward: 30 stars collected, claimed in the window opened again.
        AchievementData.SetInt(AchievementType.TOTAL_STAR, 30);
        AchievementUI.Instance.btnCloseSub.onClick.Invoke();
        Engine.Step(Fps / 2);
        HomeController.Instance.btnAchievement.onClick.Invoke();
        Engine.Step(Fps / 2);
        Assert.Equal("30/30", AchievementRow(6).transform.Find("LbLockStatus").GetComponent<Text>().text);
        Assert.DoesNotContain(5, PlayerData.Instance.UnlockedBall);
        Tap(AchievementRow(6), "BtnClaim");
        Engine.Step(Fps);
        // The reward is ball 5, which is shown in the ReceiveSpecial popup.
        Assert.Contains(5, PlayerData.Instance.UnlockedBall);
        Assert.True(ReceiveSpecial.instance != null && ReceiveSpecial.instance.window.gameObject.activeSelf);
        Assert.Contains(6, PlayerData.Instance.ReceivedAchievement);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnAchievementWhoseRewardIsASongUnlocksThatSong()
    {
        // The achievement table online rewards rating the game with the song of level 2.
        string table = Path.Combine(dataFolder, "achievements.csv");
        // A one-row table after its header: achievement 3 has condition RATE_FIVE_STAR with value
        // 1, and a SONG reward with Earn 2, which the asserts expect as
        // NeonLights_EvvezoMusic.mp3.
        File.WriteAllText(table, "Id,Name,Condition,ConditionValue,EarnType,Earn\n3,Rate us five stars,RATE_FIVE_STAR,1,SONG,2\n");
        RemoteConfig("{\"AchievementConfigPath\": \"" + table + "\"}");
        StartAtHome();
        HomeController.Instance.btnAchievement.onClick.Invoke();
        Engine.Step(Fps / 2);
        // The special button meets the rate condition, so the claim is ready with no frames
        // stepped.
        Tap(AchievementRow(3), "BtnSpecial");
        Assert.DoesNotContain("NeonLights_EvvezoMusic.mp3", PlayerData.Instance.UnlockedLevel);
        Tap(AchievementRow(3), "BtnClaim");
        Assert.Contains("NeonLights_EvvezoMusic.mp3", PlayerData.Instance.UnlockedLevel);
        Assert.Contains(3, PlayerData.Instance.ReceivedAchievement);
        // Home's list offers the song to play, not to buy.
        SongObject row = HomeController.Instance.allSongItem.First(r => r.songInfor != null && r.songInfor.Path == "NeonLights_EvvezoMusic.mp3");
        Assert.True(row.transform.Find("BtnPlay").gameObject.activeSelf);
        Assert.False(row.transform.Find("BtnUnlock").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    // A song's chart (three rows of balls: the middle lane's, then the middle lane's, then the left lane's) and its
    // audio in the data folder's Songs/, as FileDownloader keeps them.
    void KeepSongFiles()
    {
        // Each tuple is (timeAppear, stringIndex), while noteOrder and nodeID take the tuple's
        // index; the first note, for example, is noteOrder 0, timeAppear 1, stringIndex 1.
        string track = "[" + string.Join(",", new[] { (1, 1), (2, 0), (3, 4), (5, 1), (6, 4), (8, 1) }.Select((n, i) =>
            "{\"noteOrder\":" + i + ",\"timeAppear\":" + n.Item1 + ",\"duration\":0,\"type\":\"tap\",\"nodeID\":" + i +
            ",\"stringIndex\":" + n.Item2 + ",\"isSlash\":false,\"isShake\":false,\"numberNoteID\":0}")) + "]";
        string songs = Path.Combine(dataFolder, "Songs");
        Directory.CreateDirectory(songs);
        // The same track serves all three difficulties: easy, normal and advance.
        File.WriteAllText(Path.Combine(songs, Song + ".bin"), "{\"easy\":" + track + ",\"normal\":" + track + ",\"advance\":" + track + "}");
        File.WriteAllBytes(Path.Combine(songs, Song + ".mp3"), new byte[6 * 1024]);
    }

    [Fact]
    public void ARunsEndPutsTheBestAndTotalScoresOnTheBoards()
    {
        StartAtHome();
        // Scores of 2 and 20 make a Total of 22 at login, which is checked below.
        PlayerData.Instance.SetSongScore(Song + ".mp3", 0.1f, 0, 2);
        PlayerData.Instance.SetSongScore("NeonLights_EvvezoMusic.mp3", 0.5f, 1, 20);
        LogInFromAchievements();
        string auId = CoreUser.instance.user.auId;
        Assert.Equal(22L, Read("LeaderBoards/Total/" + auId));
        AchievementUI.Instance.btnCloseSub.onClick.Invoke();
        KeepSongFiles();

        HomeController.Instance.PlaySong(Song + ".mp3", true);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game && InfiniteRun.Instance != null
            && InfiniteRun.Instance.currPosition > 0 && GameController.Instance.btnPlay.gameObject.activeSelf, 10 * Fps));
        // The mouse is pressed at screen point (540, 300) for one frame and then released, a
        // single tap.
        Input.mousePosition = new Vector3(540f, 300f, 0f);
        Input.PressMouseButton(0);
        Engine.Step(1);
        Input.ReleaseMouseButton(0);
        // The ball keeps the middle lane until it meets a ball of another colour; "Next" leads to the end screen.
        Assert.True(Engine.RunUntil(() => GameController.Instance.btnNextAction.gameObject.activeSelf, 10 * Fps));
        // A score above 2 beats the old best on this song, so the boards must take the new score.
        int score = GameController.Instance.GetScore();
        Assert.True(score > 2, "score " + score);
        GameController.Instance.btnNextAction.onClick.Invoke();
        Engine.Step(Fps / 2);

        Assert.True(EndGame.Instance.window.gameObject.activeSelf);
        Assert.Equal((long)score, Read("LeaderBoards/" + Song + "/" + auId));
        // Total becomes the new song score plus the other song's 20, because the best scores are
        // summed.
        Assert.Equal(score + 20L, Read("LeaderBoards/Total/" + auId));
        Assert.Equal((long)score, Read("Users/" + auId + "/score/" + Song));
        Assert.Equal(score + 20L, Read("Users/" + auId + "/score/Total"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WithManyPlayersAboveTheGlobalBoardShowsTheTopTwentyAndTheHeaderThePlayersRank()
    {
        // P1 to P22 score from 999 down to 978, all above Ana's 300, and Low at 10 is below her,
        // so she ranks 23rd.
        for (int i = 1; i <= 22; i++)
            SeedPlayer("p" + i, "P" + i, null, new Dictionary<string, int> { { "Total", 1000 - i } });
        SeedPlayer("low", "Low", null, new Dictionary<string, int> { { "Total", 10 } });
        StartAtHome();
        PlayerData.Instance.SetSongScore(Song + ".mp3", 0.5f, 1, 300);
        LogInFromAchievements();
        AchievementUI.Instance.btnCloseSub.onClick.Invoke();
        Engine.Step(Fps / 2);

        HomeController.Instance.btnAchievement.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => AchievementUI.Instance.lbRankGlobal.text != "-", Fps));
        Assert.Equal("23", AchievementUI.Instance.lbRankGlobal.text);
        // No friends are set, so she is first among friends.
        Assert.Equal("1", AchievementUI.Instance.lbRankFriend.text);
        AchievementUI.Instance.btnRanking.onClick.Invoke();
        Engine.Step(Fps / 2);
        // The friends board holds only Ana.
        Assert.Equal(new[] { "Ana" }, Rows().Select(r => Label(r, "Name")));
        LeaderboardUI.Instance.btnGlobal.onClick.Invoke();
        // The global board stops at 20 rows, P1 to P20, although 24 players have a Total.
        Assert.True(Engine.RunUntil(() => Rows().Count == 20, Fps), "rows: " + Rows().Count);
        Assert.Equal(Enumerable.Range(1, 20).Select(i => "P" + i), Rows().Select(r => Label(r, "Name")));
        Assert.Equal(Enumerable.Range(1, 20).Select(i => (long)i), Rows().Select(r => r.itemInfor.ranks["Total"]));
        Assert.Equal("20.", Label(Rows()[19], "Id"));
        Assert.Empty(Engine.Exceptions);
    }
}
