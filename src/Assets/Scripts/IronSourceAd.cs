/*
 * Connects the IronSource SDK to the AdOffers base for rewarded video and offerwall. The
 * constructor subscribes handlers to SDK events, and Initialize must run before Tick does any
 * work. SDK callbacks update the two availability flags and report them to the availability
 * callback as a two-element array of video first, then wall. A reward that arrives while a video
 * is open is held in _reward and paid when the video closes. Offerwall credits are polled from
 * Tick with a doubling delay, and that delay is reset when the wall closes.
 */
using System.Collections.Generic;
using UnityEngine;

public class IronSourceAd : AdOffers {

	/// <summary>
	/// Set only by the SDK availability callbacks; IsVideoReady and IsWallReady just return these
	/// two flags.
	/// </summary>
	private bool		_videoAvailable;
	private bool		_wallAvailable;
	private float		_pollTime;
	private float		_pollDelay = 2f;
	/// <summary>
	/// Reward amount that is waiting to be paid; zero means nothing is pending.
	/// </summary>
	private int			_reward;
	/// <summary>
	/// True between the open and close events, so the reward handler can tell whether to pay now or
	/// defer payment.
	/// </summary>
	private bool		_videoOpen;

	public IronSourceAd()
	{
		IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
		IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
		IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
		IronSourceEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
		IronSourceEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
		IronSourceEvents.onOfferwallShowFailedEvent += OfferwallShowFailedEvent;
		IronSourceEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
		IronSourceEvents.onGetOfferwallCreditsFailedEvent += GetOfferwallCreditsFailedEvent;
		IronSourceEvents.onOfferwallAvailableEvent += OfferwallAvailableEvent;
	}

	public override void Initialize(string userid, SSTools.CallbackArg onAvailabilityChanged = null) {
		base.Initialize(userid, onAvailabilityChanged);
		// Guards against initializing the SDK twice when Initialize is called again.
		if (!_init) {
			IronSource.Agent.setUserId(userid);
			IronSource.Agent.shouldTrackNetworkState(true);
			IronSource.Agent.init("YOUR_IRONSOURCE_APP_KEY", IronSourceAdUnits.REWARDED_VIDEO, IronSourceAdUnits.OFFERWALL);
			_init = true;
		}
	}

	public override string GetDefaultUserId() {
		return IronSource.Agent.getAdvertiserId();
	}

	public override void UnInitialize() {
		base.UnInitialize();
	}

	public override bool IsVideoReady() {
		return _videoAvailable;
	}

	public override void ShowVideo(SSTools.CallbackArg success, SSTools.Callback fail) {
		base.ShowVideo(success, fail);
		IronSource.Agent.showRewardedVideo("DefaultRewardedVideo");
	}

	public override void OnPause(bool pause) {
		base.OnPause(pause);
		IronSource.Agent.onApplicationPause(pause);
	}

	public override void Tick() {
		if (!_init) {
			return;
		}
		base.Tick();
		// Backoff example: a poll at Time.time 10 sets the next poll to 12 and the delay to 4, so
		// the next polls come near 16, then 24, and so on.
		if (Time.time > _pollTime) {
			_pollTime = Time.time + _pollDelay;
			_pollDelay *= 2f;
			IronSource.Agent.getOfferwallCredits();
		}
	}

	public override void ShowWall(SSTools.CallbackArg onCompleted) {
		base.ShowWall(onCompleted);
		IronSource.Agent.showOfferwall();
	}

	public override string GetProviderId() {
		return "IS";
	}

	public override bool IsWallReady() {
		return _wallAvailable;
	}

	void RewardedVideoAdOpenedEvent()
	{
		Debug.Log( "IronSource: RewardedVideoAdOpenedEvent");
		AudioListener.pause = true;
		_videoOpen = true;
	}
	
	void RewardedVideoAdClosedEvent()
	{
		Debug.Log( "IronSource: RewardedVideoAdClosedEvent");
		AudioListener.pause = false;
		_videoOpen = false;
		// Pays a deferred reward once and then clears it, so a later close event does not pay it
		// again.
		if (_reward > 0) {
			if (_onVideoSuccess != null) {
				_onVideoSuccess(_reward);
			}
			_reward = 0;
		}
	}

	void RewardedVideoAvailabilityChangedEvent( bool available)
	{
		Debug.Log("IronSource: RewardedVideoAvailabilityChangedEvent - " + available);
		_videoAvailable = available;

		if (_onAvailabilityChanged != null) {
			// Array order is video availability first, then wall availability, matching the
			// handler at 153.
			_onAvailabilityChanged(new object[] { _videoAvailable, _wallAvailable });
		}
	}

	void RewardedVideoAdStartedEvent()
	{
		Debug.Log( "IronSource: RewardedVideoAdStartedEvent");
	}
	
	void RewardedVideoAdEndedEvent()
	{
		Debug.Log( "IronSource: RewardedVideoAdEndedEvent");
	}
	
	/// <summary>
	/// If the video has already closed, the reward is paid at once; otherwise it is stored and paid
	/// by the close handler.
	/// </summary>
	void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
	{
		Debug.Log( "IronSource: RewardedVideoAdRewardedEvent - " + placement.getPlacementName() + ", " + placement.getRewardName() + ", " + placement.getRewardAmount());
		if (!_videoOpen) {
			if (_onVideoSuccess != null) {
				_onVideoSuccess(placement.getRewardAmount());
			}
		}
		else {
			_reward = placement.getRewardAmount();
		}	
	}
	
	void RewardedVideoAdShowFailedEvent (IronSourceError error)
	{
		Debug.Log("IronSource: RewardedVideoAdShowFailedEvent - " + error.getDescription());
		if (_onVideoFailed != null) {
			_onVideoFailed();
		}
	}

	void OfferwallAvailableEvent( bool canShowOfferwall)
	{
		_wallAvailable = canShowOfferwall;
		if (_onAvailabilityChanged != null) {
			_onAvailabilityChanged(new object[] { _videoAvailable, _wallAvailable });
		}
	}

	void OfferwallOpenedEvent()
	{
		// Audio is paused while the wall is shown and resumed on its close or show failure.
		AudioListener.pause = true;
	}
	
	void OfferwallShowFailedEvent(IronSourceError error)
	{
		AudioListener.pause = false;
		if (_onWallCompleted != null) {
			// A failed show still completes the wall callback with null, so waiting callers are
			// released.
			_onWallCompleted(null);
		}
	}
	
	void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
	{
		Debug.Log("IronSource: OfferwallAdCreditedEvent - currentCredits = " + dict["credits"]  + ", totalCredits = " + dict["totalCredits"] );
		// Only the running total is kept, read through SSTools.GetDictInt from the "totalCredits"
		// key.
		_totalCredits = SSTools.GetDictInt("totalCredits", dict);
	}
	
	void GetOfferwallCreditsFailedEvent(IronSourceError error)
	{
	}	
	
	void OfferwallClosedEvent()
	{
		AudioListener.pause = false;
		// Zeroing the poll time and delay makes the next Tick poll credits at once and restarts
		// the backoff at 2 seconds.
		_pollTime = 0f;
		_pollDelay = 2f;
		if (_onWallCompleted != null) {
			_onWallCompleted(null);
		}
	}
}
