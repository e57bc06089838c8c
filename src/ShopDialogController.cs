/*
 * Drives the shop panel. It starts invisible, fills the item rows with "---" and greys them, then
 * fills names, prices and item counts row by row once the payment store reports it has loaded.
 * Buying or restoring greys the items and shows the connecting indicator until Update sees that
 * payment is no longer connecting. Each time the dialog fades in, it checks the server and closes
 * with an error dialog if the reply is empty, unparsable or has a nonzero errcd. Closing sets the
 * game phase back to backPhase.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using UnityEngine.UI;
using Ricimi;

/// <summary>
/// Shop dialog controller.
/// </summary>
public class ShopDialogController : MonoBehaviour {

	[SerializeField]
	GameObject objectConnecting;
	
	[SerializeField]
	CanvasGroup canvGpContent;

	[SerializeField]
	AnimatedButton[] btnItems;

	[SerializeField]
	Text[] textNames;

	[SerializeField]
	Text[] textPrices;

	[SerializeField]
	Text[] textNum; 

	
	// Ads Free
	[SerializeField]
	AnimatedButton btnAdsFree;
	
	[SerializeField]
	CanvasGroup canvasGpAdsFree;
	
	[SerializeField]
	GameObject objRestorePurchase;

	[SerializeField]
	Text textNumOfHints;

	[SerializeField]
	Text textNumOfChronos;
	
	[SerializeField]
	Text textUserID;

	
	AppManager am;

	/// <summary>
	/// Set once the store has loaded and the product texts have been filled, by Update or by the
	/// fade-in callback in ShowDialog.
	/// </summary>
	bool isLoaded;
	/// <summary>
	/// Is false while a purchase or restore is in flight; Update's second check turns it back to
	/// true and re-enables the items.
	/// </summary>
	bool isConnected;
	/// <summary>
	/// Set only when the fade-in finishes, so a HideDialog call made during the fade-in does
	/// nothing.
	/// </summary>
	bool isShown;

	/// <summary>
	/// Copied from ShowDialog's flag; when true, a completed purchase closes the dialog silently.
	/// </summary>
	bool isCloseAfterPurchase;

	int numOfHints;
	int numOfChronos;
	
	/// <summary>
	/// The phase restored on close; Title also brings back the title ads and the web view.
	/// </summary>
	public AppManager.GamePhase backPhase;
	
	void Start() {
		am = AppManager.Instance;

		// Android only
		if(Application.platform == RuntimePlatform.Android) {
			objRestorePurchase.SetActive(false);
		}

		// Keeps the dialog from catching input until ShowDialog makes it interactable.
		CanvasGroup canvGp = GetComponent<CanvasGroup>();
		canvGp.alpha = 0f;
		canvGp.interactable = false;
		canvGp.blocksRaycasts = false;

		objectConnecting.SetActive(true);

		AllocateNoneValue();

		EnableButtonItems(false);

		// Starts the store; Update then polls IsStoreLoaded each frame.
		am.payment.Init(); 
	}

	void Update() {
		if(!isLoaded && am.payment.IsStoreLoaded()) {
			isLoaded = true;

			isConnected = true;
			objectConnecting.SetActive(false);
			AllocateProductButtons();
		}

		// Runs only after a purchase or restore has cleared isConnected, so it fires once per
		// request.
		if(isLoaded && !isConnected && !am.payment.isConnecting) {
			isConnected = true;

			HideConnectingAndButtonInactive();
		}
	}

	void EnableButtonItems(bool isOn) {
		foreach(AnimatedButton btn in btnItems) {
			btn.interactable = isOn;
		}

		// SetAdsFreeButton can only disable the ads-free button, so passing true here never
		// re-enables it.
		SetAdsFreeButton();

		canvGpContent.alpha = isOn ? 1f : 0.65f;

	}

	void AllocateNoneValue() {

		// Loops to the longest of the three arrays and bounds-checks each one, so the arrays may
		// differ in length. For example, with 3 names, 3 prices and 2 counts, index 2 skips
		// textNum.
		int num = Mathf.Max(textNames.Length, Mathf.Max(textPrices.Length, textNum.Length));

		for(int i = 0; i < num; ++i) {
			if(i < textNames.Length) 
				textNames[i].text = "---";
			if(i < textPrices.Length)
				textPrices[i].text = "---";
			if(i < textNum.Length)
				textNum[i].text = "---";

		}
	}

	void AllocateProductButtons() {
		Debug.Log("AllocateProductButtons");

		var ids = am.payment.GetProductIDs();
		// Product i fills row i; IDs beyond the length of an array are skipped for that array.
		for(int i = 0; i < ids.Length; ++i) {

			if(i < textNames.Length) {
				textNames[i].text = am.payment.ProductNameByID(ids[i]);
			}
			if(i < textPrices.Length) {
				textPrices[i].text = am.payment.ProductLocalizedPriceByID(ids[i]);
			}
			if(i < textNum.Length) {
				textNum[i].text = am.payment.ItemValueFromProductDescription(ids[i]).ToString();
			}
		}

		EnableButtonItems(true);
	}

	void ShowConnectingAndButtonInactive() {
		objectConnecting.SetActive(true);
		EnableButtonItems(false);	
	}

	void HideConnectingAndButtonInactive() {
		Debug.Log("HideConnectingAndButtonInactive");

		objectConnecting.SetActive(false);
		EnableButtonItems(true);	
	}
	
	public void ProductPurchased(string pID) {
		Debug.Log("ProductPurchased:" + pID);

		if(isCloseAfterPurchase) { 
			HideDialog(true); 
		}

	}

	public void OnClickItemButton(int idx) {
		SoundManager.Instance.PlaySEButton1();
		string[] ids = am.payment.GetProductIDs();

		// Lets Update restore the items once payment stops connecting.
		isConnected = false;
		am.payment.BuyItem(ids[idx]);
		ShowConnectingAndButtonInactive();
		
		// In the Editor, a simulated purchase completes after two seconds through DebugPurchased.
		if(Application.isEditor) {
			StartCoroutine(DebugBuyItem(2f, ids[idx]));
		}
	}

	IEnumerator DebugBuyItem(float wait, string pid) {
		yield return new WaitForSeconds(wait);
		am.payment.DebugPurchased(pid);
	}

	/// <summary>
	/// The callbacks refresh the counts and the ads-free button after a purchase, and false keeps
	/// the dialog open.
	/// </summary>
	public void ShowDialogDoNotCloseAfterPurchase() {
		AppManager.currentGamePhase = AppManager.GamePhase.Shop;
		AppManager.Instance.callbackAdsFreePurchaseCompleted = SetAdsFreeButton;
		AppManager.Instance.callbackHintPurchaseCompleted = DrawNumOfHints;
		AppManager.Instance.callbackChronoPurchaseCompleted = DrawNumOfChronos;

		ShowDialog(false);
	}
	
	
	public void ShowDialog(bool flagClose = true) {
		
		AppManager.currentGamePhase = AppManager.GamePhase.Shop;
		AppManager.Instance.ads.HideAdAll();

		isCloseAfterPurchase = flagClose;
		// Routes completed purchases to ProductPurchased, which honours isCloseAfterPurchase.
		am.payment.callbackPurchaseCompleted = ProductPurchased;
		CanvasGroup canvGp = GetComponent<CanvasGroup>();

		canvGp.interactable = true;
		canvGp.blocksRaycasts = true;

		textUserID.text = "User ID: " + GameData.Instance.userID;
		
		gameObject.SetActive(true);
		LeanTween.alphaCanvas(canvGp, 1f, 0.4f).setOnComplete(() => {

			isShown = true;
			AppManager.Instance.ads.HideAdAll();
			// Covers the case where the store loaded before this dialog was shown.
			if(am.payment.IsStoreLoaded()) {
				isLoaded = true;
				isConnected = true;
				objectConnecting.SetActive(false);
				AllocateProductButtons();
			} 


			// The reply goes to CallbackVerifyServerAlived, which can close the dialog again.
			am.CheckAliveServer((string wwwtext) => CallbackVerifyServerAlived(wwwtext));

		});

		DrawNumOfHints();
		DrawNumOfChronos();
	}
	
	
	public void HideDialog(bool noSound = false) {
		
		// 多重処理防止
		Debug.Log("HideDialog:isShown:" + isShown);
		if(isShown == false) { 
			return; 
		}
		isShown = false;
		
		if(!noSound) {
			SoundManager.Instance.PlaySEButton2();
		}
		
		CanvasGroup canvGp = GetComponent<CanvasGroup>();
		canvGp.interactable = false;
		canvGp.blocksRaycasts = false;
		// Only fades the alpha; the GameObject stays active.
		LeanTween.alphaCanvas(canvGp, 0f, 0.4f);

		AppManager.currentGamePhase = backPhase;
		if(backPhase == AppManager.GamePhase.Title) {
			AppManager.Instance.ads.ShowAdsTitle();
			AppManager.Instance.ShowWebView();
		}

	}
	
	
	public void OnClickCloseButton() {
		HideDialog();
	}
	
	public void OnClickRestoreButton() {
		SoundManager.Instance.PlaySEButton1();

		isConnected = false;
		am.payment.RestorePurchase();
		ShowConnectingAndButtonInactive();
		
	}
	
	void SetAdsFreeButton() {
		if(btnAdsFree != null) {
			if(GameData.Instance.adsOn == false) {
				btnAdsFree.interactable = false;
				canvasGpAdsFree.alpha = 0.5f;
			}				
		}
	}
	
	void DrawNumOfHints() {
		numOfHints = GameData.Instance.NumOfHints();
		textNumOfHints.text = numOfHints.ToString();
	}

	void DrawNumOfChronos() {
		numOfChronos = GameData.Instance.NumOfChrono();
		textNumOfChronos.text = numOfChronos.ToString();
	}

	/// <summary>
	/// An empty or unreadable response or a nonzero errcd shows a server error and closes the shop.
	/// </summary>
	public void CallbackVerifyServerAlived(string wwwtext) {
		// An empty or unparsable reply is treated as a server error.
		if(wwwtext == string.Empty || JSONObject.Parse(wwwtext, false) == null) {
			Debug.Log("wwwtext length zero");

			am.ShowCommonMessageDialog(AppManager.IsJP ? "サーバーエラーが発生しています。" : "Server Error", false);
			HideDialog();
			return;
		}
		else {
			JSONObject jo = JSONObject.Parse(wwwtext, false);
			int errcd = (int)jo.GetNumber("errcd");
			if(errcd != 0) {
				Debug.Log("Sever Error Code :" + errcd);

				am.ShowCommonMessageDialog(AppManager.IsJP ? "サーバーエラーが発生しています。" : "Server Error", false);
				HideDialog();
				return;
			}
		}

		Debug.Log("-=-=-=-=-=-=-=-=-=-=-=-=" + " CallbackVerifyServerAlived OK " + "-=-=-=-=-=-=-=-=-=-=-=-=");
	}

	public void OnClickShopGuideLink() {
		Debug.Log ("OnClickShopGuideLink()");
		Application.OpenURL(AppManager.Instance.webConfig.shopGuideURL);
	}
}
