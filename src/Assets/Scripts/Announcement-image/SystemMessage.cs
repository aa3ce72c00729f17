/*
 * Message popup: Init registers the first instance, binds the Message text and the close and copy
 * buttons, then shows the window. ShowMessage swaps the text later, and Copy puts the current text
 * on the system clipboard.
 */
using UnityEngine.UI;
using UnityEngine;

public class SystemMessage : PopupUI
{
    public static SystemMessage instance;

    Text lbMessage;
	Button btnCopy;
    Button btnCloseSub;

    public void Init(string message)
	{
        if (instance == null)
        {
            instance = this;
        }

        SettingWindow();

        Debug.Log("Vao day ko?");

        lbMessage = window.Find("Message").gameObject.GetComponent<Text>();
        lbMessage.text = message;

        btnCloseSub = window.Find("BtnClose").gameObject.GetComponent<Button>();
        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);

		btnCopy = window.Find("BtnCopy").gameObject.GetComponent<Button>();
        btnCopy.onClick.AddListener(BtnCopy_Click);

        ShowPopup();

    }

    /// <summary>
    /// Init must have run first, because lbMessage is only assigned there.
    /// </summary>
    public void ShowMessage(string mess)
    {
        Debug.Log(mess);
        lbMessage.text = mess;
    }

    void BtnCloseSub_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        Close();
    }

    void BtnCopy_Click()
    {
        GUIUtility.systemCopyBuffer = lbMessage.text;
		// Hiding the button allows one copy per showing of the popup.
		btnCopy.gameObject.SetActive(false);
    }
}
