/*
 * Drives the home scene through the game's own controllers and checks what the player would see
 * and what gets saved: song list rows, PlayerPrefs keys, achievement counters, lives, the active
 * scene and the end screen. Tests that download songs first point remote config's song mirrors at
 * SongServer, a local HTTP listener on a background thread. They then read the server's request
 * log to count how often each mirror was asked. The server lives in the server field, later
 * ServeSongs calls in the same test reuse it, Restart clears its log and Dispose shuts it down.
 * Every test ends by asserting that Engine.Exceptions stayed empty.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The home screen as a returning player meets it in "1.Home": the song list and its rows, playing, unlocking and
// trying songs, Let's Go, the tabs, the daily reward, settings, lives and the Back key.
public class HomeTests : GameTest
{
    /// <summary>
    /// Song paths as they appear in the song list. Each test finds its row by this exact path. The
    /// other constants are the rows the tests expect to carry play, gold, diamond, life and ad
    /// unlock buttons, the note-event song and the coming-soon song.
    /// </summary>
    const string Tutorial = "Unity_TheFatRat_Tutorial.mp3";
    const string FreeSong = "CantSlowDown_ReaktorProductions.mp3";
    const string GoldSong = "NeonLights_EvvezoMusic.mp3";
    const string DiamondSong = "OceanDrive_EvvezoMusic.mp3";
    const string LiveSong = "Skyline_EvvezoMusic.mp3";
    const string AdsSong = "Firefly_EvvezoMusic.mp3";
    const string NoteSong = "JingleBells_JAMStudio.mp3";
    const string SoonSong = "Aurora_EvvezoMusic.mp3";

    /// <summary>
    /// Created lazily by ServeSongs or directly by a test. It stays null in tests that never
    /// download, which is why Dispose and Restart use ?..
    /// </summary>
    SongServer server;

    public override void Dispose()
    {
        // Stops the listener before the base teardown, so its thread leaves GetContext and exits.
        server?.Dispose();
        base.Dispose();
    }

    // The song mirrors of remote config point at a server of the test's own, which answers every song with the
    // tutorial's files; other remote values are added as given.
    void ServeSongs(string extraConfig = "", bool firstMirrorDown = false, bool allMirrorsDown = false)
    {
        // Keeps an existing server, so a test that made one first, or calls ServeSongs twice,
        // keeps the same URL, request log and TableDown flag.
        server = server ?? new SongServer();
        // Example: with firstMirrorDown, mirrors 1 to 3 become .../down/, .../songs/ and
        // .../songs/. With allMirrorsDown, all three point at .../down/, which the server answers
        // with 404.
        string mirror1 = server.Url + (firstMirrorDown || allMirrorsDown ? "down/" : "songs/");
        string mirror2 = server.Url + (allMirrorsDown ? "down/" : "songs/");
        // Mirror 3 always repeats mirror 2. extraConfig is spliced in as further top-level JSON
        // members, so it must be key-value pairs without surrounding braces, as NoteEvent returns.
        RemoteConfig("{\"SongPath\": {\"1\": \"" + mirror1 + "\", \"2\": \"" + mirror2 + "\", \"3\": \"" + mirror2 + "\"}"
            + (extraConfig.Length > 0 ? ", " + extraConfig : "") + "}");
    }

    /// <summary>
    /// Read on each use, since a scene reload replaces the controller and a cached reference would
    /// point at the old one.
    /// </summary>
    static HomeController Home => HomeController.Instance;

    /// <summary>
    /// Only song rows (objectType 0 with song data) match. It returns null when no pooled row
    /// currently shows that song, which is how the tests tell that a song lies outside the pooled
    /// part of the list.
    /// </summary>
    static SongObject Row(string path) =>
        Home.allSongItem.FirstOrDefault(r => r.objectType == 0 && r.songInfor != null && r.songInfor.Path == path);

    /// <summary>
    /// The name may be a path such as "BtnUnlock/value". A missing child makes Find return null,
    /// and the .gameObject access then throws, failing the test.
    /// </summary>
    static GameObject Part(SongObject row, string name) => row.transform.Find(name).gameObject;

    /// <summary>
    /// Invokes the button's listeners directly, without any pointer event, so the click reaches the
    /// listeners whether or not the button is interactable.
    /// </summary>
    static void Tap(SongObject row, string button) => Part(row, button).GetComponent<Button>().onClick.Invoke();

    /// <summary>
    /// activeSelf reads the part's own flag only, so an inactive parent does not make this false.
    /// </summary>
    static bool Shown(SongObject row, string name) => Part(row, name).activeSelf;

    // Quits and starts the game again on the same save; lands in Home.
    protected override void Restart()
    {
        // The request log is emptied first so that counts taken after a restart only see the new
        // run. TableDown and the URL carry over.
        server?.Reset();
        base.Restart();
    }

    /// <summary>
    /// Takes local midnight daysAgo days back, converts it with the game's own DTimeToUTime and
    /// formats it as the string the daily-reward keys are written with here. Day(1) is yesterday.
    /// </summary>
    static string Day(int daysAgo) => PlayerData.DTimeToUTime(DateTime.Today.AddDays(-daysAgo)).ToString();

    [Fact]
    public void TheSongListShowsEachSongsStateAndScrollingReusesThePooledRows()
    {
        // Zero unlocked levels are needed, so the note event is on from the start and its banner
        // takes the first row.
        RemoteConfig("{\"MusicEventAfterUnlockedLevelCount\": 0}");
        StartAtHome();
        PlayerData.Instance.UnlockLevel(GoldSong);
        // The arguments are percent 0.8, 2 stars and best score 120, in the order that
        // GetSongPercent, GetSongStar and GetSongBestScore read back in the next test.
        PlayerData.Instance.SetSongScore(GoldSong, 0.8f, 2, 120);
        // Rebuilds the rows so they reflect the unlock and score set just before.
        Home.LoadSong(false);

        // The note event runs: its banner heads the list, the songs follow.
        Assert.True(GSetting.isEventNote);
        SongObject banner = Home.allSongItem.Single(r => r.name == "song-0");
        Assert.Equal((int)ObjectType.EVENT_NOTE, banner.objectType);
        Assert.True(Shown(banner, "ObjNoteEvent"));
        Assert.False(Shown(banner, "BtnPlay"));
        // Seven pooled rows exist at the top of the list, the banner included.
        Assert.Equal(7, Home.allSongItem.Count);

        // A free song unlocks itself.
        Assert.Contains(FreeSong, PlayerData.Instance.UnlockedLevel);
        Assert.True(Shown(Row(FreeSong), "BtnPlay"));
        Assert.False(Shown(Row(FreeSong), "BtnUnlock"));
        // An unlocked song shows the stars of its saved score.
        SongObject gold = Row(GoldSong);
        Assert.True(Shown(gold, "BtnPlay"));
        Assert.True(Shown(gold, "Stars"));
        // Two stars out of three: the first two images are bright and the third is gray.
        Assert.Equal(new[] { "star_home_bright", "star_home_bright", "star_home_gray" },
            Enumerable.Range(0, 3).Select(i => Part(gold, "Stars").transform.GetChild(i).GetComponent<Image>().sprite.name));
        // Priced songs show their price and currency, with the try button where the song allows it.
        SongObject diamond = Row(DiamondSong);
        Assert.False(Shown(diamond, "BtnPlay"));
        Assert.True(Shown(diamond, "BtnUnlock"));
        Assert.True(Shown(diamond, "BtnTry"));
        // The diamond price is 20. The live song costs 3 lives, which the unlock theory below also
        // relies on.
        Assert.Equal("20", Part(diamond, "BtnUnlock/value").GetComponent<Text>().text);
        Assert.Equal("icon_diamond", Part(diamond, "BtnUnlock/icon").GetComponent<Image>().sprite.name);
        Assert.Equal("icon_live", Part(Row(LiveSong), "BtnUnlock/icon").GetComponent<Image>().sprite.name);
        Assert.Equal("3", Part(Row(LiveSong), "BtnUnlock/value").GetComponent<Text>().text);
        // A song unlocked by an ad; further down, the event song bought with notes and the one coming soon.
        Assert.True(Shown(Row(AdsSong), "BtnUnlockAds"));
        Assert.False(Shown(Row(AdsSong), "BtnUnlock"));
        // These are null because the songs lie below the pooled rows at the top, not because they
        // are absent from the list.
        Assert.Null(Row(NoteSong));
        Assert.Null(Row(SoonSong));

        // Scrolling down to the end: the rows that leave the view go back to the pool and come back for the last songs.
        var rowsBefore = Home.allSongItem.ToList();
        RectTransform content = Home.levelScroll.transform.Find("Viewport/Content").GetComponent<RectTransform>();
        // The content is moved and then normalizedPosition is set to 0, the bottom of a vertical
        // ScrollRect, so the list sees its end reached.
        content.localPosition = new Vector3(0, 1300f, 0);
        Home.levelScroll.normalizedPosition = new Vector2(0f, 0f);

        SongObject soon = Row(SoonSong);
        Assert.NotNull(soon);
        Assert.Contains(soon, rowsBefore);
        // Rows are named by list index, with the banner as song-0, so song-8 is the ninth entry.
        Assert.Equal("song-8", soon.name);
        Assert.True(Shown(Row(NoteSong), "NoteEvent"));
        Assert.True(Shown(Row(NoteSong), "BtnUnlockNote"));
        Assert.Equal("100", Part(Row(NoteSong), "BtnUnlockNote/value").GetComponent<Text>().text);
        Assert.True(Shown(soon, "ComingSoon"));
        Assert.False(Shown(soon, "BtnPlay"));
        Assert.False(Shown(soon, "BtnUnlock"));
        Assert.Null(Row(Tutorial));
        // After the recycle, every row is active and no two rows carry the same index name, so no
        // entry is shown twice.
        Assert.True(Home.allSongItem.All(r => r.gameObject.activeSelf));
        Assert.Equal(Home.allSongItem.Count, Home.allSongItem.Select(r => r.name).Distinct().Count());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OnACommaDecimalDeviceASongsScoreKeepsItsPercentStarsAndBestScoreOverARestart()
    {
        // de-DE writes 0.85 as "0,85", and the test checks that the saved percent, stars and best
        // score survive a restart under that culture. The culture is put back in finally so later
        // tests run with the one they had.
        System.Globalization.CultureInfo before = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            StartAtHome();
            PlayerData.Instance.UnlockLevel(GoldSong);
            PlayerData.Instance.SetSongScore(GoldSong, 0.85f, 2, 120);
            Restart();
            Assert.Equal(0.85f, PlayerData.Instance.GetSongPercent(GoldSong));
            Assert.Equal(2, PlayerData.Instance.GetSongStar(GoldSong));
            Assert.Equal(120, PlayerData.Instance.GetSongBestScore(GoldSong));
            Assert.Equal(new[] { "star_home_bright", "star_home_bright", "star_home_gray" },
                Enumerable.Range(0, 3).Select(i => Part(Row(GoldSong), "Stars").transform.GetChild(i).GetComponent<Image>().sprite.name));
            Assert.Empty(Engine.Exceptions);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = before;
        }
    }

    [Fact]
    public void TheThirdUnlockedSongStartsTheChallengesAndTheChallengedSongWearsTheBadge()
    {
        StartAtHome();
        // Nothing is challenged on a fresh start. The two unlocks that follow move the
        // active-challenge counter from 0 to 1.
        Assert.Equal(0, AchievementData.GetInt(AchievementType.ACTIVE_CHALLENGE));
        Assert.DoesNotContain(Home.allSongItem, r => r.transform.Find("Challenge").gameObject.activeSelf);

        PlayerData.Instance.UnlockLevel(GoldSong);
        PlayerData.Instance.UnlockLevel(DiamondSong);

        Assert.Equal(1, AchievementData.GetInt(AchievementType.ACTIVE_CHALLENGE));
        Assert.NotNull(GSetting.CurrentChallenge);
        Assert.True(Home.btnChallenge.gameObject.activeSelf);
        // The challenged song is whatever CurrChallenge picked. The test does not fix it, and only
        // checks that exactly one row wears the badge.
        SongObject challenged = Row(PlayerData.Instance.CurrChallenge);
        Assert.True(Shown(challenged, "Challenge"));
        Assert.Equal("song_challenge", Part(challenged, "Challenge").GetComponent<Image>().sprite.name);
        Assert.Single(Home.allSongItem, r => r.transform.Find("Challenge").gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PlayingASongCostsALifeFetchesItsFilesFromTheMirrorsAndLoadsTheGame()
    {
        // Mirror 1 answers 404, so the download has to fall back to mirror 2.
        ServeSongs(firstMirrorDown: true);
        StartAtHome();
        int lives = PlayerData.Instance.Live;

        Tap(Row(FreeSong), "BtnPlay");

        // The life is taken at the tap, both in memory and in PlayerPrefs, before the download
        // finishes.
        Assert.Equal(lives - 1, PlayerData.Instance.Live);
        Assert.Equal(lives - 1, PlayerPrefs.GetInt("PlayerLive"));
        Assert.Equal(FreeSong, PlayerPrefs.GetString("LastSongId"));
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 20 * Fps), "still in " + ActiveScene);
        Assert.Equal(FreeSong, GSetting.ListSong[GSetting.SelectedId].Path);
        // The saved mp3 is over 5 KB because the server sends the tutorial's real file. The .bin
        // is fetched beside it.
        Assert.True(new FileInfo(Path.Combine(dataFolder, "Songs", "CantSlowDown_ReaktorProductions.mp3")).Length > 5 * 1024);
        Assert.True(File.Exists(Path.Combine(dataFolder, "Songs", "CantSlowDown_ReaktorProductions.bin")));
        // The first mirror fails a few times, then the second one serves the song.
        Assert.Equal(4, server.Requests.Count(r => r == "/down/CantSlowDown_ReaktorProductions.mp3"));
        Assert.Contains("/songs/CantSlowDown_ReaktorProductions.mp3", server.Requests);
        Assert.Contains("/songs/CantSlowDown_ReaktorProductions.bin", server.Requests);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AMirrorThatStallsIsGivenUpAfterThreeSecondsAndTheNextOneServesTheSong()
    {
        server = new SongServer();
        // Built by hand instead of through ServeSongs so that mirror 1 is "/stall/", a path the
        // server never answers.
        RemoteConfig("{\"SongPath\": {\"1\": \"" + server.Url + "stall/\", \"2\": \"" + server.Url + "songs/\", \"3\": \"" + server.Url + "songs/\"}}");
        StartAtHome();
        float wait = Engine.RequestWait;
        // Shortened to 1 for this test and restored in finally, so a failing assert cannot leave
        // it changed for later tests.
        Engine.RequestWait = 1f;
        try
        {
            Tap(Row(FreeSong), "BtnPlay");
            // The wait is 60 seconds of frames rather than the usual 10, because a stalled request
            // gets no answer from the server at all.
            Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 60 * Fps), "still in " + ActiveScene);
        }
        finally
        {
            Engine.RequestWait = wait;
        }
        Assert.Equal(FreeSong, GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.Equal(4, server.Requests.Count(r => r == "/stall/CantSlowDown_ReaktorProductions.mp3"));
        Assert.Contains("/songs/CantSlowDown_ReaktorProductions.bin", server.Requests);
        Assert.True(new FileInfo(Path.Combine(dataFolder, "Songs", "CantSlowDown_ReaktorProductions.mp3")).Length > 5 * 1024);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// In each row, the values are the currency key, the balance before and after, and the lives
    /// after. Gold going from 500 to 200 is a price of 300, and diamonds going from 20 to 0 is a
    /// price of 20. For the live song, lives are both the price and the play cost: 5 minus 3 for
    /// the unlock is 2, and minus 1 for playing leaves 1, so after and livesAfter agree.
    /// </summary>
    [Theory]
    [InlineData(GoldSong, "PlayerGold", 500, 200, 4)]
    [InlineData(DiamondSong, "PlayerDiamond", 20, 0, 4)]
    [InlineData(LiveSong, "PlayerLive", 5, 1, 1)]
    public void UnlockingASongPaysItsPriceAndPlaysIt(string song, string currency, int before, int after, int livesAfter)
    {
        ServeSongs();
        StartAtHome();
        // Set through PlayerData so the save and the in-memory value start out equal.
        PlayerData.Instance.SetIntValue(currency, before);

        Tap(Row(song), "BtnUnlock");

        Assert.Equal(after, PlayerPrefs.GetInt(currency));
        Assert.Equal(livesAfter, PlayerData.Instance.Live);
        Assert.Contains(song, PlayerData.Instance.UnlockedLevel);
        // Only the gold and diamond rows add to an unlock achievement.
        if (currency == "PlayerGold") Assert.Equal(1, AchievementData.GetInt(AchievementType.UNLOCK_SONG_BY_GOLD));
        if (currency == "PlayerDiamond") Assert.Equal(1, AchievementData.GetInt(AchievementType.UNLOCK_SONG_BY_DIAMOND));
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        Assert.Equal(song, GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void UnlockingASongByAnAdUnlocksItOnceTheVideoIsWatchedAndPlaysIt()
    {
        ServeSongs();
        StartAtHome();

        Tap(Row(AdsSong), "BtnUnlockAds");
        // The tap alone does not unlock. The unlock waits for the ad to report that it was
        // watched, which here happens within a second of frames.
        Assert.DoesNotContain(AdsSong, PlayerData.Instance.UnlockedLevel);

        Assert.True(Engine.RunUntil(() => PlayerData.Instance.UnlockedLevel.Contains(AdsSong), Fps));
        Assert.Equal(1, AchievementData.GetInt(AchievementType.UNLOCK_SONG_BY_ADS));
        // Five lives minus one for the play that follows the unlock.
        Assert.Equal(4, PlayerData.Instance.Live);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        Assert.Equal(AdsSong, GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TryingALockedSongByAnAdPlaysThatSongOnce()
    {
        // The note event's reward song is listed as an event song priced 1.99 and named by the
        // part of its path before the first underscore. Its row offers a try.
        ServeSongs(NoteEvent("Snowfall_JAMStudio.mp3"));
        StartAtHome();
        SongObject eventSong = Row("Snowfall_JAMStudio.mp3");
        Assert.True(Shown(eventSong, "BtnTry"));
        Assert.False(Shown(eventSong, "BtnPlay"));

        Tap(eventSong, "BtnTry");

        Assert.True(Engine.RunUntil(() => GSetting.IsTryPlay, Fps));
        Assert.Equal("Snowfall_JAMStudio.mp3", PlayerPrefs.GetString("LastSongId"));
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        Assert.Equal("Snowfall_JAMStudio.mp3", GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.DoesNotContain("Snowfall_JAMStudio.mp3", PlayerData.Instance.UnlockedLevel);
        // A try is played without spending a life and without unlocking the song.
        Assert.Equal(5, PlayerData.Instance.Live);

        // The ball dies on the first segment; the end screen offers a replay (TryPlayPerAds 3: two left) and the song for sale.
        PlayUntilTheEndScreen();
        EndGame end = EndGame.Instance;
        Assert.Equal("Free try", end.lbTryPlayTitle.text);
        Assert.Equal("Buy this song to play it any time!", end.lbTryPlayDescription.text);
        Assert.True(end.btnReplay.gameObject.activeSelf);
        Assert.False(end.btnReplayAds.gameObject.activeSelf);
        Assert.False(end.objNewSong.activeSelf);
        Assert.True(end.btnBuySong.gameObject.activeSelf);
        // $1.99 comes from the price field that NoteEvent writes.
        Assert.Equal("$1.99", end.btnBuySong.transform.Find("Lb").GetComponent<Text>().text);

        // Replay: a life and a try spent, the same song again.
        end.btnReplay.onClick.Invoke();
        Assert.Equal(4, PlayerData.Instance.Live);
        // TryPlayCount rises from 0 to 1 with the replay.
        Assert.Equal(1, GSetting.TryPlayCount);
        Assert.True(GSetting.IsTryPlay);
        PlayUntilTheEndScreen();

        // Bought: the song is the player's and plays at once, for a life.
        UnityEngine.Purchasing.StandInStore.Pays = true;
        GameController before = GameController.Instance;
        // The purchase result is checked right after the click returns, so the unlock has to
        // happen within the click.
        end.btnBuySong.onClick.Invoke();
        Assert.Contains(PlayerData.Instance.UnlockedEventSong, song => song.Path == "Snowfall_JAMStudio.mp3");
        // Saved as name, path and a trailing 0, where the name is the part of the path before the
        // first underscore.
        Assert.Equal("Snowfall,Snowfall_JAMStudio.mp3,0", PlayerPrefs.GetString("UnlockedEventSong"));
        Assert.Equal(3, PlayerData.Instance.Live);
        // A different GameController instance shows that the game scene was loaded again for the
        // bought song.
        Assert.True(Engine.RunUntil(() => GameController.Instance != null && GameController.Instance != before, 10 * Fps));
        Assert.Equal("Snowfall_JAMStudio.mp3", GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PastTheFirstSegmentOfATriedEventSongTheEventsOfferEndsTheTry()
    {
        ServeSongs(NoteEvent("Snowfall_JAMStudio.mp3"));
        StartAtHome();
        // A chart whose balls of the ball's colour all come down the middle, split into segments at 6 s and 10 s.
        string chart = Path.Combine(dataFolder, "Songs", "Snowfall_JAMStudio");
        Directory.CreateDirectory(Path.GetDirectoryName(chart));
        // Each tuple is (time in seconds, string index), and each note takes its order and node id
        // from its position. InvariantCulture keeps 12.5 as "12.5" under any culture, so the JSON
        // parses.
        string Notes(params (float, int)[] notes) => "[" + string.Join(",", notes.Select((n, i) => "{\"noteOrder\":" + i
            + ",\"timeAppear\":" + n.Item1.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"duration\":0,\"type\":\"tap\",\"nodeID\":" + i + ",\"stringIndex\":" + n.Item2
            + ",\"isSlash\":false,\"isShake\":false,\"numberNoteID\":0}")) + "]";
        // Easy mode runs on string 1 except for two notes on string 4, at 6 s and 10 s. Normal and
        // advance each hold one note, at 12.5 s on string 0.
        File.WriteAllText(chart + ".bin", "{\"easy\":" + Notes((1, 1), (2, 1), (3, 1), (4, 1), (5, 1), (6, 4), (7, 1), (8, 1), (10, 4), (11, 1), (12, 1))
            + ",\"normal\":" + Notes((12.5f, 0)) + ",\"advance\":" + Notes((12.5f, 0)) + "}");
        // Both files are written into the Songs folder under dataFolder, the same folder the
        // download tests check for fetched songs.
        File.WriteAllBytes(chart + ".mp3", new byte[6 * 1024]);
        Tap(Row("Snowfall_JAMStudio.mp3"), "BtnTry");
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game && GameController.Instance != null, 10 * Fps), "still in " + ActiveScene);

        // The ball holds the middle through the first segment, and the event's offer opens; its god mode ends with the fade-in.
        Assert.True(HoldTheMiddle(() => NoteEventTry.instance != null, 20), "no offer at " + InfiniteRun.Instance.currPosition);
        // While the offer is open, the Next button stays hidden.
        Assert.False(GameController.Instance.btnNextAction.gameObject.activeSelf);
        Transform offer = NoteEventTry.instance.window;
        Assert.Equal("Snowfall", offer.Find("SongName").GetComponent<Text>().text);
        Assert.Equal("$1.99", offer.Find("BtnUnlock/Lb").GetComponent<Text>().text);
        // Two seconds of frames let the fade-in run out before god mode is checked.
        Engine.Step(2 * Fps);
        Assert.False(GSetting.IsGodMode);

        // Closing the offer goes home without buying, so the song stays locked and the try flag is
        // cleared.
        offer.Find("0.BtnClose").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Home, 5 * Fps), "still in " + ActiveScene);
        Assert.DoesNotContain(PlayerData.Instance.UnlockedEventSong, song => song.Path == "Snowfall_JAMStudio.mp3");
        Assert.False(GSetting.IsTryPlay);
        Assert.Empty(Engine.Exceptions);
    }

    // The player taps "tap to play" and holds the finger still in the middle until the given moment.
    static bool HoldTheMiddle(Func<bool> until, int seconds)
    {
        GameController game = GameController.Instance;
        // Waits until the tap-to-play button is up and the run has started moving, so the first
        // press lands on a live game.
        Assert.True(Engine.RunUntil(() => game.btnPlay.gameObject.activeSelf && InfiniteRun.Instance.currPosition > 0, 5 * Fps));
        bool down = false;
        bool reached = Engine.RunUntil(() =>
        {
            if (until()) return true;
            // On each frame the play button is shown, the mouse flips between pressed and
            // released, giving taps. Once the button hides, the state from that frame is kept,
            // which is a held finger in the middle if it ended on a press.
            if (game.btnPlay.gameObject.activeSelf)
            {
                if (down) Input.ReleaseMouseButton(0);
                else Input.PressMouseButton(0);
                down = !down;
            }
            return false;
        }, seconds * Fps);
        // Always released at the end so a held button does not carry into the next step. The
        // result tells whether until() came true within seconds of frames.
        Input.ReleaseMouseButton(0);
        return reached;
    }

    // Played until the ball dies; "Next" brings the end screen.
    static void PlayUntilTheEndScreen()
    {
        GameController game = GameController.Instance;
        // At most twenty seconds for the ball to die and the Next button to show.
        Assert.True(HoldTheMiddle(() => game.btnNextAction.gameObject.activeSelf, 20), "no death at " + InfiniteRun.Instance.currPosition);
        game.btnNextAction.onClick.Invoke();
        Assert.True(game.isShowEndGame);
        Assert.True(EndGame.Instance.window.gameObject.activeSelf);
    }

    // The note event whose last reward is the given song, listed among the event songs with the others given.
    static string NoteEvent(string reward, params string[] songs) =>
        "\"MusicEventAfterUnlockedLevelCount\": 0, "
        + "\"NoteEvent\": [{\"count\":20,\"earn\":[{\"earnType\":\"GOLD\",\"earn\":200}]},{\"count\":50,\"earn\":[{\"earnType\":\"DIAMOND\",\"earn\":20}]},{\"count\":100,\"earn\":[{\"earnType\":\"SONG\",\"earn\":\"" + reward + "\"}]}], "
        + "\"SongEvent\": [" + string.Join(",", songs.Prepend(reward).Select(p =>
            "{\"path\":\"" + p + "\",\"name\":\"" + p.Split('_')[0] + "\",\"author\":\"JAM Studio\",\"background\":\"xmas\",\"iap\":\"com.evvezo.pamadr.event." + p.Split('_')[0].ToLower() + "\",\"price\":1.99}")) + "]";

    [Fact]
    public void TryingTheLastEventsSongDuringANewEventPlaysThatSong()
    {
        // An event whose song the player never won; the song table saved meanwhile keeps it.
        server = new SongServer();
        // The same server serves the song table path and the mirrors, and NewSongConfigPath
        // reaches remote config through extraConfig.
        string table = "\"NewSongConfigPath\": \"" + server.Url + "config/songconfig.csv\", ";
        ServeSongs(table + NoteEvent("Snowfall_JAMStudio.mp3"));
        StartAtHome();
        // A game is played during the first event, before the event changes.
        Tap(Row(FreeSong), "BtnPlay");
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);

        // A new event starts, on a day the song table cannot be fetched.
        server.TableDown = true;
        // The new event's reward is Starlight, and Snowfall is listed only as another event song.
        ServeSongs(table + NoteEvent("Starlight_JAMStudio.mp3", "Snowfall_JAMStudio.mp3"));
        Restart();
        SongObject earlier = Row("Snowfall_JAMStudio.mp3");
        Assert.NotNull(Row("Starlight_JAMStudio.mp3"));
        Assert.True(Shown(earlier, "BtnTry"));

        Tap(earlier, "BtnTry");

        Assert.True(Engine.RunUntil(() => GSetting.IsTryPlay, Fps));
        Assert.Equal("Snowfall_JAMStudio.mp3", GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        Assert.Equal("Snowfall_JAMStudio.mp3", PlayerPrefs.GetString("LastSongId"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LetsGoPlaysTheLastSongPlayedAgain()
    {
        ServeSongs();
        StartAtHome();
        Tap(Row(FreeSong), "BtnPlay");
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        // One second of frames in the game, then Home is loaded through UISupport. The extra
        // second after that lets the home scene fill its last-song label.
        Engine.Step(Fps);
        UISupport.Instance.LoadLevel(Scenes.Home);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Home, 5 * Fps), "still in " + ActiveScene);
        Engine.Step(Fps);
        // The label shows the song's display name, not its path.
        Assert.Equal("Can't Slow Down", Home.lastSongName.text);

        Home.btnLetgo.onClick.Invoke();

        // Two lives spent from 5: one for the first play and one for Let's Go.
        Assert.Equal(3, PlayerData.Instance.Live);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        Assert.Equal(FreeSong, GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheTabsSlideTheirPageIntoView()
    {
        StartAtHome();
        Assert.Same(Home.homeTrans, Home.currentCenter);

        Home.btnShop.onClick.Invoke();
        // Five frames let the slide finish before positions are checked.
        Engine.Step(5);
        Assert.Same(Home.shopTrans, Home.currentCenter);
        Assert.Equal(Vector3.zero, Home.shopTrans.localPosition);
        // Going from Home to Shop puts home at RightPos, from Shop to Settings puts shop at
        // LeftPos, and from Settings to Home puts settings at RightPos.
        Assert.Equal(GSetting.RightPos, Home.homeTrans.localPosition);

        Home.btnSettings.onClick.Invoke();
        Engine.Step(5);
        Assert.Same(Home.settingTrans, Home.currentCenter);
        Assert.Equal(Vector3.zero, Home.settingTrans.localPosition);
        Assert.Equal(GSetting.LeftPos, Home.shopTrans.localPosition);

        Home.btnHome.onClick.Invoke();
        Engine.Step(5);
        Assert.Same(Home.homeTrans, Home.currentCenter);
        Assert.Equal(Vector3.zero, Home.homeTrans.localPosition);
        Assert.Equal(GSetting.RightPos, Home.settingTrans.localPosition);
        // The home tab's icon switches to its active sprite.
        Assert.Equal("icon_music_active", Home.btnHome.transform.Find("Icon").GetComponent<Image>().sprite.name);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheDailyRewardGivesTheDaysDiamondsAndItsCycleMovesOnEachDay()
    {
        // Daily diamonds start at 7 and step by 3, so the second gift shows +10. The fifth gift
        // uses the 40 and 50 bounds.
        RemoteConfig("{\"DiamondDailyStart\": 7, \"DiamondDailyStep\": 3, \"DiamondDailyFiveStart\": 40, \"DiamondDailyFiveEnd\": 50}");
        StartAtHome();
        DailyReward daily = DailyReward.Instance;
        // The reward window opens by itself on the first start at home.
        Assert.True(daily.window.gameObject.activeSelf);
        Assert.True(daily.btnClaim.gameObject.activeSelf);
        Assert.Equal("+10", daily.giftParent.GetChild(1).Find("value").GetComponent<Text>().text);
        int diamonds = PlayerData.Instance.Diamond;

        daily.btnClaim.onClick.Invoke();

        Assert.Equal(diamonds + 7, PlayerData.Instance.Diamond);
        Assert.Equal(diamonds + 7, PlayerPrefs.GetInt("PlayerDiamond"));
        // DailyGiftReceived holds the index of the last gift claimed, which is 0 after the first.
        Assert.Equal(0, PlayerPrefs.GetInt("DailyGiftReceived"));
        Assert.Equal(1, UISupport.Instance.flatEffectCount);
        Assert.True(Engine.RunUntil(() => !daily.window.gameObject.activeSelf, 5 * Fps));

        // The next day: the second gift, doubled by an ad.
        PlayerPrefs.SetString("CheckDailyGiftTime", Day(1));
        PlayerPrefs.SetString("LastLoginDay", Day(1));
        Restart();
        daily = DailyReward.Instance;
        Assert.True(daily.window.gameObject.activeSelf);
        Assert.Equal(1, PlayerData.Instance.DailyGiftUnlocked);
        diamonds = PlayerData.Instance.Diamond;
        daily.btnDoubleReward.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => PlayerData.Instance.Diamond != diamonds, Fps));
        // The doubled second gift is 2 × 10 = 20 diamonds, added once the ad ends.
        Assert.Equal(diamonds + 2 * 10, PlayerData.Instance.Diamond);
        Assert.Equal(1, PlayerPrefs.GetInt("DailyGiftReceived"));

        // A day missed: the cycle starts again from the first gift.
        PlayerPrefs.SetString("CheckDailyGiftTime", Day(3));
        PlayerPrefs.SetString("LastLoginDay", Day(3));
        Restart();
        Assert.Equal(-1, PlayerData.Instance.DailyGiftReceived);
        Assert.Equal(0, PlayerData.Instance.DailyGiftUnlocked);
        Assert.True(DailyReward.Instance.window.gameObject.activeSelf);
        diamonds = PlayerData.Instance.Diamond;
        DailyReward.Instance.btnClaim.onClick.Invoke();
        Assert.Equal(diamonds + 7, PlayerData.Instance.Diamond);

        // The fifth day gives a random amount within the remote bounds, and the cycle starts over.
        PlayerPrefs.SetInt("DailyGiftReceived", 3);
        PlayerPrefs.SetInt("DailyGiftUnlocked", 3);
        PlayerPrefs.SetString("CheckDailyGiftTime", Day(1));
        PlayerPrefs.SetString("LastLoginDay", Day(1));
        Restart();
        Assert.Equal(4, PlayerData.Instance.DailyGiftUnlocked);
        diamonds = PlayerData.Instance.Diamond;
        DailyReward.Instance.btnClaim.onClick.Invoke();
        // The assert accepts 40 through 49, so a gift of 50 would fail it.
        Assert.InRange(PlayerData.Instance.Diamond - diamonds, 40, 49);
        // After the fifth gift, both counters go back to their starting values.
        Assert.Equal(-1, PlayerData.Instance.DailyGiftReceived);
        Assert.Equal(0, PlayerData.Instance.DailyGiftUnlocked);
        Assert.True(Engine.RunUntil(() => !DailyReward.Instance.window.gameObject.activeSelf, 5 * Fps));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SettingsSwitchSoundAndMusicChooseTheLanguageAndOpenTheStorePage()
    {
        StartAtHome();
        SettingManager settings = SettingManager.Instance;
        // The release setting in force here hides the debug buttons.
        Assert.False(settings.btnShowAds.gameObject.activeSelf);
        Assert.False(settings.btnGodMode.transform.parent.gameObject.activeSelf);

        settings.btnSound.onClick.Invoke();
        Assert.False(PlayerData.Instance.IsSoundOn);
        // Sound off is saved as 0 and mutes the sound volume at once.
        Assert.Equal(0, PlayerPrefs.GetInt("SoundOn"));
        Assert.Equal(0f, SoundManager.instance.soundVolume);
        Assert.Equal("btn_bg_0", settings.btnSound.transform.Find("Off").GetComponent<Image>().sprite.name);

        settings.btnMusic.onClick.Invoke();
        Assert.False(PlayerData.Instance.IsMusicOn);
        Assert.Equal(0, PlayerPrefs.GetInt("MusicOn"));
        Assert.Equal(0f, SuperpoweredSDK.Instance.GetVolume());
        // A second tap returns music to full volume, so after the restart only sound stays off.
        settings.btnMusic.onClick.Invoke();
        Assert.Equal(1f, SuperpoweredSDK.Instance.GetVolume());

        settings.btnLanguage.onClick.Invoke();
        Assert.True(settings.objLanguage.activeSelf);
        settings.btnChooseLanguage[(int)Language.Spanish].onClick.Invoke();
        Assert.Equal(Language.Spanish, PlayerData.Instance.Language);
        Assert.Equal("Spanish", settings.btnLanguage.transform.Find("Lang").GetComponent<Text>().text);
        // The chosen language's label turns white.
        Assert.Equal(Color.white, settings.btnChooseLanguage[(int)Language.Spanish].transform.GetChild(0).GetComponent<Text>().color);
        // Texts switch to Spanish at once, without a restart.
        Assert.Equal("Valorar ahora", settings.btnRate.transform.Find("Lang").GetComponent<Text>().text);

        settings.btnRate.onClick.Invoke();
        Assert.Equal("http://play.google.com/store/apps/details?id=" + Application.identifier, Application.OpenedURLs.Last());

        // The next start keeps the choices.
        Restart();
        Assert.False(PlayerData.Instance.IsSoundOn);
        Assert.True(PlayerData.Instance.IsMusicOn);
        Assert.Equal(Language.Spanish, PlayerData.Instance.Language);

        // A build that is not for release shows the debug buttons.
        GSetting.IsRelease = false;
        settings = SettingManager.Instance;
        // Home is reloaded so a new SettingManager is built with IsRelease false, and the test
        // waits for that new instance before checking.
        UISupport.Instance.LoadLevel(Scenes.Home);
        Assert.True(Engine.RunUntil(() => SettingManager.Instance != settings && SettingManager.Instance != null, 5 * Fps));
        Engine.Step(5);
        settings = SettingManager.Instance;
        Assert.True(settings.btnShowAds.gameObject.activeSelf);
        Assert.True(settings.btnSelect.gameObject.activeSelf);
        Assert.True(settings.btnRemoveNoteEvent.gameObject.activeSelf);
        Assert.True(settings.btnGodMode.transform.parent.gameObject.activeSelf);
        settings.btnGodMode.onClick.Invoke();
        Assert.True(GSetting.IsGodMode);
        Assert.Equal("btn_bg_0", settings.btnGodMode.transform.Find("On").GetComponent<Image>().sprite.name);
        // Removing the note event sets its counter to 100 and zeroes what it earned.
        settings.btnRemoveNoteEvent.onClick.Invoke();
        Assert.Equal(100, AchievementData.GetInt(AchievementType.NOTE_EVENT));
        Assert.Equal(0, AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASpentLifeComesBackAfterTheRecoveryTimeWithTheCountdownInTheHeader()
    {
        ServeSongs();
        StartAtHome();
        // Three lives, with the last one added 16 minutes ago, written as the same timestamp
        // string the save uses.
        PlayerData.Instance.SetIntValue("PlayerLive", 3);
        double now = PlayerData.DTimeToUTime(DateTime.Now);
        PlayerData.Instance.SetStringValue("PlayerLastTimeAddLive", (now - 16 * 60).ToString());

        // A little over a second of frames lets the life timer run.
        Engine.Step(Fps + 5);

        Assert.Equal(4, PlayerData.Instance.Live);
        Assert.Equal(4, PlayerPrefs.GetInt("PlayerLive"));
        Assert.Equal("4/5", UISupport.Instance.lbLive.text);
        Assert.True(UISupport.Instance.lbLiveCountDown.gameObject.activeSelf);
        // The countdown to the next life reads between 14:00 and 15:59.
        Assert.Matches("^1[45]:[0-5][0-9]$", UISupport.Instance.lbLiveCountDown.text);

        // Lives stop at the maximum, and the countdown goes.
        PlayerData.Instance.SetStringValue("PlayerLastTimeAddLive", (now - 60 * 60).ToString());
        Engine.Step(Fps + 5);
        Assert.Equal(5, PlayerData.Instance.Live);
        Assert.False(UISupport.Instance.lbLiveCountDown.gameObject.activeSelf);

        // A VIP has lives without end.
        PlayerData.Instance.SetVIP(true);
        Engine.Step(Fps + 5);
        // A VIP sees an infinity sign instead of a count.
        Assert.Equal("∞", UISupport.Instance.lbLive.text);
        // and plays without spending one.
        Tap(Row(FreeSong), "BtnPlay");
        // No life is taken at the tap, and none is taken after the game loads either.
        Assert.Equal(5, PlayerData.Instance.Live);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        Assert.Equal(5, PlayerPrefs.GetInt("PlayerLive"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheBackKeyClosesTheWindowThenReturnsHomeThenAsksToQuit()
    {
        StartAtHome();
        Assert.True(DailyReward.Instance.window.gameObject.activeSelf);

        // The key is held for one frame and then released, which makes one Back press.
        Input.PressKey(KeyCode.Escape);
        Engine.Step(1);
        Input.ReleaseKey(KeyCode.Escape);
        Assert.True(Engine.RunUntil(() => !DailyReward.Instance.window.gameObject.activeSelf, Fps));
        // The first press closes the daily reward window and opens nothing else.
        Assert.Null(PauseGame.instance);

        Home.btnShop.onClick.Invoke();
        Engine.Step(5);
        Input.PressKey(KeyCode.Escape);
        Engine.Step(1);
        Input.ReleaseKey(KeyCode.Escape);
        Engine.Step(5);
        // From the shop tab, Back brings the home page back to the center.
        Assert.Same(Home.homeTrans, Home.currentCenter);
        Assert.Null(PauseGame.instance);

        Input.PressKey(KeyCode.Escape);
        Engine.Step(1);
        Input.ReleaseKey(KeyCode.Escape);
        // From the home page with nothing open, Back opens the pause window while the scene stays
        // Home.
        Assert.True(Engine.RunUntil(() => PauseGame.instance != null, Fps));
        Assert.Equal(Scenes.Home, ActiveScene);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TooLittleMoneyOrNoLivesOpensThePremiumShopInstead()
    {
        StartAtHome();
        PremiumShop shop = PremiumShop.Instance;

        // 200 gold for a song of 300.
        Tap(Row(GoldSong), "BtnUnlock");
        // Unlocking with too little gold opens the shop on its gold page and charges nothing.
        Assert.True(shop.window.gameObject.activeSelf);
        Assert.Equal("icon_gold", shop.sprCurrency.sprite.name);
        Assert.Equal(200, PlayerData.Instance.Gold);
        Assert.DoesNotContain(GoldSong, PlayerData.Instance.UnlockedLevel);
        shop.BtnCloseSub_Click();
        // A second of frames for the shop to close.
        Engine.Step(Fps);
        Assert.False(shop.window.gameObject.activeSelf);

        // No lives: neither a song's play button nor Let's Go starts a game.
        PlayerData.Instance.SetIntValue("PlayerLive", 0);
        Tap(Row(FreeSong), "BtnPlay");
        Assert.True(shop.window.gameObject.activeSelf);
        Assert.Equal("icon_live", shop.sprCurrency.sprite.name);
        shop.BtnCloseSub_Click();
        Engine.Step(Fps);
        // Let's Go also opens the shop on its live page instead of playing.
        Home.btnLetgo.onClick.Invoke();
        Assert.True(shop.window.gameObject.activeSelf);
        Assert.Equal("icon_live", shop.sprCurrency.sprite.name);
        // Two more seconds confirm that no scene load started and no life went below zero.
        Engine.Step(2 * Fps);
        Assert.Equal(Scenes.Home, ActiveScene);
        Assert.Equal(0, PlayerData.Instance.Live);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WhenNoMirrorHasTheSongTheDownloadErrorTakesThePlayerBackHome()
    {
        // All three mirrors answer 404.
        ServeSongs(allMirrorsDown: true);
        StartAtHome();
        HomeController before = Home;

        Tap(Row(FreeSong), "BtnPlay");

        Assert.True(Engine.RunUntil(() => NoticeMessage.instance != null, 10 * Fps), "no notice");
        // Nine mp3 requests are counted across the three mirror entries before the error shows.
        Assert.Equal(9, server.Requests.Count(r => r.EndsWith("/CantSlowDown_ReaktorProductions.mp3")));
        Assert.Equal(LocalizationManager.instance.GetString("DOWNLOAD_ERROR"),
            NoticeMessage.instance.window.Find("2.Message").GetComponent<Text>().text);
        Assert.Equal(Scenes.Home, ActiveScene);
        // A failed download leaves no mp3 in the Songs folder.
        Assert.False(File.Exists(Path.Combine(dataFolder, "Songs", "CantSlowDown_ReaktorProductions.mp3")));

        NoticeMessage.instance.window.Find("0.BtnClose").GetComponent<Button>().onClick.Invoke();
        // Closing the notice reloads Home, so a new HomeController appears.
        Assert.True(Engine.RunUntil(() => Home != null && Home != before, 5 * Fps));
        // The tutorial background stays hidden on that reload.
        Assert.False(UISupport.Instance.TutorialBackground.gameObject.activeSelf);
        Assert.Equal(Scenes.Home, ActiveScene);
        Assert.Empty(Engine.Exceptions);
    }

    // Song mirrors on 127.0.0.1: "/songs/<name>" answers the tutorial's .mp3 or .bin, "/config/songconfig.csv" the
    // game's own song table until it is taken down, "/stall/<name>" never answers, any other path 404.
    sealed class SongServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly byte[] mp3;
        readonly byte[] bin;
        /// <summary>
        /// The game's own song table from Resources, as UTF-8 bytes, served at
        /// /config/songconfig.csv.
        /// </summary>
        readonly byte[] table = System.Text.Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("songconfig").text);
        /// <summary>
        /// Stalled requests are kept here and never answered, so the client sees an open connection
        /// with no reply.
        /// </summary>
        readonly ConcurrentBag<HttpListenerContext> stalled = new ConcurrentBag<HttpListenerContext>();
        /// <summary>
        /// volatile, because the test thread sets it and the server thread reads it on each
        /// request.
        /// </summary>
        public volatile bool TableDown;
        /// <summary>
        /// Every request path in arrival order, written on the server thread and read by the test.
        /// </summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public readonly string Url;

        public SongServer()
        {
            string songs = Path.Combine(Application.streamingAssetsPath, "Songs");
            mp3 = File.ReadAllBytes(Path.Combine(songs, "Unity_TheFatRat_Tutorial.mp3"));
            bin = File.ReadAllBytes(Path.Combine(songs, "Unity_TheFatRat_Tutorial.bin"));
            // Port 0 lets the OS pick a free loopback port. The probe is stopped at once so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash, and the mirror URLs are built by
            // appending to this one.
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread, so a server left running cannot keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Reset()
        {
            // Dequeues until the queue is empty, leaving the same queue object in place for the
            // server thread.
            while (Requests.TryDequeue(out _)) { }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext blocks until a request comes. Once Dispose stops the listener, it
                // throws and the thread returns.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath;
                // Stalled paths are logged before being parked, so the stall test can count them.
                Requests.Enqueue(path);
                if (path.StartsWith("/stall/"))
                {
                    stalled.Add(context);
                    continue;
                }
                // For example, "/songs/a.mp3" gets the mp3 and "/songs/a.bin" the chart.
                // "/config/songconfig.csv" gets the table unless TableDown is set. "/down/a.mp3"
                // and any other path get null.
                byte[] body = path == "/config/songconfig.csv" && !TableDown ? table
                    : !path.StartsWith("/songs/") ? null : path.EndsWith(".mp3") ? mp3 : path.EndsWith(".bin") ? bin : null;
                if (body == null)
                {
                    // A 404 with no body, which counts as a failed attempt for the mirror.
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                // The length is set before writing, so the response goes out with a Content-Length
                // header instead of chunked.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Stop ends listening, so the loop condition fails and the pending GetContext throws.
            // Close then releases the listener.
            listener.Stop();
            listener.Close();
        }
    }
}
