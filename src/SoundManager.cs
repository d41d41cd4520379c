using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sound clips "sfx/" + name at Volume (0 to 1) through AudioSources on an object kept
/// across scene loads, so a sound goes on playing when the scene changes.
/// </summary>
public static class SoundManager
{
    public static float Volume = 1.0f;

    private static GameObject sObject;
    private static List<AudioSource> sSources;

    public static void playSound(string name)
    {
        if (sObject == null)
        {
            sObject = new GameObject("sound_manager");
            Object.DontDestroyOnLoad(sObject);
            sSources = new List<AudioSource>();
        }
        // A source still playing is left alone, so sounds overlap.
        AudioSource source = sSources.Find(s => !s.isPlaying);
        if (source == null)
        {
            source = sObject.AddComponent<AudioSource>();
            sSources.Add(source);
        }
        source.clip = Resources.Load("sfx/" + name) as AudioClip;
        source.volume = Volume;
        source.Play();
    }
}
