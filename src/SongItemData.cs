/*
 * Loads the song catalogue into the shared GSetting.ListSong, writes it back to disk and answers
 * lookups on it. LoadData reads songconfig.csv from the persistent folder. When that file is
 * missing or reading it throws, it copies the bundled default to disk and parses the resource
 * instead. Both paths end in OnLoadDataDone, which puts unlocked and remote event songs at the
 * front, drops duplicate paths and tells InitController the data is ready. SaveData writes the
 * list back as CSV, and the lookup helpers scan the list linearly and return the first match.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SongItemData : MonoBehaviour
{

    /// <summary>
    /// Set by the first Awake only; a later instance leaves it unchanged and is not destroyed here.
    /// </summary>
    public static SongItemData Instance;
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void LoadData()
    {
        // The path is built by concatenation, so GetPersistentPath must already end with a
        // separator for this file name to land inside the folder.
        String path = UISupport.GetPersistentPath() + "songconfig.csv";
        if (!System.IO.File.Exists(path))
        {
            // In the missing-file branch the list is parsed from the bundled resource rather than
            // by re-reading the written copy, and GSetting.FirstSong is not set here.
            WriteDefaultData();
            GSetting.ListSong = LoadDefaultData();
            OnLoadDataDone();
        }
        else
        {

            try
            {
                // The list is replaced before parsing; if a row throws part-way, the catch
                // discards the partial list by reassigning it.
                GSetting.ListSong = new List<Song>();
                using (System.IO.StreamReader reader = new System.IO.StreamReader(path))
                {
                    string line;
                    int indexLine = 0;
                    // Reading stops at the first empty line, so any rows after a blank line are
                    // never loaded.
                    while ((line = reader.ReadLine()) != null && line != string.Empty)
                    {
                        // Row 0 is the header written by SaveData and is skipped.
                        if (indexLine != 0)
                        {
                            // Fields are split on every comma with no quoting, so no value may
                            // itself contain a comma.
                            string[] values = line.Split(',');

                            Song song = new Song(values);
                            GSetting.ListSong.Add(song);

                            // FirstSong is the path of the first data row, for example the song on
                            // the line right after the header.
                            if (indexLine == 1)
                            {
                                GSetting.FirstSong = song.Path;
                            }

                        }
                        indexLine++;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                // Any failure while reading, including a bad row, overwrites the saved file with
                // the defaults; FirstSong keeps whatever the read had already set.
                WriteDefaultData();
                GSetting.ListSong = LoadDefaultData();
            }
            OnLoadDataDone();
        }

    }

    /// <summary>
    /// Post-processing shared by every LoadData branch; it mutates GSetting.ListSong in place and
    /// must run after the list is filled.
    /// </summary>
    void OnLoadDataDone()
    {
        Debug.Log("Loaded " + GSetting.ListSong.Count + " songs");

        // Walking backwards while inserting at index 0 keeps the stored order: unlocked [A, B]
        // inserts B then A, giving [A, B, ...].
        for (int i = PlayerData.Instance.UnlockedEventSong.Count - 1; i >= 0; i--)
        {
            Song song = new Song(PlayerData.Instance.UnlockedEventSong[i]);
            GSetting.ListSong.Insert(0, song);
        }

        // Insert event song;
        if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3 && !GSetting.IsUseContentTool)
        {
            // Runs only while the note event is on, NOTE_EVENT_EARN is below 3 and the content
            // tool is off. Element 2 of the event config supplies the price ("count") and the
            // first earn entry of type SONG supplies the path.
            JSONObject noteEvent = new JSONObject(RemoteCfg.GetString(RemoteKey.NoteEvent));
            JSONObject earnConfig = noteEvent[2].GetField("earn");

            string copyPath = string.Empty;
            int copyPrice = (int)noteEvent[2].GetField("count").f;

            for (int i = 0; i < earnConfig.Count; i++)
            {
                if (earnConfig[i].GetField("earnType").str == "SONG")
                {
                    copyPath = earnConfig[i].GetField("earn").str;
                    break;
                }
            }

            // A path already in the list, including one just added from the unlocked event songs,
            // is not inserted again.
            bool isNew = true;
            foreach (Song song in GSetting.ListSong)
            {
                if (song.Path == copyPath)
                {
                    isNew = false;
                    break;
                }
            }

            // copyPath stays empty when no earn entry has type SONG, which skips the insert.
            if (copyPath != string.Empty && isNew)
            {
                JSONObject songEvent = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));

                // There is no break, so every SongEvent entry with this path is inserted; the
                // duplicate pass below removes extra copies.
                for (int i = 0; i < songEvent.Count; i++)
                {
                    if (songEvent[i].GetField("path").str == copyPath)
                    {
                        // Only name, path, NOTE currency and price are set; every other field
                        // keeps the Song default.
                        Song song = new Song();
                        song.Name = songEvent[i].GetField("name").str;
                        song.Path = copyPath;
                        song.PriceType = Currency.NOTE;
                        song.Price = copyPrice;

                        Debug.Log("Copy Song " + song.PriceType);

                        GSetting.ListSong.Insert(0, song);
                    }
                }
            }
        }

        /////////// Check trùng song
        List<string> pathDupes = new List<string>();
        // Collects each path that occurs two or more times, once per path; the nested scan costs
        // time quadratic in the list length.
        foreach (Song song1 in GSetting.ListSong)
        {
            int dupCount = 0;
            foreach (Song song2 in GSetting.ListSong)
            {
                if (song2.Path == song1.Path)
                {
                    dupCount++;
                }
            }

            if (dupCount >= 2 && !pathDupes.Contains(song1.Path))
            {
                pathDupes.Add(song1.Path);
            }
        }

        for (int i = 0; i < pathDupes.Count; i++)
        {
            for (int j = 0; j < GSetting.ListSong.Count; j++)
            {
                // Keeps only the last occurrence of a duplicated path. For [E(p), X, C(p)],
                // FindLastIndex(p) is 2, so E at 0 is removed and the copy later in the list wins
                // over the front-inserted one.
                if (pathDupes[i] == GSetting.ListSong[j].Path && GSetting.ListSong.FindLastIndex(song => song.Path == pathDupes[i]) != j)
                {
                    GSetting.ListSong.Remove(GSetting.ListSong[j]);
                    // Stepping back after Remove keeps the next song, which shifted into slot j,
                    // from being skipped.
                    j--;
                }
            }
        }
        /////////////////////////////////////////

        if (InitController.Instance != null)
        {
            // Tells the init flow that song data has finished loading.
            InitController.Instance.loadedSongData = true;
        }
    }

    public void WriteDefaultData()
    {
        try
        {
            // Resources.Load takes the resource name without its extension, hence the ".csv"
            // removal; any failure is only logged, so nothing is written.
            string csvConfigTxt = (Resources.Load (GSetting.SONG_CONFIG_FILE.Replace(".csv", String.Empty), typeof(TextAsset)) as TextAsset).text;
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, "songconfig.csv"), csvConfigTxt);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    public List<Song> LoadDefaultData()
    {
        string csvConfigTxt = (Resources.Load (GSetting.SONG_CONFIG_FILE.Replace(".csv", String.Empty), typeof(TextAsset)) as TextAsset).text;

        // Same parsing as LoadData but from the bundled text, without stopping at blank lines.
        string[] lines = csvConfigTxt.Split('\n');
        List<Song> listSong = new List<Song>();

        int indexLine = 0;
        for (int i = 0; i < lines.Length; i++)
        {
            if (indexLine != 0)
            {
                string[] values = lines[i].Split(',');
                // Lines without a comma, such as a trailing empty line, are skipped rather than
                // parsed.
                if (values.Length > 1)
                {
                    Song song = new Song(values);
                    listSong.Add(song);
                }
            }
            indexLine++;
        }

        return listSong;
    }

    /// <summary>
    /// Builds songs from a JSON array in which the "description" key holds the song path.
    /// </summary>
    public List<Song> LoadDataFromJson(JSONObject data)
    {
        List<Song> listSong = new List<Song>();
        for (int i = 0; i < data.Count; i++)
        {
            Song song = new Song();

            song.Level = (int)data[i].GetField("level").f;
            song.Name = data[i].GetField("name").str;
            // Only the description read is guarded: if it throws, Path becomes empty, while a
            // failure on any other field throws out of the method.
            try
            {
                song.Path = data[i].GetField("description").str;
            }
            catch (Exception)
            {
                song.Path = string.Empty;
            }
            song.Velocity = data[i].GetField("velocity").f;
            // price_type must match a Currency member name exactly, or Enum.Parse throws.
            song.PriceType = (Currency)Enum.Parse(typeof(Currency), data[i].GetField("price_type").str);
            song.Price = (int)data[i].GetField("price").f;
            song.Version = (int)data[i].GetField("version").f;

            listSong.Add(song);
        }

        return listSong;
    }

    public void SaveData()
    {
        // An empty list returns early, so the saved file is never replaced by a header-only file.
        if (GSetting.ListSong.Count == 0)
        {
            return;
        }
        if (System.IO.File.Exists(UISupport.GetPersistentPath() + "songconfig.csv"))
        {
            System.IO.File.Delete(UISupport.GetPersistentPath() + "songconfig.csv");
        }

        string csvConfigTxt = string.Empty;

        // LoadData skips this header row, and the fields below are written in the same order as
        // these column names.
        csvConfigTxt += "Level,Path,Name,Price,PriceType,BoxPercent1,BoxPercent2,BoxPercent3,MaxBox,Difficulty,Volume,Theme,Version,StarBonus1,StarBonus2,StarBonus3,MinChallenge,MaxChallenge,ChallengeStep,TryPlay,NotePercent\n";
        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            int tryPlay = 0;
            // TryPlay is stored as 1 or 0.
            if (GSetting.ListSong[i].TryPlay)
            {
                tryPlay = 1;
            }

            // Volume uses the invariant culture so its decimal separator is a dot, which keeps it
            // from adding an extra comma-separated field.
            string line =   GSetting.ListSong[i].Level + "," +
                            GSetting.ListSong[i].Path + "," +
                            GSetting.ListSong[i].Name + "," +
                            GSetting.ListSong[i].Price + "," +
                            GSetting.ListSong[i].PriceType.ToString() + "," +

                            GSetting.ListSong[i].BoxPercent1 + "," +
                            GSetting.ListSong[i].BoxPercent2 + "," +
                            GSetting.ListSong[i].BoxPercent3 + "," +
                            GSetting.ListSong[i].MaxBox + "," +
                            GSetting.ListSong[i].Difficulty + "," +
                            GSetting.ListSong[i].Volume.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
                            GSetting.ListSong[i].Theme + "," +
                            GSetting.ListSong[i].Version + "," +

                            GSetting.ListSong[i].StarBonus1.ToString() + "," +
                            GSetting.ListSong[i].StarBonus2.ToString() + "," +
                            GSetting.ListSong[i].StarBonus3.ToString() + "," +
                            GSetting.ListSong[i].MinChallenge.ToString() + "," +
                            GSetting.ListSong[i].MaxChallenge.ToString() + "," +
                            GSetting.ListSong[i].ChallengeStep.ToString() + "," +
                            tryPlay.ToString() + "," +
                            GSetting.ListSong[i].NotePercent.ToString();

            csvConfigTxt += line + "\n";
        }


        System.IO.File.WriteAllText(UISupport.GetPersistentPath() + "songconfig.csv", csvConfigTxt);


    }

    /// <summary>
    /// Writes a JSON array with the keys LoadDataFromJson reads, under the same file name SaveData
    /// uses, replacing any CSV there.
    /// </summary>
    public void _SaveData()
    {
        if (GSetting.ListSong.Count == 0)
        {
            return;
        }
        if (System.IO.File.Exists(UISupport.GetPersistentPath() + "songconfig.csv"))
        {
            System.IO.File.Delete(UISupport.GetPersistentPath() + "songconfig.csv");
        }

        string configTxt = string.Empty;

        configTxt += "[\n";
        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            configTxt += "  {\n";
            configTxt += "    \"level\" : " + GSetting.ListSong[i].Level + ",\n";
            configTxt += "    \"name\" : \"" + GSetting.ListSong[i].Name + "\",\n";
            configTxt += "    \"description\" : \"" + GSetting.ListSong[i].Path + "\",\n";
            configTxt += "    \"velocity\" : " + GSetting.ListSong[i].Velocity + ",\n";
            configTxt += "    \"price_type\" : \"" + GSetting.ListSong[i].PriceType + "\",\n";
            configTxt += "    \"price\" : " + GSetting.ListSong[i].Price + ",\n";
            configTxt += "    \"version\" : " + GSetting.ListSong[i].Version + "\n";
            // Every object except the last is followed by a comma, keeping the array syntax valid.
            if (i != GSetting.ListSong.Count - 1)
            {
                configTxt += "  },\n";
            }
            else
            {
                configTxt += "  }\n";
            }
        }
        configTxt += "]\n";

        System.IO.File.WriteAllText(UISupport.GetPersistentPath() + "songconfig.csv", configTxt);
    }

    /// <summary>
    /// Returns the largest Level below 1000 plus one: levels 3, 7 and 1005 give 8, and an empty
    /// list gives 1.
    /// </summary>
    public int GetNewAddId()
    {
        int maxLevel = 0;
        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if (GSetting.ListSong[i].Level > maxLevel && GSetting.ListSong[i].Level < 1000)
            {
                maxLevel = GSetting.ListSong[i].Level;
            }
        }

        return (maxLevel + 1);
    }

    /// <summary>
    /// Returns the index of the first song with this level, or -1 when there is none.
    /// </summary>
    public int GetIndexByLevel(int level)
    {
        int index = -1;

        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if (GSetting.ListSong[i].Level == level)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    public int GetIndexByPath(string path)
    {
        int index = -1;

        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if (GSetting.ListSong[i].Path == path)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    /// <summary>
    /// Returns the first song with a matching path, or null when none matches.
    /// </summary>
    public Song GetSongByPath(string path)
    {
        Song song = null;

        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if (GSetting.ListSong[i].Path == path)
            {
                song = GSetting.ListSong[i];
                break;
            }
        }

        return song;
    }

    /// <summary>
    /// Same search as GetIndexByLevel, but over GSetting.ListSongOnline.
    /// </summary>
    public int GetIndexOnlineByLevel(int level)
    {
        int index = -1;

        for (int i = 0; i < GSetting.ListSongOnline.Count; i++)
        {
            if (GSetting.ListSongOnline[i].Level == level)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    public void Sort()
    {
        // Orders by ascending Level; List.Sort is not stable, so songs with equal levels may
        // change their relative order.
        GSetting.ListSong.Sort(delegate (Song s1, Song s2) 
                {
                    return s1.Level.CompareTo(s2.Level);
                }
            );
    }
}
