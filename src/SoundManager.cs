using UnityEngine;

[DisallowMultipleComponent]
public class SoundManager : MonoBehaviour
{
    [SerializeField] AudioSource audioSourceSE;
    [SerializeField] AudioClip seButton1;
    [SerializeField] AudioClip seButton2;
    [SerializeField] AudioClip seSelect;
    [SerializeField] AudioClip seTimeIsUp;
    [SerializeField] AudioClip seGameClear;
    [SerializeField] AudioClip seMis;
    [SerializeField] AudioClip seHint;
    [SerializeField] AudioClip seStar;
    [SerializeField] AudioClip seStart;
    [SerializeField] AudioClip seCorrect;

    public static SoundManager Instance { get; private set; }

    float volumeSE;

    void Awake()
    {
        // シングルトンにする
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // 保存された音量で始める
        SetVolumeSE(GameData.Instance.seVolume);
    }

    /// <summary>
    /// SEの音量を設定する 0.0 ～ 1.0
    /// </summary>
    public void SetVolumeSE(float volume)
    {
        volumeSE = volume;
    }

    public void PlaySEButton1() { PlaySE(seButton1); }
    public void PlaySEButton2() { PlaySE(seButton2); }
    public void PlaySESelect() { PlaySE(seSelect); }
    public void PlaySETimeIsUp() { PlaySE(seTimeIsUp); }
    public void PlaySEGameClear() { PlaySE(seGameClear); }
    public void PlaySEMis() { PlaySE(seMis); }
    public void PlaySEHint() { PlaySE(seHint); }
    public void PlaySEStar() { PlaySE(seStar); }
    public void PlaySEStart() { PlaySE(seStart); }
    public void PlaySECorrect() { PlaySE(seCorrect); }

    void PlaySE(AudioClip clip)
    {
        audioSourceSE.PlayOneShot(clip, volumeSE);
    }
}
