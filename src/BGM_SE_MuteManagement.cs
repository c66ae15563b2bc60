/*
 * Shows the mute state held by AudioSetting_Canvas on a toggle button's sprite. Start copies the
 * serialized sound, button image and sprites into static fields, so the static MuteStateChange and
 * MuteStateImageCheck work without an instance. A click plays the select sound, calls
 * AudioSetting_Canvas.MixerChange, waits two frame ends, then shows muteState_Sprite[num_static].
 */
using BayatGames.SaveGameFree;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

/// <summary>
/// BGM・SEのミュート状態を切り替え、ボタン画像に反映する
/// </summary>
public class BGM_SE_MuteManagement : MonoBehaviour
{
    [SerializeField] AudioSource selectSE;

    [SerializeField] Button muteState_Button;
    [SerializeField] Sprite[] muteState_Sprite;

    static AudioSource staticSlectSE_AudioSource;

    static Image staticMuteState_Image;
    
    static Sprite[] staticmuteState_Sprite;

    IEnumerator Start()
    {
        muteState_Button.onClick.AddListener(() => StartCoroutine(MuteStateChange()));
        staticSlectSE_AudioSource = selectSE;

        staticMuteState_Image = muteState_Button.GetComponent<Image>();
        staticmuteState_Sprite = muteState_Sprite;

        // The first refresh reads num_static only after a frame end, 0.1 seconds and another frame
        // end.
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.1f);
        yield return new WaitForEndOfFrame();

        MuteStateImageCheck();
    }


    public static IEnumerator MuteStateChange()
    {
        staticSlectSE_AudioSource.Play();
        AudioSetting_Canvas.MixerChange();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        MuteStateImageCheck();
    }

    public static void MuteStateImageCheck()
    {
        // num_static must be a valid index into the sprite array.
        staticMuteState_Image.sprite = staticmuteState_Sprite[AudioSetting_Canvas.num_static];
        Debug.Log("AudioSetting_Canvas.num_static::" + AudioSetting_Canvas.num_static);
    }
}
