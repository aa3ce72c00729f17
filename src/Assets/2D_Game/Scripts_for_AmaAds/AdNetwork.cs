/*
 * Wraps the IronSource SDK for AdsManager. init attaches the SDK event handlers only once, guarded
 * by isListening, and OnDestroy detaches the same set. The banner, rewarded-video and interstitial
 * calls pass straight to IronSource.Agent. The SDK's answers come back through the handlers at the
 * bottom, which forward them to AdsManager.instance when one exists. bannerStatus is the only
 * state kept here: loadBanner sets LOADING, and the banner callbacks move it on to LOADED or
 * FAILED.
 */
using UnityEngine;

// The ad network that AdsManager drives (its mainAdn/secondaryAdn): IronSource, started with the game's key,
// whose answers are handed to AdsManager's handlers.
public class AdNetwork : MonoBehaviour
{
	public enum BANNER_STATUS { NONE, LOADING, LOADED, FAILED }

	/// <summary>
	/// Readers use this to learn the banner's state. It starts at NONE, goes to LOADING on each
	/// loadBanner call, then becomes LOADED or FAILED when the SDK answers.
	/// </summary>
	public BANNER_STATUS bannerStatus = BANNER_STATUS.NONE;
	/// <summary>
	/// True once the handlers are attached. It keeps a repeated init from subscribing each handler
	/// twice, which would make AdsManager receive every event twice.
	/// </summary>
	bool isListening;

	public void init()
	{
		if (!isListening)
		{
			isListening = true;
			IronSourceEvents.onRewardedVideoAdRewardedEvent += OnRewardedVideoAdRewarded;
			IronSourceEvents.onRewardedVideoAdClosedEvent += OnRewardedVideoAdClosed;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnRewardedVideoAdShowFailed;
			IronSourceEvents.onInterstitialAdReadyEvent += OnInterstitialAdReady;
			IronSourceEvents.onInterstitialAdLoadFailedEvent += OnInterstitialAdLoadFailed;
			IronSourceEvents.onInterstitialAdShowFailedEvent += OnInterstitialAdShowFailed;
			IronSourceEvents.onInterstitialAdClosedEvent += OnInterstitialAdClosed;
			IronSourceEvents.onBannerAdLoadedEvent += OnBannerAdLoaded;
			IronSourceEvents.onBannerAdLoadFailedEvent += OnBannerAdLoadFailed;
		}
		// Runs on every init call, not only the first, with the key read from remote config.
		IronSource.Agent.init(RemoteCfg.GetString(RemoteKey.IronSourceKey));
	}

	void OnDestroy()
	{
		if (isListening)
		{
			IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnRewardedVideoAdRewarded;
			IronSourceEvents.onRewardedVideoAdClosedEvent -= OnRewardedVideoAdClosed;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent -= OnRewardedVideoAdShowFailed;
			IronSourceEvents.onInterstitialAdReadyEvent -= OnInterstitialAdReady;
			IronSourceEvents.onInterstitialAdLoadFailedEvent -= OnInterstitialAdLoadFailed;
			IronSourceEvents.onInterstitialAdShowFailedEvent -= OnInterstitialAdShowFailed;
			IronSourceEvents.onInterstitialAdClosedEvent -= OnInterstitialAdClosed;
			IronSourceEvents.onBannerAdLoadedEvent -= OnBannerAdLoaded;
			IronSourceEvents.onBannerAdLoadFailedEvent -= OnBannerAdLoadFailed;
		}
	}

	// ----------- Banner --------
	public void loadBanner()
	{
		bannerStatus = BANNER_STATUS.LOADING;
		IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, (int)IronSourceBannerPosition.BOTTOM);
	}

	public void showBanner()
	{
		IronSource.Agent.displayBanner();
	}

	public void hideBanner()
	{
		IronSource.Agent.hideBanner();
	}

	// ----------- Rewarded video --------
	public bool isAdVideoAvailable()
	{
		return IronSource.Agent.isRewardedVideoAvailable();
	}

	public void showAdVideo()
	{
		IronSource.Agent.showRewardedVideo();
	}

	public void cacheAdVideo()
	{
		// IronSource loads the next rewarded video by itself.
		Debug.Log("AdNetwork: rewarded video available " + IronSource.Agent.isRewardedVideoAvailable());
	}

	// ----------- Interstitial --------
	public void cacheInterstitialVideo()
	{
		// Asks for a load only when none is ready. The SDK then reports the result through
		// OnInterstitialAdReady or OnInterstitialAdLoadFailed.
		if (!IronSource.Agent.isInterstitialReady())
		{
			IronSource.Agent.loadInterstitial();
		}
	}

	public bool isInterstitialVideoAvailable()
	{
		return IronSource.Agent.isInterstitialReady();
	}

	public void showInterstitialVideo()
	{
		IronSource.Agent.showInterstitial();
	}

	public void appPause(bool isPaused)
	{
		IronSource.Agent.onApplicationPause(isPaused);
	}

	// ----------- SDK events, handed to AdsManager --------
	void OnRewardedVideoAdRewarded(IronSourcePlacement placement)
	{
		Debug.Log("AdNetwork: rewarded (" + placement.getPlacementName() + ")");
		// Each forwarding handler checks AdsManager.instance first, so an event that arrives with
		// no manager is dropped. This one still logs the placement.
		if (AdsManager.instance)
		{
			AdsManager.instance.RewardedVideoAdRewardedEvent();
		}
	}

	void OnRewardedVideoAdClosed()
	{
		if (AdsManager.instance)
		{
			AdsManager.instance.RewardedVideoAdClosedEvent();
		}
	}

	void OnRewardedVideoAdShowFailed(IronSourceError error)
	{
		if (AdsManager.instance)
		{
			AdsManager.instance.RewardedVideoAdShowFailedEvent(error.getDescription());
		}
	}

	void OnInterstitialAdReady()
	{
		if (AdsManager.instance)
		{
			AdsManager.instance.InterstitialAdReadyEvent();
		}
	}

	void OnInterstitialAdLoadFailed(IronSourceError error)
	{
		if (AdsManager.instance)
		{
			AdsManager.instance.InterstitialAdLoadFailedEvent(error.getDescription());
		}
	}

	void OnInterstitialAdShowFailed(IronSourceError error)
	{
		// Interstitial show failures are only logged; AdsManager is not told.
		Debug.Log("AdNetwork: interstitial not shown: " + error.getCode() + " " + error.getDescription());
	}

	void OnInterstitialAdClosed()
	{
		if (AdsManager.instance)
		{
			AdsManager.instance.InterstitialAdClosedEvent();
		}
	}

	void OnBannerAdLoaded()
	{
		bannerStatus = BANNER_STATUS.LOADED;
	}

	void OnBannerAdLoadFailed(IronSourceError error)
	{
		Debug.Log("AdNetwork: banner failed: " + error.getCode() + " " + error.getDescription());
		bannerStatus = BANNER_STATUS.FAILED;
	}
}
