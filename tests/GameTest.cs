using System;
using System.IO;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Base of the tests that run the game: each test starts the engine afresh on a data folder of its own and
// builds the scenes through the host's scene builders, as the program does.
public abstract class GameTest : IDisposable
{
    protected const int Fps = 60;
    protected readonly string dataFolder;
    readonly string remoteConfigFile;

    protected GameTest()
    {
        // A fresh folder per test, so no test sees another's save. The remote file sits beside the
        // folder, not inside it, and Dispose deletes both.
        dataFolder = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataFolder);
        remoteConfigFile = dataFolder + "-remote.json";
        Engine.Reset();
        Engine.DataFolder = dataFolder;
        // The variable is process-wide: clearing it keeps a previous test's remote config from
        // answering this one.
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        Scenes.Register();
        ForgetStatics();
    }

    // A new process would start with the game's statics fresh; GSetting.Init() and the engine's reset leave these
    // as they were: an event, a challenge, build flags a test set, popup instances.
    static void ForgetStatics()
    {
        Scenes.Release = true;
        GSetting.isEventNote = false;
        GSetting.CurrentChallenge = null;
        GSetting.EventSongUnlocking = null;
        GSetting.IsGodMode = false;
        GSetting.IsDisableEndlessMode = false;
        GSetting.IsUseContentTool = false;
        GSetting.IsInitContentTool = false;
        PauseGame.instance = null;
        NoticeMessage.instance = null;
        SystemMessage.instance = null;
        RateUs.instance = null;
        ForceUpdate.instance = null;
        NoteEventUI.instance = null;
        NoteEventTry.instance = null;
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        ForgetStatics();
        Engine.DataFolder = null;
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        // Deletion is best effort: a file still held open leaves the folder behind instead of
        // failing the test.
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
        try { File.Delete(remoteConfigFile); } catch (IOException) { }
    }

    // The remote-config console answers these values (a JSON object of RemoteKey names).
    protected void RemoteConfig(string json)
    {
        File.WriteAllText(remoteConfigFile, json);
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", remoteConfigFile);
    }

    protected static string ActiveScene => SceneManager.GetActiveScene().name;

    // Starts the game from its first scene and runs until the given scene is loaded.
    protected static bool Boot(string scene, int seconds = 30)
    {
        SceneManager.LoadScene(Scenes.Init);
        // The limit is in frames: 30 seconds is 30 × 60 = 1800.
        return Engine.RunUntil(() => ActiveScene == scene, seconds * Fps);
    }

    // A returning player: the first start (the tutorial) has been made on this data folder, the second lands in Home.
    protected void StartAtHome()
    {
        Assert.True(Boot(Scenes.Game), "first start still in " + ActiveScene);
        Restart();
    }

    // Quits and starts the game again on the same save; lands in Home.
    protected virtual void Restart()
    {
        // Written before the reset, so the new start reads what this one saved.
        PlayerPrefs.Save();
        Engine.Reset();
        Engine.DataFolder = dataFolder;
        // Registered again after each reset, as the constructor does.
        Scenes.Register();
        Assert.True(Boot(Scenes.Home), "restart still in " + ActiveScene);
        Engine.Step(Fps);
    }
}
