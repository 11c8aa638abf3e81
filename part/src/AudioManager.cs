/*
 * Keeps one persistent object with two audio sources, so one-shot sounds can overlap freely while
 * music plays on its own source and each new track replaces the current one.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;
    public Transform playerT;
    AudioSource soundSource, musicSource;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        soundSource = gameObject.AddComponent<AudioSource>();
        musicSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlaySound2D(AudioClip clip)
    {
        soundSource.PlayOneShot(clip);
    }

    public void PlayMusic(AudioClip clip)
    {
        musicSource.clip = clip;
        musicSource.Play();
    }
}
