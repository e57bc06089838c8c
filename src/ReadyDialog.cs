/*
 * Shows the ready dialog on Start. It hides on its own after 3 s or when HideDialog is called, and
 * then starts the game. withHelp works as a state: 0 means no help, 1 means the help panel still
 * has to be shown once, 2 means that help is showing, and 3 means help was opened through
 * ShowHelpDialog. HideDialog chooses its hide animation and whether to call StartGame from that
 * state.
 */
using UnityEngine;

public class ReadyDialog : MonoBehaviour
{
	[SerializeField]
	private GameController gameCtrl;

	[SerializeField]
	private CanvasGroup canvGp;

	[SerializeField]
	private RectTransform rectDialogBase;

	[SerializeField]
	private CanvasGroup canvHelp;

	/// <summary>
	/// The pending auto-hide is cancelled on every hide, so the timer can't run HideDialog a second
	/// time.
	/// </summary>
	private int idAutoHide;

	private bool isShown;

	private int withHelp;

	private void Start()
	{
		// The help is queued only while helpShown is 0, that is, before it has ever been marked
		// shown.
		withHelp = GameData.Instance.helpShown == 0 ? 1 : 0;
		ShowDialog();
	}

	private void ShowDialog()
	{
		canvGp.alpha = 0f;
		canvHelp.gameObject.SetActive(false);
		gameObject.SetActive(true);
		rectDialogBase.localScale = Vector3.zero;
		LeanTween.alphaCanvas(canvGp, 1f, 0.3f);
		LeanTween.scale(rectDialogBase, Vector3.one, 0.7f).setDelay(0.1f).setEaseOutBack().setOnComplete(() =>
		{
			isShown = true;
			idAutoHide = LeanTween.delayedCall(3f, () =>
			{
				HideDialog();
			}).id;
		});
		LeanTween.delayedCall(0.3f, () =>
		{
			SoundManager.Instance.PlaySEStart();
		});
	}

	public void HideDialog()
	{
		if (isShown)
		{
			LeanTween.cancel(idAutoHide);
			isShown = false;
			// The first hide swaps the dialog for the help panel and records it as shown. It then
			// moves to state 2 and rearms a 10 s auto-hide, so the next hide starts the game.
			if (withHelp == 1)
			{
				LeanTween.scale(rectDialogBase, Vector3.zero, 0.5f).setEaseInBack().setOnComplete(() =>
				{
					canvHelp.alpha = 0f;
					canvHelp.gameObject.SetActive(true);
					LeanTween.alphaCanvas(canvHelp, 1f, 0.2f).setOnComplete(() =>
					{
						isShown = true;
						withHelp = 2;
						GameData.Instance.SetHelpShown();
						idAutoHide = LeanTween.delayedCall(10f, () =>
						{
							HideDialog();
						}).id;
					});
				});
			}
			else if (withHelp == 2)
			{
				LeanTween.alphaCanvas(canvGp, 0f, 0.4f).setOnComplete(() =>
				{
					gameObject.SetActive(false);
					gameCtrl.StartGame();
				});
			}
			else if (withHelp == 3)
			{
				// Help opened through ShowHelpDialog just fades out, without calling StartGame.
				LeanTween.alphaCanvas(canvGp, 0f, 0.4f).setOnComplete(() =>
				{
					gameObject.SetActive(false);
				});
			}
			else
			{
				LeanTween.scale(rectDialogBase, Vector3.zero, 0.5f).setEaseInBack();
				LeanTween.alphaCanvas(canvGp, 0f, 0.3f).setDelay(0.4f).setOnComplete(() =>
				{
					gameObject.SetActive(false);
					gameCtrl.StartGame();
				});
			}
		}
	}

	/// <summary>
	/// The dialog base is left at zero scale, so only the help panel is visible.
	/// </summary>
	public void ShowHelpDialog()
	{
		canvGp.alpha = 0f;
		gameObject.SetActive(true);
		rectDialogBase.localScale = Vector3.zero;
		canvHelp.alpha = 1f;
		canvHelp.gameObject.SetActive(true);
		LeanTween.alphaCanvas(canvGp, 1f, 0.3f).setOnComplete(() =>
		{
			isShown = true;
			withHelp = 3;
		});
	}
}
