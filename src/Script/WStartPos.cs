// The side a SettingUI window slides in from.
public enum WStartPos
{
    TOP,
    BOTTOM,
    LEFT,
    RIGHT
}
