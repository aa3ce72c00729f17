// How a SettingUI window comes in and goes out.
public enum WAnimation
{
    MOVE,
    FADE_MOVE,
    FADE
}
