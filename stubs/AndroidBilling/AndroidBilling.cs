// Stand-in for the Android in-app billing plugin that Payment calls: loads the products from products.json,
// answers later on the frame loop, never takes a payment and so has nothing to consume.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public class GoogleProductTemplate
{
	public string SKU { get; set; }
	public string Title { get; set; }
	public string Description { get; set; }
	public string LocalizedPrice { get; set; }
}

public class GooglePurchaseTemplate
{
	public string SKU { get; set; }
	public string OrderId { get; set; }
	public string Token { get; set; }
}

public class BillingResult
{
	public bool IsSuccess { get; set; }
	public int Response { get; set; }
	public string Message { get; set; }
	public GooglePurchaseTemplate Purchase { get; set; }
}

public class GoogleProductInventory
{
	public List<GoogleProductTemplate> Products { get; private set; } = new List<GoogleProductTemplate>();

	public GoogleProductTemplate GetProductDetails(string sku) {
		return Products.Find(p => p.SKU == sku);
	}

	// Nothing is ever paid for, so nothing is owned.
	public bool IsProductPurchased(string sku) {
		return false;
	}
}

public class AndroidInAppPurchaseManager : MonoBehaviour
{
	public static event Action<BillingResult> ActionBillingSetupFinished;
	public static event Action<BillingResult> ActionRetrieveProducsFinished;
	public static event Action<BillingResult> ActionProductPurchased;
	public static event Action<BillingResult> ActionProductConsumed;

	static AndroidInAppPurchaseManager client;
	List<string> skus = new List<string>();

	public static AndroidInAppPurchaseManager Client {
		get {
			if (client == null) {
				GameObject go = new GameObject("AndroidInAppPurchaseManager");
				DontDestroyOnLoad(go);
				client = go.AddComponent<AndroidInAppPurchaseManager>();
			}
			return client;
		}
	}

	public bool IsConnected { get; private set; }
	public GoogleProductInventory Inventory { get; private set; } = new GoogleProductInventory();

	public void AddProduct(string sku) {
		skus.Add(sku);
	}

	public void Connect() {
		StartCoroutine(Later(() => {
			IsConnected = true;
			Console.WriteLine("[store] billing connected");
			Answer(ActionBillingSetupFinished, true, 0, "Setup successful");
		}));
	}

	public void RetrieveProducDetails() {
		string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "products.json"));
		Inventory = new GoogleProductInventory();
		foreach (Dictionary<string, string> p in JsonSerializer.Deserialize<List<Dictionary<string, string>>>(json)) {
			if (skus.Contains(p["id"])) {
				// The store shows each title with the app's name after it.
				Inventory.Products.Add(new GoogleProductTemplate { SKU = p["id"], Title = p["title"] + " (Game)", Description = p["description"], LocalizedPrice = p["price"] });
			}
		}
		StartCoroutine(Later(() => Answer(ActionRetrieveProducsFinished, true, 0, "Products retrieved")));
	}

	public void Purchase(string sku, string payload) {
		Console.WriteLine("[store] purchase " + sku + ": not paid");
		StartCoroutine(Later(() => Answer(ActionProductPurchased, false, 1, "The payment was not made")));
	}

	public void Consume(string sku) {
		Console.WriteLine("[store] consume " + sku);
		StartCoroutine(Later(() => Answer(ActionProductConsumed, false, 8, "Item not owned")));
	}

	static void Answer(Action<BillingResult> action, bool success, int response, string message) {
		if (action != null) action(new BillingResult { IsSuccess = success, Response = response, Message = message });
	}

	IEnumerator Later(Action answer) {
		yield return new WaitForSeconds(0.5f);
		answer();
	}
}
