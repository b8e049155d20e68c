/*
 * Unlocks its achievement once a reported play_time value converts to 36000 or more; after that,
 * every later report returns at once.
 */
using UnityEngine;

public class Achievement_AllTheTime : Achievement
{
    public Achievement_AllTheTime() : base("ACHIEVEMENT_ID_ALL_THE_TIME", new string[]{"play_time"})
    {
    }

    public override void Report(string key, object args)
    {
        if(_completed)
        {
            return;
        }

        if(key == "play_time")
        {
            _completed = System.Convert.ToInt32(args) >= 36000;
            if(_completed)
            {
                UnlockAchievement();
            }
        }
    }
}
