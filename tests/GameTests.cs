/*
 * Each fact starts from a fresh launch made by the GameTest base constructor. It then drives the
 * game only through tap and touch commands and Engine.Run waits, and reads back scene objects by
 * path, the timer's private remainingSec, PlayerPrefs and GameData.Instance. The waits give fades,
 * flights and slide-ins time to finish before the next assertion, so shortening one can leave a
 * path inactive or a count unchanged when it is read. The GameTest assembly attribute turns off
 * parallel runs, so the tests do not share the static server and Engine at the same time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game scenes: ready and help, finding, misclicks, areas, hints, pause, time-up and rewards.</summary>
public class GameTests : GameTest
{
	[Fact]
	public void ReadyThenHelpTheFirstTimeThenTheTimerRuns()
	{
		// The prefs file is fresh, so KeyHelpShown is unset and the first close leads to Help
		// instead of starting the timer; the flag is already saved once Help shows.
		Tap("Title/Start");
		Wait(2f);
		Assert.True(Active("Game/Ready/Base"));
		Assert.False(Active("Game/Ready/Help"));
		Tap("Game/Ready/Close");
		Wait(1f);
		Assert.True(Active("Game/Ready/Help"));
		Assert.Equal(1, PlayerPrefs.GetInt("KeyHelpShown"));
		Assert.False(Timer().isOn);
		Tap("Game/Ready/Close");
		Wait(1f);
		Assert.False(Active("Game/Ready"));
		Assert.True(Timer().isOn);
		// Two running seconds off the 180-second default leave 178 s, which shows as 2:58.
		Wait(2f);
		Assert.Equal("2:58", Text("Game/Timer/Text"));
	}

	[Fact]
	public void FoundTargetsCountAndTheLastClearsSavesAndShares()
	{
		StartGame();
		TargetObject first = Targets()[0];
		string name = first.name;
		// The target stops counting as one at once, but the counter changes only later, so it
		// reads 0 / 100 now and 1 / 100 after 1.7 s.
		Touch(first.transform.position);
		Assert.False(first.IsTarget());
		Assert.Equal("0 / 100", Text("Game/FoundItems"));
		Wait(1.7f);
		Assert.Equal("1 / 100", Text("Game/FoundItems"));
		Assert.Equal(-1, GameData.Instance.clearDifficulty);
		// Each area is shown before its targets are touched; FindAll goes through Targets, which
		// skips ones already found, such as the first.
		for (int area = 0; area < 3; area++)
		{
			Tap("Game/AreaThumb" + area);
			FindAll(area);
		}
		Wait(4f);
		Assert.Equal("100 / 100", Text("Game/FoundItems"));
		Assert.False(Timer().isOn);
		Assert.True(Active(Dialog + "Clear"));
		Assert.True(Active(Dialog + "Clear/NewLevel"));
		Assert.Equal(0, PlayerPrefs.GetInt("KeyClearDifficulty"));
		Assert.Equal(100, GameData.Instance.hashFoundItems.Count);
		Assert.Contains(GameData.Instance.hashFoundItems, n => int.Parse(n.Substring(0, 4)) > 200);
		Assert.Contains(name, PlayerPrefs.GetString("KeyFoundItems0"));
		// The share button of the clear dialog.
		Tap(Dialog + "Buttons/Share");
		// The share message and URL appear together in the printed line, with no space between
		// them.
		Assert.Contains("[share] Can you find them all?https://example.com/share/en/", output.ToString());
	}

	[Fact]
	public void ThreeQuickMisclicksTakeTenSecondsAndShowTheMark()
	{
		StartGame();
		// PenaltyOf removes the game time the action lasts, so only the timer loss is compared, to
		// two decimals: the first two misclicks cost nothing and the third costs 10 s.
		Assert.Equal(0f, PenaltyOf(() => { Misclick(); Misclick(); }), 2);
		Assert.Equal(10f, PenaltyOf(Misclick), 2);
		Assert.NotNull(Engine.Find("Game/MinusTimeMark(Clone)"));
		Wait(1.1f);
		Assert.Null(Engine.Find("Game/MinusTimeMark(Clone)"));
	}

	[Fact]
	public void AreaThumbShowsItsAreaColoursItsThumbAndTakesTheTouches()
	{
		StartGame();
		Tap("Game/AreaThumb1");
		Assert.True(Engine.Find("Game/Targets/Area1").GetComponent<SpriteRenderer>().enabled);
		Assert.False(Engine.Find("Game/Targets/Area0").GetComponent<SpriteRenderer>().enabled);
		Assert.Equal(new Color(1f, 0.8f, 0f), Engine.Find("Game/AreaThumb1").GetComponent<Image>().color);
		Assert.Equal(Color.white, Engine.Find("Game/AreaThumb0").GetComponent<Image>().color);
		TargetObject[] shown = Engine.Find("Game/Targets/Area1").GetComponentsInChildren<TargetObject>();
		TargetObject[] hidden = Engine.Find("Game/Targets/Area0").GetComponentsInChildren<TargetObject>();
		// The two areas' targets are paired by index; the test picks an index where both are still
		// targets, so the check that the hidden one survives means something.
		int both = Enumerable.Range(0, shown.Length).First(i => shown[i].IsTarget() && hidden[i].IsTarget());
		Touch(shown[both].transform.position);
		Assert.False(shown[both].IsTarget());
		Assert.True(hidden[both].IsTarget());
		Wait(1.7f);
		Assert.Equal("1 / 100", Text("Game/FoundItems"));
	}

	[Fact]
	public void HintSpendsOneAndMarksATargetAndWithoutHintsPausesAndOpensTheShop()
	{
		GameData.Instance.AddHint(1);
		StartGame();
		Assert.Equal("1", Text("Game/Hint/Num"));
		Tap("Game/Hint");
		Wait(0.1f);
		Assert.Equal("0", Text("Game/Hint/Num"));
		Assert.Equal(0, GameData.Instance.NumOfHints());
		// The hint mark is a child of the shown area and sits at the hinted target's position.
		GameObject mark = Engine.Find("Game/Targets/Area0/HintAreaMark(Clone)");
		Assert.Contains(Targets(), t => t.transform.position == mark.transform.position);
		// Do returns the reply without Tap's assertion, so the refusal of a second hint while the
		// mark is still up can be checked.
		Assert.StartsWith("refused", Do("tap Game/Hint"));
		Wait(5f);
		Assert.Null(Engine.Find("Game/Targets/Area0/HintAreaMark(Clone)"));
		// With no hints left, the tap pauses the game and fades the shop fully in.
		Tap("Game/Hint");
		Wait(1f);
		Assert.True(Active(Dialog + "Pause"));
		Assert.False(Timer().isOn);
		Assert.Equal(1f, Alpha("AppManager/ShopDialog"));
		Assert.Equal(AppManager.GamePhase.Shop, AppManager.currentGamePhase);
	}

	[Fact]
	public void PauseResumeHelpRetryAndExit()
	{
		StartGame();
		Tap("Game/Pause");
		Wait(1f);
		Assert.True(Active(Dialog + "Pause"));
		float left = TimeLeft();
		Wait(1f);
		Assert.Equal(left, TimeLeft());
		Tap(Dialog + "Buttons/Resume");
		Wait(1f);
		Assert.False(Active("Game/PauseOverClear"));
		Assert.True(Timer().isOn);
		Tap("Game/Pause");
		Wait(1f);
		Tap(Dialog + "Buttons/Help");
		Wait(0.5f);
		Assert.True(Active("Game/Ready/Help"));
		Tap("Game/Ready/Close");
		Wait(0.5f);
		Assert.False(Active("Game/Ready"));
		Tap("Game/Pause");
		Wait(1f);
		// Retry reloads GameNormal; Help was already seen, so one close starts the timer, which
		// has 179–180 s left after a second.
		Tap(Dialog + "Buttons/Retry");
		Wait(2f);
		Assert.Equal("GameNormal", Scene());
		Tap("Game/Ready/Close");
		Wait(1f);
		Assert.True(Timer().isOn);
		Assert.InRange(TimeLeft(), 179f, 180f);
		Tap("Game/Pause");
		Wait(1f);
		Tap(Dialog + "Buttons/Exit");
		Wait(1f);
		Assert.Equal("Title", Scene());
	}

	[Fact]
	public void TimeUpOffersExtraTimeFromTheShopTheRewardMovieAndChronoItems()
	{
		StartGame(10);
		Wait(10f);
		Assert.Equal("0:00", Text("Game/Timer/Text"));
		Assert.True(Active(Dialog + "TimeIsUp"));
		// After 3.5 s ChronoReward has slid in; an x below 50 is taken as on screen.
		Wait(3.5f);
		Assert.True(Engine.Find("Game/ChronoReward").GetComponent<RectTransform>().anchoredPosition.x < 50f);
		Assert.Equal("Extra 5sec.", Text(Dialog + "Buttons/ExtraTime/Caption"));
		// With no chrono items, ExtraTime opens the shop, and closing the shop returns to the
		// GameOver phase.
		Tap(Dialog + "Buttons/ExtraTime");
		Wait(1f);
		Assert.Equal(1f, Alpha("AppManager/ShopDialog"));
		Tap(Shop + "Close");
		Wait(0.5f);
		Assert.Equal(AppManager.GamePhase.GameOver, AppManager.currentGamePhase);
		// The reward movie grants one chrono item within 4.5 s, and using that item restarts the
		// timer with about 5 s.
		Tap("Game/ChronoReward");
		Wait(4.5f);
		Assert.Equal(1, GameData.Instance.NumOfChrono());
		Assert.Equal("1", Text(Dialog + "Buttons/ExtraTime/Num"));
		Tap(Dialog + "Buttons/ExtraTime");
		Wait(0.1f);
		Assert.Equal(0, GameData.Instance.NumOfChrono());
		Assert.True(Timer().isOn);
		Assert.InRange(TimeLeft(), 4.8f, 5f);
		Debug.logger.logEnabled = true;
		Wait(10f);
		// Trim drops any carriage return, so the single matching line is found whatever the line
		// ending.
		Assert.Single(output.ToString().Split('\n'), line => line.Trim() == "Check hint reward rate");
	}

	[Fact]
	public void GameAndEndBannersAndTheOfferedHintRewardMovieAddsAHint()
	{
		// Seed 1 makes the timing of the hint-reward offer repeatable; the loop waits up to 30 × 2
		// = 60 s for it to slide in.
		UnityEngine.Random.InitState(1);
		StartGame();
		Assert.Matches(@"\[ad\] banner \w+ GAME shown", output.ToString());
		RectTransform reward = Engine.Find("Game/HintReward").GetComponent<RectTransform>();
		for (int i = 0; i < 30 && reward.anchoredPosition.x > 50f; i++) Wait(2f);
		Assert.True(reward.anchoredPosition.x < 50f);
		// Tapping the offer pauses the game behind a rectangle banner while the reward movie
		// plays, and the hint has arrived 4 s later.
		Tap("Game/HintReward");
		Wait(1f);
		Assert.True(Active(Dialog + "Pause"));
		Assert.Contains("[ad] banner nend RECT shown", output.ToString());
		Assert.Contains("[ad] movie reward playing", output.ToString());
		Wait(4f);
		Assert.Equal(1, GameData.Instance.NumOfHints());
		Assert.Equal("1", Text("Game/Hint/Num"));
	}
}
