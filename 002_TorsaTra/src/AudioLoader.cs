/*
 * Loads this scene's AudioConfig into AudioManager at Start, unless no manager exists or the scene
 * already has one.
 */
using Script.Audio;
using UnityEngine;

public class AudioLoader : MonoBehaviour
{
    public AudioConfig audioConfig;

    void Start()
    {
        if (AudioManager.Instance == null) return;
        if (AudioManager.Instance.HasSceneConfig(gameObject.scene.name)) return;
        AudioManager.Instance.LoadAudioConfig(audioConfig);
    }
}
