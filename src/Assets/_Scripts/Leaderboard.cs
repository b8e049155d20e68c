/*
 * Shows a ranked leaderboard in a recycling scroll table, fetching rows from the server in pages
 * of 24 and caching them in an SSChunkList indexed by absolute rank. The table works in its own
 * indexes, and _rowBase is added to turn a table index into a rank, so one table can show the top
 * of the board or a window around the player. InitializeItem fills each visible row and asks for
 * the next or previous page when it reaches the edge of the cached data. Each reply handler stores
 * rows at their absolute ranks and resets the table's index bounds. Only one request runs at a
 * time, with the Loading object serving as the busy flag.
 */
using UnityEngine;
using System;
using System.Collections;

public class Leaderboard : MonoBehaviour
{
    /// <summary>
    /// Size of the rank window the table may page through; Show Me mode centres it on the player,
    /// MAXROWS / 2 either side.
    /// </summary>
    static int MAXROWS = 2000;

    public SSWrapTable Wrap;
    public string URL;
    public GameObject Loading;
    public UILabel ShowMe;

    protected APIManager _api;
    protected bool _showMe;
    protected Profile _profile;
    protected int _rowHigh;
    protected int _rowLow;
    protected int _rowBase;
    /// <summary>
    /// Cache of rows keyed by absolute rank; each row is an IList whose item 0 is the player name
    /// and item 1 the score value.
    /// </summary>
    protected SSChunkList<IList> _chunk = new SSChunkList<IList>(5, 24);

    private void Awake()
    {
        // A max index of -1 leaves the table empty until the first reply sets real bounds.
        Wrap.maxIndex = -1;
        Wrap.onInitializeItem += InitializeItem;
    }

    public void Initialize(APIManager api)
    {
        // Runs its body once; later calls are ignored because _api is only set here.
        if (_api != null)
            return;

        _profile = LocalPlayer.Instance().ActiveProfile;
        _rowHigh = MAXROWS;
        ShowMe.enabled = true;
        _api = api;
        LeaderboardRequestContext c = new LeaderboardRequestContext();
        c.Count = 24;
        c.Offset = 0;
        // Queries are built as URL/offset-count/, here URL/0-24/ for the first page.
        SendQuery(URL + "/" + c.Offset.ToString() + "-" + c.Count.ToString() + "/", c);
    }

    protected void SendQuery(string query, LeaderboardRequestContext context, APIManager._ResponseCallback callback = null)
    {
        // Loading being active means a request is in flight, so a new query at that moment is
        // dropped rather than queued.
        if (Loading.activeSelf)
            return;
        Loading.SetActive(true);
        ShowMe.gameObject.SetActive(false);
        if (callback == null)
            _api.SendDuxRequest(query, null, OnDataReceived, context);
        else
            _api.SendDuxRequest(query, null, callback, context);
    }

    void Start()
    {
        Loading.SetActive(false);
        ShowMe.gameObject.SetActive(false);
    }

    void Update()
    {
    }

    void InitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        UILabel l1 = go.transform.GetChild(0).GetComponent<UILabel>();
        UILabel l2 = go.transform.GetChild(1).GetComponent<UILabel>();

