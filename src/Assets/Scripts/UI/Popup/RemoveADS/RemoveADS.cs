/*
 * Popup that registers the first instance as the shared one, prepares its window, wires the
 * buy-now button's click handler and shows itself.
 */
using UnityEngine.UI;
using UnityEngine;

public class RemoveADS : PopupUI
{
    public static RemoveADS instance;

    Button btnBuyNow;

    public void Init()
	{
        if (instance == null)
        {
            instance = this;
        }

        SettingWindow();

        btnBuyNow = window.Find("4.BtnBuyNow").gameObject.GetComponent<Button>();
        btnBuyNow.onClick.AddListener(BtnBuyNow_Click);

        ShowPopup();
    }

    void BtnBuyNow_Click()
    {
    }
}
