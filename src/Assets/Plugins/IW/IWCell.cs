using System;
using System.Collections.Generic;
using UnityEngine;

// A 108 m square of the streamed city: its lanes in and out on each side, its destinations, assets and
// sidewalk NPC targets. Placed by IWManager at its grid key; it spawns its neighbours near the player.
public class IWCell : MonoBehaviour
{
	public int PrefabId;
	public IWDirection Exits;
	public float AltitudeOffset;

	public TrafficWaypoint[] TrafficNorthEntries = new TrafficWaypoint[0];
	public TrafficWaypoint[] TrafficSouthEntries = new TrafficWaypoint[0];
	public TrafficWaypoint[] TrafficEastEntries = new TrafficWaypoint[0];
	public TrafficWaypoint[] TrafficWestEntries = new TrafficWaypoint[0];
	public TrafficWaypoint[] TrafficNorthExits = new TrafficWaypoint[0];
	public TrafficWaypoint[] TrafficSouthExits = new TrafficWaypoint[0];
	public TrafficWaypoint[] TrafficEastExits = new TrafficWaypoint[0];
	public TrafficWaypoint[] TrafficWestExits = new TrafficWaypoint[0];

	public IWDestination[] Destinations = new IWDestination[0];

	[HideInInspector] public bool Pedestrians;
	[HideInInspector] public int MinPedestrians;
	[HideInInspector] public int MaxPedestrians;
	public BetterList<IWNPCTarget> NPCTargets = new BetterList<IWNPCTarget>();
	public List<IWNPCTargetPos> NPCTPs = new List<IWNPCTargetPos>();

	/// <summary>The cells placed in the world now.</summary>
	public static readonly List<IWCell> Visible = new List<IWCell>();

	readonly BetterList<IWAsset> _assets = new BetterList<IWAsset>();
	readonly List<GameObject> _arrows = new List<GameObject>();
	Transform _transf;
	int _x, _y, _worldX, _worldY, _altitude;
	bool _destinations;

	public Transform Transf { get { return _transf != null ? _transf : (_transf = transform); } }
	public int X { get { return _x; } }
	public int Y { get { return _y; } }
	public BetterList<IWAsset> Assets { get { return _assets; } }

	protected virtual Transform Origin { get { return Transf; } }

	public bool EnableDestinations
	{
		get { return _destinations; }
		set
		{
			_destinations = value;
			foreach (IWDestination d in Destinations)
				d.gameObject.SetActive(value);
		}
	}

	public string GetKey()
	{
		return _x + "_" + _y;
	}

	/// <summary>A cell's id as the route maker and missions keep it (see RouteMaker.DecodeCell).</summary>
	public static int SpawnId(int x, int y)
	{
		return (Math.Abs(x) << 10) | ((Math.Abs(y) & 0xff) << 2) | (x < 0 ? 2 : 0) | (y < 0 ? 1 : 0);
	}

	public bool IsExit(IWDirection d)
	{
		return (Exits & d) > 0;
	}

	public void Initialize(int x, int y, int worldX, int worldY, int alt, uint seed, IWCellData cd)
	{
		_x = x;
		_y = y;
		_altitude = alt;
		ResetOrigin(worldX, worldY);
	}

	public void ResetOrigin(int wx, int wy)
	{
		_worldX = wx;
		_worldY = wy;
		Transf.position += GridPosition(_x, _y) - Origin.position;
	}

	Vector3 GridPosition(int x, int y)
	{
		return new Vector3((y - _worldY) * 108f, _altitude + AltitudeOffset, (x - _worldX) * 108f);
	}

	public IWAsset GetAsset(int idx)
	{
		foreach (IWAsset a in _assets)
			if (a.Idx == idx)
				return a;
		return null;
	}

	public void AddAsset(IWAsset a)
	{
		_assets.Add(a);
	}

	public void GetAllTrafficEntries(BetterList<IWRoadData> outList, BetterList<IWRoadData> pool)
	{
		Fill(outList, pool, TrafficNorthEntries, TrafficSouthEntries, TrafficEastEntries, TrafficWestEntries);
	}

