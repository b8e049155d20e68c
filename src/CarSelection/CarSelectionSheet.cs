/*
 * Builds and drives a vehicle selection screen in which a scrollable grid of car items, each
 * showing a render texture of a 3D car, is kept index-aligned with the vehicle data list and the
 * CarPaintManager list. Awake builds one grid item per manager; scrolling (OnMove) and centring
 * (OnCenterVehicle) pick the active vehicle, refresh the paint and upgrade helper widgets, and
 * toggle which 3D cars are shown. The _upgradeInit flag is raised while those helpers are
 * reinitialised so that their selection callbacks are ignored. Activation refreshes lock state
 * from player XP, and deactivation saves local data.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CarSelectionSheet : MenuSheet {

	public GameObject MenuCarsRoot;

	public RenderTexture[] RenderTexs;
	public int[] Layers;

	public GameObject CarItemPrefab;

	public UICenterOnChild CoC;
	public UIButton NextButton;

	public UIWidget PaintContainer;
	public UIWidget UpgradeContainer;

	public UILabel XPValue;

	public ShopSheet Shop;
	public MenuSheet Offer;
	public GameObject OfferBtn;

	public UIButton EditDisplayBtn;
	public GameObject LCDInput;
	public UIInput LongLCD;
	public UIInput ShortLCD;

	public Texture2D _defaultPaint;

	bool _fadein;
	bool _fadeout;

	UIPanel _panel;

	Transform _transf;

	List<PaintHelper> _paintUpgrades = new List<PaintHelper>();
	List<VehicleUpgradeHelper> _vehicleUpgrades = new List<VehicleUpgradeHelper>();

	List<Transform> _vehicles = new List<Transform>(); //vehicle items in uitable

	int _activeVehicle;

	bool _upgradeInit = false;

	/// <summary>
	/// Filled lazily on first access, including inactive children, so the order of cars under
	/// MenuCarsRoot fixes the index used for _vehicles and _data.Vehicles.
	/// </summary>
	CarPaintManager[] _carPaintManagers;
	public CarPaintManager[] CarPaintManagers {
		get {
			if (_carPaintManagers == null) {
				_carPaintManagers = MenuCarsRoot.GetComponentsInChildren<CarPaintManager>(true);
			}
			return _carPaintManagers;
		}
	}

	protected override void Awake () {

		base.Awake();

		_transf = transform;

		_panel = CoC.transform.parent.GetComponent<UIPanel>();
		_panel.onClipMove += OnMove;

		CoC.onFinished += OnCenterVehicle;

		UIGrid grid = CoC.GetComponent<UIGrid>();

		List<Transform> children = grid.GetChildList();
		// Existing grid children are destroyed immediately so the later Reposition lays out only
		// the items created below.
		for (int i = 0; i < children.Count; i++) {
			Transform t = children[i];
			GameObject.DestroyImmediate(t.gameObject);
		}

		for (int i = 0; i < CarPaintManagers.Length; i++) {

			CarPaintManager cpm = CarPaintManagers[i];

			// Cameras are shared in a cycle of four: manager 5 uses Layers[1] and RenderTexs[1],
			// like manager 1, so both arrays need at least four entries once there are four or
			// more cars.
			cpm.Initialize(Layers[i % 4], RenderTexs[i % 4], _defaultPaint);

			GameObject go = NGUITools.AddChild(grid.gameObject, CarItemPrefab);

			UIButton ib = go.GetComponent<UIButton>();
			ib.onClick.Add(new EventDelegate(OnSelectVehicle));

			CarItem ci = go.GetComponent<CarItem>();
			ci.Tex.mainTexture = RenderTexs[i % 4];


			ib = ci.ShopButton;
			ib.onClick.Add(new EventDelegate(OnShopButton));

			_vehicles.Add(go.transform);
		}

		grid.Reposition();

		// Helpers are collected in child order; UpdatePaintUpgrades and UpdateVehicleUpgrades
		// index them by paint or upgrade position, so each container needs at least as many
		// children as a vehicle has paints or upgrades.
		for (int i = 0; i < PaintContainer.transform.childCount; i++) {
			Transform t = PaintContainer.transform.GetChild(i);
			_paintUpgrades.Add(t.GetComponent<PaintHelper>());
		}

		for (int i = 0; i < UpgradeContainer.transform.childCount; i++) {
			Transform t = UpgradeContainer.transform.GetChild(i);
			_vehicleUpgrades.Add(t.GetComponent<VehicleUpgradeHelper>());
		}
	}

	protected override void Update() {

		// Lights move at 1 intensity unit per second, toward 0.5 while fading in and toward 0
		// while fading out; OnFadeInCompleted then sets them to 0.85.
		if (_fadein) {
			foreach (CarPaintManager cpm in CarPaintManagers) {
				cpm.ItemLight.intensity = Mathf.MoveTowards(cpm.ItemLight.intensity, 0.5f, Time.deltaTime);
			}
		}

		if (_fadeout) {
			foreach (CarPaintManager cpm in CarPaintManagers) {
				cpm.ItemLight.intensity = Mathf.MoveTowards(cpm.ItemLight.intensity, 0f, Time.deltaTime);
			}
		}
	}

	public override void DeactivateSheet() {
		base.DeactivateSheet();


		if (_manager) {
			_manager.Notification.CancelActiveMessage(true);
		}

		foreach (CarPaintManager cpm in CarPaintManagers) {
			cpm.ItemLight.intensity = 0f;
		}

		MenuCarsRoot.SetActive(false);
		_fadeout = false;

		Resources.UnloadUnusedAssets();

		if (_local != null) {
			_local.Save(_data);
		}

	}

	public override void ActivateSheet() {
		base.ActivateSheet();

		MenuCarsRoot.SetActive(true);

		RefreshData();
	}

	public void RefreshData() {

		// Lock state compares each car's cost with player XP: cost 500 with 320 XP locks it. Only
		// the vehicle whose ID matches the saved one gets its helpers rebuilt and is centred.
		for (int i = 0; i < _data.Vehicles.Length; i++) {
			VehicleProperties vp = _data.Vehicles[i];
			CarPaintManagers[i].SetLocked(vp.UnlockCost > _local.XP);

			CarItem ci = _vehicles[i].GetComponent<CarItem>();
			ci.ShowShop(false, true);

			if (_local.VehicleID == vp.ID) {
				UpdatePaintUpgrades(vp);
				UpdateVehicleUpgrades(vp);
				StartCoroutine(InitialSelectVehicle());
			}
		}
		XPValue.text = _local.XP.ToString();
	}

	IEnumerator InitialSelectVehicle() {
		// Centring is deferred to the end of the frame rather than done inside RefreshData.
		yield return new WaitForEndOfFrame();
		VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
		CoC.CenterOn(_vehicles[vp.DataIdx]);
	}

	#region MenuSheet
	public override void OnFadeInCompleted() {
		base.OnFadeInCompleted();

		_fadein = false;

		foreach (CarPaintManager cpm in CarPaintManagers) {
			cpm.ItemLight.intensity = 0.85f;
		}
	}

	public override void OnFadeInStarted() {
		base.OnFadeInStarted();

		_fadein = true;
	}

	public override void OnFadeOutStarted() {
		base.OnFadeOutStarted();

		_fadeout = true;
	}
	#endregion


	public void OnSelectVehicle() {
	}

	public void OnCarPaintSelected(object arg) {

		// Ignores calls made while UpdatePaintUpgrades is reinitialising the helpers, so setting
		// up the widgets does not count as a player choice.
		if (_upgradeInit) {
			return;
		}

		PaintHelper ph = arg as PaintHelper;

		if (ph != null) {
			ph.PaintProps.Vehicle.ActivePaint = ph.Index;

			CarPaintManagers[ph.PaintProps.Vehicle.DataIdx].SetPaint(ph.PaintProps);

			_manager.Notification.Add(ph.PaintProps.Name, false);

			// Index 0 is the first paint in the vehicle's list; choosing any other paint counts
			// toward the colour achievement.
			if (ph.Index > 0) {
				AchievementManager.Instance.SetProgress("new_color", true);
			}
		}
	}

	#region LCD TEXT
	public void OnEditVehicleDisplays() {

		LCDInput.SetActive(true);

		LongLCD.value = _local.LCDLong;
		ShortLCD.value = _local.LCDShort;
	}

	public void OnRouteNameChanged() {
	}

	public void OnRouteNumberChanged() {
	}

	string _validchars = "ABCDEFGHIJKLMNOPRSTUVXYZW 1234567890()*+,.-!";
	string _validnumbers = "1234567890";
	public void OnEditDisplayCompleted() {
		string rn = LongLCD.value.ToUpperInvariant();
		Dictionary<char, bool> chars = new Dictionary<char, bool>();

		foreach (char c in _validchars) {
			chars.Add(c, true);
		}
		// Every character of the uppercased long text must be in _validchars; the first one that
		// is not aborts with a message and nothing is saved.
		foreach (char c in rn) {
			if (chars.ContainsKey(c) == false) {
				_manager.Notification.Add("Invalid character '" + c + "', valid characters are: " + _validchars , true);
				return;
			}
		}

		rn = ShortLCD.value;
		// The short display text is only length-checked here: more than three characters aborts
		// before anything is stored.
		if (rn.Length > 3) {
			_manager.Notification.Add("Short display maximum length is 3 numbers!", true);
			return;
		}

		chars.Clear();

		_local.LCDLong = LongLCD.value.ToUpperInvariant();
		_local.LCDShort = rn;
		LCDInput.SetActive(false);

		_local.Save(_data);

		// Only the currently centred car's display is rewritten; other cars pick up the text when
		// OnCenterVehicle next makes them visible.
		for (int i = 0; i < _vehicles.Count; i++) {
			Transform t = _vehicles[i];
			if (t.gameObject == CoC.centeredObject) {
				UpdateLCDText(CarPaintManagers[i].LCD);
				break;
			}
		}
		AchievementManager.Instance.SetProgress("lcd", true);
		_manager.Notification.Add("Display text updated!", true);
	}
	#endregion

	#region Vehicle Upgrades
	public override void OnNextButton() {
		base.OnNextButton();
	}

	void UpdatePaintUpgrades(VehicleProperties vp) {

		_upgradeInit = true;

		for (int i = 0; i < vp.Paints.Length; i++) {
			PaintProperties pp = vp.Paints[i];

			// Locked when the paint costs more than the vehicle's own XP, or the vehicle itself is
			// still locked: with vehicle XP 100, a 150-cost paint is locked. Only an active and
			// unlocked paint is applied to the car.
			bool locked = (pp.UnlockCost > pp.Vehicle.XP) || (vp.UnlockCost > _local.XP);
			bool active = vp.ActivePaint == i;
			_paintUpgrades[i].Initialize(_manager.Notification, pp, locked, active, i, OnCarPaintSelected);

			if (active && locked == false) {
				CarPaintManagers[vp.DataIdx].SetPaint(pp);
			}
		}
		_upgradeInit = false;
	}

	void UpdateVehicleUpgrades(VehicleProperties vp) {

		_upgradeInit = true;
		for (int i = 0; i < vp.Upgrades.Length; i++) {
			UpgradeProperties up = vp.Upgrades[i];

			// Uses the same rule as paints: the upgrade's cost is checked against the vehicle's
			// XP, and the vehicle's cost against the player's XP.
			bool locked = (up.UnlockCost > up.Vehicle.XP) || (vp.UnlockCost > _local.XP);
			_vehicleUpgrades[i].Initialize(_manager.Notification, up, locked, OnVehicleUpgradeChanged);
		}
		_upgradeInit = false;
	}

	void OnVehicleUpgradeChanged(object arg) {
		
		if (!_sheetVisible ) {
			return;
		}

		if (_upgradeInit) {
			return;
		}

		// The argument is an object array whose first element is the changed helper.
		object[] args = (object[])arg;
		VehicleUpgradeHelper vuh = args[0] as VehicleUpgradeHelper;
		// The achievement fires only when the upgrade at index 1 of the active vehicle is switched
		// on.
		if (vuh.UpgradeProperties.Active && vuh.UpgradeProperties == _data.Vehicles[_activeVehicle].Upgrades[1]) {
			AchievementManager.Instance.SetProgress("upgrade_seatbelt", true);
		}
		
		_manager.Notification.Add(vuh.UpgradeProperties.Name, false);
	}
	#endregion

	void OnCenterVehicle() {
		for (int i = 0; i < _vehicles.Count; i++) {
			Transform t = _vehicles[i];
			CarItem ci = t.GetComponent<CarItem>();
			// Selecting happens only for the centred item and only if affordable. Notifications
			// and helper rebuilds run only when the ID actually changes, so re-centring the same
			// car does not repeat them.
			if (t.gameObject == CoC.centeredObject) {
				if (_local.XP >= _data.Vehicles[i].UnlockCost) {
					if (_local.VehicleID != _data.Vehicles[i].ID) {
						_local.VehicleID = _data.Vehicles[i].ID;
						_manager.Notification.CancelActiveMessage(true);
						_manager.Notification.Add(_data.Vehicles[i].Name, true);
						UpdatePaintUpgrades(_data.Vehicles[i]);
						UpdateVehicleUpgrades(_data.Vehicles[i]);
					}
					// Editing displays is enabled only for vehicles whose default mode is bus.
					EditDisplayBtn.isEnabled = _data.Vehicles[i].GetDefaultGameMode() == GameMode.eBus;
					NextButton.isEnabled = true;
					ci.ShowShop(false, false);
				}
				else {
					// With cost 500 and 320 XP the message reads "180 XP short", and Next and Edit
					// Display are disabled until an affordable car is centred.
					int xpneeded = _data.Vehicles[i].UnlockCost - _local.XP;
					_manager.Notification.CancelActiveMessage(true);
					_manager.Notification.Add(xpneeded.ToString() + " XP short", true);
					NextButton.isEnabled = false;
					EditDisplayBtn.isEnabled = false;
					ci.ShowShop(true, false);
				}
			}
			else {
				ci.ShowShop(false, false);
			}

			// Every item's 3D car is shown or hidden by whether its widget is inside the panel's
			// clip area. Visible ones get current display text and their active paint.
			UIWidget lb = t.GetComponent<UIWidget>();
			bool vis = _panel.IsVisible(lb);
			CarPaintManagers[i].SetItemVisible(_data.Vehicles[i], vis);

			if (vis) {
				LCDHelper lh = CarPaintManagers[i].LCD;

				if (lh != null) {
					UpdateLCDText(lh);
				}
				CarPaintManagers[i].SetPaint(_data.Vehicles[i].GetActivePaint());
			}
		}
	}

	void UpdateLCDText(LCDHelper lh) {
		if (lh != null) {
			// Null or empty text arrays are skipped; every text element in a group receives the
			// same stored string.
			if (lh.Long != null && lh.Long.Length > 0) {
				foreach (LCDText tm in lh.Long) {
					tm.Text = _local.LCDLong;
				}
			}

			if (lh.Short != null && lh.Short.Length > 0) {
				foreach (LCDText tm in lh.Short) {
					tm.Text = _local.LCDShort;
				}
			}
		}
	}

	void OnMove (UIPanel panel) {

		Vector3[] vec = _panel.worldCorners;

		// Corners 0 and 2 are opposite, so their midpoint is the panel's centre.
		Vector3 center = Vector3.Lerp(vec[0], vec[2], 0.5f);

		// Half the spacing between the first two items; this needs at least two items. With
		// spacing 400, dist is 200.
		float dist = _vehicles[1].position.x - _vehicles[0].position.x;
		dist /= 2f;

		int closest = -1;
		float mindist = float.MaxValue;
		for (int i = 0; i < _vehicles.Count; i++) {
			Transform t = _vehicles[i];
			// Squared distances are enough to rank items; the real distance is computed afterwards
			// only for the winner.
			float d = (center - t.position).sqrMagnitude;
			if (mindist > d) {
				mindist = d;
				closest = i;
			}
		}

		if (closest >= 0) {
			mindist = (center - _vehicles[closest].position).magnitude;
			// Weight is 1 at the centre and falls to 0 at half spacing: 50 units away with dist
			// 200 gives 0.75.
			OnUpdateScrollWeights(closest, 1f - (mindist / dist));

			for (int i = 0; i < _vehicles.Count; i++) {
				UIWidget w = _vehicles[i].GetComponent<UIWidget>();
				CarPaintManagers[i].SetItemVisible(_data.Vehicles[i], _panel.IsVisible(w));
			}
		}
			
	}

	void OnUpdateScrollWeights (int closest, float f) {
		// Helpers are rebuilt only when the nearest item changes, not on every scroll move.
		if (closest != _activeVehicle) {
			_activeVehicle = closest;
			UpdatePaintUpgrades(_data.Vehicles[_activeVehicle]);
			UpdateVehicleUpgrades(_data.Vehicles[_activeVehicle]);
		}

		// At zero or negative weight the previous scale is kept, so the containers never collapse
		// to zero or flip.
		if (f > 0f) {
			PaintContainer.transform.localScale = new Vector3(f, f, 1f);
			UpgradeContainer.transform.localScale = new Vector3(f, f, 1f);
		}
	}

	public void OnShopButton() {
		// PrevSheet is set before activation on both the shop and offer sheets.
		Shop.PrevSheet = this;
		_manager.ActivateSheet(Shop);
	}

	public void OnOfferButton() {
		Offer.PrevSheet = this;
		_manager.ActivateSheet(Offer);
	}
}
