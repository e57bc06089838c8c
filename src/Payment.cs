/*
 * Puts the iOS StoreKit and Android billing plugins behind one API for the seven product IDs
 * listed here. Init registers the IDs and event handlers once, then on every call loads the store
 * or connects if needed. BuyItem and RestorePurchase set isConnecting, and the matching store
 * events clear it. On success those events route to UnlockProducts. It invokes
 * callbackPurchaseCompleted, hands the receipt data to GameData, asks AppManager to verify it and
 * sets isVerifying. Names, prices and item amounts come from the store's product details; in the
 * editor fixed fallbacks are returned.
 */
using UnityEngine;
using System;


public class Payment 
{

	/// <summary>
	/// Sent as the developer payload with every Android purchase.
	/// </summary>
	private const string DEVELOPER_PAYLOAD = "weltedoryeah";

	/// <summary>
	/// Registered with whichever store plugin is running. Lookups for IDs the store does not return
	/// fall back to empty strings or 0.
	/// </summary>
	private string[] ProductIDs = {
		"hdnapple.hint.s",
		"hdnapple.hint.m",
		"hdnapple.hint.l",
		"hdnapple.chrono.s",
		"hdnapple.chrono.m",
		"hdnapple.chrono.l",
		"hdnapple.adsfree"
	};

	/// <summary>
	/// Guards the one-time registration, so repeated Init calls do not attach the handlers twice.
	/// </summary>
	public bool isInitialized;
	/// <summary>
	/// True from BuyItem or RestorePurchase until a store event (or DebugPurchased) resets it.
	/// </summary>
	public bool isConnecting;
	/// <summary>
	/// Set once a purchase has been passed to AppManager for verification.
	/// </summary>
	public bool isVerifying;

	/// <summary>
	/// Called with the product ID or Android SKU as soon as a purchase succeeds. This happens
	/// before verification and also in the editor.
	/// </summary>
	public Action<string> callbackPurchaseCompleted;

