/*
 * Achievement objects listen for game values reported under string keys, decide from each value
 * whether they are complete, and hand unlocks and progress to AchievementManager.Instance. The
 * constructor that takes an id asks the manager at construction whether the achievement is already
 * unlocked, so the manager must exist before any concrete achievement is built.
 * IncrementalAchievement also loads stored progress and turns each reported absolute value into a
 * step count for the manager. Most subclasses only fix an id, a key and, for incremental ones, a
 * total, while a few override Report for several keys or for a fixed threshold. Once _completed is
 * true, every Report returns at once.
 */
using System;

using UnityEngine;

public class Achievement {
	
	/// <summary>
	/// The base Report compares only against the first entry, so the array must hold at least one
	/// key or indexing throws.
	/// </summary>
	protected string[] _keys;
	/// <summary>
	/// Cached completion flag; once it is set, later reports are ignored.
	/// </summary>
	protected bool _completed;
	string _id;
	
	public Achievement(string[] keys)
	{
		_keys = keys;
	}
	
	public Achievement(string id, string[] keys)
	{
		_id = id;
		_keys = keys;
		
		_completed = IsAchievementUnlocked();
	}
	
	public string[] Keys
	{ get { return _keys; } }
	
	public bool Unlocked
	{ get { return _completed; } }
	
	public string ID
	{ get { return _id; } }
	
	public virtual void Reset()
	{
	}
	
	/// <summary>
	/// An initial value takes the same path as a live report.
	/// </summary>
	public virtual void Initialize(string key, object arg)
	{
		Report(key, arg);
	}
	
	/// <summary>
	/// A bool value is taken as the result directly, and an int counts as complete at 1 or more: 0
	/// leaves it open and 3 unlocks. Values of any other type are ignored.
	/// </summary>
	public virtual void Report(string key, object args)
	{
		if (_completed) {
			return;
		}
		
		if (key == _keys[0]) {
			if (args is bool) {
				
				_completed = (bool)args;
				
				if (_completed) {
					UnlockAchievement();
				}
				
			} else if (args is int) {
				
				_completed = Convert.ToInt32(args) >= 1;
				
				if (_completed) {
					UnlockAchievement();
				}
			}
		}
	}
	
	
	/// <summary>
	/// Virtual so that an incremental achievement can turn an unlock into its remaining steps.
	/// </summary>
	public virtual void UnlockAchievement()
	{ AchievementManager.Instance.UnlockAchievement(this); }
	
	protected void IncrementAchievement(int steps, int current, int total)
	{
		// No progress means no call to the manager.
		if (steps == 0) {
			return;
		}
		AchievementManager.Instance.IncrementAchievement(this, steps, current, total); 
	}
	
	protected bool IsAchievementUnlocked()
	{
		return AchievementManager.Instance.IsAchievementUnlocked(this);
	}
}

/// <summary>
/// Tracks a running count _current toward _total from absolute values reported under the first key.
/// </summary>
public class IncrementalAchievement : Achievement {
	
	protected int _total;
	protected int _current;
	
		
	public IncrementalAchievement(string[] keys) : base(keys)
	{
	}
	
	public IncrementalAchievement(string id, string[] keys, int total) : base(id, keys)
	{
		_total = total;
		// If the manager does not report an unlock, stored progress is loaded, and progress that
		// already reaches the total counts as complete.
		if (!_completed) {
			_current = AchievementManager.Instance.GetAchievementProgress(this);
			_completed = (_current >= _total);
		}
	}
	
	public int Total
	{ get { return _total; } }
	
	
	/// <summary>
	/// Reported values are running totals, not increments, so steps is the difference from the last
	/// seen value. For example, with _current 30, total 50 and a report of 45, 15 steps are
	/// forwarded, _current becomes 45 and the achievement stays open. A value below _current is
	/// ignored, so progress never goes back. The manager receives the old _current along with the
	/// steps.
	/// </summary>
	public override void Report(string key, object args)
	{
		if (_completed) {
			return;
		}
		
		if (key == _keys[0]) {
			
			int value = Convert.ToInt32(args);
			int steps = value - _current;
			
			if (steps >= 0) {
				_completed = (value >= _total);
				IncrementAchievement(steps, _current, _total);
				_current = value;
			}
		}
	}
	
