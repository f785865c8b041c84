/*
 * Connects the game to Android in-app billing through AndroidInAppPurchaseManager and reports
 * results to listener GameObjects. The first Awake registers the configured product ids,
 * subscribes to purchase and billing-setup events, and starts loading the store. Once billing
 * connects, it requests product details, and when they arrive every product already owned is
 * reported as OnPurchaseSucceded. RestorePurchases repeats that check on demand. New purchases are
 * reported with their SKU as OnPurchaseSucceded or OnPurchaseFailed. Setup state is static, so
 * later instances skip it and This stays the first instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatformIAPManager : MonoBehaviour {

	/// <summary>
	/// Static, so only the first instance ever to run Awake does setup.
	/// </summary>
	static bool IsInitialized = false;

	public string[] products;

	public static PlatformIAPManager This;

	[HideInInspector]
	public static List<GameObject> listeners = new List<GameObject>();

	public void BuyProduct(string product) {
		if (AndroidInAppPurchaseManager.instance.IsConnected) {
			AndroidInAppPurchaseManager.instance.purchase (product);
		} else {
			AndroidMessage.Create ("Error", "Store is unavailable now.");
		}
	}
	
	public void RestorePurchases() {
		foreach(var p in products) {
			if (AndroidInAppPurchaseManager.instance.inventory.IsProductPurchased(p)) {
				// продукт был куплен ранее
				foreach(var listener in listeners) {
					listener.SendMessage("OnPurchaseSucceded", p, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	// Use this for initialization
	void Awake() {
		if (IsInitialized) return;
		IsInitialized = true;
		This = this;

		foreach(var p in products) {
			AndroidInAppPurchaseManager.instance.addProduct(p);
		}

		AndroidInAppPurchaseManager.ActionProductPurchased += OnTransactionComplete;
		AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected; 

		AndroidInAppPurchaseManager.instance.loadStore ();
	}

	private static void OnBillingConnected(BillingResult result) {
		// Removed on the first call so the handler runs once per subscription.
		AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected; 
		
		if(result.isSuccess) {
			AndroidInAppPurchaseManager.instance.retrieveProducDetails ();
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished  += OnRetrieveProductsFinished;
		} else {
		}
	}

	private static void OnRetrieveProductsFinished(BillingResult result) {
		// One-shot like OnBillingConnected; it reads the static This set in Awake.
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished  -= OnRetrieveProductsFinished;
		
		if (result.isSuccess) {
			// products retrieved
			// проверяем есть ли уже покупки
			foreach(var p in This.products) {
				if (AndroidInAppPurchaseManager.instance.inventory.IsProductPurchased(p)) {
					// уже куплен (покупки на устройстве сохраняются)
					foreach(var listener in listeners) {
						listener.SendMessage("OnPurchaseSucceded", p, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		} else {
		}
	}

	private static void OnTransactionComplete(BillingResult result) {
		if (result.isSuccess) {
			foreach(var l in listeners) {
				l.SendMessage("OnPurchaseSucceded", result.purchase.SKU, SendMessageOptions.DontRequireReceiver);
			}
		} else {
			foreach(var l in listeners) {
				l.SendMessage("OnPurchaseFailed", result.purchase.SKU, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
