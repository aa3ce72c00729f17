/*
 * Shows an update prompt driven by remote config. The shared header is hidden while the prompt is
 * open, and the ForceUpdate value decides whether the prompt can be dismissed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ForceUpdate : PopupUI
{
    public static ForceUpdate instance;

    private Button btnUpdate;
    private Button btnCloseSub;
    private Text lbMessage;

	public void Init()
    {
        if (instance == null)
        {
            instance = this;
        }

        SettingWindow();

        btnUpdate = window.Find("BtnUpdate").gameObject.GetComponent<Button>();
        btnCloseSub = window.Find("BtnClose").gameObject.GetComponent<Button>();

        btnUpdate.onClick.AddListener(BtnUpdate_Click);
        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);

        UISupport.Instance.header.gameObject.SetActive(false);
        int type = RemoteCfg.GetInt(RemoteKey.ForceUpdate);
        // A value of 1 shows the close button and 2 hides it so the prompt cannot be dismissed.
        // Any other value keeps the button's prefab state.
        if (type == 1)
        {
            btnCloseSub.gameObject.SetActive(true);
        }
        else if (type == 2)
        {
            btnCloseSub.gameObject.SetActive(false);
        }

        ShowPopup();
    }

    void BtnUpdate_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        // Restores the header and opens the store page but leaves the popup open.
        UISupport.Instance.header.gameObject.SetActive(true);

        string url = GetAppUrl();
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }

    void BtnCloseSub_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        UISupport.Instance.header.gameObject.SetActive(true);
        Close();
    }

    public static string GetAppUrl()
    {
        // 1. Android 
        string androidAppUrlFormat = "http://play.google.com/store/apps/details?id={0}";

        // The placeholder is replaced with the app's package identifier, which gives the store
        // listing for this app.
        return androidAppUrlFormat.Replace("{0}", Application.identifier);
    }

}
