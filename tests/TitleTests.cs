/*
 * Checks the Title scene: play count, user ID, web config and ads, difficulty selection, the
 * collection dialog, reset, settings, the common message, Japanese texts, and a launch whose
 * GAME_SERVER points at nothing. Most tests seed PlayerPrefs and then call Launch again so the
 * scene reads the seeded values. Platform calls are read back from the output log by prefixes such
 * as "[ad]", "[webview]" and "[open]". Clearing the log before a relaunch keeps only that launch's
 * lines.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The Title scene: launch, difficulty, collection, reset, settings, messages and Japanese, and the launch without a server.</summary>
public class TitleTests : GameTest
{
	[Fact]
	public void LaunchSavesPlayCountGetsUserIdAndShowsTitleAdsButNotWhenAdsFree()
	{
		// These checks run before any Launch in this method, so they see the state the test began
		// with.
		Assert.Equal(1, GameData.Instance.playCnt);
		Assert.Matches("^[0-9]+$", GameData.Instance.userID);
		Assert.Equal(GameData.Instance.userID, PlayerPrefs.GetString("KeyUserID"));
		Assert.True(AppManager.Instance.webConfig.loaded);
		Assert.False(AppManager.Instance.webConfig.error);
		Assert.Contains("[webview] shown", output.ToString());
		Assert.Contains("[ad] banner", output.ToString());
		string userID = GameData.Instance.userID;
		GameData.Instance.SetAdsFree();
		output.GetStringBuilder().Clear();
		// The relaunch raises the saved count to 2, keeps the saved user ID and, now ads-free,
		// shows no web view or banner.
		Launch();
		Assert.Equal(2, PlayerPrefs.GetInt("KeyPlayCnt"));
		Assert.Equal(userID, GameData.Instance.userID);
		Assert.DoesNotContain("[webview]", output.ToString());
		Assert.DoesNotContain("[ad] banner", output.ToString());
	}

	[Fact]
	public void DifficultyOnlyOnceNormalIsClearedAndStartLoadsItsScene()
	{
		Assert.False(Active("Title/Difficulty"));
		// The difficulty row is hidden until KeyClearDifficulty is 0; a reset sets it back to -1.
		PlayerPrefs.SetInt("KeyClearDifficulty", 0);
		Launch();
		Assert.True(Active("Title/Difficulty/Normal/Selected"));
		Tap("Title/Difficulty/VeryHard");
		Assert.True(Active("Title/Difficulty/VeryHard/Selected"));
		Assert.False(Active("Title/Difficulty/Normal/Selected"));
		// Selecting VeryHard saves index 2, and Start then loads GameVeryHard.
		Assert.Equal(2, PlayerPrefs.GetInt("KeySelDifficulty"));
		Tap("Title/Start");
		Wait(1f);
		Assert.Equal("GameVeryHard", Scene());
		Assert.Equal("Very Hard", Text("Game/Difficulty"));
	}

	[Fact]
	public void CollectionShowsFoundItemsByNumberAndByType()
	{
		PlayerPrefs.SetString("KeyFoundItems0", "0001-a,0002-b,0028-b");
		Launch();
		// Three found items out of 300: 3 / 300 = 1.0%.
		Assert.Equal("1.0%", Text("Title/CollectionRate"));
		const string b = "Title/CollectionDialog/Base/";
		Tap("Title/Collection");
		Wait(1f);
		Assert.Equal("3/300", Text(b + "FoundItems"));
		Assert.Equal(300, Engine.Find(b + "GridNumber").transform.childCount);
		Assert.Equal("_a", Engine.Find(b + "GridNumber/0001/Icon").GetComponent<Image>().sprite.name);
		Assert.False(Active(b + "GridNumber/0003/Icon"));
		Tap(b + "Type");
		Wait(0.1f);
		// By type, b is counted once, so a and b give 2 of 26, and 2 / 26 ≈ 7.69 shows as 7.7%.
		Assert.Equal("2/26", Text(b + "FoundItems"));
		Assert.Equal("7.7%", Text(b + "FoundRate"));
		Assert.True(Active(b + "GridType/b/Icon"));
		Assert.False(Active(b + "GridType/c/Icon"));
		Tap(b + "Number");
		Assert.Equal("3/300", Text(b + "FoundItems"));
		Tap(b + "Close");
		Wait(1f);
		Assert.False(Active("Title/CollectionDialog"));
	}

	[Fact]
	public void ResetProgressAsksAndOnlyOkResets()
	{
		PlayerPrefs.SetInt("KeyClearDifficulty", 0);
		PlayerPrefs.SetString("KeyFoundItems0", "0001-a");
		Launch();
		const string panel = "AppManager/CommonActionPanel/";
		Tap("Title/Settings");
		Wait(1f);
		Tap("Title/SettingDialog/Base/Reset");
		Wait(1f);
		Assert.Equal("Are you sure you want to reset the progress?", Text(panel + "Dialog/Message"));
		// Cancel must leave the single found item in place; only the later OK clears it.
		Tap(panel + "Dialog/Cancel");
		Wait(1f);
		Assert.False(Active("AppManager/CommonActionPanel"));
		Assert.Single(GameData.Instance.hashFoundItems);
		Tap("Title/SettingDialog/Base/Reset");
		Wait(1f);
		Tap(panel + "Dialog/OK");
		Wait(1f);
		Assert.Empty(GameData.Instance.hashFoundItems);
		// Reset writes an empty found-items string and -1 for the cleared difficulty, which hides
		// the difficulty row again.
		Assert.Equal("", PlayerPrefs.GetString("KeyFoundItems0"));
		Assert.Equal(-1, PlayerPrefs.GetInt("KeyClearDifficulty"));
		Assert.False(Active("Title/Difficulty"));
		Assert.Equal("0.0%", Text("Title/CollectionRate"));
	}

	[Fact]
	public void SettingsSaveTheSEVolumeAndOpenTheSeriesLink()
	{
		const string se = "Title/SettingDialog/Base/SE/";
		Tap("Title/Settings");
		Wait(1f);
		Assert.Equal(1f, Engine.Find(se + "Volume").GetComponent<Slider>().value);
		Do("slide " + se + "Volume 0");
		// The volume is saved as a string, so a slide to 0 stores "0" and shows the Off icon.
		Assert.Equal("0", PlayerPrefs.GetString("KeySEVolume"));
		Assert.True(Active(se + "Off"));
		Assert.False(Active(se + "On"));
		Tap("Title/SettingDialog/Base/Series");
		Assert.Contains("[open] https://example.com/series/", output.ToString());
		Tap("Title/SettingDialog/Base/Close");
		Wait(1f);
		Assert.False(Active("Title/SettingDialog"));
	}

	[Fact]
	public void CommonMessageShowsAndOkHidesIt()
	{
		Tap("Title/TestMessage");
		Wait(0.5f);
		Assert.Equal("これはテストです！", Text(Message));
		Tap("AppManager/CommonMessagePanel/Dialog/OK");
		Wait(0.5f);
		Assert.False(Active("AppManager/CommonMessagePanel"));
	}

	[Fact]
	public void JapaneseSwitchesTextsImagesObjectsAndConfigKeys()
	{
		output.GetStringBuilder().Clear();
		Launch(language: "Japanese");
		Assert.Equal("スタート", Text("Title/Start/Label"));
		Assert.Equal("logo_jp", Engine.Find("Title/Logo").GetComponent<Image>().sprite.name);
		Assert.True(Active("Title/Logo/Jp"));
		Assert.False(Active("Title/Logo/En"));
		Assert.Contains("[webview] load https://example.com/myad/title_jp.html", output.ToString());
	}

	[Fact]
	public void WithoutTheServerLaunchHasNoUserIdNoConfigNoWebViewAndNoSeriesLink()
	{
		// Deleting the prefs file removes the saved user ID, so this launch can get one only from
		// the server, which is unreachable here.
		File.Delete(prefsFile);
		Environment.SetEnvironmentVariable("GAME_SERVER", FreeAddress());
		output.GetStringBuilder().Clear();
		Launch();
		Assert.Equal("", GameData.Instance.userID);
		Assert.True(AppManager.Instance.webConfig.error);
		Assert.DoesNotContain("[webview]", output.ToString());
		// The title banner is still shown when the config fails to load; only the web view and the
		// Series link are missing.
		Assert.Contains("[ad] banner adfurikun TITLE shown", output.ToString());
		Tap("Title/Settings");
		Wait(1f);
		Assert.False(Active("Title/SettingDialog/Base/Series"));
	}
}
