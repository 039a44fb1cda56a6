// Stand-in for Unity's engine (UnityEngine): audio clips and sources; a source prints each clip it plays.
using System;
using System.IO;

namespace UnityEngine;

public class AudioClip : Object
{
    public float length { get; }
    internal AudioClip(string name, float length) { this.name = name; this.length = length; }

    /// <summary>A blank clip of that many samples (a scene's own clip asset, such as the background music).</summary>
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip(name, (float)lengthSamples / frequency);

    /// <summary>Seconds of sound in a WAV file (0 when it can't be read).</summary>
    internal static float WavLength(string path)
    {
        try
        {
            byte[] b = File.ReadAllBytes(path);
            for (int o = 12; o + 8 <= b.Length; o += 8 + BitConverter.ToInt32(b, o + 4))
                if (b[o] == 'd' && b[o + 1] == 'a' && b[o + 2] == 't' && b[o + 3] == 'a')
                    return (float)BitConverter.ToInt32(b, o + 4) / BitConverter.ToInt32(b, 28);
        }
        catch (Exception) { }
        return 0f;
    }
}

public class AudioListener : Behaviour
{
    public static float volume { get; set; } = 1f;
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public float volume = 1f;
    public bool mute, loop, ignoreListenerVolume;
    double startedAt;
    bool playing;

    /// <summary>From Play until the clip's length has passed (always while looping), until Stop.</summary>
    public bool isPlaying => playing && clip != null && (loop || Time.timeAsDouble <= startedAt + clip.length);

    public void Play()
    {
        if (clip == null || !Playable()) return;
        playing = true;
        startedAt = Time.timeAsDouble;
        Report(clip);
    }
    public void PlayOneShot(AudioClip c, float volumeScale = 1f) { if (c != null && Playable()) Report(c); }
    public void Stop() => playing = false;

    bool Playable()
    {
        if (!isActiveAndEnabled) Debug.LogWarning("Can not play a disabled audio source");
        return isActiveAndEnabled;
    }
    void Report(AudioClip c) => Console.WriteLine("[audio] play " + c.name + (mute ? " (muted)" : ""));
}
