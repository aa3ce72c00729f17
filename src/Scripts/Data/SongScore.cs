/// <summary>
/// Score record of one song; the parameterless constructor leaves Path empty rather than null and
/// the numbers at zero.
/// </summary>
public class SongScore
{
    public string Path;
    public float Percent;
    public int Star;
    public int BestScore;

    public SongScore()
    {
        Path = string.Empty;
    }

    public SongScore(string path, float percent, int star, int bestScore)
    {
        Path = path;
        Percent = percent;
        Star = star;
        BestScore = bestScore;
    }
}
