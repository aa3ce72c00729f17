/// <summary>
/// Two enums numbered from zero: Buy_Type runs BALL = 0 to LOCAL_SONG = 3, and Click_Show runs
/// request = 0 to finish = 3.
/// </summary>
public enum Buy_Type
{
    BALL = 0, SONG, CONTINUE, LOCAL_SONG
};

public enum Click_Show
{
    request = 0, click, show, finish
};
