using UnityEngine;

public static class SoundEffectPlayer
{
    /// <summary>
    /// Plays the clip of that name from Resources at a position
    /// </summary>
    public static void PlaySoundHere(string sound, Vector3 position)
    {
        AudioSource.PlayClipAtPoint(Resources.Load<AudioClip>(sound), position);
    }

    public static void PlaySoundHere(string sound, Transform at)
    {
        PlaySoundHere(sound, at.position);
    }
}
