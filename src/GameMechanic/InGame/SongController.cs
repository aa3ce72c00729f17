using System.Collections.Generic;
using System.IO;
using Evvezo.Data;
using UnityEngine;

// Loads the selected song: its audio into the music player and its note chart, then hands the chart to the game.
// A chart (<song>.bin) is JSON: {"easy": [...], "normal": [...], "advance": [...]}, each note an object as MNote reads it.
public class SongController : MonoBehaviour
{
    public static SongController Instance;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    // name: the song's path without ".mp3"; FileDownloader has put both files under the persistent Songs folder.
    public void OnLoadResourceDone(string name)
    {
        string path = FileDownloader.GetPersistentPath() + "Songs/" + name;
        SuperpoweredSDK.Instance.Open(path + ".mp3");

        List<NoteData> easy, normal, advance;
        if (!ReadChart(path + ".bin", out easy, out normal, out advance))
        {
            return;
        }
        Debug.Log("Song " + name + ": " + easy.Count + " easy, " + normal.Count + " normal, " + advance.Count + " advance notes");
        GameController.Instance.PrepareGamePlay(easy, normal, advance);
    }

    // Reads an imported song's chart; ImportMusic hears whether it can be played.
    public void ReadAudioFile(string path, int level)
    {
        List<NoteData> easy, normal, advance;
        bool readable = File.Exists(path) && ReadChart(path.Replace(".mp3", ".bin"), out easy, out normal, out advance) && easy.Count > 0;
        Debug.Log("ReadAudioFile " + path + " (level " + level + "): " + (readable ? "ok" : "failed"));
        if (ImportMusic.instance)
        {
            if (readable)
            {
                ImportMusic.instance.ReadAudioFileDone();
            }
            else
            {
                ImportMusic.instance.ImportFailed();
            }
        }
    }

    static bool ReadChart(string path, out List<NoteData> easy, out List<NoteData> normal, out List<NoteData> advance)
    {
        easy = normal = advance = null;
        if (!File.Exists(path))
        {
            Debug.LogError("No note chart " + path);
            return false;
        }
        JSONObject chart = new JSONObject(File.ReadAllText(path));
        easy = ReadTrack(chart, "easy");
        normal = ReadTrack(chart, "normal");
        advance = ReadTrack(chart, "advance");
        if (easy == null || normal == null || advance == null)
        {
            Debug.LogError("Note chart " + path + " lacks a track");
            return false;
        }
        return true;
    }

    static List<NoteData> ReadTrack(JSONObject chart, string track)
    {
        JSONObject notes = chart.GetField(track);
        if (notes == null || notes.Count < 0)
        {
            return null;
        }
        List<NoteData> list = new List<NoteData>();
        for (int i = 0; i < notes.Count; i++)
        {
            MNote note = new MNote(notes[i]);
            list.Add(new NoteData(note.TimeAppear, note.StringIndex));
        }
        return list;
    }
}
