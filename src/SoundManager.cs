using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the sound clips "sfx/" + name at Volume (0 to 1) through AudioSources on an object kept
/// across scene loads, so a sound goes on playing when the scene changes.
/// </summary>
public static class SoundManager
{
    public static float Volume = 1.0f;

    private static GameObject mObject;
    private static List<AudioSource> mSources;

    public static void playSound(string name)
    {
        if (mObject == null)
        {
            mObject = new GameObject("sound_manager");
            Object.DontDestroyOnLoad(mObject);
            mSources = new List<AudioSource>();
        }
        // A source still playing is left alone, so sounds overlap.
        AudioSource source = mSources.Find(s => !s.isPlaying);
        if (source == null)
        {
            source = mObject.AddComponent<AudioSource>();
            mSources.Add(source);
        }
        source.clip = Resources.Load("sfx/" + name) as AudioClip;
        source.volume = Volume;
        source.Play();
    }
}
