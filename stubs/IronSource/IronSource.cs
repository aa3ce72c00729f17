// Stands in for the IronSource ad SDK (the ad network behind the game's AdNetwork). There are no ads here:
// once started with an app key, rewarded videos are always available and, when shown, complete (rewarded, then
// closed); interstitials load and close when shown; banners load. Every answer comes as the SDK's event on a later
// frame, from the IronSourceEvents object the stand-in keeps, as the real SDK does.
// The banner position is the SDK's IronSourceBannerPosition value, whose enum the game itself ships.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourceError
{
    readonly int code;
    readonly string description;

    public IronSourceError(int code, string description)
    {
        this.code = code;
        this.description = description;
    }

    public int getCode()
    {
        return code;
    }

    public string getDescription()
    {
        return description;
    }
}

public class IronSourcePlacement
{
    readonly string placementName;

    public IronSourcePlacement(string placementName)
    {
        this.placementName = placementName;
    }

    public string getPlacementName()
    {
        return placementName;
    }
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");

    readonly string description;

    IronSourceBannerSize(string description)
    {
        this.description = description;
    }

    public string Description { get { return description; } }
}

public class IronSource
{
    static readonly IronSource agent = new IronSource();

    public static IronSource Agent { get { return agent; } }

    string appKey;
    bool interstitialReady;

    IronSource() { }

    // A new start of the app: the SDK is not started until the game inits it again.
    internal static void Restart()
    {
        agent.appKey = null;
        agent.interstitialReady = false;
    }

    bool Started(string what)
    {
        if (appKey == null)
            Debug.Log("[IronSource stand-in] " + what + " before init");
        return appKey != null;
    }

    public void init(string appKey)
    {
        this.appKey = appKey ?? string.Empty;
        Debug.Log("[IronSource stand-in] init with app key '" + this.appKey + "'");
    }

    /// <summary>
    /// Only logs here; the real SDK hands the pause state on to its native side.
    /// </summary>
    public void onApplicationPause(bool isPaused)
    {
        Debug.Log("[IronSource stand-in] application " + (isPaused ? "paused" : "resumed"));
    }

    public bool isRewardedVideoAvailable()
    {
        return appKey != null;
    }

    public void showRewardedVideo()
    {
        if (!Started("showRewardedVideo"))
        {
            IronSourceEvents.RewardedVideoShowFailed(new IronSourceError(509, "Show Fail - No ads to show"));
            return;
        }
        Debug.Log("[IronSource stand-in] rewarded video shown");
        // Only the rewarded event and then the closed event follow. The real SDK also raises
        // opened and other show events, which this stub does not declare.
        IronSourceEvents.RewardedVideoCompleted("DefaultRewardedVideo");
    }

    public void loadInterstitial()
    {
        if (!Started("loadInterstitial"))
        {
            IronSourceEvents.InterstitialLoadFailed(new IronSourceError(510, "Load Fail - not initialized"));
            return;
        }
        IronSourceEvents.InterstitialLoaded(() => interstitialReady = true);
    }

    public bool isInterstitialReady()
    {
        return interstitialReady;
    }

    public void showInterstitial()
    {
        if (!interstitialReady)
        {
            IronSourceEvents.InterstitialShowFailed(new IronSourceError(509, "Show Fail - No ads to show"));
            return;
        }
        interstitialReady = false;
        Debug.Log("[IronSource stand-in] interstitial shown");
        // Only the closed event follows. The real SDK also raises opened and show-succeeded events
        // first, which this stub does not declare.
        IronSourceEvents.InterstitialClosed();
    }

    public void loadBanner(IronSourceBannerSize size, int position)
    {
        if (!Started("loadBanner"))
        {
            IronSourceEvents.BannerLoadFailed(new IronSourceError(606, "Load Fail - not initialized"));
            return;
        }
        Debug.Log("[IronSource stand-in] banner " + size.Description + " loading at position " + position);
        IronSourceEvents.BannerLoaded();
    }

    /// <summary>
    /// displayBanner and hideBanner only log. They check neither init nor a loaded banner, while
    /// the real SDK shows or hides its banner view.
    /// </summary>
    public void displayBanner()
    {
        Debug.Log("[IronSource stand-in] banner shown");
    }

    public void hideBanner()
    {
        Debug.Log("[IronSource stand-in] banner hidden");
    }
}

// The SDK's event object: it delivers what the SDK answers, on a frame after the call.
public class IronSourceEvents : MonoBehaviour
{
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onBannerAdLoadedEvent;
    public static event Action<IronSourceError> onBannerAdLoadFailedEvent;

    static IronSourceEvents events;
    readonly List<KeyValuePair<int, Action>> queued = new List<KeyValuePair<int, Action>>();

    internal static void RewardedVideoCompleted(string placement)
    {
        Later(() =>
        {
            onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(placement));
            onRewardedVideoAdClosedEvent?.Invoke();
        });
    }

    internal static void RewardedVideoShowFailed(IronSourceError error)
    {
        Later(() => onRewardedVideoAdShowFailedEvent?.Invoke(error));
    }

    internal static void InterstitialLoaded(Action markReady)
    {
        Later(() =>
        {
            markReady();
            onInterstitialAdReadyEvent?.Invoke();
        });
    }

    internal static void InterstitialLoadFailed(IronSourceError error)
    {
        Later(() => onInterstitialAdLoadFailedEvent?.Invoke(error));
    }

    internal static void InterstitialShowFailed(IronSourceError error)
    {
        Later(() => onInterstitialAdShowFailedEvent?.Invoke(error));
    }

    internal static void InterstitialClosed()
    {
        Later(() => onInterstitialAdClosedEvent?.Invoke());
    }

    internal static void BannerLoaded()
    {
        Later(() => onBannerAdLoadedEvent?.Invoke());
    }

    internal static void BannerLoadFailed(IronSourceError error)
    {
        Later(() => onBannerAdLoadFailedEvent?.Invoke(error));
    }

    static void Later(Action answer)
    {
        if (events == null)
        {
            GameObject holder = new GameObject("IronSourceEvents");
            DontDestroyOnLoad(holder);
            events = holder.AddComponent<IronSourceEvents>();
        }
        events.queued.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
    }

    void Update()
    {
        List<Action> due = new List<Action>();
        queued.RemoveAll(entry =>
        {
            if (entry.Key >= Time.frameCount)
                return false;
            due.Add(entry.Value);
            return true;
        });
        foreach (Action answer in due)
            answer();
    }
}
