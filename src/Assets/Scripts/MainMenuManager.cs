using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;

// The menu's controller on "_GameManager_", beside the menu music.
public class MainMenuManager : GameManager
{
	public MenuSheetManager SheetManager;
	public APIManager API;
	public MenuSheet Welcome;
	public MenuSheet Completed;
	public AdOfferSheet Offer;

	// The store's products (IAPManager) as the profile's Flags bits: any one stops the ads, 8 doubles the XP.
	static readonly string[] Products = { "com.jallerel.pts.cars", "com.jallerel.pts.upgrades", "com.jallerel.pts.levels", "com.jallerel.pts.doublexp" };

	protected override void Start()
	{
		base.Start();
		// A level entered from the menu plays the chosen mission (a level scene started alone tries its own Mode).
		_local.RealGameplay = true;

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
		ConsumePurchases();
		_local.AdOffers.Tick();
		AddOfferCredits();

		if (Input.GetKeyDown(KeyCode.Escape) && SheetManager.ActiveSheet) {
			SheetManager.ActiveSheet.OnPrevButton();
		}
	}

	void ConsumePurchases()
	{
		for (Product p = _local.GetPurchase(); p != null; p = _local.GetPurchase()) {
			_local.Flags |= 1 << System.Array.IndexOf(Products, p.definition.id);
			_local.RemovePurchase(p);
			_local.Save(GameData);
			SheetManager.Notification.Add("Purchase completed!", false);
		}
	}

	// The offerwall credits the provider counts beyond those already given become XP once.
	void AddOfferCredits()
	{
		AdOffers ado = _local.AdOffers;
		int credits = ado.GetTotalCredits() - _local.GetAdXP(ado.GetProviderId());
		if (credits <= 0)
			return;

		_local.SetAdXP(ado.GetProviderId(), ado.GetTotalCredits());
		if (SheetManager.ActiveSheet == Offer) {
			Offer.SetReward(credits);
		} else {
			_local.XP += credits;
			_local.Save(GameData);
			SheetManager.Notification.Add("+" + credits + " XP", false);
		}
	}
}
