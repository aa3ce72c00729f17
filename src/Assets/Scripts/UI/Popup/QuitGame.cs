/*
 * Registers the first initialised instance as the static QuitGame popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuitGame : PopupUI
{
    public static QuitGame instance;

    #region General methods
    public void Init()
    {
        if (instance == null)
        {
            instance = this;
        }
    }
    #endregion
}
