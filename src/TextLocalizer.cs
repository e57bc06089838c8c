/*
 * Sets a sibling Text component's string, size and font once at startup. Japanese values are used
 * when the system language is Japanese, and English values for every other language. Each "◆" in
 * the chosen string becomes a line break.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalizer : MonoBehaviour
{
    [SerializeField] Font fontEnglish;
    [SerializeField] Font fontJapanese;
    [SerializeField] int fontSizeEn;
    [SerializeField] int fontSizeJp;
    [SerializeField] string sEnglish = string.Empty;
    [SerializeField] string sJapanese = string.Empty;

    void Start()
    {
        var text = GetComponent<Text>();
        // A size below 1 counts as unset and takes the Text's current size, so 0 on a Text sized
        // 14 becomes 14.
        if (text != null && fontSizeJp < 1)
        {
            fontSizeJp = text.fontSize;
        }
        if (text != null && fontSizeEn < 1)
        {
            fontSizeEn = text.fontSize;
        }

        if (text != null)
        {
            if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                // An empty Japanese string leaves the existing text and size as they are. The
                // English branch below overwrites them even when its string is empty.
                if (sJapanese != string.Empty)
                {
                    string replaceText = sJapanese.Replace("◆", "\n");
                    text.text = replaceText;
                    text.fontSize = fontSizeJp;
                }
            }
            else
            {
                string replaceText = sEnglish.Replace("◆", "\n");
                text.text = replaceText;
                text.fontSize = fontSizeEn;
            }

            if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                // An unassigned font keeps the Text's current font.
                if (fontJapanese != null)
                {
                    text.font = fontJapanese;
                }
            }
            else
            {
                if (fontEnglish != null)
                {
                    text.font = fontEnglish;
                }
            }
        }
    }
}
