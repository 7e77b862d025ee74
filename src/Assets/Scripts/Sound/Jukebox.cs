/*
 * Keeps a single music player: the first Jukebox to start becomes ST and any later copy destroys
 * its object. NextTrack plays Tracks in a cycle.
 */
using UnityEngine;

public class Jukebox : MonoBehaviour
{
    public static Jukebox ST;

    public AudioClip[] Tracks;
    int currentTrack = -1;

    void Start()
    {
        if (ST == null)
        {
            ST = this;
        }
        else if (ST != this)
        {
            Destroy(gameObject);
        }
    }

    public void NextTrack()
    {
        // Starting from -1, the first call plays Tracks[0]; with two tracks the calls go 0, 1, 0,
        // 1.
        currentTrack = (currentTrack + 1) % Tracks.Length;
        AudioSource audioSource = GetComponent<AudioSource>();
        audioSource.clip = Tracks[currentTrack];
        audioSource.Play();
    }
}
