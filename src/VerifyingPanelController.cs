/*
 * Fades a panel that blocks input in and out, with a looping pulse on its text while it is shown.
 */
using UnityEngine;

public class VerifyingPanelController : MonoBehaviour {

	[SerializeField] private CanvasGroup canvPanel;
	[SerializeField] private CanvasGroup canvText;
	private int idAnime;

	// Use this for initialization
	void Start () {
		canvPanel.alpha = 0;
		canvPanel.interactable = false;
		canvPanel.blocksRaycasts = false;

		gameObject.SetActive (false);
	}

	public void ShowDialog ()
	{
		canvPanel.alpha = 0.0f;
		canvPanel.interactable = true;
		canvPanel.blocksRaycasts = true;
		gameObject.SetActive (true);
		LeanTween.alphaCanvas (canvPanel, 1.0f, 0.1f);

		StartTextAlphaAnimation();
	}
	public void HideDialog ()
	{
		StopTextAlphaAnimation();
		canvPanel.interactable = false;
		canvPanel.blocksRaycasts = false;
		// Input is released at once, but the object is deactivated only when the 0.1 s fade ends.
		LeanTween.alphaCanvas(canvPanel,0.0f,0.1f).setOnComplete(delegate() {
			gameObject.SetActive (false);
		});

	}

	private void StartTextAlphaAnimation()
	{
		StopTextAlphaAnimation();
		canvText.alpha = 0.3f;
		// Pulses between 0.3 and 1.0 over one second each way. The tween ID is kept for
		// cancelling, and each restart cancels the previous tween first.
		idAnime = LeanTween.alphaCanvas (canvText, 1.0f, 1.0f).setLoopPingPong ().id;
	}
	private void StopTextAlphaAnimation()
	{
		if (0 < idAnime) {
			LeanTween.cancel (idAnime);
		}
	}

}
