/*
 * Grid cell that displays an icon sprite once one is set and hides the icon image otherwise;
 * SetItemInfo may run before Start, so the stored sprite is drawn when Start runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectionNumberItem : MonoBehaviour {

	[SerializeField]Image imageIcon;

	private bool isStarted;

	public Sprite spriteIcon{ get; private set; }

	void Start () {
		isStarted = true;
		DrawIcon();
	}

	public void SetItemInfo( Sprite sp) {
		spriteIcon = sp;
		DrawIcon();
	}

	/// <summary>
	/// Before Start, the sprite is only stored; Start draws it afterwards.
	/// </summary>
	void DrawIcon() {
		if(!isStarted){
			return;
		}
		if(spriteIcon != null){
			imageIcon.sprite = spriteIcon;
			imageIcon.gameObject.SetActive(true);
		}else{
			imageIcon.gameObject.SetActive(false);
		}
	}
}
