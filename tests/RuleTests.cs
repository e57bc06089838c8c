/*
 * These facts check single rules by calling game classes directly, some through reflection on
 * private members, rather than through taps. Most read state left by the base class's launch: the
 * request, config, payment and ad objects of AppManager.Instance, and GameData.Instance. Two of
 * them launch again on the same prefs file to show that what was saved loads back.
 * Random.InitState fixes the draws wherever a rule depends on chance, so the counts and ranges are
 * repeatable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// <summary>The rules the game rests on: saved data, the answer split, the request hash, the config, item counts, ads, the timer.</summary>
public class RuleTests : GameTest
{
	const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

	[Fact]
	public void FoundItemsAreSavedInChunksClosedPast950CharsAndLoadBack()
	{
		// Names run from 0001-a to 0300-n, each six characters long, with the letters cycling, so
		// 0026-z, 0052-z and so on end in z.
		HashSet<string> names = new HashSet<string>(Enumerable.Range(1, 300).Select(n => n.ToString("D4") + "-" + (char)('a' + (n - 1) % 26)));
		GameData.Instance.UnionFoundItems(names);
		GameData.Instance.SaveFoundItem();
		// 300 names plus separators fill two chunks, each closed by the name that takes it past
		// 950 characters (so each is 951–957 long), and spill into a third.
		Assert.Equal(3, PlayerPrefs.GetInt("KeyFItemLen"));
		Assert.InRange(PlayerPrefs.GetString("KeyFoundItems0").Length, 951, 957);
		Assert.InRange(PlayerPrefs.GetString("KeyFoundItems1").Length, 951, 957);
		// Launch runs the app again on the same prefs, so the found set has to come back from the
		// chunks.
		Launch();
		Assert.True(names.SetEquals(GameData.Instance.hashFoundItems));
		Assert.True(GameData.Instance.IsItemTypeFound("z"));
	}

	[Fact]
	public void ReceiptsLoadOnlyWellFormedEntriesAndSaveBackOrNone()
	{
		// Entries are tranid, product, receipt and count joined by '|'; the two-field entry is
		// dropped on load.
		PlayerPrefs.SetString("KeyReceiptData", "T1,hdnapple.hint.m,r1,10|broken,entry|T2,hdnapple.adsfree,r2,0");
		Engine.Reset();
		Host.Launch();
		GameData data = GameData.Instance;
		Assert.Equal(new[] { "T1", "T2" }, data.receiptData.Keys);
		Assert.Equal(10, data.NumberOfItemsInProductByTranID("T1"));
		Assert.Equal("hdnapple.adsfree", data.ProductIDByTranID("T2"));
		// An unknown tranid gives a count of 0 and an empty product ID.
		Assert.Equal(0, data.NumberOfItemsInProductByTranID("T9"));
		Assert.Equal("", data.ProductIDByTranID("T9"));
		// An empty tranid is stored under a generated key starting with TEST-, which is added
		// last.
		data.AddReceiptData("", "hdnapple.chrono.s", "r3", 1);
		string test = data.receiptData.Keys.Last();
		Assert.StartsWith("TEST-", test);
		data.RemoveReceiptData("T1");
		Assert.Equal("T2,hdnapple.adsfree,r2,0|" + test + ",hdnapple.chrono.s,r3,1", PlayerPrefs.GetString("KeyReceiptData"));
		data.RemoveReceiptData("T2");
		data.RemoveReceiptData(test);
		// With no receipts left, the saved value is none rather than an empty string.
		Assert.Equal("none", PlayerPrefs.GetString("KeyReceiptData"));
	}

	[Fact]
	public void AnswersSplitOverTheAreasSumToTheTotalWithinSixOfTheBase()
	{
		MethodInfo split = typeof(TargetObjectsController).GetMethod("GetRandomAnswersEach", Private);
		TargetObjectsController controller = new GameObject().AddComponent<TargetObjectsController>();
		UnityEngine.Random.InitState(7);
		for (int run = 0; run < 2000; run++)
		{
			int[] slots = new int[3];
			// For a total of 100 the bases are 33, 33 and 34, with the remainder last. Each slot
			// stays within six of its base, hence 27–39 and 28–40, and every one of the 2000
			// seeded runs must also sum to 100.
			split.Invoke(controller, new object[] { 100, slots });
			Assert.Equal(100, slots.Sum());
			Assert.InRange(slots[0], 27, 39);
			Assert.InRange(slots[1], 27, 39);
			Assert.InRange(slots[2], 28, 40);
		}
	}

	[Fact]
	public void RequestHashIsTheOneTheServerChecks()
	{
		List<ParamsKeyAndValue> values = new List<ParamsKeyAndValue> { new ParamsKeyAndValue("tranid", "T1"), new ParamsKeyAndValue("diu", "利用者") };
		// The private hash covers the values in the order the server reads them; the non-ASCII
		// value checks that both sides encode UTF-8 alike.
		string ck = (string)typeof(MyWebRequest).GetMethod("HashStringForRequestParam", Private).Invoke(AppManager.Instance.webRequest, new object[] { values });
		List<KeyValuePair<string, string>> form = values.Select(v => new KeyValuePair<string, string>(v.key, v.value)).ToList();
		form.Add(new KeyValuePair<string, string>("ck", ck));
		Assert.Equal("{\"errcd\":0}", Server.Handle("/hidden100/api/received.php", form));
		// Changing a hashed value after signing makes the server answer errcd 1.
		form[0] = new KeyValuePair<string, string>("tranid", "T2");
		Assert.Equal("{\"errcd\":1}", Server.Handle("/hidden100/api/received.php", form));
	}

	[Fact]
	public void WebConfigTakesTheServersAdOrderFileAndDefaultsUnknownPlaces()
	{
		JsonElement json = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "adorder.json"))).RootElement;
		WebConfig config = AppManager.Instance.webConfig;
		Dictionary<string, object> read = new Dictionary<string, object>
		{
			["HIDDEN 100 SERIES URL"] = config.hidden100SeriesURL, ["SHOP GUIDE URL"] = config.shopGuideURL,
			["HINT REWARD MIN"] = config.hintRewardMin, ["HINT REWARD RATE"] = config.hintRewardRate,
			["HINT REWARD INTERVAL"] = config.hintRewardInterval, ["CHRONO REWARD MIN"] = config.chronoRewardMin,
			["CHRONO REWARD MINUS RATE"] = config.chronoRewardMinusRate, ["SHARE URL EN"] = config.shareURL,
			["SHARE MSG EN"] = config.shareMSG, ["MYAD TITLE HEADER URL EN"] = config.myAdTitleHeaderURL,
			["INSTE RATE EN GAMEEND"] = config.insteRateEnd, ["AD ORDER EN GAME"] = string.Join(",", config.GetAdOrderArray("GAME")),
			["AD ORDER EN INSTE"] = string.Join(",", config.GetAdOrderArray("INSTE")),
		};
		// Values are compared as text, so numbers must match their JSON form.
		foreach (KeyValuePair<string, object> pair in read) Assert.Equal(json.GetProperty(pair.Key).ToString(), pair.Value.ToString());
		// A place missing from the file falls back to the single entry 6.
		Assert.Equal(new[] { "6" }, config.GetAdOrderArray("NONE"));
	}

	[Fact]
	public void ItemCountIsTheLeadingNumberOfTheProductDescription()
	{
		Payment payment = AppManager.Instance.payment;
		Assert.Equal(3, payment.ItemValueFromProductDescription("hdnapple.hint.s"));
		Assert.Equal(10, payment.ItemValueFromProductDescription("hdnapple.chrono.l"));
		Assert.Equal(0, payment.ItemValueFromProductDescription("hdnapple.adsfree"));
		Assert.Equal(0, payment.ItemValueFromProductDescription("hdnapple.unknown"));
	}

	[Fact]
	public void EndInterstitialHitsAtTheConfigRateTakesTurnsAndStopsWhenAdsFree()
	{
		Ads ads = AppManager.Instance.ads;
		UnityEngine.Random.InitState(3);
		// With seed 3, the hits from 1000 draws must fall within 450–550.
		Assert.InRange(Enumerable.Range(0, 1000).Count(i => ads.IsHitGameEndInterstitialDisplay()), 450, 550);
		ads.ShowAdsInterstitial();
		ads.ShowAdsInterstitial();
		// Two calls in a row show the two interstitial kinds in turn.
		Assert.Contains("[ad] interstitial adfurikun shown\n[ad] full board nend shown", output.ToString().Replace("\r", ""));
		GameData.Instance.SetAdsFree();
		// Once ads-free is set, none of 100 draws hits.
		Assert.DoesNotContain(Enumerable.Range(0, 100), i => ads.IsHitGameEndInterstitialDisplay());
	}

	[Fact]
	public void PenaltyPastTheTimeLeftStopsTheTimerAtZeroAndEndsTheGame()
	{
		StartGame(5);
		// The third quick misclick costs 10 s, more than the 5 s left; the timer stops at 0, not
		// below.
		Misclick();
		Misclick();
		Misclick();
		Wait(0.1f);
		Assert.Equal(0f, TimeLeft());
		Assert.Equal("0:00", Text("Game/Timer/Text"));
		Assert.False(Timer().isOn);
		Assert.True(Active(Dialog + "TimeIsUp"));
	}

	[Fact]
	public void MisclicksCountWhileEachFollowsTheLastWithinTheWindowAndEachPastTheThirdCosts()
	{
		StartGame();
		// Gaps of 2.1 s reset the run, so three misclicks cost nothing; gaps of 1.9 s keep it, so
		// the third costs 10 s and a fourth right after costs 10 s too.
		Assert.Equal(0f, PenaltyOf(() => { for (int i = 0; i < 3; i++) { Misclick(); Wait(2.1f); } }), 2);
		Assert.Equal(10f, PenaltyOf(() => { Misclick(); Wait(1.9f); Misclick(); Wait(1.9f); Misclick(); }), 2);
		Assert.Equal(10f, PenaltyOf(Misclick), 2);
	}
}
