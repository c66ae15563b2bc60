/*
 * Sets this object's AudioSource clip for the active scene from Selected_BGM.SetAudioClip on
 * Awake, and exposes play and stop.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using BayatGames.SaveGameFree;

/// <summary>
/// シーンが切り替わるとオーディオクリップ切り替える
/// </summary>

public class SetBGM : MonoBehaviour
{
    private AudioSource audiosource;

    public void Awake()
    {
        audiosource = GetComponent<AudioSource>();

        AudioChange();
    }

    /// <summary>
    /// シーン切り替わったらBGMを変える
    /// </summary>
    public void AudioChange()
    {
        Scene s = SceneManager.GetActiveScene();
        var sceneNumber = s.buildIndex;

        // Uses the scene's build index, so Selected_BGM's static lists must already be filled.
        audiosource.clip = Selected_BGM.SetAudioClip(sceneNumber);

        if (audiosource.clip == null)
            Debug.Log("Audio_null");
    }

    public void AudioPlay() => audiosource.Play();
    public void AudioStop() => audiosource.Stop();
}
