/*
 * Shows the GameData hint count on a button and spends one hint per click, locking the button for
 * five seconds. With no hints left, a click pauses the game, opens the shop and registers
 * DrawNumOfHints so the count redraws after a purchase.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintButton : MonoBehaviour {

	[SerializeField]
	Text textNumOfHints;

	Button btn;
	int numOfHints;
	bool isCharging;

	void Start() {
		btn = GetComponent<Button>();
		DrawNumOfHints();
	}

	public void DrawNumOfHints() {
		numOfHints = GameData.Instance.NumOfHints();
		textNumOfHints.text = numOfHints.ToString();
	}
	void SetActiveSelf() {
		btn.interactable = !isCharging;
	}

	void DoCharge() {
		isCharging = true;
		SetActiveSelf();
		LeanTween.delayedCall(5f, () => {
			isCharging = false;
			SetActiveSelf();
		});
	}

	public void OnClickHintButton() {

		// numOfHints is the value cached by the last DrawNumOfHints, not a fresh read from
		// GameData.
		if(numOfHints < 1) {
			GetComponentInParent<GameController>().ShowPausePanel();

			AppManager.Instance.callbackHintPurchaseCompleted = DrawNumOfHints;

			AppManager.Instance.ShowShopDialog(AppManager.GamePhase.Pause);
			SoundManager.Instance.PlaySEButton1();
			return;
		}

		DoCharge();
		LeanTween.delayedCall(0.01f, () => {
			
			GameData.Instance.UseHint();
			DrawNumOfHints();
		});
	}
}
