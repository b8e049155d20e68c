/*
 * Runs the intro scene: it sets frame rate and screen sleep, starts in-app purchases when needed,
 * and starts Google Play Games sign-in, whose callback marks the services as done on the
 * LocalPlayer. Animation callbacks OnIntroFinished and OnTitleFinished set _waiting and
 * _canLoadLevel. Update watches these flags together with ServiceInitializeCompleted. Once both
 * the services and the animations are done, it loads the "LevelLoader" scene with "Menu" as the
 * next level.
 */
using UnityEngine;
using static SSTools;

public class IntroManager : MonoBehaviour
{
    public TweenAlpha TitleTween;

    #region PROTECTED
    protected LocalPlayer _local;
    protected bool _canLoadLevel;
    protected bool _waiting;
    #endregion

    #region PUBLIC
    public void Awake()
    {
        // Caps rendering at 30 frames per second, and NeverSleep keeps the screen from dimming
        // during the intro.
        Application.targetFrameRate = 30;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public void Start()
    {
        _local = LocalPlayer.Instance();

        // Purchases are only initialized when no save game is loaded yet and the biller is not
        // already ready.
        if (!_local.SaveGameLoaded && !PTSGlobals.BillerReady)
        {
            IAPManager.Instance.Initialize(_local);
        }

        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();

        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = PTSGlobals.Beta;
        GooglePlayGames.PlayGamesPlatform.Activate();

        // Sign-in failure still sets ServiceInitializeCompleted, so the intro never waits forever;
        // only Services records the outcome.
        Social.localUser.Authenticate(delegate(bool success)
                {
                    _local.Services = success;

                    Debug.Log("Authenticate " + success);

                    if (success)
                    {
                        Debug.Log("Authenticated: " + Social.localUser.authenticated + ", ID: " + Social.localUser.id + ", userName: " + Social.localUser.userName + ", State: " + Social.localUser.state.ToString());
                    }

                    _local.ServiceInitializeCompleted = true;
                });
    }
    void Update()
    {
        // On Android the back button arrives as Escape.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        if (_local.ServiceInitializeCompleted)
        {
            if (_canLoadLevel)
            {
                // Disabling the component first stops later frames from calling LoadScene again.
                enabled = false;
                PTSGlobals.NextLevelName = "Menu";
                UnityEngine.SceneManagement.SceneManager.LoadScene("LevelLoader");
            }
        }

        if (_waiting)
        {
            // While waiting, the title is reversed once services finish, and only if its tween is
            // not already running.
            if (_local.ServiceInitializeCompleted)
            {
                if (!TitleTween.enabled)
                {
                    TitleTween.PlayReverse();
                }
            }
        }
    }
    public void OnIntroFinished()
    {
        // If services are already done, the title step is skipped and loading is allowed at once.
        if (_local.ServiceInitializeCompleted)
        {
            _canLoadLevel = true;
        }
        else
        {
            TitleTween.PlayForward();
        }
    }
    #endregion
    public void OnTitleFinished()
    {
        // The first call only starts the wait; the second call allows loading.
        if (!_waiting)
        {
            _waiting = true;
        }
        else
        {
            _waiting = false;
            _canLoadLevel = true;
        }
    }
}
