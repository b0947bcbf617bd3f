/*
 * Plays background music and a looping ambient bed on two Unity AudioSources, each placed under
 * the game's live list object. The constructor loads the tracks, starts the ambient loop and
 * starts the stopwatch. The owner then calls doUpdate every frame and calls setState to change
 * mode. PlayFirstTrack plays the first track, and when it ends the manager moves to Playing, which
 * waits a random silence before each random track. Volumes are kept in decibels: a track's base
 * level plus the shared volumeAdjustDb.
 */
using System.Diagnostics;
using UnityEngine;

namespace Piper;

public class MusicManager
{
    public enum MusicState
    {
        Stopped,
        PlayFirstTrack,
        Playing,
    }

    SoundEffect[] tracks;
    SoundEffect ambientTrack;
    AudioSource musicAudioSource;
    AudioSource ambientAudioSource;
    MusicState currentState;
    Stopwatch stopwatch = new();
    /// <summary>
    /// -1 means no next start time is scheduled.
    /// </summary>
    long nextStartTimeMs = -1;
    float volumeAdjustDb;

    float currentTrackBaseDb;
    
    public MusicManager()
    {
        tracks = [
            SoundEffect.load("Music/MyVeryOwnDeadShip", -7),
            SoundEffect.load("Music/Factory", -7),
            SoundEffect.load("Music/ObservingTheStar", -10),
            SoundEffect.load("Music/Searching", -11),
        ];
        ambientTrack = SoundEffect.load("Music/ambiance", 0);
        
        ambientAudioSource = new GameObject("AmbientAudioSource").AddComponent<AudioSource>();
        ambientAudioSource.transform.parent = PiperMain.p.game.liveListObject.transform;
        ambientAudioSource.loop = true;
        ambientTrack.play(ambientAudioSource, 0);

        musicAudioSource = new GameObject("MusicAudioSource").AddComponent<AudioSource>();
        musicAudioSource.transform.parent = PiperMain.p.game.liveListObject.transform;
        
        stopwatch.Start();

        SetMusicVolume(PiperMain.p.settings.musicVolume);
    }

    public void SetMusicVolume(float linear)
    {
        // Values at or below 0.001 map straight to -80 dB, which avoids converting a near-zero
        // linear value.
        volumeAdjustDb = linear <= 0.001f ? -80 : SoundEffect.linearToDecibel(linear);
    }

    public void doUpdate()
    {
        if (currentState == MusicState.PlayFirstTrack && !musicAudioSource.isPlaying)
        {
            setState(MusicState.Playing);
        }
        
        if (currentState == MusicState.Playing)
        {
            updatePlayingState();
        }

        if (musicAudioSource.isPlaying)
        {
            float adjustedDb = currentTrackBaseDb + volumeAdjustDb;
            // Recomputed every frame so a SetMusicVolume change also reaches a track that is
            // already playing.
            musicAudioSource.volume = adjustedDb <= -60 ? 0 : SoundEffect.decibelToLinear(adjustedDb);
        }

        float ambientVolumeScale = volumeAdjustDb <= -60 ? 0 : SoundEffect.decibelToLinear(volumeAdjustDb);
        // The ambient bed drops 10 dB while music plays and is then scaled by the user volume.
        ambientAudioSource.volume = SoundEffect.decibelToLinear((musicAudioSource.isPlaying ? -10 : 0) + ambientTrack.volumeAdjustDb) * ambientVolumeScale;
    }

    void updatePlayingState()
    {
        if (musicAudioSource.isPlaying)
            return;
        if (nextStartTimeMs == -1)
            nextStartTimeMs = stopwatch.ElapsedMilliseconds + 1000 * UnityEngine.Random.Range(60, 180);
        if (stopwatch.ElapsedMilliseconds > nextStartTimeMs)
        {
            int trackIndex = UnityEngine.Random.Range(0, tracks.Length);
            currentTrackBaseDb = tracks[trackIndex].volumeAdjustDb;
            tracks[trackIndex].play(musicAudioSource, volumeAdjustDb);
            // Clearing it gives the next silence, after this track ends, a fresh random delay.
            nextStartTimeMs = -1;
        }
    }

    public void setState(MusicState state)
    {
        // A repeated call for the current state is ignored, so PlayFirstTrack does not restart the
        // track.
        if (state == currentState)
            return;
        currentState = state;
        switch (state)
        {
        case MusicState.Stopped:
            musicAudioSource.Stop();
            break;
        case MusicState.PlayFirstTrack:
            musicAudioSource.Stop();
            currentTrackBaseDb = tracks[0].volumeAdjustDb;
            tracks[0].play(musicAudioSource, volumeAdjustDb);
            musicAudioSource.time = 4.72f;
            break;
        case MusicState.Playing:
            // Entering Playing schedules the silence at once instead of waiting for the next
            // doUpdate.
            updatePlayingState();
            break;
        }
    }
}
