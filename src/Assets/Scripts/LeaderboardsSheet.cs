/*
 * Menu sheet that also passes the API manager to its leaderboard manager during initialization.
 */
using UnityEngine;

public class LeaderboardsSheet : MenuSheet {
	public LeaderboardManager LeaderboardMgr;

	public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd) {
		base.Initialize(mgr, api, local, gd);
		LeaderboardMgr.Initialize(api);
	}
}
