// Short setters for a Transform's position, rotation and scale, as the screens and the level builder write them.
using UnityEngine;

public static class TransformExtensions
{
    public static void SetLocalPosition(this Transform transform, Vector3 position)
    {
        transform.localPosition = position;
    }

    public static void SetPosition(this Transform transform, Vector3 position)
    {
        transform.position = position;
    }

    /// <summary>
    /// Uniform scale: SetScale(2) gives localScale (2, 2, 2).
    /// </summary>
    public static void SetScale(this Transform transform, float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }

    public static void SetScale(this Transform transform, Vector3 scale)
    {
        transform.localScale = scale;
    }

    /// <summary>
    /// Space.World writes rotation; any other space writes localRotation, relative to the parent.
    /// Both replace the current rotation rather than add to it.
    /// </summary>
    public static void SetRotation(this Transform transform, Vector3 eulerAngles, Space space = Space.Self)
    {
        if (space == Space.World)
            transform.rotation = Quaternion.Euler(eulerAngles);
        else
            transform.localRotation = Quaternion.Euler(eulerAngles);
    }
}
