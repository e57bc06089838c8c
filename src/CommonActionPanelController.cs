/*
 * Shows a confirmation dialog: the panel fades in, then the dialog springs up from one
 * dialog-height below its anchor. Hiding reverses this by sliding down and then fading out. OK
 * hides the dialog and then calls the stored callback; Cancel only hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[DisallowMultipleComponent]
public class CommonActionPanelController : MonoBehaviour
{
    [SerializeField] CanvasGroup canvPanel;
    [SerializeField] RectTransform rectDialog;
    [SerializeField] Text textMessage;

    float anchoredPosY;

    Action callbackOK;

    void Start ()
    {
        // The position set in the editor is captured as the resting spot that ShowDialog slides
        // back to.
        anchoredPosY = rectDialog.anchoredPosition.y;

        // 初期状態で非表示にしておく
        canvPanel.alpha = 0f;
        canvPanel.interactable = false;
        canvPanel.blocksRaycasts = false;
        gameObject.SetActive(false);
    }

    public void ShowDialog(string sMsg, Action callbackOK)
    {
        // Each call replaces the previous callback.
        this.callbackOK = callbackOK;

        // メッセージの設定
        textMessage.text = sMsg;

        // ダイアログを開く前の準備
        canvPanel.alpha = 0f;
        canvPanel.interactable = true;
        canvPanel.blocksRaycasts = true;

        Vector2 posAnc = rectDialog.anchoredPosition;
        // The dialog starts one dialog-height below the anchor, the same place HideDialog moves it
        // to.
        posAnc.y = -rectDialog.rect.height;
        rectDialog.anchoredPosition = posAnc;

        gameObject.SetActive(true);

        LeanTween.alphaCanvas(canvPanel, 1f, 0.1f)
            .setOnComplete(() =>
            {
                LeanTween.moveY(rectDialog, anchoredPosY, 0.4f).setEaseOutBack();
            });
    }

    void HideDialog()
    {
        // Input is blocked immediately, before the closing tweens finish.
        canvPanel.interactable = false;
        canvPanel.blocksRaycasts = false;

        LeanTween.moveY(rectDialog, -rectDialog.rect.height, 0.3f).setEaseInBack()
            .setOnComplete(() =>
            {
                LeanTween.alphaCanvas(canvPanel, 0f, 0.1f)
                    .setOnComplete(() =>
                    {
                        gameObject.SetActive(false);
                    });
            });
    }

    /// <summary>
    /// キャンセルボタン
    /// </summary>
    public void OnClickCancel()
    {
        SoundManager.Instance.PlaySEButton2();
        HideDialog();
    }
    /// <summary>
    /// OKボタン
    /// </summary>
    public void OnClickOK()
    {
        SoundManager.Instance.PlaySEButton1();
        HideDialog();

        // Runs after the hide animation has started; a Cancel press never reaches the callback.
        if (callbackOK != null)
        {
            callbackOK();
        }
    }
}
