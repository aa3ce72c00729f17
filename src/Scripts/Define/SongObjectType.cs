/// <summary>
/// Two song source kinds: NORMAL = 0 and MY_SONG = 1.
/// </summary>
public enum SongObjectType { NORMAL, MY_SONG };
