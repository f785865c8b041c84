// Stands in for the Android native plug-in: in-app billing (AndroidInAppPurchaseManager), the
// message dialog (AndroidMessage) and the share intent (AndroidSocialGate).
// Billing answers unpaid: setup and product retrieval succeed, every purchase fails, and nothing is
// owned unless a test marks it with inventory.MarkPurchased. Answers arrive at the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidInAppPurchaseManager
{
	public static event Action<BillingResult> ActionBillingSetupFinished;
	public static event Action<BillingResult> ActionRetrieveProducsFinished;
	public static event Action<BillingResult> ActionProductPurchased;

	static AndroidInAppPurchaseManager single;

	public static AndroidInAppPurchaseManager instance => single ??= new AndroidInAppPurchaseManager();

	public AndroidInventory inventory { get; } = new AndroidInventory();

	public bool IsConnected { get; private set; }

	public void addProduct(string sku)
	{
		Debug.Log("[billing] add product " + sku);
	}

	public void loadStore()
	{
		Debug.Log("[billing] load store");
		Engine.Later(() =>
		{
			IsConnected = true;
			ActionBillingSetupFinished?.Invoke(new BillingResult(true, null));
		});
	}

	public void retrieveProducDetails()
	{
		Debug.Log("[billing] retrieve product details");
		Engine.Later(() => ActionRetrieveProducsFinished?.Invoke(new BillingResult(true, null)));
	}

	public void purchase(string sku)
	{
		Debug.Log("[billing] purchase " + sku + ": unpaid, fails");
		Engine.Later(() => ActionProductPurchased?.Invoke(new BillingResult(false, new AndroidPurchase(sku))));
	}
}

public class AndroidInventory
{
	readonly HashSet<string> owned = new HashSet<string>();

	public bool IsProductPurchased(string sku) => owned.Contains(sku);

	// For tests only: marks a product as owned, as if bought earlier on this device.
	public void MarkPurchased(string sku)
	{
		Debug.Log("[billing] " + sku + " marked owned");
		owned.Add(sku);
	}
}

public class BillingResult
{
	public bool isSuccess { get; }
	public AndroidPurchase purchase { get; }

	internal BillingResult(bool isSuccess, AndroidPurchase purchase)
	{
		this.isSuccess = isSuccess;
		this.purchase = purchase;
	}
}

public class AndroidPurchase
{
	public string SKU { get; }

	internal AndroidPurchase(string sku)
	{
		SKU = sku;
	}
}

public static class AndroidMessage
{
	public static void Create(string title, string message)
	{
		Debug.Log("[dialog] " + title + ": " + message);
	}
}

public static class AndroidSocialGate
{
	public static void StartShareIntent(string caption, string message, Texture2D texture, string packageNamePattern)
	{
		string image = texture == null ? "no image" : "image " + texture.width + "x" + texture.height;
		Debug.Log("[share] " + caption + ": \"" + message + "\", " + image + ", filter \"" + packageNamePattern + "\"");
	}
}