	/// <summary>
	/// Unlocking forwards everything that is left: at 30 of 50, 20 steps are sent.
	/// </summary>
	public override void UnlockAchievement()
	{ IncrementAchievement(_total - _current, _current, _total); }
}

/// <summary>
/// Several classes share a key. A bus_passengers report of 1 unlocks this one, while the
/// incremental ones on the same key need 50, 100 or 500.
/// </summary>
public class Achievement_FirstPassenger : Achievement {
	public Achievement_FirstPassenger() :
		base("ACHIEVEMENT_ID_01", new string[] { "bus_passengers" }) { }
}

public class Achievement_CoupleOfPassengers : IncrementalAchievement {
	public Achievement_CoupleOfPassengers() :
		base("ACHIEVEMENT_ID_02", new string[] { "bus_passengers" }, 50) { }
}

public class Achievement_MorePassengers : IncrementalAchievement {
	public Achievement_MorePassengers() :
		base("ACHIEVEMENT_ID_03", new string[] { "bus_passengers" }, 100) { }
}

public class Achievement_LotsOfPassengers : IncrementalAchievement {
	public Achievement_LotsOfPassengers() :
		base("ACHIEVEMENT_ID_04", new string[] { "bus_passengers" }, 500) { }
}

public class Achievement_HopOn : Achievement {
	public Achievement_HopOn() :
		base("ACHIEVEMENT_ID_05", new string[] { "taxi_passengers" }) { }
}

public class Achievement_TaxiDriver : IncrementalAchievement {
	public Achievement_TaxiDriver() :
		base("ACHIEVEMENT_ID_06", new string[] { "taxi_passengers" }, 50) { }
}

public class Achievement_RaceDriver : Achievement {
	public Achievement_RaceDriver() :
		base("ACHIEVEMENT_ID_07", new string[] { "race_missions" }) { }
}

public class Achievement_NewColors : Achievement {
	public Achievement_NewColors() :
		base("ACHIEVEMENT_ID_08", new string[] { "new_color" }) { }
}

public class Achievement_SafetyFirst : Achievement {
	public Achievement_SafetyFirst() :
		base("ACHIEVEMENT_ID_09", new string[] { "upgrade_seatbelt" }) { }
}

public class Achievement_Shakespeare : Achievement {
	public Achievement_Shakespeare() :
		base("ACHIEVEMENT_ID_10", new string[] { "lcd" }) { }
}

public class Achievement_RoutePlanner : Achievement {
	public Achievement_RoutePlanner() :
		base("ACHIEVEMENT_ID_11", new string[] { "route" }) { }
}

/// <summary>
/// Needs a value above zero on each of the three mission keys. The latest counts are kept in bus,
/// taxi and race across calls.
/// </summary>
public class Achievement_ThreeOfAKind : Achievement {
	
	public Achievement_ThreeOfAKind() :
		base("ACHIEVEMENT_ID_12", new string[] { "bus_missions", "taxi_missions", "race_missions" }) { }
	
	/// <summary>
	/// Each report overwrites the stored count for its key, so a later 0 clears that key again. A
	/// report under any other key changes no count but still runs the check.
	/// </summary>
	public override void Report(string key, object args)
	{
		if (_completed) {
			return;
		}
		
		if (key == "bus_missions")
		{
			bus = Convert.ToInt32(args);
		}
		else if (key == "taxi_missions")
		{
			taxi = Convert.ToInt32(args);
		}
		else if (key == "race_missions")
		{
			race = Convert.ToInt32(args);
		}
		
		if (bus > 0 && taxi > 0 && race > 0)
		{
			_completed = true;
			UnlockAchievement();
		}
	}
			
	/// <summary>
	/// All three start at 0, so nothing unlocks until every key has been reported.
	/// </summary>
	int bus;
	int taxi;
	int race;
}

