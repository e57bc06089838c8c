using UnityEngine;

public class UITouchController : MonoBehaviour {

	[SerializeField]Camera cameraMain;
	[SerializeField]GameController gameCtrl;
	[SerializeField]TimerController timerCtrl;

	private SearchAreaSprite searchArea;

	public void ChangeSearchArea(SearchAreaSprite area) {
		searchArea = area;
	}

	/// <summary>
	/// While the timer runs, a touch goes to the front-most object under it in the shown area, or
	/// counts as a misclick when it hits none.
	/// </summary>
	void Update () {
		if(!Input.GetMouseButtonDown(0) || !timerCtrl.isOn) {
			return;
		}
		Vector3 position = cameraMain.ScreenToWorldPoint(Input.mousePosition);
		TargetObject front = null;
		foreach(TargetObject target in searchArea.GetComponentsInChildren<TargetObject>()) {
			Collider2D col = target.GetComponent<Collider2D>();
			if(col != null && col.OverlapPoint(position) && (front == null || front.GetSortingOrderInLayer() < target.GetSortingOrderInLayer())) {
				front = target;
			}
		}
		if(front != null) {
			front.OnClick();
		}else {
			gameCtrl.Misclick(position);
		}
	}
}
