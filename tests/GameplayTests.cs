using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Host;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// "2.Game" as the host builds it, played as a player plays it: the song's chart in the data folder (or on a local
// mirror), a tap to start, the ball steered by dragging a finger, every contact made by the run itself.
public class GameplayTests : GameTest
{
    readonly List<string> logs = new List<string>();

    // What the game logs from now on (a new start of the engine drops the listener).
    void Listen() => Engine.Logged += (type, message) => logs.Add(message);

    static InfiniteRun Run => InfiniteRun.Instance;
    static GameController Game => GameController.Instance;
    static float BallX => BallController.Instance.transform.localPosition.x;

    // The finger: pressed where the drag starts, its x moved so that the drag carries the ball to a lateral target.
    float pressX, pressBallX;
    bool pressed;
    // From this road distance on (in this endless round) the player steers into a ball of another colour.
    float blunderAt = float.MaxValue;
    int blunderRound;
    // The player lets the standing balls of its colour pass by.
    bool skipReal;
    // The lane the ball flies in over a jump that carries an event note.
    float airLane;
    readonly Dictionary<MoveBall, float> lastMoveX = new Dictionary<MoveBall, float>();

    void Press()
    {
        pressX = 540f;
        // SteerTo measures from the ball's place at this press: steering to that same x gives no
        // drag at all.
        pressBallX = BallX;
        Input.mousePosition = new Vector3(pressX, 300f, 0f);
        Input.PressMouseButton(0);
        pressed = true;
    }

    void Release()
    {
        Input.ReleaseMouseButton(0);
        pressed = false;
    }

    void SteerTo(float x)
    {
        // Road units become pixels at Screen.width / FingerSpeed per unit. With a width of 1080
        // and a FingerSpeed of 9 that is 120 pixels per unit, so a 2-unit move is a 240-pixel
        // drag.
        float drag = (x - pressBallX) * Screen.width / RemoteCfg.GetFloat(RemoteKey.FingerSpeed);
        Input.mousePosition = new Vector3(pressX + drag, 300f, 0f);
    }

    // A player's eye on the road: the lateral place the ball should hold for the nearest thing ahead.
    float? Target()
    {
        // The ball's own texture, by the index of its colour in ListColor; rows are told apart by
        // texture, not by colour.
        Texture own = PrefabSupport.Instance.ballTextures[GSetting.ListColor.IndexOf(BallController.Instance.currColor)];
        float pos = Run.currPosition;
        float best = float.MaxValue;
        float? target = null;
        void Consider(float distance, float? x)
        {
            float gap = distance - pos;
            // Things more than 1.5 units behind are dropped, and a null place (nothing to steer
            // for) is never chosen. Of the rest the smallest gap wins, so the nearest thing ahead
            // decides.
            if (gap < -1.5f || gap >= best || x == null) return;
            best = gap;
            target = x;
        }
        foreach (ColorBallTrap trap in Run.allColorTraps.Where(t => t.gameObject.activeInHierarchy))
        {
            Transform balls = trap.transform.Find("Balls");
            // The planned blunder flips the choice to balls of another texture. It applies only to
            // traps at or past blunderAt, and only in round blunderRound (0 is the first round).
            bool miss = trap.point.distance >= blunderAt && Run.GetSpeedStep() == blunderRound;
            for (int i = 0; i < balls.childCount; i++)
            {
                Transform b = balls.GetChild(i);
                // Only the first three children, or four on a four-ball row, are compared.
                // Comparing with miss picks own-colour balls normally and the others when a
                // blunder is due.
                if (i < (trap.point.isFourBall ? 4 : 3) && (b.GetChild(0).GetComponent<Renderer>().materials[0].GetTexture("_MainTex") == own) != miss)
                    Consider(trap.point.distance, b.localPosition.x);
            }
        }
        foreach (StaticBall sb in Run.allStaticBallTraps.Where(t => t.gameObject.activeInHierarchy))
        {
            float bx = sb.transform.Find("Ball").localPosition.x;
            // Fake balls, and real ones while skipReal is set, are steered around rather than
            // into.
            Consider(sb.point.distance, sb.isFakeBall || skipReal ? Avoid(bx) : bx);
        }
        foreach (MoveBall mb in Run.allMoveBallTraps.Where(t => t.gameObject.activeInHierarchy))
        {
            float bx = mb.transform.Find("Ball").localPosition.x;
            // The direction comes from the x seen on the last call. A ball seen for the first time
            // is taken to move towards +x; one that stood still gives 0.
            float dir = lastMoveX.TryGetValue(mb, out float last) ? Math.Sign(bx - last) : 1f;
            lastMoveX[mb] = bx;
            // Where the moving ball will be on arrival: its lateral speed times the time left,
            // which is the road gap divided by the run's speed.
            float at = bx + dir * GSetting.RunColorTrapSpeed * Math.Max(0f, mb.point.distance - pos) / Run.Controller.Speed;
            // The prediction folds back at ±4, at most four times: 5 becomes 3, -6 becomes -2.
            for (int i = 0; i < 4 && (at > 4f || at < -4f); i++) at = at > 4f ? 8f - at : -8f - at;
            // A fake moving ball is avoided where it is predicted to be; a real one is followed at
            // its present x.
            Consider(mb.point.distance, mb.isFakeBall ? Avoid(at) : bx);
        }
        foreach (GoldItem gold in Run.allGoldItems.Where(t => t.gameObject.activeInHierarchy))
            Consider(gold.customTrans.distance, gold.transform.Find("Gold").localPosition.x);
        foreach (MisteryBox box in Run.allMisteryBoxs.Where(t => t.gameObject.activeInHierarchy))
            Consider(box.customTrans.distance, 0f);
        return target;
    }

    /// <summary>
    /// No steering when the ball is already more than 2.5 off. Otherwise the target is 3.5 towards
    /// the other side: ball at 0 and fake at 1 gives -2.5, while ball at 3 and fake at -1 gives
    /// null.
    /// </summary>
    static float? Avoid(float x) => Math.Abs(BallX - x) > 2.5f ? (float?)null : (x > 0 ? x - 3.5f : x + 3.5f);

