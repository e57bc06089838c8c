/*
 * Sets up and runs one round of a find-the-items game. At start it splits the required answer
 * count randomly among the child TargetObjectRandomSelector components, which register
 * TargetObject instances back through AddListTargetObject. Correct clicks raise a hit counter,
 * show found/total after a delay and collect item names. Reaching the answer count fires the
 * cleared events and saves the names to GameData. Hints mark a random registered target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


public class TargetObjectsController : MonoBehaviour {

  [SerializeField] Camera cameraUI;

  [SerializeField] Text textFoundItems;

  [SerializeField] GameObject prefabHintAreaMark;

  [Space(10)]
  [SerializeField] UnityEvent OnGameClearedJust;
  [SerializeField] UnityEvent OnEndLastItemCorrectAnimation;

  [Space(20)]
  [SerializeField] RectTransform rectMoveTOnCoCorrect;
  Vector3 positionMoveToOnCorrect;

  GameData gd;
  int counterHits;

  List<TargetObject> listTargetObject = new List<TargetObject>();

  /// <summary>
  /// Repeated names are stored once, then merged into GameData when the round is cleared.
  /// </summary>
  HashSet<string> hashFoundItemNames = new HashSet<string>();

  public int answers {
    get;
    private set;
  }

  void Start () {
    gd = GameData.Instance;
    answers = gd.numberOfAnswers;

    // The text stays hidden until the coroutine below writes "0 / answers"; even a zero wait
    // defers that by a frame.
    textFoundItems.gameObject.SetActive(false);
    StartCoroutine(SetFoundItemsProgress(0, 0f));
    DecideTargetObjectButtons();
  }

  void DecideTargetObjectButtons() {
    var targetRandomSelectors = GetComponentsInChildren<TargetObjectRandomSelector>();
    var answersEach = new int[targetRandomSelectors.Length];
    GetRandomAnswersEach(GameData.Instance.numberOfAnswers, answersEach);
    // Shuffling moves the last slot, which absorbs the remainder, to a random selector.
    GameData.ShuffleArray(answersEach);
    var counter = 0;
    foreach (var each in targetRandomSelectors) {
      Debug.Log(counter + ": answers:" + answersEach[counter]);
      each.SelectAtRandom(this, answersEach[counter]);
      counter++;
    }
  }

  void GetRandomAnswersEach(int total, int[] ret) {
    // Splits total into parts near total / ret.Length. rand offsets one part and diff sums the
    // offsets so far, and each range is narrowed so diff stays within ±amplitude; with diff = -4
    // the call is Random.Range(-2, 7), so rand is -2 to 6. The last part takes what is left, so
    // the parts sum to total; for 100 over 4 parts the last is 25 - diff.
    var amplitude = 6;
    var baseAnswer = total / ret.Length;
    var diff = 0;
    var totalAnswer = 0;
    var rand = 0;
    for (var i = 0; i < ret.Length; i++) {
      if (i == ret.Length - 1) {
        ret[i] = total - totalAnswer;
      } else if (diff < 0) {
        rand = Random.Range(-amplitude - diff, amplitude + 1);
        ret[i] = baseAnswer + rand;
      } else if (0 < diff) {
        rand = Random.Range(-amplitude, amplitude + 1 - diff);
        ret[i] = baseAnswer + rand;
      } else {
        rand = Random.Range(-amplitude, amplitude + 1);
        ret[i] = baseAnswer + rand;
      }
      diff += rand;
      totalAnswer += ret[i];
    }
  }

  public void AddListTargetObject(TargetObject targetObj) {
    listTargetObject.Add(targetObj);
  }

  public void ClickedCorrectObject(string itemName) {
    SoundManager.Instance.PlaySECorrect();

    counterHits ++;
    SetFoundItemsProgressWithDelay(counterHits);    
    hashFoundItemNames.Add(itemName);

    // The check uses ==, so the clear events fire once, on the hit that reaches answers.
    if (counterHits == answers) {
      OnGameClearedJust.Invoke();
      SaveFoundItemName();

      // The 1.8s delay is longer than the 1.6s progress-text delay, so the final count is shown
      // before this event fires.
      LeanTween.delayedCall(1.8f, () => {
        OnEndLastItemCorrectAnimation.Invoke();
      });
    }
  }

  void SaveFoundItemName() {
    gd.UnionFoundItems(hashFoundItemNames);
    gd.SaveFoundItem();
  }

  void SetFoundItemsProgressWithDelay(int hits) {
    StartCoroutine(SetFoundItemsProgress(hits, 1.6f));
  }

  IEnumerator SetFoundItemsProgress(int hits, float waitTime) {
    yield return new WaitForSeconds(waitTime);
    textFoundItems.text = hits.ToString() + " / " + this.answers.ToString();
    this.textFoundItems.gameObject.SetActive(true);
  }

  public Vector3 GetPositionMoveToOnCorrect() {
    // The position is computed on the first call only; if the result is exactly zero, it is
    // recomputed on each call.
    if (positionMoveToOnCorrect == Vector3.zero) {
      var screenPos = RectTransformUtility.WorldToScreenPoint(cameraUI, rectMoveTOnCoCorrect.position);

      // screenPosのx, yをTextに正確に合わせられればいいので、z軸はScreenToWorldPointメソッドで渡すVector3のz成分はCanvasが置いてあるz軸0を指定。
      positionMoveToOnCorrect = cameraUI.ScreenToWorldPoint(screenPos);
      Debug.Log("positionMoveToOnCorrect:" + positionMoveToOnCorrect.ToString());
    }
    return positionMoveToOnCorrect;
  }

  public void OnClickHint() {
    if (GameData.Instance.NumOfHints() < 1) {
      return;
    }

    Debug.Log("listTargetObject:" + listTargetObject.Count.ToString());
    TargetObject targetObj = null;
    // Shuffles a copy so the hint picks a random target still reporting IsTarget, leaving the list
    // order unchanged.
    var array = listTargetObject.ToArray();
    GameData.ShuffleArray(array);
    for (var i = 0; i < array.Length; i ++) {
      Debug.Log("Target:" + array[i].name);
      if (array[i].IsTarget()) {
        targetObj = array[i];
        break;
      }
    }

    if (targetObj == null) {
      Debug.Log("No Target");
      return;
    }
    ShowHintAreaMark(targetObj.transform.position);
    SoundManager.Instance.PlaySEHint();
  }

  void ShowHintAreaMark(Vector3 position) {
    var hintMarkObj = Instantiate(prefabHintAreaMark);
    hintMarkObj.transform.SetParent(transform, false);
    hintMarkObj.transform.position = position;
    hintMarkObj.SetActive(true);
  }

}
