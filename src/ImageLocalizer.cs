/*
 * Once at start, the sibling Image shows imageJP on a Japanese system and imageEn otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageLocalizer : MonoBehaviour
{
    [SerializeField] Sprite imageEn;
    [SerializeField] Sprite imageJP;

    void Start ()
    {
        GetComponent<Image>().sprite = (Application.systemLanguage == SystemLanguage.Japanese) ? imageJP : imageEn;
    }
}
