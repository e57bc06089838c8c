/*
 * Sends form POST requests to a fixed set of server endpoints and returns each reply as text
 * through a callback. Each public method builds an ordered list of key/value pairs, appends a
 * random "rand" GUID and starts the RequestToWebServer coroutine on this component. That coroutine
 * copies the pairs into a WWWForm, adds a "ck" field computed from the values in list order, waits
 * up to the timeout, and passes the body or an empty string to the callback.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;

public class MyWebRequest : MonoBehaviour {
	/// <summary>
	/// Measured with Time.time in CheckForResponceTimeOutWWW; once a request runs this long, its
	/// callback gets an empty string.
	/// </summary>
	private const float WWWRequestTimeOut = 6.0f;
	
	private const string AppName = "apple";
	private const string AppID = "YOUR_APP_PACKAGE_NAME";

	/// <summary>
	/// Every endpoint URL is this base followed by one of the file names below.
	/// </summary>
	private const string URLBaseForRequest = "https://lannonex.xyz/hidden100/api/";
	private const string URLRequestNewUID = "newuid.php";
	private const string URLRequestLoginLog = "loginlog.php";
	private const string URLRequestCheckAlive = "checkalive.php";
	private const string URLRequestIOSVerify = "iosverify.php";
	private const string URLRequestAndroidVerify = "androidverify.php";
	private const string URLRequestReceived = "received.php";

	/// <summary>
	/// Both strings wrap the parameter values before hashing, so changing either one alters every
	/// ck value sent.
	/// </summary>
	private const string KeyForHashHead="HASH_KEY_HEAD";
	private const string KeyForHashTail="HASH_KEY_TAIL";

	/// <summary>
	/// The hashed text is the head string, then each value in list order with no separators and
	/// keys ignored, then the tail string. For the values "1" and "x", the middle part is "1x".
	/// Reordering the list changes the checksum.
	/// </summary>
	private string HashStringForRequestParam(List<ParamsKeyAndValue> listParams)
	{
		StringBuilder sb = new StringBuilder();

		sb.Append(KeyForHashHead);
		for (int i = 0; i < listParams.Count; i++) {
			sb.Append(listParams[i].value);
		}
		sb.Append(KeyForHashTail);

		byte[] buf = Encoding.UTF8.GetBytes (sb.ToString ());


		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] retVal = md5.ComputeHash(buf);
		md5.Clear();

		// BitConverter gives uppercase pairs such as "9E-10-..." (47 characters for 16 bytes);
		// lowering the case and dropping the dashes leaves 32 hex characters.
		string hashResult = BitConverter.ToString(retVal).ToLower().Replace("-", string.Empty);

		Debug.Log ("HashStringForRequestParam ck:" + hashResult);

		return hashResult;
	}
	private ParamsKeyAndValue GetRandomParam()
	{
		// A new GUID on each call makes both the form and the ck differ between requests whose
		// other parameters are the same.
		return new ParamsKeyAndValue("rand", System.Guid.NewGuid().ToString ());
	}

	/// <summary>
	/// Invokes a non-null callback once: with the response text on success, or with string.Empty on
	/// a timeout or an error.
	/// </summary>
	private IEnumerator RequestToWebServer(string url, List<ParamsKeyAndValue> listParams,Action<string> callback)
	{
		WWWForm form = new WWWForm ();
		foreach (ParamsKeyAndValue param in listParams) {
			form.AddField (param.key,param.value);
		}

		// ck is computed from the same list that filled the form and is added last, so it is not
		// part of its own input.
		string ck = HashStringForRequestParam (listParams);
		form.AddField ("ck", ck);

		WWW www = new WWW (url,form);
		// This resumes both when the download finishes and when the wait gives up, so isDone has
		// to be checked next.
		yield return StartCoroutine (CheckForResponceTimeOutWWW(www,WWWRequestTimeOut));

		if (!www.isDone) { //timeout
			if (callback != null) {
				callback (string.Empty);
			}
		} else if(www.error == null){
			if (callback != null) {
				callback (www.text);
			}
		}else{
			Debug.Log (www.error);
			if (callback != null) {
				callback (string.Empty);
			}

		}
		// Runs after every one of the three outcomes.
		www.Dispose();
	}

	/// <summary>
	/// The language flag is "1" only for a Japanese system language and "0" otherwise.
	/// </summary>
	public void GetNewUserID(Action<string>callback)
	{
		string osInfo = SystemInfo.operatingSystem;
		string deviceInfo = SystemInfo.deviceModel;
		Debug.Log ("os:" + osInfo + " device:" + deviceInfo);

		List<ParamsKeyAndValue> listParams = new List<ParamsKeyAndValue>();
		listParams.Add(new ParamsKeyAndValue("appname",AppName));
		listParams.Add(new ParamsKeyAndValue("os",osInfo));
		listParams.Add(new ParamsKeyAndValue("dvname",deviceInfo));
		if(Application.systemLanguage == SystemLanguage.Japanese){
			listParams.Add(new ParamsKeyAndValue("lang_jp","1"));
		}else{
			listParams.Add(new ParamsKeyAndValue("lang_jp","0"));
		}
		listParams.Add (GetRandomParam ());

		string url = URLBaseForRequest + URLRequestNewUID;
		StartCoroutine(RequestToWebServer(url,listParams,callback));
	}
	/// <summary>
	/// No callback is given, so the reply is discarded; the user ID goes under the key "diu".
	/// </summary>
	public void SendLoginLog(string uid,int playCnt)
	{
		List<ParamsKeyAndValue> listParams = new List<ParamsKeyAndValue>();
		listParams.Add(new ParamsKeyAndValue("diu",uid));
		listParams.Add(new ParamsKeyAndValue("play_cnt",playCnt.ToString()));
		listParams.Add (GetRandomParam ());

		string url = URLBaseForRequest + URLRequestLoginLog;
		StartCoroutine(RequestToWebServer(url,listParams,null));

	}
		
	public void CheckAlive(Action<string>callback)
	{
		List<ParamsKeyAndValue> listParams = new List<ParamsKeyAndValue>();
		listParams.Add (GetRandomParam ());

		string url = URLBaseForRequest + URLRequestCheckAlive;
		StartCoroutine(RequestToWebServer(url,listParams,callback));
	}

	/// <summary>
	/// An empty uid is sent as "0". The iOS endpoint is the default. On Android the URL switches
	/// and "appid" is added before "rand", so the ck also covers appid there.
	/// </summary>
	public void VerifyAppPurchase(string receipt,string uid,string tranID,string prodID,Action<string> callback)
	{
		List<ParamsKeyAndValue> listParams = new List<ParamsKeyAndValue>();
		listParams.Add(new ParamsKeyAndValue("receipt",receipt));
		listParams.Add(new ParamsKeyAndValue("diu",uid == string.Empty ? "0" : uid));
		listParams.Add(new ParamsKeyAndValue("tranid",tranID));
		listParams.Add(new ParamsKeyAndValue("prodid",prodID));

		string url = URLBaseForRequest + URLRequestIOSVerify;
		if(Application.platform == RuntimePlatform.Android){
			url = URLBaseForRequest + URLRequestAndroidVerify;
			listParams.Add(new ParamsKeyAndValue("appid",AppID));
		}

		listParams.Add (GetRandomParam ());

		StartCoroutine(RequestToWebServer(url,listParams,callback));
	}
	public void ReceivedVerifyResponse(string tranID)
	{
		List<ParamsKeyAndValue> listParams = new List<ParamsKeyAndValue>();
		listParams.Add(new ParamsKeyAndValue("tranid",tranID));
		listParams.Add (GetRandomParam ());

		string url = URLBaseForRequest + URLRequestReceived;
		StartCoroutine(RequestToWebServer(url,listParams,null));
	}
	/// <summary>
	/// Yields one frame at a time until isDone or the timeout. Started at time 10.0 with a timeout
	/// of 6, it gives up on the first frame at or after 16.0, where 16.0 - 10.0 &lt; 6 is false.
	/// </summary>
	public IEnumerator CheckForResponceTimeOutWWW (WWW www,float timeout) {
		float requestTime = Time.time;
		while (!www.isDone) {
			if (Time.time - requestTime < timeout) {
				yield return null;
			} else {
				Debug.Log ("WWW Request TimeOut");
				yield break;
			}
		}
	
		// Adds one more frame after completion before the caller resumes.
		yield return null;
	}
}
/// <summary>
/// The order of a list of these sets both the order of the form fields and the ck input.
/// </summary>
public class ParamsKeyAndValue
{
	public ParamsKeyAndValue(string key,string value)
	{
		this.key = key;
		this.value = value;

	}

	public string key;
	public string value;
}
