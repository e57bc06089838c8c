using UnityEngine;
using UnityEngine.UI;

public class TimerController : MonoBehaviour {

	[SerializeField]Text textTimer;
	[SerializeField]GameController gameCtrl;

	private float remainingSec;

	public bool isOn { get; private set; }

	/// <summary>
	/// Extra time is half the time limit in whole seconds, as PauseOverClearDialog's caption says.
	/// </summary>
	public void ResetTimer(bool extra) {
		int limit = GameData.Instance.limitTimeSec;
		remainingSec = extra ? (int)(limit * 0.5f) : limit;
		DrawTime();
	}

	public void StartTimer() {
		isOn = true;
	}

	public void StopTimer() {
		isOn = false;
	}

	public void MinusSec(float seconds) {
		remainingSec = Mathf.Max(0f, remainingSec - seconds);
		DrawTime();
	}

	void Update () {
		if(!isOn) {
			return;
		}
		remainingSec = Mathf.Max(0f, remainingSec - Time.deltaTime);
		DrawTime();
		if(remainingSec <= 0f) {
			StopTimer();
			gameCtrl.ShowTimeIsUpPanel();
		}
	}

	void DrawTime() {
		int sec = Mathf.CeilToInt(remainingSec);
		textTimer.text = string.Format("{0}:{1:D2}", sec / 60, sec % 60);
	}
}
