/// <summary>
/// Data of one challenge; Path starts empty, not null.
/// </summary>
public class Challenge
{
    public string Path;
    public int ScoreStep;
    public int Round;
    public bool IsDone;
    public int Cap;
    public int Earn;

    public Challenge()
    {
        Path = string.Empty;
    }
}