	/// <summary>
	/// The store load or connect step below runs on every call, not only the first, so calling Init
	/// again retries an unloaded store or a dropped connection.
	/// </summary>
	public void Init()
	{
		if(! isInitialized){
			// In the editor no plugin calls are made, but isInitialized still becomes true.
			if (! Application.isEditor) {
				switch(Application.platform){
				case RuntimePlatform.IPhonePlayer:
					foreach (string s in ProductIDs) {
						SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.AddProductId (s);
					}
					// These are static events, and nothing here unsubscribes these handlers.
					SA.IOSNative.StoreKit.PaymentManager.OnRestoreComplete += OnRestoreComplete;
					SA.IOSNative.StoreKit.PaymentManager.OnStoreKitInitComplete += OnStoreKitInitComplete;
					SA.IOSNative.StoreKit.PaymentManager.OnTransactionComplete += OnTransactionComplete;
					break;
				case RuntimePlatform.Android:
					foreach (string s in ProductIDs) {
						AndroidInAppPurchaseManager.Client.AddProduct (s);
					}
					AndroidInAppPurchaseManager.ActionProductPurchased += OnAndroidProductPurchased;
					AndroidInAppPurchaseManager.ActionProductConsumed += OnAndroidProductConsumed;
					// This handler removes itself on its first call and then requests product
					// details.
					AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnAndroidBillingConnected;
					break;
				}
			}
			isInitialized = true;
		}

		switch(Application.platform){
		case RuntimePlatform.IPhonePlayer:
			if (!SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.IsStoreLoaded) {
				SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.LoadStore (false);
			}
			break;
		case RuntimePlatform.Android:
			if (! AndroidInAppPurchaseManager.Client.IsConnected) {
				AndroidInAppPurchaseManager.Client.Connect();
			}
			break;
		default:
			break;
		}
	}
	public string[] GetProductIDs()
	{
		return ProductIDs;
	}
	/// <summary>
	/// Sets isConnecting on every platform. In the editor, where nothing is bought, it stays set
	/// until DebugPurchased clears it.
	/// </summary>
	public void BuyItem(string productId)
	{
		switch(Application.platform){
		case RuntimePlatform.IPhonePlayer:
			SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.BuyProduct(productId);
			break;
		case RuntimePlatform.Android:
			AndroidInAppPurchaseManager.Client.Purchase (productId,DEVELOPER_PAYLOAD);
			break;
		default:
			break;
		}
		isConnecting = true;
	}
	/// <summary>
	/// Grants 10 hints, AddChrono(10) and ads-free whatever pid is, then runs the iOS
	/// UnlockProducts with an empty transaction ID and receipt. In the editor that step only
	/// invokes the callback.
	/// </summary>
	public void DebugPurchased(string pid)
	{
		isConnecting = false;
		GameData.Instance.AddHint (10);
		GameData.Instance.AddChrono (10);
		GameData.Instance.SetAdsFree ();
		AppManager.Instance.DebugCallbackAdsFreePurchaseCompleted ();
		UnlockProducts (pid,string.Empty,string.Empty);

	}
	/// <summary>
	/// Restored transactions arrive in OnTransactionComplete as Restored and are unlocked like
	/// purchases. OnRestoreComplete then clears isConnecting.
	/// </summary>
	public void RestorePurchase()
	{
		SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.RestorePurchases();
		isConnecting = true;
	}
	/// <summary>
	/// The callback fires first, even in the editor. Outside it, the amount is read from the
	/// product description and passed to GameData.AddReceiptData with the transaction ID, product
	/// and receipt, and then AppManager verification starts.
	/// </summary>
	private void UnlockProducts(string productId,string tranID,string receipt) {
		Debug.Log ("UnlockProducts (iOS)----");

		if (callbackPurchaseCompleted != null) {
			callbackPurchaseCompleted (productId);
		}

		if (Application.isEditor) {
			return;
		}

		int value = ItemValueFromProductDescription (productId);
		GameData.Instance.AddReceiptData (tranID,productId,receipt,value);
		AppManager.Instance.VerifyAppPurchaseOneEach ();
		isVerifying = true;
	}
	/// <summary>
	/// On Android, OrderId takes the place of the transaction ID and the purchase token the place
	/// of the receipt.
	/// </summary>
	private void UnlockProducts(GooglePurchaseTemplate purchase) {
		Debug.Log ("UnlockProducts (Android)----");

		if (callbackPurchaseCompleted != null) {
			callbackPurchaseCompleted (purchase.SKU);
		}

		if (Application.isEditor) {
			return;
		}

		int value = ItemValueFromProductDescription (purchase.SKU);
		GameData.Instance.AddReceiptData (purchase.OrderId,purchase.SKU,purchase.Token,value);
		AppManager.Instance.VerifyAppPurchaseOneEach ();
		isVerifying = true;

	}
	/// <summary>
	/// Purchased and Restored both unlock, Deffered is ignored and Failed is only logged;
	/// isConnecting is cleared for every state.
	/// </summary>
	private void OnTransactionComplete(SA.IOSNative.StoreKit.PurchaseResult result) {
		Debug.Log("OnTransactionComplete: " + result.ProductIdentifier);
		Debug.Log("OnTransactionComplete: state: " + result.State);
		switch (result.State) {
		case SA.IOSNative.StoreKit.PurchaseState.Purchased:
			UnlockProducts (result.ProductIdentifier,result.TransactionIdentifier,result.Receipt);
			break;
		case SA.IOSNative.StoreKit.PurchaseState.Deffered:
			break;
		case SA.IOSNative.StoreKit.PurchaseState.Restored:
			UnlockProducts (result.ProductIdentifier,result.TransactionIdentifier,result.Receipt);
			break;
		case SA.IOSNative.StoreKit.PurchaseState.Failed:
			Debug.Log ("Transaction failed with error, code: " + result.Error.Code);
			Debug.Log ("Transaction failed with error, description: " + result.Error.Message);
			break;
		}

		if (result.State == SA.IOSNative.StoreKit.PurchaseState.Failed) {
			Debug.Log("Transaction Failed:Error code: " + result.Error.Code.ToString() +
				"\nError description:" + result.Error.Message);
		} else {
			Debug.Log("response.transactionIdentifier:" + result.ProductIdentifier);
			Debug.Log("response.receipt:" + result.Receipt);
			Debug.Log("Store Kit Response:product " + result.ProductIdentifier + " state: " + result.State.ToString());
		}

		isConnecting = false;
	}
	/// <summary>
	/// Only logs and clears isConnecting; products are unlocked per transaction in
	/// OnTransactionComplete.
	/// </summary>
	private void OnRestoreComplete(SA.IOSNative.StoreKit.RestoreResult res) {
		if(res.IsSucceeded) {
			Debug.Log("Success:Restore Compleated");

		} else {
			Debug.Log("Fail:Restore Failed:" + res.Error.Code + ":" + res.Error.Message);
		}
		isConnecting = false;
	}

