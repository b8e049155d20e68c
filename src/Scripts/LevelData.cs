/*
 * Defines serializable per-mission settings and a menu-creatable level asset that bundles them
 * with the level's ID, map, bonus XP and traffic limit.
 */
using UnityEngine;
using System;

[Serializable]
public class MissionData
{
    public GameMode Mode = GameMode.eFreedrive;
    public bool ReachFinish = true;
    public int SpawnPoint = -1;
    public int MaxStops = -1;
    public int MaxDistance = -1;
    public int MinimumScore = 0;
    public bool Custom = false;
    /// <summary>
    /// Unity does not serialize this private field, so success lives only at runtime.
    /// </summary>
    private bool _success = false;

    public bool Success
    {
        set { _success = value; }
        get { return _success; }
    }
}

[CreateAssetMenu]
public class LevelData : ScriptableObject
{
    public int LevelID = 0;
    public string Name;
    public string Map;
    public int BonusXP;
    public MissionData[] Missions;
    public int TrafficLimit = 4;
}
