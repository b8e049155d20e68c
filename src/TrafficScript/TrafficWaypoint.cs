using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class TrafficWaypoint : MonoBehaviour
{
    public class PathFinderData
    {
        public PathFinderData parent;
        public TrafficWaypoint wp;

        public PathFinderData(PathFinderData p, TrafficWaypoint w)
        {
            parent = p;
            wp = w;
        }
    }

#if UNITY_EDITOR
	public const string ReservedTag = "Reserved";
	public const string StreetEndTag = "StreetEnd";
	public const string NoTraffic = "NoTraffic";
    public const string NoTrucks = "NoTruckSpawn";
#endif

    public TrafficWaypoint[] Destinations;
	public TrafficWaypoint[] AdditionalPriorities;
	public TrafficWaypoint Opposite;
	public float SpeedLimit = 50f;
    public TurnDirection Turn;

    List<TrafficLogic> _priorityVehicles;
	List<SimpleTraffic> _simpleVehicles;
	HashSet<NPCAgent> _characters;
	bool _stop;
	Transform _transf;

#if UNITY_EDITOR
	public TrafficWaypoint[] GetAdditionalPriorities()
	{
		return AdditionalPriorities;
	}
#endif

	public Transform Transf
	{
		get { 
			if (_transf == null)
				_transf = transform;

			return _transf; 
		}
	}

	public bool Stop
	{
		get { return _stop; }
		set { _stop = value; }
	}

	public List<TrafficLogic> Vehicles
	{
		get { 
			if (_priorityVehicles == null)
				_priorityVehicles = new List<TrafficLogic>();

			return _priorityVehicles; 
		}
	}

	public List<SimpleTraffic> SimpleVehicles
	{
		get
		{ 
			if (_simpleVehicles == null)
				_simpleVehicles = new List<SimpleTraffic>();

			return _simpleVehicles; 
		}
	}

	// Use this for initialization
	void Start ()
	{
	}

	public TrafficWaypoint GetNextWaypoint()
	{
		if (Destinations == null)
			return null;

		if (Destinations.Length == 0)
			return null;

		int i = UnityEngine.Random.Range(0, Destinations.Length);
		
		return Destinations[i]; 
	}

	public void AddPriorityVehicle(TrafficLogic go)
	{
		Vehicles.Add(go);
	}

	public void RemovePriorityVehicle(TrafficLogic go)
	{
		Vehicles.Remove(go);
	}

	public int GetPriorityVehicleCount()
	{
		return Vehicles.Count;
	}

	public void AddSimpleVehicle(SimpleTraffic go)
	{
		SimpleVehicles.Add(go);
	}

	public void RemoveSimpleVehicle(SimpleTraffic go)
	{
		SimpleVehicles.Remove(go);
	}

	public int GetSimpleVehicleCount()
	{
		return SimpleVehicles.Count;
	}

	public void AddCharacter(NPCAgent agent)
	{
		Characters.Add(agent);
	}
	
	public void RemoveCharacter(NPCAgent agent)
	{
		Characters.Remove(agent);
	}

	public HashSet<NPCAgent> Characters
	{
		get { 
			if(_characters == null)
				_characters = new HashSet<NPCAgent>();

			return _characters; 
		}
	}

	public bool Connect()
	{
		return false;
	}

    public static List<TrafficWaypoint> FindPath(TrafficWaypoint start, TrafficWaypoint end)
    {
        HashSet<TrafficWaypoint> _checked = new HashSet<TrafficWaypoint>();
        LinkedList<PathFinderData> _available = new LinkedList<PathFinderData>();

        _checked.Clear();
        _available.Clear();

        if (start == end)
            return null;

        _available.AddLast(new PathFinderData(null, start));

        return _FindPath(end, _checked, _available);
    }

    static List<TrafficWaypoint> _FindPath(TrafficWaypoint end, HashSet<TrafficWaypoint> _checked, LinkedList<PathFinderData> _available)
    {
        LinkedListNode<PathFinderData> node = _available.First;

        List<TrafficWaypoint> path = new List<TrafficWaypoint>();
        while (node != null)
        {
            PathFinderData data = node.Value;

            if (data.wp == end)
            {
                while (data != null)
                {
                    path.Add(data.wp);

                    data = data.parent;
                }

                path.Reverse();

                return path;
            }

            _checked.Add(data.wp);

            foreach (TrafficWaypoint wp in data.wp.Destinations)
            {
                if (_checked.Contains(wp))
                    continue;

                _available.AddLast(new PathFinderData(data, wp));
            }

            node = node.Next;
        }

        return null;
    }
}