	public void GetAllTrafficExits(BetterList<IWRoadData> outList, BetterList<IWRoadData> pool)
	{
		Fill(outList, pool, TrafficNorthExits, TrafficSouthExits, TrafficEastExits, TrafficWestExits);
	}

	void Fill(BetterList<IWRoadData> outList, BetterList<IWRoadData> pool, params TrafficWaypoint[][] sides)
	{
		foreach (IWRoadData rd in outList)
			pool.Add(rd);
		outList.Clear();
		IWDirection[] dirs = { IWDirection.IWNorth, IWDirection.IWSouth, IWDirection.IWEast, IWDirection.IWWest };
		for (int i = 0; i < sides.Length; i++)
		{
			if (!IsExit(dirs[i]))
				continue;
			foreach (TrafficWaypoint wp in sides[i])
			{
				if (wp == null)
					continue;
				IWRoadData rd = pool.Count > 0 ? pool.Pop() : new IWRoadData();
				rd.direction = dirs[i];
				rd.waypoint = wp;
				outList.Add(rd);
			}
		}
	}

	public bool IsNorthEntry(TrafficWaypoint wp) { return Array.IndexOf(TrafficNorthEntries, wp) >= 0; }
	public bool IsSouthEntry(TrafficWaypoint wp) { return Array.IndexOf(TrafficSouthEntries, wp) >= 0; }
	public bool IsEastEntry(TrafficWaypoint wp) { return Array.IndexOf(TrafficEastEntries, wp) >= 0; }
	public bool IsWestEntry(TrafficWaypoint wp) { return Array.IndexOf(TrafficWestEntries, wp) >= 0; }

	/// <summary>Places the neighbours through whose side a road leaves, when the player is near them.</summary>
	public void SpawnNeighbours(Vector3 pos)
	{
		IWManager iw = IWManager.Instance;
		if (iw == null)
			return;
		Neighbour(iw, pos, IWDirection.IWNorth, _x, _y + 1, IWDirection.IWSouth, TrafficNorthEntries);
		Neighbour(iw, pos, IWDirection.IWSouth, _x, _y - 1, IWDirection.IWNorth, TrafficSouthEntries);
		Neighbour(iw, pos, IWDirection.IWWest, _x + 1, _y, IWDirection.IWEast, TrafficWestEntries);
		Neighbour(iw, pos, IWDirection.IWEast, _x - 1, _y, IWDirection.IWWest, TrafficEastEntries);
	}

	void Neighbour(IWManager iw, Vector3 pos, IWDirection side, int x, int y, IWDirection entry, TrafficWaypoint[] lanes)
	{
		if (!IsExit(side) || iw.IsCellVisible(x + "_" + y))
			return;
		Vector3 d = GridPosition(x, y) - pos;
		d.y = 0f;
		if (d.sqrMagnitude < IWManager.CellSpawnDistanceSq)
			iw.GetCell(x, y, _altitude, SSTools.GetArrayLength(lanes), entry, this).JoinLanes(iw, true);
	}

	/// <summary>Joins each exit lane to the nearest entry lane of the placed neighbour on that side, both ways; or parts them.</summary>
	void JoinLanes(IWManager iw, bool join)
	{
		IWDirection[] sides = { IWDirection.IWNorth, IWDirection.IWSouth, IWDirection.IWWest, IWDirection.IWEast };
		int[] dx = { 0, 0, 1, -1 }, dy = { 1, -1, 0, 0 };
		for (int i = 0; i < sides.Length; i++)
		{
			IWCellData cd;
			if (!iw.Cells.TryGetValue((_x + dx[i]) + "_" + (_y + dy[i]), out cd) || cd.cell == null)
				continue;
			IWDirection back = IWManager.GetOppositeDirection(sides[i]);
			Link(Lanes(sides[i], true), cd.cell.Lanes(back, false), join);
			Link(cd.cell.Lanes(back, true), Lanes(sides[i], false), join);
		}
	}

