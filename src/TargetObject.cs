/*
 * A clickable target that registers itself with a TargetObjectsController. The first click after
 * registration reports its name to the controller, brings the sprite to the front, turns off its
 * mask and grade object, pulses, moves to a position the controller supplies, then destroys
 * itself.
 */
using UnityEngine;
using ToJ;

[SelectionBase]
public class TargetObject : MonoBehaviour {

	[SerializeField]
	SpriteRenderer spriteRenderer;
	[SerializeField]
	GameObject objGrade;
	
	TargetObjectsController tgtObjCtrl;
	/// <summary>
	/// Is false until SetTargetController is called, and is cleared on the first click so clicks
	/// during the animation are ignored.
	/// </summary>
	bool isTarget = false;

	/// <summary>
	/// Draws the sprite above the others while it animates.
	/// </summary>
	readonly int sortingOrderFront = 9000;
	
	void Start () {
	}

	public int GetSortingOrderInLayer() {
		return spriteRenderer.sortingOrder;
	}

	public void SetTargetController(TargetObjectsController tgtObjCtrl) {
		this.tgtObjCtrl = tgtObjCtrl;
		isTarget = true;
		tgtObjCtrl.AddListTargetObject(this);
		
	}

	public bool IsTarget() {
		return isTarget;
	}
	
	public void OnClick() {
		if(tgtObjCtrl == null) {
			return;
		}
		
		if(!isTarget) {
			return;
		}
		
		tgtObjCtrl.ClickedCorrectObject(gameObject.name);
		
		isTarget = false;
		
		StartCorrectAnimation();
	}
	
	void StartCorrectAnimation() {
		
		// The destination is read once, before the pulse starts.
		Vector3 positionMoveTo = tgtObjCtrl.GetPositionMoveToOnCorrect();
		spriteRenderer.sortingOrder = sortingOrderFront;


		var objMask = GetComponentInChildren<ToJ.Mask>();
		if(objMask != null) objMask.isMaskingEnabled = false;

		if(objGrade != null)
			objGrade.SetActive(false);

		// Pulses up to 1.2 times the current scale and back, then starts the 0.7-second move,
		// whose completion destroys the object.
		LeanTween.scale(gameObject, 1.2f * transform.localScale, 0.2f)
			.setLoopPingPong(2)
			.setOnComplete(() => {
				LeanTween.move(gameObject, positionMoveTo, 0.7f).setEaseInCubic().setOnComplete(EndCorrectAnimation);
			});
	}
	
	public void EndCorrectAnimation() {
		Destroy(gameObject);	
	}
}