	private void OnStoreKitInitComplete(SA.Common.Models.Result result) {
		if(result.IsSucceeded) {
			Debug.Log("StoreKit Init Succeeded:Available products count: " + 
				SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.Products.Count.ToString());
			foreach (SA.IOSNative.StoreKit.Product p in SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.Products) {
				Debug.Log(p.Id + " " + p.DisplayName);
			}
		}else{
			Debug.Log("StoreKit Init Failed:Error code: " + result.Error.Code + "\nError description:" + result.Error.Message);
		}
	}

	/// <summary>
	/// The editor always reports loaded. iOS asks StoreKit, Android reports whether billing is
	/// connected, and any other platform reports false.
	/// </summary>
	public bool IsStoreLoaded()
	{
		if (Application.isEditor) {
			return true;
		}

		Debug.Log(Application.platform.ToString());
		switch(Application.platform){
		case RuntimePlatform.IPhonePlayer:
			return SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.IsStoreLoaded;
		case RuntimePlatform.Android:
			return AndroidInAppPurchaseManager.Client.IsConnected;
		default:
			return false;
		}
	}
	/// <summary>
	/// On Android the title is cut before its first "(", so "Hint S (App)" becomes "Hint S " with a
	/// trailing space. A title starting with "(" stays whole, and a missing product gives " ".
	/// </summary>
	public string ProductNameByID(string productID)
	{
		if (Application.isEditor) {
			return productID;
		}
		switch(Application.platform){
		case RuntimePlatform.IPhonePlayer:
			SA.IOSNative.StoreKit.Product product = 
				SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.GetProductById (productID);
			return product != null ? product.DisplayName : string.Empty;
		case RuntimePlatform.Android:
			GoogleProductTemplate productDetails = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails (productID);
			// As a side effect, looking up the name consumes any product the inventory still shows
			// as purchased.
			if (AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased (productID)) {
				ConsumeForAndroid (productID);
			}

			string title = productDetails != null ? productDetails.Title : " ";
			string name = title;
			Debug.Log ("ProductNameByID:" + title);
			int destPos = title.IndexOf ("(");
			if (destPos > 0) {
				name = title.Substring (0, destPos);
			}
			return name;
		default:
			return string.Empty;
		}
	}
	/// <summary>
	/// The editor returns the product ID itself, and an unknown ID gives an empty string.
	/// </summary>
	public string ProductLocalizedPriceByID(string productID)
	{
		if (Application.isEditor) {
			return productID;
		}

		switch(Application.platform){
		case RuntimePlatform.IPhonePlayer:
			SA.IOSNative.StoreKit.Product product = 
				SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.GetProductById (productID);
			return product != null ? product.LocalizedPrice : string.Empty;
		case RuntimePlatform.Android:
			GoogleProductTemplate productDetails = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails (productID);
			return productDetails != null ? productDetails.LocalizedPrice : string.Empty;
		default:
			return string.Empty;
		}
	}
	/// <summary>
	/// Parses the description's first word, up to its first space: "10 hints to use" gives 10. No
	/// space, a leading space, a non-numeric first word, an unknown product, the editor or another
	/// platform all give 0.
	/// </summary>
	public int ItemValueFromProductDescription(string productID)
	{
		int index = 0;
		string sentence = string.Empty;

		if (Application.isEditor) {
			return 0;
		}

		switch(Application.platform){
		case RuntimePlatform.IPhonePlayer:
			SA.IOSNative.StoreKit.Product product = 
				SA.Common.Pattern.Singleton<SA.IOSNative.StoreKit.PaymentManager>.Instance.GetProductById (productID);
			if (product != null) {
			   index = product.Description.IndexOf(" ");
			 	sentence = product.Description;
			 }
			break;
		case RuntimePlatform.Android:
			GoogleProductTemplate productDetails = AndroidInAppPurchaseManager.Client.Inventory.GetProductDetails (productID);
			if (productDetails != null) {
				index = productDetails.Description.IndexOf(" ");
			 	sentence = productDetails.Description;
			 }
			break;
		}

		if (0 < index) {
			string valueString = sentence.Substring (0,index);
			int value;
			if(int.TryParse(valueString,out value)){
				return value;
			}else{
				return 0;
			}
		} else {
			return 0;
		}
	}
	/// <summary>
	/// The consume result arrives in OnAndroidProductConsumed, which only logs it.
	/// </summary>
	public void ConsumeForAndroid(string SKU)
	{
		Debug.Log("ConsumeForAndroid:" + SKU);
		AndroidInAppPurchaseManager.Client.Consume(SKU);
	}
	/// <summary>
	/// Unlocks only on success, but clears isConnecting for any result, so a failed purchase also
	/// ends the connecting state.
	/// </summary>
	private void OnAndroidProductPurchased(BillingResult result){
		if (result.IsSuccess) {
			UnlockProducts (result.Purchase);
		} 

		Debug.Log ("Purchased Responce: " + result.Response.ToString() + " "  + result.Message);
		isConnecting = false;
	}
	private void OnAndroidProductConsumed(BillingResult result){
		Debug.Log ("Cousume Responce: " + result.Response.ToString() + " "  + result.Message);
	}

