using System.Collections;
using System.IO;
using UnityEngine;

// The game's music player, a wrapper over the native Superpowered player. The native player is a device the game
// cannot have here, so the wrapper plays the opened song through an AudioSource: positions are seconds of song time,
// the speed is the tempo rate, the volume is music on (1) / off (0) times the song's own songVolume (0..1).
// Nothing decodes the mp3 here: the opened song plays as the engine's blank clip named after it (Songs/<name>).
public class SuperpoweredSDK : MonoBehaviour
{
    public static SuperpoweredSDK Instance;

    AudioSource source;
    float volume = 1f;
    float _songVolume = 1f;
    float fade = 1f;
    Coroutine fading;

    public float songVolume
    {
        get { return _songVolume; }
        set { _songVolume = value; ApplyVolume(); }
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(this);
            return;
        }
        source = gameObject.AddComponent<AudioSource>();
        source.loop = false;
    }

    // Opens a song file, stopped at its start.
    public bool Open(string path)
    {
        PauseMusic();
        source.Stop();
        source.pitch = 1f;
        if (!File.Exists(path))
        {
            Debug.LogError("SuperpoweredSDK: no song file " + path);
            source.clip = null;
            return false;
        }
        source.clip = Resources.Load<AudioClip>("Songs/" + Path.GetFileNameWithoutExtension(path));
        source.time = 0;
        Debug.Log("SuperpoweredSDK: opened " + path);
        return true;
    }

    public bool IsPlaying()
    {
        return source.isPlaying;
    }

    // Plays from the current position, fading in over the given seconds.
    public void SmoothPlay(float seconds)
    {
        if (source.clip == null)
        {
            Debug.LogWarning("SuperpoweredSDK: no song open");
            return;
        }
        StopFading();
        if (!source.isPlaying)
        {
            float position = source.time;
            fade = 0;
            ApplyVolume();
            source.Play();
            source.time = position;
        }
        fading = StartCoroutine(Fade(1f, seconds, false));
    }

    // Fades out over the given seconds, then pauses where the song is.
    public void SmoothStop(float seconds)
    {
        if (!source.isPlaying)
        {
            return;
        }
        StopFading();
        if (seconds <= 0)
        {
            PauseMusic();
            return;
        }
        fading = StartCoroutine(Fade(0f, seconds, true));
    }

    public void PauseMusic()
    {
        StopFading();
        source.Pause();
        fade = 1f;
        ApplyVolume();
    }

    public float GetPosition()
    {
        return source.time;
    }

    // Seeks to the given second of the song; andStop leaves the song paused there.
    public void SetPosition(float seconds, bool andStop = false)
    {
        if (andStop)
        {
            PauseMusic();
        }
        source.time = Mathf.Max(0f, seconds);
    }

    public void SetSpeed(float rate)
    {
        source.pitch = rate;
    }

    public void SetVolume(float value)
    {
        volume = value;
        ApplyVolume();
    }

    public float GetVolume()
    {
        return volume;
    }

    void ApplyVolume()
    {
        if (source != null)
        {
            source.volume = volume * _songVolume * fade;
        }
    }

    void StopFading()
    {
        if (fading != null)
        {
            StopCoroutine(fading);
            fading = null;
        }
    }

    IEnumerator Fade(float to, float seconds, bool pauseAtEnd)
    {
        float from = fade;
        float start = Time.realtimeSinceStartup;
        while (seconds > 0 && Time.realtimeSinceStartup - start < seconds)
        {
            fade = Mathf.Lerp(from, to, (Time.realtimeSinceStartup - start) / seconds);
            ApplyVolume();
            yield return null;
        }
        fade = to;
        ApplyVolume();
        fading = null;
        if (pauseAtEnd)
        {
            PauseMusic();
        }
    }
}
