/*
 * Plays the game's sounds for any caller through the static Instance set in Awake. Aooga has an
 * AudioSource of its own, so it alone can be paused, as GameBoard does on game over. Every other
 * clip plays once through Source.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;
    public AudioSource Source;
    public AudioSource Aooga;
    public AudioClip XCombo;
    public AudioClip XJura;
    public AudioClip XSuper;
    public AudioClip Boom;
    public AudioClip BoomFail;

    void Awake()
    {
        Instance = this;
    }

    public void PlayAooga()
    {
        Aooga.Play();
    }

    public void PauseAooga()
    {
        Aooga.Pause();
    }

    public void PlayXCombo()
    {
        Source.PlayOneShot(XCombo);
    }

    public void PlayXJura()
    {
        Source.PlayOneShot(XJura);
    }

    public void PlayXSuper()
    {
        Source.PlayOneShot(XSuper);
    }

    public void PlaySoundBoom()
    {
        Source.PlayOneShot(Boom);
    }

    public void PlaySoundBoomFail()
    {
        Source.PlayOneShot(BoomFail);
    }
}
