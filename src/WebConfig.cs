/*
 * Holds remote settings for ads, rewards and sharing. Defaults are set in Awake and replaced by
 * values from a JSON file downloaded in ConnectConfigFile. Language-specific keys carry a JP or EN
 * marker chosen by AppManager.IsJP. Per-placement ad network order lists are served by
 * GetAdOrderArray, which falls back to a single default id when a list is missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class WebConfig : MonoBehaviour {

	// コンフィグファイルURL
	private const string DefaultAdnetworkID = "6";
	private const string SKU = "7021";
	private const string URLBase = "https://config.example/adorder/";

	/// <summary>
	/// Placement key (TITLE, GAME, RECT, INSTE) mapped to its comma-split network ids; it stays
	/// empty until a download succeeds.
	/// </summary>
	private Dictionary<string, string[]> adOrderDictionary;
	private System.Action callbackConfigLoaded;

	private string configURL;
	/// <summary>
	/// loading blocks overlapping downloads; loaded turns true after any finished attempt, and
	/// error tells whether that attempt failed.
	/// </summary>
	public bool loading { get; private set; }
	public bool loaded { get; private set; }
	public bool error { get; private set; }
	public string hidden100SeriesURL { get; private set; }
	public string shopGuideURL { get; private set; }
	public int hintRewardMin { get; private set; } 
	public int hintRewardRate{ get; private set; } 
	public int hintRewardInterval { get; private set; }
	public int chronoRewardMin { get; private set; }
	public int chronoRewardMinusRate { get; private set; }
	public string shareURL { get; private set; }
	public string shareMSG { get; private set; }
	public string myAdTitleHeaderURL { get; private set; }
	public int insteRateEnd{ get; private set; }

	/// <summary>
	/// Defaults hold until a download succeeds. The hint banner is offered below 3 hints at 10%
	/// every 30 seconds, and the extra-time banner below 3 items, losing 30 points of chance per
	/// showing.
	/// </summary>
	public void Awake() {
		adOrderDictionary = new Dictionary<string, string[]>();
		hidden100SeriesURL = string.Empty;
		shopGuideURL = "http://shop.example";
		hintRewardMin = 3;
		hintRewardRate = 10;
		hintRewardInterval = 30;
		chronoRewardMin = 3;
		chronoRewardMinusRate = 30;
		shareURL = string.Empty;
		shareMSG = string.Empty;
		myAdTitleHeaderURL = string.Empty;
		insteRateEnd = 0;
		// The file name is SKU plus "A" on Android, then ".txt", appended to URLBase.
		string filePlatFlag = Application.platform == RuntimePlatform.Android? "A":string.Empty;
		configURL = URLBase + SKU + filePlatFlag + ".txt";
	}

	public IEnumerator ConnectConfigFile(System.Action callback) {
		Debug.Log("ConnectConfigFile");
		// The callback is stored before the loading check, so a call during a download only
		// replaces the callback, and the running download invokes the latest one.
		callbackConfigLoaded = callback;
		if(loading){
			yield break;
		}
		loading = true;
		loaded = false;

		WWW www = new WWW(configURL);
		yield return www;

		// A network error or unparsable text both count as failure, and the current values are
		// left as they were.
		if(www.error != null || JSONObject.Parse(www.text, false) == null){
			Debug.Log("ConnectConfigFile Error:" + www.error);
			error = true;
		}else{
			Debug.Log("Connected ConfigFile");

			string adOrder = string.Empty;
			string langMark = AppManager.IsJP ? "JP" : "EN";
			JSONObject json = JSONObject.Parse(www.text);
		
			hidden100SeriesURL = json.GetString("HIDDEN 100 SERIES URL");
			Debug.Log("hidden100SeriesURL:" + hidden100SeriesURL);
			shopGuideURL = json.GetString("SHOP GUIDE URL");
			Debug.Log("shopGuideURL:" + shopGuideURL);
			hintRewardMin = (int)json.GetNumber("HINT REWARD MIN");
			Debug.Log("hintRewardMin:" + hintRewardMin.ToString());
			hintRewardRate = (int)json.GetNumber("HINT REWARD RATE");
			Debug.Log("hintRewardRate:" + hintRewardRate.ToString());
			hintRewardInterval = (int)json.GetNumber("HINT REWARD INTERVAL");
			Debug.Log("hintRewardInterval:" + hintRewardInterval.ToString());
			chronoRewardMin = (int)json.GetNumber("CHRONO REWARD MIN");
			Debug.Log("chronoRewardMin:" + chronoRewardMin.ToString());
			chronoRewardMinusRate = (int)json.GetNumber("CHRONO REWARD MINUS RATE");
			Debug.Log("chronoRewardMinusRate:" + chronoRewardMinusRate.ToString());
			shareURL = json.GetString("SHARE URL " + langMark);
			Debug.Log("shareURL:" + shareURL);
			shareMSG = json.GetString("SHARE MSG " + langMark);
			Debug.Log("shareMSG:" + shareMSG);
			myAdTitleHeaderURL = json.GetString("MYAD TITLE HEADER URL " + langMark);
			Debug.Log("MyAdTitleHeaderURL :" + myAdTitleHeaderURL);

			adOrder = json.GetString("AD ORDER " + langMark + " TITLE");
			Debug.Log("adOrderTitle:" + adOrder); 
			// Each order string is split on commas, e.g. "3,1,6" gives three ids in that order.
			adOrderDictionary["TITLE"] = adOrder.Split(',');

			adOrder = json.GetString("AD ORDER " + langMark + " GAME");
			Debug.Log("adOrderGame:" + adOrder); 
			adOrderDictionary["GAME"] = adOrder.Split(',');

			adOrder = json.GetString("AD ORDER " + langMark + " RECT");
			Debug.Log("adOrderRect:" + adOrder); 
			adOrderDictionary["RECT"] = adOrder.Split(',');

			adOrder = json.GetString("AD ORDER " + langMark + " INSTE");
			Debug.Log("adOrderInste:" + adOrder); 
			adOrderDictionary["INSTE"] = adOrder.Split(',');

			insteRateEnd = (int)json.GetNumber("INSTE RATE " + langMark + " GAMEEND");
			Debug.Log("insteRateEnd:" + insteRateEnd.ToString()); 

			error = false;
		}
		// The callback runs after both success and failure; callers read error to tell them apart.
		loaded = true;
		loading = false;
		callbackConfigLoaded();
	}

	/// <summary>
	/// Returns a new one-element array holding DefaultAdnetworkID when the key is absent or its
	/// list is null, as before any successful load.
	/// </summary>
	public string[] GetAdOrderArray(string key){
		if( ! adOrderDictionary.ContainsKey(key)) {
			Debug.Log("Key is not found, return default");
			return new string[]{ DefaultAdnetworkID };
		}
		string[] array = adOrderDictionary[key];
		if ( array == null) {
			return new string[]{ DefaultAdnetworkID };
		}
		return array;
	}
}
