/*
 * Subscribes to the centering control's finish event in Awake, centers on the first leaderboard on
 * the first Update, then initializes whichever leaderboard ends up centered with the API stored by
 * Initialize.
 */
using UnityEngine;

public class LeaderboardManager : MonoBehaviour
{
    public Leaderboard[] Leaderboards;
    public UIScrollView View;
    public UICenterOnChild CoC;

    APIManager _api;
    bool _init = true;

    private void Awake()
    {
        CoC.onFinished += OnCenterLeaderboard;
    }

    void Start()
    {
    }

    void Update()
    {
        if (_init)
        {
            _init = false;
            if (Leaderboards.Length > 0)
                CoC.CenterOn(Leaderboards[0].transform);
        }
    }

    public void Initialize(APIManager api)
    {
        _api = api;
    }

    void OnCenterLeaderboard()
    {
        foreach (var lb in Leaderboards)
        {
            if (lb.gameObject == CoC.centeredObject)
            {
                // Passes null if Initialize has not been called yet.
                lb.Initialize(_api);
                break;
            }
        }
    }
}