	TrafficWaypoint[] Lanes(IWDirection side, bool exits)
	{
		switch (side)
		{
			case IWDirection.IWNorth: return exits ? TrafficNorthExits : TrafficNorthEntries;
			case IWDirection.IWSouth: return exits ? TrafficSouthExits : TrafficSouthEntries;
			case IWDirection.IWWest: return exits ? TrafficWestExits : TrafficWestEntries;
			default: return exits ? TrafficEastExits : TrafficEastEntries;
		}
	}

	static void Link(TrafficWaypoint[] exits, TrafficWaypoint[] entries, bool join)
	{
		foreach (TrafficWaypoint exit in exits)
		{
			List<TrafficWaypoint> to = new List<TrafficWaypoint>(exit.Destinations);
			TrafficWaypoint nearest = null;
			foreach (TrafficWaypoint entry in entries)
			{
				to.Remove(entry);
				if (nearest == null || (entry.Transf.position - exit.Transf.position).sqrMagnitude < (nearest.Transf.position - exit.Transf.position).sqrMagnitude)
					nearest = entry;
			}
			if (join && nearest != null)
				to.Add(nearest);
			exit.Destinations = to.ToArray();
		}
	}

	/// <summary>Distance, squared and flat, from the cell's grid point.</summary>
	public float SqrDistance(Vector3 pos)
	{
		Vector3 d = GridPosition(_x, _y) - pos;
		d.y = 0f;
		return d.sqrMagnitude;
	}

	public virtual void ShowDirectionArrow(IWDirection entry, IWDirection exit)
	{
		IWManager iw = IWManager.Instance;
		int turn = Turn(entry, exit);
		if (iw == null || iw.DirectionPrefabs == null || iw.DirectionPrefabs.Length <= turn)
			return;
		GameObject arrow = Instantiate<GameObject>(iw.DirectionPrefabs[turn]);
		arrow.transform.parent = Transf;
		arrow.transform.position = GridPosition(_x, _y) + Vector3.up * 4f;
		_arrows.Add(arrow);
	}

	/// <summary>0 left, 1 right, 2 straight on, for a car that enters from one side and leaves by the other.</summary>
	static int Turn(IWDirection entry, IWDirection exit)
	{
		IWDirection[] clockwise = { IWDirection.IWNorth, IWDirection.IWWest, IWDirection.IWSouth, IWDirection.IWEast };
		int d = (Array.IndexOf(clockwise, exit) - Array.IndexOf(clockwise, entry) + 4) % 4;
		return d == 2 ? 2 : d == 3 ? 0 : 1;
	}

	public virtual void HideDirectionArrow()
	{
		foreach (GameObject a in _arrows)
			Destroy(a);
		_arrows.Clear();
	}

	public void SuspendNPCs()
	{
		foreach (IWNPCTargetPos tp in NPCTPs)
			if (tp.NPC)
				tp.NPC.enabled = false;
	}

	public void ResumeNPCs()
	{
		foreach (IWNPCTargetPos tp in NPCTPs)
			if (tp.NPC)
				tp.NPC.enabled = true;
	}

	public void Reset()
	{
		JoinLanes(IWManager.Instance, false);
		HideDirectionArrow();
		_assets.Clear();
	}

	/// <summary>Sends a walker, while the city has one to spare, to each sidewalk spot the map gave this cell.</summary>
	void Update()
	{
		IWManager iw = IWManager.Instance;
		foreach (IWNPCTargetPos tp in NPCTPs)
		{
			if (tp.NPC != null || iw == null)
				continue;
			IWNPCMovement npc = iw.GetNPC();
			if (npc == null)
				return;
			tp.NPC = npc;
			npc.Transf.parent = Transf;
			npc.Transf.localPosition = tp.Pos;
			npc.SetTarget(tp.Target);
		}
	}

	void OnEnable()
	{
		Visible.Add(this);
	}

	void OnDisable()
	{
		Visible.Remove(this);
	}
}
