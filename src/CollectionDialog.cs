/*
 * Shows an animated collection dialog with two views. One is a numbered grid with one cell per
 * target, and the other is a letter grid with one cell per letter a–z, and each fills in icons for
 * what GameData records as found. ShowDialog fades and scales the dialog in, and when the scale
 * tween completes it marks the dialog shown and builds whichever view isType selects. The two
 * buttons switch views and swap which toggle button is visible. Both grids are built lazily and
 * kept until ResetProgress destroys their cells, so the next opening rebuilds them from saved
 * data.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CollectionDialog : MonoBehaviour {

	[SerializeField]CanvasGroup canvGp;
	[SerializeField]RectTransform rectDialogBase;
	[SerializeField]GameObject objNumberContents;
	[SerializeField]GameObject objTypeContents;
	[SerializeField]GameObject objButtonType;
	[SerializeField]GameObject objButtonNumber;
	[SerializeField]GameObject prefabItem;
	[SerializeField]GameObject objGridContentNumber;
	[SerializeField]GameObject objGridContentType;
	[SerializeField]Text textFoundRate;
	[SerializeField]Text textFoundItems;

	private bool isShown;
	private bool isType;
	/// <summary>
	/// True once the type grid exists; foundItemTypes is only counted during that build, so
	/// ResetProgress clears both together.
	/// </summary>
	private bool isTypeGridSet;
	private int foundItemTypes;
	/// <summary>
	/// Maps a four-digit cell name ("0001" up to MaxTargets) to its item component; an empty
	/// dictionary means the number grid has not been built yet.
	/// </summary>
	private Dictionary<string, CollectionNumberItem>dicItems = new Dictionary<string, CollectionNumberItem>();
	/// <summary>
	/// Fixed set of 26 type keys; each becomes a type-grid cell name and the count is the
	/// denominator of the type found rate.
	/// </summary>
	private readonly string[] letters = {
		"a","b","c","d","e","f","g","h","i","j","k","l","m",
		"n","o","p","q","r","s","t","u","v","w","x","y","z" };

	/// <summary>
	/// Everything starts hidden and blank until ShowDialog picks a view.
	/// </summary>
	void Start () {
		gameObject.SetActive(false);
		objGridContentNumber.SetActive(false);
		objGridContentType.SetActive(false);
		objButtonNumber.SetActive(false);
		objButtonType.SetActive(false);
		textFoundRate.text = string.Empty;
		textFoundItems.text = string.Empty;
	}

	/// <summary>
	/// Clearing the dictionary and the built flag alongside destroying the cells forces both grids
	/// to be rebuilt on next display; the type count is zeroed because the rebuild adds to it.
	/// </summary>
	public void ResetProgress() {
		textFoundRate.text = string.Empty;
		textFoundItems.text = string.Empty;

		dicItems.Clear();
		foreach(Transform child in objGridContentNumber.transform){
			Destroy(child.gameObject);
		}

		isTypeGridSet = false;
		foreach(Transform child in objGridContentType.transform){
			Destroy(child.gameObject);
		}
		foundItemTypes = 0;
	}

	void SetCollectionNumber() {
		if(dicItems.Count == 0 ) {
			// Cells are named with ToString("D4"), e.g. 7 becomes "0007", which must match the
			// number part of the found keys.
			for(int i = 1 ; i <= GameData.Instance.MaxTargets; i++){
				GameObject item = Instantiate(prefabItem);
				item.name = i.ToString("D4");
				item.transform.SetParent(objGridContentNumber.transform, false);
				CollectionNumberItem comp = item.GetComponent<CollectionNumberItem>();
				dicItems.Add(item.name, comp);
			}
		}

		int foundItems = 0;
		// Found keys are read as "number-type", e.g. "0007-c": the number picks the cell and the
		// type picks the sprite. Keys without exactly one dash are skipped and not counted. Only
		// cells with no icon yet get one, so repeated openings don't reload sprites.
		foreach(string key in GameData.Instance.hashFoundItems){
			string[] str = key.Split('-');
			if(str.Length == 2){
				if(dicItems[ str[0] ].spriteIcon == null){
					Sprite sp = GameData.GetTargetObjectSprite( str[1] );
					dicItems[ str[0] ].SetItemInfo( sp );
				}
				foundItems++;
			}
		}

		// Example: 12 found out of 40 targets gives 0.3, shown as "30.0%" and "12/40".
		float rate = (float)foundItems / GameData.Instance.MaxTargets;
		textFoundRate.text = (rate * 100f).ToString("F1") + "%";
		textFoundItems.text = string.Format("{0}/{1}", foundItems, GameData.Instance.MaxTargets);
	}

	void SetCollectionType() {
		// Found state is read only during this one-time build; later calls reuse the existing
		// cells and the stored count.
		if(!isTypeGridSet) {
			foreach(string key in letters){
				GameObject item = Instantiate(prefabItem);
				item.name = key;
				item.transform.SetParent(objGridContentType.transform, false);
				CollectionNumberItem comp = item.GetComponent<CollectionNumberItem>();
					 
				if(GameData.Instance.IsItemTypeFound(key)){
					Sprite sp = GameData.GetTargetObjectSprite( key );
					comp.SetItemInfo( sp );
					foundItemTypes++;
				}
			}
			isTypeGridSet = true;
		}

		// Example: 13 of 26 letters gives 0.5, shown as "50.0%" and "13/26".
		float rate = (float)foundItemTypes / letters.Length;
		textFoundRate.text = (rate * 100f).ToString("F1") + "%";
		textFoundItems.text = string.Format("{0}/{1}", foundItemTypes, letters.Length);
	}

	/// <summary>
	/// Each view hides the other view's contents and shows only the button that switches to the
	/// other view.
	/// </summary>
	void ShowContentsNumber() {
		SetCollectionNumber();
		objGridContentNumber.SetActive(true);
		objNumberContents.SetActive(true);
		objTypeContents.SetActive(false);
		objButtonNumber.SetActive(false);
		objButtonType.SetActive(true);
	}

	void ShowContentsType() {
		SetCollectionType();
		objGridContentType.SetActive(true);
		objNumberContents.SetActive(false);
		objTypeContents.SetActive(true);
		objButtonNumber.SetActive(true);
		objButtonType.SetActive(false);
	}

	/// <summary>
	/// Alpha and scale are zeroed before activation so the dialog does not appear at full size;
	/// contents are filled and isShown set only in the scale tween's completion callback.
	/// </summary>
	public void ShowDialog() {
		canvGp.alpha = 0f;
		gameObject.SetActive(true);
		rectDialogBase.localScale = Vector3.zero;
		LeanTween.alphaCanvas(canvGp, 1f, 0.3f);
		LeanTween.scale(rectDialogBase, Vector3.one, 0.7f).setDelay(0.1f).setEaseOutBack()
			.setOnComplete( ()=> {
			isShown = true;
				if(isType){
					ShowContentsType();
				}else{
					ShowContentsNumber();
				}
			});
		SoundManager.Instance.PlaySEButton1();
		AppManager.currentGamePhase = AppManager.GamePhase.Collection;
		AppManager.Instance.HideWebView();
	}

	public void HideDialog() {
		// Requests arriving before the show tween completes are ignored.
		if(!isShown){
			return;
		}
		isShown = false;
		LeanTween.scale(rectDialogBase, Vector3.zero, 0.5f).setEaseInBack();
		// The 0.4s delay lets most of the 0.5s scale-down play before the fade completes and
		// deactivates the object.
		LeanTween.alphaCanvas(canvGp, 0f, 0.3f)
			.setDelay(0.4f)
			.setOnComplete( ()=> {
				gameObject.SetActive(false);
			});
		SoundManager.Instance.PlaySEButton2();
		 AppManager.currentGamePhase = AppManager.GamePhase.Title;
		 AppManager.Instance.ShowWebView();
	}

	/// <summary>
	/// isType is kept, so the next ShowDialog reopens on the last chosen view.
	/// </summary>
	public void OnClickType() {
		isType = true;
		ShowContentsType();
	}

	public void OnClickNumber() {
		isType = false;
		ShowContentsNumber();
	}

}
