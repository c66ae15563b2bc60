/*
 * Drives a two-position slider whose 0/1 state persists through SaveGame under a key given by the
 * caller: Slider_Init loads the stored value and shows it as On or Off, and Slider_ValueChange
 * writes each later change back under that same key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using BayatGames.SaveGameFree;

public class EnableSlider_Management : MonoBehaviour
{
    [SerializeField] Slider enable_Slider ;
    [SerializeField] TextMeshProUGUI enable_Txt ;
    public int value { get; private set; }
    string name = "";

    void Start()
    {
        // A range of 0 to 1 with whole numbers makes the slider an on/off switch.
        enable_Slider.minValue = 0;
        enable_Slider.maxValue = 1;
        enable_Slider.wholeNumbers = true;
    }

    public void Slider_Init(string name)
    {
        this.name = name;
        //値を取得する
        value = SaveGame.Load<int>(this.name,0);

        //スライダーに反映
        enable_Slider.value = value;

        if (value == 1) {
            enable_Txt.text = "On";
        }
        else
        {
            enable_Txt.text = "Off";
        }


    }

    //スライダーが動かされた時、テキストを更新する
    public void Slider_ValueChange()
    {
        if (enable_Slider.value == 1)
        {
            enable_Txt.text = "On";
        }
        else
        {
            enable_Txt.text = "Off";
        }

        value = (int)enable_Slider.value ;
        // The key is set only by Slider_Init, so saving relies on that call having run first.
        SaveGame.Save(name, value);

        Debug.Log("Enable slider Value Change");
    }
}
