/*
 * Lets the player build a bus route on the minimap, cell by cell, and turns it into leg data for
 * the IW manager. Show moves the minimap into this builder and stores an optional saved route. The
 * first Update after the map is ready then either offers start cells (OnNewRoute) or rebuilds the
 * saved route (LoadRoute). Each pick grows a chain of CellRouteData linked by Next and Prev from
 * _start. OnFinishRoute cuts the chain back to its last bus stop, BuildIWRoute splits it into one
 * leg per stop, and OnPlay hands the legs on before Hide restores the minimap.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Route builder.
/// </summary>
public class RouteMaker : MonoBehaviour
{
	public UILabel HintText;
	public UIButton FinishRouteBtn;
	public UIButton NewRouteBtn;
	public UIButton PlayBtn;
	public UIButton ExitBtn;
	public UILabel DistanceLabel;
	public UILabel BusStopsLabel;
	public GameObject MinimapContainer;
	public GameObject CellHighlightPrefab;
	public GameObject CellRouteStartPrefab;
	public GameObject CellRouteFinishPrefab;
	public GameObject CellRoutePrefab;
	public GameObject BusStopIconPrefab;
	public UIPanel Minimap;
	public Transform MinimapParent;

	private IWMinimap _mm;
	private IWPlayer _iwp;
	private IWManager _iw;
	/// <summary>
	/// Cells added after the start; each counts as 108 m on the distance label, and finishing needs
	/// at least 3.
	/// </summary>
	private int _distance;
	/// <summary>
	/// Selected cells whose Stop flag is set.
	/// </summary>
	private int _busstops;
	/// <summary>
	/// Set once the route's end is fixed, so OnFinishRoute skips re-marking the end and only
	/// finalises.
	/// </summary>
	private bool _finished;
	/// <summary>
	/// Minimap panel and parent as they were before Show, put back by Hide.
	/// </summary>
	private UIPanel _minimap;
	private Transform _minimapParent;
	private GameObject _IWPlayerObject;
	/// <summary>
	/// Map shift found when the builder opens; Update applies its negation and Hide restores it.
	/// </summary>
	private Vector3 _shift = Vector3.zero;
	private Vector3 _routemapPosition;
	/// <summary>
	/// Head of the route chain; Reset walks its Next links to destroy each cell's marker.
	/// </summary>
	private CellRouteData _start;
	/// <summary>
	/// Encoded cell ids read by DecodeCell; null or fewer than two ids means a new route is built
	/// instead.
	/// </summary>
	private BetterList<int> _savedRoute;
	/// <summary>
	/// Highlight buttons currently offered for selection, each also registered with UIHelper.
	/// </summary>
	private BetterList<GameObject> _cellui = new BetterList<GameObject>();
	private BetterList<GameObject> _busstopui = new BetterList<GameObject>();

	/// <summary>
	/// One entry per leg, filled by BuildIWRoute.
	/// </summary>
	private List<IWManager.IWRouteData> _route = new List<IWManager.IWRouteData>();

	void Start()
	{
		UIEventListener.Get(MinimapContainer).onDrag += OnDrag;
	}
	
	// Update is called once per frame
	void Update()
	{
		// _mm is assigned in Show, which also activates this object; the block runs once per
		// opening because Show(true) makes the map visible.
		if (_mm.IsReady() && !_mm.IsVisible())
		{
			_shift = _mm.GetMapShift();
			_mm.SetMapShift(-_shift);
			_mm.Show(true);
			_mm.ShowArrow(false);
			// Midpoint of the map bounds, e.g. MinX 2 and MaxX 10 give mx = 10 - 4 = 6; world X
			// takes the cell Y and world Z the cell X, at 108 units per cell.
			int mx = _mm.MaxX - (_mm.MaxX - _mm.MinX) / 2;
			int my = _mm.MaxY - (_mm.MaxY - _mm.MinY) / 2;
			_routemapPosition = new Vector3(my * 108.0f, 0.0f, mx * 108.0f);
			_IWPlayerObject = new GameObject("__RouteMakerPlayerObject__");
			_IWPlayerObject.transform.position = _routemapPosition;
			_IWPlayerObject.transform.rotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
			_iwp = _IWPlayerObject.AddComponent<IWPlayer>();
			NewRouteBtn.isEnabled = true;
			if (_savedRoute == null || _savedRoute.Count == 0)
				OnNewRoute();
			else
				LoadRoute();
			StartCoroutine(InitializeUIHelper());
		}
	}

	IEnumerator InitializeUIHelper()
	{
		// Waits two frames so the widgets spawned during Update exist before UIHelper registers
		// everything under this transform.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		UIHelper.Instance.AddAll(transform, true);
		yield break;
	}

	void OnDrag(GameObject go, Vector2 delta)
	{
		// Moves the helper object against the drag along its own axes, which are turned 90 degrees
		// about Y, and keeps the new spot.
		_iwp.Transf.Translate(-delta.x, 0.0f, -delta.y);
		_routemapPosition = _iwp.Transf.position;
	}

	/// <summary>
	/// Resets the builder data.
	/// </summary>
	private void Reset()
	{
		// Destroys each marker along the chain; the loop ends with _start null.
		while (_start != null)
		{
			DestroyObject(_start.GO);
			_start = _start.Next;
		}
		ClearCellUI();
		ClearBusStopUI();
		_route.Clear();
		_distance = 0;
		_busstops = 0;
		BusStopsLabel.text = _busstops.ToString();
		DistanceLabel.text = (_distance * 108).ToString() + "m";
		FinishRouteBtn.isEnabled = false;
		_finished = false;
		PlayBtn.isEnabled = _finished;
		FinishRouteBtn.isEnabled = false;
		_savedRoute = null;
	}

	/// <summary>
	/// Removes the cell UI.
	/// </summary>
	private void ClearCellUI()
	{
		for (int i = 0; i < _cellui.Count; ++i)
		{
			GameObject go = _cellui[i];
			// Highlights are registered with UIHelper, so they are unregistered before being
			// destroyed; bus stop icons never are.
			UIHelper.Instance.Remove(go);
			DestroyObject(go);
		}
		_cellui.Clear();
	}

	/// <summary>
	/// Removes the stos icons.
	/// </summary>
	private void ClearBusStopUI()
	{
		for (int i = 0; i < _busstopui.Count; ++i)
		{
			GameObject go = _busstopui[i];
			DestroyObject(go);
		}
		_busstopui.Clear();
	}

	public void Show(BetterList<int> route)
	{
		_mm = IWMinimap.Instance;
		_iw = IWManager.Instance;

		FinishRouteBtn.isEnabled = false;
		NewRouteBtn.isEnabled = false;
		PlayBtn.isEnabled = false;
		_minimapParent = _mm.MinimapParent;
		_minimap = _mm.MinimapPanel;
		// Moves the minimap into this builder's panel; the original panel and parent were saved
		// just above for Hide.
		_mm.ChangeParents(Minimap, MinimapParent);
		_savedRoute = route;
		gameObject.SetActive(true);
	}

	public void OnNewRoute()
	{
		Reset();

		// create all IW cell highlights
		
		foreach (string key in _iw.Cells.Keys)
		{
			// Keys have the form "x_y", e.g. "3_-5" gives x 3 and y -5.
			IWCellData cd = _iw.Cells[key];
			var splitPoint = key.IndexOf("_");
			int x = Convert.ToInt32(key.Substring(0, splitPoint));
			int y = Convert.ToInt32(key.Substring(splitPoint + 1));

			bool busstopicon = false;

			GameObject prefab = _iw.Prefabs[cd.prefabid];
			IWCell iwc = prefab.GetComponent<IWCell>();
			// Cells with an altitude offset are never offered as start cells.
			if (iwc.AltitudeOffset != 0)
				continue;

			// A cell holding a bus stop destination gets a stop icon at that asset's position and
			// is not offered as a start.
			if (cd.destinations)
			{
				for (int i = 0; i < cd.destassets.Count; ++i)
				{
					IWDestination dest = iwc.Destinations[i];
					if (dest.Type == IWDestinationType.IWDestination1)
					{
						// bus stop so we won't build over it
						foreach (IWAssetData ad in cd.assets)
						{
							if (ad.idx == cd.destassets[i])
							{
								GameObject bsGO = (GameObject)Instantiate(BusStopIconPrefab);
								_mm.AddMinimapElement(x, y, ad.pos1, ad.pos0, bsGO);
								_busstopui.Add(bsGO);
								busstopicon = true;
								break;
							}
						}
					}
				}
			}
			
			if (busstopicon)
				continue;

			// Only cells with at most two exits that never pair north or south with east or west
			// pass, i.e. straight pieces and dead ends; e.g. exits north and east fail the first
			// corner test.
			int exits = 0;

			if (iwc.IsExit(IWDirection.IWNorth))
				++exits;
			if (iwc.IsExit(IWDirection.IWSouth))
				++exits;
			if (iwc.IsExit(IWDirection.IWWest))
				++exits;
			if (iwc.IsExit(IWDirection.IWEast))
				++exits;
			if (exits > 2)
				continue;
			
			if (iwc.IsExit(IWDirection.IWNorth))
			{
				if (iwc.IsExit(IWDirection.IWEast) || iwc.IsExit(IWDirection.IWWest))
					continue;
			}
			if (iwc.IsExit(IWDirection.IWSouth))
			{
				if (iwc.IsExit(IWDirection.IWEast) || iwc.IsExit(IWDirection.IWWest))
					continue;
			}
			
			if (iwc.IsExit(IWDirection.IWWest))
			{
				if (iwc.IsExit(IWDirection.IWNorth) || iwc.IsExit(IWDirection.IWSouth))
					continue;
			}
			if (iwc.IsExit(IWDirection.IWWest))
			{
				if (iwc.IsExit(IWDirection.IWNorth) || iwc.IsExit(IWDirection.IWSouth))
					continue;
			}

			GameObject go = (GameObject)Instantiate(CellHighlightPrefab);
			// Entry North is a placeholder; OnRouteCellSelected replaces the start's entry once
			// its exit is known.
			go.GetComponent<Tag>().ObjectValue = new CellRouteData(cd, x, y, iwc, IWDirection.IWNorth, go);
			go.GetComponent<UIButton>().onClick.Add(new EventDelegate(OnStartCellSelected));
			_mm.AddMinimapElement(x, y, 0, 0, go);
			_cellui.Add(go);
			UIHelper.Instance.AddWidget(go.GetComponent<UIWidget>());
		}
	}

	void OnStartCellSelected()
	{
		// Clearing removes every highlight, the clicked one included, so a separate start marker
		// is spawned.
		CellRouteData cd = UIButton.current.GetComponent<Tag>().ObjectValue as CellRouteData;
		// clear other cells
		ClearCellUI();
		
		HintText.text = "Place your route!";
		// spawn start icon and mark as start
		GameObject go = (GameObject)Instantiate(CellRouteStartPrefab);
		cd.GO = go;
		go.GetComponent<Tag>().ObjectValue = cd;
		_mm.AddMinimapElement(cd.X, cd.Y, 0, 0, go);
		_start = cd;

		IWCell c = cd.Cell;
		// Neighbour offsets: north is Y+1, south Y-1, west X+1, east X-1, and the neighbour is
		// entered from the opposite side. Exits of the start are offered without the traffic check
		// used later.
		if (c.IsExit(IWDirection.IWNorth))
			SpawnHighlightCell(cd.X, cd.Y + 1, cd, IWDirection.IWSouth);
		if (c.IsExit(IWDirection.IWSouth))
			SpawnHighlightCell(cd.X, cd.Y - 1, cd, IWDirection.IWNorth);
		if (c.IsExit(IWDirection.IWWest))
			SpawnHighlightCell(cd.X + 1, cd.Y, cd, IWDirection.IWEast);
		if (c.IsExit(IWDirection.IWEast))
			SpawnHighlightCell(cd.X - 1, cd.Y, cd, IWDirection.IWWest);
	}

	/// <summary>
	/// Offers each exit of crd except the side it was entered by, and only if the manager reports
	/// it reachable from the traffic entries on that side; returns how many neighbours were
	/// actually highlighted, 0 ending the route.
	/// </summary>
	private int SpawnAdjescentCells(CellRouteData crd)
	{
		IWCell iwc = crd.Cell;
		IWDirection incoming = crd.Entry;
		TrafficWaypoint[] checkEntries = null;
		int found = 0;
		
		if (incoming == IWDirection.IWEast) checkEntries = iwc.TrafficEastEntries;
		else if (incoming == IWDirection.IWNorth) checkEntries = iwc.TrafficNorthEntries;
		else if (incoming == IWDirection.IWSouth) checkEntries = iwc.TrafficSouthEntries;
		else if (incoming == IWDirection.IWWest) checkEntries = iwc.TrafficWestEntries;

		if (iwc.IsExit(IWDirection.IWNorth) && incoming != IWDirection.IWNorth)
			if (_iw.IsExitAvailable(checkEntries, iwc.TrafficNorthExits, iwc.Transf))
				if (SpawnHighlightCell(crd.X, crd.Y + 1, crd, IWDirection.IWSouth))
					++found;
		if (iwc.IsExit(IWDirection.IWSouth) && incoming != IWDirection.IWSouth)
			if (_iw.IsExitAvailable(checkEntries, iwc.TrafficSouthExits, iwc.Transf))
				if (SpawnHighlightCell(crd.X, crd.Y - 1, crd, IWDirection.IWNorth))
					++found;
		if (iwc.IsExit(IWDirection.IWWest) && incoming != IWDirection.IWWest)
			if (_iw.IsExitAvailable(checkEntries, iwc.TrafficWestExits, iwc.Transf))
				if (SpawnHighlightCell(crd.X + 1, crd.Y, crd, IWDirection.IWEast))
					++found;
		if (iwc.IsExit(IWDirection.IWEast) && incoming != IWDirection.IWEast)
			if (_iw.IsExitAvailable(checkEntries, iwc.TrafficEastExits, iwc.Transf))
				if (SpawnHighlightCell(crd.X - 1, crd.Y, crd, IWDirection.IWWest))
					++found;

		return found;
	}
	
	/// <summary>
	/// Spawns the hightlight cell.
	/// </summary>
	/// <returns><c>true</c>, if highlight cell was spawned, <c>false</c> otherwise.</returns>
	private bool SpawnHighlightCell(int x, int y, CellRouteData crd, IWDirection entry)
	{
		// check if this cell was already visited
		CellRouteData c = crd;
		// Walks back through Prev so the route never revisits a cell, including the one it just
		// came from.
		while (c != null)
		{
			if (c.X == x && c.Y == y)
				return false;
			c = c.Prev;
		}

		IWCellData iwd = _iw.Cells[x.ToString() + "_" + y.ToString()];
		GameObject go = (GameObject)Instantiate(CellHighlightPrefab);
		CellRouteData cr = new CellRouteData(iwd, x, y, _iw.Prefabs[iwd.prefabid].GetComponent<IWCell>(), entry, go);
		cr.Prev = crd;

		// The cell becomes a stop only when a bus stop destination is reached from the side the
		// route enters by.
		if (iwd.destinations)
		{
			for (int i = 0; i < iwd.destassets.Count; ++i)
			{
				IWDestination dest = cr.Cell.Destinations[i];
				if (dest.AccessFrom == entry)
					if (dest.Type == IWDestinationType.IWDestination1)
						foreach (IWAssetData ad in iwd.assets)
							if (ad.idx == iwd.destassets[i])
							{
								cr.Stop = true;
								break;
							}
				if (cr.Stop)
					break;
			}
		}
		go.GetComponent<Tag>().ObjectValue = cr;

		go.GetComponent<UIButton>().onClick.Add(new EventDelegate(OnRouteCellSelected));
		_mm.AddMinimapElement(x, y, 0, 0, go);
		_cellui.Add(go);
		UIHelper.Instance.AddWidget(go.GetComponent<UIWidget>());
		return true;
	}

	void OnRouteCellSelected()
	{
		// Its Prev was set when this cell was highlighted.
		CellRouteData cd = UIButton.current.GetComponent<Tag>().ObjectValue as CellRouteData;
		// clear other cells
		ClearCellUI();
		
		// cell clicked, check to get other cells
		cd.Prev.Next = cd;
		// The previous cell leaves through the side opposite this cell's entry, e.g. entering from
		// East means the previous cell exits West.
		cd.Prev.Exit = IWManager.GetOppositeDirection(cd.Entry);
		if (cd.Prev == _start)
			_start.Entry = IWManager.GetOppositeDirection(_start.Exit);

		CellRouteData cr = cd.Prev;
		UISprite[] scs = cr.GO.GetComponentsInChildren<UISprite>(true);
		// Markers carry two sprites; the second is an arrow pointing east at 0 degrees, turned to
		// 90 for north, 180 for west and 270 for south, and it replaces the first.
		if (scs.Length == 2)
		{
			UISprite s = scs[1];
			if (cr.Exit == IWDirection.IWWest)
				s.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
			else if (cr.Exit == IWDirection.IWNorth)
				s.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
			else if (cr.Exit == IWDirection.IWSouth)
				s.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 270.0f);
			s.gameObject.SetActive(true);
			scs[0].enabled = false;
		}
		++_distance;
		DistanceLabel.text = (_distance * 108).ToString() + "m";
		if (cd.Stop)
		{
			++_busstops;
			BusStopsLabel.text = _busstops.ToString();
		}
		// try to spawn new adjecent cells
		if (SpawnAdjescentCells(cd) == 0)
		{
			// nothing left
			if (_busstops == 0)
				HintText.text = "Route incomplete - no bus stops!";
			else
				HintText.text = "Route finished - no more cells available!";
			// No way on: the chain is cut back to its last stop, which gets the finish marker.
			// OnFinishRoute then runs with _finished set, so it only finalises, and returns early
			// without stops or with fewer than 3 cells.
			cd = FixFinishRoute(cd);
			if (cd != null)
			{
				GameObject go = (GameObject)Instantiate(CellRouteFinishPrefab);
				cd.GO = go;
				go.GetComponent<Tag>().ObjectValue = cd;
				_mm.AddMinimapElement(cd.X, cd.Y, 0, 0, go);
			}
			_finished = true;
			OnFinishRoute();
		}
		else
		{
			GameObject go = (GameObject)Instantiate(CellRoutePrefab);
			cd.GO = go;
			go.GetComponent<Tag>().ObjectValue = cd;
			_mm.AddMinimapElement(cd.X, cd.Y, 0, 0, go);
			// Manual finishing needs the same limits OnFinishRoute checks: at least one stop and
			// three cells.
			FinishRouteBtn.isEnabled = _busstops > 0 && _distance > 2;
		}
	}

	/// <summary>
	/// Finishs the route no mater if there are cells to spawn or not.
	/// </summary>
	public void OnFinishRoute()
	{
		// Called by the button or by the builder, it needs a start, at least one stop and at least
		// 3 added cells.
		if (_start == null)
			return;
		if (_busstops < 1)
			return;
		if (_distance < 3)
			return;
		if (!_finished)
		{
			// Finds the last cell, removes its marker and cuts the chain back to the last stop,
			// which gets the finish marker.
			_finished = true;
			CellRouteData cr = _start;
			while (cr.Next != null)
				cr = cr.Next;

			DestroyObject(cr.GO);
			cr = FixFinishRoute(cr);
			GameObject go = (GameObject)Instantiate(CellRouteFinishPrefab);
			cr.GO = go;
			go.GetComponent<Tag>().ObjectValue = cr;
			_mm.AddMinimapElement(cr.X, cr.Y, 0, 0, go);
			HintText.text = "Route finished!";
			AchievementManager.Instance.SetProgress("route", true);
		}
		ClearBusStopUI();
		ClearCellUI();
		PlayBtn.isEnabled = _busstops > 0 && _distance > 2;
		FinishRouteBtn.isEnabled = false;
		BuildIWRoute();
	}

	/// <summary>
	/// Builds the IW route.
	/// </summary>
	private void BuildIWRoute()
	{
		// Each stop closes a leg whose path runs from the previous leg's end, or the start, to the
		// stop, both included; the final cell closes the last leg. E.g. S-A-B(stop)-C-D(stop)
		// gives leg B with path S,A,B and leg D with path B,C,D.
		CellRouteData start = _start, first = _start;
		_route.Clear(); // just to be sure
		while (start.Next != null)
		{
			if (start.Stop)
			{
				_route.Add(CreateRouteData(start, first));
				if (start.Next != null)
					first = start;
				else
					first = null;
			}
			start = start.Next;
		}

		_route.Add(CreateRouteData(start, first));
	}

	private IWManager.IWRouteData CreateRouteData(CellRouteData crd, CellRouteData pathStart)
	{
		IWManager.IWRouteData rd = new IWManager.IWRouteData(crd.X, crd.Y, crd.Entry);
		rd.celldata = crd.CD;
		rd.pathidx = 0;
		rd.type = IWDestinationType.IWDestination1;
		rd.exit = crd.Exit;
		BetterList<IWManager.IWPathData> list = new BetterList<IWManager.IWPathData>();
		// A null pathStart leaves the path empty; otherwise the walk stops after crd.
		for (CellRouteData path = pathStart; path != null; path = path.Next)
		{
			IWManager.IWPathData pd = new IWManager.IWPathData(path.X, path.Y, path.Entry, path.CD);
			pd.exit = path.Exit;
			list.Add(pd);
			if (path == crd)
				break;
		}
		rd.path = list;
		return rd;
	}

	/// <summary>
	/// Rebuilds legs from saved ids without spawning UI, so Show is not needed; state is reset
	/// afterwards, and a copy is returned because _route is cleared.
	/// </summary>
	public List<IWManager.IWRouteData> ConvertToIWRoute(BetterList<int> save)
	{
		_iw = IWManager.Instance;
		_savedRoute = save;
		LoadRoute(false);
		BuildIWRoute();
		List<IWManager.IWRouteData> copy = new List<IWManager.IWRouteData>(_route);
		_route.Clear();
		_savedRoute = null;
		_start = null;
		_distance = 0;
		_busstops = 0;
		return copy;
	}

	/// <summary>
	/// Destroyes the references to objects in route after route's end. Basically controlled mess.
	/// </summary>
	/// <param name="end">End.</param>
	private CellRouteData FixFinishRoute(CellRouteData end)
	{
		// Walks back from end, destroying markers, until the first cell marked as a stop, whose
		// marker also goes and whose Next is cut so the chain ends there. E.g. S-A-B(stop)-C-D
		// from D returns B. Returns null if no stop is found.
		if (end == null)
			return null;
		CellRouteData cr = end;
		while (cr != null)
		{
			if (cr.Stop)
			{
				DestroyObject(cr.GO);
				cr.GO = null;
				cr.Next = null;
				break; // This one is the end...
			}
			else if (cr.GO)
			{
				DestroyObject(cr.GO);
				cr.GO = null;
			}
			cr = cr.Prev;
		}
		return cr;
	}

	/// <summary>
	/// Loads the route.
	/// </summary>
	private void LoadRoute(bool ui = true)
	{
		// At least a start and one more id are needed; otherwise nothing is loaded.
		if (_savedRoute == null)
			return;
		if (_savedRoute.Count < 2)
			return;

		int x, y;
		string key;
		// spawn start
		int cellid = _savedRoute[0];
		DecodeCell(cellid, out x, out y, out key);

		IWCellData prefab = _iw.Cells[key];
		GameObject go = null;
		// Entries start as North and are fixed from the coordinates below.
		_start = new CellRouteData(_iw.Cells[key], x, y, _iw.Prefabs[prefab.prefabid].GetComponent<IWCell>(), IWDirection.IWNorth, null);
		if (ui)
		{
			go = (GameObject)Instantiate(CellRouteStartPrefab);
			go.GetComponent<Tag>().ObjectValue = _start;
			_mm.AddMinimapElement(x, y, 0, 0, go);
			_start.GO = go;
			// Centres the view on the start cell, with the same axis swap as Update.
			_routemapPosition = new Vector3(y * 108.0f, 0.0f, x * 108.0f);
			_IWPlayerObject.transform.position = _routemapPosition;
		}
		// spawn other cells
		CellRouteData crd = _start, last = null;
		for (int i = 1; i < _savedRoute.Count; ++i)
		{
			last = crd;
			cellid = _savedRoute[i];
			DecodeCell(cellid, out x, out y, out key);
			prefab = _iw.Cells[key];
			crd = new CellRouteData(prefab, x, y, _iw.Prefabs[prefab.prefabid].GetComponent<IWCell>(), IWDirection.IWNorth, null);
			if (ui)
			{
				if (i == _savedRoute.Count - 1)
					go = (GameObject)Instantiate(CellRouteFinishPrefab);
				else
					go = (GameObject)Instantiate(CellRoutePrefab);
				_mm.AddMinimapElement(x, y, 0, 0, go);
				crd.GO = go;
				go.GetComponent<Tag>().ObjectValue = crd;
			}
			crd.Prev = last;
			last.Next = crd;
			// Each id after the first adds one cell of distance.
			++_distance;
		}
		// fix entries and exits and find bus stops
		last = _start;
		while (last.Next != null)
		{
			CellRouteData next = last.Next;
			IWDirection entry = IWDirection.IWNorth;
			// Entry follows the step direction and matches the offsets used while building, e.g.
			// (2,4) to (3,4) means the next cell is entered from East.
			if (next.X > last.X)
				entry = IWDirection.IWEast;
			else if (next.X < last.X)
				entry = IWDirection.IWWest;
			else if (next.Y > last.Y)
				entry = IWDirection.IWSouth;
			else if (next.Y < last.Y)
				entry = IWDirection.IWNorth;
			next.Entry = entry;
			last.Exit = IWManager.GetOppositeDirection(entry);

			// Stops are found as in SpawnHighlightCell, from each cell's entry side; the last cell
			// is checked after the loop.
			prefab = last.CD;
			if (prefab.destinations)
			{
				for (int i = 0; i < prefab.destassets.Count; ++i)
				{
					IWDestination dest = last.Cell.Destinations[i];
					if (dest.AccessFrom == last.Entry)
						if (dest.Type == IWDestinationType.IWDestination1)
							foreach (IWAssetData ad in prefab.assets)
								if (ad.idx == prefab.destassets[i])
								{
									last.Stop = true;
									++_busstops;
									break;
								}
					if (last.Stop)
						break;
				}
			}

			if (ui)
			{
				// Arrows are turned for every cell but the last, as in OnRouteCellSelected.
				UISprite[] scs = last.GO.GetComponentsInChildren<UISprite>(true);
				if (scs.Length == 2)
				{
					UISprite s = scs[1];
					if (last.Exit == IWDirection.IWWest)
						s.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
					else if (last.Exit == IWDirection.IWNorth)
						s.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 90.0f);
					else if (last.Exit == IWDirection.IWSouth)
						s.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 270.0f);
					s.gameObject.SetActive(true);
					scs[0].enabled = false;
				}
			}
			last = last.Next;
		}

		// The start has no predecessor, so its entry is taken as the opposite of its exit.
		_start.Entry = IWManager.GetOppositeDirection(_start.Exit);
		prefab = last.CD;
		if (prefab.destinations)
		{
			for (int i = 0; i < prefab.destassets.Count; ++i)
			{
				IWDestination dest = last.Cell.Destinations[i];
				if (dest.AccessFrom == last.Entry)
					if (dest.Type == IWDestinationType.IWDestination1)
						foreach (IWAssetData ad in prefab.assets)
							if (ad.idx == prefab.destassets[i])
							{
								last.Stop = true;
								++_busstops;
								break;
							}
				if (last.Stop)
					break;
			}
		}

		// Marked finished so that OnFinishRoute only clears highlights and builds legs.
		_finished = true;
		if (ui)
		{
			DistanceLabel.text = (_distance * 108).ToString() + "m";
			BusStopsLabel.text = _busstops.ToString();
			PlayBtn.isEnabled = true;
			FinishRouteBtn.isEnabled = false;
			OnFinishRoute();
		}
	}

	private bool DecodeCell(int id, out int x, out int y, out string key)
	{
		// Bit 0 negates y, bit 1 negates x, bits 2 to 9 hold y's magnitude (0 to 255) and the bits
		// from 10 up hold x's. E.g. 3093 = 3<<10 | 5<<2 | 1 gives x 3, y -5 and key "3_-5". The
		// result is always true.
		x = id >> 10;
		if ((id & 2) > 0) x = -x;
		y = (id >> 2) & 0xff;
		if ((id & 1) > 0) y = -y;
		key = x.ToString() + "_" + y.ToString();
		return true;
	}

	/// <summary>
	/// Fired when "Play" button is clicked. Sends to custom route player.
	/// </summary>
	public void OnPlay()
	{
		if (_route.Count == 0)
			return;
		IWGameManager gm = GameManager.Instance() as IWGameManager;
		if (gm != null)
		{
			CellRouteData start = _start;
			// Ids come from IWCell.SpawnId for every cell along Next, so a finished route's list
			// ends at its last stop.
			BetterList<int> cellz = new BetterList<int>();
			while (start != null)
			{
				cellz.Add(IWCell.SpawnId(start.X, start.Y));
				start = start.Next;
			}
			// A copy is passed because Hide resets and clears _route.
			gm.PlayCustomRoute(new List<IWManager.IWRouteData>(_route), cellz);
			Hide();
		}
	}

	/// <summary>
	/// Fired when "Exit" button is clicked. Hides the route builder.
	/// </summary>
	public void Hide()
	{
		// Undoes Show and Update: restores the original map shift and minimap parent, and destroys
		// the helper player object.
		Reset();
		UIHelper.Instance.RemoveAll(transform);
		_mm.SetMapShift(_shift);
		_mm.ChangeParents(_minimap, _minimapParent);
		_mm.Show(false);
		DestroyObject(_IWPlayerObject);
		Minimap.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}
}
