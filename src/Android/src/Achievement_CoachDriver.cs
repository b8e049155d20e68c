/*
 * Unlocks its achievement once a reported distance value converts to 100000 or more; after that,
 * every later report returns at once.
 */
using UnityEngine;

public class Achievement_CoachDriver : Achievement
{
    public Achievement_CoachDriver() : base("ACHIEVEMENT_ID_COACH_DRIVER", new string[]{"distance"})
    {
    }

    public override void Report(string key, object args)
    {
        if(_completed)
        {
            return;
        }

        if(key == "distance")
        {
            _completed = System.Convert.ToInt32(args) >= 100000;
            if(_completed)
            {
                UnlockAchievement();
            }
        }
    }
}
