/*
 * Animates an XP bar toward a vehicle's next paint or upgrade unlock. StartProgress must run
 * first, because it binds the data and builds the list that UpdateProgress reads. It merges paints
 * and upgrades into one list sorted by unlock cost and sets the bar segment between the previous
 * threshold and the first threshold above the vehicle's XP. UpdateProgress, driven by
 * ProgressScroller, announces an unlock when the bar fills, carries the overflow into the next
 * segment and picks the next target.
 */
using UnityEngine;
using System.Collections.Generic;

public class UpgradeUnlockData
{
	public PaintProperties 	paint;
	public UpgradeProperties upgrade;
	public int unlockvalue;
	
	public UpgradeUnlockData(PaintProperties p, UpgradeProperties up, int unlock)
	{
		paint = p;
		upgrade = up;
		unlockvalue = unlock;
	}
}
public class UpgradeProgress : ProgressScroller
{
	public UISprite 	VehicleIcon;
	public FadeAndMove	Unlock;

	GameDataProperties 	_data;
	LocalPlayer 		_local;
	VehicleProperties 	_vp;
	MenuSheetManager 	_manager;

	UpgradeUnlockData	_upgrade;
	int					_unlockXP;
	
	List<UpgradeUnlockData> _lst = new List<UpgradeUnlockData>();
	
	bool _unlock = false;
	
	public bool Unlocked
	{ get { return _unlock; } }
	
	public void StartProgress(GameDataProperties data, LocalPlayer local, MenuSheetManager manager, VehicleProperties vp)
	{
		_vp = vp;
		_data = data;
		_local = local;
		_manager = manager;

		VehicleIcon.spriteName = _vp.SpriteName;
		
		ProgressBegin = 1;
		ProgressEnd = 1;
		_unlockXP = _vp.XP;
		
		foreach (PaintProperties p in _vp.Paints) {
			_lst.Add(new UpgradeUnlockData(p, null, p.UnlockCost));
		}
		
		foreach (UpgradeProperties up in _vp.Upgrades) {
			_lst.Add(new UpgradeUnlockData(null, up, up.UnlockCost));
		}
		
		// sort from Lowest unlock to highest
		_lst.Sort(delegate(UpgradeUnlockData x, UpgradeUnlockData y) {
			// Ascending by unlock cost.
			return x.unlockvalue - y.unlockvalue;
		});
	
		for(int i=0; i<_lst.Count; ++i)
		{
			UpgradeUnlockData ud = _lst[ i ];
			
			if (ud.unlockvalue > _unlockXP)
			{
				// Example: with thresholds 100 and 250 and XP 180, i = 1, so ProgressBegin is 80
				// and ProgressEnd is 150. If no threshold exceeds the XP, _upgrade stays null and
				// the bar stays at 1/1.
				ProgressBegin = _unlockXP - (i > 0 ? _lst[i-1].unlockvalue : 0);
				ProgressEnd = ud.unlockvalue - (i > 0 ? _lst[i-1].unlockvalue : 0);

				_upgrade = ud;
				break;
			}
		}
		
		base.UpdateProgress();
	}

	protected override void UpdateProgress ()
	{
		// upgrade unlock
		if (_upgrade != null && ProgressBegin + _current >= ProgressEnd)
		{
			_unlockXP += _current;

			_unlock = true;
			_manager.Notification.Add((_upgrade.paint != null ? "New Paint" : "New Upgrade") + " Unlocked!", true);
				
			Unlock.Play(_upgrade.paint != null ? 
				_upgrade.paint.SpriteName : _upgrade.upgrade.SpriteName);

			// Overflow past the threshold starts the next segment: begin 80 + current 100 − end
			// 150 gives 30.
			ProgressBegin = (ProgressBegin + _current) - ProgressEnd;
			
			XPBegin = _current;
			// The gained amount goes to XPBegin, and _current restarts from the carried overflow.
			_current = ProgressBegin;
			
			UpgradeUnlockData ldata = _upgrade;
			
			_upgrade = null;
			ProgressEnd = 1;
			
			foreach (UpgradeUnlockData ud in _lst) {
				if (ud.unlockvalue > _unlockXP){
					_upgrade = ud;
					// _unlockXP already includes the gain, so reached items are skipped, and the
					// new segment is measured from the threshold just unlocked.
					ProgressEnd = ud.unlockvalue - ldata.unlockvalue;
					break;
				}
			}
		}
		
		base.UpdateProgress();
	}
}
