/*
 * Switches on-screen labels between Japanese and English. The static TranslateSelect picks the
 * language, 0 for Japanese and any other value for English, and keeps its value across scene loads
 * within a run. WordManage looks up a word by index in the matching array, and ButtonEvent writes
 * the words into the assigned text fields.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class TranslateScript : MonoBehaviour
{
    //0:JP 1:EN
        static int TranslateSelect = 0;

        /// <summary>
        /// The two arrays are parallel, each with 9 entries: entry i holds the same word in each
        /// language.
        /// </summary>
        static string[] _JPArray = {
            "左右位置",//0
            "距離",//1
            "角度",//2
            "高さ",//3
            "°",//4
            "インタラクション",//5
            "あり",//6
            "なし",//7
            "マウスをドラッグすると視点が変更できます"//8
    };

        static string[] _ENArray = {
            "Width",
            "Distance",
            "Angle",
            "Height",
            "deg.",//度
            "Interaction",
            "ON",
            "OFF",
        "Drag the mouse to change the viewpoint."
    };

    [SerializeField] AudioSource selectSE;

    [SerializeField] Button _translate_Button;
    [SerializeField] Image _translateButton_Image;
    [SerializeField] Sprite[] _translateButtonImage_Sprite;

    //translate data multi
    [SerializeField] TextMeshProUGUI[] dataTexts;
    [SerializeField] TextMeshProUGUI[] profileTexts;

    //マウスで視線操作に関するやつ
    [SerializeField] TextMeshProUGUI drag3DCamText;

    // Start is called before the first frame update
    void Start()
    {
        _translateButton_Image.sprite = _translateButtonImage_Sprite[TranslateSelect];
        _translate_Button.onClick.AddListener(() =>
        {
            selectSE.Play();
            if (TranslateSelect == 0)
            {
                TranslateSelect = 1;
            }
            else
            {
                TranslateSelect = 0;
            }
            ButtonEvent();
        });

        // Applies the current language at start, so a choice made earlier in the run carries over.
        ButtonEvent();

    }

    void ButtonEvent()
    {
        _translateButton_Image.sprite = _translateButtonImage_Sprite[TranslateSelect];

        //Data2展開
        int lenght = dataTexts.Length;
        // dataTexts[i] and profileTexts[i] both receive word i, so each array must have at most 9
        // fields to stay within the word arrays.
        for (int i = 0; i < lenght; i++)
        {
            dataTexts[i].text = WordManage(i);
        }

        //Profile展開
        lenght = profileTexts.Length;
        for (int i = 0; i < lenght; i++)
        {
            profileTexts[i].text = WordManage(i);
        }

        //drag3Dcam_Text
        drag3DCamText.text = WordManage(8);

    }

    public static string WordManage(int wordNum)
    {
        if (TranslateSelect == 0)
        {
            return _JPArray[wordNum];
        }
        else
        {
            return _ENArray[wordNum];
        }
    }
}