        if (_api == null)
        {
            l1.text = String.Empty;
            l2.text = String.Empty;
            return;
        }
        // The table passes an index relative to the current window; adding _rowBase gives the
        // absolute rank used by the cache and shown to the user.
        realIndex += _rowBase;
        IList item = _chunk[realIndex];
        if (item != null)
        {
            // The player's own row is matched by name, only for a signed-in profile (ID above 0),
            // and wrapped in a yellow colour tag.
            if (_profile != null && _profile.ID > 0 && _profile.Name == (item[0].ToString()))
            {
                // Ranks are shown 1-based, so cached index 0 displays as "1.".
                l1.text = "[ffff00]" + (realIndex + 1) + ". " + item[0].ToString() + "[-]";
                l2.text = FormatValue(item[1]);
            }
            else
            {
                l1.text = (realIndex + 1) + ". " + item[0].ToString();
                l2.text = FormatValue(item[1]);
            }
        }
        else
        {
            l1.text = String.Empty;
            l2.text = String.Empty;
        }
        // Prefetch downward: the first visible row whose successor is not cached asks for the 24
        // rows after it, up to _rowHigh.
        if (_chunk[realIndex + 1] == null)
        {
            if (realIndex < _rowHigh)
            {
                LeaderboardRequestContext c = new LeaderboardRequestContext();
                c.Count = 24;
                c.Offset = realIndex + 1;
                SendQuery(URL + "/" + c.Offset.ToString() + "-" + c.Count.ToString() + "/", c);
            }
        }
        else if (Wrap.minIndex > 0)
        {
            // Prefetch upward: when the table's first row is drawn and is above _rowLow, ask for
            // the 24 rows before it; for rank 10 the offset -14 is clamped to 0.
            if (realIndex == Wrap.minIndex + _rowBase && realIndex > _rowLow)
            {
                LeaderboardRequestContext c = new LeaderboardRequestContext();
                c.Count = 24;
                c.Offset = realIndex - 24;
                if (c.Offset < 0)
                    c.Offset = 0;
                SendQuery(URL + "/" + c.Offset.ToString() + "-" + c.Count.ToString() + "/", c);
            }
        }
    }

    /// <summary>
    /// Turns the score cell into text; subclasses override it for distance and time scores.
    /// </summary>
    protected virtual string FormatValue(object value)
    {
        return value.ToString();
    }

    void OnDataReceived(APIResponse r)
    {
        if (r.IsResponseSuccess())
        {
            IList l = r.Data as IList;
            if (l.Count > 0)
            {
                LeaderboardRequestContext c = r.Context as LeaderboardRequestContext;
                int index = c.Offset;
                foreach (object item in l)
                {
                    IList row = item as IList;
                    // Rows land at their absolute rank, starting from the offset the request was
                    // made with, carried back in the response context.
                    _chunk[index] = row;
                    index++;
                }
                // Table bounds come from the cached run around the new offset, shifted into table
                // indexes by _rowBase.
                Wrap.minIndex = _chunk.GetMinIndex(c.Offset) - _rowBase;
                Wrap.maxIndex = _chunk.GetMaxIndex(c.Offset) - _rowBase;
                Wrap.RefreshData();
            }
        }
        // Runs whether or not the request succeeded, so the busy flag is always cleared and a new
        // query can go out.
        Loading.SetActive(false);
        ShowMe.gameObject.SetActive(true);
    }

    /// <summary>
    /// Toggles between the player's neighbourhood and the top of the board; does nothing for a
    /// profile with ID 0 or below, as the offline profile has.
    /// </summary>
    public void OnShowMeToggle()
    {
        Profile p = _profile;
        if (p == null)
            return;
        if (p.ID <= 0)
            return;
        bool prevShowMe = _showMe;

        _showMe = !_showMe;
        if (prevShowMe != _showMe)
        {
            if (_showMe)
            {
                ShowMe.text = "Show Top";
                // The player query is URL/ID/ with an empty context; its reply carries its own
                // offset, read in OnDataReceivedShowMe.
                SendQuery(URL + "/" + p.ID + "/", new LeaderboardRequestContext(), OnDataReceivedShowMe);
            }
            else
            {
                ShowMe.text = "Show Me";
                LeaderboardRequestContext c = new LeaderboardRequestContext();
                c.Count = 24;
                c.Offset = 0;
                SendQuery(URL + "/" + c.Offset.ToString() + "-" + c.Count.ToString() + "/", c, OnDataReceivedTop);
            }
        }
    }

    void OnDataReceivedShowMe(APIResponse r)
    {
        ShowMe.gameObject.SetActive(true);
        if (r.IsResponseSuccess())
        {
            IList l = r.Data as IList;
            // The reply states the absolute rank of its first row under "offset".
            int offset = SSTools.GetDictInt("offset", r.Dict);
            int showme = -1;
            int index = 0;
            foreach (object item in l)
            {
                IList row = item as IList;
                if (showme < 0 && row[0].ToString() == LocalPlayer.Instance().ActiveProfile.Name)
                {
                    // The first row matching the active profile's name sets the window: rank 1500
                    // gives _rowLow 500, _rowHigh 2500 and _rowBase 500, so the player sits at
                    // table index 1000.
                    showme = offset + index;
                    _rowHigh = showme + MAXROWS / 2;
                    _rowLow = showme - MAXROWS / 2;
                    if (_rowLow < 0)
                        _rowLow = 0;
                    _rowBase = _rowLow;
                }
                _chunk[offset + index] = row;
                index++;
            }
            Wrap.minIndex = _chunk.GetMinIndex(offset) - _rowBase;
            Wrap.maxIndex = _chunk.GetMaxIndex(offset) - _rowBase;
            Wrap.ScrollToIndex(showme - _rowBase);
            Wrap.RefreshData();
        }
        Loading.SetActive(false);
    }

    /// <summary>
    /// Going back to the top resets the table and the window to ranks 0 through MAXROWS with no
    /// base shift, then stores the rows as a normal page.
    /// </summary>
    void OnDataReceivedTop(APIResponse r)
    {
        Wrap.Reset();
        _rowLow = 0;
        _rowHigh = MAXROWS;
        _rowBase = 0;
        OnDataReceived(r);
    }
}

public class LeaderboardDistance : Leaderboard
{
    protected override string FormatValue(object value)
    {
        // The value must be a boxed long; 12345 is shown as "12km 345m".
        long m = (long)value;
        return (m / 1000) + "km " + (m % 1000) + "m";
    }
}

public class LeaderboardGameTime : Leaderboard
{
    protected override string FormatValue(object value)
    {
        // The value is taken as whole seconds from a boxed long; 3725 is shown as "01:02:05".
        int t = (int)((long)value);
        TimeSpan ts = new TimeSpan(0, 0, t);
        return ts.ToString();
    }
}
