/*
 * Keeps one persistent coordinator alive across scenes, so Awake only wires components and Start
 * runs only on the first launch. Start counts the launch, then either requests a new user ID or
 * sends a login log. LoadWebConfig leads to ad setup and a hidden web-view banner, and both are
 * shown only while the static currentGamePhase is Title. MoveScene fades in the loading canvas
 * before loading the next scene, and each new scene must call HideLoadingCanvas. Purchase
 * verification sends one stored receipt; the response handler grants the item, deletes the
 * receipt, fires the matching callback and shows a message.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Boomlagoon.JSON;

[DisallowMultipleComponent]
public class AppManager : MonoBehaviour
{
    /// <summary>
    /// Fired after a verified ads-free grant. MoveScene clears all three callbacks, so a scene must
    /// register again after it loads.
    /// </summary>
    public Action callbackAdsFreePurchaseCompleted;
    public Action callbackHintPurchaseCompleted;
    public Action callbackChronoPurchaseCompleted;

    public enum GamePhase { Title, Collection, Shop, Game, Pause, Clear, GameOver, Settings, Action }
    /// <summary>
    /// Shared by every scene. CallbackWebConfigLoaded and ShowWebView show the banner only in
    /// Title, and ShowCommonActionDialog switches it to Action.
    /// </summary>
    public static GamePhase currentGamePhase = GamePhase.Title;

    [SerializeField] CanvasGroup canvGpLoading;
    [SerializeField] VerifyingPanelController verifyingPanelCtrl;
    [SerializeField] CommonMessagePanelController commonMessagePanelCtrl;
    [SerializeField] CommonActionPanelController commonActionPanelCtrl;
    [SerializeField] ShopDialogController shopDialogCtrl;

    public static AppManager Instance { get; private set; }
    public static bool IsJP { get { return (Application.systemLanguage == SystemLanguage.Japanese); } }

    public WebConfig webConfig { get; private set; }
    public Ads ads { get; private set; }
    public Payment payment { get; private set; }
    public MyWebRequest webRequest { get; private set; }
    /// <summary>
    /// The four properties below are filled by CallbackNativeSystemCheck. isNativeCheckOK becomes
    /// true only after a reply of at least three characters has been parsed.
    /// </summary>
    public bool IsIPad { get; set; }
    public int ScreenScale { get; set; }
    public string AppVersion { get; set; }
    public bool isNativeCheckOK { get; set; }

    /// <summary>
    /// Makes SendLoginLog send at most once for the life of this persistent instance.
    /// </summary>
    bool isLoginLogSent = false;

    WebViewObject webViewSettings;

    /// <summary>
    /// In CallbackVerifyAppPurchase the ads-free ID must match exactly, but the hint and chrono IDs
    /// only need to be contained in the product ID.
    /// </summary>
    readonly string pidHint = "hdnapple.hint";
    readonly string pidChrono = "hdnapple.chrono";
    readonly string pidAdsFree = "hdnapple.adsfree";

    /// <summary>
    /// Logging is turned off before the duplicate check, so even a duplicate copy that is about to
    /// be destroyed disables it. WebConfig, Ads and MyWebRequest must sit on this same GameObject;
    /// Payment is created here.
    /// </summary>
    void Awake()
    {
        // デバッグログを表示しない設定
        Debug.logger.logEnabled = false;

        // シングルトンにする
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // 各クラスのインスタンスの取得
        webConfig = GetComponent<WebConfig>();
        ads = GetComponent<Ads>();
        payment = new Payment();
        webRequest = GetComponent<MyWebRequest>();
    }

    /// <summary>
    /// GameData.Instance must already exist. The launch count is incremented first so that
    /// SendLoginLog reports the new count. Because this object persists, Start runs once, and later
    /// scenes hide the loading canvas through HideLoadingCanvas.
    /// </summary>
    void Start()
    {
        // アプリの起動回数をカウント
        GameData.Instance.AddPlayCnt();

        // UserIDがなければ作成、あればid付きでログを送る
        CreateUserIDorSendLoginLog();

        // ローディング非表示
        canvGpLoading.gameObject.SetActive(false);
    }

    /// <summary>
    /// WEBから設定情報をロードする
    /// </summary>
    public void LoadWebConfig()
    {
        // Reuses a config that loaded without error; otherwise it fetches again, with the same
        // completion handler.
        if (webConfig.loaded && !webConfig.error)
        {
            CallbackWebConfigLoaded();
        }
        else
        {
            StartCoroutine(webConfig.ConnectConfigFile(CallbackWebConfigLoaded));
        }
    }

    /// <summary>
    /// WEB設定のロード完了時の処理
    /// </summary>
    void CallbackWebConfigLoaded()
    {
        Debug.Log("CallbackWebConfigLoaded (AppManager) error:" + webConfig.error);

        // 広告表示など初望に行う処理
        if (!webConfig.error)
        {
            ads.InitializeAd();

            // WebViewの初期化
            InitWebView();

            // 設定が取れた場合はタイトルで表示する
            Debug.Log("currentGamePhase:" + currentGamePhase);
            if (currentGamePhase == GamePhase.Title)
            {
                ads.ShowAdsTitle();

                // 広告表示
                ShowWebView();
            }
        }
    }

    /// <summary>
    /// 端末情報取得のコールバック
    /// </summary>
    /// <param name="text"></param>
    void CallbackNativeSystemCheck(string text)
    {
        Debug.Log("CallbackNativeSystemCheck Length:(" + text.Length + ") text:" + text);

        // Expected layout is an iPad flag character, a one-digit scale, then the version. For
        // example "121.0.3" gives IsIPad true, ScreenScale 2 and AppVersion "1.0.3". Shorter text
        // leaves every field unchanged.
        if (3 <= text.Length)
        {
            IsIPad = text.Substring(0, 1) == "1";
            ScreenScale = int.Parse(text.Substring(1, 1));
            AppVersion = text.Substring(2);

            Debug.Log(" isIPad:" + IsIPad + " screenScale:" + ScreenScale + " appVersion:" + AppVersion);
            isNativeCheckOK = true;
        }
    }

    /// <summary>
    /// シェアを行う
    /// </summary>
    public void ShareMessage()
    {
        // The share text and URL are joined with no separator.
        string sMessage = webConfig.shareMSG + webConfig.shareURL;
        Debug.Log("ShareMessage () :" + sMessage);
        UM_ShareUtility.ShareMedia(string.Empty, sMessage);
    }

    public void InitWebView()
    {
        string sURL = webConfig.myAdTitleHeaderURL;
        // No web view is created without a URL or while ads are off.
        if (sURL == string.Empty) return;
        if (!GameData.Instance.adsOn) return;

        // The view is created only once. Its height is a 100-unit banner on a 320-wide reference,
        // scaled to the screen width. For example, width 640 gives scale 2 and iAdY 200, and with
        // height 1136 the fourth margin is 936, leaving a 200-pixel-tall view.
        if (webViewSettings == null)
        {
            webViewSettings = gameObject.AddComponent<WebViewObject>();
            webViewSettings.Init();

            // 下から表示する型のバナーにしておく。広告画像と大きさを合わせること
            int iAdY = 100;
            float scale = Screen.width / 320f;
            iAdY = (int)(iAdY * scale);
            webViewSettings.SetMargins(0, 0, 0, Screen.height - iAdY);
        }

        // Every call reloads the URL and leaves the view hidden until ShowWebView.
        webViewSettings.LoadURL(sURL);

        // 非表示に設定
        webViewSettings.SetVisibility(false);
    }

    /// <summary>
    /// WebViewの非表示
    /// </summary>
    public void HideWebView()
    {
        if (webViewSettings == null) return;
        webViewSettings.SetVisibility(false);
    }
    /// <summary>
    /// WebViewの表示
    /// </summary>
    public void ShowWebView()
    {
        // Does nothing before InitWebView has created the view.
        if (webViewSettings == null) return;
        // With ads off the visibility is left as it is; otherwise the view is visible only in the
        // Title phase and hidden in all others.
        if (!GameData.Instance.adsOn) return;

        Debug.Log("ShowWebView() " + currentGamePhase);
        webViewSettings.SetVisibility(currentGamePhase == GamePhase.Title);
    }

    //----------------------

    /// <summary>
    /// シーンの移動
    /// </summary>
    /// <param name="sceneName"></param>
    public void MoveScene(string sceneName)
    {
        // Clearing the callbacks stops handlers from the outgoing scene from firing after it
        // unloads.
        callbackAdsFreePurchaseCompleted = null;
        callbackHintPurchaseCompleted = null;
        callbackChronoPurchaseCompleted = null;

        canvGpLoading.alpha = 0f;
        canvGpLoading.gameObject.SetActive(true);

        // 広告の非表示
        ads.HideAdAll();

        // The scene loads only when the 0.5 s fade to opaque finishes. The canvas stays opaque
        // until the new scene calls HideLoadingCanvas.
        LeanTween.alphaCanvas(canvGpLoading, 1f, 0.5f)
            .setOnComplete(() =>
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
            });
    }

    /// <summary>
    /// ローディング非表示へ遷移
    /// </summary>
    public void HideLoadingCanvas()
    {
        LeanTween.alphaCanvas(canvGpLoading, 0f, 0.5f)
            .setOnComplete(() =>
            {
                canvGpLoading.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// 購入ダイアログの表示
    /// </summary>
    public void ShowShopDialog(GamePhase backPhase)
    {
        // backPhase is stored on the dialog before it opens.
        shopDialogCtrl.backPhase = backPhase;
        shopDialogCtrl.ShowDialog(true);
    }
    /// <summary>
    /// 購入ダイアログの表示
    /// </summary>
    public void ShowShopDialogNoCloseAfterPurchase()
    {
        shopDialogCtrl.backPhase = GamePhase.Title;    // 未使用だが、タイトルを入れておく。
        shopDialogCtrl.ShowDialogDoNotCloseAfterPurchase();
    }

    public void DebugCallbackAdsFreePurchaseCompleted()
    {
        // Each of these three methods invokes its registered callback only if one is set.
        // CallbackVerifyAppPurchase calls them after granting an item.
        if (callbackAdsFreePurchaseCompleted != null)
        {
            callbackAdsFreePurchaseCompleted();
        }
    }
    public void DebugCallbackHintPurchaseCompleted()
    {
        if (callbackHintPurchaseCompleted != null)
        {
            callbackHintPurchaseCompleted();
        }
    }
    public void DebugCallbackChronoPurchaseCompleted()
    {
        if (callbackChronoPurchaseCompleted != null)
        {
            callbackChronoPurchaseCompleted();
        }
    }

    /// <summary>
    /// 共通のメッセージダイアログの表示
    /// </summary>
    public void ShowCommonMessageDialog(string message, bool isError = false)
    {
        commonMessagePanelCtrl.ShowDialog(message, isError);
    }

    //-------------------------

    /// <summary>
    /// UserIDがなければ作成するリクエスト、あればid付きでログを送る
    /// </summary>
    void CreateUserIDorSendLoginLog()
    {
        // When a new ID is requested, CallbackCreateUserID only stores it; no login log is sent on
        // that path.
        if (GameData.Instance.userID == string.Empty)
        {
            webRequest.GetNewUserID((wwwtext) =>
            {
                CallbackCreateUserID(wwwtext);
            });
        }
        else
        {
            SendLoginLog();
        }
    }

    /// <summary>
    /// 管理者へログインログを送る
    /// </summary>
    void SendLoginLog()
    {
        if (isLoginLogSent)
        {
            return;
        }
        // The flag is set before the request, so a failed send is not retried during this run.
        isLoginLogSent = true;

        string sUserID = GameData.Instance.userID;
        if (string.IsNullOrEmpty(sUserID))
        {
            Debug.Log("userID IsNullOrEmpty");
            // An empty ID is reported as "0".
            sUserID = "0";
        }

        webRequest.SendLoginLog(sUserID, GameData.Instance.playCnt);
    }

    /// <summary>
    /// UserIDの作成のコールバック
    /// </summary>
    /// <param name="wwwtext"></param>
    void CallbackCreateUserID(string wwwtext)
    {
        // サーバーから返ってきたJSONを処理する
        if (wwwtext == string.Empty || JSONObject.Parse(wwwtext, false) == null)
        {
            return;
        }

        JSONObject jsonResult = JSONObject.Parse(wwwtext);
        int errorCode = (int)jsonResult.GetNumber("errcd");
        string sUserID = jsonResult.GetString("userid");

        Debug.Log("errcd:" + errorCode + " userid:" + sUserID);

        // UserIDをローカルに保存
        if (errorCode == 0)
        {
            GameData.Instance.SetUserID(sUserID);
        }
    }

    // ---------------

    // 共通のアクションダイアログ
    public void ShowCommonActionDialog(string msg, Action callback)
    {
        // The phase stays Action after the dialog closes. The callback runs only if the player
        // presses OK.
        currentGamePhase = GamePhase.Action;

        ads.HideAdAll();
        commonActionPanelCtrl.ShowDialog(msg, callback);
    }

    public void CheckAliveServer(Action<string> callback)
    {
        Debug.Log("CheckAliveServer");
        webRequest.CheckAlive(callback);
    }

    //---------

    /// <summary>
    /// 未検証の購入情報の検証リクエスト
    /// </summary>
    public void VerifyAppPurchaseOneEach()
    {
        Debug.Log("VerifyAppPurchaseOneEach----" + GameData.Instance.receiptData.Count);
        // Each stored value has the form "tranID,prodID,receipt,num". The request sends the
        // receipt, user ID, tranID and prodID. An empty dictionary does nothing, and a first entry
        // without four fields sends nothing.
        foreach (string str in GameData.Instance.receiptData.Values)
        {
            string[] arrays = str.Split(new char[] { ',' });
            if (arrays.Length == 4)
            {
                webRequest.VerifyAppPurchase(arrays[2], GameData.Instance.userID, arrays[0], arrays[1], (wwwtext) =>
                {
                    CallbackVerifyAppPurchase(wwwtext);
                });

                ShowVerifyingDialog();

            }
            // Only the first entry in dictionary enumeration order is handled, because the
            // response handler removes entries from receiptData.
            break;  // 内部で書き換えを行っている為、一個だけ処理をして、Forを抜ける方が良い
        }
    }

    /// <summary>
    /// 検証中ダイアログを表示する
    /// </summary>
    public void ShowVerifyingDialog()
    {
        verifyingPanelCtrl.ShowDialog();
    }
    private void CloseVerifyingDialog()
    {
        verifyingPanelCtrl.HideDialog();
    }

    /// <summary>
    /// 購入情報検証のレスポンス
    /// </summary>
    /// <param name="wwwtext"></param>
    void CallbackVerifyAppPurchase(string wwwtext)
    {
        // The verifying flag and dialog are cleared before any branch, including failures.
        payment.isVerifying = false;
        CloseVerifyingDialog();

        // サーバーから返ってきたJSONを処理する
        if (wwwtext == string.Empty || JSONObject.Parse(wwwtext, false) == null)
        {
            ShowCommonMessageDialog(IsJP ? "接続に失敗しました" : "Server Error", true);
            return;
        }

        JSONObject jsonResult = JSONObject.Parse(wwwtext);
        int iErrorCode = (int)jsonResult.GetNumber("errcd");
        int statusCode = (int)jsonResult.GetNumber("statuscd");
        int retCode = (int)jsonResult.GetNumber("retcode");
        string tranID = jsonResult.GetString("tranid");
        Debug.Log("errcd:" + iErrorCode + " statuscd:" + statusCode + " retcode:" + retCode + " tranid:" + tranID);

        if (iErrorCode == 0)
        {
            // 正規購入と、取引晩と購入を試みた日付がローカルと一致しない場合
            if (retCode == 1 || retCode == 2)
            {
                // num is the fourth field of the stored receipt. It is 0 and sPID is empty when
                // the tranID is not stored, so no grant branch matches and the receipt is not
                // removed.
                int num = GameData.Instance.NumberOfItemsInProductByTranID(tranID);
                string sPID = GameData.Instance.ProductIDByTranID(tranID);
                Debug.Log("num:" + num + " sPID:" + sPID);

                // 広告除去
                if (sPID == pidAdsFree)
                {
                    // Each grant follows the same order: acknowledge the tranID to the server,
                    // apply the item, delete and persist the receipt, fire the callback, then show
                    // the message.
                    webRequest.ReceivedVerifyResponse(tranID);
                    GameData.Instance.SetAdsFree();
                    GameData.Instance.RemoveReceiptData(tranID);
                    DebugCallbackAdsFreePurchaseCompleted();

                    string sCompleted = IsJP ? "購入できました" : "Your purchase has been completed.";
                    Debug.Log(sCompleted);
                    ShowCommonMessageDialog(sCompleted);
                }
                // ヒント購入
                else if (0 < num && sPID.Contains(pidHint))
                {
                    webRequest.ReceivedVerifyResponse(tranID);
                    GameData.Instance.AddHint(num);
                    GameData.Instance.RemoveReceiptData(tranID);
                    DebugCallbackHintPurchaseCompleted();

                    string sCompleted = IsJP ? "購入できました" : "Your purchase has been completed.";
                    Debug.Log(sCompleted);
                    ShowCommonMessageDialog(sCompleted);
                }
                // タイム購入
                else if (0 < num && sPID.Contains(pidChrono))
                {
                    webRequest.ReceivedVerifyResponse(tranID);
                    GameData.Instance.AddChrono(num);
                    GameData.Instance.RemoveReceiptData(tranID);
                    DebugCallbackChronoPurchaseCompleted();

                    string sCompleted = IsJP ? "購入できました" : "Your purchase has been completed.";
                    Debug.Log(sCompleted);
                    ShowCommonMessageDialog(sCompleted);
                }


                // Androidはここで購入完了を行う
                if (Application.platform == RuntimePlatform.Android)
                {
                    // This runs for retCode 1 or 2 even when no grant branch matched, and passes
                    // the looked-up product ID, which may be empty.
                    payment.ConsumeForAndroid(sPID);
                }
            }
            // ネットワーク障害
            else if (retCode == 4)
            {
                string sServerError = IsJP ? "接続に失敗しました" : "server error (The receipt server is not currently available)";
                Debug.Log(sServerError);
                ShowCommonMessageDialog(sServerError, true);
            }
            else
            {
                GameData.Instance.RemoveReceiptData(tranID);
                
                string sError = IsJP ? "購入情報が正しくありません" : "incorrect receipt";
                Debug.Log(sError);
                ShowCommonMessageDialog(sError, true);
            }
        }
        else
        {
            string sError = IsJP ? "接続に失敗しました" : "server error";
            Debug.Log(sError);
            ShowCommonMessageDialog(sError, true);
        }
    }

    // --------

}
