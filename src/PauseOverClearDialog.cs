/*
 * Drives one overlay panel that serves as the pause, time-up and clear dialog. Each public Show
 * method sets the game phase and calls SetInitialValueShowDialog to reset every part. It then
 * turns on only its own objects and fades canvGp in. Once that fade completes, isShown is set and
 * the buttons fade in, becoming clickable only when their fade starts. HideDialog works only after
 * a show has finished fading in. OnClickExtraTime either spends a chrono or opens the shop, with
 * DrawExtraTimeText as the purchase callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseOverClearDialog : MonoBehaviour
{
	[SerializeField]
	private CanvasGroup canvGp;

	[SerializeField]
	private GameObject objPause;

	[SerializeField]
	private GameObject objOver;

	[SerializeField]
	private GameObject objClear;

	[SerializeField]
	private CanvasGroup canvGpButtons;

	[SerializeField]
	private GameObject objResume;

	[SerializeField]
	private GameObject objShare;

	[SerializeField]
	private GameObject objExtraTime;

	[SerializeField]
	private CanvasGroup canvHelp;

	[SerializeField]
	private Text textExtraTimeCaption;

	[SerializeField]
	private Text textNumOfChronos;

	[SerializeField]
	private CanvasGroup canvGpTimeIsUp;

	[SerializeField]
	private RectTransform rectClearTitle;

	[SerializeField]
	private GameObject objNewLevelAdded;

	/// <summary>
	/// Becomes true only when a fade-in completes, so a HideDialog call made during the fade-in is
	/// ignored.
	/// </summary>
	private bool isShown;
	/// <summary>
	/// Stored by SetOnOffNewLevelAdded and read only when the clear dialog's buttons appear.
	/// </summary>
	private bool isNewLevelAddedOn;

	private void Start()
	{
		// The panel starts inactive, and each Show method reactivates it through
		// SetInitialValueShowDialog.
		gameObject.SetActive(false);
	}

	public void DrawExtraTimeText()
	{
		// The cast truncates half the limit: with limitTimeSec 75 the product is 37.5, so 37 is
		// shown.
		int extraSec = (int)(GameData.Instance.limitTimeSec * 0.5f);
		textExtraTimeCaption.text = AppManager.IsJP ? string.Format("{0}秒 延長！", extraSec) : string.Format("Extra {0}sec.", extraSec);
		textNumOfChronos.text = GameData.Instance.NumOfChrono().ToString();
	}

	private void SetInitialValueShowDialog()
	{
		// Every part is cleared so nothing from the previous dialog stays visible. The whole
		// canvas blocks input behind it, but the buttons group takes no clicks until its fade
		// begins.
		canvGp.alpha = 0f;
		canvGp.blocksRaycasts = true;
		canvGpButtons.alpha = 0f;
		canvGpButtons.blocksRaycasts = false;
		canvGpTimeIsUp.alpha = 0f;
		objPause.SetActive(false);
		objOver.SetActive(false);
		objClear.SetActive(false);
		objShare.SetActive(false);
		objResume.SetActive(false);
		objExtraTime.SetActive(false);
		canvHelp.gameObject.SetActive(false);
		objNewLevelAdded.SetActive(false);
		// The caption and chrono count are redrawn on every show, so they reflect the current
		// data.
		DrawExtraTimeText();
		gameObject.SetActive(true);
		AppManager.Instance.ads.HideAdAll();
	}

	public void ShowPauseDialog()
	{
		AppManager.currentGamePhase = AppManager.GamePhase.Pause;
		SetInitialValueShowDialog();
		objPause.SetActive(true);
		objResume.SetActive(true);
		canvHelp.alpha = 0f;
		canvHelp.gameObject.SetActive(true);
		// The buttons and help start fading 0.2 s after the panel is fully visible.
		LeanTween.alphaCanvas(canvGp, 1f, 0.5f).setOnComplete(() =>
		{
			isShown = true;
			AppManager.Instance.ads.ShowAdsEnd();
			LeanTween.alphaCanvas(canvGpButtons, 1f, 0.2f).setDelay(0.2f).setOnStart(() =>
			{
				canvGpButtons.blocksRaycasts = true;
			});
			LeanTween.alphaCanvas(canvHelp, 1f, 0.2f).setDelay(0.2f);
		});
	}

	public void ShowTimeIsUpDialog()
	{
		AppManager.currentGamePhase = AppManager.GamePhase.GameOver;
		SetInitialValueShowDialog();
		objOver.SetActive(true);
		objExtraTime.SetActive(true);
		LeanTween.alphaCanvas(canvGp, 1f, 0.3f).setOnComplete(() =>
		{
			isShown = true;
			AppManager.Instance.ads.ShowAdsEnd();
			// The time-up text fades in from 0.1 s to 1.4 s after the panel appears. The buttons
			// wait until 1.7 s, after the text is fully shown.
			LeanTween.alphaCanvas(canvGpTimeIsUp, 1f, 1.3f).setDelay(0.1f);
			LeanTween.alphaCanvas(canvGpButtons, 1f, 0.2f).setDelay(1.7f).setOnStart(() =>
			{
				canvGpButtons.blocksRaycasts = true;
				ShowAdsInterstitial();
			});
		});
	}

	public void ShowClearDialog()
	{
		Debug.Log("ShowClearDialog");
		AppManager.currentGamePhase = AppManager.GamePhase.Clear;
		SetInitialValueShowDialog();
		objClear.SetActive(true);
		objShare.SetActive(true);
		// The title stays hidden until the panel has faded in, and ShowClearTitle then grows it
		// from zero scale.
		rectClearTitle.gameObject.SetActive(false);
		LeanTween.alphaCanvas(canvGp, 1f, 0.3f).setOnComplete(() =>
		{
			isShown = true;
			ShowClearTitle();
		});
	}

	private void ShowClearTitle()
	{
		rectClearTitle.localScale = Vector3.zero;
		rectClearTitle.gameObject.SetActive(true);
		LeanTween.scale(rectClearTitle, Vector3.one, 1f).setEaseOutBack().setOnComplete(() =>
		{
			AppManager.Instance.ads.ShowAdsEnd();
			// The buttons and the new-level badge appear 1.4 s after the title has finished
			// scaling.
			LeanTween.delayedCall(1.4f, () =>
			{
				LeanTween.alphaCanvas(canvGpButtons, 1f, 0.2f).setOnStart(() =>
				{
					canvGpButtons.blocksRaycasts = true;
					objNewLevelAdded.SetActive(isNewLevelAddedOn);
					ShowAdsInterstitial();
				});
			});
		});
	}

	public void HideDialog()
	{
		if (isShown)
		{
			isShown = false;
			// Clicks are cut off at once so no button fires during the 0.6 s fade-out. canvGp
			// itself keeps blocking until the panel is deactivated.
			canvGpButtons.blocksRaycasts = false;
			LeanTween.alphaCanvas(canvGp, 0f, 0.6f).setOnComplete(() =>
			{
				gameObject.SetActive(false);
			});
		}
	}

	public void OnClickExtraTime()
	{
		// With no chrono left, the shop opens in the GameOver phase and the dialog stays up. After
		// a purchase, the callback redraws the caption and count.
		if (GameData.Instance.NumOfChrono() < 1)
		{
			AppManager.Instance.callbackChronoPurchaseCompleted = DrawExtraTimeText;
			AppManager.Instance.ShowShopDialog(AppManager.GamePhase.GameOver);
			SoundManager.Instance.PlaySEButton1();
		}
		else
		{
			// The spend, count refresh and switch to the Game phase run in a 0.01 s delayed call.
			// This method neither hides the dialog nor adds time itself.
			LeanTween.delayedCall(0.01f, () =>
			{
				GameData.Instance.UseChrono();
				textNumOfChronos.text = GameData.Instance.NumOfChrono().ToString();
				AppManager.currentGamePhase = AppManager.GamePhase.Game;
				AppManager.Instance.ads.ShowAdsGame();
			});
		}
	}

	public void SetOnOffNewLevelAdded(bool isOn)
	{
		isNewLevelAddedOn = isOn;
	}

	private void ShowAdsInterstitial()
	{
		// An interstitial is shown only when the ad manager's end-of-game check passes.
		if (AppManager.Instance.ads.IsHitGameEndInterstitialDisplay())
		{
			AppManager.Instance.ads.ShowAdsInterstitial();
		}
	}
}
