/*
 * Base scene manager that registers itself as the static instance, finds or creates the persistent
 * game data object, and loads saved data once per session. Awake caches the local player and sets
 * the instance; Start then reads performance stats and, if no save has been loaded yet, loads one
 * into GameData. It also provides a recursive child transform search.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
	public GameObject GameDataPrefab;
	public GameObject[] LocalSpawnPoints;
	public bool LoadSavedData = true;

	PerformanceStats _stats;
	protected GameObject _localPlayer;
	protected int _lastReceiveTime = 0;

	//OnGUI custom info msgs
	protected string _onscreenText;
	protected vp_Timer _onscreenTextTimer;
	protected LocalPlayer _local;
	GameDataProperties _gamedata;

	/// <summary>
	/// Set in Awake, so Instance returns null before any manager has woken and the most recently
	/// awoken one afterwards.
	/// </summary>
	private static GameManager _instance = null;

	public static GameManager Instance ()
	{
		return _instance;
	}

	public PerformanceStats PerfStats { get { return _stats; } }

	public GameObject LocalPlayer { get { return _localPlayer; } }

	public LocalPlayer Local { get { return _local; } }

	/// <summary>
	/// Looks up the object named "_GameData_" first so that a copy surviving a scene load is
	/// reused, and instantiates the prefab under that name only when none exists.
	/// </summary>
	public GameDataProperties GameData {
		get {
			if (_gamedata == null) {
				GameObject data = GameObject.Find ("_GameData_");
				if (data == null) {
					data = Instantiate (GameDataPrefab);
					data.name = "_GameData_";
				}
				_gamedata = data.GetComponent<GameDataProperties> ();
			}
			return _gamedata;
		}
	}

	protected virtual void Awake ()
	{
		_local = global::LocalPlayer.Instance ();
		_instance = this;
		Application.runInBackground = false; //pause on minimize
	}

	private void OnDestroy ()
	{
		// The pending text timer is cancelled so it cannot fire after this manager is destroyed.
		if (_onscreenTextTimer) {
			_onscreenTextTimer.Cancel ();
			_onscreenTextTimer = null;
		}
	}

	protected virtual void Start ()
	{
		_stats = GetComponent<PerformanceStats> ();
		//load return from gameplay
		if (!_local.SaveGameLoaded) {
			if (LoadSavedData && !_local.Load (GameData)) {
				Debug.Log ("Unable to load saved data!");
			}
			_local.SaveGameLoaded = true;
		}
	}
	

	protected virtual void Update ()
	{
	}

	public GameObject GetLocalSpawnPoint ()
	{
		// Always returns the first spawn point; the array must hold at least one entry.
		return LocalSpawnPoints [0];
	}

	private void OnApplicationQuit ()
	{
	}

	#region FINDING & SETTING STUFF

	/// <summary>
	/// Depth-first search that checks each child before descending into it, returning the first
	/// name match or null when nothing matches.
	/// </summary>
	public static Transform FindChildTransform (string name, Transform parent)
	{
		for (int i=0; i < parent.childCount; i++) {
			Transform t = parent.GetChild (i);
			if (t.name == name) {
				return t;
			}
			if (t.childCount > 0) {
				Transform res = FindChildTransform (name, t);
				if (res != null) {
					return res;
				}
			}
		}

		return null;
	}

	#endregion //FINDING & SETTING STUFF

	public void ShowOnScreenText (string text, float timeout)
	{
		Debug.Log ("TODO: ShowOnScreenText " + text);
	}

	public virtual void EnableCharacter (bool enable, bool input = false)
	{
	}
}
