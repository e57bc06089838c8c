/*
 * Runs one play session: selects the active search area, drives the timer and the pause, time-up
 * and clear dialogs, penalizes bursts of misclicks, and marks a random remaining target as a hint.
 * It also offers movie-ad rewards. A hint banner is re-checked on a repeating delayed timer while
 * hints are below a configured minimum, and an extra-time banner is checked once after time runs
 * out, with a chance that falls each time it appears. A reward is granted only if the finish
 * callback set isPlaySuccess before the close callback calls AddReward; in the editor two
 * coroutines play out that same order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameController : MonoBehaviour {

	[Header("GUI")]
	[SerializeField][Space(10)]PauseOverClearDialog dialogPpauseOverClear;
	[SerializeField]Image[] imgAreaButtonSelecting;
	[SerializeField]Color colorAreaButtonSelecting;
	[SerializeField]Color colorAreaButtonNormal;

	[SerializeField][Space(10)]SearchAreaSprite[] searchAreas;
	[SerializeField]UITouchController touchCtrl;

	[SerializeField][Space(10)]TimerController timerCtrl;

	[SerializeField][Space(10)]float penaltySeconds;
	[SerializeField]int penaltyClicks;
	[SerializeField]float penaltyResetTime;
	[SerializeField]GameObject prefabMinusTimeMark;
	[SerializeField]GameObject prefabHintAreaMark;

	[SerializeField]RectTransform rectHintReward;
	[SerializeField]RectTransform rectChronoReward;
	[SerializeField]HintButton hintButton;
	[SerializeField]Text textDifficulty;
	[SerializeField]ReadyDialog readyDialog;

	/// <summary>
	/// counterMisclick counts misclicks inside the current window; penaltyJudgeTime counts that
	/// window down, and the counter resets when it reaches zero.
	/// </summary>
	private int counterMisclick;
	private float penaltyJudgeTime;
	private bool isHintRewardShown;
	private float moveHintRewardToPosX;
	/// <summary>
	/// LeanTween ids of the running banner tween or pending delayed check, kept so the Hide methods
	/// can cancel them; 0 means nothing has been started yet.
	/// </summary>
	private int idHintRewardAnime;
	private bool isChronoRewardShown;
	private float moveChronoRewardToPosX;
	private int idChronoRewardAnime;

	private bool isPlaySuccess;
	private bool rewardTypeIsHint;
	/// <summary>
	/// Percent chance (0–100) that the extra-time banner appears; it drops by chronoRewardMinusRate
	/// each time the banner is shown and stays lowered for this controller's lifetime.
	/// </summary>
	private int rateChronoReward = 100;

	void Start () {

		AppManager.Instance.HideLoadingCanvas();

		// Area 0 is set before both refreshes so the highlighted thumb and the visible area agree.
		GameData.Instance.currentAreaNumber = 0;
		ChangeAreaThumbButtonState();
		ChangeArea();

		if(GameData.Instance.IsNormalCleared()){
			string[] diffs = { "Normal", "Hard", "Very Hard"};
			textDifficulty.gameObject.SetActive(true);
			// currentDifficulty is used as an index into diffs, so it is expected to be 0 to 2.
			textDifficulty.text = diffs[ (int)GameData.Instance.currentDifficulty];
		}else{
			textDifficulty.gameObject.SetActive(false);
		}
		AppManager.currentGamePhase = AppManager.GamePhase.Game;
		AppManager.Instance.ads.ShowAdsGame();
		HideHintReward();

		AppManager.Instance.ads.SetAdfuriCallbackObject(gameObject);
		AppManager.Instance.ads.LoadNendFullBoard();
	}

	/// <summary>
	/// When the window started by the last misclick runs out with no new misclick, the count starts
	/// over.
	/// </summary>
	void Update () {
		if(0f < penaltyJudgeTime) {
			penaltyJudgeTime -= Time.deltaTime;
			if(penaltyJudgeTime <= 0f) {
				penaltyJudgeTime = 0f;
				counterMisclick = 0;
			}		
		}
	}

	public void StartGame() {
		timerCtrl.ResetTimer(false);
		timerCtrl.StartTimer();
		CheckHintReward();
	}

	public void OnClickPause () {
		SoundManager.Instance.PlaySEButton1();
		ShowPausePanel();
	}

	public void ShowPausePanel() {
		dialogPpauseOverClear.ShowPauseDialog();
		timerCtrl.StopTimer();
	}

	public void OnClickResume () {
		SoundManager.Instance.PlaySEButton1();
		HidePausePanel();
	}

	void HidePausePanel() {
		dialogPpauseOverClear.HideDialog();
		timerCtrl.StartTimer();
		AppManager.currentGamePhase = AppManager.GamePhase.Game;
		AppManager.Instance.ads.ShowAdsGame();
	}

	public void OnClickExit () {
		SoundManager.Instance.PlaySEButton2();
		LeanTween.cancelAll();
		AppManager.Instance.MoveScene("Title");
	}

	public void OnClickRetry () {
		SoundManager.Instance.PlaySEButton1();
		LeanTween.cancelAll();
		AppManager.Instance.MoveScene(SceneManager.GetActiveScene().name);
	}

	/// <summary>
	/// Does nothing without at least one extra-time item; otherwise it resumes play and restarts
	/// the hint banner check.
	/// </summary>
	public void OnClickExtraTime () {
		if(GameData.Instance.NumOfChrono() < 1){
			return;
		}
		SoundManager.Instance.PlaySEButton1();
		dialogPpauseOverClear.HideDialog();
		timerCtrl.ResetTimer(true);
		timerCtrl.StartTimer();
		AppManager.currentGamePhase = AppManager.GamePhase.Game;
		CheckHintReward();
	}

	public void OnClickHelp() {
		SoundManager.Instance.PlaySEButton1();
		HidePausePanel();
		readyDialog.ShowHelpDialog();
	}

	public void OnClickShare() {
		SoundManager.Instance.PlaySEButton1();
		AppManager.Instance.ShareMessage();
	}

	/// <summary>
	/// Selecting the current area again is ignored, with no sound and no redraw.
	/// </summary>
	public void OnClickAreaThumbButton(int areaNumber){
		if(GameData.Instance.currentAreaNumber == areaNumber){
			return;
		}
		SoundManager.Instance.PlaySESelect();
		GameData.Instance.currentAreaNumber = areaNumber;
		ChangeAreaThumbButtonState();
		ChangeArea();
	}

	void ChangeAreaThumbButtonState() {
		for(int i = 0 ; i < imgAreaButtonSelecting.Length ; i++){
				if(GameData.Instance.currentAreaNumber == i){
					imgAreaButtonSelecting[i].color = colorAreaButtonSelecting;
				}else {
					imgAreaButtonSelecting[i].color = colorAreaButtonNormal;
				}
		}
	}

	void ChangeArea() {
		// Only the area whose index matches currentAreaNumber is shown and handed to the touch
		// controller.
		for(int i = 0 ; i < searchAreas.Length ; i++){
			if(GameData.Instance.currentAreaNumber == i){
				searchAreas[i].ShowOrHide(true);
				touchCtrl.ChangeSearchArea(searchAreas[i]);
			}else {
				searchAreas[i].ShowOrHide(false);
			}
		}
	}

	public void ShowTimeIsUpPanel() {
		SoundManager.Instance.PlaySETimeIsUp();
		dialogPpauseOverClear.ShowTimeIsUpDialog();
		HideChronoReward();
		// The extra-time banner check runs 2.5 seconds after the time-up dialog appears.
		LeanTween.delayedCall(2.5f, CheckChronoReward);
	}

	public void ShowClearPanel() {

		SoundManager.Instance.PlaySEGameClear();

		bool isNewLevelAdded = GameData.Instance.SaveGameClearDifficulty();
		dialogPpauseOverClear.SetOnOffNewLevelAdded(isNewLevelAdded);
		dialogPpauseOverClear.ShowClearDialog();
	}

	/// <summary>
	/// Each misclick restarts the penaltyResetTime window. Once penaltyClicks misclicks fall within
	/// a chain of such windows, this one and every further one in the chain subtract penaltySeconds
	/// while the timer runs. Example: with 3 clicks and 2 seconds, the third misclick, each within
	/// 2 seconds of the previous, costs time.
	/// </summary>
	public void Misclick(Vector3 position) {
		Debug.Log("Misclick:" + counterMisclick.ToString() + " penaltyJudgeTime:" + penaltyJudgeTime.ToString("F2"));

		counterMisclick ++;
		penaltyJudgeTime = penaltyResetTime;

		if(penaltyClicks <= counterMisclick){
			if(timerCtrl.isOn) {
				// The mark's z is flattened to 0.
				InstantiateMinusTimeMark(new Vector3(position.x, position.y, 0f));
				timerCtrl.MinusSec(penaltySeconds);
				SoundManager.Instance.PlaySEMis();
			}
		}
	}

	void InstantiateMinusTimeMark(Vector3 position) {
		GameObject aInst = Instantiate(prefabMinusTimeMark);
		aInst.transform.SetParent(transform, false);
		aInst.transform.position = position;
	}

	public void OnClickHint() {

		if(GameData.Instance.NumOfHints() < 1){
			return;
		}

		TargetObject target = null;
		GameObject areaInstance = searchAreas[GameData.Instance.currentAreaNumber].gameObject;
	 	TargetObject[] targets = areaInstance.transform.GetComponentsInChildren<TargetObject>();
		// Shuffling and then taking the first IsTarget match picks a random remaining target; if
		// none remains, no mark is shown.
		GameData.ShuffleArray( targets );
		for(int i = 0; i < targets.Length; i ++) {
			Debug.Log("Target:" + targets[i].name);
			if(targets[i].IsTarget()){
				target = targets[i];
				break;
			}
		}
		if(target == null){
			Debug.Log("No Target");
			return;
		}

		ShowHintAreaMark(target.transform.position, areaInstance.transform);
		SoundManager.Instance.PlaySEHint();
	}

	void ShowHintAreaMark(Vector3 position, Transform parent) {
		GameObject fadeObj = Instantiate(prefabHintAreaMark);
		fadeObj.transform.SetParent(parent, false);
		fadeObj.transform.position = position;
		fadeObj.SetActive(true);
	}

	void CheckHintReward() {
		Debug.Log("CheckHintReward()");

		// End x of the slow slide is the negative width of the banner's parent.
		moveHintRewardToPosX = -rectHintReward.parent.GetComponent<RectTransform>().rect.width;
		HideHintReward();

		if(AppManager.Instance.ads.isAdsFree){
			return;
		}

		// While hints are below hintRewardMin, this waits hintRewardInterval seconds and then,
		// during the Game phase, rolls hintRewardRate percent. It shows the banner only if none is
		// shown and a reward movie is ready; every other outcome calls this method again, so the
		// check repeats until hints reach the minimum.
		if(GameData.Instance.NumOfHints() < AppManager.Instance.webConfig.hintRewardMin){
			idHintRewardAnime = LeanTween.delayedCall(AppManager.Instance.webConfig.hintRewardInterval, () => {
				Debug.Log("Check hint reward rate");
				if(AppManager.currentGamePhase == AppManager.GamePhase.Game &&
					(UnityEngine.Random.Range(0, 100) < AppManager.Instance.webConfig.hintRewardRate)){
					if(!isHintRewardShown && AppManager.Instance.ads.IsAdfuriMovieRewardReady()) {
				 		ShowHintReward();
					 }else {
						 CheckHintReward();
					 }
				 }else{
					 CheckHintReward();
				 }
			} ).id;
		}
	}

	void ShowHintReward() {
		Debug.Log("ShowHintReward()");
		isHintRewardShown = true;

		// Slides in over 1 second, then drifts for 15 seconds to moveHintRewardToPosX, and when
		// that ends the check loop starts again.
		idHintRewardAnime = LeanTween.moveX(rectHintReward, 0f, 1f).setEaseOutBack().setOnComplete( ()=> {
			idHintRewardAnime = LeanTween.moveX(rectHintReward, moveHintRewardToPosX, 15f).setOnComplete( ()=> {
				CheckHintReward();
			}).id;
		}).id;
	}

	void HideHintReward() {
		Debug.Log("HideHintReward()");
		// Cancelling the stored id stops either a pending delayed check or a banner tween; the
		// banner is then parked at an x equal to its own width.
		if(0 < idHintRewardAnime){
			LeanTween.cancel(idHintRewardAnime);
		}
		isHintRewardShown = false;
		Vector2 pos = rectHintReward.anchoredPosition;
		pos.x = rectHintReward.rect.width;
		rectHintReward.anchoredPosition = pos;
	}

	/// <summary>
	/// Pausing stops the timer while the movie plays; rewardTypeIsHint tells AddReward which item
	/// to grant.
	/// </summary>
	public void OnClickHintReward () {
		Debug.Log("OnClickHintReward()");
		HideHintReward();
		ShowPausePanel();
		rewardTypeIsHint = true;
		PlayMovieReward();
	}

	void CheckChronoReward() {
		Debug.Log("CheckChronoReward()");

		moveChronoRewardToPosX = -rectChronoReward.parent.GetComponent<RectTransform>().rect.width;
		HideChronoReward();

		if(AppManager.Instance.ads.isAdsFree){
			return;
		}

		// A single roll with no retry. Range(0,100) returns 0–99, so with a step of 30 the chances
		// run 100%, 70%, 40%, 10%, and then never.
		if(GameData.Instance.NumOfChrono() < AppManager.Instance.webConfig.chronoRewardMin){
			Debug.Log("Check chrono reward rate:" + rateChronoReward.ToString());
			if(UnityEngine.Random.Range(0, 100) < rateChronoReward) {
				if(!isChronoRewardShown && AppManager.Instance.ads.IsAdfuriMovieRewardReady()) {
					ShowChronoReward();
					rateChronoReward -= AppManager.Instance.webConfig.chronoRewardMinusRate;
				}
			}
		}
	}

	void ShowChronoReward() {
		Debug.Log("ShowChronoReward()");
		isChronoRewardShown = true;

		idChronoRewardAnime =LeanTween.moveX(rectChronoReward, 0f, 1f).setEaseOutBack().setOnComplete( ()=> {
			idChronoRewardAnime = LeanTween.moveX(rectChronoReward, moveChronoRewardToPosX, 15f).setOnComplete( ()=> {
					// Unlike the hint banner, finishing the drift only hides it and schedules no
					// new check.
					HideChronoReward();
			}).id;
		}).id;
	}

	void HideChronoReward() {
		Debug.Log("HideChronoReward()");
		if(0 < idChronoRewardAnime){
			LeanTween.cancel(idChronoRewardAnime);
		}
		isChronoRewardShown = false;
		Vector2 pos = rectChronoReward.anchoredPosition;
		pos.x = rectChronoReward.rect.width;
		rectChronoReward.anchoredPosition = pos;
	}

	public void OnClickChronoReward () {
		Debug.Log("OnClickChronoReward()");
		HideChronoReward();
		rewardTypeIsHint = false;
		PlayMovieReward();
	}

	/// <summary>
	/// The flag is cleared first so only a finish callback for this play can enable the reward; on
	/// other non-editor platforms nothing plays.
	/// </summary>
	void PlayMovieReward() {

		Debug.Log("PlayMovieReward");
		isPlaySuccess = false;

		if(Application.isEditor){
			StartCoroutine(DebugRewardButton());
		}else{
			switch (Application.platform) {
				case RuntimePlatform.Android:
				case RuntimePlatform.IPhonePlayer:
					AppManager.Instance.ads.PlayAdfuriMovieReward();
					break;
			}
		}
	}

	/// <summary>
	/// In the editor, this reports a finish after 1 second and a close 0.5 seconds later.
	/// </summary>
	IEnumerator DebugRewardButton() {	//Editor
		yield return new WaitForSeconds(1f);
		CallbackPlaySuccess();
		StartCoroutine(DebugRewardEnd());
	}

	IEnumerator DebugRewardEnd() {
		yield return new WaitForSeconds(0.5f);
		AddReward();
	}

	void CallbackPlaySuccess() {
		Debug.Log ("CallbackPlaySuccess");
		isPlaySuccess = true;
	}

	/// <summary>
	/// Grants only when a finish came before this close, and clears the flag either way so a second
	/// close grants nothing; a granted hint also restarts the hint check loop.
	/// </summary>
	void AddReward() {
		Debug.Log ("AddReward");
		if(isPlaySuccess){
			SoundManager.Instance.PlaySEStar();
			if(rewardTypeIsHint) {
				GameData.Instance.AddHint(1);
				hintButton.DrawNumOfHints();
				CheckHintReward();
			}else{
				GameData.Instance.AddChrono(1);
				dialogPpauseOverClear.DrawExtraTimeText();
			}
		}
		isPlaySuccess = false;
	}

	/// <summary>
	/// Status code is read from index 0 and network key from index 2. PLAY_FINISH marks success and
	/// CLOSE grants, so closing before the finish grants nothing.
	/// </summary>
	void MovieRewardCallback(System.Collections.ArrayList vars) {
		int code = (int)vars[0];
		string adnetworkKey = (string)vars[2];
		AdfurikunMovieRewardUtility.ADF_MovieStatus movieStatus = (AdfurikunMovieRewardUtility.ADF_MovieStatus)code;
		
		switch (movieStatus) {
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.PREPARE_SUCCESS:
				Debug.Log("AdfurikunMovie:準備完了:" + adnetworkKey);
				break;
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.PLAY_START:
				Debug.Log("AdfurikunMovie:再生開始");
				break;
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.PLAY_FINISH:
					Debug.Log("AdfurikunMovie:再生完了");
					CallbackPlaySuccess();
				break;
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.PLAY_FAILED:
  		      	Debug.Log("AdfurikunMovie:再生失敗");
				break;
			case AdfurikunMovieRewardUtility.ADF_MovieStatus.CLOSE:
  		      	Debug.Log("AdfurikunMovie:動画を閉じた"); 
					AddReward();
          		break;
        	default:
          		break;
      }
    }
}
