/*
 * Animates the player's XP bar toward the next vehicle unlock, taking the first vehicle in
 * _data.Vehicles whose cost exceeds the current XP. When the bar fills, it announces the vehicle,
 * carries the overflow into the next segment and retargets.
 */
using UnityEngine;

public class VehicleProgress : ProgressScroller
{
	public FadeAndMove	Unlock;
	
	GameDataProperties 	_data;
	LocalPlayer 		_local;
	VehicleProperties 	_vp;
	MenuSheetManager 	_manager;

	bool _unlock = false;
	
	public bool Unlocked
	{ get { return _unlock; } }
	
	// XP amount as given by the player data
	public void StartProgress(GameDataProperties data, LocalPlayer local, MenuSheetManager manager)
	{
		_data = data;
		_local = local;
		_manager = manager;
		
		_current = 0;
		ProgressBegin = 1;
		ProgressEnd = 1;
		
		int xp = _local.XP;
		
		for(int i=0; i<_data.Vehicles.Length; ++i)
		{
			VehicleProperties vp = _data.Vehicles[ i ];
			
			if (vp.UnlockCost > xp)
			{
				_vp = vp;
				// Example: previous cost 500, next cost 1200 and XP 700 give ProgressBegin 200 and
				// ProgressEnd 700.
				ProgressBegin = xp - (i > 0 ? _data.Vehicles[i-1].UnlockCost : 0);
				ProgressEnd = vp.UnlockCost - (i > 0 ? _data.Vehicles[i-1].UnlockCost : 0);
				break;
			}
		}
		
		base.UpdateProgress();
	}
	
	protected override void UpdateProgress()
	{
		// vehicle unlock
		if (_vp && ProgressBegin + _current >= ProgressEnd)
		{
			_unlock = true;
			_manager.Notification.Add(_vp.Name + " Unlocked!", true);
			
			Unlock.Play(_vp.SpriteName);

			ProgressBegin = (ProgressBegin + _current) - ProgressEnd;

			// The next target is chosen against the stored XP plus the amount gained in this run.
			int xp = _local.XP + _current;
			
			XPBegin = _current;
			_current = ProgressBegin;
			
			VehicleProperties lvp = _vp;
			
			_vp = null;
			ProgressEnd = 1;
			
			foreach (VehicleProperties veh in _data.Vehicles) {
				if (veh.UnlockCost > xp) {
					_vp = veh;
					// The new segment spans from the cost of the vehicle just unlocked.
					ProgressEnd = veh.UnlockCost - lvp.UnlockCost;
					break;
				}
			}
		}
		
		base.UpdateProgress();
	}	
}
