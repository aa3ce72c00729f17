/*
 * Pause popup with resume and exit buttons; UISupport.isPausePopupShow is set while it is open and
 * cleared by either button. Resume restarts play only in the gameplay scene, and only when
 * UISupport asks for a resume. Exit quits the application from Home, or resets the game and loads
 * Home from gameplay.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseGame : PopupUI
{
	public static PauseGame instance;
	private Button btnResume;
	private Button btnExit;

	#region General methods

	public void Init()
	{
        if (instance == null)
        {
            instance = this;
        }
        SettingWindow();
		btnResume = window.Find("BtnResume").gameObject.GetComponent<Button>();
		btnExit = window.Find("BtnExit").gameObject.GetComponent<Button>();
		btnResume.onClick.AddListener(BtnResume_Click);
		btnExit.onClick.AddListener(BtnExit_Click);

		ShowPopup();
		UISupport.Instance.isPausePopupShow = true;
	}

	#endregion

	#region Event methods

	public void BtnResume_Click()
	{
		SoundManager.instance.Play(SoundKey.CLICK);

		UISupport.Instance.isPausePopupShow = false;
		if (HomeController.Instance)
		{

		}
		else if (GameController.Instance && UISupport.Instance.isNeedGameResume)
		{
			UISupport.Instance.Resume();
		}

		Close();
	}

	private void BtnExit_Click()
	{
		SoundManager.instance.Play(SoundKey.CLICK);

		UISupport.Instance.isPausePopupShow = false;

		if (HomeController.Instance)
		{
			Debug.Log("Quit App");
			Application.Quit();
		}
		else if (GameController.Instance)
		{
			GameController.Instance.ResetValue();
            UISupport.Instance.LoadLevel("1.Home");
		}

		Close();
	}

	#endregion
}
