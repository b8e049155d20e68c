using System.Collections;
using UnityEngine;

// The menu's controller on "_GameManager_", beside the menu music.
public class MainMenuManager : GameManager
{
	public MenuSheetManager SheetManager;
	public APIManager API;
	public MenuSheet Welcome;
	public MenuSheet Completed;

	protected override void Start()
	{
		base.Start();

		foreach (MenuSheet sheet in SheetManager.GetComponentsInChildren<MenuSheet>(true)) {
			sheet.Initialize(SheetManager, API, _local, GameData);
		}

		AudioSource music = GetComponent<AudioSource>();
		music.volume = _local.MusicVolume;
		music.enabled = _local.MusicVolume > 0.01f;

		StartCoroutine(ActivateFirstSheet());
	}

	// The sheet manager needs its Start before the first sheet fades in.
	IEnumerator ActivateFirstSheet()
	{
		yield return null;
		SheetManager.ActivateSheet(_local.MenuMode == MenuMode.eCompleted ? Completed : Welcome);
		_local.MenuMode = MenuMode.eStart;
	}

	protected override void Update()
	{
		base.Update();

		SSBundleManager.Instance.Tick();

		if (Input.GetKeyDown(KeyCode.Escape) && SheetManager.ActiveSheet) {
			SheetManager.ActiveSheet.OnPrevButton();
		}
	}
}