    // Plays on: presses play when the game waits for it, then steers the ball frame by frame.
    bool Drive(Func<bool> until, int maxFrames)
    {
        return Engine.RunUntil(() =>
        {
            if (until()) return true;
            // While "tap to play" shows without the tutorial, the finger goes down on one frame
            // and up on the next, so the run is started by a full tap.
            if (Game.btnPlay.gameObject.activeSelf && !Game.tutorialTrans.gameObject.activeSelf)
            {
                if (pressed) Release();
                else Press();
            }
            // A tap that started the run was lifted: the finger comes down again to steer.
            else if (Game.isPlaying && !pressed)
                Press();
            else if (Game.isPlaying && pressed)
            {
                // In the air over a jump, the ball keeps to the lane the test picks (the middle unless set).
                float? x = Run.Controller.IsPlaying || Run.allNotes.Count == 0 ? Target() : airLane;
                // The clamp keeps the test's own targets within ±4.5; the drag test shows the game
                // stops the ball at 4.75.
                if (x != null) SteerTo(Math.Clamp(x.Value, -4.5f, 4.5f));
            }
            return false;
        }, maxFrames);
    }

    // A short song of three segments: (seconds, string) notes per track; chords list their strings in ascending order.
    const string SongFile = "CantSlowDown_ReaktorProductions.mp3";
    static readonly (float, int)[] Easy =
    {
        (1f, 1), (2f, 0), (3f, 0), (3f, 1), (3f, 2), (4f, 2), (5f, 1), (5f, 4), (6f, 4),
        (7.5f, 1), (8.5f, 0), (8.5f, 1), (8.5f, 2), (8.5f, 3), (9.5f, 0), (10.5f, 4), (12f, 2), (13f, 1),
    };
    static readonly (float, int)[] Normal = { (4.5f, 0), (12.5f, 2), (12.5f, 4) };
    static readonly (float, int)[] Advance = { (1.5f, 2), (2.5f, 4), (8f, 0), (8f, 4), (9f, 4), (13.5f, 4) };

    /// <summary>
    /// The invariant culture writes times as "1.5" on every machine locale. noteOrder and nodeID
    /// are the note's index in its track.
    /// </summary>
    static string Track((float, int)[] notes) => "[" + string.Join(",", notes.Select((n, i) =>
        "{\"noteOrder\":" + i + ",\"timeAppear\":" + n.Item1.ToString(System.Globalization.CultureInfo.InvariantCulture) +
        ",\"duration\":0,\"type\":\"tap\",\"nodeID\":" + i + ",\"stringIndex\":" + n.Item2 +
        ",\"isSlash\":false,\"isShake\":false,\"numberNoteID\":0}")) + "]";

    // A returning player in Home picks the song, whose chart and audio are in the data folder's Songs/, as FileDownloader keeps them.
    void PlaySong((float, int)[] easy = null, (float, int)[] normal = null, (float, int)[] advance = null, Action<Song> table = null)
    {
        StartAtHome();
        // Listening only after StartAtHome: its restart resets the engine, which would drop an
        // earlier listener.
        Listen();
        // The song's table entry is changed before the files are written and the level is built,
        // so the build sees the change.
        table?.Invoke(GSetting.ListSong.First(song => song.Path == SongFile));
        string songs = System.IO.Path.Combine(dataFolder, "Songs");
        System.IO.Directory.CreateDirectory(songs);
        string name = System.IO.Path.Combine(songs, SongFile.Replace(".mp3", string.Empty));
        System.IO.File.WriteAllText(name + ".bin", "{\"easy\":" + Track(easy ?? Easy) + ",\"normal\":" + Track(normal ?? Normal) + ",\"advance\":" + Track(advance ?? Advance) + "}");
        System.IO.File.WriteAllBytes(name + ".mp3", new byte[6 * 1024]);
        HomeController.Instance.PlaySong(SongFile, true);
        Assert.True(Engine.RunUntil(LevelReady, 10 * Fps), "still in " + ActiveScene);
    }

    // The level is built: the ball stands at the start of the road and "tap to play" shows.
    static bool LevelReady() => ActiveScene == Scenes.Game && InfiniteRun.Instance != null && Run.currPosition > 0 && Game.btnPlay.gameObject.activeSelf;

    // Plays the song until something holds, steering as a player does.
    void PlayUntil(Func<bool> until, int seconds = 30)
    {
        Assert.True(Drive(until, seconds * Fps), $"not reached: pos {Run.currPosition} playing {Game.isPlaying}");
    }

    /// <summary>
    /// A stopped game alone is not taken as a death: the ball's collider must be off too.
    /// </summary>
    static bool Dead => !Game.isPlaying && !BallController.Instance.GetComponent<BoxCollider>().enabled;

