using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A class to handle SoundEffect logic.
///
/// Contains a dictionary of the preloaded SoundEffects.
/// 
/// Recycles a pool of AudioSources efficiently.
/// 
/// Handles positional versus 2D AudioSource creation and handling.
/// </summary>
public class SoundEffectManager
{
    /// <summary>
    /// The free list consists of gameObjects (with AudioSources) that are not currently used in any way.
    /// </summary>
    List<AudioSource> freeList = new List<AudioSource>();
    /// <summary>
    /// The lives list consists of all AudioSource GameObjects that are currently active.
    /// When an AudioSource stops making sound, it is returned to the free list.
    /// </summary>
    List<AudioSource> liveList = new List<AudioSource>();
    /// <summary>
    /// A dictionary of all the preloaded SoundEffects. 
    /// </summary>
    Dictionary<string, SoundEffect> soundEffects = new Dictionary<string, SoundEffect>();
    /// <summary>
    /// SoundEffectManager constructor.
    /// 
    /// Instantiates sound effects.
    /// </summary>
    public SoundEffectManager()
    {
        preload("Back", -20f);
        preload("Delete", -15f);
        preload("Ping", -18f);
        preload("PlacePipe", 0f);
        // Loads footstep00 through footstep09.
        for(int i = 0; i < 10; i++)
        {
            preload("footstep0" + i, -25f);
        }
    }
    /// <summary>
    /// Play a sound effect once. It will stop when completed.
    /// </summary>
    /// <param name="name">The identifier of the SoundEffect to play.</param>
    /// <param name="position">The world position of the generated AudioSource. If null, the AudioSource is 2D.</param>
    public void playOnce(string name, Vector3? position = null)
    {
        // Throws KeyNotFoundException for a name that was never preloaded.
        SoundEffect soundEffect =  soundEffects[name];
        AudioSource source = null;
        if(freeList.Count > 0)
        {
            // Takes from the end so the removal shifts nothing.
            source = freeList[freeList.Count-1];
            freeList.RemoveAt(freeList.Count-1);
        }
        else
        {
            GameObject gameObject = new GameObject("AudioSource");
            source = gameObject.AddComponent<AudioSource>();
        }
        liveList.Add(source);
        source.gameObject.SetActive(true);
        source.transform.parent = PiperMain.p.game.liveListObject.transform;
        if(position != null)
        {
            source.gameObject.transform.position = position.Value;
            source.spatialBlend = 1f; // 3D
        }
        else
        {
            // Position is reset for 2D playback so a reused source does not keep an old world
            // position.
            source.gameObject.transform.position = Vector3.zero;
            source.spatialBlend = 0f; // 2D
        }
        soundEffect.play(source);
    }
    /// <summary>
    /// Call every game tick. Checks if any AudioSources have stopped playing in order to return them to the free list.
    /// </summary>
    public void doUpdate()
    {
        int i = 0;
        // The index advances only when nothing is removed, since RemoveAt shifts the next element
        // into slot i.
        while(i < liveList.Count)
        {
            if(liveList[i].isPlaying)
            {
                i++;
            }
            else
            {
                AudioSource source = liveList[i];
                liveList.RemoveAt(i);
                freeList.Add(source);
                source.transform.parent = PiperMain.p.game.freeListObject.transform;
                // Stopped sources are parked under freeListObject and deactivated until playOnce
                // reuses them.
                source.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Shortcut function to wrap loading a SoundEffect into the Dictionary.
    /// </summary>
    private void preload(string name, float volumeAdjustDb)
    {
        soundEffects[name] = SoundEffect.load(name, volumeAdjustDb);
    }
}
