namespace Evvezo.Data
{
    // One note of a song's chart: when it comes (seconds of song time) and on which string (0-3 the lanes, 4 the mark).
    public class NoteData
    {
        public float timeAppear;
        public int stringIndex;

        public NoteData(float timeAppear, int stringIndex)
        {
            this.timeAppear = timeAppear;
            this.stringIndex = stringIndex;
        }
    }
}
