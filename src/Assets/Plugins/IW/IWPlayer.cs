using UnityEngine;

// The player's vehicle, or the route maker's view, in the streamed city: it starts the streaming at the
// spawn cell, places the neighbours it comes near, releases the cells it has left far behind and tells
// IWManager the cell it drives into through an entry lane.
public class IWPlayer : MonoBehaviour
{
	public static IWPlayer Instance { get; private set; }

	Transform _transf;
	IWCell _cell;
	TrafficWaypoint _waypoint;
	PTSInputManager _vehicle;

	public Transform Transf { get { return _transf != null ? _transf : (_transf = transform); } }
	public IWCell Cell { get { return _cell; } }

	void Awake()
	{
		Instance = this;
		_vehicle = GetComponent<PTSInputManager>();
	}

	void Start()
	{
		if (IWManager.Instance != null)
			IWManager.Instance.InitializePlayer(this);
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	public void Initialize(IWCell cell, TrafficWaypoint wp)
	{
		_cell = cell;
		_waypoint = wp;
	}

	void Update()
	{
		IWManager iw = IWManager.Instance;
		if (iw == null || _cell == null)
			return;

		Vector3 pos = Transf.position;
		IWCell nearest = _cell;
		foreach (IWCell c in IWCell.Visible.ToArray())
		{
			float d = c.SqrDistance(pos);
			if (d > IWManager.CellUnloadDistanceSq && c != _cell)
				iw.ReleaseCell(c);
			else if (d < nearest.SqrDistance(pos))
				nearest = c;
		}

		TrafficWaypoint wp = _vehicle != null ? _vehicle.Waypoint : null;
		if (_vehicle == null)
		{
			_cell = nearest;
		}
		else if (wp != null && wp != _waypoint)
		{
			_waypoint = wp;
			IWCell c = wp.GetComponentInParent<IWCell>();
			if (c != null && c != _cell)
			{
				_cell = c;
				iw.UpdatePlayerCell(c, wp);
			}
		}
		nearest.SpawnNeighbours(pos);
	}
}
