/*
 * Shows a popup message with a sound chosen by isErrorSound. The panel fades in, then the dialog
 * scales from zero to full size. HideDialog shrinks it back to zero, fades the panel out, and
 * deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class CommonMessagePanelController : MonoBehaviour
{
    [SerializeField] CanvasGroup canvPanel;
    [SerializeField] RectTransform rectDialog;
    [SerializeField] Text textMessage;

    void Start ()
    {
        // 初期状態で非表示にしておく
        canvPanel.alpha = 0f;
        canvPanel.interactable = false;
        canvPanel.blocksRaycasts = false;
        // Starting at zero scale lets the first ShowDialog grow the dialog from nothing.
        // HideDialog restores zero, which the next show relies on.
        rectDialog.localScale = Vector3.zero;
        gameObject.SetActive(false);
    }

    public void ShowDialog(string sMsg, bool isErrorSound = false)
    {
        if (isErrorSound)
        {
            SoundManager.Instance.PlaySEMis();
        }
        else
        {
            SoundManager.Instance.PlaySEStar();
        }

        // メッセージの設定
        textMessage.text = sMsg;

        // ダイアログを開く前の準備
        canvPanel.alpha = 0f;
        // The panel captures input while the message is visible.
        canvPanel.interactable = true;
        canvPanel.blocksRaycasts = true;

        gameObject.SetActive(true);

        LeanTween.alphaCanvas(canvPanel, 1f, 0.1f)
            .setOnComplete(() =>
            {
                LeanTween.scale(rectDialog, Vector3.one, 0.3f);
            });
    }

    public void HideDialog()
    {
        SoundManager.Instance.PlaySEButton2();
        canvPanel.interactable = false;
        canvPanel.blocksRaycasts = false;

        // Shrinking first and fading second mirrors the show order.
        LeanTween.scale(rectDialog, Vector3.zero, 0.3f)
            .setOnComplete(() =>
            {
                LeanTween.alphaCanvas(canvPanel, 0f, 0.1f)
                    .setOnComplete(() =>
                    {
                        gameObject.SetActive(false);
                    });
            });
    }
}
