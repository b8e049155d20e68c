/*
 * Shows a loading screen with a random hint, then loads the scene named in
 * PTSGlobals.NextLevelName asynchronously. Awake may lower the resolution on low quality and may
 * queue the main ad. It also schedules the load for half a second later. Update starts the load
 * when that time passes, then shows progress as a percentage and as the intensity of LoadingLight.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour 
{
    public UILabel ProgressLabel;
    public UISprite Picture;
    public string[] Sprites;
    public string[] HintTexts;
    public UILabel Hint;
    public GameObject FntCache;
    public Light LoadingLight;

	private AsyncOperation _an;

    private LocalPlayer _local;
    private float _loadStart;
    private void Awake()
    {
        _local = LocalPlayer.Instance();

        if (LoadingLight)
        {
            LoadingLight.intensity = 0f;
        }

        // On low quality with screens at least 1080 tall, rendering drops to 720 lines with the
        // same aspect ratio. For example, 1920x1080 has aspect 1.78 and becomes 1280x720.
        if (_local.GameQuality == PTSQuality.eLow && Screen.height >= 1080)
        {
            float aspect = (float)Screen.width / (float)Screen.height;

            Screen.SetResolution(Mathf.RoundToInt(720f * aspect), 720, true);
        }

        // A nonzero _loadStart means a load is pending; Update starts it after this half-second
        // delay and then resets the field to 0.
        _loadStart = Time.time + 0.5f;

        if (_local.LoadAdOnLevelLoad)
        {
            // The flag is cleared first, so the ad is requested at most once per request.
            _local.LoadAdOnLevelLoad = false;

            if (!_local.MainAdReady && _local.IsAds())
            {
                _local.LoadMainAd();
            }
        }
    }

	void Start () 
	{
        if (_loadStart == 0f)
        { 
		    _an = SceneManager.LoadSceneAsync(PTSGlobals.NextLevelName);
            PTSGlobals.NextLevelName = null;
        }
        // Low priority gives the main thread more time, so the progress display can keep updating
        // during the load.
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        Hint.text = HintTexts[UnityEngine.Random.Range(0, HintTexts.Length)];
    }
	
	void Update ()
	{
		if (_an != null)
		{
			// Progress is 0 to 1. For example, 0.45 shows "Loading... 45%", and the light
			// intensity is set to 0.45.
			ProgressLabel.text = "Loading... " + Mathf.RoundToInt(_an.progress * 100f) + "%";

            if (LoadingLight)
            {
                LoadingLight.intensity = _an.progress;
            }
        }
        else
		{
			ProgressLabel.text = "Loading... 0%";
		}

        if (_loadStart > 0f)
        {
            if (_loadStart < Time.time)
            {
                _an = Application.LoadLevelAsync(PTSGlobals.NextLevelName);
                // The name is cleared once the load has started, so each request is used only
                // once.
                PTSGlobals.NextLevelName = null;

                _loadStart = 0f;
            }
        }
    }

    private void OnDestroy()
    {
    }
}
