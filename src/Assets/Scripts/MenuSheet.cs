/*
 * Base class for menu screens. A sheet shows or hides its Objs, and MenuSheetManager calls
 * ActivateSheet, the fade callbacks and DeactivateSheet while switching screens. Initialize
 * supplies the player, API and data the subclasses use, and the default Next and Prev buttons
 * switch to the linked sheet when one is set.
 */
using UnityEngine;

public class MenuSheet : MonoBehaviour {

	public GameObject[] Objs;
	public MenuSheet NextSheet;
	public MenuSheet PrevSheet;

	protected MenuSheetManager _manager;
	protected LocalPlayer _local;
	protected APIManager _api;
	/// <summary>
	/// True only from fade-in completion until the next DeactivateSheet, including the one Awake
	/// makes.
	/// </summary>
	protected bool _sheetVisible;
	protected GameDataProperties _data;

	protected virtual void Awake() {
		_manager = GetComponentInParent<MenuSheetManager>();
		DeactivateSheet();
	}

	protected virtual void Start() {
	}

	protected virtual void Update() {
	}

	public virtual void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd) {
		_manager = mgr;
		_api = api;
		_local = local;
		_data = gd;
	}
	
	public virtual void ActivateSheet() {
		foreach (var o in Objs) {
			o.SetActive(true);
		}
	}

	public virtual void DeactivateSheet() {
		foreach (var o in Objs) {
			o.SetActive(false);
		}
		_sheetVisible = false;
	}

	public virtual void OnFadeInCompleted() {
		_sheetVisible = true;
	}

	public virtual void OnFadeInStarted() {
	}

	public virtual void OnFadeOutStarted() {
	}

	public virtual void OnNextButton() {
		if (NextSheet) {
			_manager.ActivateSheet(NextSheet);
		}
	}

	public virtual void OnPrevButton() {
		if (PrevSheet) {
			_manager.ActivateSheet(PrevSheet);
		}
	}

	protected virtual void OnDestroy() {
	}
}
