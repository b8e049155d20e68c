using System.Collections;
using UnityEngine;

// The city's map on the HUD. It is built from the level's cells over a few frames (Progress in %), moves
// with the world's origin (SetMapShift adds the origin's offset) and shows the player as an arrow. The
// route maker borrows its content into its own panel (ChangeParents) and adds its marks (AddMinimapElement).
public class IWMinimap : MonoBehaviour
{
	public UIPanel MinimapPanel;
	public Transform MinimapParent;
	public GameObject CellPrefab;
	public Transform Arrow;
	public float CellSize = 20f;
	public int CellsPerFrame = 20;

	public static IWMinimap Instance { get; private set; }

	[HideInInspector] public int MinX, MaxX, MinY, MaxY;

	Transform _content;
	Vector3 _shift;
	int _progress;
	bool _ready, _visible;

	public int Progress { get { return _progress; } }

	void Awake()
	{
		Instance = this;
		_content = new GameObject("MinimapContent").transform;
		_content.parent = MinimapParent;
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	IEnumerator Start()
	{
		while (IWManager.Instance == null || IWManager.Instance.Cells.Count == 0)
			yield return null;

		int done = 0, total = IWManager.Instance.Cells.Count;
		bool first = true;
		foreach (string key in IWManager.Instance.Cells.Keys)
		{
			int i = key.IndexOf("_");
			int x = int.Parse(key.Substring(0, i)), y = int.Parse(key.Substring(i + 1));
			MinX = first || x < MinX ? x : MinX;
			MaxX = first || x > MaxX ? x : MaxX;
			MinY = first || y < MinY ? y : MinY;
			MaxY = first || y > MaxY ? y : MaxY;
			first = false;
			if (CellPrefab != null)
				AddMinimapElement(x, y, 0f, 0f, Instantiate<GameObject>(CellPrefab));
			_progress = ++done * 100 / total;
			if (done % CellsPerFrame == 0)
				yield return null;
		}
		_ready = true;
	}

	public bool IsReady()
	{
		return _ready;
	}

	public void SetMapShift(Vector3 shift)
	{
		_shift += shift;
	}

	public Vector3 GetMapShift()
	{
		return _shift;
	}

	public void Show(bool show)
	{
		_visible = show;
		MinimapPanel.gameObject.SetActive(show);
	}

	public bool IsVisible()
	{
		return _visible;
	}

	public void ShowArrow(bool show)
	{
		if (Arrow != null)
			Arrow.gameObject.SetActive(show);
	}

	public void ChangeParents(UIPanel panel, Transform parent)
	{
		MinimapPanel = panel;
		MinimapParent = parent;
		_content.parent = parent;
	}

	/// <summary>Places a mark on the map at cell (x, y), offset in metres within the cell.</summary>
	public void AddMinimapElement(int x, int y, float offX, float offY, GameObject go)
	{
		go.transform.parent = _content;
		go.transform.localPosition = new Vector3(x + offX / 108f, y + offY / 108f, 0f) * CellSize;
	}

	void Update()
	{
		_content.localPosition = new Vector3(_shift.z, _shift.x, 0f) * (CellSize / 108f);
		IWPlayer player = IWPlayer.Instance;
		if (Arrow != null && player != null)
		{
			Vector3 p = player.Transf.position - _shift;
			Arrow.localPosition = _content.localPosition + new Vector3(p.z, p.x, 0f) * (CellSize / 108f);
			Arrow.localEulerAngles = new Vector3(0f, 0f, -player.Transf.eulerAngles.y);
		}
	}
}
