/*
 * Holds a level's mission progress and unlock link, and packs it into or out of a flat int list.
 * The list order is level ID, active mission, highest mission, day time. Loading clamps missions
 * to the level's mission count and can open the linked level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelProperties : MonoBehaviour
{
    public int ActiveMission = 0;
    public int MaxMission = -1;
    public int DayTime = 0;
    public bool Locked = false;
    public bool DayNight = true;
    public int UnlockMission = 11;
    public LevelData LevelData;
    public LevelProperties UnlockLevel;

    string _mapname;

    public int LevelID
    {
        get { return LevelData.LevelID; }
    }

    public string MapName
    {
        get { return _mapname; }
        set { _mapname = value; }
    }

    public IList Data
    {
        get
        {
            List<int> l = new List<int>();

            l.Add(LevelID);
            // Default values produce just [LevelID]; any progress adds the other three values.
            if (ActiveMission > 0 || MaxMission != -1 || DayTime != 0)
            {
                l.Add(ActiveMission);
                l.Add(MaxMission);
                l.Add(DayTime);
            }

            return l;
        }
        set
        {
            // value[0], the level ID, is not read back. Example with 10 missions: [3, 12, 12, 1]
            // gives ActiveMission 9, MaxMission 9, DayTime 1.
            if (value.Count > 1)
            {
                ActiveMission = System.Convert.ToInt32(value[1]);
                if (ActiveMission >= LevelData.Missions.Length)
                    ActiveMission = LevelData.Missions.Length - 1;
                if (ActiveMission < 0)
                    ActiveMission = 0;
                MaxMission = System.Convert.ToInt32(value[2]);
                if (MaxMission >= LevelData.Missions.Length)
                {
                    MaxMission = LevelData.Missions.Length - 1;
                    // Going past the last mission opens UnlockLevel at mission 0, unless it
                    // already has progress.
                    if (UnlockLevel != null)
                    {
                        if (UnlockLevel.MaxMission < 0)
                        {
                            UnlockLevel.ActiveMission = 0;
                            UnlockLevel.MaxMission = 0;
                        }
                    }
                }
                if (value.Count > 3)
                    DayTime = System.Convert.ToInt32(value[3]);
            }
        }
    }
}
