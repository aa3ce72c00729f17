// A song as the analytics events describe it (AnalyticHelper.Song, Share).
public class Item
{
    /// <summary>
    /// All three fields start null until the caller sets them.
    /// </summary>
    public string path;
    public string name;
    public string type;
}
