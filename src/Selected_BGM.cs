/*
 * Builds per-scene BGM dropdowns and supplies the clip each scene should play. On the first Awake
 * of the run, it converts every .mp3 in the BGM folder to .wav, deletes the .mp3 files, loads all
 * .wav files in name order into static lists, then builds the dropdowns. Later Awakes only rebuild
 * the dropdowns from those lists. Each choice is saved per scene name, previewed on the default
 * source, and read back through the static SetAudioClip.
 */
using BayatGames.SaveGameFree;
using NAudio.Wave;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class Selected_BGM : MonoBehaviour
{
    private const string bgm_name_data = "bgm_name_data";

    //シーンのエントリー
    [SerializeField] string[] sceneBGMEntry;
    [SerializeField] AudioClip[] bgmDefaltClip;

    //ドロップダウンプレファブ
    [SerializeField] GameObject bgmDropdownObj;
    [SerializeField] Transform bgmDropdownObj_Parent;
    List<GameObject> bgmDropdownObj_List;
    /// <summary>
    /// Holds one entry per sceneBGMEntry item: 0 means that scene's own default clip, and any other
    /// value indexes bgm_clip_list.
    /// </summary>
    static List<int> bgmDropdownValue_List;

    static List<AudioClip> bgmDefaltClip_List;

    //デフォルトオーディオソース
    [SerializeField] AudioSource defaltbgm_audiosource;

    static List<string> bgmname_list;
    /// <summary>
    /// bgmname_list and bgm_clip_list are filled together, so index i names and holds the same
    /// track. Index 0 is Defalt_BGM with the default source's clip.
    /// </summary>
    static List<AudioClip> bgm_clip_list;

    private static bool OnlyAwakeLoadBGM;

    private const string BGM_PATH = @"\..\YOUR_RESOURCES\BGM\";

    [SerializeField]
    AudioSource titlebgm_audiosource;

    [SerializeField]
    Image audio_image;
    [SerializeField]
    Sprite[] audio_sprite;

    void Awake()
    {
        bgmDropdownObj_List = new List<GameObject>();

        if(!OnlyAwakeLoadBGM)
        {
            bgmname_list = new List<string>();
            bgm_clip_list = new List<AudioClip>();
            bgmDropdownValue_List = new List<int>();
            bgmDefaltClip_List = new List<AudioClip>(bgmDefaltClip);

            bgmname_list.Add("Defalt_BGM");
            bgm_clip_list.Add(defaltbgm_audiosource.clip);

            StartCoroutine(GetBGM());
            OnlyAwakeLoadBGM = true;
        }
        else
        {
            StartCoroutine(CreateBGMEntry());
        }
    }

    IEnumerator Convert_mp3_to_wav(string name)
    {
        // Output format is 44.1 kHz, 16-bit, mono, written next to the source under the same name
        // with a .wav extension.
        WaveFormat fm = new WaveFormat(44100, 16, 1);
        
        var reader = new Mp3FileReader(Application.dataPath + BGM_PATH + name + ".mp3");
        using (var stream = new WaveFormatConversionStream(fm, reader))
            WaveFileWriter.CreateWaveFile(Application.dataPath + BGM_PATH + name + ".wav", stream);

        yield return null;
    }

    IEnumerator GetBGM()
    {       
        DirectoryInfo di = new DirectoryInfo(Application.dataPath + BGM_PATH);
        List<FileInfo> fileinfo = new List<FileInfo>();
        fileinfo.AddRange(di.GetFiles("*.mp3"));

        //.mp3を.wavに変換
        foreach (FileInfo nF in fileinfo)
            yield return StartCoroutine(Convert_mp3_to_wav(Path.GetFileNameWithoutExtension(nF.Name)));

        //.mp3ファイルを削除
        foreach (FileInfo nF in fileinfo)
        {
            // Read-only files are switched to Normal first so Delete can remove them.
            if ((nF.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                nF.Attributes = FileAttributes.Normal;
            nF.Delete();
        }

        List<FileInfo> fileinfo_wav = new List<FileInfo>();
        fileinfo_wav.AddRange(di.GetFiles("*.wav"));
        fileinfo_wav.Sort((FileInfo x, FileInfo y) => x.Name.CompareTo(y.Name));

        //.wavに変換したBGMを読み込む
        foreach (FileInfo nF in fileinfo_wav)
        {
            string path = @"File://" + nF;
            WWW www = new WWW(path);
            yield return www;
            bgm_clip_list.Add(www.GetAudioClip(true, true));
            bgmname_list.Add(Path.GetFileNameWithoutExtension(path).Replace(",", ""));
        }

        StartCoroutine(CreateBGMEntry());
    }

    IEnumerator CreateBGMEntry()
    {
        List<string> num_list = sceneBGMEntry.ToList();
        foreach (string name in sceneBGMEntry)
        {
            ///プレファブを生成
            GameObject bgm = Instantiate(bgmDropdownObj);

            ///ドロップダウンオブジェクトの親を指定
            bgm.transform.SetParent(bgmDropdownObj_Parent, false);

            //シーン名を指定
            bgm.GetComponentInChildren<TextMeshProUGUI>().text = " " + name;

            //選択肢を指定
            TMP_Dropdown drp = bgm.GetComponentInChildren<TMP_Dropdown>();
            drp.ClearOptions();
            drp.AddOptions(bgmname_list);

            yield return null;

            //セーブデータがあるか確認
            string s = SaveGame.Load<string>(bgm_name_data + name, "Defalt_BGM");

            //あったらセーブデータで初期化
            if (bgmname_list.Contains(s))
                drp.value = bgmname_list.IndexOf(s);

            //なかったら0番目でセーブデータを新規作成
            else
            {
                // A saved name that is no longer in the list, for instance a deleted file, falls
                // back to 0 and is overwritten.
                drp.value = 0;
                SaveGame.Save<string>(bgm_name_data + name, "Defalt_BGM");
            }

            //リスナー作成
            drp.onValueChanged.AddListener((int a) =>
            {
                //ドロップダウンで選択したBGM名をセーブデータに保存            
                SaveGame.Save<string>(bgm_name_data + name, drp.captionText.text);
                Debug.Log("bgm_name_data-> " + drp.captionText.text + ":" + num_list.IndexOf(name));
                // The scene position is looked up by name, so duplicate names in sceneBGMEntry all
                // resolve to the first one.
                StartCoroutine(TestBGM_Play(num_list.IndexOf(name), drp.value));
            });

            // Entries are appended in sceneBGMEntry order, which is the index SetAudioClip and
            // TestBGM_Play use.
            bgmDropdownValue_List.Add(drp.value);
            yield return null;
        }
        yield return null;

        // After the dropdowns are built, preview playback stops and the title source restarts.
        TestBGM_Stop();
    }

    IEnumerator TestBGM_Play(int i, int drp_value)
    {
        bgmDropdownValue_List[i] = drp_value;

        if (titlebgm_audiosource != null)
            titlebgm_audiosource.Stop();

        if (defaltbgm_audiosource.isPlaying)
            defaltbgm_audiosource.Stop();

        yield return null;

        // Value 0 plays this scene's default clip; for example, value 3 plays bgm_clip_list[3],
        // the third loaded .wav.
        if (drp_value == 0)
            defaltbgm_audiosource.clip = SetAudioClip(i);
        else
            defaltbgm_audiosource.clip = bgm_clip_list[drp_value];

        defaltbgm_audiosource.Play();
    }

    public void TestBGM_Stop()
    {
        defaltbgm_audiosource.Stop();

        AudioClip ac = SetAudioClip(0);
        if(titlebgm_audiosource != null)
        {
            titlebgm_audiosource.Stop();
            titlebgm_audiosource.clip = ac;
            titlebgm_audiosource.Play();
        }
    }

    public static AudioClip SetAudioClip(int scene_num)
    {
        Debug.Log("scene_num:" + scene_num);
        // SetBGM passes the active build index here, so entry i serves the scene with build index
        // i. For example, a stored value of 0 for entry 2 returns bgmDefaltClip_List[2].
        if (bgmDropdownValue_List[scene_num] == 0)
            return bgmDefaltClip_List[scene_num];
        else
            return bgm_clip_list[bgmDropdownValue_List[scene_num]];
    }
}
