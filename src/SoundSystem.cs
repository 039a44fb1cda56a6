/*
 * Declares audio clips, an audio source, a mute flag and on/off sprites for a sound toggle; the
 * class holds only fields and no behavior.
 */
using UnityEngine;

public class SoundSystem : MonoBehaviour {

    AudioClip[] list;
    private AudioSource mySource;
    public AudioClip goodBingoSound;
    public AudioClip winSound;
    public AudioClip buttonClickSound;
    public AudioClip cardsSelectSound;

    bool isMuted = false;
    public AudioSource refBgAudioSource;
    public UI2DSprite refToSoundSprite;
    public Sprite SoundOnSprite;
    public Sprite SoundOffSprite;
}
