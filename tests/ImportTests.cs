/*
 * These tests drive the game's UI frame by frame to check two things: importing an audio file and
 * its .bin chart from a fake device storage over the Level-0 tutorial song, and deleting a song.
 * Each import test builds folders under its own storage directory, points STORAGE_PATH at them,
 * and starts at Home in a non-release build. It then clicks buttons found by their transform names
 * and checks the listed names, notice texts, the files under Songs and the saved settings. Dispose
 * clears STORAGE_PATH first, then the base teardown runs, then the storage folder is removed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Importing a song chart from the device's storage (Settings' import button → FileSelector → ImportMusic) over the
// Level-0 song, and deleting a song from the list (DeleteSong).
public class ImportTests : GameTest
{
    /// <summary>
    /// The import writes over this song's files, so its Songs/…mp3 and …bin are where an imported
    /// audio file and chart end up.
    /// </summary>
    const string Tutorial = "Unity_TheFatRat_Tutorial.mp3";
    /// <summary>
    /// The song the delete test removes from the list, the save and the disk.
    /// </summary>
    const string GoldSong = "NeonLights_EvvezoMusic.mp3";
    readonly string storage;

    public ImportTests()
    {
        // The storage folder is a sibling of the data folder, so the fake device's files stay out
        // of the Songs folder the game writes to.
        storage = dataFolder + "-storage";
        Directory.CreateDirectory(storage);
    }

    public override void Dispose()
    {
        // An environment variable is process-wide, so it is cleared to keep one test's storage
        // roots from reaching the next test.
        Environment.SetEnvironmentVariable("STORAGE_PATH", null);
        base.Dispose();
        // An IOException here is ignored, so a folder that is locked or already gone does not fail
        // teardown.
        try { Directory.Delete(storage, true); } catch (IOException) { }
    }

    string Songs(string file) => Path.Combine(dataFolder, "Songs", file);

    // A chart of its own: easy notes on changing strings, in three parts split by lone string-4 marks at 4 s and 7 s.
    static string Chart() => "{\"easy\":" + Track((1f, 1), (2f, 0), (3f, 2), (4f, 4), (5f, 1), (6f, 0), (7f, 4), (8f, 2), (9f, 1))
        + ",\"normal\":" + Track((2.5f, 1)) + ",\"advance\":" + Track((3.5f, 2)) + "}";

    /// <summary>
    /// Each (time, string) pair becomes a tap note whose noteOrder and nodeID are its index. For
    /// example, Track((2.5f, 1)) gives one note with noteOrder 0, timeAppear 2.5 and stringIndex 1.
    /// Times use the invariant culture so a comma-decimal locale cannot write "2,5".
    /// </summary>
    static string Track(params (float, int)[] notes) => "[" + string.Join(",", notes.Select((n, i) =>
        "{\"noteOrder\":" + i + ",\"timeAppear\":" + n.Item1.ToString(CultureInfo.InvariantCulture) +
        ",\"duration\":0,\"type\":\"tap\",\"nodeID\":" + i + ",\"stringIndex\":" + n.Item2 +
        ",\"isSlash\":false,\"isShake\":false,\"numberNoteID\":0}")) + "]";

    // A song on the device: its audio, and its chart beside it unless left out.
    string PutSong(string folder, string name, bool withChart = true, string extension = ".mp3")
    {
        Directory.CreateDirectory(folder);
        string mp3 = Path.Combine(folder, name + extension);
        // 6 KiB of bytes from i*7 truncated to a byte (i = 37 gives 259, stored as 3), so a
        // byte-for-byte match later shows this exact file was copied.
        File.WriteAllBytes(mp3, Enumerable.Range(0, 6 * 1024).Select(i => (byte)(i * 7)).ToArray());
        // The chart shares the audio's base name with a .bin extension; without it the import
        // refuses the song, as ASongWithoutItsChartIsNotImported checks.
        if (withChart) File.WriteAllText(Path.Combine(folder, name + ".bin"), Chart());
        return mp3;
    }

    // A returning player in Home of the developers' build (the start's --developer), where Settings shows the import button.
    void StartAtHomeNonRelease(string storageRoots)
    {
        // Several roots are joined with "|", and the selector lists them in that order as Storage
        // 0, Storage 1, and so on.
        Environment.SetEnvironmentVariable("STORAGE_PATH", storageRoots);
        // Release is switched off before the start, because Settings shows the import button only
        // in the developers' build.
        Scenes.Release = false;
        StartAtHome();
    }

    // Settings' import button opens the file selector.
    static void OpenFileSelector()
    {
        HomeController.Instance.btnSettings.onClick.Invoke();
        // Checking that the button is visible first makes a hidden button fail the test instead of
        // being clicked anyway.
        Assert.True(SettingManager.Instance.btnSelect.gameObject.activeInHierarchy);
        SettingManager.Instance.btnSelect.onClick.Invoke();
        // Half a second of frames lets the selector window open before it is checked.
        Engine.Step(Fps / 2);
        Assert.True(FileSelector.Instance.window.gameObject.activeSelf);
    }

    /// <summary>
    /// Only active rows count, since inactive FileObjects in AllFileObject are not shown.
    /// </summary>
    static FileObject[] Items() => GSetting.AllFileObject.Where(f => f.gameObject.activeSelf).ToArray();

    static string[] Listed() => Items().Select(f => f.transform.Find("1.lb").GetComponent<Text>().text).ToArray();

    static void Choose(string name)
    {
        // Single fails the test if the name is missing or listed twice; one frame then lets the
        // click take effect.
        Items().Single(f => f.transform.Find("1.lb").GetComponent<Text>().text == name).GetComponent<Button>().onClick.Invoke();
        Engine.Step(1);
    }

    /// <summary>
    /// Null while no notice is open, which lets callers wait on or assert its absence.
    /// </summary>
    static string Notice => NoticeMessage.instance ? NoticeMessage.instance.window.Find("2.Message").GetComponent<Text>().text : null;

    [Fact]
    public void BrowsingListsTheStorageRootsFoldersAndNewSongsAndReopensTheChosenFolder()
    {
        string phone = Path.Combine(storage, "emulated", "0");
        string card = Path.Combine(storage, "sdcard");
        string music = Path.Combine(phone, "Music");
        PutSong(music, "MySong");
        // LOUD.MP3 has no chart and a capital extension but is still listed, while notes.txt below
        // is not.
        File.WriteAllBytes(Path.Combine(music, "LOUD.MP3"), new byte[10]);
        File.WriteAllText(Path.Combine(music, "notes.txt"), "");
        string known = PutSong(music, "Known");
        Directory.CreateDirectory(Path.Combine(music, "Albums"));
        Directory.CreateDirectory(card);
        StartAtHomeNonRelease(phone + "|" + card);
        // A song whose path is already in the list is not offered again.
        GSetting.ListSong.Add(new Song { Level = 50, Path = known, Name = "Known" });

        OpenFileSelector();
        // Storage roots are named by their index, not by their path.
        Assert.Equal(new[] { "Storage 0", "Storage 1" }, Listed());

        Choose("Storage 0");
        Assert.Equal(new[] { "...", "Music" }, Listed());
        Choose("Music");
        // "..." and the Albums folder come first in a fixed order, and the files are sorted
        // ordinally before comparing; 'L' sorts before 'M', so LOUD.MP3 comes before MySong.mp3.
        // Known.mp3 is absent because its path is already in the list.
        Assert.Equal(new[] { "...", "Albums", "LOUD.MP3", "MySong.mp3" }, Listed().Take(2).Concat(Listed().Skip(2).OrderBy(n => n, StringComparer.Ordinal)));
        // The opened folder is saved to PlayerPrefs, which is how a later opening can return to
        // it.
        Assert.Equal(music, PlayerPrefs.GetString("CurrentFolderPath"));

        // "..." goes up a folder; from a storage root, back to the roots.
        Choose("...");
        Assert.Equal(new[] { "...", "Music" }, Listed());
        Choose("...");
        Assert.Equal(new[] { "Storage 0", "Storage 1" }, Listed());
        Choose("Storage 0");
        Choose("Music");

        // Closed and opened again, even after a restart, the selector shows the chosen folder.
        FileSelector.Instance.window.Find("1.Scroll/Viewport/Content/Title/BtnClose").GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps);
        Assert.False(FileSelector.Instance.window.gameObject.activeSelf);
        // The Known entry was added only to the in-memory list, so after the restart Known.mp3 is
        // offered again.
        Restart();
        OpenFileSelector();
        Assert.Contains("MySong.mp3", Listed());
        Assert.Contains("Known.mp3", Listed());
        Assert.Equal(music, PlayerData.Instance.CurrentFolderPath);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void GoingUpReopensAParentFolderWhoseNameHasSpacesAndAccents()
    {
        // A folder name with a space and an accented letter, to check the path survives going up.
        string parent = Path.Combine(storage, "My Música");
        PutSong(Path.Combine(parent, "Live"), "MySong");
        StartAtHomeNonRelease(storage);
        OpenFileSelector();
        Choose("My Música");
        Choose("Live");
        Assert.Equal(new[] { "...", "MySong.mp3" }, Listed());

        Choose("...");
        // Going up must not raise an error notice.
        Assert.Null(Notice);
        Assert.Equal(new[] { "...", "Live" }, Listed());
        // The saved parent path ends in "/", while the folder opened by choosing it is saved
        // without one, as in the first test.
        Assert.Equal(parent + "/", PlayerData.Instance.CurrentFolderPath);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnImportedChartPlaysAsTheLevel0SongAndSurvivesARestart()
    {
        // Its audio named in capitals, its chart beside it.
        string mp3 = PutSong(Path.Combine(storage, "Music"), "MySong", extension: ".MP3");
        StartAtHomeNonRelease(storage);
        OpenFileSelector();
        Choose("Music");
        Choose("MySong.MP3");
        Engine.Step(Fps);
        // The import popup shows the file's name as listed, extension and capitals included.
        Assert.Equal("MySong.MP3", ImportMusic.instance.window.Find("3.Name").GetComponent<Text>().text);

        ImportMusic.instance.window.Find("4.BtnImport").GetComponent<Button>().onClick.Invoke();
        // The import may take several frames, so the test waits up to five seconds for its notice.
        Assert.True(Engine.RunUntil(() => Notice != null, 5 * Fps), "no notice");
        Assert.Equal("IMPORT FILE DONE!", Notice);
        // The tutorial's audio now holds the imported file's exact bytes, and the next assert
        // checks the same for its chart.
        Assert.Equal(File.ReadAllBytes(mp3), File.ReadAllBytes(Songs("Unity_TheFatRat_Tutorial.mp3")));
        Assert.Equal(Chart(), File.ReadAllText(Songs("Unity_TheFatRat_Tutorial.bin")));

        // Closing the notice closes the selector and goes back to the home tab.
        NoticeMessage.instance.window.Find("0.BtnClose").GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps);
        // Assert.False on a Unity object passes once it is destroyed, so both popups must be gone.
        Assert.False(ImportMusic.instance);
        Assert.False(NoticeMessage.instance);
        Assert.False(FileSelector.Instance.window.gameObject.activeSelf);
        Assert.Same(HomeController.Instance.homeTrans, HomeController.Instance.currentCenter);

        // After a restart the Level-0 song, played from the list, is the imported chart.
        RemoteConfig("{\"RenderDistance\": 5000}");
        Restart();
        // The imported chart keeps the tutorial's row and its Level 0.
        SongObject row = HomeController.Instance.allSongItem.Single(r => r.objectType == 0 && r.songInfor.Path == Tutorial);
        Assert.Equal(0, row.songInfor.Level);
        row.transform.Find("BtnPlay").GetComponent<Button>().onClick.Invoke();
        // The test waits up to 20 seconds for the game scene to have its road moving and its play
        // button shown, and reports the scene it got stuck in.
        Assert.True(Engine.RunUntil(() => ActiveScene == Scenes.Game && InfiniteRun.Instance != null
            && InfiniteRun.Instance.currPosition > 0 && GameController.Instance.btnPlay.gameObject.activeSelf, 20 * Fps), "still in " + ActiveScene);
        Assert.Equal(Tutorial, GSetting.ListSong[GSetting.SelectedId].Path);
        // The road holds the imported chart's notes, not the tutorial's (38 s long).
        Assert.Equal(9f, GSetting.SongLength);
        // The string-4 marks at 4 s and 7 s become no trap. Each remaining note sits at 50 + t*40,
        // so 1 s gives 90 and 9 s gives 410.
        Assert.Equal(new[] { 1f, 2f, 3f, 5f, 6f, 8f, 9f }.Select(t => 50f + t * 40f), InfiniteRun.Instance.allColorTraps.Select(t => t.point.distance));
        // Each trap's line is the stringIndex of the note it came from.
        Assert.Equal(new[] { 1, 0, 2, 1, 0, 2, 1 }, InfiniteRun.Instance.allColorTraps.Select(t => t.point.line));
        Assert.Equal(File.ReadAllBytes(mp3), File.ReadAllBytes(Songs("Unity_TheFatRat_Tutorial.mp3")));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASongWithoutItsChartIsNotImported()
    {
        PutSong(Path.Combine(storage, "Music"), "MySong", withChart: false);
        StartAtHomeNonRelease(storage);
        // Both files are kept so the test can show that a refused import leaves them untouched.
        byte[] mp3Before = File.ReadAllBytes(Songs("Unity_TheFatRat_Tutorial.mp3"));
        byte[] binBefore = File.ReadAllBytes(Songs("Unity_TheFatRat_Tutorial.bin"));
        OpenFileSelector();
        Choose("Music");
        Choose("MySong.mp3");
        Engine.Step(Fps);

        ImportMusic.instance.window.Find("4.BtnImport").GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps);

        Assert.Equal("MISSING BIN FILE!", Notice);
        // The import popup closes even though the import failed.
        Assert.False(ImportMusic.instance);
        Assert.Equal(mp3Before, File.ReadAllBytes(Songs("Unity_TheFatRat_Tutorial.mp3")));
        Assert.Equal(binBefore, File.ReadAllBytes(Songs("Unity_TheFatRat_Tutorial.bin")));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DeletingASongRemovesItFromTheListTheSaveAndTheDisk()
    {
        StartAtHome();
        // The song's files as FileDownloader keeps them.
        File.WriteAllBytes(Songs("NeonLights_EvvezoMusic.mp3"), new byte[6 * 1024]);
        File.WriteAllText(Songs("NeonLights_EvvezoMusic.bin"), Chart());
        SongObject row = HomeController.Instance.allSongItem.Single(r => r.objectType == 0 && r.songInfor.Path == GoldSong);

        // The row's delete button opens the DeleteSong popup.
        row.transform.Find("BtnDeleteSong").GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps);
        // The popup shows the song's display name, not its file name.
        Assert.Equal("Neon Lights", DeleteSong.instance.window.Find("3.Name").GetComponent<Text>().text);
        DeleteSong.instance.window.Find("4.BtnDelete").GetComponent<Button>().onClick.Invoke();
        Engine.Step(Fps);

        Assert.DoesNotContain(GSetting.ListSong, s => s.Path == GoldSong);
        Assert.DoesNotContain(HomeController.Instance.allSongItem, r => r.objectType == 0 && r.songInfor.Path == GoldSong);
        // songconfig.csv is rewritten without the deleted song, while the other songs stay in it.
        Assert.DoesNotContain(GoldSong, File.ReadAllText(Path.Combine(dataFolder, "songconfig.csv")));
        Assert.Contains("OceanDrive_EvvezoMusic.mp3", File.ReadAllText(Path.Combine(dataFolder, "songconfig.csv")));
        Assert.False(File.Exists(Songs("NeonLights_EvvezoMusic.mp3")));
        Assert.False(File.Exists(Songs("NeonLights_EvvezoMusic.bin")));
        // Only the chosen song's files are removed; the tutorial's chart stays.
        Assert.True(File.Exists(Songs("Unity_TheFatRat_Tutorial.bin")));
        Assert.False(DeleteSong.instance);
        Assert.Empty(Engine.Exceptions);

        // A start on an event config whose last tier lacks its prize fails in the song list; the saved list keeps the deletion.
        RemoteConfig("{\"MusicEventAfterUnlockedLevelCount\": 0, \"NoteEvent\": [{\"count\":20,\"earn\":[]},{\"count\":50,\"earn\":[]},{\"count\":100}]}");
        // After the reset the data folder is set again and the scenes are registered before
        // booting into Home under the faulty config.
        Engine.Reset();
        Engine.DataFolder = dataFolder;
        Scenes.Register();
        Boot(Scenes.Home, 10);
        // The failed start must not write the deleted song back into the saved list.
        Assert.DoesNotContain(GoldSong, File.ReadAllText(Path.Combine(dataFolder, "songconfig.csv")));
        RemoteConfig("{}");
        // With an empty config the restart loads normally, and the deleted song is still absent.
        Restart();
        Assert.DoesNotContain(GSetting.ListSong, s => s.Path == GoldSong);
        Assert.Empty(Engine.Exceptions);
    }
}
