using UnityEngine;
using Xunit;

public class TitleTests : GameTest
{
	[Fact]
	public void LaunchSavesPlayCountGetsUserIdAndShowsTitleAds()
	{
		Assert.Equal(1, GameData.Instance.playCnt);
		Assert.Matches("^[0-9]+$", GameData.Instance.userID);
		Assert.Equal(GameData.Instance.userID, PlayerPrefs.GetString("KeyUserID"));
		Assert.True(AppManager.Instance.webConfig.loaded);
		Assert.False(AppManager.Instance.webConfig.error);
		Assert.Contains("[webview] shown", output.ToString());
		Assert.Contains("[ad] banner", output.ToString());
	}
}