    [Fact]
    public void TheLevelIsBuiltFromTheSongsNotes()
    {
        // RenderDistance 5000 spawns the whole chart before the run starts, so every obstacle can
        // be counted. With white gates off, the chords of three build colour gates.
        RemoteConfig("{\"ActiveWhiteGate\": false, \"RenderDistance\": 5000}");
        PlaySong();

        // Three road segments split at the two lone marks (6 s and 10.5 s), half a second short of each.
        Assert.Equal(13.5f, GSetting.SongLength);
        Assert.Equal(3, Run.ListSplineSettings.Count);
        // Road distance is 50 + seconds × 40. The first segment ends at 50 + 5.5 × 40 = 270, and
        // the second starts at 50 + 6.5 × 40 = 310.
        Assert.Equal(50f + 5.5f * 40f, Run.ListSplineSettings[0].EndDistance);
        Assert.Equal(50f + 6.5f * 40f, Run.ListSplineSettings[1].StartDistance);
        Assert.Equal(50f + 10f * 40f, Run.ListSplineSettings[1].EndDistance);
        Assert.Equal(50f + 11f * 40f, Run.ListSplineSettings[2].StartDistance);
        // A star's height is its mark's share of the song times 430: 6 / 13.5 × 430 ≈ 191.1.
        Assert.Equal(6f / 13.5f * 430f, Game.stars[0].transform.localPosition.y, 3);
        Assert.Equal(10.5f / 13.5f * 430f, Game.stars[1].transform.localPosition.y, 3);
        Assert.Equal(430f, Game.stars[2].transform.localPosition.y, 3);

        // Every obstacle of the chart, each at its note's distance: seven rows of three balls, the colour gate and
        // the troll gate, a fake and a real standing ball, a fake and a real moving ball, one gold coin, and the
        // mystery boxes of the segments whose box came up.
        Assert.Equal(new[] { 1f, 2f, 4f, 7.5f, 9.5f, 12f, 13f }.Select(t => 50f + t * 40f), Run.allColorTraps.Select(t => t.point.distance));
        // Each row's line is the string of its note: (1 s, 1), (2 s, 0), (4 s, 2) and so on.
        Assert.Equal(new[] { 1, 0, 2, 1, 0, 2, 1 }, Run.allColorTraps.Select(t => t.point.line));
        foreach (ColorBallTrap trap in Run.allColorTraps)
        {
            Texture own = PrefabSupport.Instance.ballTextures[GSetting.ListColor.IndexOf(trap.point.listColor[0])];
            Transform balls = trap.transform.Find("Balls");
            for (int i = 0; i < 3; i++)
                Assert.Equal(i == trap.point.line, balls.GetChild(i).GetChild(0).GetComponent<Renderer>().materials[0].GetTexture("_MainTex") == own);
        }
        // 50 + 3 × 40 = 170 and 50 + 8.5 × 40 = 390, the times of the two chords of three.
        Assert.Equal(new[] { 170f, 390f }, Run.allColorGates.Select(g => g.point.distance));
        // 1.5 s gives 110 and 4.5 s gives 230.
        Assert.Equal(new[] { (110f, false), (230f, true) }, Run.allStaticBallTraps.Select(b => (b.point.distance, b.isFakeBall)));
        // 8 s gives 370 and 12.5 s gives 550.
        Assert.Equal(new[] { (370f, false), (550f, true) }, Run.allMoveBallTraps.Select(b => (b.point.distance, b.isFakeBall)));
        Assert.Equal(new[] { (250f, 1) }, Run.allGoldItems.Select(g => (g.customTrans.distance, g.customTrans.line)));
        // Which boxes exist depends on the per-segment draw in misteryBox, so the expected list is
        // filtered the same way.
        var boxes = new[] { 150f, 410f, 590f }.Where((d, i) => Game.misteryBox[i]);
        Assert.Equal(boxes, Run.allMisteryBoxs.Select(b => b.customTrans.distance));

        // The ball waits at the start in the first colour; the sky is the song's theme; "tap to play" shows.
        Assert.Equal(50f, Run.Controller.Position);
        Assert.Equal(Run.allColorTraps[0].point.listColor[0], BallController.Instance.currColor);
        Assert.Same(GameSupport.Instance.LoadSkybox(GSetting.ListSong[GSetting.SelectedId].Theme), RenderSettings.skybox);
        Assert.True(Game.btnPlay.gameObject.activeSelf);
        Assert.False(Game.tutorialTrans.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AChartThatOpensWithALoneMarkStartsItsSecondSegmentThere()
    {
        PlaySong(new[] { (3f, 4), (4f, 2), (5f, 1), (6f, 4), (7.5f, 1), (9f, 0) });
        Assert.Equal(3, Run.ListSplineSettings.Count);
        // With the lone mark at 3 s, the first segment ends at 50 + 2.5 × 40 = 150 and the second
        // starts at 190.
        Assert.Equal(50f + 2.5f * 40f, Run.ListSplineSettings[0].EndDistance);
        Assert.Equal(50f + 3.5f * 40f, Run.ListSplineSettings[1].StartDistance);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ATapPlaysTheSongAndADragSteersTheBallAlongTheRoad()
    {
        PlaySong();
        int spawned = Run.allColorTraps.Count;
        // Before the run, only road within RenderDistance of the start at 50 holds traps.
        Assert.All(Run.allColorTraps, t => Assert.True(t.point.distance < 50f + RemoteCfg.GetInt(RemoteKey.RenderDistance)));

        Press();
        Engine.Step(1);
        SteerTo(3.5f);
        // 1 + 29 frames at 60 fps is half a second. 50 + 0.5 × 40 = 70, hence the range 65 to 75.
        Engine.Step(29);
        Assert.True(Game.isPlaying);
        Assert.True(SuperpoweredSDK.Instance.IsPlaying());
        // At the song's speed: the road position follows the run clock, the ball is carried along the spline.
        Assert.Equal(50f + 40f * Run.GetTimer(), Run.currPosition, 3);
        Assert.InRange(Run.currPosition, 65f, 75f);
        Assert.InRange(Run.Controller.Position, 65f, 75f);
        Assert.Equal(Run.CurrSpline.InterpolateByDistance(Run.Controller.Position), Run.Controller.transform.position);
        Assert.Equal(3.5f, BallX, 1);
        // Dragging further holds the ball at the road's edge.
        SteerTo(9f);
        Engine.Step(5);
        // The target 9 lies past the edge; the ball stops at 4.75.
        Assert.Equal(4.75f, BallX, 2);
        SteerTo(0f);
        Engine.Step(12);
        Assert.Equal(0f, BallX, 1);

        // Obstacles come in as the road ahead opens up.
        PlayUntil(() => Run.currPosition > 200f);
        Assert.True(Run.allColorTraps.Count > spawned);
        Assert.All(Run.allColorTraps, t => Assert.True(t.point.distance < Run.currPosition + RemoteCfg.GetInt(RemoteKey.RenderDistance)));
        Assert.Empty(Engine.Exceptions);
    }

    // A frame is 1/60 s and a fixed step 0.02 s: the frame after every sixth one runs no fixed step.
    static void ToAFrameWithoutFixedStep() => Engine.RunUntil(() => Time.frameCount % 6 == 0, 6);

    [Fact]
    public void ATouchOnAFrameWithoutAFixedStepStartsTheRunAndANewDragFromWhereTheBallIs()
    {
        PlaySong();
        ToAFrameWithoutFixedStep();
        Press();
        Engine.Step(1);
        // The tap on a frame without a fixed step must still start the run within five frames.
        Assert.True(Engine.RunUntil(() => Game.isPlaying, 5), "the tap was missed");
        SteerTo(3f);
        Engine.Step(15);
        Release();
        Engine.Step(1);
        float x = BallX;
        // 15 frames of drag towards 3 need not get all the way there; the range allows for it.
        Assert.InRange(x, 1f, 3.1f);

        // The finger comes down again where it first did: the ball stays until it moves.
        ToAFrameWithoutFixedStep();
        Press();
        Engine.Step(8);
        Assert.Equal(x, BallX, 2);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ContactsTakeBallsOfTheBallsColourGoldAndGateColoursAndAnotherColourKills()
    {
        // White gates off, so the chord at 3 s builds a colour gate.
        RemoteConfig("{\"ActiveWhiteGate\": false}");
        PlaySong();
        ColorGate gate = null;
        // The assignment inside the condition keeps the gate for the checks below.
        PlayUntil(() => (gate = Run.allColorGates.FirstOrDefault()) != null && Run.currPosition > gate.point.distance + 2f);
        // Three balls taken: 1 + 2 + 3 with the combo, each "+n" over the ball; the gate gave its colour.
        Assert.Equal(6, Game.GetScore());
        Assert.Equal(3, Game.combo);
        Assert.Equal("6", Game.scoreLb.text);
        Assert.Equal("+3", BallController.Instance.transform.Find("Score").GetComponent<TextMesh>().text);
        Assert.Equal(gate.point.listColor[0], BallController.Instance.currColor);

        PlayUntil(() => Run.currPosition > 260f);
        // The coin is the one at 250 (5 s). Score 10 is 1 + 2 + 3 + 4, the fourth ball being the
        // row at 210.
        Assert.Equal(1, Game.GetGold());
        Assert.Equal(10, Game.GetScore());
        // Every fourth ball taken shows a word of praise.
        Assert.NotEqual(string.Empty, Game.lbScoreStatus.text);

        // Steered into a ball of another colour: the ball dies, the road and the music stop.
        blunderAt = 340f;
        PlayUntil(() => Dead);
        Assert.InRange(Run.currPosition, 345f, 355f);
        Assert.Equal(10, Game.GetScore());
        Engine.Step(Fps);
        Assert.False(Run.Controller.IsPlaying);
        Assert.False(SuperpoweredSDK.Instance.IsPlaying());
        // In endless mode the run waits on "Next".
        Assert.True(Game.btnNextAction.gameObject.activeSelf);
        Assert.Contains(logs, l => l.Contains("song_fail") && l.Contains("three-ball"));
        // "Next" past the first segment offers a continue.
        Game.btnNextAction.onClick.Invoke();
        Assert.False(Game.btnNextAction.gameObject.activeSelf);
        Assert.True(Engine.RunUntil(() => ContinuePlay.instance != null, Fps));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void EachColourGateDrawsItsNewColourOrderAtRandom()
    {
        RemoteConfig("{\"ActiveWhiteGate\": false, \"RenderDistance\": 5000}");
        var easy = new List<(float, int)> { (1f, 1), (4.5f, 4), (8.5f, 4), (12f, 1) };
        // Ten chords of three at 2 to 11 s make one gate each, with white gates off.
        for (int i = 0; i < 10; i++) easy.AddRange(new[] { (2f + i, 0), (2f + i, 1), (2f + i, 2) });
        PlaySong(easy.OrderBy(n => n.Item1).ToArray(), new[] { (12f, 0) }, new[] { (12f, 2) });

        List<ColorGate> gates = Run.allColorGates;
        Assert.Equal(10, gates.Count);
        // The new order keeps the old first colour last; the colour of the gate is drawn from the three others,
        // so the gates do not simply rotate through the start order.
        for (int i = 1; i < gates.Count; i++)
        {
            Assert.Equal(gates[i - 1].point.listColor[0], gates[i].point.listColor[3]);
            Assert.Equal(4, gates[i].point.listColor.Distinct().Count());
        }
        Assert.Contains(Enumerable.Range(1, gates.Count - 1), i => gates[i].point.listColor[0] != gates[i - 1].point.listColor[1]);
        Assert.Empty(Engine.Exceptions);
    }

    // The chart without its mystery boxes.
    static readonly (float, int)[] AdvanceNoBoxes = { (1.5f, 2), (8f, 0), (8f, 4) };

    [Fact]
    public void TheBallJumpsFromSegmentToSegmentAndTheSongsEndBringsTheEndScreen()
    {
        PlaySong(advance: AdvanceNoBoxes);
        GSetting.IsDisableEndlessMode = true; // a build with endless mode off
        int gold = PlayerData.Instance.Gold;

        // At the first segment's end the ball leaves the road, flies, and runs on along the second spline.
        PlayUntil(() => Run.currPosition > Run.ListSplineSettings[0].EndDistance);
        Assert.Equal(1, Run.GetCurrSplineId());
        Assert.False(Run.Controller.IsPlaying);
        PlayUntil(() => Run.Controller.IsPlaying);
        Assert.Same(Run.ListSplines[1], Run.Controller.Spline);
        // The controller counts along its own spline: road distance less the segment's start.
        Assert.Equal(Run.currPosition - Run.ListSplineSettings[1].StartDistance, Run.Controller.Position, 0);
        // One star per segment finished.
        Assert.Equal(1, Game.GetStar());
        PlayUntil(() => Run.GetCurrSplineId() == 2 && Run.Controller.IsPlaying);
        Assert.Same(Run.ListSplines[2], Run.Controller.Spline);
        Assert.Equal(2, Game.GetStar());

        // Past the last note the road slows to the end gate, the screen fades to white and the end screen opens.
        PlayUntil(() => Game.isShowEndGame);
        Assert.True(Game.isWin);
        Assert.True(Game.fadeEndGameEffect.gameObject.activeSelf);
        Assert.True(EndGame.Instance.window.gameObject.activeSelf);
        Assert.Equal(3, Game.GetStar());
        // Seven rows and the two real balls, every one taken: 1 + 2 + ... + 9.
        Assert.Equal(45, Game.GetScore());
        Assert.Equal(45, PlayerData.Instance.GetSongBestScore(SongFile));
        Assert.Equal(3, PlayerData.Instance.GetSongStar(SongFile));
        Assert.True(PlayerData.Instance.GetSongPercent(SongFile) >= 1f);
        Engine.Step(4 * Fps);
        Assert.Equal("45", EndGame.Instance.lbTotalScore.text);
        Assert.All(EndGame.Instance.stars, star => Assert.Equal(Color.white, star.color));
        // The coin picked up and the three-star bonus are credited.
        Assert.Equal(gold + 1 + GSetting.ListSong[GSetting.SelectedId].StarBonus3, PlayerData.Instance.Gold);
        Assert.Equal(45, AchievementData.GetInt(AchievementType.GET_SCORE));
        Assert.Equal(1, AchievementData.GetInt(AchievementType.SONG_END));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void InEndlessModeTheSongsEndStartsAFasterRound()
    {
        PlaySong(advance: AdvanceNoBoxes);
        PlayUntil(() => Run.GetSpeedStep() == 1);
        Assert.True(Game.isWin);
        // The second round runs at 48 units a second, against 40 in the first.
        Assert.Equal(48f, Run.Controller.Speed, 3);
        PlayUntil(() => Game.endlessMode.activeSelf);
        Assert.EndsWith(" 1", Game.endlessMode.transform.GetChild(0).GetComponent<Text>().text);
        // The round starts over from the road's start, the music faster from the song's start.
        PlayUntil(() => Game.isPlaying && Run.currPosition > 60f);
        Assert.Same(Run.ListSplines[0], Run.Controller.Spline);
        Assert.Equal(50f + 48f * Run.GetTimer(), Run.currPosition, 2);
        // The music has started over: under a second in.
        Assert.InRange(SuperpoweredSDK.Instance.GetPosition(), 0.01f, 1f);
        Assert.Equal(3, Game.GetStar());
        PlayUntil(() => Run.currPosition > 300f);
        Assert.True(Game.isPlaying);
        Assert.True(Game.GetScore() > 45);
        Assert.Empty(Engine.Exceptions);
    }

    static Button PopupButton(string name) => ContinuePlay.instance.transform.Find("Window/" + name).GetComponent<Button>();

    [Fact]
    public void ADeathInALaterSegmentOffersContinuesByAdThenByDiamondsThenTheEndScreen()
    {
        PlaySong(advance: AdvanceNoBoxes);
        GSetting.IsDisableEndlessMode = true;
        int diamonds = PlayerData.Instance.Diamond;

        // Dies in the second segment: the continue popup; the first continue ("0|10|20") is free, by an ad.
        blunderAt = 340f;
        PlayUntil(() => ContinuePlay.instance != null);
        Engine.Step(Fps / 2);
        Assert.True(PopupButton("BtnAds").gameObject.activeSelf);
        Assert.False(PopupButton("BtnDiamond").gameObject.activeSelf);
        blunderAt = float.MaxValue;
        PopupButton("BtnAds").onClick.Invoke();
        Assert.True(Engine.RunUntil(LevelReady, 3 * Fps));
        // The run starts again a little into the segment, with the score it had there.
        Assert.Equal(1, Game.GetContinueCount());
        // The run restarts 15 units past the segment's start: 310 + 15 = 325. Score 10 is the four
        // balls before 270.
        Assert.Equal(Run.ListSplineSettings[1].StartDistance + 15f, Run.currPosition, 1);
        Assert.Equal(10, Game.GetScore());
        Assert.Equal(1, Run.GetCurrSplineId());
        Assert.True(BallController.Instance.GetComponent<BoxCollider>().enabled);

        // Dies again: the second continue costs 10 diamonds.
        blunderAt = 420f;
        PlayUntil(() => ContinuePlay.instance != null);
        Engine.Step(Fps / 2);
        Assert.Equal("x10", PopupButton("BtnDiamond").transform.Find("value").GetComponent<Text>().text);
        Assert.True(PopupButton("BtnDiamond").gameObject.activeSelf);
        blunderAt = float.MaxValue;
        PopupButton("BtnDiamond").onClick.Invoke();
        Assert.True(Engine.RunUntil(LevelReady, 3 * Fps));
        Assert.Equal(diamonds - 10, PlayerData.Instance.Diamond);
        Assert.Equal(2, Game.GetContinueCount());

        // A third death uses up the continues: the end screen, with the stars of the segment reached.
        blunderAt = 420f;
        PlayUntil(() => Game.isShowEndGame);
        Assert.Null(ContinuePlay.instance);
        Assert.True(EndGame.Instance.window.gameObject.activeSelf);
        // Only the first segment's star was earned.
        Assert.Equal(1, Game.GetStar());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ShortOfDiamondsOrLivesInTheGameThePremiumShopOpensThereAndClosesBackToTheOffer()
    {
        // Continues cost 30, 40 and 50 diamonds, so even the first one needs diamonds.
        RemoteConfig("{\"Continues\": \"30|40|50\"}");
        PlaySong(advance: AdvanceNoBoxes);
        GSetting.IsDisableEndlessMode = true;
        // 20 diamonds, short of the 30 asked.
        PlayerData.Instance.SetIntValue("PlayerDiamond", 20);

        // A continue for 30 diamonds of 20: the game scene's diamond shop opens over the hidden offer.
        blunderAt = 340f;
        PlayUntil(() => ContinuePlay.instance != null);
        Engine.Step(Fps / 2);
        PopupButton("BtnDiamond").onClick.Invoke();
        PremiumShop shop = PremiumShop.Instance;
        Assert.True(shop.window.gameObject.activeSelf);
        Assert.Equal("DIAMONDS", shop.window.Find("Background/Title").GetComponent<Text>().text);
        Assert.False(ContinuePlay.instance.window.gameObject.activeSelf);

        // A pack bought there is credited as in Home; closing the shop brings the offer back, and it is paid.
        StandInStore.Pays = true;
        ShopObject pack = shop.shopList.GetComponentsInChildren<ShopObject>().First(row => row.itemInfor.Id == 1);
        pack.transform.Find("BtnPayUSD").GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps);
        // 20 plus the pack gives 70; paying the 30 afterwards leaves 40.
        Assert.Equal(70, PlayerData.Instance.Diamond);
        shop.btnCloseSub.onClick.Invoke();
        Engine.Step(Fps);
        Assert.False(shop.window.gameObject.activeSelf);
        Assert.True(ContinuePlay.instance.window.gameObject.activeSelf);
        blunderAt = float.MaxValue;
        PopupButton("BtnDiamond").onClick.Invoke();
        Assert.True(Engine.RunUntil(LevelReady, 3 * Fps));
        Assert.Equal(40, PlayerData.Instance.Diamond);

        // With no lives left, Replay on the end screen opens the lives page.
        blunderAt = 420f;
        PlayUntil(() => ContinuePlay.instance != null);
        // Waits until "no thanks" shows, plus 10 frames.
        Engine.Step(RemoteCfg.GetInt(RemoteKey.DelayShowNothanks) * Fps + 10);
        PopupButton("BtnNoThanks").onClick.Invoke();
        Engine.Step(3 * Fps);
        // No lives left before Replay is pressed.
        PlayerData.Instance.SetIntValue("PlayerLive", 0);
        EndGame.Instance.btnReplay.onClick.Invoke();
        Assert.True(shop.window.gameObject.activeSelf);
        Assert.Equal("LIVES", shop.window.Find("Background/Title").GetComponent<Text>().text);
        Assert.Equal(Scenes.Game, ActiveScene);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheContinueCountdownAndNoThanksLeadToTheEndScreen()
    {
        PlaySong(advance: AdvanceNoBoxes);
        GSetting.IsDisableEndlessMode = true;
        blunderAt = 340f;
        PlayUntil(() => ContinuePlay.instance != null);
        Assert.False(PopupButton("BtnNoThanks").gameObject.activeSelf);
        // The count runs down from ContinueWaitTime; "no thanks" shows after DelayShowNothanks.
        Engine.Step(RemoteCfg.GetInt(RemoteKey.ContinueWaitTime) * Fps - 30);
        Assert.True(PopupButton("BtnNoThanks").gameObject.activeSelf);
        Assert.Equal("1", ContinuePlay.instance.transform.Find("Window/CountDown").GetComponent<Text>().text);
        Assert.False(Game.isShowEndGame);
        Engine.Step(Fps);
        Assert.True(Game.isShowEndGame);
        Assert.True(EndGame.Instance.window.gameObject.activeSelf);
        // No continue was taken.
        Assert.Equal(0, Game.GetContinueCount());

        // Replay (it costs a life) and die again: "no thanks" goes to the end screen at once.
        int lives = PlayerData.Instance.Live;
        Engine.Step(3 * Fps);
        EndGame.Instance.btnReplay.onClick.Invoke();
        Assert.Equal(lives - 1, PlayerData.Instance.Live);
        Assert.True(Engine.RunUntil(LevelReady, 3 * Fps));
        Assert.Equal(0, Game.GetScore());
        PlayUntil(() => ContinuePlay.instance != null);
        Engine.Step(RemoteCfg.GetInt(RemoteKey.DelayShowNothanks) * Fps + 10);
        PopupButton("BtnNoThanks").onClick.Invoke();
        Engine.Step(1);
        Assert.True(Game.isShowEndGame);
        Assert.True(EndGame.Instance.window.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADirectContinueInALaterRoundResumesWhereTheBallDied()
    {
        RemoteConfig("{\"ActiveDirectContinue\": true}");
        PlaySong(advance: AdvanceNoBoxes);
        // Round 2 (48 units a second): the ball meets a ball of another colour in the first segment.
        blunderRound = 1;
        blunderAt = 200f;
        PlayUntil(() => Run.GetSpeedStep() == 1 && Dead);
        float died = Run.currPosition;
        PlayUntil(() => Game.btnNextAction.gameObject.activeSelf);
        Game.btnNextAction.onClick.Invoke();
        PlayUntil(() => ContinuePlay.instance != null);
        Engine.Step(Fps / 2);
        blunderAt = float.MaxValue;
        PopupButton("BtnAds").onClick.Invoke();
        Assert.True(Engine.RunUntil(LevelReady, 3 * Fps));

        // Back by half a second of road from where it died, the music at the same place of the song.
        Assert.Equal(died - 20f, Run.currPosition, 0);
        PlayUntil(() => Game.isPlaying);
        Engine.Step(2);
        Assert.InRange(Run.currPosition, died - 20f, died - 10f);
        Assert.Equal((Run.currPosition - 50f) / 40f, SuperpoweredSDK.Instance.GetPosition(), 1);
        // Road position is the spline position plus the segment's start.
        Assert.Equal(Run.currPosition, Run.Controller.Position + Run.ListSplineSettings[Run.GetCurrSplineId()].StartDistance, 0);
        Assert.Empty(Engine.Exceptions);
    }

    // A song mirror on 127.0.0.1: "/songs/<name>.bin" answers the given chart, "/songs/<name>.mp3" a placeholder.
    sealed class SongServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<string> Requests = new List<string>();
        public readonly string Url;

        public SongServer(string chart)
        {
            // A listener on port 0 is given a free port; it is stopped again so that the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Close() makes GetContext throw, which ends the thread.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    string path = context.Request.Url.AbsolutePath;
                    lock (Requests) Requests.Add(path);
                    byte[] body = path.EndsWith(".mp3") ? new byte[6 * 1024] : System.Text.Encoding.UTF8.GetBytes(chart);
                    // The length is set before the body is written.
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => listener.Close();
    }

    static string Chart((float, int)[] easy, (float, int)[] normal, (float, int)[] advance) =>
        "{\"easy\":" + Track(easy) + ",\"normal\":" + Track(normal) + ",\"advance\":" + Track(advance) + "}";

    [Fact]
    public void TheEndScreenSavesTheScoreAndOffersTheNextSongToUnlockAndPlay()
    {
        using var server = new SongServer(Chart(Easy, Normal, AdvanceNoBoxes));
        // All three SongPath entries point at the mirror, so the next song's chart is fetched from
        // it.
        RemoteConfig("{\"SongPath\": {\"1\": \"" + server.Url + "songs/\", \"2\": \"" + server.Url + "songs/\", \"3\": \"" + server.Url + "songs/\"}}");
        PlaySong(advance: AdvanceNoBoxes);
        GSetting.IsDisableEndlessMode = true;
        int diamonds = PlayerData.Instance.Diamond;

        // Dies in the first segment after three balls: no continue, the end screen.
        blunderAt = 200f;
        PlayUntil(() => Game.isShowEndGame);
        Assert.True(EndGame.Instance.window.gameObject.activeSelf);
        Engine.Step(3 * Fps);
        Assert.Equal("6", EndGame.Instance.lbTotalScore.text);
        Assert.Equal(0, Game.GetStar());
        Assert.True(EndGame.Instance.objNewRecord.activeSelf);
        Assert.Equal(6, PlayerData.Instance.GetSongBestScore(SongFile));
        Assert.Equal(Run.GetProgress(), PlayerData.Instance.GetSongPercent(SongFile));
        // The interstitial is requested but not shown after a first game; the every-third-game
        // test covers this.
        Assert.Contains(logs, l => l == "RequestInterstitialVideo");
        Assert.DoesNotContain(logs, l => l == "[IronSource stand-in] interstitial shown");

        // Share: a screenshot of the end screen, counted for the achievement.
        EndGame.Instance.btnShare.onClick.Invoke();
        Engine.Step(2);
        Assert.Equal(1, AchievementData.GetInt(AchievementType.SHARE_SONG));

        // The first locked song the player can pay for: Ocean Drive, 20 diamonds; unlocking it plays it.
        Song next = GSetting.ListSong.First(song => song.Path == "OceanDrive_EvvezoMusic.mp3");
        Assert.True(EndGame.Instance.objNewSong.activeSelf);
        Assert.Equal(next.Name, EndGame.Instance.lbNewSongName.text);
        EndGame.Instance.btnNewSongUnlock.onClick.Invoke();
        Assert.Equal(diamonds - next.Price, PlayerData.Instance.Diamond);
        Assert.Contains(next.Path, PlayerData.Instance.UnlockedLevel);
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game && GSetting.ListSong[GSetting.SelectedId] == next && Game != null && LevelReady(), 15 * Fps));
        Assert.Contains("/songs/OceanDrive_EvvezoMusic.bin", server.Requests);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AMysteryBoxTakenOnTheRoadOpensAtTheEndByAdAndDoublesByAd()
    {
        // BoxPercent1 at 100 makes the first segment's box come up (misteryBox[0]), at 150.
        PlaySong(table: song => song.BoxPercent1 = 100);
        GSetting.IsDisableEndlessMode = true;
        Assert.True(Game.misteryBox[0]);
        PlayUntil(() => Run.currPosition > 160f);
        Assert.Equal(1, Game.GetMistery());
        // Taking the box clears its flag.
        Assert.False(Game.misteryBox[0]);

        // Dies at the row at 210 in the first segment; the end screen then brings the box's
        // reward.
        blunderAt = 200f;
        PlayUntil(() => MisteryBoxReward.Instance.window.gameObject.activeSelf);
        Engine.Step(Fps);
        Transform earn = MisteryBoxReward.Instance.objEarn;
        int Wallet(int i)
        {
            string icon = earn.GetChild(i).Find("Icon").GetComponent<Image>().sprite.name;
            // Each reward row is matched to a balance by its icon; any icon but gold or diamond
            // counts as lives.
            return icon == "icon_gold" ? PlayerData.Instance.Gold : icon == "icon_diamond" ? PlayerData.Instance.Diamond : PlayerData.Instance.Live;
        }
        // The value shows as "+n".
        int Reward(int i) => int.Parse(earn.GetChild(i).Find("Value").GetComponent<Text>().text.TrimStart('+'));
        int[] before = { Wallet(0), Wallet(1) };
        // The two rows must be different currencies, or Wallet would count one balance twice.
        Assert.NotEqual(earn.GetChild(0).Find("Icon").GetComponent<Image>().sprite.name, earn.GetChild(1).Find("Icon").GetComponent<Image>().sprite.name);

        // Opened by an ad (AdsOpenMisteryBox): both rewards are credited.
        Assert.True(MisteryBoxReward.Instance.btnOpenNowAds.gameObject.activeSelf);
        MisteryBoxReward.Instance.btnOpenNowAds.onClick.Invoke();
        Engine.Step(Fps);
        Assert.Equal(before[0] + Reward(0), Wallet(0));
        Assert.Equal(before[1] + Reward(1), Wallet(1));
        Assert.Equal(1, AchievementData.GetInt(AchievementType.OPEN_MYSTERY));
        Assert.Equal(0, Game.GetMistery());

        // Another ad doubles them.
        Engine.Step(3 * Fps);
        Assert.True(MisteryBoxReward.Instance.btnDoubleReward.gameObject.activeSelf);
        MisteryBoxReward.Instance.btnDoubleReward.onClick.Invoke();
        Engine.Step(Fps);
        Assert.Equal(before[0] + 2 * Reward(0), Wallet(0));
        Assert.Equal(before[1] + 2 * Reward(1), Wallet(1));

        EndGame.Instance.btnHome.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Home, 5 * Fps));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ARealBallLeftBehindBreaksTheCombo()
    {
        PlaySong();
        // The real ball at 110 is let pass. The combo is 1 after the row at 90 and broken by 120.
        skipReal = true;
        PlayUntil(() => Run.currPosition > 100f);
        Assert.Equal(1, Game.combo);
        PlayUntil(() => Run.currPosition > 120f);
        Assert.Equal(0, Game.combo);
        Assert.Equal("Miss", Game.lbScoreStatus.text);
        // Only the row at 90 scored.
        Assert.Equal(1, Game.GetScore());
        Assert.True(Game.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheBlinkAfterADirectContinueOutlivesAWrongColourThenItKillsAgain()
    {
        RemoteConfig("{\"ActiveDirectContinue\": true}");
        PlaySong(advance: AdvanceNoBoxes);
        GSetting.IsDisableEndlessMode = true;
        // blunderAt stays set, so after the continue the ball is steered into the wrong ball of
        // the row at 210 again.
        blunderAt = 200f;
        PlayUntil(() => ContinuePlay.instance != null);
        Engine.Step(Fps / 2);
        PopupButton("BtnAds").onClick.Invoke();
        Assert.True(Engine.RunUntil(LevelReady, 3 * Fps));
        // Back before the row it died on, still steering into the wrong ball: the blinking ball goes through.
        Assert.True(Run.currPosition < 200f);
        PlayUntil(() => Run.currPosition > 215f);
        Assert.True(Game.isPlaying);
        // The wrong row gave nothing: the score is still the 6 of the three balls before it.
        Assert.Equal(6, Game.GetScore());
        // Once the blink is over (TimeUndeadDirectContinue), a wrong colour kills again.
        PlayUntil(() => Dead);
        // The next wrong row is the one at 350.
        Assert.InRange(Run.currPosition, 340f, 360f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheBackKeyPausesTheRunAndResumeGoesOnFromThere()
    {
        PlaySong();
        PlayUntil(() => Run.currPosition > 80f);
        Input.PressKey(KeyCode.Escape);
        Engine.Step(1);
        Input.ReleaseKey(KeyCode.Escape);
        // Taken after the pause frame, for comparison after the resume.
        float music = SuperpoweredSDK.Instance.GetPosition();
        float position = Run.currPosition;
        Assert.False(Game.isPlaying);
        Assert.False(Run.Controller.IsPlaying);
        Assert.True(Engine.RunUntil(() => PauseGame.instance != null && PauseGame.instance.window.gameObject.activeSelf, Fps));
        Engine.Step(2 * Fps);
        Assert.False(SuperpoweredSDK.Instance.IsPlaying());
        Assert.Equal(position, Run.currPosition, 0);

        // Resume: the music from where it paused, the run on from its place.
        PauseGame.instance.window.Find("BtnResume").GetComponent<Button>().onClick.Invoke();
        Engine.Step(1);
        Assert.True(Game.isPlaying);
        Assert.True(SuperpoweredSDK.Instance.IsPlaying());
        // Equal to a tenth of a second.
        Assert.Equal(music, SuperpoweredSDK.Instance.GetPosition(), 1);
        PlayUntil(() => Run.currPosition > 150f);
        Assert.True(Game.isPlaying);

        // Pause again and leave for Home.
        Input.PressKey(KeyCode.Escape);
        Engine.Step(1);
        Input.ReleaseKey(KeyCode.Escape);
        Assert.True(Engine.RunUntil(() => PauseGame.instance != null && PauseGame.instance.window.gameObject.activeSelf, Fps));
        PauseGame.instance.window.Find("BtnExit").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Home, 5 * Fps));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFirstPlayShowsTheTutorialAndArrowsOnTheFirstSegment()
    {
        Listen();
        Assert.True(Boot(Scenes.Game), ActiveScene);
        Assert.True(Engine.RunUntil(() => Game.tutorialTrans.gameObject.activeSelf, 10 * Fps));
        Assert.True(GSetting.IsFirstPlay);
        Assert.Contains(logs, l => l.StartsWith("Analytics.CustomEvent: tutorial "));
        // Arrows point at the balls to take on the first segment.
        Assert.NotEmpty(Run.allColorTraps);
        Assert.All(Run.allColorTraps, t => Assert.True(t.transform.Find("Arrow").gameObject.activeSelf));

        // "Go" closes the tutorial; the tap that starts the run counts as its start.
        Game.btnGo.onClick.Invoke();
        Engine.Step(Fps);
        Assert.False(Game.tutorialTrans.gameObject.activeSelf);
        Assert.True(Game.subTutorial.activeSelf);
        PlayUntil(() => Game.isPlaying);
        Assert.Contains(logs, l => l.StartsWith("Analytics.CustomEvent: tutorial_start"));
        Assert.DoesNotContain(logs, l => l.StartsWith("Analytics.CustomEvent: tutorial_finish"));

        // Past the first segment the tutorial is finished: no more first play.
        PlayUntil(() => Run.currPosition > Run.ListSplineSettings[0].EndDistance + 1f);
        Assert.Contains(logs, l => l.StartsWith("Analytics.CustomEvent: tutorial_finish"));
        Assert.False(GSetting.IsFirstPlay);
        Assert.True(Game.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WhiteGatesAndTrollGatesBumpTheBallAndLeaveItsColour()
    {
        PlaySong(advance: AdvanceNoBoxes);
        Color start = BallController.Instance.currColor;
        // The remote default turns the chord of three into a white gate.
        PlayUntil(() => Run.currPosition > 168f);
        Assert.Single(Run.allWhiteGates);
        Assert.Empty(Run.allColorGates);
        float high = 0f;
        PlayUntil(() => { high = Math.Max(high, BallController.Instance.transform.localPosition.y); return Run.currPosition > 180f; });
        Assert.True(high > 2f);
        Assert.Equal(start, BallController.Instance.currColor);
        // The troll gate shows another colour; the ball keeps its own.
        ColorGate troll = null;
        PlayUntil(() => (troll = Run.allColorGates.FirstOrDefault()) != null && Run.currPosition > troll.point.distance + 2f);
        Assert.NotEqual(start, troll.transform.Find("Body").GetComponent<Renderer>().materials[0].GetColor("_Color"));
        Assert.Equal(start, BallController.Instance.currColor);
        Assert.True(Game.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnInterstitialFollowsTheEndScreenOnlyEveryThirdGame()
    {
        PlaySong(advance: AdvanceNoBoxes);
        GSetting.IsDisableEndlessMode = true;
        // With blunderAt 0 in round 0, every row of the first round is steered wrong. Each game
        // dies in the first segment and goes straight to the end screen.
        blunderAt = 0f;
        for (int game = 1; game <= 3; game++)
        {
            PlayUntil(() => Game.isShowEndGame);
            Engine.Step(Fps);
            Assert.Equal(game, logs.Count(l => l == "RequestInterstitialVideo"));
            // Only the third game shows the interstitial.
            Assert.Equal(game == 3 ? 1 : 0, logs.Count(l => l == "[IronSource stand-in] interstitial shown"));
            if (game < 3)
            {
                Engine.Step(2 * Fps);
                EndGame.Instance.btnReplay.onClick.Invoke();
                Assert.True(Engine.RunUntil(LevelReady, 3 * Fps));
            }
        }
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DuringTheNoteEventTheBallPicksUpTheNotesOverBothJumps()
    {
        // No unlocked levels are needed, so the note event runs now; NotePercent 100 puts the
        // notes on the jumps.
        RemoteConfig("{\"MusicEventAfterUnlockedLevelCount\": 0}");
        PlaySong(advance: AdvanceNoBoxes, table: song => song.NotePercent = 100);
        Assert.True(GSetting.isEventNote);
        Assert.Equal(2, Run.allNotes.Count);
        // The first jump flown in the left lane, the second in the right: each note is taken.
        airLane = -4.5f;
        PlayUntil(() => Run.GetCurrSplineId() == 1 && Run.Controller.IsPlaying);
        Assert.Equal(1, Game.GetNote());
        airLane = 4.5f;
        PlayUntil(() => Run.GetCurrSplineId() == 2 && Run.Controller.IsPlaying);
        Assert.Equal(2, Game.GetNote());
        Assert.Equal(2, AchievementData.GetInt(AchievementType.NOTE_EVENT));
        Assert.Empty(Run.allNotes);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OnAFirstPlayLiftingTheFingerPausesAndTouchingAgainResumes()
    {
        // With ActiveTouchTip, a lifted finger pauses the first play.
        RemoteConfig("{\"ActiveTouchTip\": true}");
        Listen();
        Assert.True(Boot(Scenes.Game), ActiveScene);
        Assert.True(Engine.RunUntil(() => Game.tutorialTrans.gameObject.activeSelf, 10 * Fps));
        Game.btnGo.onClick.Invoke();
        PlayUntil(() => Run.currPosition > 100f);
        Release();
        Engine.Step(1);
        float position = Run.currPosition;
        Engine.Step(Fps);
        Assert.False(Game.isPlaying);
        Assert.True(Game.objPause.activeSelf);
        Assert.False(SuperpoweredSDK.Instance.IsPlaying());
        // The road does not advance while paused.
        Assert.Equal(position, Run.currPosition, 0);
        Press();
        Engine.Step(2);
        Assert.False(Game.objPause.activeSelf);
        Assert.True(Game.isPlaying);
        Assert.True(SuperpoweredSDK.Instance.IsPlaying());
        PlayUntil(() => Run.currPosition > 150f);
        Assert.Contains(logs, l => l.StartsWith("Analytics.CustomEvent: wrong_touch"));
        Assert.Empty(Engine.Exceptions);
    }
}
