// Stand-in for the IronSource plug-in (rewarded video and offerwall ad service): nothing is ever
// available, so showing a video or the offerwall fails at once with its show-failed event. Not the
// plug-in's code.
using System;
using System.Collections.Generic;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string OFFERWALL = "offerwall";
}

public class IronSourcePlacement
{
    public string getPlacementName() { return string.Empty; }
    public string getRewardName() { return string.Empty; }
    public int getRewardAmount() { return 0; }
}

public class IronSourceError
{
    public string getDescription() { return string.Empty; }
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdClosedEvent, onRewardedVideoAdStartedEvent,
        onRewardedVideoAdEndedEvent, onOfferwallClosedEvent, onOfferwallOpenedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent, onOfferwallAvailableEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent, onOfferwallShowFailedEvent, onGetOfferwallCreditsFailedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;

    internal static void VideoShowFailed() { if (onRewardedVideoAdShowFailedEvent != null) onRewardedVideoAdShowFailedEvent(new IronSourceError()); }
    internal static void OfferwallShowFailed() { if (onOfferwallShowFailedEvent != null) onOfferwallShowFailedEvent(new IronSourceError()); }
}

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    public void setUserId(string id) { }
    public void shouldTrackNetworkState(bool track) { }
    public void init(string appKey, params string[] adUnits) { }
    public string getAdvertiserId() { return string.Empty; }
    public void showRewardedVideo(string placement) { IronSourceEvents.VideoShowFailed(); }
    public void onApplicationPause(bool pause) { }
    public void getOfferwallCredits() { }
    public void showOfferwall() { IronSourceEvents.OfferwallShowFailed(); }
}
