/*
 * Drives an audio settings panel. Each volume panel gets a slider, a numeric label and a level
 * icon. Its value becomes a decibel level on an exposed AudioMixer parameter and is saved with
 * SaveGameFree under "AUDIO_PROFILE_" plus the mixer name. Start builds one AudioSetting per panel
 * and copies inspector fields into statics, which the nested classes and the static MixerChange
 * rely on, so Start must run first. NumCheck packs the two mute flags into num_static, and
 * MixerChange steps that value through a four-state BGM/SE mute cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using TMPro;
using BayatGames.SaveGameFree;
using UnityEngine.SceneManagement;

public class AudioSetting_Canvas : MonoBehaviour
{
    [SerializeField] GameObject backbutton;
    [SerializeField] GameObject audiosettingbutton;
    [SerializeField] GameObject base_panel;
    /// <summary>
    /// One panel per mixer channel. Index i pairs with mix_name[i], so mix_name needs at least as
    /// many entries. NumCheck and MixerChange read indexes 0 and 1, so at least two panels are
    /// needed.
    /// </summary>
    [SerializeField] GameObject[] volume_panels;

    [SerializeField] AudioMixer aud_mixer;
    /// <summary>
    /// Level icons picked by VolumeImage_Change; four entries are needed, from lowest (0) to
    /// loudest (3).
    /// </summary>
    [SerializeField] Sprite[] vol_images; // 0 ~ 3
    [SerializeField] string[] mix_name; // BGM:0 SE:1

    /// <summary>
    /// Statics filled in Start so the nested classes and the static MixerChange can reach panel
    /// state, sprites and mixer without a canvas instance; they hold whatever the most recent Start
    /// set.
    /// </summary>
    static AudioSetting[] audiosetting;
    static Sprite[] volumeimages;
    static AudioMixer audiomixer;
    static string[] mixName_static;
    /// <summary>
    /// Packed mute state: 0 neither muted, 1 only BGM (index 0) muted, 2 only SE (index 1) muted, 3
    /// both muted.
    /// </summary>
    public static int num_static; //bgm,se update
    /// <summary>
    /// Stays false until every AudioSetting is built, so ValueChange ignores calls that arrive
    /// while the array is still being filled.
    /// </summary>
    bool complete = false;

    /// <summary>
    /// Per-channel controller binding one panel's widgets to its saved AudioProfile and to the
    /// mixer parameter named by that profile.
    /// </summary>
    private class AudioSetting : AudioSetting_Canvas
    {
        private Slider slider { get; set; }
        private TextMeshProUGUI text_tmp {  get; set; }
        private Image volume_image { get; set; }
        public AudioProfile ap { get; set; }
        public int my_number { get; private set; }
        private const string audioprofile = "AUDIO_PROFILE_";
        float min = -80;
        float max = 20;
        float center;


        //Constractor
        public AudioSetting(GameObject object_, int number,string name_ap)
        {
            slider = object_.GetComponentInChildren<Slider>();
            // Takes the second TextMeshProUGUI and the second Image found in the panel's
            // hierarchy, so the panel layout must keep them in that order.
            text_tmp = object_.GetComponentsInChildren<TextMeshProUGUI>()[1];
            volume_image = object_.GetComponentsInChildren<Image>()[1];
            my_number = number;
            //save ->>
            if(SaveGame.Load<AudioProfile>(audioprofile + name_ap) == null)
            {
                ap = new AudioProfile(name_ap,slider.value,false);

                SaveGame.Save(audioprofile + ap.mixer_name, ap);
            }
            else
            {
                ap = SaveGame.Load<AudioProfile>(audioprofile + name_ap);
                // loaded value is setted.
                this.slider.value = ap.mixer_volume;
            }

            // A muted profile shows 0 on the slider while mixer_volume keeps the stored level for
            // unmuting.
            if(ap.mixer_mute == true)
            {
                slider.value = 0;
            }

            // Refreshes the label and icon and, through MixerValue_Change, applies the loaded
            // state to the mixer.
            VolumeImage_Change(slider.value);
        }
        public void Slider_ValueChange()
        {
            Debug.Log("Slider_Change");
            
                // if true , MixerValue is 0.
            if (!ap.mixer_mute)
            {
                ap.volume_change(slider.value);
            }
            SaveGame.Save(audioprofile + ap.mixer_name, ap);
            VolumeImage_Change(slider.value);

        }
        public void Slider_ValueChange_Button(bool up)
        {
            // Steps by 10 slider units; Unity's Slider clamps the value to its own min and max.
            if (up) { slider.value += 10; }
            else { slider.value -= 10; }
        }
        public void Slider_Mute()
        {
            Debug.Log("Mute_" + ap.mixer_mute.ToString());
            // Toggles mute. The flag flips before the slider moves, so a Slider_ValueChange
            // triggered by that move sees the new state: muting leaves mixer_volume intact, and
            // unmuting restores it to the slider.
            if (!ap.mixer_mute)
            {
                ap.flag_change(true);
                this.slider.value = 0;
            }
            else
            {
                ap.flag_change(false);
                this.slider.value = ap.mixer_volume;
            }
            SaveGame.Save(audioprofile + ap.mixer_name, ap);
            VolumeImage_Change(slider.value);
        }
        public void VolumeImage_Change(float value)
        {
            text_tmp.text = value.ToString("F0");
            // Icon thresholds on the 0–100 scale the mixer maths assumes. For example, 50 is above
            // 33.3 and gets sprite 2, while 0.5 is below 0.8 and gets sprite 0. The label shows
            // the value rounded to a whole number.
            if(value > 66.6f)
            {
                this.volume_image.sprite = volumeimages[3];
            }
            else if(value > 33.3f)
            {
                this.volume_image.sprite = volumeimages[2];
            }
            else if(value >= 0.8f)
            {
                this.volume_image.sprite = volumeimages[1];
            }
            else
            {
                this.volume_image.sprite = volumeimages[0];
            }

            // Every visual refresh also pushes the level to the mixer.
            MixerValue_Change();
        }
        public void MixerValue_Change()
        {
            //change Slider to Mixer Value; while muted, MixerValue is 0.
            var v = ap.mixer_mute ? 0 : slider.value / 100;
            // Maps 0–1 to decibels with a square-root curve: 1 gives 0 dB, 0.25 gives
            // sqrt(0.25)*80-80 = -40 dB, and 0 gives -80 dB.
            var vb = Mathf.Sqrt(v) * 80 - 80;

            Debug.Log("set_value" + v.ToString());
            // SetFloat returns false when the mixer has no exposed parameter of that name; on
            // failure one retry is made and its result is only logged.
            var flag = audiomixer.SetFloat(ap.mixer_name, vb);

            if (flag)
            {
                Debug.Log("set_Float:" + flag.ToString());
                return;
            }

            Debug.Log("set_Float:" + flag.ToString());
            flag = audiomixer.SetFloat(ap.mixer_name, vb);
            Debug.Log("re_set_Float:" + flag.ToString());

        }
    }

    /// <summary>
    /// Saved per-channel state. mixer_name is both the exposed mixer parameter and the save key
    /// suffix, mixer_volume is the last unmuted slider value, and mixer_mute is the mute flag.
    /// </summary>
    private class AudioProfile
    {
        public string mixer_name { get; private set; }
        public float mixer_volume { get; private set; }
        public bool mixer_mute { get; private set; }

        //only Mixer Name
        public AudioProfile(string mixer_name)
        {
            this.mixer_name = mixer_name;
        }
        public AudioProfile(string mixer_name,float mixer_volume, bool mixer_mute)
        {
            this.mixer_name = mixer_name;
            this.mixer_volume = mixer_volume;
            this.mixer_mute = mixer_mute;
        }
        public void volume_change(float value)
        {
            mixer_volume = value;
        }
        public void flag_change(bool value)
        {
            mixer_mute = value;
        }
    }
    private void Start()
    {
        // Statics are set before any AudioSetting is built because the constructors reach
        // VolumeImage_Change and MixerValue_Change, which read volumeimages and audiomixer.
        mixName_static = mix_name;
        volumeimages = vol_images;
        audiomixer = aud_mixer;

        var length = volume_panels.Length;

        audiosetting = new AudioSetting[length];
        for (int i = 0; i <length; i++)
        {
            audiosetting[i] = new AudioSetting(volume_panels[i], i, mix_name[i]);
        }

        complete = true;

        // Mute flags are read only after the end of the frame, and num_static is derived from them
        // there.
        StartCoroutine(NumCheck());
    }

    /// <summary>
    /// Call for Flag
    /// </summary>
    IEnumerator NumCheck()
    {
        yield return new WaitForEndOfFrame();
        if (audiosetting[0].ap.mixer_mute == true)
        {
            if (audiosetting[1].ap.mixer_mute == true)
            {
                num_static = 3;
            }
            else
            {
                num_static = 1;
            }
        }
        else if (audiosetting[1].ap.mixer_mute == true)
        {
            num_static = 2;
        }
        else
        {
            num_static = 0;
        }

        // A second frame-end wait comes before the mute-icon check in BGM_SE_MuteManagement, which
        // therefore runs after num_static has been set.
        yield return new WaitForEndOfFrame();
        BGM_SE_MuteManagement.MuteStateImageCheck();
    }
    /// <summary>
    /// Advances the mute cycle 0→1→2→3→0 and applies the target state. In scene build index 0 it
    /// uses the live panels. Elsewhere it loads each saved profile, sets its flag, writes the mixer
    /// and saves, without touching panel objects. It depends on Start having filled the statics.
    /// </summary>
    public static void MixerChange()
    {
        string str = "AUDIO_PROFILE_";
        float vol = 0;
        if (num_static == 0)
        {
            //シーンが変わる際の対処 => titleシーンの場合は全部ーDemo
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                // Each flag is first set to the opposite of the target, so the following
                // Slider_Mute toggle lands on the target whatever the current state. Here BGM ends
                // muted and SE unmuted, matching state 1.
                audiosetting[0].ap.flag_change(false);
                audiosetting[1].ap.flag_change(true);
                audiosetting[0].Slider_Mute();
                audiosetting[1].Slider_Mute();
            }
            else
            {
                //bgm
                var bgm_Ap = SaveGame.Load<AudioProfile>(str + mixName_static[0]);
                bgm_Ap.flag_change(true);
                // vol is still 0 here, so BGM goes to sqrt(0)*80-80 = -80 dB, the muted level,
                // while its saved mixer_volume is left as is.
                var bgm_value = vol / 100;
                var bgm_vb = Mathf.Sqrt(bgm_value) * 80 - 80;
                Debug.Log("set_value" + bgm_value.ToString());
                var flag = audiomixer.SetFloat(bgm_Ap.mixer_name, bgm_vb);
                if (flag)
                {
                    Debug.Log("set_Float:" + flag.ToString());
                }
                else
                {
                    Debug.Log("set_Float:" + flag.ToString());
                    flag = audiomixer.SetFloat(bgm_Ap.mixer_name, bgm_vb);
                    Debug.Log("re_set_Float:" + flag.ToString());
                }
                SaveGame.Save(str + bgm_Ap.mixer_name, bgm_Ap);


                //se
                var se_Ap = SaveGame.Load<AudioProfile>(str + mixName_static[1]);
                // SE is unmuted at its stored level; for example 64 gives sqrt(0.64)*80-80 = -16
                // dB.
                var se_vol = se_Ap.mixer_volume;
                se_Ap.flag_change(false);
                var se_value = se_vol / 100;
                var se_vb = Mathf.Sqrt(se_value) * 80 - 80;
                Debug.Log("set_value" + se_value.ToString());
                var flag2 = audiomixer.SetFloat(se_Ap.mixer_name, se_vb);
                if (flag2)
                {
                    Debug.Log("set_Float:" + flag2.ToString());
                }
                else
                {
                    Debug.Log("set_Float:" + flag2.ToString());
                    flag2 = audiomixer.SetFloat(se_Ap.mixer_name, se_vb);
                    Debug.Log("re_set_Float:" + flag2.ToString());
                }
                SaveGame.Save(str + se_Ap.mixer_name, se_Ap);
            }

            // State 1 is recorded whichever scene branch ran.
            num_static = 1;
        }
        else if (num_static == 1)
        {
            //シーンが変わる際の対処 => titleシーンの場合は全部ーDemo
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                // Forces BGM unmuted and SE muted, matching state 2.
                audiosetting[0].ap.flag_change(true);
                audiosetting[1].ap.flag_change(false);
                audiosetting[0].Slider_Mute();
                audiosetting[1].Slider_Mute();
            }
            else
            {
                //BGM
                var bgm_Ap = SaveGame.Load<AudioProfile>(str + mixName_static[0]);
                vol = bgm_Ap.mixer_volume;
                bgm_Ap.flag_change(false);
                var bgm_value = vol / 100;
                var bgm_vb = Mathf.Sqrt(bgm_value) * 80 - 80;
                Debug.Log("set_value" + bgm_value.ToString());
                var flag = audiomixer.SetFloat(bgm_Ap.mixer_name, bgm_vb);
                if (flag)
                {
                    Debug.Log("set_Float:" + flag.ToString());
                }
                else
                {
                    Debug.Log("set_Float:" + flag.ToString());
                    flag = audiomixer.SetFloat(bgm_Ap.mixer_name, bgm_vb);
                    Debug.Log("re_set_Float:" + flag.ToString());
                }
                SaveGame.Save(str + bgm_Ap.mixer_name, bgm_Ap);

                //SE
                var se_Ap = SaveGame.Load<AudioProfile>(str + mixName_static[1]);
                // Muted SE is driven to -80 dB from a zero level.
                var se_vol = 0f;
                se_Ap.flag_change(true);
                var se_value = se_vol / 100;
                var se_vb = Mathf.Sqrt(se_value) * 80 - 80;
                Debug.Log("set_value" + se_value.ToString());
                var flag2 = audiomixer.SetFloat(se_Ap.mixer_name, se_vb);
                if (flag2)
                {
                    Debug.Log("set_Float:" + flag2.ToString());
                }
                else
                {
                    Debug.Log("set_Float:" + flag2.ToString());
                    flag2 = audiomixer.SetFloat(se_Ap.mixer_name, se_vb);
                    Debug.Log("re_set_Float:" + flag2.ToString());
                }
                SaveGame.Save(str + se_Ap.mixer_name, se_Ap);
            }
            num_static = 2;
        }
        else if (num_static == 2)
        {
            //シーンが変わる際の対処 => titleシーンの場合は全部ーDemo
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                // Both flags start false, so both toggles end muted, matching state 3.
                audiosetting[0].ap.flag_change(false);
                audiosetting[1].ap.flag_change(false);
                audiosetting[0].Slider_Mute();
                audiosetting[1].Slider_Mute();
            }
            else
            {
                //BGM
                var bgm_Ap = SaveGame.Load<AudioProfile>(str + mixName_static[0]);
                vol = 0;
                bgm_Ap.flag_change(true);
                var bgm_value = vol / 100;
                var bgm_vb = Mathf.Sqrt(bgm_value) * 80 - 80;
                Debug.Log("set_value" + bgm_value.ToString());
                var flag = audiomixer.SetFloat(bgm_Ap.mixer_name, bgm_vb);
                if (flag)
                {
                    Debug.Log("set_Float:" + flag.ToString());
                }
                else
                {
                    Debug.Log("set_Float:" + flag.ToString());
                    flag = audiomixer.SetFloat(bgm_Ap.mixer_name, bgm_vb);
                    Debug.Log("re_set_Float:" + flag.ToString());
                }
                SaveGame.Save(str + bgm_Ap.mixer_name, bgm_Ap);

                //SE
                var se_Ap = SaveGame.Load<AudioProfile>(str + mixName_static[1]);
                var se_vol = 0f;
                se_Ap.flag_change(true);
                var se_value = se_vol / 100;
                var se_vb = Mathf.Sqrt(se_value) * 80 - 80;
                Debug.Log("set_value" + se_value.ToString());
                var flag2 = audiomixer.SetFloat(se_Ap.mixer_name, se_vb);
                if (flag2)
                {
                    Debug.Log("set_Float:" + flag2.ToString());
                }
                else
                {
                    Debug.Log("set_Float:" + flag2.ToString());
                    flag2 = audiomixer.SetFloat(se_Ap.mixer_name, se_vb);
                    Debug.Log("re_set_Float:" + flag2.ToString());
                }
                SaveGame.Save(str + se_Ap.mixer_name, se_Ap);
            }
            num_static = 3;
        }
        else if (num_static == 3)
        {
            //シーンが変わる際の対処 => titleシーンの場合は全部ーDemo
            if (SceneManager.GetActiveScene().buildIndex == 0)
            {
                // Both flags start true, so both toggles end unmuted, returning to state 0.
                audiosetting[0].ap.flag_change(true);
                audiosetting[1].ap.flag_change(true);
                audiosetting[0].Slider_Mute();
                audiosetting[1].Slider_Mute();
            }
            else
            {
                //BGM
                var bgm_Ap = SaveGame.Load<AudioProfile>(str + mixName_static[0]);
                // Both channels come back at their stored levels.
                vol = bgm_Ap.mixer_volume;
                bgm_Ap.flag_change(false);
                var bgm_value = vol / 100;
                var bgm_vb = Mathf.Sqrt(bgm_value) * 80 - 80;
                Debug.Log("set_value" + bgm_value.ToString());
                var flag = audiomixer.SetFloat(bgm_Ap.mixer_name, bgm_vb);
                if (flag)
                {
                    Debug.Log("set_Float:" + flag.ToString());
                }
                else
                {
                    Debug.Log("set_Float:" + flag.ToString());
                    flag = audiomixer.SetFloat(bgm_Ap.mixer_name, bgm_vb);
                    Debug.Log("re_set_Float:" + flag.ToString());
                }
                SaveGame.Save(str + bgm_Ap.mixer_name, bgm_Ap);

                //SE
                var se_Ap = SaveGame.Load<AudioProfile>(str + mixName_static[1]);
                var se_vol = se_Ap.mixer_volume;
                se_Ap.flag_change(false);
                var se_value = se_vol / 100;
                var se_vb = Mathf.Sqrt(se_value) * 80 - 80;
                Debug.Log("set_value" + se_value.ToString());
                var flag2 = audiomixer.SetFloat(se_Ap.mixer_name, se_vb);
                if (flag2)
                {
                    Debug.Log("set_Float:" + flag2.ToString());
                }
                else
                {
                    Debug.Log("set_Float:" + flag2.ToString());
                    flag2 = audiomixer.SetFloat(se_Ap.mixer_name, se_vb);
                    Debug.Log("re_set_Float:" + flag2.ToString());
                }
                SaveGame.Save(str + se_Ap.mixer_name, se_Ap);
            }
            num_static = 0;
        }
        Debug.Log("num_static::" + num_static.ToString());
    }
    /// <summary>
    /// Forwards a slider change for panel num; num indexes audiosetting, so it must be below the
    /// panel count.
    /// </summary>
    public void ValueChange(int num)
    {
        if (complete)
        {
            Debug.Log("here");
            Debug.Log(audiosetting.Length);
            audiosetting[num].Slider_ValueChange();
        }
    }
    public void ValueDown_Button(int num)
    {
        audiosetting[num].Slider_ValueChange_Button(false);
    }
    public void ValueUp_Button(int num)
    {
        audiosetting[num].Slider_ValueChange_Button(true);
    }
    public void MuteButton(int num)
    {
        audiosetting[num].Slider_Mute();
    }
    public void BackButton_Push()
    {
        base_panel.SetActive(false);
        backbutton.SetActive(false);
        audiosettingbutton.SetActive(true);

        // Leaving the panel re-derives num_static, so mute toggles made there carry into the next
        // MixerChange step.
        StartCoroutine(NumCheck());
    }
    public void AudioSettingButton_Push()
    {
        base_panel.SetActive(true);
        backbutton.SetActive(true);
        audiosettingbutton.SetActive(false);
    }
}
