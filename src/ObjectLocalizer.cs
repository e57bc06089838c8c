/*
 * Shows objJp and hides objEn under a Japanese system language, and does the reverse otherwise.
 */
using UnityEngine;

public class ObjectLocalizer : MonoBehaviour {
	[SerializeField] private GameObject objEn;
	[SerializeField] private GameObject objJp;

	// Use this for initialization
	void Start () {
		objEn.SetActive(Application.systemLanguage != SystemLanguage.Japanese);
		objJp.SetActive(Application.systemLanguage == SystemLanguage.Japanese);
	}
}
