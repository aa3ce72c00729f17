// Anchoring a RectTransform to a preset edge or stretch of its parent, with an offset in pixels.
using UnityEngine;

/// <summary>
/// Which anchor layout SetAnchor applies. Each value sets anchorMin and anchorMax to fixed
/// fractions of the parent.
/// </summary>
public enum AnchorPresets
{
    TopCenter,
    BottonCenter,
    HorStretchMiddle,
    VertStretchCenter,
    StretchAll
}

public static class RectTransformExtensions
{
    /// <summary>
    /// The offsets are written as anchoredPosition in whole pixels. Pivot and size are left as they
    /// are, and a value outside the enum changes no anchors.
    /// </summary>
    public static void SetAnchor(this RectTransform source, AnchorPresets allign, int offsetX = 0, int offsetY = 0)
    {
        source.anchoredPosition = new Vector2(offsetX, offsetY);

        switch (allign)
        {
            // Anchors are fractions of the parent rect. (0.5, 1) pins the top middle, and min
            // equals max, so nothing stretches.
            case AnchorPresets.TopCenter:
                source.anchorMin = new Vector2(0.5f, 1);
                source.anchorMax = new Vector2(0.5f, 1);
                break;
            case AnchorPresets.BottonCenter:
                source.anchorMin = new Vector2(0.5f, 0);
                source.anchorMax = new Vector2(0.5f, 0);
                break;
            // Min x 0 and max x 1 stretch the width across the parent, while y stays at the
            // vertical middle.
            case AnchorPresets.HorStretchMiddle:
                source.anchorMin = new Vector2(0, 0.5f);
                source.anchorMax = new Vector2(1, 0.5f);
                break;
            case AnchorPresets.VertStretchCenter:
                source.anchorMin = new Vector2(0.5f, 0);
                source.anchorMax = new Vector2(0.5f, 1);
                break;
            case AnchorPresets.StretchAll:
                source.anchorMin = new Vector2(0, 0);
                source.anchorMax = new Vector2(1, 1);
                break;
        }
    }
}
