/*
 * Keeps one FMOD event instance per music track in a list and tracks which index is playing and
 * which "Section" parameter value was last sent. Init must run first. It fills the list in a fixed
 * order, and those list positions are the ids that PlaySong takes. It also creates the pause
 * snapshot. PlaySong switches tracks with fade-out stops, and Stop fades out every track.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;

public static class FModMusicPlayer {

    public static EventInstance snapshotPaused;

    public static List<EventInstance> songs = new List<EventInstance>();


    private static void AddSong(string eventName) {
        EventInstance musicInstance = RuntimeManager.CreateInstance(eventName);
        songs.Add(musicInstance);
    }

    private static int currentlyPlaying = -1;

    private static float _volume = 1;

    /// <summary>
    /// The setter skips equal values; otherwise it pushes the value to every instance already in
    /// the list.
    /// </summary>
    internal static float volume
    {
        get => _volume;
        set {
            if (value == _volume)
                return;
            _volume = value;
            for (var i = 0; i < songs.Count; i++) {
                songs[i].setVolume(value);
            }
        }
    }
    public static void PlaySong(FMODMusic m) {
        PlaySong((int)m);
    }
    /// <summary>
    /// Example with song 2 playing at section 3: PlaySong(2, 4) only sets the parameter.
    /// PlaySong(2, 1) stops the song and clears currentlyPlaying, so it restarts at section 1. A
    /// negative id stops the current track and starts nothing.
    /// </summary>
    public static void PlaySong(int id, int sectionID = 0) {
        if (id >= 0) {
            if (sectionID < FModMusicPlayer.sectionID && currentlyPlaying != -1) {
                songs[currentlyPlaying].stop(STOP_MODE.ALLOWFADEOUT);
                currentlyPlaying = -1;
            }

            FModMusicPlayer.sectionID = sectionID;
            songs[id].setParameterByName("Section", sectionID);
        }

        if (currentlyPlaying == id)
            return;

        if (currentlyPlaying != -1)
            songs[currentlyPlaying].stop(STOP_MODE.ALLOWFADEOUT);
        currentlyPlaying = id;

        if (id >= 0)
            songs[id].start();
    }

    private static bool initialized;

    public static void Init() {
        if (initialized)
            return;

        AddSong("event:/Music/MenuMusic");
        AddSong("event:/Music/Chapter1");
        AddSong("event:/Music/Chapter2New");
        AddSong("event:/Music/Chapter2Boss");
        AddSong("event:/Music/Chapter3");
        AddSong("event:/Music/Chapter4");
        AddSong("event:/Music/Chapter4Boss");
        AddSong("event:/Music/Chapter5");
        AddSong("event:/Music/Chapter6");
        AddSong("event:/Music/DangerLoop");
        AddSong("event:/Music/SafetyLoop");
        AddSong("event:/Music/Chapter3Boss");
        AddSong("event:/Music/Chapter6B");
        AddSong("event:/Music/Credits");


        snapshotPaused = RuntimeManager.CreateInstance("snapshot:/Paused");

        initialized = true;
    }

    /// <summary>
    /// Fades out every track, not just the current one. Each pass through the loop resets
    /// sectionID, so the next PlaySong never counts as moving back a section.
    /// </summary>
    public static void Stop() {
        currentlyPlaying = -1;

        foreach (var eventInstance in songs) {
            sectionID = -1;
            eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }

    private static int sectionID = -1;
}
