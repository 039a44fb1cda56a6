/*
 * Plays background music and sound effects through two audio sources, loading effect clips from
 * Resources on first use and caching them by enum value. Mute and toggle calls save the on/off
 * state to PreferenceManager and raise static events carrying the muted flag, so the UI can
 * follow. Effects play only while the saved SFX setting is on.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance = null;
    public AudioSource musicSource;
    public AudioSource sfxSource;

    [Range(0f, 1f)]
    public float musicVolume;

    [Range(0f, 1f)]
    public float sfxVolume;

    public delegate void OnToggle(bool muted);

    public static OnToggle onMusicToggleEvent;
    public static OnToggle onFXToggleEvent;

    private AudioClip currentClip;
    /// <summary>
    /// Caches each clip after one Resources lookup, null results included, so a missing clip is not
    /// searched for again.
    /// </summary>
    private Dictionary<AudioClips, AudioClip> audioClipsMap = new Dictionary<AudioClips, AudioClip>();

    protected SoundManager() { }

    // Use this for initialization
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        // Copies the inspector volumes to the sources; the music source ignores the global
        // listener volume.
        musicSource.volume = musicVolume;
        sfxSource.volume = sfxVolume;
        musicSource.ignoreListenerVolume = true;
    }

    void Start()
    {
        if (PreferenceManager.isMusicEnabled)
        {
            UpdateSFXVolume();
            PlayBGMusic();
            Debug.Log("Playing Music "+musicVolume);
        }
    }

    void UpdateSFXVolume()
    {
        AudioListener.volume = musicVolume;
    }

    public void PlaySound(AudioClips clipName)
    {
        PlaySound(LoadAudioClipWithName(clipName));
    }

    public void PlayOneShot(AudioClips clipName)
    {    
        PlayOneShot(LoadAudioClipWithName(clipName));
    }

    public void PlayOneShot(AudioClips clipName,float volume)
    {
        PlayOneShot(LoadAudioClipWithName(clipName),volume);
    }

    /// <summary>
    /// Plays over whatever is already sounding, at half volume when called with only a clip name.
    /// </summary>
    void PlayOneShot(AudioClip clip, float volume = 0.5f)
    {
        if (sfxSource != null && clip != null && PreferenceManager.isSFXEnabled)
        {
            sfxSource.ignoreListenerVolume = true;
            sfxSource.PlayOneShot(clip, volume);
        }
    }

    public void StopAllSFX()
    {
        sfxSource.Stop();
    }

    /// <summary>
    /// Replaces the source's clip, which cuts off any sound started here earlier.
    /// </summary>
    void PlaySound(AudioClip clip)
    {
        if (sfxSource != null && clip != null && PreferenceManager.isSFXEnabled)
        {
            sfxSource.ignoreListenerVolume = true;
            sfxSource.clip = clip;
            sfxSource.Play();
        }
    }

    AudioClip LoadAudioClipWithName(AudioClips clipName)
    {
        AudioClip clip = null;
        if (!audioClipsMap.ContainsKey(clipName))
        {
           // Loads from a Resources folder named SFXClips, using the enum name as the file name.
           clip = (AudioClip)Resources.Load("SFXClips/" + clipName);
            audioClipsMap.Add(clipName, clip);
        }
        else
        {
            audioClipsMap.TryGetValue(clipName, out clip);
        }

        return clip;
    }

    public void MuteMusic()
    {
        PreferenceManager.isMusicEnabled = false;
        musicSource.mute = true;
        if (onMusicToggleEvent != null)
        {
            onMusicToggleEvent(true);
        }
    }

    public void UnMuteMusic()
    {
        PreferenceManager.isMusicEnabled = true;
        musicSource.mute = false;
        // Starts playback only if the music is not already playing, so unmuting resumes the track
        // rather than restarting it.
        if (!musicSource.isPlaying)
        {
            PlayBGMusic();
        }
        if (onMusicToggleEvent != null)
        {
            onMusicToggleEvent(false);
        }
    }

    public void MuteSFX()
    {
        sfxSource.mute = true;
        PreferenceManager.isSFXEnabled = false;
        if (onFXToggleEvent != null)
        {
            onFXToggleEvent(true);
        }
    }

    public void UnMuteSFX()
    {
        sfxSource.mute = false;
        PreferenceManager.isSFXEnabled = true;
        if (onFXToggleEvent != null)
        {
            onFXToggleEvent(false);
        }
    }

    void PlayBGMusic()
    {
        if (PreferenceManager.isMusicEnabled)
            musicSource.Play();
    }

    /// <summary>
    /// Chooses the action from the saved setting, not from the source's mute flag.
    /// </summary>
    public void ToggleMusic()
    {
        if (PreferenceManager.isMusicEnabled)
        {
            MuteMusic();
        }
        else
        {
            UnMuteMusic();
        }
    }

    public void ToggleFX()
    {
        if (PreferenceManager.isSFXEnabled)
        {
            MuteSFX();
        }
        else
        {
            UnMuteSFX();
        }
    }
}
