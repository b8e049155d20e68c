/*
 * Configures Unity IAP with the game's products, acts as the store listener, and records validated
 * purchases on the local player. Initialize must run before the store calls back; OnInitialized
 * stores the controller and extensions that the purchase, product and restore methods rely on.
 * ProcessPurchase validates the receipt and, if it passes, adds the product to the player.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class IAPManager: IStoreListener
{
	IStoreController _controller;
	IExtensionProvider _extensions;
	LocalPlayer _local; 
	ConfigurationBuilder _confbuilder;

	private static IAPManager _instance = null;

	/// <summary>
	/// The local player is kept here for ProcessPurchase, which can run for any purchase after
	/// initialisation.
	/// </summary>
	public void Initialize (LocalPlayer lp)
	{
		_local = lp; 

		_confbuilder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());
		_confbuilder.Configure<IGooglePlayConfiguration> ().SetPublicKey (PTSGlobals.GooglePlayKey);

		//add our products to sale
		_confbuilder.AddProduct ("com.jallerel.pts.cars", ProductType.NonConsumable);
		_confbuilder.AddProduct ("com.jallerel.pts.upgrades", ProductType.NonConsumable);
		_confbuilder.AddProduct ("com.jallerel.pts.doublexp", ProductType.NonConsumable);
		// The levels product uses a different ID on the Apple store and the shared ID on the other
		// listed stores.
		_confbuilder.AddProduct ("com.jallerel.pts.levels", ProductType.NonConsumable, new IDs {
			{ "com.jallerel.pts.levels", GooglePlay.Name },
			{ "com.jallerel.pts.levels", AmazonApps.Name },
			{ "com.jallerel.pts.levels_ios", AppleAppStore.Name },
            { "com.jallerel.pts.levels", WinRT.Name }
		});

		UnityPurchasing.Initialize (this, _confbuilder);
	}

	public static IAPManager Instance {
		get {
			if (_instance == null) {
				_instance = new IAPManager ();
			}
			return _instance;
		}
	}

	/// <summary>
	/// True only after OnInitialized has stored the controller.
	/// </summary>
	public bool Ready { get { return _controller != null; } }

	public Product GetProduct (string id)
	{
		// Returns null while the store is not initialised, unlike the other accessors, which use
		// the controller directly and need Ready to be true.
		return (_controller == null) ? null : _controller.products.WithID (id);
	}

	public Product[] AllProducts { get { return _controller.products.all;} }

	public void InitiatePurchase (Product p)
	{
		_controller.InitiatePurchase (p);
	}

	public void InitiatePurchase (string id)
	{
		_controller.InitiatePurchase (id);
	}

	public void CompletePurchase (Product p)
	{
		_controller.ConfirmPendingPurchase (p);
	}

	public void Restore ()
	{
		// Uses the Apple extension to restore earlier transactions; the result callback does
		// nothing.
		_extensions.GetExtension<IAppleExtensions> ().RestoreTransactions ((bool result) => {
		});
	}

	#region IStoreListener Implementation

	public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
	{
		_controller = controller;
		_extensions = extensions;
		// Sets a global flag marking the store as ready, then logs each product's ID, title and
		// price.
		PTSGlobals.BillerReady = true;
		foreach (Product p in _controller.products.all) {
			Debug.Log (p.definition.id + " " + p.metadata.localizedTitle + " " + p.metadata.localizedPriceString);
		}
	}

	public void OnInitializeFailed (InitializationFailureReason error)
	{
		Debug.Log ("IAP InitializeFailed " + error.ToString ());
	}

	public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e)
	{
		// The purchase is added to the player only when validation passes; returning Complete
		// tells the store the purchase needs no later confirmation.
		if (ValidatePurchase (e)) {
			_local.AddPurchase (e.purchasedProduct);
			return PurchaseProcessingResult.Complete;
		}
		return PurchaseProcessingResult.Complete;
	}

	bool ValidatePurchase (PurchaseEventArgs e)
	{
		// Receipts are checked only when the GooglePlay flag is set; otherwise every purchase
		// counts as valid.
		bool res = true;
		if (PTSGlobals.GooglePlay) {
			var validator = new CrossPlatformValidator (UnityEngine.Purchasing.Security.GooglePlayTangle.Data (), UnityEngine.Purchasing.Security.AppleTangle.Data (), Application.identifier);
			try {
				var result = validator.Validate (e.purchasedProduct.receipt);
				// For informational purposes, we list the receipt(s)
				Debug.Log ("Receipt is valid. Contents:");
				foreach (IPurchaseReceipt productReceipt in result) {
					Debug.Log (productReceipt.productID);
					Debug.Log (productReceipt.purchaseDate);
					Debug.Log (productReceipt.transactionID);
				}
			} catch (UnityEngine.Purchasing.Security.IAPSecurityException) {
				Debug.Log ("Invalid receipt, not unlocking content");
				res = false;
			}
		}
		return res;
	}

	public void OnPurchaseFailed (Product i, PurchaseFailureReason p)
	{
	}

	#endregion
}
