using System;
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
	static string serverAddress;
	protected readonly StringWriter output = new StringWriter();
	readonly TextWriter console = Console.Out;
	protected readonly string prefsFile = Path.GetTempFileName();

	protected GameTest(string platform = "IPhonePlayer", string language = "English", bool launch = true)
	{
		if (serverAddress == null)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			serverAddress = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			Server.Start(serverAddress);
		}
		File.Delete(prefsFile);
		Environment.SetEnvironmentVariable("GAME_SERVER", serverAddress);
		Environment.SetEnvironmentVariable("GAME_PREFS", prefsFile);
		Environment.SetEnvironmentVariable("GAME_PLATFORM", platform);
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", language);
		Engine.Reset();
		foreach (Type store in new[] { typeof(SA.IOSNative.StoreKit.PaymentManager), typeof(AndroidInAppPurchaseManager) })
		{
			foreach (FieldInfo f in store.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType))) f.SetValue(null, null);
		}
		Console.SetOut(output);
		if (launch) Launch();
	}

	protected void Launch()
	{
		Host.Launch();
		Engine.Run(1f);
	}

	public void Dispose() { Console.SetOut(console); File.Delete(prefsFile); }

	protected static string Do(params string[] commands) { return string.Join("\n", commands.Select(Host.Execute)); }
	protected static void Tap(string path) { Assert.StartsWith("tapped", Host.Execute("tap " + path)); }
	protected static void Wait(float seconds) { Engine.Run(seconds); }
	protected static string Text(string path) { return Engine.Find(path).GetComponent<Text>().text; }
	protected static bool Active(string path) { GameObject go = Engine.Find(path); return go != null && go.activeInHierarchy; }

	/// <summary>Starts a game from Title and closes the ready and help dialogs, so the timer runs.</summary>
	protected static void StartGame()
	{
		Tap("Title/Start");
		Wait(2f);
		Tap("Game/Ready/Close");
		Wait(1f);
		Tap("Game/Ready/Close");
		Wait(1f);
	}

	protected static TargetObject[] Targets(int area = 0)
	{
		return Engine.Find("Game/Targets/Area" + area).GetComponentsInChildren<TargetObject>().Where(t => t.IsTarget()).ToArray();
	}
}
