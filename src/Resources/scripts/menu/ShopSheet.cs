/*
 * Runs a shop menu sheet where the player scrolls a horizontal grid of purchasable items. Awake
 * caches the grid's children and hooks the panel's scroll and centering events. As the panel
 * moves, the item nearest the panel centre becomes active, the price label scales with how close
 * that item is, and the item's text is pushed to notifications. Activation centers on the second
 * item after a frame. The buy and next buttons call IAPManager only when PTSGlobals.BillerReady is
 * set, and otherwise show connection notices.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShopSheet : MenuSheet
{
	public UICenterOnChild CoC;
	public UILabel ItemName;

	UIPanel _panel;
	Transform _transf;
	
	List<Transform> _items;
	int _activeItem;
	
	protected override void Awake ()
	{
		base.Awake ();
		
		_transf = transform;
		// The panel is found from the centering component's object so that OnMove can read its
		// world corners.
		_panel = NGUITools.FindInParents<UIPanel>(CoC.gameObject);
		_panel.onClipMove += OnMove;

		CoC.onFinished += OnCenterItem;

		UIGrid grid = CoC.GetComponent<UIGrid>();
		// Grid child order defines the indices used by _activeItem; OnMove and InitialSelectItem
		// both read index 1 directly.
		_items = grid.GetChildList();
		_activeItem = 0;
	}

	override public void ActivateSheet()
	{
		base.ActivateSheet();

		StartCoroutine(InitialSelectItem());
	}

	public override void DeactivateSheet ()
	{
		base.DeactivateSheet ();

		if (_manager) {
			_manager.Notification.CancelActiveMessage(true);
		}
	}

	IEnumerator InitialSelectItem()
	{
		// Waiting until the end of the frame lets the grid lay out its children before centering
		// on the second item.
		yield return new WaitForEndOfFrame();
		
		CoC.CenterOn(_items[1]);
	}
	
	void OnMove (UIPanel panel)
	{
		Vector3[] corners = _panel.worldCorners;
		// Corners 0 and 2 are opposite corners, so their midpoint is the panel's visible centre.
		Vector3 modelCenter = Vector3.Lerp(corners[0], corners[2], 0.5f);
		
		float itemDist = _items[1].position.x - _items[0].position.x;
		// Half the spacing between the first two items: with items 200 apart this is 100, so an
		// item 50 from the centre gives f = 0.5 and an item at the centre gives f = 1.
		itemDist /= 2f;
		
		int closest = -1;
		float closestSqrDist = float.MaxValue;
		
		for(int i=0;i<_items.Count;i++)
		{
			Transform item = _items[i];
			Vector3 diff = (modelCenter - item.position);
			float sqrDist = diff.sqrMagnitude;
			
			if (closestSqrDist > sqrDist) 
			{ 
				closestSqrDist = sqrDist;
				closest = i;
			}
		}
		
		if (closest >= 0)
		{
			float dist = (modelCenter - _items[closest].position).magnitude;
			// f goes negative beyond half the spacing, and OnUpdateScrollWeights ignores
			// non-positive values, so the label keeps its last scale.
			float f = 1f - dist / itemDist;
			
			OnUpdateScrollWeights(closest, f);
		}
	}

	void OnUpdateScrollWeights(int closest, float f)
	{
		// Price and notifications refresh only when the closest index changes, so scrolling
		// doesn't re-add messages every frame.
		if (closest != _activeItem)
		{
			_activeItem = closest;
			UpdateItem ();
		}
		
		if (f > 0)
		{
			ItemName.transform.localScale = new Vector3(f, f, 1f);			
		}

	}

	/// <summary>
	/// Runs when centering settles and calls UpdateItem for the centered child even if the index
	/// hasn't changed.
	/// </summary>
	void OnCenterItem()
	{
		// find the active child
		for(int i=0;i<_items.Count;i++)
		{
			Transform child = _items[i];
			if (child.gameObject == CoC.centeredObject)
			{
				_activeItem = i;
				UpdateItem();
			}
		}
	}

	void UpdateItem()
	{
		Tag t = _items[_activeItem].GetComponent<Tag>();
		
		// The store's localized price is looked up using the item's object name as the product id;
		// if that string is empty, the Tag's FloatValue, rounded to two places, is shown instead.
		if (PTSGlobals.BillerReady) {
			string price = IAPManager.Instance.GetProduct(_items[_activeItem].name).metadata.localizedPriceString;
			if (string.IsNullOrEmpty(price)) {
				price = "€" + System.Math.Round(t.FloatValue, 2).ToString();
			}
			ItemName.text = price;
		} else {
			ItemName.text = "€?.??";
		}

		// The current message is cancelled first so the previous item's text doesn't queue ahead
		// of the new one.
		_manager.Notification.CancelActiveMessage(true);
		_manager.Notification.Add(t.StringValue, false);
		_manager.Notification.Add("Removes Ads!", true);
	}

	public void OnBuyButton()
	{
		if (PTSGlobals.BillerReady) {
			// The product id is the name of the pressed button's parent, matching the item names
			// used in UpdateItem.
			string sku = UIButton.current.transform.parent.name;
			// A product that isn't available to purchase is treated as already owned and is
			// recorded on the local player instead of starting a purchase.
			if (!IAPManager.Instance.GetProduct(sku).availableToPurchase) {
				_manager.Notification.Add("You already have this item!", false);
				_local.AddPurchase(IAPManager.Instance.GetProduct(sku));
			} else {
				IAPManager.Instance.InitiatePurchase(sku);
			}
		} else {
			_manager.Notification.Add("Shop not ready!", false);
			_manager.Notification.Add("Check your internet connection", true);
			_manager.Notification.Add("and try again!", true);
		}
	}
	public override void OnNextButton ()
	{
		if (PTSGlobals.BillerReady) {
			// On this sheet the next button restores purchases.
			_manager.Notification.Add("Restoring purchases...", false);
			IAPManager.Instance.Restore();
		} else {
			_manager.Notification.Add("Shop not ready!", false);
			_manager.Notification.Add("Check your internet connection", true);
			_manager.Notification.Add("and try again!", true);
		}
	}
}
