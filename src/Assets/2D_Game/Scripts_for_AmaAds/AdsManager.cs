/*
 * Keeps one persistent manager that routes ad requests from game code to an AdNetwork and turns ad
 * results into game actions. Init selects mainAdn, initializes it and starts caching videos. A
 * rewarded request pauses the game timer and shows a cached video; if none is cached, it retries
 * once after a 3-second overlay. The rewarded-completion event resumes the timer and grants the
 * reward picked by the stored VIDEOREWARD. Interstitials after a game depend on a time deadline
 * and a game counter, which SetNextAdsTime resets whenever an interstitial closes or a reward is
 * earned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdsManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; every other copy destroys itself.
	/// </summary>
	public static AdsManager instance;
	Transform source;

	/// <summary>
	/// Time.time value, in seconds, after which RequestInterstitialVideo may show an interstitial.
	/// </summary>
	float nextAdsTime;
	/// <summary>
	/// Counts RequestInterstitialVideo calls since the last SetNextAdsTime reset.
	/// </summary>
	int nextGameCount;

	[HideInInspector]
	public AdNetwork adn;
	public AdNetwork mainAdn;
	public AdNetwork secondaryAdn;
	public List<string> secondaryCountries;

	bool isPlayAfterWake = false;
	/// <summary>
	/// Kept across calls so a BUY_ITEM reward pays for the last item passed; it is never cleared
	/// after payment.
	/// </summary>
	ShopItem currItem;
	/// <summary>
	/// Remembered so the later rewarded callback knows which reward to grant.
	/// </summary>
	VIDEOREWARD rewardType = VIDEOREWARD.SKIPABLE;

	VIDEOREWARD interstitialType = VIDEOREWARD.SKIPABLE_ENDGAME;
	bool isFirst = true;
	bool isDone;

	public bool allowBanner = true;
	void Awake()
	{
		// The first manager survives scene loads; a copy placed in a later scene removes itself so
		// it cannot replace the original.
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this.gameObject);
		}
		else if (instance != null)
		{
			Destroy(this.gameObject);
		}
		
	}

	public void Init()
	{
		adn = mainAdn;
		adn.init();
		PrepareAds();
	}

	// Chuẩn bị quảng cáo
	public void PrepareAds()
	{
		// Runs with no delay and as a first load, so it also caches a rewarded video if none is
		// ready.
		StartCoroutine(PrepareVideo(0, true));
	}
	// ----------- Thiết lập và hiển thị biểu ngữ --------
	public void ChangeAdn()
	{
		adn = mainAdn;
		adn.init();
		// Set before the 1-second wait so GetBannerStatus reports loading during the delay.
		adn.bannerStatus = AdNetwork.BANNER_STATUS.LOADING;
		StartCoroutine(PrepareShowBanner());
	}

	IEnumerator PrepareShowBanner()
	{
		yield return new WaitForSeconds(1f);
		adn.loadBanner();
	}




	//Hiển thị video quảng cáo - VIDEO REWARD ADS
	public void ShowRewardAds(VIDEOREWARD type, Transform src = null, bool wait = true, ShopItem item = null)
	{

		// With ads switched off, the reward is granted at once and the timer is never paused.
		if (!GSetting.IsActiveAds)
		{
			Reward(type);
			return;
		}
		UISupport.Instance.videoReward = type;
		GameTime.PauseTimer();
		// A null item keeps the previous currItem.
		if (item != null)
		{
			currItem = item;
		}

		bool isAdAvailable = adn.isAdVideoAvailable();
		if (isAdAvailable)
		{
			adn.showAdVideo();

			rewardType = type;
			source = src;
			AnalyticHelper.VideoAds(Click_Show.show, rewardType);
		}
		else
		{
			// With wait set, the timer stays paused and the retry runs with wait false, so there
			// is at most one retry, which either shows the video or resumes the timer and shows a
			// notice.
			adn.cacheAdVideo();
			if (wait)
			{
				rewardType = type;
				source = src;
				UISupport.Instance.ShowOverlay();
				StartCoroutine(WatingRewardedVideo());
			}
			else
			{
				GameTime.ContinueTimer();
				UISupport.Instance.ShowNoticeMessage(LocalizationManager.instance.GetString("REWARD_VIDEO_UNAVAILABLE"));
			}
		}
	}

	IEnumerator WatingRewardedVideo()
	{
		yield return new WaitForSeconds(3f);
		UISupport.Instance.HideOverlay();
		// The retry passes no item, so currItem from the first call is still used.
		ShowRewardAds(rewardType, source, false);
	}
	public void InterstitialAdReadyEvent()
	{

	}
	//Tạo quảng cáo - FULL VIDEO ADS
	public void RequestInterstitialVideo()
	{
		if (!GSetting.IsActiveAds)
		{
			return;
		}
		if (PlayerData.Instance.IsVIP)
		{
			return;
		}
		Debug.Log("RequestInterstitialVideo");
		if (PlayerData.Instance.IsAdsOn)
		{
			nextGameCount++;
			// Example: with Ad_MaxGamesBetweenFS at 3, the third call after a reset shows an ad
			// even before nextAdsTime; the counter is only reset by SetNextAdsTime.
			if (Time.time > nextAdsTime || nextGameCount >= RemoteCfg.GetInt(RemoteKey.Ad_MaxGamesBetweenFS))
			{
				Debug.Log("ShowInterstitialVideo");
				ShowInterstitialVideo(VIDEOREWARD.SKIPABLE_ENDGAME);
			}
		}	
		
	}
	//Lên lịch quảng cáo - FULL VIDEO ADS
	public void SetNextAdsTime(int opt = 0)
	{
		 nextGameCount = 0;
		// opt 0 uses the first delay, 1 the delay between interstitials, and any other value the
		// delay after a rewarded video; e.g. Time.time 100 plus 60 gives 160.
		if (opt == 0)
		{
			nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteKey.Ad_DelayBeforeFirstFS);
		}
		else if (opt == 1)
		{
			nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteKey.Ad_DelayBetweenFS);
		}
		else
		{
			nextAdsTime = Time.time + RemoteCfg.GetInt(RemoteKey.Ad_DelayBetweenRVAndFS);
		}
	}

	//Chuẩn bị - cache FULL Video AD và VIDEO REWARD AD
	IEnumerator PrepareVideo(float delay = 0, bool isFirstLoad = false)
	{
		// Interstitials are cached only when ads are on, but the first-load rewarded caching below
		// runs regardless.
		if (PlayerData.Instance.IsAdsOn)
		{
			if (delay > 0)
			{
				yield return new WaitForSeconds(delay);
			}
			adn.cacheInterstitialVideo();
		}
		if (isFirstLoad)
		{
			if (!adn.isAdVideoAvailable())
			{
				adn.cacheAdVideo();
			}
		}
	}


	// BANEER ADS - QUẢNG CÁO BIỂU NGỮ
	//---------------
	public void LoadBanner()
	{
		if (PlayerData.Instance.IsAdsOn && allowBanner)
		{
			adn.loadBanner();
		}
	}
	public void ShowBanner()
	{
		// A banner whose status is FAILED is neither shown nor hidden.
		if (PlayerData.Instance.IsAdsOn && allowBanner && adn.bannerStatus != AdNetwork.BANNER_STATUS.FAILED)
		{
			adn.showBanner();
		}
	}
	public void HideBanner()
	{
		if (PlayerData.Instance.IsAdsOn && allowBanner && adn.bannerStatus != AdNetwork.BANNER_STATUS.FAILED)
		{
			adn.hideBanner();
		}
	}
	public AdNetwork.BANNER_STATUS GetBannerStatus()
	{
		if (PlayerData.Instance.IsAdsOn && allowBanner)
		{
			return adn.bannerStatus;
		}
		// Disabled banners report FAILED, so callers treat them as unavailable.
		return AdNetwork.BANNER_STATUS.FAILED;
	}

	// FULL VIDEO ADS  - QUẢNG CÁO VIDEO
	//---------------
	//Hiển thị quảng cáo

	

	public void ShowInterstitialVideo(VIDEOREWARD type)
	{
		Debug.Log("ShowInterstitialVideo");
		AnalyticHelper.FullAds(Click_Show.request);
		interstitialType = type;

		if (isFirst)
		{
			isFirst = false;
		}

		// When no interstitial is ready, this request shows nothing and only starts caching for
		// the next one.
		if (adn.isInterstitialVideoAvailable())
		{
			AnalyticHelper.FullAds(Click_Show.show);

			adn.showInterstitialVideo();
		}
		else
		{
			StartCoroutine(PrepareVideo());
		}
		


	}
	public void InterstitialAdClickedEvent()
	{
		AnalyticHelper.FullAds(Click_Show.click);
	}
	public void RewardedVideoClickedEvent()
	{
		AnalyticHelper.VideoAds(Click_Show.click, rewardType);
	}
	public void InterstitialAdLoadFailedEvent(string error)
	{

	}
	public void ToggleGameActivities(bool isPause = true)
	{

	}

	public void InterstitialAdClosedEvent()
	{
		// Closing an interstitial starts the between-interstitials delay and caches the next one.
		SetNextAdsTime(1);
		StartCoroutine(PrepareVideo());
	}

	//Hiển thị quảng cáo video reward KẾT THÚC, THÀNH CÔNG
	public void RewardedVideoAdRewardedEvent()
	{
		AnalyticHelper.VideoAds(Click_Show.finish, rewardType);
		GameTime.ContinueTimer();
		// Option 2 delays the next interstitial so it does not follow straight after a rewarded
		// video.
		SetNextAdsTime(2);
		Reward(rewardType);

	}
	void Reward(VIDEOREWARD reward)
	{
		switch (reward)
		{
			case VIDEOREWARD.BUY_ITEM:
				if (currItem != null)
				{
					UISupport.Instance.OnPayFinish(currItem);
				}
				break;
			case VIDEOREWARD.UNLOCK_BALL:
				ShopManager.Instance.OnBallUnlockAdsDone();
				break;
			case VIDEOREWARD.UNLOCK_ROAD:
				ShopManager.Instance.OnRoadUnlockAdsDone();
				break;
			case VIDEOREWARD.UNLOCK_THEME:
				break;
			case VIDEOREWARD.UNLOCK_SONG:
				// An open challenge window that is waiting for this unlock handles it itself;
				// otherwise the level in videoUnlockLevel is unlocked, counted for achievements
				// and played on the home screen.
				if (ChallengeUI.Instance.window.gameObject.activeSelf && ChallengeUI.Instance.isWaitAdsUnlock)
				{
					ChallengeUI.Instance.OnUnlockLevelDone();
				}
				else
				{
					PlayerData.Instance.UnlockLevel(UISupport.Instance.videoUnlockLevel);
					AchievementData.SetInt(AchievementType.UNLOCK_SONG_BY_ADS, AchievementData.GetInt(AchievementType.UNLOCK_SONG_BY_ADS) + 1);
					Song song = SongItemData.Instance.GetSongByPath(UISupport.Instance.videoUnlockLevel);
					if (song != null)
					{
						AnalyticHelper.Item_Buy(song.Name, Currency.SONG.ToString(), 0, Currency.ADS);
						if (HomeController.Instance)
						{
							HomeController.Instance.LoadSong(false);
							HomeController.Instance.PlaySong(song.Path, true);
						}
					}
				}
				break;
			case VIDEOREWARD.CONTINUE:
				if (ContinuePlay.instance)
				{
					ContinuePlay.instance.OnAdsDone();
				}
				break;
			case VIDEOREWARD.GET_DIAMOND:
				break;
			case VIDEOREWARD.X2_DIAMOND:
				DailyReward.Instance.OnRewardAdsDone();
				break;
			case VIDEOREWARD.TRYPLAY:
				GSetting.IsTryPlay = true;
				// Example: TryPlayPerAds 3 stores a count of 2.
				GSetting.TryPlayCount = RemoteCfg.GetInt(RemoteKey.TryPlayPerAds) - 1;
				// Recycles and forgets every spawned object and stops audio before the game scene
				// is reloaded with the selected song.
				for (int i = 0; i < GSetting.AllFileObject.Count; i++)
				{
					GSetting.AllFileObject[i].Recycle();
				}
				GSetting.AllFileObject.Clear();
				SuperpoweredSDK.Instance.SmoothStop(0.5f);
				PlayerData.Instance.SetLastSongId(GSetting.ListSong[GSetting.SelectedId].Path);
				UISupport.Instance.LoadLevel("2.Game");
				break;
			case VIDEOREWARD.TRYPLAY_REPLAY:
				if (EndGame.Instance)
				{
					EndGame.Instance.OnTryPlayReplayAdsDone();
				}
				break;
			case VIDEOREWARD.MISTERY_OPEN:
				if (MisteryBoxReward.Instance)
				{
					MisteryBoxReward.Instance.isRewardMisteryBoxAds = true;
					MisteryBoxReward.Instance.OnMisteryOpenAdsDone();
				}
				break;
			case VIDEOREWARD.MISTERY_X2:
				if (MisteryBoxReward.Instance)
				{
					MisteryBoxReward.Instance.isRewardMisteryBoxAds = true;
					MisteryBoxReward.Instance.OnMisteryX2AdsDone();
				}
				break;
			case VIDEOREWARD.NEW_SONG_UNLOCK:
				if (EndGame.Instance)
				{
					EndGame.Instance.OnNewSongUnlockAdsDone();
				}
				break;
			case VIDEOREWARD.X2_CHALLENGE:
				ChallengeUI.Instance.OnDoubleRewardsAdsDone();
				break;
			case VIDEOREWARD.X2_NOTE_EVENT:
				NoteEventUI.instance.OnAdsDone();
				break;
		}
	}
	public void RewardedVideoAdSkipped()
	{
		UISupport.Instance.ShowNoticeMessage(LocalizationManager.instance.GetString("REWARD_VIDEO_SKIP"));
		adn.cacheAdVideo();
	}
	public void RewardedVideoAdClosedEvent()
	{
		// Closing does not grant the reward; only RewardedVideoAdRewardedEvent does.
		GameTime.ContinueTimer();
		adn.cacheAdVideo();
	}
	public void RewardedVideoAdShowFailedEvent(string error)
	{
		// Unlike skip and close, a failed show resumes the timer but does not start caching
		// another video.
		GameTime.ContinueTimer();
		UISupport.Instance.ShowNoticeMessage("VideoError: " + error);
	}
	public void RewardedVideoAdEndedEvent()
	{

	}
	public void OnApplicationPause(bool pauseStatus)
	{
		// Pause can arrive before Init has assigned a network.
		if (adn != null)
		{
			adn.appPause(pauseStatus);
		}
	}
}
