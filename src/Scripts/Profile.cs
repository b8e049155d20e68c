/*
 * Wraps a shared dictionary as a player profile: each property maps to one key, so reads and
 * writes go straight into the dictionary passed in. The profile keeps a list of stat dictionaries
 * under "stats". AddStats appends a fresh one, GetNextStats wraps the last one, and RemoveStats
 * deletes one by its dictionary. Stats wraps one such dictionary and stores each counter
 * multiplied by 31, dividing on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class Profile
{
    IDictionary _dict;
    public IDictionary Dict
    {
        get { return _dict; }
    }
    public string SaveKey
    {
        get { return _dict["savekey"] as string; }
        set { _dict["savekey"] = value; }
    }
    public int ID
    {
        get { return SSTools.GetDictInt("id", _dict); }
        set { _dict["id"] = value; }
    }
    public string UniqueId
    {
        get { return _dict["uniqueid"] as string; }
        set { _dict["uniqueid"] = value; }
    }
    public bool Saved
    {
        get { return SSTools.GetDictInt("saved", _dict) != 0; }
        // Stored as 1 or 0 rather than as a bool.
        set { _dict["saved"] = value ? 1 : 0; }
    }
    public string Name
    {
        get { return _dict["name"] as string; }
        set { _dict["name"] = value; }
    }
    public string Token
    {
        get { return _dict["token"] as string; }
        set { _dict["token"] = value; }
    }
    public IList Stats
    {
        get
        {
            // Creates the list on first access, so callers always get a list to add to.
            if (!_dict.Contains("stats"))
            {
                _dict["stats"] = new List<object>();
            }
            return _dict["stats"] as IList;
        }
        set
        {
            _dict["stats"] = value;
        }
    }

    public Profile(IDictionary dict)
    {
        _dict = dict;
    }

    public Stats AddStats()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();
        // The returned Stats writes into the same dictionary that was added to the list, so its
        // setters update the profile.
        IList l = this.Stats;
        l.Add(d);
        return new Stats(d);
    }
    public void RemoveStats(Stats s)
    {
        // Does nothing when no stats list exists yet.
        if (_dict.Contains("stats"))
        {
            (_dict["stats"] as IList).Remove(s.Dict);
        }
    }

    public Stats GetNextStats()
    {
        IList stats = this.Stats;
        if (stats.Count > 0)
        {
            // Takes the last entry, which is where AddStats appends; an empty list gives null.
            return new Stats(stats[stats.Count - 1] as IDictionary);
        }
        return null;
    }
}

public class Stats
{
    IDictionary _dict;

    public Stats(IDictionary dict)
    {
        _dict = dict;
    }

    public IDictionary Dict
    {
        get { return _dict; }
    }

    public IDictionary StatDict
    {
        get
        {
            // Builds a copy with every int or long value divided by 31, matching the property
            // getters; other values pass through unchanged.
            Dictionary<string, object> d = new Dictionary<string, object>();

            foreach (string key in _dict.Keys)
            {
                object o = _dict[key];
                if (o.GetType() == typeof(long))
                    d.Add(key, ((int)((long)o)) / 31);
                else if (o.GetType() == typeof(int))
                    d.Add(key, (int)o / 31);
                else
                    d.Add(key, o);
            }

            return d;
        }
    }

    public int GameCount
    {
        // Example: setting GameCount to 4 stores 124, and reading 124 back gives 4. A stored 130
        // also reads as 4, since integer division drops the remainder.
        get { return SSTools.GetDictInt("game_count", _dict) / 31; }
        set { _dict["game_count"] = value * 31; }
    }
    public int PlayTime
    {
        get { return SSTools.GetDictInt("play_time", _dict) / 31; }
        set { _dict["play_time"] = value * 31; }
    }
    public int BusPassengers
    {
        get { return SSTools.GetDictInt("bus_passengers", _dict) / 31; }
        set { _dict["bus_passengers"] = value * 31; }
    }
    public int TaxiPassengers
    {
        get { return SSTools.GetDictInt("taxi_passengers", _dict) / 31; }
        set { _dict["taxi_passengers"] = value * 31; }
    }
    public int Distance
    {
        get { return SSTools.GetDictInt("distance", _dict) / 31; }
        set { _dict["distance"] = value * 31; }
    }
    public int CrashCount
    {
        get { return SSTools.GetDictInt("crash_count", _dict) / 31; }
        set { _dict["crash_count"] = value * 31; }
    }
    public int XP
    {
        get { return SSTools.GetDictInt("xp", _dict) / 31; }
        set { _dict["xp"] = value * 31; }
    }
    public int Photos
    {
        get { return SSTools.GetDictInt("photos", _dict) / 31; }
        set { _dict["photos"] = value * 31; }
    }
}
