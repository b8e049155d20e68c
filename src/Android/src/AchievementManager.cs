/*
 * Tracks achievement progress by string key, decides unlocks locally, and mirrors them to Google
 * Play Games when services are on. Initialize indexes each achievement under the progress keys it
 * watches; AddProgress and SetProgress store the latest value per key and report it to those
 * achievements, firing the unlock callback on a locked-to-unlocked change. Progress and unlocked
 * IDs persist through Serialize and DeSerialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using static SSTools;

public class AchievementManager
{
    private AchievementManager()
    {

    }

    public static AchievementManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AchievementManager();
            }

            return _instance;
        }
    }  

    public SSTools.CallbackArg UnlockCallback
    {
        set
        {
            _unlockCallback = value;
        }
    }
    
    /// <summary>
    /// Clears only the key index, not _progress or _unlocked, so calling DeSerialize first lets
    /// saved progress reach each achievement through Add; progress loaded later is seen only on the
    /// next report.
    /// </summary>
    public void Initialize(bool services)
    {
        _services = services;
        
        _achievements.Clear();

        Add(new Achievement_CoupleOfPassengers());
        Add(new Achievement_FirstPassenger());
        Add(new Achievement_HopOn());
        Add(new Achievement_LotsOfPassengers());
        Add(new Achievement_MorePassengers());
        Add(new Achievement_RaceDriver());
        Add(new Achievement_TaxiDriver());
        Add(new Achievement_NewColors());
        Add(new Achievement_SafetyFirst());
        Add(new Achievement_Shakespeare());
        Add(new Achievement_RoutePlanner());
        Add(new Achievement_ThreeOfAKind());
        Add(new Achievement_ItsSnowing());
        Add(new Achievement_NightTime());
        Add(new Achievement_500XP());
        Add(new Achievement_1KXP());
        Add(new Achievement_3KXP());
        Add(new Achievement_5KXP());
        Add(new Achievement_10KXP());
        Add(new Achievement_ImProtected());
        Add(new Achievement_TriedThemAll());
        Add(new Achievement_100());
        Add(new Achievement_Articulated());
        Add(new Achievement_BiArticulated());
        Add(new Achievement_GoodOldTaxi());
        Add(new Achievement_ClimbOn());
        Add(new Achievement_GoingGreen());
        Add(new Achievement_Turtle());
        Add(new Achievement_GettingAround());
        Add(new Achievement_CoachDriver());
        Add(new Achievement_AllTheTime());
    }

    public void Add(Achievement a)
    {
        // An achievement already unlocked by its own Unlocked check is handled by its
        // UnlockAchievement and never indexed, so it gets no reports.
        if(a.Unlocked) 
        { 
            a.UnlockAchievement(); 
            return; 
        }

        BetterList<Achievement> list = null;

        // An achievement with several keys is listed under every key for which it is still locked
        // after stored progress is applied.
        for(int i=0; i<a.Keys.Length; i++)
        {
            string key = a.Keys[i];
            
            if(_achievements.ContainsKey(key))
            {
                list = _achievements[key];
            }else
            {
                list = new BetterList<Achievement>();
                _achievements.Add(key, list);
            }

            InitializeAchievement(a, key);

            if(!a.Unlocked) 
            {
                list.Add(a);
            }else
            {
                UnlockAchievement(a);
            }
        }
    }

    /// <summary>
    /// Adds to the stored value, e.g. stored 3 plus AddProgress(key, 2) sets 5; a missing key
    /// starts from 0, and Convert.ToInt32 turns a stored null into 0.
    /// </summary>
    public void AddProgress(string key, int value)
    {
        if(_progress.ContainsKey(key))
        {
            value += System.Convert.ToInt32(_progress[key]);
        }

        SetProgress(key, value);
    }

    /// <summary>
    /// The value is stored even when no achievement watches the key, so GetIntProgress and later
    /// saves still see it.
    /// </summary>
    public void SetProgress(string key, object args)
    {
        TrackProgress(key, args);
        
        if(_achievements.ContainsKey(key))
        {
            BetterList<Achievement> list = _achievements[key];

            // Unlocked achievements stay in the list and keep receiving Report; comparing Unlocked
            // before and after each report fires the callback only on the call that unlocks it.
            for(int i=0; i<list.Count; i++)
            {
                bool unlocked = list[i].Unlocked;
                list[i].Report(key, args);
                if(_unlockCallback != null)
                {
                    if(!unlocked && list[i].Unlocked)
                    {
                        _unlockCallback.Invoke(list[i]);
                    }
                }
            }
        }
    }

    public int GetIntProgress(string key)
    {
        int ret = 0;

        if(_progress.ContainsKey(key))
        {
            ret = System.Convert.ToInt32(_progress[key]);
        }

        return ret;
    }

    private void TrackProgress(string key, object args)
    {
        if(_progress.ContainsKey(key))
        {
            _progress[key] = args;
        }else
        {
            _progress.Add(key, args);
        }
    }

    private void InitializeAchievement(Achievement a, string key)
    {
        if(_progress.ContainsKey(key))
        {
            a.Initialize(key, _progress[key]);
        }
    }

    /// <summary>
    /// Holds the live _progress and _unlocked collections rather than copies; empty ones are left
    /// out, so DeSerialize then keeps whatever it held for that part.
    /// </summary>
    public IDictionary Serialize()
    {
        Dictionary<string, object> d = new Dictionary<string, object>();

        if(_progress.Count > 0) d.Add("progress", _progress);
        if(_unlocked.Count > 0) d.Add("unlocked", _unlocked);
    
        Debug.Log(MiniJSONSS.Json.Serialize(d));

        return d;
    }

    /// <summary>
    /// Each part is replaced only when its key is present; entries of the unlocked list that are
    /// not strings become null.
    /// </summary>
    public void DeSerialize(IDictionary d)
    {
        if(d == null) return;

        if(d.Contains("progress"))
        {
            _progress.Clear();
            IDictionary progress = d["progress"] as IDictionary;
            
            foreach(string k in progress.Keys)
            {
                _progress.Add(k, progress[k]);
            }
        }

        if(d.Contains("unlocked"))
        {
            _unlocked.Clear();
            IList unlocked = d["unlocked"] as IList;
            for(int i=0; i<unlocked.Count; i++)
            {
                _unlocked.Add(unlocked[i] as String);
            }
        }
    }

    private void LocalUnlock(string id)
    {
        if(!_unlocked.Contains(id))
        {
            _unlocked.Add(id);
        }
    }

    public bool IsAchievementUnlocked(Achievement a)
    {
        return _unlocked.Contains(a.ID);
    }

    public void Clear()
    {
        _progress.Clear();
        _unlocked.Clear();  
        _achievements.Clear();
    }

    /// <summary>
    /// With services on, the count comes from Play Games CurrentSteps; otherwise only the first
    /// key's stored progress is read.
    /// </summary>
    public int GetAchievementProgress(Achievement a)
    {
        if(_services)
        {
            return GooglePlayGames.PlayGamesPlatform.Instance.GetAchievement(a.ID).CurrentSteps;
        }else
        {
            int ret = 0;
            
            if(_progress.ContainsKey(a.Keys[0]))
            {
                ret = System.Convert.ToInt32(_progress[a.Keys[0]]);
            }

            return ret;
        }
    }

    /// <summary>
    /// The local record is written first and kept whatever the Play Games result, since the
    /// callback ignores success.
    /// </summary>
    public void UnlockAchievement(Achievement a)
    {
        LocalUnlock(a.ID);
        if(_services)
        {
            GooglePlayGames.PlayGamesPlatform.Instance.UnlockAchievement(a.ID, 
                (bool success)=>{
                    }
                    );
        }
    }

    public void IncrementAchievement(Achievement a, int steps, int current, int total)
    {
        // Unlocks locally once the new total reaches the target, e.g. current 8 plus steps 2
        // against total 10.
        if((steps+current) >= total)
        {
            LocalUnlock(a.ID);
        }
        if(_services)
        {            
            GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement(a.ID, steps, 
                (bool success) => {
                    }
                    );
        }
    }
    
    private SSTools.CallbackArg _unlockCallback = null;
    private bool _services = false;

    private Dictionary<string, BetterList<Achievement> > _achievements = new Dictionary<string, BetterList<Achievement> >();
    
    private List<string> _unlocked = new List<string>();
    /// <summary>
    /// Latest value per key as object: an int after AddProgress, or anything passed to SetProgress
    /// or read by DeSerialize.
    /// </summary>
    private Dictionary<string, object> _progress = new Dictionary<string, object>();

    private static AchievementManager _instance = null;
}
