/*
 * Registers the first instance as the static instance and opens the popup through the PopupUI
 * base.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementUnlock : PopupUI
{
    public static AchievementUnlock instance;

    // Use this for initialization
    public void Init()
    {
        if (instance == null)
        {
            instance = this;
        }

        ShowPopup();
    }
}
