// Stand-in for the iOS StoreKit plugin (SA.Common / SA.IOSNative.StoreKit) that Payment calls: loads the products
// from products.json, answers later on the frame loop, never takes a payment and finds nothing to restore.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace SA.Common.Pattern
{
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		static T instance;

		public static T Instance {
			get {
				if (instance == null) {
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					instance = go.AddComponent<T>();
				}
				return instance;
			}
		}
	}
}

namespace SA.Common.Models
{
	public class Error
	{
		public int Code { get; set; }
		public string Message { get; set; }
	}

	public class Result
	{
		public Error Error { get; set; }
		public bool IsSucceeded { get { return Error == null; } }
	}
}

namespace SA.IOSNative.StoreKit
{
	using SA.Common.Models;

	public enum PurchaseState { Purchased, Restored, Deffered, Failed }

	public class PurchaseResult
	{
		public string ProductIdentifier { get; set; }
		public PurchaseState State { get; set; }
		public string TransactionIdentifier { get; set; }
		public string Receipt { get; set; }
		public Error Error { get; set; }
	}

	public class RestoreResult : Result { }

	public class Product
	{
		public string Id { get; set; }
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public string LocalizedPrice { get; set; }
	}

	public class PaymentManager : SA.Common.Pattern.Singleton<PaymentManager>
	{
		public static event Action<Result> OnStoreKitInitComplete;
		public static event Action<PurchaseResult> OnTransactionComplete;
		public static event Action<RestoreResult> OnRestoreComplete;

		List<string> productIds = new List<string>();
		public bool IsStoreLoaded { get; private set; }
		public List<Product> Products { get; private set; } = new List<Product>();

		public void AddProductId(string id) {
			productIds.Add(id);
		}

		public void LoadStore(bool forceLoad) {
			StartCoroutine(Later(() => {
				// Products come from products.json beside the program rather than from the App
				// Store as with the real StoreKit, and forceLoad is ignored.
				string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "products.json"));
				Products = new List<Product>();
				foreach (Dictionary<string, string> p in JsonSerializer.Deserialize<List<Dictionary<string, string>>>(json)) {
					if (productIds.Contains(p["id"])) {
						Products.Add(new Product { Id = p["id"], DisplayName = p["title"], Description = p["description"], LocalizedPrice = p["price"] });
					}
				}
				IsStoreLoaded = true;
				Console.WriteLine("[store] StoreKit loaded " + Products.Count + " products");
				if (OnStoreKitInitComplete != null) OnStoreKitInitComplete(new Result());
			}));
		}

		public Product GetProductById(string id) {
			return Products.Find(p => p.Id == id);
		}

		public void BuyProduct(string id) {
			Console.WriteLine("[store] purchase " + id + ": not paid");
			StartCoroutine(Later(() => {
				// Every purchase ends as Failed with this error half a second later. No payment
				// sheet is shown and nothing is charged, unlike the real StoreKit.
				Error error = new Error { Code = 2, Message = "The payment was not made" };
				if (OnTransactionComplete != null) OnTransactionComplete(new PurchaseResult { ProductIdentifier = id, State = PurchaseState.Failed, Error = error });
			}));
		}

		public void RestorePurchases() {
			Console.WriteLine("[store] restore: nothing to restore");
			StartCoroutine(Later(() => {
				RestoreResult result = new RestoreResult { Error = new Error { Code = 1, Message = "Nothing was restored" } };
				if (OnRestoreComplete != null) OnRestoreComplete(result);
			}));
		}

		IEnumerator Later(Action answer) {
			yield return new WaitForSeconds(0.5f);
			answer();
		}
	}
}
