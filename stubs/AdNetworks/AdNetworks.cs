// Stand-ins for the ad network SDKs that Ads drives (banners, the interstitial, the Nend full board and the
// Adfurikun movie reward). They print what a device would show, in lines starting "[ad] ".
using System;
using System.Collections;
using UnityEngine;

/// <summary>A banner of one network at one place (TITLE, GAME, RECT).</summary>
public class AdBanner
{
	readonly string label;
	bool shown;

	public AdBanner(string network, string place) { label = network + " " + place; }

	public void Show()
	{
		if (shown) return;
		shown = true;
		Console.WriteLine("[ad] banner " + label + " shown");
	}

	public void Hide()
	{
		if (!shown) return;
		shown = false;
		Console.WriteLine("[ad] banner " + label + " hidden");
	}
}

/// <summary>The Adfurikun interstitial: shows one ad over the screen.</summary>
public class AdfurikunInterstitial
{
	public void Show() { Console.WriteLine("[ad] interstitial adfurikun shown"); }
}

/// <summary>The Nend full board: loads one ad and shows it once.</summary>
public class NendAdFullBoard
{
	bool loaded;

	public void Load()
	{
		loaded = true;
		Console.WriteLine("[ad] full board nend loaded");
	}

	public void Show()
	{
		Console.WriteLine(loaded ? "[ad] full board nend shown" : "[ad] full board nend not loaded, nothing shown");
		loaded = false;
	}
}

/// <summary>The Adfurikun movie reward: loads a movie, plays it and tells the callback object by SendMessage.</summary>
public class AdfurikunMovieRewardUtility : MonoBehaviour
{
	public enum ADF_MovieStatus { PREPARE_SUCCESS, PLAY_START, PLAY_FINISH, PLAY_FAILED, CLOSE }

	const string AdnetworkKey = "adfurikun";
	static AdfurikunMovieRewardUtility self;

	string zoneID = string.Empty;
	GameObject callbackObject;
	bool ready;

	public static AdfurikunMovieRewardUtility instance
	{
		get
		{
			if (self == null)
			{
				GameObject go = new GameObject("AdfurikunMovieRewardUtility");
				DontDestroyOnLoad(go);
				self = go.AddComponent<AdfurikunMovieRewardUtility>();
			}
			return self;
		}
	}

	public void Initialize(string zone)
	{
		zoneID = zone;
		StartCoroutine(Load());
	}

	public void SetCallbackObject(GameObject obj) { callbackObject = obj; }

	public bool IsPrepared() { return ready; }

	public void Play()
	{
		if (!ready)
		{
			Send(ADF_MovieStatus.PLAY_FAILED);
			return;
		}
		ready = false;
		Console.WriteLine("[ad] movie reward playing");
		StartCoroutine(Playing());
	}

	IEnumerator Load()
	{
		yield return new WaitForSeconds(2f);
		ready = true;
		Console.WriteLine("[ad] movie reward ready");
		Send(ADF_MovieStatus.PREPARE_SUCCESS);
	}

	IEnumerator Playing()
	{
		Send(ADF_MovieStatus.PLAY_START);
		yield return new WaitForSeconds(3f);
		Console.WriteLine("[ad] movie reward finished");
		Send(ADF_MovieStatus.PLAY_FINISH);
		yield return new WaitForSeconds(1f);
		Console.WriteLine("[ad] movie reward closed");
		Send(ADF_MovieStatus.CLOSE);
		StartCoroutine(Load());
	}

	void Send(ADF_MovieStatus status)
	{
		if (callbackObject == null) return;
		callbackObject.SendMessage("MovieRewardCallback", new ArrayList { (int)status, zoneID, AdnetworkKey });
	}
}
