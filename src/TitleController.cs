/*
 * Drives the title screen. On start it sets the title phase, shows the collection rate and, once
 * normal difficulty is cleared, the difficulty selector, then triggers purchase verification and
 * title ads through AppManager. Button handlers change and save the difficulty, set round
 * parameters and load the scene for the chosen difficulty, open the shop, or reset progress after
 * confirmation.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleController : MonoBehaviour {

  [SerializeField] Transform tfDifficulty;
  [SerializeField] GameObject[] objDifficulties;

  [SerializeField] Text textCollectionRate;

  [SerializeField] CollectionDialog collectionDialog;

  void Start () {
    AppManager.currentGamePhase = AppManager.GamePhase.Title;
    AppManager.Instance.HideLoadingCanvas();
    AppManager.Instance.LoadWebConfig();
    DrawCollectionRate();
    DisplayDifficulty();

    Debug.Log("----before VerifyAppPurchaseOneEach");
    AppManager.Instance.VerifyAppPurchaseOneEach();
    Debug.Log("----after VerifyAppPurchaseOneEach");


    AppManager.Instance.ads.ShowAdsTitle();
  }

  void DrawCollectionRate() {
    var count = GameData.Instance.hashFoundItems.Count;
    // Float division; for example 37 of 200 found gives 0.185, shown as "18.5%".
    var rate = (float)count / GameData.Instance.MaxTargets;
    textCollectionRate.text = (rate * 100).ToString("F1") + "%";
  }

  void DisplayDifficulty() {
    if (GameData.Instance.IsNormalCleared()) {
      tfDifficulty.gameObject.SetActive(true);
      ChangeDifficultyButtonState();
    } else {
      tfDifficulty.gameObject.SetActive(false);
    }
  }

  void ChangeDifficultyButtonState() {
    for (var n = 0; n < this.objDifficulties.Length; n ++) {
      // Only the object whose index equals the difficulty enum's integer value stays active.
      if ((int)(GameData.Instance.currentDifficulty) == n) {
        this.objDifficulties[n].SetActive(true);
      } else {
        this.objDifficulties[n].SetActive(false);
      }
    }
  }

  public void OnClickEachDifficulty(int difficulty) {
    SoundManager.Instance.PlaySESelect();
    GameData.Instance.SetAndSaveSelectingDifficulty(difficulty);
    // Runs after saving, since it reads currentDifficulty to pick the active object.
    ChangeDifficultyButtonState();
  }

  public void OnClickStart () {
    SoundManager.Instance.PlaySEButton1();
    // Round settings read by the game scene: area 0, a 180 second limit and 100 answers, which
    // TargetObjectsController splits among its selectors.
    GameData.Instance.currentAreaNumber = 0;
    GameData.Instance.limitTimeSec = 180;
    GameData.Instance.numberOfAnswers = 100;
    AppManager.Instance.HideWebView();
    // A difficulty other than these three loads no scene.
    if (GameData.Instance.currentDifficulty == GameData.Difficulty.Normal) {
      AppManager.Instance.MoveScene("GameNormal");
    } else if (GameData.Instance.currentDifficulty == GameData.Difficulty.Hard) {
      AppManager.Instance.MoveScene("GameHard");
    } else if (GameData.Instance.currentDifficulty == GameData.Difficulty.VeryHard) {
      AppManager.Instance.MoveScene("GameVeryHard");
    }    
  }

  public void OnClickShop() {
    AppManager.Instance.ShowShopDialogNoCloseAfterPurchase();
    SoundManager.Instance.PlaySEButton1();
    AppManager.Instance.HideWebView();
  }

  public void OnClickResetProgress() {
    if (AppManager.IsJP) {
      AppManager.Instance.ShowCommonActionDialog("ゲームの進行状況をリセットしますか？", DoResetProgress);
    } else {
      AppManager.Instance.ShowCommonActionDialog("Are you sure you want to reset the progress?", DoResetProgress);
    }
  }

  // just after pressing OK button
  void DoResetProgress() {
    // Clears found items, difficulty and clear records before redrawing, so the rate and selector
    // reflect the reset data.
    Debug.Log("DoResetProgress");
    GameData.Instance.ResetFoundItem();
    GameData.Instance.SetAndSaveSelectingDifficulty(0);
    GameData.Instance.ResetClearDifficulty();
    DrawCollectionRate();
    DisplayDifficulty();
    // reset collection items
    collectionDialog.ResetProgress();
  }

  public void TestCommonMessage() {
    AppManager.Instance.ShowCommonMessageDialog("これはテストです！", false);
  }
}
