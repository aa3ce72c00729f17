/*
 * Holds one note of a song chart, read from JSON by the second constructor.
 */
using UnityEngine;

public class MNote
{
    public int NoteOrder;
    public float TimeAppear;
    public float Duration;
    public string Type;
    public int NodeID;
    public int StringIndex;
    public bool IsSlash;
    public bool IsShake;
    public int NumberNoteId;
    public int RoadId;
    public MNote()
    {

    }
    /// <summary>
    /// Integer fields are truncated from the JSON float, and the two flags are parsed from each
    /// field's text, so text other than true or false throws. RoadId always starts at 0.
    /// </summary>
    public MNote(JSONObject json)
    {
        NoteOrder = (int)json.GetField("noteOrder").f;
        TimeAppear = json.GetField("timeAppear").f;
        Duration = json.GetField("duration").f;
        Type = json.GetField("type").str;
        NodeID = (int)json.GetField("nodeID").f;
        StringIndex = (int)json.GetField("stringIndex").f;
        IsSlash = bool.Parse(json.GetField("isSlash").ToString());
        IsShake = bool.Parse(json.GetField("isShake").ToString());

        NumberNoteId = (int)json.GetField("numberNoteID").f;
        RoadId = 0;
    }

}
