/*
 * Builds a grid world of road cells, keyed "x_y", from a JSON map and prefab lists, and plans
 * routes across it. Awake indexes cell prefabs by exit side and lane count, and asset prefabs by
 * id and type. LoadWorld fills the cell data table; GetCell then turns a grid position into a live
 * cell, taken from a per-prefab pool and given its assets and pedestrian targets, and ReleaseCell
 * returns all of these to the pools. The route searches (FindRouteToTarget, FindRouteToCell,
 * FindDestinationRoute, BuildRoute) share the open list _pathPool, the closed set _pathVisited and
 * the current _routeTarget, and each one clears and refills them. UpdatePlayerCell follows the
 * player from cell to cell, rebuilds the path when the player leaves it and fires the route
 * callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IWManager : MonoBehaviour {

	/// <summary>
	/// XORed into every per-cell seed in CalcRandomSeed, so changing it changes the prefab picked
	/// for cells that have no stored data.
	/// </summary>
	public int RandomSeed;
	/// <summary>
	/// Each entry must carry an IWCell; an entry whose PrefabId is already taken is logged and
	/// ignored in InitializeCellCache.
	/// </summary>
	public GameObject[] CellPrefabs;
	/// <summary>
	/// Each entry must carry an IWAsset; Awake indexes them both by asset type and by PrefabId.
	/// </summary>
	public GameObject[] Assets;
	public GameObject[] DirectionPrefabs;
	/// <summary>
	/// Prefab instantiated for every pedestrian target point that cannot be taken from the target
	/// pool.
	/// </summary>
	public GameObject NPCWaypoint;
	/// <summary>
	/// One is picked at random each time GetNPC has to create a new pedestrian.
	/// </summary>
	public GameObject[] NPCPrefabs;
	/// <summary>
	/// Grid key in "x_y" form; InitializeSpawn parses the integers on each side of the first
	/// underscore, e.g. "12_-3" gives x 12 and y -3.
	/// </summary>
	public string SpawnCell;

	public bool LoadMap;
	/// <summary>
	/// Only the text after the last slash or backslash and before the last dot is used, as a
	/// Resources name; the default resolves to "map".
	/// </summary>
	public string SavePath = @"Assets\IW\Maps\map.iw";
	/// <summary>
	/// Number of pedestrians GetNPC may still create; it counts down with each new one, and pooled
	/// ones do not count against it.
	/// </summary>
	public int NPCCap = 5;

	public static float MediumDrawDistanceSq = 10000f;
	public static float NearDrawDistanceSq = 4900f;
	public static float CellSpawnDistanceSq = 6400f;
	public static float CellUnloadDistanceSq = 35344f;


	/// <summary>
	/// Scanned by SetLevelMaterials; the first entry whose LevelName contains the loaded map's file
	/// name wins.
	/// </summary>
	[UnityEngine.SerializeField,UnityEngine.HideInInspector]
	public IWLevelMaterial[] LevelMaterials;

	/// <summary>
	/// Cell prefab by PrefabId, filled in InitializeCellCache; Expand reads lane layouts from these
	/// prefabs rather than from live cells, so paths can run through cells that are not loaded.
	/// </summary>
	Dictionary<int,GameObject> _prefabs = new Dictionary<int,GameObject>();
	public Dictionary<int,GameObject> Prefabs { get { return _prefabs;}}

	/// <summary>
	/// Cell data by "x_y" key, from the map, from sub-levels or created on demand in GetCell; its
	/// cell field points to the live cell or is null.
	/// </summary>
	Dictionary<string,IWCellData> _cells = new Dictionary<string,IWCellData>();
	public Dictionary<string,IWCellData> Cells { get { return _cells;}}
	/// <summary>
	/// Inactive cell instances waiting for reuse, per prefab id; GetCell takes the last one and
	/// ReleaseCell puts cells back.
	/// </summary>
	Dictionary<int,List<IWCell>> _cellCache = new Dictionary<int,List<IWCell>>();
	/// <summary>
	/// Asset prefabs grouped by type, for the seeded pick in GetRandomCellAsset.
	/// </summary>
	Dictionary<IWAssetType,List<GameObject>> _assetPrefabs = new Dictionary<IWAssetType,List<GameObject>>();
	/// <summary>
	/// Inactive asset instances per prefab id; each list is created on first request.
	/// </summary>
	Dictionary<int,BetterList<IWAsset>> _assetCache = new Dictionary<int,BetterList<IWAsset>>();
	Dictionary<int,GameObject> _asset2Prefab = new Dictionary<int,GameObject>();
	public Dictionary<int,GameObject> Asset2Prefab { get { return _asset2Prefab;}}
	/// <summary>
	/// Lane count of a side, then exit side, to the ids of prefabs that have that side open with
	/// that many entry lanes; GetEntryCell picks from it.
	/// </summary>
	Dictionary<int,Dictionary<IWDirection,List<int>>> _line2entry = new Dictionary<int,Dictionary<IWDirection,List<int>>>();

	/// <summary>
	/// Pools of released pedestrian targets and pedestrians; they are popped before anything new is
	/// instantiated.
	/// </summary>
	BetterList<IWNPCTarget> _npcTargetCache = new BetterList<IWNPCTarget>();
	BetterList<IWNPCMovement> _npcCache = new BetterList<IWNPCMovement>();

	/// <summary>
	/// Cells that are currently live; GetCell adds them and ReleaseCell removes them.
	/// </summary>
	BetterList<IWCell> _visibleCells = new BetterList<IWCell>();
	/// <summary>
	/// Normal asset prefab id to its normal/low pair, used by GetCellAsset to swap prefabs
	/// according to AssetQuality.
	/// </summary>
	Dictionary<int,IWQuality> _assetQuality = new Dictionary<int,IWQuality>();
	/// <summary>
	/// Scratch map from target id to target, rebuilt for each cell in SpawnCellNPCs.
	/// </summary>
	Dictionary<int,IWNPCTarget> _npctmap = new Dictionary<int,IWNPCTarget>();

	/// <summary>
	/// Replaced by LoadWorld with one entry per sub-level listed in the map.
	/// </summary>
	[UnityEngine.SerializeField,UnityEngine.HideInInspector]
	public IWSubLevel[] SubLevels;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	static IWManager _instance;
	public static IWManager Instance {get{return _instance;}}

	public IWQualityData[] Quality;
	int _iwQuality;
	public int AssetQuality {get{return _iwQuality;} set{_iwQuality = value;}}

	/// <summary>
	/// Grid position of the cell placed at the world origin; it is passed to live cells through
	/// Initialize and ResetOrigin.
	/// </summary>
	int _worldX;
	int _worldY;

	uint _random;

	/// <summary>
	/// Hidden object placed on the spawn waypoint; while it exists InitializeSpawn does nothing.
	/// </summary>
	Transform _spawnPoint;
	public Transform SpawnPoint { get { return _spawnPoint;}}
	TrafficWaypoint _spawnWaypoint;

	/// <summary>
	/// Ordered destinations of the current route; _routeIdx indexes the one being driven to, and
	/// _routeTarget holds it.
	/// </summary>
	List<IWRouteData> _route;

	int _levelVersion;
	public int LevelVersion { get { return _levelVersion;}}

	string _mapname;
	public string MapName { get { return _mapname;}}

	IWRouteData _routeTarget;
	public IWRouteData RouteTarget { get { return _routeTarget;}}
	int _routeIdx;

	/// <summary>
	/// Route data per "x_y_entry" key, used during BuildRoute so that visit counts persist across
	/// revisits; cleared when BuildRoute ends.
	/// </summary>
	Dictionary<string,IWRouteData> _routeVisited = new Dictionary<string, IWRouteData>();

	SSTools.CallbackArg _onTargetReached;
	SSTools.CallbackArg _onCellChanged;
	SSTools.CallbackArg _onPathUpdated;
	SSTools.CallbackArg _onNextTarget;
	/// <summary>
	/// Open list of the path searches, sorted so that the lowest distance sits at the end.
	/// </summary>
	BetterList<IWPathData> _pathPool = new BetterList<IWPathData>();
	/// <summary>
	/// Closed set: keys "x_y_entry" for path steps, plus the plain "x_y" of the start cell.
	/// </summary>
	Dictionary<string,bool> _pathVisited = new Dictionary<string,bool>();

	/// <summary>
	/// A route goal or walk step: a grid position with key "x_y", the side or sides (flags) it may
	/// be entered from, the side it is left by, and the path of cells leading to it, with pathidx
	/// marking the player's place on that path.
	/// </summary>
	public class IWRouteData
	{
		public string key;
		public int x;
		public int y;
		public int visitcount;
		public IWDirection exit;
		public IWDirection entry;
		public IWDestinationType type;
		public IWCellData celldata;
		public BetterList<IWPathData> path;
		public int pathidx;

		public IWRouteData() {}
		public IWRouteData(int xx,int yy,IWDirection ent)
		{
			entry = ent;
			x = xx;
			y = yy;
			key = xx + "_" + yy;
		}

		/// <summary>
		/// Produces e.g. "Target:2_4_North-&gt;South [2_4 IN (IWNorth) -&gt; OUT (IWWest)", with
		/// the path steps joined by commas.
		/// </summary>
		public override string ToString ()
		{
			return "Target:" + getpathstring() + " [" + key + " IN (" + entry + ") -> OUT (" + exit + ")";
		}

		string getpathstring()
		{
			string s = string.Empty;

			if(path == null) return s;

			foreach(IWPathData pd in path)
			{
				if(s.Length > 0) s += ", ";
				s += pd;
			}

			return s;
		}

		/// <summary>
		/// Key used by _routeVisited and GetRouteData, e.g. "3_4_IWSouth"; both must build it the
		/// same way.
		/// </summary>
		public string RouteKey
		{
			get
			{
				return key + "_" + entry;
			}
		}
	}

	/// <summary>
	/// One search step: a cell, the side it was entered from, the side it is left by once the path
	/// is fixed, the distance used for ordering, and prev linking back toward the start.
	/// </summary>
	public class IWPathData
	{
		public int X;
		public int Y;
		public int distance;
		public string key;
		public IWCellData cd;
		public IWPathData prev;
		public IWDirection entry;
		public IWDirection exit;

		public IWPathData(int x,int y,IWDirection ent,IWCellData c = null)
		{
			X = x;
			Y = y;
			entry = ent;
			key = x + "_" + y;
			cd = c;
		}

		public override string ToString ()
		{
			return key + "_" + formatDirection(entry.ToString()) + "->" + formatDirection(exit.ToString());
		}

		/// <summary>
		/// Two steps count as equal when they share grid coordinates, whatever their entry side or
		/// distance.
		/// </summary>
		public override bool Equals (object obj)
		{
			IWPathData pd = obj as IWPathData;
			if(pd == null) return false;

			if(this == pd) return true;
			if(X == pd.X && Y == pd.Y) return true;

			return false;
		}

		/// <summary>
		/// Drops the first two characters of a direction name, so "IWNorth" becomes "North"; names
		/// of two characters or fewer, such as "0", print as " ? ".
		/// </summary>
		string formatDirection(string s)
		{
			if(s.Length > 2) return s.Substring(2);
			return " ? ";
		}
	}

	/// <summary>
	/// Builds the prefab indexes before any Start runs, so LoadWorld in Start can rely on them. A
	/// repeated asset PrefabId makes Dictionary.Add throw here, whereas repeated cell ids are only
	/// logged.
	/// </summary>
	private void Awake() {
		_instance = this;

		InitializeCellCache();

		foreach(GameObject go in Assets)
		{
			IWAsset asset = go.GetComponent<IWAsset>();
			if(!_assetPrefabs.ContainsKey(asset.Type))
			{
				_assetPrefabs.Add(asset.Type,new List<GameObject>());
			}
			List<GameObject> l = _assetPrefabs[asset.Type];
			l.Add(go);

			_asset2Prefab.Add(asset.PrefabId,go);
		}

		_random = (uint)RandomSeed;
	}

	/// <summary>
	/// Clears and rebuilds the prefab lookups, so it can be run again. For each open side, the
	/// length of that side's entry-lane array picks the bucket: a cell open to the north with two
	/// north entries goes into _line2entry[2][IWNorth].
	/// </summary>
	void InitializeCellCache()
	{
		_line2entry.Clear();
		_prefabs.Clear();
		_assetQuality.Clear();

		foreach(GameObject cg in CellPrefabs)
		{
			IWCell cell = cg.GetComponent<IWCell>();

			if(_prefabs.ContainsKey(cell.PrefabId))
			{
				Debug.LogError("Duplicate PrefabId: " + cell.name + " vs. " + (_prefabs[cell.PrefabId].name));
				continue;
			}

			_prefabs.Add(cell.PrefabId,cg);

			if(cell.IsExit(IWDirection.IWNorth))
			{
				// The bucket is keyed by the entry-lane count on this side; the three blocks below
				// repeat this for the other sides.
				int len = SSTools.GetArrayLength(cell.TrafficNorthEntries);
				if(!_line2entry.ContainsKey(len))
				{
					Dictionary<IWDirection,List<int>> lst = new Dictionary<IWDirection, List<int>>();
					lst.Add(IWDirection.IWNorth,new List<int>());
					lst.Add(IWDirection.IWSouth,new List<int>());
					lst.Add(IWDirection.IWWest,new List<int>());
					lst.Add(IWDirection.IWEast,new List<int>());

					_line2entry.Add(len,lst);
				}

				Dictionary<IWDirection,List<int>> l = _line2entry[len];
				l[IWDirection.IWNorth].Add(cell.PrefabId);
			}

			if(cell.IsExit(IWDirection.IWSouth))
			{
				int len = SSTools.GetArrayLength(cell.TrafficSouthEntries);
				if(!_line2entry.ContainsKey(len))
				{
					Dictionary<IWDirection,List<int>> lst = new Dictionary<IWDirection, List<int>>();
					lst.Add(IWDirection.IWNorth,new List<int>());
					lst.Add(IWDirection.IWSouth,new List<int>());
					lst.Add(IWDirection.IWWest,new List<int>());
					lst.Add(IWDirection.IWEast,new List<int>());

					_line2entry.Add(len,lst);
				}
				
				Dictionary<IWDirection,List<int>> l = _line2entry[len];
				l[IWDirection.IWSouth].Add(cell.PrefabId);
			}

			if(cell.IsExit(IWDirection.IWWest))
			{
				int len = SSTools.GetArrayLength(cell.TrafficWestEntries);
				if(!_line2entry.ContainsKey(len))
				{
					Dictionary<IWDirection,List<int>> lst = new Dictionary<IWDirection, List<int>>();
					lst.Add(IWDirection.IWNorth,new List<int>());
					lst.Add(IWDirection.IWSouth,new List<int>());
					lst.Add(IWDirection.IWWest,new List<int>());
					lst.Add(IWDirection.IWEast,new List<int>());
					
					_line2entry.Add(len,lst);
				}
				
				Dictionary<IWDirection,List<int>> l = _line2entry[len];
				l[IWDirection.IWWest].Add(cell.PrefabId);
			}

			if(cell.IsExit(IWDirection.IWEast))
			{
				int len = SSTools.GetArrayLength(cell.TrafficEastEntries);
				if(!_line2entry.ContainsKey(len))
				{
					Dictionary<IWDirection,List<int>> lst = new Dictionary<IWDirection, List<int>>();
					lst.Add(IWDirection.IWNorth,new List<int>());
					lst.Add(IWDirection.IWSouth,new List<int>());
					lst.Add(IWDirection.IWWest,new List<int>());
					lst.Add(IWDirection.IWEast,new List<int>());
					
					_line2entry.Add(len,lst);
				}
				
				Dictionary<IWDirection,List<int>> l = _line2entry[len];
				l[IWDirection.IWEast].Add(cell.PrefabId);
			}
		}

		// Each quality entry maps its normal prefab id to a normal/low pair; a repeated normal id
		// throws on Add.
		if(Quality != null && Quality.Length > 0)
		{
			foreach(IWQualityData id in Quality)
			{
				_assetQuality.Add(id.Normal.PrefabId,new IWQuality(id.Normal.PrefabId,id.Low.PrefabId));
			}
		}
	}

	private void Start() {
		if(LoadMap)
		{
			LoadWorld(SavePath);
		}
	}

	/// <summary>
	/// For "Assets\IW\Maps\map.iw", _mapname becomes "map.iw" and "map" is loaded from Resources;
	/// the file name must contain a dot. Cells already in _cells are overwritten key by key, not
	/// cleared, so ClearWorld has to run first for a fresh map.
	/// </summary>
	public void LoadWorld(string name)
	{
		string j = name.Substring(name.LastIndexOfAny(new char[] {'/','\\'}) + 1);
		_mapname = j;
		j = j.Substring(0,j.LastIndexOf("."));

		TextAsset ta = UnityEngine.Resources.Load(j) as TextAsset;
		j = ta.text;

		_spawnPoint = null;
		_spawnWaypoint = null;

		IDictionary<string,object> map = MiniJSONSS.Json.Deserialize(j) as IDictionary<string,object>;

		// The map JSON must hold a "Cells" object; "version" and "SubLevels" are optional.
		IDictionary cells = map["Cells"] as IDictionary;
		LoadCells(cells);
		
		if(map.ContainsKey("version")) {
			_levelVersion = SSTools.GetDictInt("version",map as IDictionary);
		}
		
		if(map.ContainsKey("SubLevels"))
		{
			// Each sub-level names another resource, and its cells are merged in under the keys
			// produced by sub.GetKey.
			IList subs = map["SubLevels"] as IList;
			List<IWSubLevel> l = new List<IWSubLevel>();
			foreach(object o in subs)
			{
				IDictionary d = o as IDictionary;
				IWSubLevel sub = new IWSubLevel(d);
				l.Add(sub);

				int idx = sub.Name.LastIndexOf(".");
				if(idx >= 0) {
					j = sub.Name.Substring(0,idx);
				} else {
					j = sub.Name;
				}

				ta = UnityEngine.Resources.Load(j) as TextAsset;
				j = ta.text;
				map = MiniJSONSS.Json.Deserialize(j) as IDictionary<string,object>;

				sub.LoadCells = true;
				sub.LoadAssets = true;

				LoadCells(map["Cells"] as IDictionary,sub);
			}

			SubLevels = l.ToArray();
		}

		// Materials are matched against the file name with its extension, e.g. "map.iw".
		SetLevelMaterials(_mapname);
		
		// The spawn is placed here only when no minimap instance exists.
		if(IWMinimap.Instance == null && !string.IsNullOrEmpty(SpawnCell)) {
			InitializeSpawn(SpawnCell);
		}
	}

	/// <summary>
	/// Copies the live list first because ReleaseCell removes from _visibleCells while it runs.
	/// Pooled cells and assets are then destroyed, the cell data is dropped and the origin returns
	/// to 0,0; the pedestrian and target pools keep their contents.
	/// </summary>
	public void ClearWorld()
	{
		BetterList<IWCell> cells = new BetterList<IWCell>();
		foreach(IWCell c in _visibleCells) { cells.Add(c); }
		foreach(IWCell c in cells) { ReleaseCell(c); }
		
		foreach(List<IWCell> lst in _cellCache.Values)
		{
			foreach(IWCell c in lst)
			{
				GameObject.Destroy(c.gameObject);
			}
			lst.Clear();
		}

		_cellCache.Clear();

		foreach(BetterList<IWAsset> lst in _assetCache.Values)
		{
			foreach(IWAsset a in lst)
			{
				GameObject.Destroy(a.gameObject);
			}
			lst.Clear();
		}

		foreach(IWCellData cd in _cells.Values)
		{
			cd.cell = null;
		}

		_cells.Clear();
		_assetCache.Clear();
		_visibleCells.Clear();
		
		if(_spawnPoint != null)
		{
			GameObject.Destroy(_spawnPoint.gameObject);
			_spawnPoint = null;
			_spawnWaypoint = null;
		}

		_worldX = 0;
		_worldY = 0;
	}

	/// <summary>
	/// Reuses the existing data object for a key, replacing its Data and sublevel (null for the
	/// main map), so a later source overrides an earlier one for the same key.
	/// </summary>
	void LoadCells(IDictionary cells,IWSubLevel sublvl = null)
	{
		foreach(string key in cells.Keys)
		{
			IDictionary entry = cells[key] as IDictionary;
			string k = sublvl != null ? sublvl.GetKey(key) : key;
			IWCellData cd = null;
			if(_cells.ContainsKey(k))
			{
				cd = _cells[k];
			}
			else
			{
				cd = new IWCellData(0,null);
				_cells.Add(k,cd);
			}
			cd.sublevel = sublvl;
			cd.Data = entry;
		}
	}

	/// <summary>
	/// Linear scan over the live cells, comparing their keys.
	/// </summary>
	public bool IsCellVisible(string key)
	{
		for(int i = 0; i < _visibleCells.Count; i++)
		{
			if(key == _visibleCells[i].GetKey()) return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike ClearWorld, keeps the cell data and pools: live cells go back to their pools and only
	/// the spawn point is destroyed, immediately, so that InitializeSpawn can place a new one.
	/// </summary>
	public void ResetMap()
	{
		if(_spawnPoint) DestroyImmediate(_spawnPoint.gameObject);
		_spawnWaypoint = null;
		_spawnPoint = null;

		BetterList<IWCell> cells = new BetterList<IWCell>();
		foreach(IWCell c in _visibleCells) { cells.Add(c); }
		foreach(IWCell c in cells) { ReleaseCell(c); }
		_visibleCells.Clear();
	}

	/// <summary>
	/// Returns zero if the origin is unchanged; otherwise moves the origin, re-bases every live
	/// cell and returns the world shift.
	/// </summary>
	public Vector3 SetWorldOrigin(int x,int y)
	{
		if(_worldX == x && _worldY == y) return Vector3.zero;

		// Grid y moves along world x and grid x along world z, both reversed: moving the origin
		// from 0,0 to 2,1 gives (-108, 0, -216).
		Vector3 offset = new Vector3((_worldY - y) * 108f,0f,(_worldX - x) * 108f);
		_worldX = x;
		_worldY = y;

		foreach(IWCell c in _visibleCells)
		{
			c.ResetOrigin(_worldX,_worldY);
		}

		return offset;
	}

	/// <summary>
	/// Makes the given cell live at the world origin and picks a spawn waypoint: with no entry side
	/// given, a random entry lane of the cell; otherwise the first non-null lane on that side. The
	/// key must exist in _cells. Returns the shift reported by SetWorldOrigin.
	/// </summary>
	public Vector3 InitializeSpawn(string cellkey,IWDirection entry = 0)
	{
		if(_spawnPoint != null) return Vector3.zero;

		GameObject sp = new GameObject("iwspawnpoint");
		sp.hideFlags = HideFlags.HideInHierarchy;
		_spawnPoint = sp.transform;
		SpawnCell = cellkey;

		IWCellData cd = _cells[cellkey];
		int index = cellkey.IndexOf("_");
		int x = int.Parse(cellkey.Substring(0,index));
		int y = int.Parse(cellkey.Substring(index+1));
		Vector3 offset = SetWorldOrigin(x,y);
		// cd comes from _cells, so GetCell finds the entry and never uses the -1 lane count to
		// choose a prefab.
		IWCell cell = GetCell(x,y,cd.altitude,-1,IWDirection.IWEast);

		TrafficWaypoint wp = null;
		if(entry == 0)
		{
			cell.GetAllTrafficEntries(_roadData,_roadDataCache);
			wp = _roadData[UnityEngine.Random.Range(0,_roadData.Count)].waypoint;
		}
		else
		{
			TrafficWaypoint[] trafficEntries = null;
			if(entry == IWDirection.IWEast) trafficEntries = cell.TrafficEastEntries;
			else if(entry == IWDirection.IWNorth) trafficEntries = cell.TrafficNorthEntries;
			else if(entry == IWDirection.IWSouth) trafficEntries = cell.TrafficSouthEntries;
			else if(entry == IWDirection.IWWest) trafficEntries = cell.TrafficWestEntries;

			foreach(TrafficWaypoint t in trafficEntries)
			{
				if(t == null) continue;
				wp = t;
				break;
			}
		}

		// If the waypoint's first destination is not one of the cell's exit lanes, the spawn moves
		// one waypoint forward into the cell; if it is an exit, the spawn stays on the entry.
		if(wp.Destinations.Length > 0)
		{
			cell.GetAllTrafficExits(_roadData,_roadDataCache);
			TrafficWaypoint next = wp.Destinations[0];
			bool isExit = false;
			foreach(IWRoadData rd in _roadData)
			{
				if(rd.waypoint == next)
				{
					isExit = true;
					break;
				}
			}
			if(!isExit) wp = next;
		}

		_spawnPoint.position = wp.Transf.position;
		_spawnPoint.rotation = wp.Transf.rotation;
		_spawnWaypoint = wp;

		return offset;
	}

	/// <summary>
	/// Needs InitializeSpawn to have run, since that made this cell live; neighbours are spawned
	/// around the player's position after the player is placed.
	/// </summary>
	public void InitializePlayer(IWPlayer plr)
	{
		if(!string.IsNullOrEmpty(SpawnCell) && _spawnWaypoint != null)
		{
			IWCellData cd = _cells[SpawnCell];
			plr.Initialize(cd.cell,_spawnWaypoint);
			cd.cell.SpawnNeighbours(plr.Transf.position);
		}
	}

	/// <summary>
	/// Returns the live cell at x,y if there is one. Otherwise the stored prefab id is used, or,
	/// for an unknown key, a prefab is chosen by seed and stored so that the position keeps it. A
	/// pooled instance is reused or a new one instantiated, then set up with assets and
	/// pedestrians, added to the live list and given its route arrow if the route passes through
	/// it.
	/// </summary>
	public IWCell GetCell(int x,int y,int altitude,int lines,IWDirection entry,IWCell fromCell = null)
	{
		string key = x + "_" + y;
		uint seed = CalcRandomSeed(x,y);
		IWCellData cd = null;

		if(_cells.ContainsKey(key))
		{
			cd = _cells[key];
			if(cd.cell != null) return cd.cell;
		}
		else
		{
			// lines and entry must match a bucket built in InitializeCellCache, or the lookups in
			// GetEntryCell throw.
			cd = new IWCellData(GetEntryCell(lines,entry,seed),null);
			_cells.Add(key,cd);
		}

		int prefabid = cd.prefabid;
		if(!_cellCache.ContainsKey(prefabid))
		{
			_cellCache.Add(prefabid,new List<IWCell>());
		}

		List<IWCell> cache = _cellCache[prefabid];
		if(cache.Count == 0)
		{
			IWCell nc = Instantiate<GameObject>(_prefabs[prefabid]).GetComponent<IWCell>();
			nc.Transf.parent = transform;
			cache.Add(nc);
		}

		IWCell cell = cache[cache.Count-1];
		cell.Initialize(x,y,_worldX,_worldY,cd.altitude,seed,cd);
		cell.name = key;
		cell.EnableDestinations = cd.destinations;
		cell.gameObject.SetActive(true);
		// The instance at the end of the pool is the one taken, and it leaves the pool only after
		// setup.
		cache.RemoveAt(cache.Count-1);
		cd.cell = cell;

		SpawnCellAssets(cell,cd);
		// Pedestrians are set up only while new ones can still be made or pooled ones exist.
		if(NPCCap > 0 || _npcCache.Count > 0)
		{
			SpawnCellNPCs(cell,cd);
		}

		_visibleCells.Add(cell);

		// Passes this cell so that only it is matched against the route steps after the player's
		// current step.
		if(_routeTarget != null)
		{
			UpdateNextPathCell(_routeTarget.pathidx + 1,cell);
		}

		return cell;
	}

	/// <summary>
	/// With three matching prefab ids and seed 17, 17 % 3 = 2 picks the third.
	/// </summary>
	int GetEntryCell(int lines,IWDirection entry,uint seed)
	{
		Dictionary<IWDirection,List<int>> l = _line2entry[lines];
		List<int> ids = l[entry];
		return ids[(int)(seed % ids.Count)];
	}

	/// <summary>
	/// Quality counters restart for each cell before its assets spawn. destassets[i] is the idx of
	/// the asset serving destination i; a negative value means none, and slots beyond the prefab's
	/// destination count are skipped.
	/// </summary>
	public void SpawnCellAssets(IWCell cell,IWCellData iwcd)
	{
		foreach(IWQuality q in _assetQuality.Values)
		{
			q.Reset();
		}

		foreach(IWAssetData ad in iwcd.assets)
		{
			SpawnAsset(cell,ad);
		}

		if(iwcd.destinations && iwcd.destassets != null)
		{
			for(int i = 0; i < iwcd.destassets.Count; i++)
			{
				if(cell.Destinations.Length <= i) continue;
				int idx = iwcd.destassets[i];
				if(idx >= 0)
				{
					cell.Destinations[i].Asset = cell.GetAsset(idx);
				}
			}
		}
	}

	/// <summary>
	/// pos0 maps to x, pos1 to z and pos2 to y; rot is the yaw, with rot1 and rot2 on x and z. An
	/// unknown prefab id gives no asset and nothing happens.
	/// </summary>
	public void SpawnAsset(IWCell cell,IWAssetData ad)
	{
		IWAsset asset = GetCellAsset(ad.prefabid);
		if(!asset) return;

		asset.Idx = ad.idx;
		asset.Transf.parent = cell.Transf;

		Vector3 v = asset.Transf.localPosition;
		v.x = ad.pos0;
		v.z = ad.pos1;
		v.y = ad.pos2;
		asset.Transf.localPosition = v;

		v = asset.Transf.localEulerAngles;
		v.y = ad.rot;
		v.x = ad.rot1;
		v.z = ad.rot2;
		asset.Transf.localEulerAngles = v;

		// Custom data is applied before the asset is shown and handed to the cell.
		asset.DeSerializeCustom(ad.custom);
		asset.Show(true);
		cell.AddAsset(asset);
	}

	/// <summary>
	/// Cells whose data allows no pedestrians are skipped, leaving Pedestrians false so that
	/// ReleaseCell skips target cleanup.
	/// </summary>
	void SpawnCellNPCs(IWCell cell,IWCellData iwcd)
	{
		if(iwcd.maxnpcs == 0) return;

		cell.Pedestrians = true;
		cell.MaxPedestrians = iwcd.maxnpcs;
		cell.MinPedestrians = iwcd.minnpcs;

		// The first pass places all targets and maps them by id; links are made in a second pass
		// because a target may point at one placed later.
		_npctmap.Clear();
		foreach(IWNPCData nd in iwcd.npctargets)
		{
			IWNPCTarget t = GetNPCTarget();
			t.Id = nd.id;
			Vector3 pos = t.Transf.localPosition;
			pos.x = nd.posx;
			pos.y = nd.posy;
			pos.z = nd.posz;
			t.Transf.parent = cell.Transf;
			t.Transf.localPosition = pos;
			_npctmap.Add(t.Id,t);
		}

		foreach(IWNPCData nd in iwcd.npctargets)
		{
			IWNPCTarget t = _npctmap[nd.id];
			// The NextTargets array is reused when its length already fits.
			if(t.NextTargets.Length != nd.targets.Count)
			{
				t.NextTargets = new NPCMovementTarget[nd.targets.Count];
			}

			int i = 0;
			foreach(int id in nd.targets)
			{
				t.NextTargets[i] = _npctmap[id];
				i++;
			}

			cell.NPCTargets.Add(t);
			t.gameObject.SetActive(false);
		}

		// Only in play mode: the pedestrian count runs from min to max inclusive, since
		// Random.Range's integer max is exclusive. Each pedestrian reserves a free target, with
		// five random picks allowed; if all five land on used targets, the method returns and no
		// further pedestrians are placed in this cell.
		if(Application.isPlaying)
		{
			int count = UnityEngine.Random.Range(cell.MinPedestrians,cell.MaxPedestrians + 1);
			for(int i = 0; i < count; i++)
			{
				IWNPCTarget t = null;
				int tries = 0;
				do
				{
					t = cell.NPCTargets[UnityEngine.Random.Range(0,cell.NPCTargets.Count)];
					tries++;
					if(tries > 5) return;
				} while(t.Used);

				t.Used = true;
				Vector3 pos = t.Transf.localPosition;
				pos.y += 0.25f;
				// Spawn positions sit 0.25 above the target, in cell space.
				cell.NPCTPs.Add(new IWNPCTargetPos(pos,t));
			}
		}
	}

	public void ReleaseNPCTarget(IWNPCTarget t)
	{
		t.Used = false;
		_npcTargetCache.Add(t);
	}

	public void ReleaseNPC(IWNPCMovement t)
	{
		t.PrevTarget = null;
		_npcCache.Add(t);
		t.Transf.parent = null;
		t.gameObject.SetActive(false);
	}

	/// <summary>
	/// Pooled targets are reused; new ones show their renderer only outside play mode.
	/// </summary>
	public IWNPCTarget GetNPCTarget()
	{
		IWNPCTarget t = null;
		if(_npcTargetCache.Count > 0)
		{
			t = _npcTargetCache.Pop();
		}
		else
		{
			t = Instantiate<GameObject>(NPCWaypoint).GetComponent<IWNPCTarget>();
			t.GetComponent<Renderer>().enabled = !Application.isPlaying;
		}
		return t;
	}

	/// <summary>
	/// Reuses a pooled pedestrian, or else creates one from a random prefab while NPCCap is above
	/// zero and counts the cap down; returns null when neither is possible. Any pedestrian returned
	/// is set alive.
	/// </summary>
	public IWNPCMovement GetNPC()
	{
		IWNPCMovement npc = null;
		if(_npcCache.Count > 0)
		{
			npc = _npcCache.Pop();
			npc.gameObject.SetActive(true);
		}
		else if(NPCCap > 0)
		{
			npc = Instantiate<GameObject>(NPCPrefabs[UnityEngine.Random.Range(0,NPCPrefabs.Length)]).GetComponent<IWNPCMovement>();
			npc.gameObject.SetActive(true);
			NPCCap--;
		}

		if(npc) npc.SetDead(false);

		return npc;
	}

	/// <summary>
	/// The seed picks among the prefabs of that type, e.g. seed 10 with four prefabs gives index 2;
	/// returns null for a type with no prefabs.
	/// </summary>
	public IWAsset GetRandomCellAsset(IWAssetType type,uint seed)
	{
		if(!_assetPrefabs.ContainsKey(type)) return null;

		List<GameObject> l = _assetPrefabs[type];
		GameObject go = l[(int)(seed % l.Count)];
		IWAsset prefab = go.GetComponent<IWAsset>();

		if(!_assetCache.ContainsKey(prefab.PrefabId))
		{
			_assetCache.Add(prefab.PrefabId,new BetterList<IWAsset>());
		}

		BetterList<IWAsset> cache = _assetCache[prefab.PrefabId];
		if(cache.Count == 0)
		{
			cache.Add(Instantiate<GameObject>(go).GetComponent<IWAsset>());
		}

		IWAsset asset = cache.Pop();
		asset.gameObject.SetActive(true);
		return asset;
	}

	/// <summary>
	/// Swaps the id through its quality pair first, so the pool and prefab used are those for the
	/// current AssetQuality. Returns null when no prefab has the resulting id.
	/// </summary>
	public IWAsset GetCellAsset(int prefabId)
	{
		if(_assetQuality.ContainsKey(prefabId))
		{
			prefabId = _assetQuality[prefabId].GetNextPrefabId(_iwQuality);
		}

		if(!_assetCache.ContainsKey(prefabId))
		{
			_assetCache.Add(prefabId,new BetterList<IWAsset>());
		}

		BetterList<IWAsset> cache = _assetCache[prefabId];
		if(cache.Count == 0)
		{
			if(!_asset2Prefab.ContainsKey(prefabId)) return null;
			cache.Add(Instantiate<GameObject>(_asset2Prefab[prefabId]).GetComponent<IWAsset>());
		}

		IWAsset asset = cache.Pop();
		asset.gameObject.SetActive(true);
		return asset;
	}

	/// <summary>
	/// Reverses GetCell: assets, traffic, pedestrian targets and pedestrians are returned or
	/// released, the cell data loses its live link and the instance goes back to its prefab's pool.
	/// The cell's key must be in _cells.
	/// </summary>
	public void ReleaseCell(IWCell cell)
	{
		string key = cell.GetKey();
		cell.gameObject.SetActive(false);
		cell.gameObject.name = "_cached_";
		_cells[key].cell = null;

		foreach(IWAsset a in cell.Assets)
		{
			a.Transf.parent = null;
			a.gameObject.SetActive(false);
			// Instances keep their prefab's PrefabId, which is the key GetCellAsset pooled them
			// under, so the list already exists.
			_assetCache[a.PrefabId].Add(a);
		}

		if(TrafficSystem.Instance() != null)
		{
			TrafficSystem.Instance().ReleaseCell(cell.Transf);
		}

		if(cell.Pedestrians)
		{
			foreach(IWNPCTarget t in cell.NPCTargets)
			{
				t.Transf.parent = null;
				ReleaseNPCTarget(t);
			}
			cell.NPCTargets.Clear();
			cell.Pedestrians = false;
		}

		// Target positions that hold a pedestrian release it.
		if(cell.NPCTPs != null && cell.NPCTPs.Count > 0)
		{
			foreach(IWNPCTargetPos tp in cell.NPCTPs)
			{
				if(tp.NPC) ReleaseNPC(tp.NPC);
			}
			cell.NPCTPs.Clear();
		}

		cell.Reset();
		_cellCache[_cells[key].prefabid].Add(cell);
		_visibleCells.Remove(cell);
	}

	/// <summary>
	/// Hashes "x_y" with MD5 and folds the bytes into one value by adding each byte after
	/// SSTools.RotateLeft by eight times its index, then XORs with _random, so a position always
	/// yields the same seed for a given RandomSeed.
	/// </summary>
	uint CalcRandomSeed(int x,int y)
	{
		byte[] hash = SSTools.GetMD5(x + "_" + y);
		uint seed = 0;
		for(uint i = 0; i < hash.Length; i++)
		{
			seed += SSTools.RotateLeft(hash[i],(int)i * 8);
		}
		return _random ^ seed;
	}

	/// <summary>
	/// Only the first matching entry applies; matching is by substring, so a LevelName containing
	/// "map.iw" matches that map.
	/// </summary>
	public void SetLevelMaterials(string name)
	{
		foreach(IWLevelMaterial lm in LevelMaterials)
		{
			if(lm.LevelName.IndexOf(name) < 0) continue;

			foreach(IWMaterialSwap s in lm.Swap)
			{
				SSTools.CopyMaterial(s.Base,s.Override);
			}

			IWClimate climate = IWClimate.Instance;
			if(climate != null)
			{
				climate.UpdateMaterials(lm.Swap);
			}
			break;
		}
	}

	public void HideDirectionArrows()
	{
		foreach(IWCell c in _visibleCells)
		{
			c.HideDirectionArrow();
		}
	}

	/// <summary>
	/// Sets the list but not _routeTarget, so SetRouteTarget must be called to start it; the
	/// single-route overload below starts at once.
	/// </summary>
	public void SetRoute(List<IWRouteData> route)
	{
		_route = route;
		_routeIdx = 0;
	}

	public void SetRoute(IWRouteData route)
	{
		_route = new List<IWRouteData>();
		_route.Add(route);
		_routeIdx = 0;
		SetRouteTarget(0);
	}

	/// <summary>
	/// Searches from cell c to the target cell, which must be entered from a side in targetentry.
	/// Every open side of c seeds the search, whatever lane the player is on. Returns null and
	/// clears the target when c is the target or the target has no data; if no path is found, the
	/// route is returned with an empty path. The result replaces the current route and becomes the
	/// target.
	/// </summary>
	public IWRouteData FindRouteToTarget(int tx,int ty,IWDirection targetentry,IWDestinationType desttype,IWCell c)
	{
		if(c.X == tx && c.Y == ty)
		{
			_routeTarget = null;
			return null;
		}

		IWRouteData rd = new IWRouteData(tx,ty,targetentry);
		if(!_cells.ContainsKey(rd.key))
		{
			_routeTarget = null;
			return null;
		}

		rd.celldata = _cells[rd.key];
		rd.exit = 0;
		rd.pathidx = 0;
		rd.type = desttype;
		rd.path = new BetterList<IWPathData>();
		_routeTarget = rd;

		_pathPool.Clear();
		_pathVisited.Clear();
		_pathVisited.Add(c.GetKey(),true);

		IWPathData pd = null;
		// East is lower x and north is higher y: leaving east reaches x-1, which is entered from
		// its west side. Each neighbour key must exist in _cells.
		if(c.IsExit(IWDirection.IWEast))
		{
			pd = new IWPathData(c.X-1,c.Y,IWDirection.IWWest,null);
			pd.prev = null;
			pd.cd = _cells[pd.key];
			pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
			_pathPool.Add(pd);
			AddVisitedPath(pd);
		}

		if(c.IsExit(IWDirection.IWNorth))
		{
			pd = new IWPathData(c.X,c.Y+1,IWDirection.IWSouth,null);
			pd.prev = null;
			pd.cd = _cells[pd.key];
			pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
			_pathPool.Add(pd);
			AddVisitedPath(pd);
		}

		if(c.IsExit(IWDirection.IWSouth))
		{
			pd = new IWPathData(c.X,c.Y-1,IWDirection.IWNorth,null);
			pd.prev = null;
			pd.cd = _cells[pd.key];
			pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
			_pathPool.Add(pd);
			AddVisitedPath(pd);
		}

		if(c.IsExit(IWDirection.IWWest))
		{
			pd = new IWPathData(c.X+1,c.Y,IWDirection.IWEast,null);
			pd.prev = null;
			pd.cd = _cells[pd.key];
			pd.distance = Math.Abs(_routeTarget.x - pd.X) + Math.Abs(_routeTarget.y - pd.Y);
			_pathPool.Add(pd);
			AddVisitedPath(pd);
		}

		// The start step is put first, with entry 0 and an exit facing the first step.
		List<IWPathData> wpd = FindPathToTarget();
		if(wpd != null)
		{
			IWPathData start = new IWPathData(c.X,c.Y,0,_cells[c.GetKey()]);
			start.exit = GetOppositeDirection(wpd[0].entry);
			rd.path.Add(start);
			foreach(IWPathData i in wpd)
			{
				rd.path.Add(i);
			}
		}

		_route = new List<IWRouteData>();
		_route.Add(rd);
		return rd;
	}

	/// <summary>
	/// Like FindRouteToTarget, but starts from a waypoint and uses only the exits reachable from
	/// its entry lanes. With activate false the result is only computed: the previous target is
	/// restored and the route list is left alone. The target key must be in _cells.
	/// </summary>
	public IWRouteData FindRouteToCell(int tx,int ty,IWDirection targetentry,TrafficWaypoint source,IWDestinationType desttype = IWDestinationType.IWDestination1,bool activate = true)
	{
		IWCell c = source.GetComponentInParent<IWCell>();
		if(c.X == tx && c.Y == ty)
		{
			if(activate) _routeTarget = null;
			return null;
		}

		IWRouteData rd = new IWRouteData(tx,ty,targetentry);
		rd.celldata = _cells[rd.key];
		rd.exit = 0;
		rd.pathidx = 0;
		rd.type = desttype;
		rd.path = new BetterList<IWPathData>();

		IWRouteData prevTarget = _routeTarget;
		// The target is set during the search because PreparePathPool and FindPathToTarget read
		// the goal and distances from _routeTarget.
		_routeTarget = rd;

		_pathPool.Clear();
		_pathVisited.Clear();
		_pathVisited.Add(c.GetKey(),true);

		PreparePathPool(source,c);
		List<IWPathData> wpd = FindPathToTarget();
		if(wpd != null)
		{
			IWPathData start = new IWPathData(c.X,c.Y,GetCellEntryFromWaypoint(source,c),_cells[c.GetKey()]);
			start.exit = GetOppositeDirection(wpd[0].entry);
			rd.path.Add(start);
			foreach(IWPathData i in wpd)
			{
				rd.path.Add(i);
			}
		}

		if(activate)
		{
			_route = new List<IWRouteData>();
			_route.Add(rd);
		}
		else
		{
			_routeTarget = prevTarget;
		}

		return rd;
	}

	/// <summary>
	/// Called from UpdatePlayerCell with destination, route, route index and route count once the
	/// player enters the target cell from an allowed side.
	/// </summary>
	public SSTools.CallbackArg OnTargetReached {
		get {
			return _onTargetReached;
		}
		set {
			_onTargetReached = value;
		}
	}

	/// <summary>
	/// Called from UpdateNextPathCell, with the same arguments, when the target cell becomes live
	/// further along the path.
	/// </summary>
	public SSTools.CallbackArg OnNextTarget {
		get {
			return _onNextTarget;
		}
		set {
			_onNextTarget = value;
		}
	}

	/// <summary>
	/// Called with the route data whenever UpdatePlayerCell moves along or rebuilds the path.
	/// </summary>
	public SSTools.CallbackArg OnPathUpdated {
		get {
			return _onPathUpdated;
		}
		set {
			_onPathUpdated = value;
		}
	}

	/// <summary>
	/// Called with the cell and waypoint on every UpdatePlayerCell call that gets both, even when
	/// there is no route.
	/// </summary>
	public SSTools.CallbackArg OnCellChanged {
		get {
			return _onCellChanged;
		}
		set {
			_onCellChanged = value;
		}
	}

	/// <summary>
	/// Returns false for an index past the end and leaves the target unchanged; _route must have
	/// been set.
	/// </summary>
	public bool SetRouteTarget(int idx)
	{
		if(_route.Count == 0) return false;
		if(_route.Count <= idx) return false;
		_routeIdx = idx;
		_routeTarget = _route[idx];
		return true;
	}

	public void ClearRoute()
	{
		if(_route != null)
			_route.Clear();
		_routeTarget = null;
		_routeIdx = 0;
	}

	
	/// <summary>
	/// Updates the player cell and also the next waypoint at the end of cell.
	/// </summary>
	/// <returns>
	/// The player cell.
	/// </returns>
	/// <param name='c'>
	/// Cell.
	/// </param>
	/// <param name='wp'>
	/// The next Waypoint.
	/// </param>
	public void UpdatePlayerCell(IWCell c,TrafficWaypoint wp)
	{
		if(c == null) return;
		if(wp == null) return;

		if(_onCellChanged != null)
			_onCellChanged(new object[]{c,wp});

		if(_route == null) return;
		if(_route.Count == 0) return;
		if(_routeTarget == null) return;

		// The search state is cleared before any rebuild below.
		_pathVisited.Clear();
		_pathPool.Clear();

		/* Check current Cell and determine entry/cell direction */
		IWDirection entry;
		// Reaching the target needs both the right cell and an entry side allowed by the target's
		// flags; with target entry North|South, entering from the east does not count.
		if(_routeTarget.x == c.X && _routeTarget.y == c.Y && GetCellEntry(c,wp,out entry) && (entry & _routeTarget.entry) > 0)
		{
			if(_onPathUpdated != null)
			{
				// The path index is moved to the last step before listeners are told.
				_routeTarget.pathidx = _routeTarget.path.Count - 1;
				_onPathUpdated(_routeTarget);
			}

			if(_onTargetReached != null)
			{
				// Only the first destination that is open from the target's sides and has the
				// target's type is reported.
				foreach(IWDestination d in c.Destinations)
				{
					if((d.AccessFrom & _routeTarget.entry) > 0 && d.Type == _routeTarget.type)
					{
						_onTargetReached(new object[]{d,_routeTarget,_routeIdx,_route.Count});
						break;
					}
				}
			}
			else {
				// Without a target-reached listener, the target is dropped at once.
				_routeTarget = null;
				return;
			}
		}

		/* Check path is already there */
		/* or need to be recalculate */
		
		if(_routeTarget == null) return;

		if(c.GetKey() == _routeTarget.key)
		{
			/* Do nothing */
			/* This will only trigger when user enters both target cell */
			/* Even though waypoints of player and pedestrian mathces the route waypoint */
			/* because cell is missing assets for route waypoint */
			return;
		}

		Debug.Log("Path From: " + c.GetKey() + ", To: " + _routeTarget.key);

		foreach(IWCell i in _visibleCells) i.HideDirectionArrow();

		// Finds the step matching this cell and entry side; if there is none, the player has left
		// the path.
		IWDirection cellentry = GetCellEntryFromWaypoint(wp,c);
		int ridx = 0;
		IWPathData p;
		
		for(;ridx < _routeTarget.path.Count;ridx++)
		{
			p = _routeTarget.path[ridx];
			if(p.key == c.GetKey() && cellentry == p.entry) break;
		}

		// Off the path: a new search runs from the current waypoint and the path is refilled,
		// starting with this cell. If no path is found the path stays empty and no arrows are
		// shown.
		if(ridx == _routeTarget.path.Count)
		{
			/** Rebuild Route **/
			PreparePathPool(wp,c);
			_routeTarget.pathidx = 0;
			_routeTarget.path.Clear();
			// The cell key is added after PreparePathPool, whose neighbour keys carry an entry
			// suffix and so cannot clash with it.
			_pathVisited.Add(c.GetKey(),true);
			List<IWPathData> wpd = FindPathToTarget();
			if(wpd != null)
			{
				IWPathData pd = new IWPathData(c.X,c.Y,cellentry,_cells[c.GetKey()]);
				pd.exit = GetOppositeDirection(wpd[0].entry);
				_routeTarget.path.Add(pd);
				foreach(IWPathData i in wpd)
				{
					_routeTarget.path.Add(i);
				}
				/* Set Next Path */
				p = _routeTarget.path[0];
			}
			ridx = 0;
		} 

		if(ridx >= 0 && _routeTarget.path.Count > 0)
		{
			_routeTarget.pathidx = ridx;
			p = _routeTarget.path[ridx];
			c.ShowDirectionArrow(cellentry,p.exit);
			// Arrows for the later live cells on the path are set from the following step.
			UpdateNextPathCell(ridx + 1,null);
		}

		if(_onPathUpdated != null)
		{
			_onPathUpdated(_routeTarget);
		}
	}

	/// <summary>
	/// Walks the path from pathIdx and matches each step to a live cell: with c null, any visible
	/// cell; otherwise only c. The arrow is drawn only for the step at pathIdx, and OnNextTarget
	/// fires when the matched step is the live target cell.
	/// </summary>
	void UpdateNextPathCell(int pathIdx,IWCell c)
	{
		if(_routeTarget == null) return;
		if(_routeTarget.path == null) return;

		IWCell cc = null;

		for(int i = pathIdx; i < _routeTarget.path.Count;i++)
		{
			IWPathData pd = _routeTarget.path[i];
			if(c == null)
			{
				foreach(IWCell cl in _visibleCells)
				{
					if(pd.cd.cell == cl)
					{
						cc = cl;
						break;
					}
				}
			}
			else
			{
				cc = c;
			}

			if(cc != null && cc == pd.cd.cell)
			{
				if(i == pathIdx && pd.exit != 0)
				{
					cc.HideDirectionArrow();
					cc.ShowDirectionArrow(pd.entry,pd.exit);
				}

				if(_onNextTarget != null)
				{
					if(pd.key == _routeTarget.key && pd.key == cc.GetKey())
					{
						foreach(IWDestination d in cc.Destinations)
						{
							if((d.AccessFrom & _routeTarget.entry) > 0 && d.Type == _routeTarget.type)
							{
								_onNextTarget(new object[]{d,_routeTarget,_routeIdx,_route.Count});
								break;
							}
						}
					}
				}

				cc = null;
			}
		}
	}

	/// <summary>
	/// Visited set shared by the lane walks below; each public caller clears it.
	/// </summary>
	Dictionary<TrafficWaypoint,bool> _exitAvailableHelper = new Dictionary<TrafficWaypoint, bool>(32);
	/// <summary>
	/// Finds the side the player entered by following each entry lane that has destinations through
	/// the cell until wp is met, and returns that lane's side, or 0. The visited set is cleared
	/// once per call, so a waypoint already walked from one entry is not walked again from another.
	/// </summary>
	public IWDirection GetCellEntryFromWaypoint(TrafficWaypoint wp,IWCell c)
	{
		c.GetAllTrafficEntries(_roadData,_roadDataCache);

		_exitAvailableHelper.Clear();

		foreach(IWRoadData wd in _roadData)
		{
			if(wd.waypoint == null) continue;
			TrafficWaypoint t = wd.waypoint;
			if(t.Destinations != null && t.Destinations.Length > 0 && _FindCellWaypoint(t,wp,c.Transf))
			{
				return wd.direction;
			}
		}

		return 0;
	}

	/// <summary>
	/// Follows single-destination chains in a loop and recurses on forks; stops with false at a
	/// visited waypoint, at one outside parent, or at one without destinations.
	/// </summary>
	bool _FindCellWaypoint(TrafficWaypoint w,TrafficWaypoint wp,Transform parent)
	{
		while(w != null)
		{
			if(w == wp) return true;

			if(_exitAvailableHelper.ContainsKey(w)) return false;
			_exitAvailableHelper.Add(w,true);

			if(!SSTools.IsParentTransform(w.Transf,parent)) return false;

			if(w.Destinations != null)
			{
				if(w.Destinations.Length > 1)
				{
					foreach(TrafficWaypoint wy in w.Destinations)
					{
						if(_FindCellWaypoint(wy,wp,parent)) return true;
					}
				}
				else if(w.Destinations.Length > 0)
				{
					w = w.Destinations[0];
				}
				else return false;
			}
			else return false;
		}

		return false;
	}

	public static IWDirection GetOppositeDirection(IWDirection exit)
	{
		if(exit == IWDirection.IWNorth) { return IWDirection.IWSouth; }
		if(exit == IWDirection.IWSouth) { return IWDirection.IWNorth; }
		if(exit == IWDirection.IWEast) { return IWDirection.IWWest; }
		if(exit == IWDirection.IWWest) { return IWDirection.IWEast; }
		return 0;
	}

	/// <summary>
	/// The vertical change wins: from 3,3 to 2,4 gives North; from 3,3 to 2,3 gives East, since
	/// east is lower x. Equal points give 0.
	/// </summary>
	public static IWDirection GetExitDirection(int fromX,int fromY,int toX,int toY)
	{
		IWDirection d = 0;
		if(toY > fromY)
		{
			d = IWDirection.IWNorth;
		}
		else if(toY < fromY)
		{
			d = IWDirection.IWSouth;
		}
		else if(toX > fromX)
		{
			d = IWDirection.IWWest;
		}
		else if(toX < fromX)
		{
			d = IWDirection.IWEast;
		}
		return d;
	}

	/// <summary>
	/// Seeds the open list with neighbours reachable from the lanes of the side wp entered by. Each
	/// open side other than the entry counts only if one of its exit lanes can be reached from an
	/// entry lane. Distances are Manhattan distances to _routeTarget, which must be set.
	/// </summary>
	void PreparePathPool(TrafficWaypoint wp,IWCell c)
	{
		IWDirection enter = GetCellEntryFromWaypoint(wp,c);
		TrafficWaypoint[] trafficEntries = null;
		if(enter == IWDirection.IWEast) trafficEntries = c.TrafficEastEntries;
		else if(enter == IWDirection.IWNorth) trafficEntries = c.TrafficNorthEntries;
		else if(enter == IWDirection.IWSouth) trafficEntries = c.TrafficSouthEntries;
		else if(enter == IWDirection.IWWest) trafficEntries = c.TrafficWestEntries;

		IWPathData n = null;

		if(c.IsExit(IWDirection.IWNorth) && enter != IWDirection.IWNorth && IsExitAvailable(trafficEntries,c.TrafficNorthExits,c.Transf))
		{
			n = new IWPathData(c.X,c.Y+1,IWDirection.IWSouth,null);
			n.prev = null;
			n.cd = _cells[n.key];
			n.distance = Math.Abs(_routeTarget.x - n.X) + Math.Abs(_routeTarget.y - n.Y);
			
			_pathPool.Add(n);
			AddVisitedPath(n);
		}
		
		if(c.IsExit(IWDirection.IWSouth) && enter != IWDirection.IWSouth && IsExitAvailable(trafficEntries,c.TrafficSouthExits,c.Transf))
		{
			n = new IWPathData(c.X,c.Y-1,IWDirection.IWNorth,null);
			n.prev = null;
			n.cd = _cells[n.key];
			n.distance = Math.Abs(_routeTarget.x - n.X) + Math.Abs(_routeTarget.y - n.Y);
			
			_pathPool.Add(n);
			AddVisitedPath(n);
		}
		
		if(c.IsExit(IWDirection.IWWest) && enter != IWDirection.IWWest && IsExitAvailable(trafficEntries,c.TrafficWestExits,c.Transf))
		{
			n = new IWPathData(c.X+1,c.Y,IWDirection.IWEast,null);
			n.prev = null;
			n.cd = _cells[n.key];
			n.distance = Math.Abs(_routeTarget.x - n.X) + Math.Abs(_routeTarget.y - n.Y);

			_pathPool.Add(n);
			AddVisitedPath(n);
		}
		
		if(c.IsExit(IWDirection.IWEast) && enter != IWDirection.IWEast && IsExitAvailable(trafficEntries,c.TrafficEastExits,c.Transf))
		{
			n = new IWPathData(c.X-1,c.Y,IWDirection.IWWest,null);
			n.prev = null;
			n.cd = _cells[n.key];
			n.distance = Math.Abs(_routeTarget.x - n.X) + Math.Abs(_routeTarget.y - n.Y);
			
			_pathPool.Add(n);
			AddVisitedPath(n);
		}
	}

	/// <summary>
	/// True if any non-null entry lane leads to any non-null exit lane; the visited set is cleared
	/// for each pair.
	/// </summary>
	public bool IsExitAvailable(TrafficWaypoint[] wps,TrafficWaypoint[] exits,Transform parent)
	{
		foreach(TrafficWaypoint wp in wps)
		{
			if(wp == null) continue;
			foreach(TrafficWaypoint exit in exits)
			{
				if(exit == null) continue;
				_exitAvailableHelper.Clear();
				if(_IsExitAvailable(wp,exit,parent))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Marks a cell and entry side as seen under a key such as "3_4_IWSouth"; adding the same key
	/// twice throws, so Expand checks IsPathVisited first.
	/// </summary>
	void AddVisitedPath(IWPathData pd)
	{
		string key = pd.key + "_" + pd.entry;
		_pathVisited.Add(key,true);
	}

	bool IsPathVisited(string key,IWDirection entry)
	{
		string k = key + "_" + entry;
		return _pathVisited.ContainsKey(k);
	}
	
	/// <summary>
	/// Depth-first over waypoint destinations inside parent. A null destination, or one outside
	/// parent, ends this waypoint's scan with false without trying the destinations after it.
	/// </summary>
	bool _IsExitAvailable(TrafficWaypoint wp,TrafficWaypoint exit,Transform parent)
	{
		if(exit == wp) return true;
		
		if(_exitAvailableHelper.ContainsKey(wp)) return false;
		_exitAvailableHelper.Add(wp,true);
		
		if(wp.Destinations != null)
		{
			foreach(TrafficWaypoint w in wp.Destinations)
			{
				if(exit == w) return true;
				if(w == null) return false;
				if(!SSTools.IsParentTransform(w.Transf,parent)) return false;

				bool b =_IsExitAvailable(w,exit,parent);
				if(b) return b;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Greedy best-first search: each round the pool is sorted by descending distance, and the step
	/// nearest the target by Manhattan distance is taken from the end. On reaching the target from
	/// an allowed side, the prev chain is walked back, each step's exit is set opposite the next
	/// step's entry, and the list is reversed so it runs from the first cell after the start to the
	/// target. Returns null when the pool empties.
	/// </summary>
	List<IWPathData> FindPathToTarget()
	{
		while(_pathPool.size > 0)
		{
			_pathPool.Sort((left,right)=> {
				int ret = right.distance - left.distance;
				return ret;
			});

			IWPathData n = _pathPool[_pathPool.size-1];
			
			_pathPool.RemoveAt(_pathPool.size-1);
			
			if(n.X == _routeTarget.x && n.Y == _routeTarget.y && (_routeTarget.entry & n.entry) > 0)
			{
				List<IWPathData> lst = new List<IWPathData>();
				string s = string.Empty;
				while(n != null)
				{
					if(s.Length > 0) s += ", ";
					s += n.key;
					lst.Add(n);
					if(n.prev != null)
					{
						n.prev.exit = GetOppositeDirection(n.entry);
					}
					n = n.prev;
				}
				Debug.Log("Path: " + s);
				lst.Reverse();
				return lst;
			}

			Expand(n);
		}

		return null;
	}

	/// <summary>
	/// Uses the prefab's lane layout, so unloaded cells can be searched. A neighbour is added for
	/// each open side other than the entry that is reachable from the entry lanes and not yet seen
	/// from that side; the target cell is added only through a side its entry flags allow.
	/// </summary>
	void Expand(IWPathData parent)
	{
		IWCell cell = _prefabs[parent.cd.prefabid].GetComponent<IWCell>();

		TrafficWaypoint[] trafficEntries = null;
		if(parent.entry == IWDirection.IWEast) trafficEntries = cell.TrafficEastEntries;
		else if(parent.entry == IWDirection.IWNorth) trafficEntries = cell.TrafficNorthEntries;
		else if(parent.entry == IWDirection.IWSouth) trafficEntries = cell.TrafficSouthEntries;
		else if(parent.entry == IWDirection.IWWest) trafficEntries = cell.TrafficWestEntries;

		if(cell.IsExit(IWDirection.IWNorth) && parent.entry != IWDirection.IWNorth && IsExitAvailable(trafficEntries,cell.TrafficNorthExits,cell.Transf))
		{
			string nkey = parent.X + "_" + (parent.Y+1);
			if(!IsPathVisited(nkey,IWDirection.IWSouth))
			{
				if(nkey == _routeTarget.key)
				{
					if((_routeTarget.entry & IWDirection.IWSouth) > 0)
					{
						AddNewPathData(parent,parent.X,parent.Y+1,IWDirection.IWSouth);
					}
				}
				else
				{
					AddNewPathData(parent,parent.X,parent.Y+1,IWDirection.IWSouth);
				}
			}
		}
		
		if(cell.IsExit(IWDirection.IWSouth) && parent.entry != IWDirection.IWSouth && IsExitAvailable(trafficEntries,cell.TrafficSouthExits,cell.Transf))
		{
			string nkey = parent.X + "_" + (parent.Y-1);
			if(!IsPathVisited(nkey,IWDirection.IWNorth))
			{
				if(nkey == _routeTarget.key)
				{
					if((_routeTarget.entry & IWDirection.IWNorth) > 0)
					{
						AddNewPathData(parent,parent.X,parent.Y-1,IWDirection.IWNorth);
					}
				}
				else
				{
					AddNewPathData(parent,parent.X,parent.Y-1,IWDirection.IWNorth);
				}
			}
		}
		
		if(cell.IsExit(IWDirection.IWWest) && parent.entry != IWDirection.IWWest && IsExitAvailable(trafficEntries,cell.TrafficWestExits,cell.Transf))
		{
			string nkey = (parent.X+1) + "_" + parent.Y;
			if(!IsPathVisited(nkey,IWDirection.IWEast))
			{
				if(nkey == _routeTarget.key)
				{
					if((_routeTarget.entry & IWDirection.IWEast) > 0)
					{
						AddNewPathData(parent,parent.X+1,parent.Y,IWDirection.IWEast);
					}
				}
				else
				{
					AddNewPathData(parent,parent.X+1,parent.Y,IWDirection.IWEast);
				}
			}
		}
		
		if(cell.IsExit(IWDirection.IWEast) && parent.entry != IWDirection.IWEast && IsExitAvailable(trafficEntries,cell.TrafficEastExits,cell.Transf))
		{
			string nkey = (parent.X-1) + "_" + parent.Y;
			if(!IsPathVisited(nkey,IWDirection.IWWest))
			{
				if(nkey == _routeTarget.key)
				{
					if((_routeTarget.entry & IWDirection.IWWest) > 0)
					{
						AddNewPathData(parent,parent.X-1,parent.Y,IWDirection.IWWest);
					}
				}
				else
				{
					AddNewPathData(parent,parent.X-1,parent.Y,IWDirection.IWWest);
				}
			}
		}
	}

	/// <summary>
	/// Every neighbour reached must have cell data, since _cells is indexed directly.
	/// </summary>
	void AddNewPathData(IWPathData parent,int x,int y,IWDirection entry)
	{
		IWPathData n = new IWPathData(x,y,entry,null);
		n.prev = parent;
		n.cd = _cells[n.key];
		n.distance = Math.Abs(_routeTarget.x - n.X) + Math.Abs(_routeTarget.y - n.Y);
		_pathPool.Add(n);
		AddVisitedPath(n);
	}

	/// <summary>
	/// Tests open sides in the order north, south, east, west and returns the first whose entry
	/// lanes include wp.
	/// </summary>
	public static bool GetCellEntry(IWCell cell,TrafficWaypoint wp,out IWDirection exit)
	{
		if(cell.IsExit(IWDirection.IWNorth) && cell.IsNorthEntry(wp))
		{
			exit = IWDirection.IWNorth;
			return true;
		}
		if(cell.IsExit(IWDirection.IWSouth) && cell.IsSouthEntry(wp))
		{
			exit = IWDirection.IWSouth;
			return true;
		}
		if(cell.IsExit(IWDirection.IWEast) && cell.IsEastEntry(wp))
		{
			exit = IWDirection.IWEast;
			return true;
		}
		if(cell.IsExit(IWDirection.IWWest) && cell.IsWestEntry(wp))
		{
			exit = IWDirection.IWWest;
			return true;
		}
		
		exit = 0;
		return false;
	}

	/// <summary>
	/// Fills the open list with the neighbours reachable from the side w entered by, using a
	/// temporary target at c so each gets distance 1, then restores the real target. The returned
	/// list is the shared _pathPool, so its contents change with the next search.
	/// </summary>
	public BetterList<IWManager.IWPathData> GetAdjacentCells(IWCell c,TrafficWaypoint w)
	{
		IWRouteData rtarget = _routeTarget;

		IWDirection entry = GetCellEntryFromWaypoint(w,c);
		_routeTarget = new IWRouteData(c.X,c.Y,entry);
		_pathVisited.Clear();
		_pathPool.Clear();

		PreparePathPool(w,c);

		_routeTarget = rtarget;
		return _pathPool;
	}	

	void OnDestroy() {
		_instance = null;
	}

	/// <summary>
	/// True when there is no minimap, or when the minimap reports itself ready.
	/// </summary>
	public bool IsReady() {
		return IWMinimap.Instance == null || IWMinimap.Instance.IsReady();
	}

	/// <summary>
	/// Breadth-first search by hop count for up to count cells holding a destination of desttype
	/// that is reachable from the step's entry side. With wp the source cell is the first step, at
	/// distance 0; without it, every open neighbour starts at 1. customCheck gets the asset data
	/// whose idx matches the slot (null if none), and advCheck gets the cell data, that asset data
	/// and the step; either can reject a destination.
	/// </summary>
	public IWRouteData[] FindDestinationRoute(IWCell srccell,TrafficWaypoint wp,IWDestinationType desttype,int count,SSTools.IsCallbackArg customCheck = null, SSTools.IsCallbackArg advCheck = null)
	{
		bool isCheck = customCheck != null || advCheck != null;

		_pathPool.Clear();
		_pathVisited.Clear();
		_pathVisited.Add(srccell.GetKey(),true);

		IWPathData pd = null; 
		if(wp != null)
		{
			pd = new IWPathData(srccell.X,srccell.Y,GetCellEntryFromWaypoint(wp,srccell),_cells[srccell.GetKey()]);
			pd.distance = 0;
			pd.prev = null;
			_pathPool.Add(pd);
		}
		else
		{
			/** EAST = West Cell,WEST = East Cell,NORTH = South Cell, SOUTH = North Cell */			
			if(srccell.IsExit(IWDirection.IWEast))
			{
				pd = new IWPathData(srccell.X-1,srccell.Y,IWDirection.IWWest,null);
				pd.prev = null;
				pd.cd = _cells[pd.key];
				pd.distance = 1;
				
				_pathPool.Add(pd);
				AddVisitedPath(pd);
			}
			
			if(srccell.IsExit(IWDirection.IWNorth))
			{
				pd = new IWPathData(srccell.X,srccell.Y+1,IWDirection.IWSouth,null);
				pd.prev = null;
				pd.cd = _cells[pd.key];
				pd.distance = 1;
				_pathPool.Add(pd);
				AddVisitedPath(pd);
			}
			
			if(srccell.IsExit(IWDirection.IWSouth))
			{
				pd = new IWPathData(srccell.X,srccell.Y-1,IWDirection.IWNorth,null);
				pd.prev = null;
				pd.cd = _cells[pd.key];
				pd.distance = 1;
				
				_pathPool.Add(pd);
				AddVisitedPath(pd);
			}
			
			if(srccell.IsExit(IWDirection.IWWest))
			{
				pd = new IWPathData(srccell.X+1,srccell.Y,IWDirection.IWEast,null);
				pd.prev = null;
				pd.cd = _cells[pd.key];
				pd.distance = 1;
				
				_pathPool.Add(pd);
				AddVisitedPath(pd);
			}
		}

		// A far-off dummy target keeps Expand from treating any real cell as the goal; the
		// distances it gives are replaced by hop counts below.
		_routeTarget = new IWRouteData(1000000,1000000,0);
		List<IWRouteData> rl = new List<IWRouteData>();

		while(_pathPool.Count > 0)
		{
			_pathPool.Sort((left,right)=> {
				int ret = right.distance - left.distance;
				return ret;
			});

			pd = _pathPool[_pathPool.Count-1];
			_pathPool.RemoveAt(_pathPool.Count-1);
			
			IWCellData cd = pd.cd;

			bool ignore = false;
			// Cells that already gave a route are skipped, but a cell with two matching slots
			// yields two routes on its first visit.
			foreach(IWRouteData rd in rl)
			{
				if(rd.celldata == cd) { ignore = true; break; }
			}
			if(ignore) continue;

			if(cd.destinations)
			{
				GameObject go = _prefabs[cd.prefabid];
				IWCell cell = go.GetComponent<IWCell>(); 

				for(int i = 0; i < cd.destassets.Count;i++)
				{
					if(cd.destassets[i] < 0) continue;
					if(cell.Destinations.Length <= i) break; 
					IWDestination dest = cell.Destinations[i];
					if((dest.AccessFrom & pd.entry) > 0 && dest.Type == desttype)
					{
						if(isCheck)
						{
							IWAssetData cd0 = null;
							for(int j = 0; j < cd.assets.Count;j++)
							{
								IWAssetData asset = cd.assets[j];
								if(asset.idx == cd.destassets[i])
								{
									cd0 = asset;
									break;
								}
							}
							
							if(customCheck != null)
								if(!customCheck(cd0)) { continue; }
			
							if(advCheck != null)
								if(!advCheck(new object[] { cd,cd0,pd })) { continue; }
						}
						
						// Result routes accept every entry side.
						IWRouteData rd = new IWRouteData(pd.X,pd.Y,IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest | IWDirection.IWEast);
						rd.celldata = cd;
						rd.type = desttype;
						rd.visitcount = 0;

						List<IWPathData> lst0 = new List<IWPathData>();
						IWPathData x = pd;
						while(x != null)
						{
							lst0.Add(x);
							IWPathData xx = x;
							x = x.prev;
							if(x != null)
								x.exit = GetOppositeDirection(xx.entry);
						}
						lst0.Reverse();
						rd.path = new BetterList<IWPathData>();
						for(int j = 0;j < lst0.Count;j++)
						{
							IWPathData pd0 = lst0[j];
							rd.path.Add(pd0);
						}
						rl.Add(rd);

						// If count is never reached, the whole reachable map is searched and every
						// match is returned.
						if(rl.Count == count)
						{
							_routeTarget = null;
							return rl.ToArray();
						}
					}
				}
			}
			
			Expand(pd);
			// Expand appends children at the end, so scanning back while prev is this step
			// relabels exactly those children with this step's distance plus one.
			for(int i = _pathPool.Count-1;i >= 0;i--)
			{
				IWPathData t = _pathPool[i];
				if(t.prev == pd)
				{
					t.distance = pd.distance + 1;
				}
				else break;
			}
		}

		_routeTarget = null;
		return rl.ToArray();
	}

	/// <summary>
	/// Random walk from the spawn waypoint that collects destinationCount destinations of the given
	/// type, with minDestDistance cells walked between picks. The first step is the neighbour the
	/// spawn lane exits to. Each route's path runs from the previous stop to its destination. Needs
	/// InitializeSpawn first, since it reads the spawn waypoint and cell.
	/// </summary>
	public void BuildRoute(int destinationCount,IWDestinationType type = IWDestinationType.IWDestination1,int minDestDistance = 0)
	{
		_routeIdx = 0;
		_routeTarget = null;
		TrafficWaypoint w1 = _spawnWaypoint;

		int index = SpawnCell.IndexOf("_");
		int x = int.Parse(SpawnCell.Substring(0,index));
		int y = int.Parse(SpawnCell.Substring(index+1));
		int dcount = destinationCount;

		List<IWRouteData> r = new List<IWRouteData>();
		IWCellData c = _cells[SpawnCell];
		IWRouteData w2 = new IWRouteData();
		w2.celldata = c;
		w2.x = x;
		w2.y = y;
		w2.key = SpawnCell;

		IWRoadData wfe = FindCellExit(w1,c.cell);
		if(wfe.direction == IWDirection.IWEast)
		{
			w2 = new IWRouteData(x-1,y,IWDirection.IWWest);
		}
		else if(wfe.direction == IWDirection.IWNorth)
		{
			w2 = new IWRouteData(x,y+1,IWDirection.IWSouth);
		}
		else if(wfe.direction == IWDirection.IWSouth)
		{
			w2 = new IWRouteData(x,y-1,IWDirection.IWNorth);
		}
		else if(wfe.direction == IWDirection.IWWest)
		{
			w2 = new IWRouteData(x+1,y,IWDirection.IWEast);
		}

		BetterList<IWPathData> lst0 = new BetterList<IWPathData>();
		w2.visitcount = 1;
		w2.celldata = _cells[w2.key];
		IWPathData pd = new IWPathData(w2.x,w2.y,w2.entry,w2.celldata);
		IWPathData pd0 = new IWPathData(x,y,GetCellEntryFromWaypoint(w1,c.cell),c);
		pd0.exit = GetOppositeDirection(pd.entry);
		lst0.Add(pd0);
		lst0.Add(pd);

		int freq = minDestDistance;
		// The first neighbour counts as one step already walked.
		if(minDestDistance > 0) minDestDistance--;
		// The first step is stored with one visit, so returns to it are counted.
		_routeVisited.Add(w2.RouteKey,w2);
		// the walk gives up after sixteen steps per map cell without a destination of the type
		int steps = 0;
		while(dcount > 0 && steps++ < _cells.Count * 16)
		{
			c = w2.celldata;
			GameObject go = _prefabs[c.prefabid];
			IWCell cell = go.GetComponent<IWCell>();
			// Destinations count only once the spacing counter has run out; after a pick it resets
			// to the original minDestDistance.
			if(c.destinations && minDestDistance == 0)
			{
				for(int i = 0; i < c.destassets.Count;i++)
				{
					if(c.destassets[i] < 0) continue;
					if(cell.Destinations.Length <= i) break;
					IWDestination dest = cell.Destinations[i];
					if((dest.AccessFrom & w2.entry) > 0 && dest.Type == type)
					{
						w2.type = dest.Type;

						dcount--;
						w2.path = lst0;
						// The next leg starts at this destination cell.
						lst0 = new BetterList<IWPathData>();
						lst0.Add(pd);
						r.Add(w2);
						minDestDistance = freq;
						steps = 0;
						break;
					}
				}
				if(dcount == 0) { break; }
			}

			IWRouteData w22 = GetNextRouteCell(w2,cell);
			pd.exit = GetOppositeDirection(w22.entry);
			pd = new IWPathData(w22.x,w22.y,w22.entry,null);
			pd.cd = w22.celldata;

			// If the new step repeats a cell and side already in this leg, the leg is cut back to
			// before it, so the path holds no loop: steps A,B,C followed by B give A,B.
			for(int i = 0;i < lst0.Count; i++)
			{
				IWPathData pd1 = lst0[i];
				if(pd1.X == pd.X && pd1.Y == pd.Y && pd1.entry == pd.entry)
				{
					for(int j = lst0.Count - 1;j >= i; j--)
					{
						lst0.RemoveAt(j);
					}
					break;
				}
			}
			lst0.Add(pd);

			w2 = w22;
			if(minDestDistance > 0) minDestDistance--;
		}
		
		_routeVisited.Clear();
		_route = r;
		string l = string.Empty;
		foreach(IWRouteData rd in _route)
		{
			if(l.Length > 0) l += ",\n";
			l += rd.ToString();
		}
		Debug.Log(l);
	}

	/// <summary>
	/// Lists the neighbours reachable from rd's entry lanes, excluding its entry side, and picks at
	/// random among the least visited: visit counts 0,0,2 leave the first two as choices. Sets
	/// rd.exit, counts a visit on the pick and stores it. The cell must have at least one such
	/// neighbour, and that neighbour must have data in _cells.
	/// </summary>
	IWRouteData GetNextRouteCell(IWRouteData rd, IWCell c)
	{
		/* calc entry */
		BetterList<IWRouteData> options = new BetterList<IWRouteData>();

		TrafficWaypoint[] trafficEntries = null;
		if(rd.entry == IWDirection.IWEast) trafficEntries = c.TrafficEastEntries;
		else if(rd.entry == IWDirection.IWNorth) trafficEntries = c.TrafficNorthEntries;
		else if(rd.entry == IWDirection.IWSouth) trafficEntries = c.TrafficSouthEntries;
		else if(rd.entry == IWDirection.IWWest) trafficEntries = c.TrafficWestEntries;
		
		if(c.IsExit(IWDirection.IWNorth) && rd.entry != IWDirection.IWNorth && IsExitAvailable(trafficEntries,c.TrafficNorthExits,c.Transf))
		{
			options.Add(GetRouteData(rd.x,rd.y+1,IWDirection.IWSouth));
		}
		
		if(c.IsExit(IWDirection.IWSouth) && rd.entry != IWDirection.IWSouth && IsExitAvailable(trafficEntries,c.TrafficSouthExits,c.Transf))
		{
			options.Add(GetRouteData(rd.x,rd.y-1,IWDirection.IWNorth));
		}
		
		if(c.IsExit(IWDirection.IWWest) && rd.entry != IWDirection.IWWest && IsExitAvailable(trafficEntries,c.TrafficWestExits,c.Transf))
		{
			options.Add(GetRouteData(rd.x+1,rd.y,IWDirection.IWEast));
		}
		
		if(c.IsExit(IWDirection.IWEast) && rd.entry != IWDirection.IWEast && IsExitAvailable(trafficEntries,c.TrafficEastExits,c.Transf))
		{
			options.Add(GetRouteData(rd.x-1,rd.y,IWDirection.IWWest));
		}

		options.Sort((IWRouteData x,IWRouteData y)=> {
			return x.visitcount - y.visitcount;
		});

		int m = options[0].visitcount;
		int i = 1;
		for(int j = 1; j < options.Count;j++)
		{
			if(options[j].visitcount <= m)
			{
				i = j + 1;
				continue;
			}
			else { break; }
		}
		IWRouteData o = options[UnityEngine.Random.Range(0,i)];
		if(o.entry == IWDirection.IWEast)
		{
			rd.exit = IWDirection.IWWest;
		}
		else if(o.entry == IWDirection.IWNorth)
		{
			rd.exit = IWDirection.IWSouth;
		}
		else if(o.entry == IWDirection.IWSouth)
		{
			rd.exit = IWDirection.IWNorth;
		}
		else if(o.entry == IWDirection.IWWest)
		{
			rd.exit = IWDirection.IWEast;
		}
		o.visitcount++;
		
		if(!_routeVisited.ContainsKey(o.RouteKey))
		{
			_routeVisited.Add(o.RouteKey,o);
		}

		o.celldata = _cells[o.key];

		return o;
	}

	/// <summary>
	/// Returns the stored record for this cell and entry side so that its visit count carries over;
	/// otherwise returns a fresh record with no visits, which GetNextRouteCell stores if picked.
	/// </summary>
	IWRouteData GetRouteData(int x,int y,IWDirection ent)
	{
		string k = x + "_" + y + "_" + ent;
		if(_routeVisited.ContainsKey(k))
		{
			return _routeVisited[k];
		}
		return new IWRouteData(x,y,ent);
	}

	/// <summary>
	/// Scratch lists handed to the cell's GetAllTraffic methods and read right after them; several
	/// methods share them.
	/// </summary>
	BetterList<IWRoadData> _roadData = new BetterList<IWRoadData>();
	BetterList<IWRoadData> _roadDataCache = new BetterList<IWRoadData>();
	HashSet<TrafficWaypoint> _exitVisited = new HashSet<TrafficWaypoint>();
	/// <summary>
	/// Follows wp's destinations depth first until one of them is an exit lane of the cell, and
	/// returns that lane's record, or null if none is reached; _exitVisited stops cycles.
	/// </summary>
	IWRoadData FindCellExit(TrafficWaypoint wp,IWCell cell)
	{
		cell.GetAllTrafficExits(_roadData,_roadDataCache);
		_exitVisited.Clear();
		return _FindCellExit(wp);
	}

	IWRoadData _FindCellExit(TrafficWaypoint wp)
	{
		if(!_exitVisited.Add(wp)) { return null; }
		foreach(IWRoadData w in _roadData)
		{
			if(w.waypoint == wp) { return w; }
		}

		foreach(TrafficWaypoint w in wp.Destinations)
		{
			IWRoadData wd = _FindCellExit(w);
			if(wd != null) { return wd; }
		}

		return null;
	}
}
