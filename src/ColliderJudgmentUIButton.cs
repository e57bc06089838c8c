/*
 * Limits UI raycast hits to points inside the Collider2D components on the same object, letting
 * every point through when there are none.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColliderJudgmentUIButton : MonoBehaviour, ICanvasRaycastFilter {

	private Collider2D[] colliders;

	void Start() {
		colliders = GetComponents<Collider2D>();
	}

	public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
		if(colliders == null || colliders.Length == 0){
			return true;
		}

		// With no event camera the screen point is tested as is; otherwise it is converted to
		// world space before the overlap test.
		if(eventCamera == null){
			foreach(var col in colliders) {
				if(col.OverlapPoint(sp)){
					return true;
				}
			}	
		}else {
			Vector3 wp = eventCamera.ScreenToWorldPoint(sp);
			foreach(var col in colliders) {
				if(col.OverlapPoint(wp)){
					return true;
				}
			}
		}
			return false;
	}
}
