/*
 * Runs the whole boot from the Init scene through the engine's frame loop and checks what a player
 * finds afterwards. Each test sets the remote-config answer with RemoteConfig before booting. It
 * then reads the outcome through the game's static state (PlayerData.Instance, GSetting,
 * AchievementData) and PlayerPrefs. Where a test needs a second install or start, it calls
 * Engine.Reset, points Engine.DataFolder at a folder and registers the scene builders again with
 * Scenes.Register before any scene is loaded.
 */
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start of the game as a player meets it: a new install boots into the tutorial song, a returning
// one into Home with the save kept, and boot goes on with the defaults when remote config never answers.
public class BootTests : GameTest
{
    [Fact]
    public void ANewInstallSeedsTheRemoteValuesAndLandsInTheTutorial()
    {
        // These values (321 gold, 45 diamonds, 6 lives) are checked below in the new save and, for
        // gold, also under the PlayerGold key in PlayerPrefs.
        RemoteConfig("{\"InitGold\": 321, \"InitDiamond\": 45, \"InitLive\": 6}");

        // Boot is given 30 seconds of frames. A new install must reach the Game scene, not Home;
        // the message names the scene it is stuck in.
        Assert.True(Boot(Scenes.Game, 30), "still in " + ActiveScene);

        Assert.Equal(321, PlayerData.Instance.Gold);
        Assert.Equal(45, PlayerData.Instance.Diamond);
        Assert.Equal(6, PlayerData.Instance.Live);
        Assert.Equal(321, PlayerPrefs.GetInt("PlayerGold"));
        Assert.Contains(1, PlayerData.Instance.UnlockedBall);
        Assert.Contains(1, PlayerData.Instance.UnlockedRoad);
        Assert.NotEmpty(GSetting.ListSong);
        Assert.NotEmpty(GSetting.ListShopItem);
        Assert.NotEmpty(GSetting.ListAchievement);
        // The tutorial song must be both first in the song table and the song selected for play.
        Assert.Equal(GSetting.FirstSong, GSetting.ListSong[0].Path);
        Assert.Equal(GSetting.FirstSong, GSetting.ListSong[GSetting.SelectedId].Path);
        // The first start counts as the first login day.
        Assert.Equal(1, AchievementData.GetInt(AchievementType.LOGIN_DAY));
        // The tutorial song's level gets built: the tutorial shows over the tap-to-play button.
        Assert.True(GSetting.IsFirstPlay);
        // The tutorial level is built over frames after the scene loads, so the test waits up to
        // 10 seconds of frames for the tutorial to show.
        Assert.True(Engine.RunUntil(() => GameController.Instance.tutorialTrans.gameObject.activeSelf, 10 * Fps));
        Assert.True(GameController.Instance.btnPlay.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NewInstallsAreDrawnIntoBothTestGroups()
    {
        // One entry per install: whether that install was put in the AB test group.
        var groups = new System.Collections.Generic.List<bool>();
        // Eight installs, each with its own seed, so the draw is the same on every run. The test
        // only needs at least one install in each group.
        for (int seed = 1; seed <= 8; seed++)
        {
            Engine.Reset();
            // A separate subfolder per seed, so no save carries over from one install to the next.
            Engine.DataFolder = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dataFolder, "install" + seed)).FullName;
            Scenes.Register();
            // The seed is set after the reset and before Init loads, so the group draw depends
            // only on it.
            Random.InitState(seed);
            SceneManager.LoadScene(Scenes.Init);
            Assert.True(Engine.RunUntil(() => PlayerData.Instance != null && PlayerData.Instance.isLoadPlayerDataDone, 10 * Fps));
            Assert.True(GSetting.IsFirstPlay);
            // The drawn group is also persisted under ABTest, as 1 or 0.
            Assert.Equal(PlayerData.Instance.IsABTest ? 1 : 0, PlayerPrefs.GetInt("ABTest"));
            groups.Add(PlayerData.Instance.IsABTest);
        }
        Assert.Contains(true, groups);
        Assert.Contains(false, groups);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASecondStartLandsInHomeWithTheSaveKept()
    {
        RemoteConfig("{\"InitGold\": 321, \"InitDiamond\": 45, \"InitLive\": 6}");
        Assert.True(Boot(Scenes.Game, 30), "first start still in " + ActiveScene);
        // The gold is changed after the first start and saved, so the second start must read 500
        // from disk rather than seed a new value.
        PlayerData.Instance.SetIntValue("PlayerGold", 500);
        PlayerPrefs.Save();

        // A fresh engine over the same data folder acts as the app being started again.
        Engine.Reset();
        Engine.DataFolder = dataFolder;
        Scenes.Register();
        // The second start's InitGold of 999 must be ignored: the saved 500 wins, and the diamonds
        // keep the first start's 45.
        RemoteConfig("{\"InitGold\": 999}");
        Assert.True(Boot(Scenes.Home, 30), "second start still in " + ActiveScene);

        Assert.Equal(500, PlayerData.Instance.Gold);
        Assert.Equal(45, PlayerData.Instance.Diamond);
        Assert.Contains(1, PlayerData.Instance.UnlockedBall);
        Assert.False(GSetting.IsFirstPlay);
        Assert.NotNull(HomeController.Instance);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void BootCarriesOnWithTheDefaultsWhenRemoteConfigNeverAnswers()
    {
        RemoteConfig("{\"InitGold\": 321}");
        SceneManager.LoadScene(Scenes.Init);
        // Firebase never comes up, so remote config is never fetched.
        FirebaseSDK.instance.enabled = false;

        // Nine seconds in, boot is still in Init: the config was never loaded, and neither was the
        // song data.
        Engine.Step(9 * Fps);
        Assert.False(RemoteCfg.loaded);
        Assert.False(InitController.Instance.loadedSongData);
        Assert.Equal(Scenes.Init, ActiveScene);

        // Boot then stops waiting and moves on to Game within the next 20 seconds, though the
        // config is still not loaded.
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game, 20 * Fps), "still in " + ActiveScene);
        Assert.False(RemoteCfg.loaded);
        // Gold comes from RemoteCfg's own value for InitGold, not from the 321 that was set but
        // never fetched.
        Assert.Equal(RemoteCfg.GetInt(RemoteKey.InitGold), PlayerData.Instance.Gold);
        Assert.NotEqual(321, PlayerData.Instance.Gold);
        Assert.NotEmpty(GSetting.ListSong);
        Assert.Empty(Engine.Exceptions);
    }
}