public class Achievement_ItsSnowing : Achievement {
	public Achievement_ItsSnowing() :
		base("ACHIEVEMENT_ID_13", new string[] { "snowy_mountains" }) { }
}

public class Achievement_NightTime : Achievement {
	public Achievement_NightTime() :
		base("ACHIEVEMENT_ID_14", new string[] { "night_missions" }) { }
}

public class Achievement_500XP : IncrementalAchievement {
	public Achievement_500XP() :
		base("ACHIEVEMENT_ID_15", new string[] { "xp" }, 500) { }
}

public class Achievement_1KXP : IncrementalAchievement {
	public Achievement_1KXP() :
		base("ACHIEVEMENT_ID_16", new string[] { "xp" }, 1000) { }
}

public class Achievement_3KXP : IncrementalAchievement {
	public Achievement_3KXP() :
		base("ACHIEVEMENT_ID_17", new string[] { "xp" }, 3000) { }
}

public class Achievement_5KXP : IncrementalAchievement {
	public Achievement_5KXP() :
		base("ACHIEVEMENT_ID_18", new string[] { "xp" }, 5000) { }
}

public class Achievement_10KXP : IncrementalAchievement {
	public Achievement_10KXP() :
		base("ACHIEVEMENT_ID_19", new string[] { "xp" }, 10000) { }
}

public class Achievement_ImProtected : Achievement {
	public Achievement_ImProtected() :
		base("ACHIEVEMENT_ID_20", new string[] { "password" }) { }
}

public class Achievement_TriedThemAll : Achievement {
	public Achievement_TriedThemAll() :
		base("ACHIEVEMENT_ID_21", new string[] { "all_vehicles" }) { }
}

public class Achievement_100 : IncrementalAchievement {
	public Achievement_100() :
		base("ACHIEVEMENT_ID_22", new string[] { "mission_passengers" }, 100) { }
}
public class Achievement_Articulated : IncrementalAchievement {
	public Achievement_Articulated() :
		base("ACHIEVEMENT_ID_23", new string[] { "articulated_xp" }, 1000) { }
}

public class Achievement_BiArticulated : IncrementalAchievement {
	public Achievement_BiArticulated() :
		base("ACHIEVEMENT_ID_24", new string[] { "biarticulated_xp" }, 1000) { }
}

public class Achievement_GoodOldTaxi : IncrementalAchievement {
	public Achievement_GoodOldTaxi() :
		base("ACHIEVEMENT_ID_25", new string[] { "oldtaxi_xp" }, 500) { }
}
public class Achievement_ClimbOn : IncrementalAchievement {
	public Achievement_ClimbOn() :
		base("ACHIEVEMENT_ID_26", new string[] { "gazoon_xp" }, 1000) { }
}

public class Achievement_GoingGreen : IncrementalAchievement {
	public Achievement_GoingGreen() :
		base("ACHIEVEMENT_ID_27", new string[] { "electric_xp" }, 1000) { }
}

/// <summary>
/// Single threshold on "distance": a report of 9999 stays locked and 10000 unlocks.
/// </summary>
public class Achievement_Turtle : Achievement {
	public Achievement_Turtle() :
		base("ACHIEVEMENT_ID_28", new string[] { "distance" }) { }
	
	public override void Report(string key, object args)
	{
		if (_completed) {
			return;
		}
		
		if (key == "distance") {
			_completed = Convert.ToInt32(args) >= 10 * 1000;
			if (_completed) {
				UnlockAchievement();
			}
		}
	}
}
/// <summary>
/// Same pattern as the class above with a threshold of 25000.
/// </summary>
public class Achievement_GettingAround : Achievement {
	public Achievement_GettingAround() :
		base("ACHIEVEMENT_ID_29", new string[] { "distance" }) { }
	
	public override void Report(string key, object args)
	{
		if (_completed) {
			return;
		}
		
		if (key == "distance") {
			_completed = Convert.ToInt32(args) >= 25 * 1000;
			if (_completed) {
				UnlockAchievement();
			}
		}
	}
}
