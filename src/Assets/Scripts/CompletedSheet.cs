/*
 * Shows the end-of-mission results screen. Initialize takes the last stats entry of the active
 * profile as the XP to award. On activation a successful mission records achievement progress,
 * advances the vehicle's mission and may open the same level for other vehicles; after fade-in the
 * XP, upgrade and stat counters animate. Rewarded videos add bonus XP, credited when the running
 * XP animation completes, or at once if it already has. Leaving the sheet credits any XP still
 * pending, saves locally and, with a save key, posts the save to the server, while Next and Prev
 * go through ShowAd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class CompletedSheet : MenuSheet {

	private Stats		_stats;
	/// <summary>
	/// XP waiting to be added to the player and vehicle; it is zeroed once credited so that later
	/// code cannot add it twice.
	/// </summary>
	private int			_rewardedXP;
	private VehicleProperties _activeVehicle;
	/// <summary>
	/// Set when the XP animation has finished with no bonus queued, so RewardPlayer knows it must
	/// start a new animation itself.
	/// </summary>
	private bool 		_rewardFinished;
	/// <summary>
	/// Bonus XP from videos, queued until the running XP animation completes.
	/// </summary>
	private int			_bonusXP;
	/// <summary>
	/// Whether DeactivateSheet credits pending XP and saves; true when the mission gave XP or a
	/// bonus was earned.
	/// </summary>
	private bool		_save;
	/// <summary>
	/// Once a bonus video has been watched, ShowAd shows no interstitial ad or teaser.
	/// </summary>
	private bool		_bonusrewarded;
	/// <summary>
	/// Bonus offered for the next rewarded video, shown as "+N" on the bonus button.
	/// </summary>
	private int			_nextBonus;

	public VehicleProgress 		XP;
	public UpgradeProgress 		UpgradeXP;
	public ProgressScroller 	Passengers;
	public ProgressScroller 	Distance;
	public ProgressScroller 	Accidents;
	public TeaserSheet 			Teaser;
	public RateSheet 			Rate;
	public MissionsSheet 		Missions;
	public CarSelectionSheet	Cars;
	public GameObject			BonusButton;
	public UILabel				BonusLabel;

	public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd) {
		base.Initialize(mgr, api, local, gd);
		var stats = _local.ActiveProfile.Stats;
		if (stats.Count > 0) {
			// The last entry is the result of the mission just played.
			_stats = new Stats(stats[stats.Count - 1] as IDictionary);
			_rewardedXP = _stats.XP;
			_save = _stats.XP > 0;
		}
		_activeVehicle = _data.GetVehicle(_local.VehicleID);
	}

	public override void ActivateSheet() {
		base.ActivateSheet();
		NextSheet = Missions;
		if (_local.ActiveMission.Success) {
			// The first bonus grows by 5 for each full 10 XP above 30, from a floor of 30 up to a
			// cap of 200. For example, 105 XP gives (75 / 10) * 5 + 30 = 65, XP of 30 or less
			// gives 30, and 370 XP or more gives 200.
			_nextBonus = Mathf.Min(Mathf.Max(0, _stats.XP - 30) / 10 * 5 + 30, 200);
			AchievementManager.Instance.AddProgress("xp", _stats.XP);
			if (_stats.TaxiPassengers > 0) {
				AchievementManager.Instance.AddProgress("taxi_passengers", _stats.TaxiPassengers);
			}
			if (_stats.BusPassengers > 0) {
				AchievementManager.Instance.AddProgress("bus_passengers", _stats.BusPassengers);
			}
			if (_stats.Distance > 0) {
				AchievementManager.Instance.AddProgress("distance", _stats.Distance);
			}
			if (_stats.PlayTime > 0) {
				AchievementManager.Instance.AddProgress("play_time", _stats.PlayTime);
			}
			if (_local.ActiveMission.Mode == GameMode.eRace) {
				AchievementManager.Instance.AddProgress("race_missions", 1);
			}
			if (_local.ActiveMission.Mode == GameMode.ePPK) {
				AchievementManager.Instance.AddProgress("bus_missions", 1);
			}
			if (_local.ActiveMission.Mode == GameMode.eTaxi) {
				AchievementManager.Instance.AddProgress("taxi_missions", 1);
			}
			if (_data.GetVehicle(_local.VehicleID).GetActiveLevel().LevelID == 4) {
				AchievementManager.Instance.AddProgress("snowy_mountains", 1);
			}
			// Set, not added: this records only this mission's combined bus and taxi passengers.
			AchievementManager.Instance.SetProgress("mission_passengers", _stats.BusPassengers + _stats.TaxiPassengers);
			if (_local.VehicleID == 13 || _local.VehicleID == 16 || _local.VehicleID == 30 || _local.VehicleID == 25 || _local.VehicleID == 45) {
				AchievementManager.Instance.AddProgress("articulated_xp", _stats.XP);
			}
			if (_local.VehicleID == 42) {
				AchievementManager.Instance.AddProgress("biarticulated_xp", _stats.XP);
			}
			if (_local.VehicleID == 1) {
				AchievementManager.Instance.AddProgress("oldtaxi_xp", _stats.XP);
			}
			if (_local.VehicleID == 9) {
				AchievementManager.Instance.AddProgress("gazoon_xp", _stats.XP);
			}
			if (_local.VehicleID == 18) {
				AchievementManager.Instance.AddProgress("electric_xp", _stats.XP);
			}

			// Advance mission
			_activeVehicle.AdvanceMission();
			LevelProperties l = _activeVehicle.GetActiveLevel();
			// Both counters at 0 after advancing mark the case handled here. Each other vehicle's
			// level with the same LevelID and the same mode for its first mission is then
			// unlocked, if it is still locked at MaxMission -1.
			if (l.MaxMission == 0 && l.ActiveMission == 0) {
			    // Find locked level and unlock it
			    foreach (var vp in _data.Vehicles) {
				    if (vp == _activeVehicle) {
					    continue;
				    }
				    foreach (var l2 in vp.Levels) {
					    if (l2.LevelID == l.LevelID) {
						    if (l.LevelData.Missions[0].Mode == l2.LevelData.Missions[0].Mode) {
							    if (l2.MaxMission == -1) {
								    l2.MaxMission = 0;
								    l2.ActiveMission = 0;
							    }
						    }
						    // Only the first level with a matching LevelID is checked per vehicle,
						    // whether or not the modes matched.
						    break;
					    }
				    }		
			    }
			}
		}
		XP.Reset();
		UpgradeXP.Reset();
		Passengers.Reset();
		Distance.Reset();
		Accidents.Reset();
		// Only the XP bars get their targets here; the other counters get theirs in
		// OnFadeInCompleted.
		XP.XPEnd = _stats.XP;
		XP.StartProgress(_data, _local, _manager);
		UpgradeXP.XPEnd = _stats.XP;
		UpgradeXP.StartProgress(_data, _local, _manager, _activeVehicle);
		UpdateAdsAvailability();

		// With AdConf bit 2 the Unity Ads default zone is the preferred interstitial, so the main
		// ad is loaded only when that zone isn't ready.
		if ((_local.AdConf & 2) != 0) {
			if (!UnityEngine.Advertisements.Advertisement.IsReady("defaultZone") && !_local.MainAdReady && _local.IsAds()) {
				_local.LoadMainAd();
			}
		}
		else if (!_local.MainAdReady && _local.IsAds()) {
			_local.LoadMainAd();
		}
	}

	public override void DeactivateSheet() {
		base.DeactivateSheet();
		if (_stats != null && _save) {
			// Covers XP the animation has not credited yet, such as when the player leaves
			// mid-animation.
			_local.XP += _rewardedXP + _bonusXP;
			_activeVehicle.XP += _rewardedXP + _bonusXP;
			// Zeroed so that deactivating again cannot add the same XP twice.
			_rewardedXP = 0;
			_bonusXP = 0;
			_local.Save(_data);
			if (!string.IsNullOrEmpty(_local.ActiveProfile.SaveKey)) {
				string save = _local.GetSaveForServer(_data);
				var pars = new Dictionary<string, object>();
				pars.Add("device", SystemInfo.deviceUniqueIdentifier);
				pars.Add("id", _local.ActiveProfile.ID);
				pars.Add("save", save);
				// The serial is derived from the save text, the profile's save key and the API
				// offset; a rejected serial comes back as "errSaveSerial".
				pars.Add("ss", LocalPlayer.GetSaveSerial(save, _local.ActiveProfile.SaveKey, _api.Offset));
				_api.PostRequest("/ptsauth/putsave/", pars, (r => {
					if (r.IsResponseSuccess()) {
						_manager.Notification.Add("Game saved to server!", true);
					}
					else if (r.Error == "errSaveSerial") {
						_manager.Notification.Add("Unable to save, another player playing?", true);
					}
				}), null);
			}
		}
	}

	public override void OnFadeInCompleted() {
		base.OnFadeInCompleted();
		
		Passengers.XPEnd = _stats.BusPassengers + _stats.TaxiPassengers;
		Accidents.XPEnd = _stats.CrashCount;
		Distance.XPEnd = _stats.Distance;
		// Only the XP bar has a completion callback, and that callback drives the crediting of XP.
		XP.PlayProgress(OnPlayRewardCompleted);
		UpgradeXP.PlayProgress(null);
		Passengers.PlayProgress(null);
		Accidents.PlayProgress(null);
		Distance.PlayProgress(null);
	}

	public override void OnNextButton() {
		// A vehicle or upgrade unlocked by this reward sends the player to car selection.
		if (XP.Unlocked || UpgradeXP.Unlocked) {
			ShowAd(Cars);
		}
		else {
			ShowAd(Missions);
		}
	}

	public override void OnPrevButton() {
		ShowAd(PrevSheet);
	}

	/// <summary>
	/// Order of precedence: a rating prompt if the game is not rated and XP is over 500; then,
	/// unless a bonus was earned, a Unity Ads interstitial, the main ad, or a teaser; otherwise
	/// straight to nextSheet. The teaser shows with a 1-in-3 chance, because Random.Range(0, 3)
	/// returns 0 to 2, and only while XP is below the last TexMaxXP entry.
	/// </summary>
	private void ShowAd(MenuSheet nextSheet) {
		if (!_local.Rated && _local.XP > 500) {
			Rate.NextSheet = nextSheet;
			// Both links point to the target so that either button on the rating sheet continues
			// there.
			Rate.PrevSheet = nextSheet;
			_manager.ActivateSheet(Rate);
		}
		else if (!_bonusrewarded) {
			if ((_local.AdConf & 2) != 0
				&& _local.IsAds()
				&& UnityEngine.Advertisements.Advertisement.IsReady("defaultZone")) {
				UnityEngine.Advertisements.Advertisement.Show("defaultZone");
				// nextSheet may be null, for example when PrevSheet is unset.
				if (nextSheet) {
					_manager.ActivateSheet(nextSheet);
				}
			}
			else if (_local.MainAdReady && _local.IsAds()) {
				_local.ShowMainAd(true);
				if (nextSheet) {
					_manager.ActivateSheet(nextSheet);
				}
			}
			else if (Teaser.TexMaxXP != null && Teaser.TexMaxXP.Length > 0) {
				var maxteaserxp = Teaser.TexMaxXP[Teaser.TexMaxXP.Length - 1];
				// Limit max XP for which the teaser is shown
				if (_local.XP < maxteaserxp && Random.Range(0, 3) == 1) {
					Teaser.NextSheet = nextSheet;
					_manager.ActivateSheet(Teaser);
				}
				else if (nextSheet) {
					_manager.ActivateSheet(nextSheet);
				}
			}
			else if (nextSheet) {
				_manager.ActivateSheet(nextSheet);
			}
		}
		else if (nextSheet) {
			_manager.ActivateSheet(nextSheet);
		}
	}

	public void OnBonusButton() {
		// The ad-offers video (bit 4) is preferred over the Unity rewarded zone (bit 1); if
		// neither is ready, the button does nothing.
		if ((_local.AdConf & 4) != 0 && _local.AdOffers.IsVideoReady()) {
			_local.AdOffers.ShowVideo(OnAdSuccess, OnAdFailed);
		}
		else if ((_local.AdConf & 1) != 0 && UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideoZone")) {
			var options = new UnityEngine.Advertisements.ShowOptions();
			options.resultCallback = OnBonusResult;
			UnityEngine.Advertisements.Advertisement.Show("rewardedVideoZone", options);
		}
	}

	private void OnAdSuccess(object arg) {
		UpdateAdsAvailability();
		RewardPlayer();
	}

	private void OnAdFailed() {
		UpdateAdsAvailability();
	}

	private void UpdateAdsAvailability() {
		BonusLabel.text = "+" + _nextBonus;
		if ((_local.AdConf & 4) != 0 && _local.AdOffers.IsVideoReady()) {
			BonusButton.SetActive(true);
		}
		else if ((_local.AdConf & 1) != 0 && UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideoZone")) {
			BonusButton.SetActive(true);
		}
		else {
			BonusButton.SetActive(false);
		}
	}

	private void OnBonusResult(UnityEngine.Advertisements.ShowResult res) {
		UpdateAdsAvailability();
		// Skipped or failed videos only refresh the button; only Finished earns the bonus.
		if (res == UnityEngine.Advertisements.ShowResult.Finished) {
			RewardPlayer();
		}
	}

	private void RewardPlayer() {
		_bonusXP += _nextBonus;
		_save = true;
		_bonusrewarded = true;
		// Bonuses after the first are a flat 30; for example, a 105 XP mission gives 65, then 30,
		// 30 and so on.
		_nextBonus = 30;
		BonusLabel.text = "+" + _nextBonus;
		// The first animation has already ended, so the bonus alone is animated and credited now.
		if (_rewardFinished) {
			// Second video, reward right away
			_rewardFinished = false;
			_rewardedXP = _bonusXP;
			_bonusXP = 0;
			XP.Reset();
			XP.StartProgress(_data, _local, _manager);
			XP.XPEnd = _rewardedXP;
			XP.PlayProgress(OnPlayRewardCompleted);
			UpgradeXP.Reset();
			UpgradeXP.XPEnd = _rewardedXP;
			UpgradeXP.StartProgress(_data, _local, _manager, _activeVehicle);
			UpgradeXP.PlayProgress(null);
		}
	}

	/// <summary>
	/// Credits the XP just animated. If bonus XP queued up meanwhile, another animation is chained
	/// that comes back here, and _rewardFinished is set only when nothing remains.
	/// </summary>
	private void OnPlayRewardCompleted() {
		_rewardFinished = true;
		_local.XP += _rewardedXP;
		_activeVehicle.XP += _rewardedXP;
		_rewardedXP = 0;
		if (_bonusXP > 0) {
			_rewardedXP = _bonusXP;
			_bonusXP = 0;
			_rewardFinished = false;
			XP.Reset();
			XP.XPEnd = _rewardedXP;
			XP.StartProgress(_data, _local, _manager);
			XP.PlayProgress(OnPlayRewardCompleted);
			UpgradeXP.Reset();
			UpgradeXP.XPEnd = _rewardedXP;
			UpgradeXP.StartProgress(_data, _local, _manager, _activeVehicle);
			UpgradeXP.PlayProgress(null);
		}
	}
}
