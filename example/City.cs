// The streamed city's scene ("IW_World") as the Unity editor would hold it: IWManager with its cell, asset
// and walker prefabs (blank placeholders), the minimap, and the level's parts of Driving.cs. The map it
// loads ships with the game (src/Resources/city.json).
using System.Collections.Generic;
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        static void City()
        {
            IWGameManager iwg = Level<IWGameManager>();
            iwg.VehicleDayShader = new Shader();
            iwg.VehicleNightShader = new Shader();

            IWManager iw = Add<IWManager>("IWManager");
            iw.RandomSeed = 1;
            iw.LevelMaterials = new IWLevelMaterial[0];
            iw.Quality = new IWQualityData[0];
            iw.CellPrefabs = new[]
            {
                Cell(1, IWDirection.IWNorth | IWDirection.IWSouth, Road(IWDirection.IWNorth, IWDirection.IWSouth, true), Road(IWDirection.IWSouth, IWDirection.IWNorth)),
                Cell(2, IWDirection.IWSouth | IWDirection.IWWest, Road(IWDirection.IWWest, IWDirection.IWSouth, true), Road(IWDirection.IWSouth, IWDirection.IWWest)),
                Cell(3, IWDirection.IWSouth | IWDirection.IWEast, Road(IWDirection.IWSouth, IWDirection.IWEast, true), Road(IWDirection.IWEast, IWDirection.IWSouth)),
                Cell(4, IWDirection.IWNorth | IWDirection.IWEast, Road(IWDirection.IWEast, IWDirection.IWNorth, true), Road(IWDirection.IWNorth, IWDirection.IWEast)),
                Cell(5, IWDirection.IWNorth | IWDirection.IWWest, Road(IWDirection.IWNorth, IWDirection.IWWest, true), Road(IWDirection.IWWest, IWDirection.IWNorth)),
                // a side road from the west joins the northbound lane; no lane leaves that way
                Cell(6, IWDirection.IWNorth | IWDirection.IWSouth | IWDirection.IWWest, Road(IWDirection.IWSouth, IWDirection.IWNorth, true), Road(IWDirection.IWNorth, IWDirection.IWSouth), Road(IWDirection.IWWest, IWDirection.IWNorth))
            };
            GameObject stop = Stop("BusStop", Vector3.zero, 0f).gameObject;
            stop.SetActive(false);
            IWAsset stopAsset = stop.AddComponent<IWAsset>();
            stopAsset.Type = IWAssetType.Stop;
            stopAsset.PrefabId = 100;
            GameObject lamp = new GameObject("StreetLight");
            lamp.SetActive(false);
            IWStreetLight light = lamp.AddComponent<IWStreetLight>();
            light.PrefabId = 101;
            Add<Light>("Lamp", lamp.transform);
            GameObject gate = new GameObject("Checkpoint");
            gate.SetActive(false);
            BoxCollider box = gate.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = new Vector3(0f, 1.5f, 0f);
            box.size = new Vector3(10f, 4f, 2f);
            IWCheckpoint checkpoint = gate.AddComponent<IWCheckpoint>();
            checkpoint.Type = IWAssetType.Marker;
            checkpoint.PrefabId = 102;
            checkpoint.FinishEffect = Panel("FinishFlag", gate.transform);
            GameObject stand = new GameObject("TaxiStand");
            stand.SetActive(false);
            IWAsset standAsset = stand.AddComponent<IWAsset>();
            standAsset.Type = IWAssetType.Stop;
            standAsset.PrefabId = 103;
            BoxCollider standArea = stand.AddComponent<BoxCollider>();
            standArea.isTrigger = true;
            standArea.center = new Vector3(-4f, 1.5f, 0f);
            standArea.size = new Vector3(6f, 3f, 14f);
            // TaxiStopArea turns it on in Initialize and off in Reset
            standArea.enabled = false;
            TaxiStopArea taxiStop = stand.AddComponent<TaxiStopArea>();
            taxiStop.Passengers = new[] { Passenger<NPCTaxiMovement>() };
            taxiStop.SpawnPoint = Add<NPCMovementTarget>("Kerb", stand.transform).transform;
            taxiStop.SpawnPoint.GetComponent<NPCMovementTarget>().NextTargets = new NPCMovementTarget[0];
            taxiStop.Effect = Panel("StandSign", stand.transform);
            taxiStop.Ground = 1 << 12;
            iw.Assets = new[] { stop, lamp, gate, stand };
            iw.DirectionPrefabs = new[] { Marker("ArrowLeft"), Marker("ArrowRight"), Marker("ArrowStraight") };
            iw.NPCWaypoint = new GameObject("NPCWaypoint");
            iw.NPCWaypoint.SetActive(false);
            iw.NPCWaypoint.AddComponent<MeshRenderer>();
            iw.NPCWaypoint.AddComponent<IWNPCTarget>().NextTargets = new NPCMovementTarget[0];
            iw.NPCPrefabs = new[] { Passenger<IWNPCMovement>() };

            IWMinimap map = Add<IWMinimap>("Minimap");
            // away from the streets, so that the map's marks touch nothing
            map.transform.position = new Vector3(0f, -2000f, 0f);
            map.MinimapPanel = Add<UIPanel>("MinimapPanel", map.transform);
            map.MinimapParent = map.MinimapPanel.transform;
            map.MinimapPanel.gameObject.SetActive(false);
            map.CellPrefab = Marker("MapCell");
            map.CellsPerFrame = 1;
            map.Arrow = new GameObject("MapArrow").transform;
            map.Arrow.SetParent(map.MinimapPanel.transform);
        }

        struct CellLane
        {
            public IWDirection From, To;
            public bool Stop;
        }

        static CellLane Road(IWDirection from, IWDirection to, bool stop = false) { return new CellLane { From = from, To = to, Stop = stop }; }

        // Where a side's lanes meet the cell's edge, in the cell (North is +x, West is +z; traffic keeps right).
        static Vector3 Edge(IWDirection side, bool entry)
        {
            float s = entry ? 1f : -1f;
            switch (side)
            {
                case IWDirection.IWNorth: return new Vector3(50f, 0f, 2f * s);
                case IWDirection.IWSouth: return new Vector3(-50f, 0f, -2f * s);
                case IWDirection.IWWest: return new Vector3(-2f * s, 0f, 50f);
                default: return new Vector3(2f * s, 0f, -50f);
            }
        }

        static float Heading(Vector3 from, Vector3 to) { return Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg; }

        /// <summary>A cell prefab: an entry and an exit waypoint on each side with a road, each lane from an entry
        /// to an exit (by its turn point), and the bus stop place on the lanes that have one.</summary>
        static GameObject Cell(int id, IWDirection exits, params CellLane[] lanes)
        {
            GameObject go = new GameObject("Cell" + id);
            go.SetActive(false);
            IWCell cell = go.AddComponent<IWCell>();
            cell.PrefabId = id;
            cell.Exits = exits;
            var ins = new Dictionary<IWDirection, TrafficWaypoint>();
            var outs = new Dictionary<IWDirection, TrafficWaypoint>();
            foreach (IWDirection side in new[] { IWDirection.IWNorth, IWDirection.IWSouth, IWDirection.IWEast, IWDirection.IWWest })
            {
                if ((exits & side) == 0) continue;
                Vector3 i = Edge(side, true), o = Edge(side, false);
                ins[side] = CellWaypoint(side.ToString().Substring(2) + "In", go.transform, i, Heading(i, i + (i.x == 50f || i.x == -50f ? new Vector3(-Mathf.Sign(i.x), 0f, 0f) : new Vector3(0f, 0f, -Mathf.Sign(i.z)))));
                outs[side] = CellWaypoint(side.ToString().Substring(2) + "Out", go.transform, o, Heading(Vector3.zero, new Vector3(o.x == 50f || o.x == -50f ? o.x : 0f, 0f, o.z == 50f || o.z == -50f ? o.z : 0f)));
            }
            var destinations = new List<IWDestination>();
            foreach (CellLane lane in lanes)
            {
                TrafficWaypoint from = ins[lane.From], to = outs[lane.To];
                Vector3 a = from.transform.localPosition, b = to.transform.localPosition;
                // the turn point: where the entry lane's line meets the exit lane's
                bool alongX = lane.From == IWDirection.IWNorth || lane.From == IWDirection.IWSouth, outAlongX = lane.To == IWDirection.IWNorth || lane.To == IWDirection.IWSouth;
                Vector3 turn = alongX == outAlongX ? (a + b) / 2f : alongX ? new Vector3(b.x, 0f, a.z) : new Vector3(a.x, 0f, b.z);
                TrafficWaypoint last = from;
                if (lane.Stop)
                {
                    Vector3 dir = (turn - a).normalized;
                    TrafficWaypoint stopWp = CellWaypoint("BusStop" + lane.From.ToString().Substring(2), go.transform, a + dir * 30f, from.transform.eulerAngles.y);
                    Link(last, stopWp);
                    last = stopWp;
                    // a bus stop and, past it, a taxi stand
                    foreach (IWDestinationType type in new[] { IWDestinationType.IWDestination1, IWDestinationType.IWDestination2 })
                    {
                        IWDestination d = Add<IWDestination>(type + lane.From.ToString().Substring(2), go.transform);
                        d.Type = type;
                        d.Waypoint = stopWp;
                        d.AccessFrom = lane.From;
                        destinations.Add(d);
                    }
                }
                TrafficWaypoint t = CellWaypoint("Turn" + lane.From.ToString().Substring(2) + lane.To.ToString().Substring(2), go.transform, turn, Heading(turn, b));
                Link(last, t);
                Link(t, to);
            }
            cell.Destinations = destinations.ToArray();
            cell.TrafficNorthEntries = Side(ins, IWDirection.IWNorth);
            cell.TrafficSouthEntries = Side(ins, IWDirection.IWSouth);
            cell.TrafficEastEntries = Side(ins, IWDirection.IWEast);
            cell.TrafficWestEntries = Side(ins, IWDirection.IWWest);
            cell.TrafficNorthExits = Side(outs, IWDirection.IWNorth);
            cell.TrafficSouthExits = Side(outs, IWDirection.IWSouth);
            cell.TrafficEastExits = Side(outs, IWDirection.IWEast);
            cell.TrafficWestExits = Side(outs, IWDirection.IWWest);
            return go;
        }

        static TrafficWaypoint[] Side(Dictionary<IWDirection, TrafficWaypoint> wps, IWDirection side)
        {
            return wps.ContainsKey(side) ? new[] { wps[side] } : new TrafficWaypoint[0];
        }

        static void Link(TrafficWaypoint from, TrafficWaypoint to)
        {
            List<TrafficWaypoint> d = new List<TrafficWaypoint>(from.Destinations) { to };
            from.Destinations = d.ToArray();
        }

        static TrafficWaypoint CellWaypoint(string name, Transform cell, Vector3 at, float heading)
        {
            TrafficWaypoint wp = Add<TrafficWaypoint>(name, cell);
            wp.transform.localPosition = at;
            wp.transform.localRotation = Quaternion.Euler(0f, heading, 0f);
            BoxCollider box = wp.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = new Vector3(0f, 1.5f, 0f);
            box.size = new Vector3(8f, 4f, 0.5f);
            wp.Destinations = new TrafficWaypoint[0];
            wp.AdditionalPriorities = new TrafficWaypoint[0];
            return wp;
        }
    }
}
