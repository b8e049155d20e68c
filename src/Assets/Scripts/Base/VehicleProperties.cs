using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VehicleProperties : MonoBehaviour
{
    public int ID;
    public int UnlockCost;
    public LevelProperties[] Levels;
    public UpgradeProperties[] Upgrades;

    public int DataIdx { get; set; }
    public int XP { get; set; }
    public int ActiveLevel { get; set; }
    public int ActivePaint { get; set; }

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
