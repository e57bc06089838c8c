using UnityEngine;

public class SearchAreaSprite : MonoBehaviour {

	/// <summary>
	/// Shows or hides the photo and its objects by their renderers; the area stays active, so its
	/// targets keep their state while another area is shown.
	/// </summary>
	public void ShowOrHide(bool isShow) {
		foreach(SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>(true)) {
			sr.enabled = isShow;
		}
	}
}
