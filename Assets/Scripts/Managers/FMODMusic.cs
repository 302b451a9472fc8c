// song ids in FModMusicPlayer.Init order
public enum FMODMusic {
    /// <summary>
    /// Credits is the fourteenth AddSong call in Init; reorder both together.
    /// </summary>
    Credits = 13
}
