/// <summary>
/// Two rotation directions: LEFT = 0 and RIGHT = 1.
/// </summary>
public enum RotateType { LEFT, RIGHT }
