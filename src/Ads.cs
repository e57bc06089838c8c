using UnityEngine;
using System.Collections.Generic;

public class Ads : MonoBehaviour
{
    // 設定ファイルのアドネットワークID
    const string NendID = "1";
    const string MovieRewardZoneID = "movie_reward";

    readonly Dictionary<string, AdBanner> banners = new Dictionary<string, AdBanner>();
    readonly AdfurikunInterstitial interstitial = new AdfurikunInterstitial();
    readonly NendAdFullBoard fullBoard = new NendAdFullBoard();
    bool initialized = false;

    /// <summary>
    /// 広告除去済みか
    /// </summary>
    public bool isAdsFree { get { return !GameData.Instance.adsOn; } }

    /// <summary>
    /// 広告の初期化（一度だけ）
    /// </summary>
    public void InitializeAd()
    {
        if (initialized) return;
        initialized = true;

        AdfurikunMovieRewardUtility.instance.Initialize(MovieRewardZoneID);
        fullBoard.Load();
    }

    /// <summary>
    /// 広告除去時に表示中の広告を消す
    /// </summary>
    public void UpdateAdsFree()
    {
        HideAdAll();
    }

    public void ShowAdsTitle() { ShowBanner("TITLE"); }
    public void ShowAdsGame() { ShowBanner("GAME"); }
    public void ShowAdsEnd() { ShowBanner("RECT"); }

    /// <summary>
    /// 場所のバナーを順番に表示し、他のバナーは消す
    /// </summary>
    void ShowBanner(string place)
    {
        if (isAdsFree) return;

        string[] order = AppManager.Instance.webConfig.GetAdOrderArray(place);
        string network = order[GameData.Instance.bannerCount % order.Length] == NendID ? "nend" : "adfurikun";
        string key = network + " " + place;
        GameData.Instance.CountUpBannerCount();

        if (!banners.ContainsKey(key))
        {
            banners[key] = new AdBanner(network, place);
        }
        foreach (KeyValuePair<string, AdBanner> pair in banners)
        {
            if (pair.Key != key) pair.Value.Hide();
        }
        banners[key].Show();
    }

    /// <summary>
    /// 全てのバナーを消す
    /// </summary>
    public void HideAdAll()
    {
        foreach (AdBanner banner in banners.Values)
        {
            banner.Hide();
        }
    }

    /// <summary>
    /// ゲーム終了時のインタースティシャルを表示するか
    /// </summary>
    public bool IsHitGameEndInterstitialDisplay()
    {
        return !isAdsFree && Random.Range(0, 100) < AppManager.Instance.webConfig.insteRateEnd;
    }

    /// <summary>
    /// インタースティシャルを順番に表示する
    /// </summary>
    public void ShowAdsInterstitial()
    {
        if (isAdsFree) return;

        string[] order = AppManager.Instance.webConfig.GetAdOrderArray("INSTE");
        if (order[GameData.Instance.insteCount % order.Length] == NendID)
        {
            fullBoard.Show();
        }
        else
        {
            interstitial.Show();
        }
        GameData.Instance.CountUpInterstitialCount();
    }

    public void SetAdfuriCallbackObject(GameObject obj) { AdfurikunMovieRewardUtility.instance.SetCallbackObject(obj); }
    public bool IsAdfuriMovieRewardReady() { return AdfurikunMovieRewardUtility.instance.IsPrepared(); }
    public void PlayAdfuriMovieReward() { AdfurikunMovieRewardUtility.instance.Play(); }
    public void LoadNendFullBoard() { fullBoard.Load(); }
}
