/*
 * Drives the shop dialog through taps on both platforms, checking the product list, unpaid and
 * refused purchases, restore, the guide link and closing. A paid purchase is simulated by reading
 * the store's private static completion delegate through reflection and invoking it with a
 * successful result. Verification then goes to a local HTTP listener that rewrites verify.php
 * answers to report a paid receipt. The listener is created once and cached in payingServer for
 * every test in the process. GAME_SERVER must point at it before the shop or game sends its
 * requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using SA.IOSNative.StoreKit;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The shop on both platforms, paid purchases and their verification, and the shop's error paths.</summary>
public class ShopTests : GameTest
{
	const string Completed = "Your purchase has been completed.";
	/// <summary>
	/// Null until the first PayingServer call; afterwards it holds the listener prefix, and that
	/// listener keeps running for the rest of the process.
	/// </summary>
	static string payingServer;

	[Theory, InlineData("IPhonePlayer"), InlineData("Android")]
	public void ShopListsProductsBuysUnpaidRestoresLinksAndCloses(string platform)
	{
		Launch(platform);
		Tap("Title/Shop");
		Wait(1f);
		Assert.Equal(1f, Alpha("AppManager/ShopDialog"));
		Assert.Equal("Hints x3", Text(Shop + "Content/Item0/Name").Trim());
		Assert.Equal("$0.99", Text(Shop + "Content/Item0/Price"));
		Assert.Equal("3", Text(Shop + "Content/Item0/Num"));
		Assert.Equal("5", Text(Shop + "Content/Item4/Num"));
		Assert.Equal("Remove Ads", Text(Shop + "Content/AdsFree/Name").Trim());
		Assert.Equal("User ID: " + GameData.Instance.userID, Text(Shop + "UserID"));
		Tap(Shop + "Content/Item1");
		// The log shows Item1 is the hint.m product; an unpaid purchase leaves the Connecting
		// overlay up until it times out.
		Assert.Contains("[store] purchase hdnapple.hint.m: not paid", output.ToString());
		Assert.True(Active(Shop + "Connecting"));
		// While Connecting is shown, a second purchase tap is refused by the input layer rather
		// than starting another purchase.
		Assert.StartsWith("refused", Do("tap " + Shop + "Content/Item2"));
		Wait(1f);
		Assert.False(Active(Shop + "Connecting"));
		// Once Connecting clears, the item buttons accept taps again.
		Assert.True(Engine.Find(Shop + "Content/Item2").GetComponent<Button>().interactable);
		Assert.Equal(0, GameData.Instance.NumOfHints());
		Assert.Empty(GameData.Instance.receiptData);
		// Restore is hidden on Android, so only the iOS run taps it and expects the empty-restore
		// log.
		if (platform == "Android") Assert.False(Active(Shop + "Restore"));
		else
		{
			Tap(Shop + "Restore");
			Assert.Contains("[store] restore: nothing to restore", output.ToString());
			Wait(1f);
			Assert.False(Active(Shop + "Connecting"));
		}
		Tap(Shop + "Guide");
		Assert.Contains("[open] https://example.com/shopguide/", output.ToString());
		Tap(Shop + "Close");
		Wait(0.5f);
		Assert.Equal(0f, Alpha("AppManager/ShopDialog"));
		Assert.Equal(AppManager.GamePhase.Title, AppManager.currentGamePhase);
	}

	[Theory, InlineData("IPhonePlayer"), InlineData("Android")]
	public void PaidPurchasesAreVerifiedThenAddHintsChronosAndAdsFree(string platform)
	{
		Launch(platform);
		// Set after Launch but before the shop opens, so the shop's requests and the verification
		// go to the listener that reports paid receipts.
		Environment.SetEnvironmentVariable("GAME_SERVER", PayingServer());
		Tap("Title/Shop");
		Wait(1f);
		Pay("hdnapple.hint.m", "T1");
		// The verifying panel is visible at once after the store event, before the server has
		// answered.
		Assert.True(Active("AppManager/VerifyingPanel"));
		AssertCompleted();
		Assert.Equal(10, GameData.Instance.NumOfHints());
		Assert.Equal("10", Text(Shop + "Hints"));
		Pay("hdnapple.chrono.s", "T2");
		AssertCompleted();
		Assert.Equal("1", Text(Shop + "Chronos"));
		Pay("hdnapple.adsfree", "T3");
		AssertCompleted();
		Assert.Equal(0, PlayerPrefs.GetInt("KeyAdsOn"));
		Assert.False(Engine.Find(Shop + "Content/AdsFree").GetComponent<Button>().interactable);
		// An empty receiptData means each verified receipt was removed from the pending list.
		Assert.Empty(GameData.Instance.receiptData);
		// The consume call is logged only on Android, so the log check must match the platform
		// flag.
		Assert.Equal(platform == "Android", output.ToString().Contains("[store] consume hdnapple.hint.m"));
	}

	/// <summary>The hint button sets only the hint callback before it opens the shop.</summary>
	[Fact]
	public void AdsFreeBoughtFromTheHintButtonInAGameCompletesWithoutError()
	{
		Environment.SetEnvironmentVariable("GAME_SERVER", PayingServer());
		StartGame();
		Tap("Game/Hint");
		Wait(1f);
		Pay("hdnapple.adsfree", "T1");
		Wait(1f);
		Assert.Equal(Completed, Text(Message));
		Assert.False(GameData.Instance.adsOn);
	}

	[Fact]
	public void ShopWithoutTheServerShowsServerErrorAndCloses()
	{
		// FreeAddress gives an address with no listener, so the shop's request fails and the
		// dialog never opens.
		Environment.SetEnvironmentVariable("GAME_SERVER", FreeAddress());
		Tap("Title/Shop");
		Wait(1f);
		Assert.True(Active("AppManager/CommonMessagePanel"));
		Assert.Equal("Server Error", Text(Message));
		Assert.Equal(0f, Alpha("AppManager/ShopDialog"));
	}

	[Fact]
	public void PendingReceiptIsVerifiedAtLaunchAndRemovedWhenTheServerFindsItIncorrect()
	{
		// Written before Launch so that the launch finds a pending receipt; no paying server is
		// set here, so verify.php returns its answer unchanged.
		PlayerPrefs.SetString("KeyReceiptData", "T1,hdnapple.hint.s,receipt,3");
		Launch();
		Assert.Equal("incorrect receipt", Text(Message));
		Assert.Empty(GameData.Instance.receiptData);
		// After removal the key holds "none" rather than an empty string.
		Assert.Equal("none", PlayerPrefs.GetString("KeyReceiptData"));
		Assert.Equal(0, GameData.Instance.NumOfHints());
	}

	/// <summary>
	/// Waits for the verification reply and checks the success message, then dismisses it with OK
	/// so the next Pay starts with no message panel open.
	/// </summary>
	static void AssertCompleted()
	{
		Wait(0.5f);
		Assert.False(Active("AppManager/VerifyingPanel"));
		Assert.Equal(Completed, Text(Message));
		Tap("AppManager/CommonMessagePanel/Dialog/OK");
		Wait(0.5f);
	}

	/// <summary>The store's answer that it took the payment, raised on the store's own event (the stand-ins never pay).</summary>
	static void Pay(string productId, string tranId)
	{
		// The running platform picks both the store class and the private field name, so
		// Launch(platform) must come first.
		bool android = Application.platform == RuntimePlatform.Android;
		Type store = android ? typeof(AndroidInAppPurchaseManager) : typeof(PaymentManager);
		Delegate handler = (Delegate)store.GetField(android ? "ActionProductPurchased" : "OnTransactionComplete", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		handler.DynamicInvoke(android
			? new BillingResult { IsSuccess = true, Purchase = new GooglePurchaseTemplate { SKU = productId, OrderId = tranId, Token = "token" } }
			: new PurchaseResult { ProductIdentifier = productId, State = PurchaseState.Purchased, TransactionIdentifier = tranId, Receipt = "receipt" });
	}

	/// <summary>A local server that finds every receipt paid (retcode 1) and answers all else as the server stand-in does.</summary>
	static string PayingServer()
	{
		// A second HttpListener on the same prefix could not start, so later calls reuse the
		// cached one.
		if (payingServer != null) return payingServer;
		HttpListener listener = new HttpListener();
		// The cache is filled inside Add, before Start.
		listener.Prefixes.Add(payingServer = FreeAddress());
		listener.Start();
		// GetContext blocks until a request arrives; the loop never exits and handles requests one
		// at a time on a pool thread.
		Task.Run(() =>
		{
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				string body = new StreamReader(ctx.Request.InputStream).ReadToEnd(), path = ctx.Request.Url.AbsolutePath;
				// The urlencoded body is split on & and then on =, and each half is URL-decoded
				// into an ordered list of pairs.
				List<KeyValuePair<string, string>> form = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))
					.Select(p => new KeyValuePair<string, string>(WebUtility.UrlDecode(p[0]), WebUtility.UrlDecode(p[1]))).ToList();
				string answer = Server.Handle(path, form);
				// Only for verify.php: a body containing "retcode":0 becomes "retcode":1; answers
				// from other paths pass through unchanged.
				if (path.EndsWith("verify.php")) answer = answer.Replace("\"retcode\":0", "\"retcode\":1");
				byte[] buf = Encoding.UTF8.GetBytes(answer ?? string.Empty);
				// A null answer becomes a 404 with an empty body.
				ctx.Response.StatusCode = answer == null ? 404 : 200;
				ctx.Response.OutputStream.Write(buf, 0, buf.Length);
				ctx.Response.Close();
			}
		});
		return payingServer;
	}
}
