/*
 * Keeps player progress and purchase state in a persistent singleton. Awake loads it from
 * CryptoPlayerPrefs with defaults, and every setter writes straight back to storage. Receipts
 * waiting for verification are held in a dictionary keyed by transaction ID and saved as one
 * "|"-joined string of four-field comma records. Found items live in a hash set that is saved in
 * chunks of about 950 characters under numbered keys. Hint and chrono counts are read from storage
 * on each call rather than cached.
 */
using UnityEngine;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class GameData : MonoBehaviour
{
    public enum Difficulty { Normal, Hard, VeryHard }
    public Difficulty currentDifficulty;  // 現在選択中の難易度
    public int numberOfAnswers;    // 現在の問題での答え数

    public int limitTimeSec;   // 現在の問題でのタイムアップまでのカウント

    public int currentAreaNumber;  // 現在の写真番号
    /// <summary>
    /// -1 means nothing has been cleared; 0 and above are Difficulty values.
    /// </summary>
    public int clearDifficulty; // クリア済み最大難易度
    public int helpShown;   // ヘルプ表示フラグ

    /// <summary>
    /// Mirrors the stored chunks from the last load or save. IsItemTypeFound searches this list, so
    /// items added by UnionFoundItems count there only after SaveFoundItem.
    /// </summary>
    public List<string> foundItemStrList;   // 見つけたアイテム名のカンマ区切りリスト

    //-----
    public string userID { get; private set; }  // ユーザIDの取得と設定
    public int playCnt { get; private set; }    // アプリ起動回数
    public float seVolume { get; private set; } // SEの音量 0.0 ～ 1.0
    public bool adsOn { get; private set; } // 広告を表示するか
    /// <summary>
    /// Each value is "tranID,prodID,receipt,num", keyed by tranID.
    /// </summary>
    public Dictionary<string, string> receiptData { get; private set; } // 購入履歴
    public int bannerCount { get; private set; }    // バナー広告表示カウンタ
    public int insteCount { get; private set; } // インステ広告表示カウンタ
    public static GameData Instance { get; private set; }
    public readonly int MaxTargets = 300;

    const string KeyUserID = "KeyUserID";
    const string KeyPlayCnt = "KeyPlayCnt";
    const string KeySEVolume = "KeySEVolume";
    const string KeyAdsOn = "KeyAdsOn";
    const string KeyReceiptData = "KeyReceiptData";
    const string KeyBannerCount = "KeyBannerCount";
    const string KeyInsteCount = "KeyInsteCount";
    const string KeySelDifficulty = "KeySelDifficulty";

    const string KeyNumOfHints = "KeyNumOfHints";
    const string KeyNumOfChrono = "KeyNumOfChrono";

    const string KeyFoundItems = "KeyFoundItems";
    const string KeyFItemLen = "KeyFItemLen";
    const string KeyClearDifficulty = "KeyClearDifficulty";
    const string KeyHelpShown = "KeyHelpShown";

    public HashSet<string> hashFoundItems { get; private set; }

    void Awake()
    {
        // Only the first instance survives. Its Awake must run before AppManager.Start uses
        // Instance.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        LoadData();
    }

    /// <summary>
    /// データのロード
    /// </summary>
    void LoadData()
    {
        userID = CryptoPlayerPrefs.GetString(KeyUserID, string.Empty);
        playCnt = CryptoPlayerPrefs.GetInt(KeyPlayCnt, 0);
        seVolume = CryptoPlayerPrefs.GetFloat(KeySEVolume, 0.5f);
        // Any stored value other than 1 turns ads off.
        adsOn = (CryptoPlayerPrefs.GetInt(KeyAdsOn, 1) == 1);

        receiptData = new Dictionary<string, string>();
        string sReceiptData = CryptoPlayerPrefs.GetString(KeyReceiptData, string.Empty);
        // The dictionary is created before LoadReceiptData fills it.
        LoadReceiptData(sReceiptData);

        bannerCount = CryptoPlayerPrefs.GetInt(KeyBannerCount, 0);
        // The interstitial counter starts at 1 and the banner counter at 0.
        insteCount = CryptoPlayerPrefs.GetInt(KeyInsteCount, 1);

        // The stored integer is cast straight to Difficulty.
        currentDifficulty = (Difficulty)CryptoPlayerPrefs.GetInt(KeySelDifficulty, 0);

        LoadFoundItem();
        // -1 means no difficulty has been cleared yet.
        clearDifficulty = CryptoPlayerPrefs.GetInt(KeyClearDifficulty, -1);
        helpShown = CryptoPlayerPrefs.GetInt(KeyHelpShown, 0);
    }

    /// <summary>
    /// UserIDを設定して保存する
    /// </summary>
    /// <param name="uid"></param>
    public void SetUserID(string uid)
    {
        userID = uid;

        // プレーヤーのユーザIDを保存する
        CryptoPlayerPrefs.SetString(KeyUserID, userID);
    }

    /// <summary>
    /// アプリの起動回数をカウントアップして保存する
    /// </summary>
    public void AddPlayCnt()
    {
        playCnt++;

        // 起動回数を保存する
        CryptoPlayerPrefs.SetInt(KeyPlayCnt, playCnt);
    }

    /// <summary>
    /// 音量を設定して保存する
    /// </summary>
    /// <param name="volume"></param>
    public void SetAndSaveSEVolume(float volume)
    {
        seVolume = volume;
        CryptoPlayerPrefs.SetFloat(KeySEVolume, seVolume);
    }

    /// <summary>
    /// 選択中の難易度を設定して保存する
    /// </summary>
    /// <param name="difficulty"></param>
    public void SetAndSaveSelectingDifficulty(int difficulty)
    {
        currentDifficulty = (Difficulty)difficulty;
        CryptoPlayerPrefs.SetInt(KeySelDifficulty, (int)currentDifficulty);
    }

    /// <summary>
    /// 広告をオフにする
    /// </summary>
    public void SetAdsFree()
    {
        // 広告をOFFを記録
        adsOn = false;
        CryptoPlayerPrefs.SetInt(KeyAdsOn, 0);

        // Updates the ads component as soon as the flag is saved.
        AppManager.Instance.ads.UpdateAdsFree();
    }


    public void CountUpBannerCount()
    {
        bannerCount++;
        CryptoPlayerPrefs.SetInt(KeyBannerCount, bannerCount);
    }
    public void CountUpInterstitialCount()
    {
        insteCount++;
        CryptoPlayerPrefs.SetInt(KeyInsteCount, insteCount);
    }

    public void SetHelpShown()
    {
        helpShown = 1;
        CryptoPlayerPrefs.SetInt(KeyHelpShown, helpShown);
    }

    /// <summary>
    /// 購入の確定情報のロード
    /// </summary>
    void LoadReceiptData(string str)
    {
        // For example, "T1,p,r,3|T2,p,r,1" gives entries keyed T1 and T2. Segments without exactly
        // four fields are skipped, which includes an empty string and the "none" marker written by
        // SaveReceiptDataCrypto.
        string[] arrays = str.Split(new char[] { '|' });
        for (int i = 0; i < arrays.Length; i++)
        {
            string[] fields = arrays[i].Split(new char[] { ',' });
            if (fields.Length == 4)
            {
                // TranIDがkeyStringになる
                receiptData.Add(fields[0], arrays[i]);
            }
        }
    }

    /// <summary>
    /// 未検証の購入情報を保存する（Validation待ちの情報として保持する際に呼ばれる）
    /// </summary>
    public void AddReceiptData(string tranID, string prodID, string receipt, int num)
    {
        Debug.Log("------------ AddReceiptData is Called");
        if (tranID == string.Empty)
        {
            // An empty tranID gets a "TEST-" GUID key, so each such record stays distinct.
            System.Guid guid = System.Guid.NewGuid();
            tranID = "TEST-" + guid.ToString();
        }
        string str = tranID + "," + prodID + "," + receipt + "," + num;
        // A repeated tranID keeps the first record and is not saved again. For example,
        // ("T9","x.hint","abc",5) is stored as "T9,x.hint,abc,5".
        if (!receiptData.ContainsKey(tranID))
        {
            receiptData.Add(tranID, str);
            SaveReceiptDataCrypto();
        }
    }
    public bool hasReceiptDataNotVerified()
    {
        return 0 < receiptData.Count;
    }
    /// <summary>
    /// 未検証の購入情報の削除（購入処理が終わったら呼ばれる）
    /// </summary>
    public void RemoveReceiptData(string tranID)
    {
        if (receiptData.ContainsKey(tranID))
        {
            receiptData.Remove(tranID);
            SaveReceiptDataCrypto();
        }
    }
    public int NumberOfItemsInProductByTranID(string tranID)
    {
        // Returns 0 when the tranID is not stored or its record does not split into four fields.
        if (receiptData.ContainsKey(tranID))
        {
            string str = receiptData[tranID];
            string[] arrays = str.Split(new char[] { ',' });
            if (arrays.Length == 4)
            {
                return int.Parse(arrays[3]);
            }
        }
        return 0;
    }
    public string ProductIDByTranID(string tranID)
    {
        if (receiptData.ContainsKey(tranID))
        {
            string str = receiptData[tranID];
            string[] arrays = str.Split(new char[] { ',' });
            if (arrays.Length == 4)
            {
                return arrays[1];
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// 購入ステータスをセーブする
    /// </summary>
    void SaveReceiptDataCrypto()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder(string.Empty);

        foreach (string s in receiptData.Values)
        {
            if (s.Length == 0) continue;

            if (0 < sb.Length) sb.Append("|");
            sb.Append(s);
        }

        if (sb.Length == 0)
        {
            // An empty dictionary is saved as "none", which loading then ignores.
            CryptoPlayerPrefs.SetString(KeyReceiptData, "none");
        }
        else
        {
            CryptoPlayerPrefs.SetString(KeyReceiptData, sb.ToString());
        }
    }

    /// <summary>
    /// 最初の通常の探偵モードをクリアしたか
    /// </summary>
    /// <returns></returns>
    public bool IsNormalCleared()
    {
        // True once any difficulty has been cleared.
        return (0 <= clearDifficulty);
    }

    /// <summary>
    /// 該当のアイテムが見つかっているかどうか
    /// </summary>
    /// <param name="keyName"></param>
    /// <returns></returns>
    public bool IsItemFound(string keyName)
    {
        return (hashFoundItems.Contains(keyName));
    }
    /// <summary>
    /// 見つけたアイテムを追加する
    /// </summary>
    public void UnionFoundItems(HashSet<string> hashNames)
    {
        hashFoundItems.UnionWith(hashNames);
    }
    /// <summary>
    /// 該当のタイプのアイテムが見つかっているかどうか
    /// </summary>
    /// <param name="letter"></param>
    /// <returns></returns>
    public bool IsItemTypeFound(string letter)
    {
        foreach (string item in foundItemStrList)
        {
            if (item.Contains(letter)) return true;
        }
        return false;
    }

    /// <summary>
    /// 見つけたアイテムをロードする
    /// </summary>
    void LoadFoundItem()
    {
        hashFoundItems = new HashSet<string>();
        foundItemStrList = new List<string>();

        // Defaults to 1, so a fresh install reads one empty chunk. It goes into the list but not
        // into the set.
        int len = CryptoPlayerPrefs.GetInt(KeyFItemLen, 1);
        for (int i = 0; i < len; i++)
        {
            string str = CryptoPlayerPrefs.GetString(KeyFoundItems + i, string.Empty);

            foundItemStrList.Add(str);
            if (0 < str.Length)
            {
                hashFoundItems.UnionWith(str.Split(new char[] { ',' }));
            }
        }
    }

    /// <summary>
    /// 見つけたアイテムを保存する
    /// </summary>
    public void SaveFoundItem()
    {
        // The list is rebuilt from the new chunks, and the new length is stored so the next load
        // reads exactly that many keys.
        foundItemStrList.Clear();

        string[] arrays = CommaStrings(hashFoundItems);
        for (int i = 0; i < arrays.Length; i++)
        {
            CryptoPlayerPrefs.SetString(KeyFoundItems + i, arrays[i]);
            foundItemStrList.Add(arrays[i]);
        }
        CryptoPlayerPrefs.SetInt(KeyFItemLen, arrays.Length);
    }

    /// <summary>
    /// 見つけたアイテムのクリア
    /// </summary>
    public void ResetFoundItem()
    {
        hashFoundItems.Clear();
        foundItemStrList.Clear();

        // The old chunk count is read before it is reset, so every previously written key is
        // blanked.
        int len = CryptoPlayerPrefs.GetInt(KeyFItemLen, 1);
        for (int i = 0; i < len; i++)
        {
            CryptoPlayerPrefs.SetString(KeyFoundItems + i, string.Empty);
        }
        CryptoPlayerPrefs.SetInt(KeyFItemLen, 1);
    }

    /// <summary>
    /// ヒントの残り回数を取得する
    /// </summary>
    /// <returns></returns>
    public int NumOfHints()
    {
        return CryptoPlayerPrefs.GetInt(KeyNumOfHints, 0);
    }
    /// <summary>
    /// ヒントを追加　基本は1
    /// </summary>
    public void AddHint(int plus)
    {
        // There is no upper limit on the count.
        int hints = NumOfHints() + plus;
        CryptoPlayerPrefs.SetInt(KeyNumOfHints, hints);
    }
    /// <summary>
    /// ヒント回数の消費
    /// </summary>
    public void UseHint()
    {
        int hints = NumOfHints();
        hints--;
        // Stops at zero, so using a hint with none left keeps 0.
        if (hints < 0) hints = 0;
        CryptoPlayerPrefs.SetInt(KeyNumOfHints, hints);
    }

    /// <summary>
    /// チャレンジタイム挑戦のできる回数を取得する
    /// </summary>
    public int NumOfChrono()
    {
        return CryptoPlayerPrefs.GetInt(KeyNumOfChrono, 0);
    }
    /// <summary>
    /// チャレンジタイム挑戦の回数を追加　基本は1
    /// </summary>
    public void AddChrono(int plus)
    {
        int chronoCnt = NumOfChrono() + plus;
        CryptoPlayerPrefs.SetInt(KeyNumOfChrono, chronoCnt);
    }
    /// <summary>
    /// チャレンジタイム挑戦の回数を減らす
    /// </summary>
    public void UseChrono()
    {
        int chronoCnt = NumOfChrono();
        chronoCnt--;
        if (chronoCnt < 0) chronoCnt = 0;
        CryptoPlayerPrefs.SetInt(KeyNumOfChrono, chronoCnt);
    }

    /// <summary>
    /// クリア難易度の保存　戻り値は通常難易度を初めてクリアしたかどうか
    /// </summary>
    public bool SaveGameClearDifficulty()
    {
        // The record only ever rises. It returns true only when it moves to 0, meaning a first
        // Normal clear. For example, -1 with Normal stores 0 and returns true; -1 with Hard stores
        // 1 and returns false.
        if (clearDifficulty < (int)currentDifficulty)
        {
            clearDifficulty = (int)currentDifficulty;
            CryptoPlayerPrefs.SetInt(KeyClearDifficulty, clearDifficulty);

            if (clearDifficulty == 0) return true;
        }
        return false;
    }
    /// <summary>
    /// クリア系記録のリセット
    /// </summary>
    public void ResetClearDifficulty()
    {
        clearDifficulty = -1;
        CryptoPlayerPrefs.SetInt(KeyClearDifficulty, clearDifficulty);
    }

    /// <summary>
    /// 配列をランダムにシャッフル、参照だが外部で参照を参照すると値が別のものになって混乱するかも（参照先が移動しているだけ）
    /// </summary>
    public static void ShuffleArray<T>(T[] array)
    {
        System.Random random = new System.Random();
        int index = array.Length;
        // Fisher–Yates shuffle: each step swaps the element at index with a random element at or
        // before it, in place. Arrays with fewer than two elements are unchanged.
        while (1 < index)
        {
            index--;
            int next = random.Next(index + 1);
            T value = array[next];
            array[next] = array[index];
            array[index] = value;
        }
    }

    /// <summary>
    /// リソースからターゲットのスプライトを取得する
    /// </summary>
    /// <param name="letter"></param>
    /// <returns></returns>
    public static Sprite GetTargetObjectSprite(string letter)
    {
        // For example, "A" loads "Targets/_A"; Resources.Load returns null when no sprite exists
        // at that path.
        return Resources.Load<Sprite>("Targets/_" + letter);
    }


    /// <summary>
    /// 指定したHashSetの要素をカンマ区切りのメンバ一列で戻す
    /// </summary>
    /// <param name="hash"></param>
    /// <returns></returns>
    public string CommaString(HashSet<string> hash)
    {
        // Joins the items into one string with no size limit, unlike CommaStrings.
        System.Text.StringBuilder sb = new System.Text.StringBuilder(string.Empty);
        foreach (string s in hash)
        {
            if (0 < sb.Length) sb.Append(",");
            sb.Append(s);
        }
        return sb.ToString();
    }

    /// <summary>
    /// 指定したHashSetの要素をカンマ区切りのメンバ一覧で戻す 分割されたものがString配列になる
    /// </summary>
    /// <param name="hash"></param>
    /// <returns></returns>
    public string[] CommaStrings(HashSet<string> hash)
    {
        List<string> list = new List<string>();
        System.Text.StringBuilder sb = new System.Text.StringBuilder(string.Empty);
        foreach (string s in hash)
        {
            // A new chunk starts when the current one already exceeds 950 characters, so a chunk
            // can run past 950 by one item. An empty set yields one empty string.
            if (950 < sb.Length)
            {
                list.Add(sb.ToString());
                sb.Length = 0;
            }

            if (0 < sb.Length) sb.Append(",");
            sb.Append(s);
        }
        list.Add(sb.ToString());

        return list.ToArray();
    }

}
