using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// A mesh of the vehicle streamed by SSBundleManager, put on BodyMeshObject (else the object named as the asset).
[System.Serializable]
public class StreamingMeshData
{
    public string BodyAsset;
    public string BodyMeshObject;
    public bool BodyAsCollider;
}

// A further body section (e.g. an articulated bus's trailer) whose light slots take the paint too.
[System.Serializable]
public class ExtraSection
{
    public int PaintDataIdx;
    public int BrakePaintSlot = -1;
    public int DirLeftSlot = -1;
    public int DirRightSlot = -1;
    public int ReversePaintSlot = -1;
}

public class VehicleProperties : MonoBehaviour
{
    public int ID;
    public string Name;
    public string SpriteName;
    public int UnlockCost;
    public LevelProperties[] Levels;
    public PaintProperties[] Paints;
    public UpgradeProperties[] Upgrades;

    // material slots of the lights that take the paint, -1 for none
    public int DirLeftSlot = -1;
    public int DirRightSlot = -1;
    public int BrakePaintSlot = -1;
    public int ReversePaintSlot = -1;

    public ExtraSection[] Sections;
    public StreamingMeshData[] MeshAssets;
    public GameObject Prefab;
    public float[] SeatPos = { 0.5f, 0.5f, 0.5f };

    public int DataIdx { get; set; }
    public int XP { get; set; }
    public int ActiveLevel { get; set; }
    public int ActivePaint { get; set; }
    public int StationCam { get; set; }

    public LevelProperties GetActiveLevel()
    {
        return Levels[ActiveLevel];
    }

    public PaintProperties GetActivePaint()
    {
        return Paints[ActivePaint];
    }

    public GameMode GetDefaultGameMode()
    {
        return Levels[0].LevelData.Missions[0].Mode;
    }

    // The active mission is done: go on to the next one. Having done UnlockMission missions, or the
    // last one, opens the level it unlocks and makes that level the active one.
    public void AdvanceMission()
    {
        LevelProperties l = GetActiveLevel();
        int done = l.ActiveMission + 1;
        l.ActiveMission = Mathf.Min(done, l.LevelData.Missions.Length - 1);
        l.MaxMission = Mathf.Max(l.MaxMission, l.ActiveMission);

        LevelProperties next = l.UnlockLevel;
        if (next != null && next.MaxMission < 0 && (done >= l.UnlockMission || done >= l.LevelData.Missions.Length))
        {
            next.MaxMission = 0;
            next.ActiveMission = 0;
            int idx = System.Array.IndexOf(Levels, next);
            if (idx >= 0)
                ActiveLevel = idx;
        }
    }

    public object Data
    {
        get
        {
            List<object> upgrades = new List<object>();
            foreach (UpgradeProperties up in Upgrades)
            {
                upgrades.Add(up.Data);
            }
            List<object> levels = new List<object>();
            foreach (LevelProperties lp in Levels)
            {
                levels.Add(lp.Data);
            }

            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("id", ID);
            data.Add("xp", XP);
            data.Add("level", ActiveLevel);
            data.Add("paint", ActivePaint);
            data.Add("seat", new List<float>(SeatPos));
            data.Add("stationcam", StationCam);
            data.Add("upgrades", upgrades);
            data.Add("levels", levels);
            return data;
        }
        set
        {
            IDictionary data = value as IDictionary;
            XP = SSTools.GetDictInt("xp", data);
            ActiveLevel = SSTools.GetDictInt("level", data);
            ActivePaint = SSTools.GetDictInt("paint", data);
            StationCam = SSTools.GetDictInt("stationcam", data);
            IList seat = data["seat"] as IList;
            for (int i = 0; seat != null && i < seat.Count && i < SeatPos.Length; i++)
            {
                SeatPos[i] = System.Convert.ToSingle(seat[i]);
            }

            IList upgrades = data["upgrades"] as IList;
            for (int i = 0; upgrades != null && i < upgrades.Count && i < Upgrades.Length; i++)
            {
                Upgrades[i].Data = upgrades[i];
            }
            IList levels = data["levels"] as IList;
            if (levels != null)
            {
                foreach (object o in levels)
                {
                    IList level = o as IList;
                    foreach (LevelProperties lp in Levels)
                    {
                        if (lp.LevelID == System.Convert.ToInt32(level[0]))
                        {
                            lp.Data = level;
                        }
                    }
                }
            }
        }
    }
}
