using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a fresh launch of the app: the server stand-in on a free local port, prefs in a new temporary
/// file, every object and store event of the last run gone, the chosen platform and language, then Title loaded.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected const string Shop = "AppManager/ShopDialog/", Message = "AppManager/CommonMessagePanel/Dialog/Message";
	protected const string Dialog = "Game/PauseOverClear/";
	const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
	static string serverAddress;
	protected readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;
	protected readonly string prefsFile = Path.GetTempFileName();

	protected GameTest(string platform = "IPhonePlayer", string language = "English", bool launch = true)
	{
		if (serverAddress == null)
		{
			serverAddress = FreeAddress();
			Server.Start(serverAddress);
		}
		File.Delete(prefsFile);
		Environment.SetEnvironmentVariable("GAME_SERVER", serverAddress);
		Environment.SetEnvironmentVariable("GAME_PREFS", prefsFile);
		Environment.SetEnvironmentVariable("GAME_PLATFORM", platform);
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", language);
		Console.SetOut(output);
		if (launch) Launch();
	}

	/// <summary>A new run of the app on the same prefs file, optionally on another platform or language.</summary>
	protected void Launch(string platform = null, string language = null)
	{
		if (platform != null) Environment.SetEnvironmentVariable("GAME_PLATFORM", platform);
		if (language != null) Environment.SetEnvironmentVariable("GAME_LANGUAGE", language);
		Engine.Reset();
		foreach (Type store in new[] { typeof(SA.IOSNative.StoreKit.PaymentManager), typeof(AndroidInAppPurchaseManager) })
		{
			foreach (FieldInfo f in store.GetFields(Hidden).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType))) f.SetValue(null, null);
		}
		Host.Launch();
		Engine.Run(1f);
	}

	public void Dispose() { Console.SetOut(console); File.Delete(prefsFile); }

	/// <summary>An address on a local port nobody listens on (until the caller starts listening there).</summary>
	protected static string FreeAddress()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		return address;
	}

	protected static string Do(params string[] commands) { return string.Join("\n", commands.Select(Host.Execute)); }
	protected static void Tap(string path) { Assert.StartsWith("tapped", Host.Execute("tap " + path)); }
	protected static void Wait(float seconds) { Engine.Run(seconds); }
	protected static string Text(string path) { return Engine.Find(path).GetComponent<Text>().text; }
	protected static bool Active(string path) { GameObject go = Engine.Find(path); return go != null && go.activeInHierarchy; }
	protected static float Alpha(string path) { return Engine.Find(path).GetComponent<CanvasGroup>().alpha; }
	protected static string Scene() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; }

	/// <summary>Starts a game from Title (with the given time limit) and closes the ready and help dialogs, so the timer runs.</summary>
	protected static void StartGame(int limitSec = 180)
	{
		Tap("Title/Start");
		Wait(2f);
		GameData.Instance.limitTimeSec = limitSec;
		Tap("Game/Ready/Close");
		Wait(1f);
		Tap("Game/Ready/Close");
		Wait(1f);
	}

	protected static TargetObject[] Targets(int area = 0)
	{
		return Engine.Find("Game/Targets/Area" + area).GetComponentsInChildren<TargetObject>().Where(t => t.IsTarget()).ToArray();
	}

	protected static void Touch(Vector3 p) { Assert.StartsWith("touched", Host.Execute(FormattableString.Invariant($"touch {p.x} {p.y}"))); }
	protected static void Misclick() { Touch(new Vector3(20f, 20f)); }

	/// <summary>Touches every target left in the shown area, ten at a time, so found ones have flown off before the next ten.</summary>
	protected static void FindAll(int area)
	{
		foreach (TargetObject[] ten in Targets(area).Chunk(10))
		{
			foreach (TargetObject t in ten) Touch(t.transform.position);
			Wait(1.2f);
		}
	}

	protected static TimerController Timer() { return Engine.Find("Game/Timer").GetComponent<TimerController>(); }
	protected static float TimeLeft() { return (float)typeof(TimerController).GetField("remainingSec", Hidden).GetValue(Timer()); }

	/// <summary>The seconds the action takes off the timer beyond the game time it lasts.</summary>
	protected static float PenaltyOf(Action action)
	{
		float start = Time.time, left = TimeLeft();
		action();
		return left - TimeLeft() - (Time.time - start);
	}
}
