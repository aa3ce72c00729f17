/*
 * Rating prompt whose answers are kept in the RateLater preference: 0 means never asked, each
 * "later" adds 1, and 99 marks rating done or declined. CheckAndOpenRate opens it only after
 * enough plays and only on the first or second ask, each with its own score threshold. Init hides
 * the header, and every button restores it before closing.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateUs : PopupUI
{
	public static RateUs instance;
	private Button btnRateNow;
	private Button btnRateLater;
	private Button btnDontAsk;
	private Text lbMessage;

	private new void Start()
	{
	}

	#region General methods
	public void Init()
	{
		if (instance == null)
		{
			instance = this;
		}

		SettingWindow();

		lbMessage = window.Find("Message").gameObject.GetComponent<Text>();
		lbMessage.text = LocalizationManager.instance.GetString("RATE_US_TEXT_1") + "\n" + LocalizationManager.instance.GetString("RATE_US_TEXT_2");

		btnRateNow = window.Find("BtnYes").gameObject.GetComponent<Button>();
		btnRateLater = window.Find("BtnNo").gameObject.GetComponent<Button>();
		btnDontAsk = window.Find("DontAsk").gameObject.GetComponent<Button>();
		btnRateNow.onClick.AddListener(Rate);
		btnRateLater.onClick.AddListener(RateLater);
		btnDontAsk.onClick.AddListener(DontAsk);

		UISupport.Instance.header.gameObject.SetActive(false);
		ShowPopup();
	}

	#endregion

	#region Other methods

	public void DontAsk()
	{
		SoundManager.instance.Play(SoundKey.CLICK);

		UISupport.Instance.header.gameObject.SetActive(true);

		PlayerPrefs.SetInt("RateLater", 99);
		Close();
	}

	public void Rate()
    {
		SoundManager.instance.Play(SoundKey.CLICK);

		UISupport.Instance.header.gameObject.SetActive(true);

		Open_RateUs();
		Close();
    }

	public void RateLater()
    {
		SoundManager.instance.Play(SoundKey.CLICK);

		UISupport.Instance.header.gameObject.SetActive(true);

		// 0 becomes 1, which allows the second ask; 1 becomes 2, after which CheckAndOpenRate
		// never asks again.
		PlayerPrefs.SetInt("RateLater", PlayerPrefs.GetInt("RateLater", 0) + 1);
		Close();
    }

    public void Open_RateUs()
	{
		string app_url = GetAppUrl();
		if (!string.IsNullOrEmpty(app_url))
		{
			Application.OpenURL(app_url);
		}
		else
		{
		}
		// Set whether or not a store address was opened, so the prompt is not shown again.
		PlayerPrefs.SetInt("RateLater", 99);
		AchievementData.SetInt(AchievementType.RATE_FIVE_STAR, 1);
        AnalyticHelper.Button_Click("rate_us");
    }

	public static void CheckAndOpenRate()
	{
		bool isFirstAsk = (PlayerPrefs.GetInt("RateLater", 0) == 0);
		bool isSecondAsk = (PlayerPrefs.GetInt("RateLater", 0) == 1);

		if (AchievementData.GetInt(AchievementType.PLAY_COUNT) >= RemoteCfg.GetInt(RemoteKey.RateAtPlayCount))
		{
			if (isFirstAsk || isSecondAsk)
			{
				int score = AchievementData.GetInt(AchievementType.GET_SCORE);
				// && binds tighter than ||: the first ask needs a score above RateAtScore, the
				// second a score above RateAtSecondScore. For example, RateLater 1, a score of
				// 5000 and a second threshold of 4000 show the popup.
				if (score > RemoteCfg.GetInt(RemoteKey.RateAtScore) && isFirstAsk || score > RemoteCfg.GetInt(RemoteKey.RateAtSecondScore) && isSecondAsk)
				{
					UISupport.Instance.ShowPopup("RateUs", 0);
				}
			}
		}
	}

	/// <summary>
	/// Puts the app identifier in place of {0} in the store page address template.
	/// </summary>
	public static string GetAppUrl()
	{
		string url = "http://play.google.com/store/apps/details?id={0}";
		return url.Replace("{0}", Application.identifier);
	}

	#endregion
}
