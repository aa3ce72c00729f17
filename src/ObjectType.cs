// What a row of the home screen's song list shows (SongObject.objectType).
public enum ObjectType
{
    SONG = 0,
    FACEBOOK_LOGIN = 1,
    EVENT_NOTE = 2
}
