/*
 * Map checkpoint asset that saves its race settings as a five-int list, restores them, asks the IW
 * game manager whether it should be visible and reports trigger entries to it.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class IWCheckpoint : IWAsset
{
	public int Reward = 1;
	public int TimeLimit;
	public int RaceNumber;
	public int Order;
	public bool Finish;
	public GameObject FinishEffect;

	private IWGameManager _iwg;
	private bool _visible = false;

	public override void DeSerializeCustom (object custom)
	{
		if (custom == null)
			return;
		IList customIList = custom as IList;
		// Fields are read in the order SerializeCustom writes them: Reward, TimeLimit, Order,
		// RaceNumber, then Finish as 0 or 1.
		Reward = System.Convert.ToInt32 (customIList [0]);
		TimeLimit = System.Convert.ToInt32 (customIList [1]);
		Order = System.Convert.ToInt32 (customIList [2]);
		RaceNumber = System.Convert.ToInt32 (customIList [3]);
		Finish = System.Convert.ToInt32 (customIList [4]) > 0;
		FinishEffect.SetActive (Finish);
		if (_iwg == null) {
			_iwg = GameManager.Instance () as IWGameManager;
		}
		if (_iwg != null) {
			// The manager's answer is kept and combined with every later Show request.
			_visible = _iwg.OnCheckpointLoaded (this);
		}
	}

	public override object SerializeCustom ()
	{
		int[] ret = new int[] { Reward, TimeLimit, Order, RaceNumber, Finish ? 1 : 0 };
		return new List<int> (ret);
	}

	void OnTriggerEnter (Collider col)
	{
		// The manager reference is set only during DeSerializeCustom, so a checkpoint that was
		// never deserialized ignores entries.
		if (_iwg) {
			_iwg.OnIWRaceCheckpoint (this);
		}
	}

	public override void Show (bool visible)
	{
		// Shows the checkpoint only when both the caller and the manager allow it.
		base.Show (visible && _visible);
	}
}
