using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds vehicle properties found among its children, indexed by vehicle ID, plus per-level routes,
/// and converts both to and from a dictionary for saving and loading. Awake keeps the object across
/// scene loads and builds the index; the Data getter produces the save structure and its setter
/// applies a loaded one.
/// </summary>
public class GameDataProperties : MonoBehaviour
{
	private VehicleProperties[] _vehicles = null;
	private int[] _idmap;
	private Dictionary<int,BetterList<int>> _routes= new Dictionary<int, BetterList<int>>();

	/// <summary>
	/// Builds a lookup array sized to the largest ID plus one, so IDs must be non-negative; e.g.
	/// IDs 2 and 5 give a six-slot array where slot 5 holds the second vehicle's index.
	/// </summary>
	void Initialize ()
	{
		_vehicles = GetComponentsInChildren<VehicleProperties> ();
		int maxid = 0;
		foreach (VehicleProperties vp in _vehicles) {
			maxid = Mathf.Max (maxid, vp.ID);
		}
		_idmap = new int[maxid + 1];
		for (int i=0; i<_vehicles.Length; ++i) {
			_vehicles [i].DataIdx = i;
			_idmap [_vehicles [i].ID] = i;
		}
	}

	public VehicleProperties[] Vehicles {
		get {
			if (_vehicles == null || _vehicles.Length == 0) {
				Initialize ();
			}
			return _vehicles;
		}
	}

	/// <summary>
	/// Indexes _vehicles directly, so it depends on Initialize having already run, and an ID
	/// outside the lookup range throws.
	/// </summary>
	public VehicleProperties GetVehicle (int id)
	{
		return _vehicles [_idmap [id]];
	}

	/// <summary>
	/// The saved form is a dictionary with "Vehicles", a list of each vehicle's Data, and "Routes",
	/// mapping a level ID string to its list of ints.
	/// </summary>
	public object Data {
		get {
			Dictionary<string,object> data = new Dictionary<string, object> ();
			List<object> vehicles = new List<object> ();
			foreach (VehicleProperties vp in Vehicles) {
				vehicles.Add (vp.Data);
			}
			data.Add ("Vehicles", vehicles);

			Dictionary<string,IList> routes = new Dictionary<string, IList> ();
			foreach (int k in _routes.Keys) {
				BetterList<int> route = _routes [k];
				// Empty routes are left out of the saved data.
				if (route.Count > 0) {
					routes.Add (k.ToString (), new List<int> (_routes [k].ToArray ()));
				}
			}
			data.Add ("Routes", routes);

			return data;
		}

		set {
			Dictionary<string,object> data = value as Dictionary<string, object>;
			IList vehicles = data ["Vehicles"] as IList;
			foreach (object o in vehicles) {
				IDictionary propdict = o as IDictionary;
				int id = SSTools.GetDictInt ("id", propdict);
				// Each loaded entry is matched to a vehicle by its "id" value through the ID
				// lookup.
				Vehicles [_idmap [id]].Data = o;
			}
			if (data.ContainsKey ("Routes")) {
				IDictionary routes = data ["Routes"] as IDictionary;
				foreach (string k in routes.Keys) {
					IList route = routes [k] as IList;
					BetterList<int> route_id = GetLevelRoute (System.Convert.ToInt32 (k));
					// The level's existing route is cleared and refilled in place, so callers
					// holding that list see the new contents.
					route_id.Clear ();
					int first = -1;
					// Each element is unboxed as long, so the list must hold boxed longs; reading
					// stops where the first ID repeats, e.g. [3,5,7,3,9] becomes [3,5,7].
					foreach (long id in route) {
						if (first == -1) {
							first = (int)id;
						} else if (first == (int)id) {
							break;
						}
						route_id.Add ((int)id);
					}
				}
			}
		}
	}

	void Awake ()
	{
		DontDestroyOnLoad (gameObject);
		Initialize ();
	}

	/// <summary>
	/// Creates an empty route for a level on first request, so it never returns null.
	/// </summary>
	public BetterList<int> GetLevelRoute (int levelid)
	{
		if (!_routes.ContainsKey (levelid)) {
			_routes.Add (levelid, new BetterList<int> ());
		}
		return _routes [levelid];
	}

	public void SetDefaultLevelUnlocks ()
	{
	}

	public void RemoveStreamingMeshAssets ()
	{
	}

	#region REWARDS SYSTEM

	public void ExpandXP (int change)
	{
	}

	#endregion
}
