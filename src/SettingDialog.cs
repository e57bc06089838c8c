/*
 * Settings panel: it is inactive until ShowDialog fades it in and scales it up, and HideDialog
 * reverses that and returns the phase to Title. The series button shows only when the web config
 * has a series URL, and the reset button is moved to match.
 */
using UnityEngine;

public class SettingDialog : MonoBehaviour
{
	[SerializeField]
	private CanvasGroup canvGp;

	[SerializeField]
	private RectTransform rectDialogBase;

	[SerializeField]
	private RectTransform rectButtonReset;

	[SerializeField]
	private RectTransform rectButtonSeries;

	private bool isShown;

	private void Start()
	{
		gameObject.SetActive(false);
	}

	public void ShowDialog()
	{
		canvGp.alpha = 0f;
		gameObject.SetActive(true);
		ShowOrHideSeriesButton();
		rectDialogBase.localScale = Vector3.zero;
		LeanTween.alphaCanvas(canvGp, 1f, 0.3f);
		LeanTween.scale(rectDialogBase, Vector3.one, 0.7f).setDelay(0.1f).setEaseOutBack().setOnComplete(() =>
		{
			isShown = true;
		});
		SoundManager.Instance.PlaySEButton1();
	}

	public void HideDialog()
	{
		if (isShown)
		{
			isShown = false;
			// The shrink takes 0.5 s, and the fade starts at 0.4 s and ends at 0.7 s.
			LeanTween.scale(rectDialogBase, Vector3.zero, 0.5f).setEaseInBack();
			LeanTween.alphaCanvas(canvGp, 0f, 0.3f).setDelay(0.4f).setOnComplete(() =>
			{
				gameObject.SetActive(false);
			});
			SoundManager.Instance.PlaySEButton2();
			AppManager.currentGamePhase = AppManager.GamePhase.Title;
		}
	}

	private void ShowOrHideSeriesButton()
	{
		// With an empty URL, the series button is hidden and the reset button is moved to y -130.
		// Otherwise it is placed at y -50.
		if (AppManager.Instance.webConfig.hidden100SeriesURL == string.Empty)
		{
			rectButtonSeries.gameObject.SetActive(false);
			Vector2 anchoredPosition = rectButtonReset.anchoredPosition;
			anchoredPosition.y = -130f;
			rectButtonReset.anchoredPosition = anchoredPosition;
		}
		else
		{
			rectButtonSeries.gameObject.SetActive(true);
			Vector2 anchoredPosition = rectButtonReset.anchoredPosition;
			anchoredPosition.y = -50f;
			rectButtonReset.anchoredPosition = anchoredPosition;
		}
	}

	public void OnClickSeriesLink()
	{
		Application.OpenURL(AppManager.Instance.webConfig.hidden100SeriesURL);
	}
}
