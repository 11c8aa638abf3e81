/*
 * Holds the menu, main and end-of-round music clips in one object that survives scene loads and is
 * reached through singleton.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    public static MusicManager singleton;
    public AudioClip[] menuTheme;
    public AudioClip[] mainTheme;
    public AudioClip endRoundTheme;

    void Awake()
    {
        singleton = this;
        DontDestroyOnLoad(gameObject);
    }
}
