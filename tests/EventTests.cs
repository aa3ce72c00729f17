/*
 * Plays through the game's event and popup flows end to end. Each test sets remote config and
 * boots, usually to Home. It taps buttons by invoking their onClick listeners and advances frames
 * with Engine.Step or Engine.RunUntil. It then checks saved values, PlayerPrefs keys and which
 * popups sit under UISupport's PopupUI layer. Several tests chain starts with Restart and change
 * PlayerPrefs or remote config in between, to act as days passing or a new config. Every test ends
 * by asserting that the engine recorded no exception.
 */
using System;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The events and popups around the game: the note event, trying its song, the day's challenge, achievement
// notices, rate us and force update, notice/system messages, the quit prompt, notifications, content-tool mode.
public class EventTests : GameTest
{
    // The note event opens to a player who unlocked no song yet.
    const string NoteEventOpen = "\"MusicEventAfterUnlockedLevelCount\": 0";

    /// <summary>
    /// The catalogue path goes through a process-wide environment variable, so it is cleared before
    /// the base cleanup; otherwise it would reach the tests that follow.
    /// </summary>
    public override void Dispose()
    {
        Environment.SetEnvironmentVariable("CONTENT_TOOL_FILE", null);
        base.Dispose();
    }

    // The open popup of that kind under UISupport's popup layer.
    static T Popup<T>() where T : Component => UISupport.Instance.transform.Find("PopupUI").GetComponentsInChildren<T>(true).SingleOrDefault();

    /// <summary>
    /// A missing child path or Text component throws here, which fails the test. Paths use slashes,
    /// as in Progress/Step/1/Notes.
    /// </summary>
    static string Label(Transform root, string path) => root.Find(path).GetComponent<Text>().text;

    /// <summary>
    /// Opens the note-event window from its Home button and gives it one second of frames to
    /// appear.
    /// </summary>
    static NoteEventUI OpenNoteEvent()
    {
        HomeController.Instance.btnNoteEvent.onClick.Invoke();
        Engine.Step(Fps);
        Assert.NotNull(NoteEventUI.instance);
        return NoteEventUI.instance;
    }

    // A song downloaded before: the tutorial's files under the song's name in the data folder.
    void HaveSong(string path)
    {
        // The .mp3 and .bin of the tutorial are copied from streaming assets under the song's own
        // name: X.mp3 gives Songs/X.mp3 and Songs/X.bin. Existing files are overwritten, so
        // calling this twice is harmless.
        string songs = Path.Combine(dataFolder, "Songs");
        Directory.CreateDirectory(songs);
        foreach (string ext in new[] { ".mp3", ".bin" })
            File.Copy(Path.Combine(Application.streamingAssetsPath, "Songs", "Unity_TheFatRat_Tutorial" + ext),
                Path.Combine(songs, path.Replace(".mp3", ext)), true);
    }

    /// <summary>
    /// Like Label, this throws when the button path is missing.
    /// </summary>
    static void Tap(Transform window, string button) => window.Find(button).GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void NoteEventBannerTiersClaimsAndTheSongPrize()
    {
        RemoteConfig("{" + NoteEventOpen + "}");
        StartAtHome();

        Assert.True(GSetting.isEventNote);
        // song-0 is the first row of Home's list; with the event open, that row is the event
        // banner, not a song.
        SongObject banner = HomeController.Instance.allSongItem.First(s => s.name == "song-0");
        Assert.Equal((int)ObjectType.EVENT_NOTE, banner.objectType);
        Song eventSong = GSetting.ListSong.Single(s => s.PriceType == Currency.NOTE);
        Assert.Equal("JingleBells_JAMStudio.mp3", eventSong.Path);
        Assert.Equal("JingleBells_JAMStudio.mp3", GSetting.EventSongUnlocking.Path);
        Assert.DoesNotContain(eventSong.Path, PlayerData.Instance.UnlockedLevel);
        // Its row (past the banner) is locked, priced in notes, with a try button.
        SongObject row = HomeController.Instance.LoadSongById(GSetting.ListSong.IndexOf(eventSong) + 1);
        Assert.False(row.transform.Find("BtnPlay").gameObject.activeSelf);
        Assert.True(row.transform.Find("BtnUnlockNote").gameObject.activeSelf);
        // The unlock price is 100 notes, the same total the event window shows below.
        Assert.Equal("100", Label(row.transform, "BtnUnlockNote/value"));
        Assert.True(row.transform.Find("BtnTry").gameObject.activeSelf);

        // 60 notes: the first two tiers (20, 50) are reached.
        AchievementData.SetInt(AchievementType.NOTE_EVENT, 60);
        int gold = PlayerData.Instance.Gold, diamond = PlayerData.Instance.Diamond;
        Transform window = OpenNoteEvent().window;
        // 60 of 100: the total shown is the third tier's count.
        Assert.Equal("You have 60/100 notes", Label(window, "Status"));
        Assert.Equal("20", Label(window, "Progress/Step/1/Notes"));
        Assert.Equal("100", Label(window, "Progress/Step/3/Notes"));
        Assert.EndsWith("days left", Label(window, "RemainTime/Time"));
        Assert.Equal("Jingle Bells", Label(window, "Progress/SongName"));
        // Shown because reached tiers are waiting to be claimed.
        Assert.True(window.Find("Congratulations").gameObject.activeSelf);

        // One claim pays both reached tiers at once: 200 gold and 20 diamonds in all.
        // NOTE_EVENT_EARN becomes 2, the number of tiers paid.
        Tap(window, "BtnClaim");
        Assert.Equal(gold + 200, PlayerData.Instance.Gold);
        Assert.Equal(diamond + 20, PlayerData.Instance.Diamond);
        Assert.Equal(2, AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN));
        Assert.True(window.Find("Progress/Step/2/Gift/Finish").gameObject.activeSelf);
        // The coins and diamonds fly to the header, which then shows the new amounts.
        Engine.Step(2 * Fps);
        Assert.Equal((gold + 200).ToString(), UISupport.Instance.lbGold.text);
        Assert.Equal((diamond + 20).ToString(), UISupport.Instance.lbDiamon.text);
        // The third tier (100 notes) is not reached at 60, so its gift stays unfinished.
        Assert.False(window.Find("Progress/Step/3/Gift/Finish").gameObject.activeSelf);
        // A second tap gives nothing more.
        Tap(window, "BtnClaim");
        Assert.Equal(gold + 200, PlayerData.Instance.Gold);
        Tap(window, "0.BtnClose");
        // One second lets the closed window leave before it is opened again.
        Engine.Step(Fps);