	/// <summary>
	/// On success, the retrieval handler is subscribed before the request starts so that its result
	/// cannot be missed.
	/// </summary>
	private void OnAndroidBillingConnected(BillingResult result) {
		Debug.Log ("OnAndroidBillingConnected()");
		AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnAndroidBillingConnected;

		if (result.IsSuccess) {
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnAndroidRetrieveProductsFinised;    
			AndroidInAppPurchaseManager.Client.RetrieveProducDetails ();
		} 
		Debug.Log ("Connection Responce: " + result.Response.ToString() + " "  + result.Message);
	}
	/// <summary>
	/// Unsubscribes itself like the setup handler, then only logs the products or the error.
	/// </summary>
	private void OnAndroidRetrieveProductsFinised(BillingResult result) {   
		Debug.Log ("OnAndroidRetrieveProductsFinised()");
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnAndroidRetrieveProductsFinised;

		if (result.IsSuccess) {     
			Debug.Log ("Init Succeeded:Available products count: " +
				AndroidInAppPurchaseManager.Client.Inventory.Products.Count.ToString ());

			//information for every product registered
			foreach (GoogleProductTemplate p in AndroidInAppPurchaseManager.Client.Inventory.Products) {
				Debug.Log(p.SKU + " " + p.Title);
			}
		} else {
			Debug.Log ("Connection Responce:" + result.Response.ToString() + " "  + result.Message);
		}
	}
}
