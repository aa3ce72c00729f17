/// <summary>
/// Six song states, numbered from song_fail = 0 to song_result = 5.
/// </summary>
public enum SONG_STATUS { song_fail, song_start, song_end, song_retry, song_revival, song_result };
