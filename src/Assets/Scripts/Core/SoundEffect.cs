using System;
using UnityEngine;

/// <summary>
/// A sound effect plus its volume, which can be played on an audio source.
/// </summary>
public struct SoundEffect
{
    AudioClip clip;
    public float volumeAdjustDb { get; private set; }
    /// <summary>
    /// Plays this SoundEffect on the given AudioSource.
    /// </summary>
    /// <param name="audioSource">The source to play the sound effect on.</param>
    /// <param name="volumeAdjustDb">The extra volume adjustment to apply to this clip for this play event..</param>
    public void play(AudioSource audioSource, float volumeAdjustDb = 0f)
    {
        audioSource.clip = this.clip;

        // Decibel adjustments add, which multiplies the linear gains: a stored -20 dB plus -6 dB
        // here gives -26 dB, about 0.05 volume.
        float combinedAdjust = this.volumeAdjustDb + volumeAdjustDb;
        // Anything at or below -60 dB (0.001 linear) is set to exactly zero.
        if(combinedAdjust <= -60f)
        {
            audioSource.volume = 0f;
        }
        else
        {
            audioSource.volume = decibelToLinear(combinedAdjust);
        }
        audioSource.Play();
    }
    /// <summary>
    /// Static SoundEffect construction function. Loads a SoundEffect from Resources.
    /// 
    /// Example: 
    /// load("footstep01", -20);
    /// </summary>
    /// <param name="name">The relative path of the SoundEffect sample, including filename, within Assets/Resources/Sound/.</param>
    /// <param name="volumeAdjustDb">A decibel adjustment 20 log10(v) to the decibel volume of the SoundEffect sample before other playtime adjustments are applied.</param>
    public static SoundEffect load(string name, float volumeAdjustDb)
    {
        AudioClip clip = Resources.Load<AudioClip>("Sound/"+name);
        SUtil.ReleaseAssert(clip != null, "");
        return new SoundEffect() { clip = clip, volumeAdjustDb = volumeAdjustDb };
    }
    public static float linearToDecibel(float linear)
    {
        // A linear value of zero gives negative infinity; 0.1 gives -20 dB.
        return 20.0f * MathF.Log10(linear);
    }
    public static float decibelToLinear(float decibel)
    {
        // Example: -20 dB gives 0.1, and 0 dB gives full volume 1.
        return MathF.Pow(10, decibel/20.0f);
    }
}
