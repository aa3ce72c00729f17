/*
 * Plays effects through one AudioSource on a persistent object, loading each clip from Resources
 * on first use and caching it. Later copies remove only their component. A soundVolume of zero or
 * below skips playback before anything loads.
 */
using System.Collections.Generic;
using UnityEngine;

// Plays the game's sound effects (Resources/Sounds/<SoundKey>) at the effects volume the settings choose.
public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    public float soundVolume = 0.3f;

    AudioSource source;
    readonly Dictionary<SoundKey, AudioClip> clips = new Dictionary<SoundKey, AudioClip>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(this);
            return;
        }
        source = gameObject.AddComponent<AudioSource>();
    }

    public void Play(SoundKey key)
    {
        if (soundVolume <= 0)
        {
            return;
        }
        AudioClip clip;
        if (!clips.TryGetValue(key, out clip))
        {
            clip = Resources.Load<AudioClip>("Sounds/" + key);
            // A missing clip is cached as null too, so it is not loaded again and each later play
            // logs the warning.
            clips[key] = clip;
        }
        if (clip == null)
        {
            Debug.LogWarning("SoundManager: no sound " + key);
            return;
        }
        source.PlayOneShot(clip, soundVolume);
    }
}