        // The third tier: the event song is the prize, its popup plays it, and the event ends.
        AchievementData.SetInt(AchievementType.NOTE_EVENT, 100);
        window = OpenNoteEvent().window;
        // Claiming the last tier ends the event: isEventNote turns off and the banner row leaves
        // Home's list.
        Tap(window, "BtnClaim");
        Assert.Equal(3, AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN));
        Assert.False(GSetting.isEventNote);
        Assert.Contains(PlayerData.Instance.UnlockedEventSong, s => s.Path == eventSong.Path);
        Assert.Equal(eventSong.Path, GSetting.NoteEventUnlockSong);
        Assert.DoesNotContain(HomeController.Instance.allSongItem, s => s.objectType == (int)ObjectType.EVENT_NOTE);
        // The prize popup appears only after frames have run, so a second is stepped before
        // looking for it.
        Engine.Step(Fps);
        UnlockEventSong prize = Popup<UnlockEventSong>();
        Assert.Equal("Jingle Bells", Label(prize.window, "SongName"));
        // The song's files are put in place before Play, so it loads without a download.
        HaveSong(eventSong.Path);
        Tap(prize.window, "BtnPlay");
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        // Play selects the event song for the Game scene.
        Assert.Equal(eventSong.Path, GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.Empty(Engine.Exceptions);
    }

    // Tries the event song from its row in Home (the ad plays) and taps to play: the level of the tutorial's chart.
    void TryTheEventSong()
    {
        // Single throws unless exactly one song in the table is priced in notes.
        Song eventSong = GSetting.ListSong.Single(s => s.PriceType == Currency.NOTE);
        HaveSong(eventSong.Path);
        SongObject row = HomeController.Instance.LoadSongById(GSetting.ListSong.IndexOf(eventSong) + 1);
        Assert.True(row.transform.Find("BtnTry").gameObject.activeSelf);
        row.transform.Find("BtnTry").GetComponent<Button>().onClick.Invoke();
        // Waits up to 15 seconds for the level to be built (the run has moved past 0) and for the
        // tap-to-play button to show.
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game && InfiniteRun.Instance != null
            && InfiniteRun.Instance.currPosition > 0 && GameController.Instance.btnPlay.gameObject.activeSelf, 15 * Fps), "still in " + ActiveScene);
        Assert.True(GSetting.IsTryPlay);
        // A god-mode build (InitController.isGodMode): the ball lives through whatever lies on the road.
        GSetting.IsGodMode = true;
        // The press starts the run. It is held until isPlaying turns true, with at most one second
        // allowed, and then released.
        Input.mousePosition = new Vector3(540f, 300f, 0f);
        Input.PressMouseButton(0);
        Assert.True(Engine.RunUntil(() => GameController.Instance.isPlaying, Fps));
        Input.ReleaseMouseButton(0);
    }

    [Fact]
    public void TryingTheEventSongCountsItsNotesStopsAtTheFirstSegmentAndOffersToJoinTheEvent()
    {
        RemoteConfig("{" + NoteEventOpen + "}");
        StartAtHome();
        TryTheEventSong();

        InfiniteRun run = InfiniteRun.Instance;
        // The song's NotePercent put a note over the first jump; the ball takes it as it flies.
        Assert.Contains(run.allNotes, n => n.name == "Note_1");
        // The offer is waited for over up to 60 seconds. It must come while the run is still
        // inside the first segment, before that segment's EndDistance.
        Assert.True(Engine.RunUntil(() => Popup<NoteEventTry>() != null, 60 * Fps), "no NoteEventTry at " + run.currPosition);
        Assert.True(run.currPosition < run.ListSplineSettings[0].EndDistance);
        NoteEventTry offer = Popup<NoteEventTry>();
        Assert.Equal("Jingle Bells", Label(offer.window, "SongName"));
        Assert.Equal("JAM Studio", Label(offer.window, "SongAuthor"));
        Assert.Equal("$1.99", Label(offer.window, "BtnUnlock/Lb"));
        // The ball flies into the second segment and stays there.
        Engine.Step(5 * Fps);
        // The try has stopped the run: the controller no longer plays, and the ball does not move
        // over a further second.
        Assert.False(run.Controller.IsPlaying);
        Vector3 stopped = BallController.Instance.transform.position;
        Engine.Step(Fps);
        Assert.Equal(stopped, BallController.Instance.transform.position);
        // Stopping the try also switches god mode back off.
        Assert.False(GSetting.IsGodMode);
        // Note_1 was taken, so it is gone from the run's notes. It counts once in the run and once
        // for the event.
        Assert.DoesNotContain(run.allNotes, n => n.name == "Note_1");
        Assert.Equal(1, GameController.Instance.GetNote());
        Assert.Equal(1, AchievementData.GetInt(AchievementType.NOTE_EVENT));

        // Join replaces the offer with the event window, which shows the try's one note against
        // the 100 needed.
        Tap(offer.window, "BtnJoinEvent");
        Engine.Step(Fps);
        Assert.Null(Popup<NoteEventTry>());
        Assert.NotNull(Popup<NoteEventUI>());
        Assert.Equal("You have 1/100 notes", Label(Popup<NoteEventUI>().window, "Status"));

        // Closing the event window goes Home, out of try mode.
        Tap(Popup<NoteEventUI>().window, "0.BtnClose");
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Home, 5 * Fps), "still in " + ActiveScene);
        Assert.False(GSetting.IsTryPlay);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheTryOfferSellsTheEventSongOnlyWhenTheStorePays()
    {
        RemoteConfig("{" + NoteEventOpen + "}");
        StartAtHome();
        TryTheEventSong();
        Assert.True(Engine.RunUntil(() => Popup<NoteEventTry>() != null, 60 * Fps));
        Engine.Step(Fps);
        NoteEventTry offer = Popup<NoteEventTry>();

        // The store does not pay yet, so the tap changes nothing: no event song is owned and the
        // offer stays open.
        Tap(offer.window, "BtnUnlock");
        Engine.Step(Fps);
        Assert.Empty(PlayerData.Instance.UnlockedEventSong);
        Assert.NotNull(Popup<NoteEventTry>());

        // Paid: the song is the player's and the end screen plays it again at once, for a life.
        UnityEngine.Purchasing.StandInStore.Pays = true;
        int live = PlayerData.Instance.Live;
        // The tried run is kept so that the wait below can tell a new InfiniteRun instance from
        // the old one.
        InfiniteRun tried = InfiniteRun.Instance;
        Tap(offer.window, "BtnUnlock");
        Engine.Step(Fps);
        Assert.Contains(PlayerData.Instance.UnlockedEventSong, s => s.Path == "JingleBells_JAMStudio.mp3");
        Assert.Null(Popup<NoteEventTry>());
        // Playing again at once costs one life.
        Assert.Equal(live - 1, PlayerData.Instance.Live);
        Assert.True(Engine.RunUntil(() => InfiniteRun.Instance != null && InfiniteRun.Instance != tried, 10 * Fps));
        Assert.Equal(Scenes.Game, ActiveScene);
        Assert.Equal("JingleBells_JAMStudio.mp3", GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// The song the first start draws as its challenge; it is also at index 1 of the song table.
    /// </summary>
    const string FreeSong = "CantSlowDown_ReaktorProductions.mp3";

    // The first start draws the first challenge; the player unlocks three songs, which turns challenges on, and
    // starts again (days later when asked: the start of a new day draws the day's challenge).
    void ComeBackWithThreeSongs(int daysLater)
    {
        // Boot to Game with the default time allowed.
        Assert.True(Boot(Scenes.Game), "first start still in " + ActiveScene);
        Assert.Equal(FreeSong, PlayerPrefs.GetString("CurrChallenge"));
        foreach (string song in new[] { FreeSong, "NeonLights_EvvezoMusic.mp3", "OceanDrive_EvvezoMusic.mp3" })
            PlayerData.Instance.UnlockLevel(song);
        // ACTIVE_CHALLENGE reads 1 once the third song is unlocked.
        Assert.Equal(1, AchievementData.GetInt(AchievementType.ACTIVE_CHALLENGE));
        // With days given, LastLoginDay is set back that many days as a DTimeToUTime string, so
        // the next start sees a new day. With 0 it keeps what the first start wrote.
        if (daysLater > 0)
            PlayerPrefs.SetString("LastLoginDay", PlayerData.DTimeToUTime(DateTime.Today.AddDays(-daysLater)).ToString());
        Restart();
    }

    // Taps play on the loaded level and runs the song to its end screen (a god-mode build with endless mode off:
    // the ball lives through the road and the song ends the run).
    static void PlayToTheEndScreen()
    {
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game && InfiniteRun.Instance != null
            && InfiniteRun.Instance.currPosition > 0 && GameController.Instance.btnPlay.gameObject.activeSelf, 15 * Fps), "still in " + ActiveScene);
        // Set after the level loads and before the tap, so the run the tap starts uses both.
        GSetting.IsGodMode = true;
        GSetting.IsDisableEndlessMode = true;
        Input.mousePosition = new Vector3(540f, 300f, 0f);
        Input.PressMouseButton(0);
        Assert.True(Engine.RunUntil(() => GameController.Instance.isPlaying, Fps));
        Input.ReleaseMouseButton(0);
        // Up to 90 seconds of frames for the song to finish and the end screen to show.
        Assert.True(Engine.RunUntil(() => EndGame.Instance.window.gameObject.activeSelf, 90 * Fps), "no end screen");
    }

    [Fact]
    public void TheDaysChallengePlaysItsSongTheEndScreenRaisesTheCapAndClaimGivesItsReward()
    {
        // The music event is off, so no banner or event popup gets in the way. The two rewards are
        // set so that the claims below can be counted exactly.
        RemoteConfig("{\"ActiveMusicEvent\": false, \"ChallengeReward1\": 70, \"ChallengeReward2\": 120}");
        ComeBackWithThreeSongs(0);

        Assert.Equal(FreeSong, GSetting.CurrentChallenge.Path);
        Assert.True(HomeController.Instance.btnChallenge.gameObject.activeSelf);
        HomeController.Instance.btnChallenge.onClick.Invoke();
        ChallengeUI challenge = ChallengeUI.Instance;
        Assert.True(challenge.window.gameObject.activeSelf);
        Assert.Equal("Can't Slow Down", challenge.lbSongName.text);
        // The three caps are reached at scores 33, 66 and 100. The first two rewards show as set
        // in remote config.
        Assert.Equal(new[] { "33", "66", "100" }, challenge.lbScores.Select(t => t.text));
        Assert.Equal(new[] { "70", "120" }, challenge.lbEarnValues.Take(2).Select(t => t.text));
        Assert.Equal("Start now", challenge.lbDescription.text);
        Assert.False(challenge.btnClaim.gameObject.activeSelf);

        HaveSong(FreeSong);
        challenge.btnStartNow.onClick.Invoke();
        PlayToTheEndScreen();
        // This god-mode run scores between 33 and 65. That reaches the first cap (33) but not the
        // second (66), so Cap is 1 while Earn, the caps already paid, stays 0.
        int score = GameController.Instance.GetScore();
        Assert.InRange(score, 33, 65);
        Assert.Equal(1, GSetting.CurrentChallenge.Cap);
        Assert.Equal(0, GSetting.CurrentChallenge.Earn);

        // The run took mystery boxes: the player leaves them closed. Then the end screen shows the challenge
        // with the cap reached; claim gives the first reward once.
        Assert.True(Engine.RunUntil(() => MisteryBoxReward.Instance.window.gameObject.activeSelf, 5 * Fps));
        MisteryBoxReward.Instance.btnCloseSub.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => ChallengeUI.Instance.window.gameObject.activeSelf, 15 * Fps));
        challenge = ChallengeUI.Instance;
        Assert.Equal("Challenge complete!", challenge.lbDescription.text);
        Assert.True(challenge.btnClaim.gameObject.activeSelf);
        // Two seconds are stepped before reading the gold and claiming.
        Engine.Step(2 * Fps);
        int gold = PlayerData.Instance.Gold;
        challenge.btnClaim.onClick.Invoke();
        Engine.Step(2 * Fps);
        // The first reward of 70 is paid once. Earn becomes 1 and the claim button hides.
        Assert.Equal(gold + 70, PlayerData.Instance.Gold);
        Assert.Equal(1, GSetting.CurrentChallenge.Earn);
        Assert.False(challenge.btnClaim.gameObject.activeSelf);
        // The saved challenge history now holds this song's entry ending in 1,1, in the same
        // comma-separated form the ad test below writes by hand.
        Assert.Contains(FreeSong + ",0,0,False,1,1", PlayerPrefs.GetString("Chanllenged"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ANewDayDrawsANewChallengeAndItsRewardsDoubleByAnAd()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false, \"ChallengeReward1\": 70, \"ChallengeReward2\": 120, "
            + "\"ChallengeReward3\": [{\"EarnType\":\"DIAMOND\",\"Earn\":7}]}");
        ComeBackWithThreeSongs(1);

        // A song unlocked and never challenged yet is the day's challenge.
        string drawn = PlayerPrefs.GetString("CurrChallenge");
        // The draw is random, so any of these songs is accepted.
        Assert.Contains(drawn, new[] { "NeonLights_EvvezoMusic.mp3", "OceanDrive_EvvezoMusic.mp3", "Firefly_EvvezoMusic.mp3" });
        Assert.Equal(drawn, GSetting.CurrentChallenge.Path);
        // Two entries: the first start's challenge and the new day's.
        Assert.Equal(2, PlayerData.Instance.ListChallenged.Count);

        // An earlier end screen reached the last cap.
        GSetting.CurrentChallenge.Cap = 3;
        GSetting.CurrentChallenge.IsDone = true;
        // SaveChallenged writes the changed Cap and IsDone back before the challenge window opens.
        PlayerData.Instance.SaveChallenged();
        int gold = PlayerData.Instance.Gold, diamond = PlayerData.Instance.Diamond;
        HomeController.Instance.btnChallenge.onClick.Invoke();
        ChallengeUI challenge = ChallengeUI.Instance;
        // A challenge that is done hides Start now and offers the doubled rewards.
        Assert.False(challenge.btnStartNow.gameObject.activeSelf);
        Assert.True(challenge.btnDoubleRewards.gameObject.activeSelf);
        challenge.btnDoubleRewards.onClick.Invoke();
        Engine.Step(Fps);
        // Gold grows by 2 × (70 + 120) = 380 and diamonds by 2 × 7 = 14: all three caps are paid
        // doubled, and Earn goes to 3.
        Assert.Equal(gold + 2 * (70 + 120), PlayerData.Instance.Gold);
        Assert.Equal(diamond + 2 * 7, PlayerData.Instance.Diamond);
        Assert.Equal(3, GSetting.CurrentChallenge.Earn);
        Assert.False(challenge.btnDoubleRewards.gameObject.activeSelf);
        Assert.False(challenge.btnStartNow.gameObject.activeSelf);
        // Every cap is marked done once the doubled rewards are paid.
        Assert.All(challenge.objDone, done => Assert.True(done.activeSelf));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DoubledRewardsGiveTheLastCapsTwoCurrenciesBesideTheGold()
    {
        // The third reward lists two currencies, 7 diamonds and 2 lives.
        RemoteConfig("{\"ActiveMusicEvent\": false, \"ChallengeReward1\": 70, \"ChallengeReward2\": 120, "
            + "\"ChallengeReward3\": [{\"EarnType\":\"DIAMOND\",\"Earn\":7},{\"EarnType\":\"LIVE\",\"Earn\":2}]}");
        ComeBackWithThreeSongs(1);
        GSetting.CurrentChallenge.Cap = 3;
        GSetting.CurrentChallenge.IsDone = true;
        PlayerData.Instance.SaveChallenged();
        int gold = PlayerData.Instance.Gold, diamond = PlayerData.Instance.Diamond, live = PlayerData.Instance.Live;
        HomeController.Instance.btnChallenge.onClick.Invoke();
        ChallengeUI.Instance.btnDoubleRewards.onClick.Invoke();
        Engine.Step(Fps);
        Assert.Equal(gold + 2 * (70 + 120), PlayerData.Instance.Gold);
        Assert.Equal(diamond + 2 * 7, PlayerData.Instance.Diamond);
        // Each entry of the third reward is doubled: 4 lives, beside 380 gold and 14 diamonds.
        Assert.Equal(live + 2 * 2, PlayerData.Instance.Live);
        Assert.Equal(3, GSetting.CurrentChallenge.Earn);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ALockedChallengeSongIsUnlockedByAnAdAndPlayed()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false}");
        Assert.True(Boot(Scenes.Game), "first start still in " + ActiveScene);
        foreach (string song in new[] { FreeSong, "NeonLights_EvvezoMusic.mp3", "OceanDrive_EvvezoMusic.mp3" })
            PlayerData.Instance.UnlockLevel(song);
        // The day's challenge is the song sold for an ad.
        const string AdsSong = "Firefly_EvvezoMusic.mp3";
        // The challenge history is written by hand: the free song and the ad-priced song, both
        // unplayed, with entries split by |. CurrChallenge points at the second song.
        PlayerPrefs.SetString("Chanllenged", FreeSong + ",0,0,False,0,0|" + AdsSong + ",0,0,False,0,0");
        PlayerPrefs.SetString("CurrChallenge", AdsSong);
        // The restart reads the hand-written history and the current challenge.
        Restart();
        HaveSong(AdsSong);

        HomeController.Instance.btnChallenge.onClick.Invoke();
        ChallengeUI challenge = ChallengeUI.Instance;
        Assert.Equal("Firefly", challenge.lbSongName.text);
        // The ad marker shows because the song is not unlocked yet.
        Assert.True(challenge.objAds.activeSelf);
        int live = PlayerData.Instance.Live;
        // Start now plays the ad, unlocks the song and loads Game; the start costs one life.
        challenge.btnStartNow.onClick.Invoke();

        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 10 * Fps), "still in " + ActiveScene);
        Assert.Contains(AdsSong, PlayerData.Instance.UnlockedLevel);
        Assert.Equal(AdsSong, GSetting.ListSong[GSetting.SelectedId].Path);
        Assert.Equal(live - 1, PlayerData.Instance.Live);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnAchievementReachedInARunWaitsForHomeWhereItsToastClaimsItAndTheBadgeCountsIt()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false}");
        StartAtHome();
        Assert.False(HomeController.Instance.achievementClaimDot.activeSelf);
        // 19 songs started: the 20th reaches "Start 20 songs" (id 22, 100 gold).
        AchievementData.SetInt(AchievementType.SONG_START, 19);
        HaveSong(FreeSong);
        HomeController.Instance.PlaySong(FreeSong, true);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game && InfiniteRun.Instance != null
            && InfiniteRun.Instance.currPosition > 0, 15 * Fps), "still in " + ActiveScene);
        // Starting the 20th song moves the counter to 20 and unlocks achievement 22 while in Game.
        Assert.Equal(20, AchievementData.GetInt(AchievementType.SONG_START));
        Assert.Contains(22, PlayerData.Instance.UnlockedAchievement);
        Engine.Step(3 * Fps);
        // Three seconds in Game bring no toast.
        Assert.Null(Popup<AchievementNotice>());

        UISupport.Instance.LoadLevel(Scenes.Home);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Home, 5 * Fps), "still in " + ActiveScene);
        Assert.True(Engine.RunUntil(() => Popup<AchievementNotice>() != null, Fps));
        Assert.True(HomeController.Instance.achievementClaimDot.activeSelf);
        // Half a second lets the badge count update.
        Engine.Step(Fps / 2);
        Assert.Equal("1", HomeController.Instance.achievementCount.text);
        AchievementNotice toast = Popup<AchievementNotice>();
        Transform window = toast.transform.Find("Window");
        Assert.Equal("Start 20 songs", Label(window, "Name"));
        Assert.Equal("+100", Label(window, "Status"));
        int gold = PlayerData.Instance.Gold;
        // The claim pays the 100 gold.
        Tap(window, "BtnClaim");
        // A second tap while the toast slides away finds no button to tap.
        Engine.Step(2);
        // The second tap happens only if the button is still active after two frames. Either way,
        // the gold must have risen by 100 exactly once.
        if (window.Find("BtnClaim").gameObject.activeInHierarchy)
            Tap(window, "BtnClaim");
        Assert.Equal(gold + 100, PlayerData.Instance.Gold);
        // Claimed achievements move to ReceivedAchievement, and the badge dot goes off.
        Assert.Contains(22, PlayerData.Instance.ReceivedAchievement);
        Engine.Step(Fps);
        Assert.Null(Popup<AchievementNotice>());
        Assert.False(HomeController.Instance.achievementClaimDot.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// The store page that both the rate-us and force-update buttons open.
    /// </summary>
    const string StoreUrl = "http://play.google.com/store/apps/details?id=com.colorballrun.game";

    // Home after a restart with this many games played and this best score.
    void ComeBackAfterPlaying(int plays, int bestScore)
    {
        // Sets the play count and best score, then starts again so the next start reads them.
        AchievementData.SetInt(AchievementType.PLAY_COUNT, plays);
        AchievementData.SetInt(AchievementType.GET_SCORE, bestScore);
        Restart();
    }

    [Fact]
    public void RateUsOpensAtThePlayCountAndScoreTheRemoteConfigGivesAndRatingOpensTheStore()
    {
        // Rate us opens at 3 plays with a best score of at least 100. After Later, it asks again
        // only above 300.
        RemoteConfig("{\"ActiveMusicEvent\": false, \"RateAtPlayCount\": 3, \"RateAtScore\": 100, \"RateAtSecondScore\": 300}");
        StartAtHome();
        Assert.Null(Popup<RateUs>());
        // 2 plays is under the play count, so there is no popup despite the score of 150.
        ComeBackAfterPlaying(2, 150);
        Assert.Null(Popup<RateUs>());

        ComeBackAfterPlaying(3, 150);
        RateUs rate = Popup<RateUs>();
        Assert.NotNull(rate);
        Assert.Equal("Do you enjoy the game?\nPlease rate us five stars!", Label(rate.window, "Message"));
        // The header is hidden while the popup shows and comes back after rating.
        Assert.False(UISupport.Instance.header.gameObject.activeSelf);
        Tap(rate.window, "BtnYes");
        Assert.Contains(StoreUrl, Application.OpenedURLs);
        // RateLater 99 means rate us never opens again; Later stores 1, as the next test shows.
        Assert.Equal(99, PlayerPrefs.GetInt("RateLater"));
        Assert.Equal(1, AchievementData.GetInt(AchievementType.RATE_FIVE_STAR));
        // Rating five stars also unlocks achievement 3.
        Assert.Contains(3, PlayerData.Instance.UnlockedAchievement);
        Assert.True(UISupport.Instance.header.gameObject.activeSelf);
        Engine.Step(Fps);
        Assert.Null(Popup<RateUs>());

        // Even at 10 plays and 1000 points, the stored 99 keeps it closed.
        ComeBackAfterPlaying(10, 1000);
        Assert.Null(Popup<RateUs>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RateLaterAsksAgainOnlyAboveTheSecondScoreAndDontAskNeverAgain()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false, \"RateAtPlayCount\": 3, \"RateAtScore\": 100, \"RateAtSecondScore\": 300}");
        StartAtHome();
        ComeBackAfterPlaying(3, 150);
        Tap(Popup<RateUs>().window, "BtnNo");
        Assert.Equal(1, PlayerPrefs.GetInt("RateLater"));
        Assert.Empty(Application.OpenedURLs);

        // 250 is under the second threshold of 300, so no popup opens; 350 is over it, and the
        // popup opens.
        ComeBackAfterPlaying(4, 250);
        Assert.Null(Popup<RateUs>());
        ComeBackAfterPlaying(5, 350);
        // Don't ask stores 99, as rating does, but opens no store page.
        Tap(Popup<RateUs>().window, "DontAsk");
        Assert.Equal(99, PlayerPrefs.GetInt("RateLater"));

        ComeBackAfterPlaying(6, 1000);
        Assert.Null(Popup<RateUs>());
        Assert.Empty(Application.OpenedURLs);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ForceUpdateAsksForTheNewVersionAndTwoLeavesNoWayToClose()
    {
        // LastVersion matches the running version, so nothing opens even with ForceUpdate at 2.
        RemoteConfig("{\"ActiveMusicEvent\": false, \"ForceUpdate\": 2, \"LastVersion\": \"" + Application.version + "\"}");
        StartAtHome();
        Assert.Null(Popup<ForceUpdate>());

        // With a newer LastVersion and ForceUpdate 2, the close button is hidden. Update opens the
        // store, and the popup stays afterwards.
        RemoteConfig("{\"ActiveMusicEvent\": false, \"ForceUpdate\": 2, \"LastVersion\": \"9.9\"}");
        Restart();
        ForceUpdate update = Popup<ForceUpdate>();
        Assert.NotNull(update);
        Assert.False(update.window.Find("BtnClose").gameObject.activeSelf);
        Tap(update.window, "BtnUpdate");
        Assert.Contains(StoreUrl, Application.OpenedURLs);
        Engine.Step(Fps);
        Assert.NotNull(Popup<ForceUpdate>());

        // ForceUpdate 1 shows the close button, and closing removes the popup.
        RemoteConfig("{\"ActiveMusicEvent\": false, \"ForceUpdate\": 1, \"LastVersion\": \"9.9\"}");
        Restart();
        update = Popup<ForceUpdate>();
        Assert.True(update.window.Find("BtnClose").gameObject.activeSelf);
        Tap(update.window, "BtnClose");
        Engine.Step(Fps);
        Assert.Null(Popup<ForceUpdate>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASongThatCannotBeDownloadedGivesANoticeWhoseCloseGoesBackHome()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false}");
        StartAtHome();
        // No song server answers: every mirror refuses the download.
        HomeController.Instance.PlaySong(FreeSong, true);
        // Up to 30 seconds for the download attempts to fail and the notice to appear.
        Assert.True(Engine.RunUntil(() => Popup<NoticeMessage>() != null, 30 * Fps), "no notice");
        NoticeMessage notice = Popup<NoticeMessage>();
        Engine.Step(Fps);
        Assert.Equal("Download failed. Please check your connection and try again!", Label(notice.window, "2.Message"));
        // The background shown behind the notice is hidden by closing it; two seconds later the
        // player is back in Home.
        Assert.True(UISupport.Instance.TutorialBackground.gameObject.activeSelf);

        Tap(notice.window, "0.BtnClose");
        Assert.False(UISupport.Instance.TutorialBackground.gameObject.activeSelf);
        Engine.Step(2 * Fps);
        Assert.Equal(Scenes.Home, ActiveScene);
        Assert.NotNull(HomeController.Instance);
        Assert.Null(Popup<NoticeMessage>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFolderGoneSinceLastTimeGivesTheNoticeOfItsIdAndCloseJustCloses()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false}");
        StartAtHome();
        // The music folder lists an album folder, which is gone by the time the player taps it.
        string music = Path.Combine(dataFolder, "Music");
        Directory.CreateDirectory(Path.Combine(music, "Album"));
        // Pointing the selector at the music folder and running Init lists its subfolders as
        // FileObject rows, each labelled by its 1.lb child.
        PlayerData.Instance.SetCurrentFolderPath(music);
        FileSelector.Instance.Init();
        Engine.Step(Fps);
        FileObject album = GSetting.AllFileObject.Single(f => f.transform.Find("1.lb").GetComponent<Text>().text == "Album");
        // The folder is deleted after it was listed, so the tap finds it gone.
        Directory.Delete(Path.Combine(music, "Album"));
        album.GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps);
        NoticeMessage notice = Popup<NoticeMessage>();
        Assert.NotNull(notice);
        Assert.Equal("Can't open this folder!", Label(notice.window, "2.Message"));
        Tap(notice.window, "0.BtnClose");
        Engine.Step(Fps);
        Assert.Null(Popup<NoticeMessage>());
        // Closing this notice leaves the player in Home.
        Assert.Equal(Scenes.Home, ActiveScene);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SixTapsOnTheIdButtonShowTheFirebaseTokenWhichCopies()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false}");
        StartAtHome();
        HomeController.Instance.btnSettings.onClick.Invoke();
        // Five taps do nothing; the sixth opens the token message.
        for (int i = 0; i < 5; i++) SettingManager.Instance.btnShowFirebaseId.onClick.Invoke();
        Engine.Step(Fps);
        Assert.Null(Popup<SystemMessage>());
        SettingManager.Instance.btnShowFirebaseId.onClick.Invoke();
        Engine.Step(Fps);
        SystemMessage message = Popup<SystemMessage>();
        Assert.NotNull(message);
        string token = Label(message.window, "Message");
        Assert.StartsWith("local-", token);

        Tap(message.window, "BtnCopy");
        Assert.Equal(token, GUIUtility.systemCopyBuffer);
        // Copy puts the token on the clipboard and then hides itself.
        Assert.False(message.window.Find("BtnCopy").gameObject.activeSelf);
        Tap(message.window, "BtnClose");
        Engine.Step(Fps);
        Assert.Null(Popup<SystemMessage>());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void BackOnHomeAsksToQuitResumeStaysAndExitQuits()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false}");
        StartAtHome();
        // The daily reward shown on start is closed before Escape is pressed.
        DailyReward.Instance.BtnClose_Click();
        Engine.Step(Fps);
        Input.PressKey(KeyCode.Escape);
        Engine.Step(Fps);
        PauseGame pause = Popup<PauseGame>();
        Assert.NotNull(pause);
        Assert.True(UISupport.Instance.isPausePopupShow);
        Tap(pause.window, "BtnResume");
        Engine.Step(Fps);
        Assert.Null(Popup<PauseGame>());
        // Resume closes the prompt without asking the engine to quit.
        Assert.False(Engine.QuitRequested);

        Input.PressKey(KeyCode.Escape);
        Engine.Step(Fps);
        Tap(Popup<PauseGame>().window, "BtnExit");
        // Exit asks the engine to quit; the scene stays Home.
        Assert.True(Engine.QuitRequested);
        Assert.Equal(Scenes.Home, ActiveScene);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheStartSchedulesTheDayOneAndRepeatingRemindersWithLocalizedTexts()
    {
        Assert.True(Boot(Scenes.Game), "still in " + ActiveScene);
        const int Day = 86400;
        // Sorted by id and reduced to tuples, the schedules compare as one list: day 1 once
        // (interval 0), then days 3, 6 and 9, each repeating every 9 days.
        var scheduled = UTNotifications.Manager.Instance.Scheduled.OrderBy(n => n.Id)
            .Select(n => (n.Id, n.Title, n.Text, n.TriggerInSeconds, n.IntervalSeconds)).ToList();
        Assert.Equal(new[]
        {
            (1, "Color Ball Run", "New songs are waiting for you. Come back and play!", Day, 0),
            (2, "Color Ball Run", "Your lives are full. Let's roll!", 3 * Day, 9 * Day),
            (3, "Color Ball Run", "We miss you! Play a song today.", 6 * Day, 9 * Day),
            (4, "Color Ball Run", "New songs are waiting for you. Come back and play!", 9 * Day, 9 * Day),
        }, scheduled);

        // A second start replaces them.
        Restart();
        // Still four after the restart, so the new schedule replaced the old one rather than
        // adding four more.
        Assert.Equal(4, UTNotifications.Manager.Instance.Scheduled.Count);
        Assert.Empty(Engine.Exceptions);
    }

    // The content service's catalogue: two songs, the newer one last in the file.
    void ContentCatalogue()
    {
        string file = Path.Combine(dataFolder, "catalogue.json");
        // Old One comes first in the file and New One is the newer. Only the text of the urls is
        // checked.
        File.WriteAllText(file, "[{\"songName\":\"Old One\",\"singer\":\"A\",\"urlSong\":\"http://127.0.0.1:9/c/Old_One.mp3\",\"urlContent\":\"http://127.0.0.1:9/c/Old_One.bin\",\"lastUpdated\":\"2019-01-01T00:00:00Z\"},"
            + "{\"songName\":\"New One\",\"singer\":\"B\",\"urlSong\":\"http://127.0.0.1:9/c/New_One.mp3\",\"urlContent\":\"http://127.0.0.1:9/c/New_One.bin\",\"lastUpdated\":\"2019-06-01T00:00:00Z\"}]");
        // The game reads the catalogue's path from CONTENT_TOOL_FILE; Dispose clears it.
        Environment.SetEnvironmentVariable("CONTENT_TOOL_FILE", file);
    }

    [Fact]
    public void SixTapsSwitchTheSongListToTheContentCatalogueAndSixMoreSwitchBack()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false}");
        StartAtHome();
        ContentCatalogue();
        // The table's song count, to compare with after switching back.
        int tableSongs = GSetting.ListSong.Count;
        HomeController.Instance.btnSettings.onClick.Invoke();
        Engine.Step(Fps);
        // Six taps switch to the catalogue. The switch is waited for over up to 5 seconds.
        for (int i = 0; i < 6; i++) SettingManager.Instance.btnSwitchContentMode.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => GSetting.IsUseContentTool, 5 * Fps));
        Engine.Step(Fps);

        // Songs come newest first by lastUpdated, though New One is last in the file. Every
        // catalogue song is priced by ad, and its ContentPath is the catalogue's urlSong.
        Assert.Equal(new[] { "New One", "Old One" }, GSetting.ListSong.Select(s => s.Name));
        Assert.All(GSetting.ListSong, s => Assert.Equal(Currency.ADS, s.PriceType));
        Assert.Equal("http://127.0.0.1:9/c/New_One.mp3", GSetting.ListSong[0].ContentPath);
        // The switch returns Home to its centre screen.
        Assert.Same(HomeController.Instance.homeTrans, HomeController.Instance.currentCenter);
        // Home's rows are sorted by object name, and each must show one catalogue song.
        Assert.Equal(new[] { "New One", "Old One" }, HomeController.Instance.allSongItem.OrderBy(r => r.name).Select(r => r.songInfor.Name));

        // Six more taps restore the song table, with the free song back at index 1.
        for (int i = 0; i < 6; i++) SettingManager.Instance.btnSwitchContentMode.onClick.Invoke();
        Engine.Step(Fps);
        Assert.False(GSetting.IsUseContentTool);
        Assert.Equal(tableSongs, GSetting.ListSong.Count);
        Assert.Equal(FreeSong, GSetting.ListSong[1].Path);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AContentToolBuildStartsOnTheCatalogue()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false}");
        ContentCatalogue();
        // Replaces the Init builder with one that builds Init as usual and then marks its
        // InitController as a content-tool build before any frame runs.
        UnityEngine.SceneManagement.SceneManager.RegisterScene(Scenes.Init, () =>
        {
            Scenes.BuildInit();
            GameObject.Find("InitController").GetComponent<InitController>().isUseContentTool = true;
        });
        Assert.True(Boot(Scenes.Home), "still in " + ActiveScene);
        Engine.Step(Fps);
        Assert.True(GSetting.IsUseContentTool);
        Assert.Equal(new[] { "New One", "Old One" }, GSetting.ListSong.Select(s => s.Name));
        Assert.Equal(new[] { "New One", "Old One" }, HomeController.Instance.allSongItem.OrderBy(r => r.name).Select(r => r.songInfor.Name));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AContentToolBuildWhoseCatalogueNeverLoadsSaysSoAfterAMinute()
    {
        // No catalogue: the content service answers each load with a failure.
        UnityEngine.SceneManagement.SceneManager.RegisterScene(Scenes.Init, () =>
        {
            // The same content-tool Init builder as in the test above, but with no catalogue file
            // set.
            Scenes.BuildInit();
            GameObject.Find("InitController").GetComponent<InitController>().isUseContentTool = true;
        });
        // After 59 seconds Home is not reached and no notice shows. The notice comes within the
        // next 2 seconds, near the one-minute mark.
        Assert.False(Boot(Scenes.Home, 59));
        Assert.Null(Popup<NoticeMessage>());
        Assert.True(Engine.RunUntil(() => Popup<NoticeMessage>() != null, 2 * Fps), "no notice");
        Engine.Step(Fps);
        Assert.Equal("Out of time! Load content from server fail please restart application to try again!", Label(Popup<NoticeMessage>().window, "2.Message"));
        // With no content, boot stays in Init.
        Assert.Equal(Scenes.Init, ActiveScene);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheNoteEventRunsOnlyInsideItsWindowAndAfterEnoughSongsAndAnEndedOneForgetsItsNotes()
    {
        RemoteConfig("{" + NoteEventOpen + "}");
        StartAtHome();
        Assert.True(GSetting.isEventNote);
        AchievementData.SetInt(AchievementType.NOTE_EVENT, 40);
        AchievementData.SetInt(AchievementType.NOTE_EVENT_EARN, 1);

        // The event ended yesterday: no banner, no event song, its counters start over.
        string yesterday = DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ssK");
        // Before this restart the note counters are 40 and 1. An end time in the past clears both
        // to 0.
        RemoteConfig("{" + NoteEventOpen + ", \"NoteEventEndTime\": \"" + yesterday + "\"}");
        Restart();
        Assert.False(GSetting.isEventNote);
        Assert.Equal(0, AchievementData.GetInt(AchievementType.NOTE_EVENT));
        Assert.Equal(0, AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN));
        Assert.DoesNotContain(HomeController.Instance.allSongItem, r => r.objectType == (int)ObjectType.EVENT_NOTE);

        // Inside the window, but the player has unlocked fewer songs than the event asks for.
        RemoteConfig("{\"MusicEventAfterUnlockedLevelCount\": 3}");
        // The event needs three unlocked songs and the player has fewer, so it stays off.
        Restart();
        Assert.True(PlayerData.Instance.UnlockedLevel.Count < 3);
        Assert.False(GSetting.isEventNote);
        Assert.DoesNotContain(HomeController.Instance.allSongItem, r => r.objectType == (int)ObjectType.EVENT_NOTE);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NoteEventRewardsByAdAreGivenOnceAndNothingIsGivenBelowTheFirstTier()
    {
        // This event's first tier gives lives at 10 notes.
        RemoteConfig("{" + NoteEventOpen + ", \"NoteEvent\": [{\"count\":10,\"earn\":[{\"earnType\":\"LIVE\",\"earn\":2}]},"
            + "{\"count\":30,\"earn\":[{\"earnType\":\"GOLD\",\"earn\":50}]},{\"count\":60,\"earn\":[{\"earnType\":\"SONG\",\"earn\":\"JingleBells_JAMStudio.mp3\"}]}]}");
        // Tiers: 10 notes give 2 lives, 30 give 50 gold, 60 give the song. The total shown is 60.
        StartAtHome();
        // 9 notes is below the first tier, so Congratulations is hidden and Claim gives nothing.
        AchievementData.SetInt(AchievementType.NOTE_EVENT, 9);
        int live = PlayerData.Instance.Live;
        Transform window = OpenNoteEvent().window;
        Assert.Equal("You have 9/60 notes", Label(window, "Status"));
        Assert.False(window.Find("Congratulations").gameObject.activeSelf);
        Tap(window, "BtnClaim");
        Assert.Equal(live, PlayerData.Instance.Live);
        Assert.Equal(0, AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN));
        Tap(window, "0.BtnClose");
        Engine.Step(Fps);

        // 10 notes reaches the first tier.
        AchievementData.SetInt(AchievementType.NOTE_EVENT, 10);
        window = OpenNoteEvent().window;
        // The game keeps the x2 button hidden; what it is wired to plays the ad, which gives the reached tier.
        Assert.False(window.Find("BtnDoubleRewards").gameObject.activeSelf);
        Tap(window, "BtnDoubleRewards");
        Engine.Step(Fps);
        // Only a rise in lives is checked, not its size.
        Assert.True(PlayerData.Instance.Live > live);
        Assert.Equal(1, AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN));
        Assert.True(window.Find("Progress/Step/1/Gift/Finish").gameObject.activeSelf);
        // Claim and x2 after the tier was paid leave lives unchanged. The event stays on because
        // its last tier is not reached.
        int after = PlayerData.Instance.Live;
        Tap(window, "BtnClaim");
        Tap(window, "BtnDoubleRewards");
        Engine.Step(Fps);
        Assert.Equal(after, PlayerData.Instance.Live);
        Assert.True(GSetting.isEventNote);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ALowerScoreKeepsTheCapAlreadyReachedAndItsRewardsStillWait()
    {
        RemoteConfig("{\"ActiveMusicEvent\": false, \"ChallengeReward1\": 70, \"ChallengeReward2\": 120}");
        ComeBackWithThreeSongs(0);
        // An earlier run reached the second cap (66); its rewards are not claimed yet.
        GSetting.CurrentChallenge.Cap = 2;
        // Saved so that the run below starts from cap 2.
        PlayerData.Instance.SaveChallenged();

        HaveSong(FreeSong);
        HomeController.Instance.PlaySong(FreeSong, true);
        PlayToTheEndScreen();
        // The score reaches only cap 1, under the saved cap 2. The cap stays 2, and the challenge
        // is not done.
        Assert.InRange(GameController.Instance.GetScore(), 33, 65);
        Assert.Equal(2, GSetting.CurrentChallenge.Cap);
        Assert.False(GSetting.CurrentChallenge.IsDone);

        Assert.True(Engine.RunUntil(() => MisteryBoxReward.Instance.window.gameObject.activeSelf, 5 * Fps));
        MisteryBoxReward.Instance.btnCloseSub.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => ChallengeUI.Instance.window.gameObject.activeSelf, 15 * Fps));
        Engine.Step(2 * Fps);
        int gold = PlayerData.Instance.Gold;
        ChallengeUI.Instance.btnClaim.onClick.Invoke();
        Engine.Step(3 * Fps);
        // Claim pays both waiting caps: 70 + 120 = 190 gold, and Earn goes to 2.
        Assert.Equal(gold + 70 + 120, PlayerData.Instance.Gold);
        Assert.Equal(2, GSetting.CurrentChallenge.Earn);
        Assert.Empty(Engine.Exceptions);
    }
}
