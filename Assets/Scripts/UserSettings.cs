/*
 * Stores player options in Unity PlayerPrefs and applies some of them to FMOD audio buses, FMOD
 * global parameters and Unity's vSync and background-run settings. Each option is cached in a
 * static nullable or NBool field. On first read it is loaded from PlayerPrefs with a built-in
 * default, and setters write it back. The FMOD bus handles are only fetched in Init, which also
 * pushes the stored volumes and EQ once, so the volume setters rely on Init having run. The vSync
 * and fullscreen setters call CheckVSync, which picks a QualitySettings.vSyncCount from the
 * monitor refresh rate and remembers the last value it applied.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using UnityEngine;

public static class UserSettings {
    /// <summary>
    /// Guards Init so repeated calls return at once and the buses are fetched and configured a
    /// single time.
    /// </summary>
    private static bool initialized;

    /// <summary>
    /// The cached volume and EQ steps are held as float? but are read and written as ints. Null
    /// means the value has not yet been loaded from PlayerPrefs, and the getters cast back to int.
    /// </summary>
    public static float? _masterVolume;
    public static float? _sfxVolume;
    public static float? _musicVolume;
    public static float? _eqBass;
    public static float? _eqMid;
    public static float? _eqHigh;

    /// <summary>
    /// Three-state cache fields where Null means "not loaded yet". Null is the enum's first member
    /// and so its default value, which means the fields without an initializer also start as Null.
    /// </summary>
    private static NBool _vSync = NBool.Null;
    private static NBool _blood;
    private static NBool _cameraShake;
    private static NBool _flickering;
    private static NBool _chapterClock;
    private static NBool _gameClock;
    private static NBool _quickSkip;
    private static NBool _deathCounter;
    private static NBool _recordInput;
    private static NBool _debugMode;
    private static NBool _fullscreen;
    private static NBool _fullscreenExclusive;
    private static NBool _runInBackground;
    /// <summary>
    /// Both stay null until first read, when they are loaded from PlayerPrefs.
    /// </summary>
    private static ScaleMode? _scaleMode;
    private static float? _screenScale;

    public static void Init() {
        if (initialized) {
            return;
        }
        initialized = true;
        busMusic = RuntimeManager.GetBus("bus:/Music");
        busSFX = RuntimeManager.GetBus("bus:/SFX");
        busMaster = RuntimeManager.GetBus("bus:/");
        // A volume step becomes a linear bus volume by dividing by 12, so the default step 7 gives
        // 7/12 ≈ 0.583. Reading the properties here also triggers the lazy load.
        busMusic.setVolume(musicVolume / 12f);
        busSFX.setVolume(sfxVolume / 12f);
        busMaster.setVolume(masterVolume / 12f);
        SetEQ();
    }

    /// <summary>
    /// Sends the three EQ steps as FMOD global parameters scaled by 1/10, so the default step 7
    /// becomes 0.7. All three are re-sent whenever any one changes.
    /// </summary>
    private static void SetEQ() {
        RuntimeManager.StudioSystem.setParameterByName("MasterBass", eqBass / 10f, false);
        RuntimeManager.StudioSystem.setParameterByName("MasterMid", eqMid / 10f, false);
        RuntimeManager.StudioSystem.setParameterByName("MasterTreble", eqHigh / 10f, false);
    }

    private static float Log(int value) {
        return Mathf.Log(Mathf.Lerp(0.001f, 1f, value / 10f)) * 20f;
    }

    public static int masterVolume {
        get {
            if (!_masterVolume.HasValue) {
                _masterVolume = PlayerPrefs.GetInt("master_volume", 7);
            }
            return (int)_masterVolume.Value;
        }
        set {
            // The int is compared with the lifted float?, and null never equals a value. The first
            // set before any read therefore always stores and applies the value.
            if (_masterVolume == value) {
                return;
            }
            _masterVolume = value;
            PlayerPrefs.SetInt("master_volume", value);
            // Applies the new level to the master bus at once, using the same /12 mapping as Init.
            busMaster.setVolume(value / 12f);
        }
    }

    public static int sfxVolume {
        get {
            if (!_sfxVolume.HasValue) {
                _sfxVolume = PlayerPrefs.GetInt("sfx_volume", 7);
            }
            return (int)_sfxVolume.Value;
        }
        set {
            if (_sfxVolume == value) {
                return;
            }
            _sfxVolume = value;
            PlayerPrefs.SetInt("sfx_volume", value);
            busSFX.setVolume(value / 12f);
        }
    }

    public static int musicVolume {
        get {
            if (!_musicVolume.HasValue) {
                _musicVolume = PlayerPrefs.GetInt("music_volume", 7);
            }
            return (int)_musicVolume.Value;
        }
        set {
            if (_musicVolume == value) {
                return;
            }
            _musicVolume = value;
            PlayerPrefs.SetInt("music_volume", value);
            busMusic.setVolume(value / 12f);
        }
    }

    public static int eqBass {
        get {
            if (!_eqBass.HasValue) {
                _eqBass = PlayerPrefs.GetInt("eq_bass", 7);
            }
            return (int)_eqBass.Value;
        }
        set {
            if (_eqBass == value) {
                return;
            }
            _eqBass = value;
            PlayerPrefs.SetInt("eq_bass", value);
            // Re-sends all EQ parameters so the live mix follows the stored step.
            SetEQ();
        }
    }

    public static int eqMid {
        get {
            if (!_eqMid.HasValue) {
                _eqMid = PlayerPrefs.GetInt("eq_mid", 7);
            }
            return (int)_eqMid.Value;
        }
        set {
            if (_eqMid == value) {
                return;
            }
            _eqMid = value;
            PlayerPrefs.SetInt("eq_mid", value);
            SetEQ();
        }
    }

    public static int eqHigh {
        get {
            if (!_eqHigh.HasValue) {
                _eqHigh = PlayerPrefs.GetInt("eq_high", 7);
            }
            return (int)_eqHigh.Value;
        }
        set {
            if (_eqHigh == value) {
                return;
            }
            _eqHigh = value;
            PlayerPrefs.SetInt("eq_high", value);
            SetEQ();
        }
    }

    public static bool vSync {
        get {
            // Loads the flag on first read; only a stored 1 counts as true, and any other stored
            // number reads as false.
            if (_vSync == NBool.Null) {
                _vSync = (PlayerPrefs.GetInt("v_sync", 0) == 1) ? NBool.True : NBool.False;
            }
            return _vSync == NBool.True;
        }
        set {
            // Stores only when the value changes or the flag has not been loaded yet. CheckVSync
            // runs on every set, even an unchanged one, so the current refresh rate and the
            // failure flags are re-evaluated.
            if (value != (_vSync == NBool.True) || _vSync == NBool.Null) {
                _vSync = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("v_sync", value ? 1 : 0);
            }
            CheckVSync();
        }
    }

    public static bool blood {
        get {
            if (_blood == NBool.Null) {
                _blood = (PlayerPrefs.GetInt("blood", 1) == 1) ? NBool.True : NBool.False;
            }
            return _blood == NBool.True;
        }
        set {
            if (value != (_blood == NBool.True) || _blood == NBool.Null) {
                _blood = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("blood", value ? 1 : 0);
            }
        }
    }

    public static bool cameraShake {
        get {
            if (_cameraShake == NBool.Null) {
                _cameraShake = (PlayerPrefs.GetInt("camera_shake", 1) == 1) ? NBool.True : NBool.False;
            }
            return _cameraShake == NBool.True;
        }
        set {
            if (value != (_cameraShake == NBool.True) || _cameraShake == NBool.Null) {
                _cameraShake = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("camera_shake", value ? 1 : 0);
            }
        }
    }

    public static bool flickering {
        get {
            if (_flickering == NBool.Null) {
                _flickering = (PlayerPrefs.GetInt("flickering", 1) == 1) ? NBool.True : NBool.False;
            }
            return _flickering == NBool.True;
        }
        set {
            if (value != (_flickering == NBool.True) || _flickering == NBool.Null) {
                _flickering = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("flickering", value ? 1 : 0);
            }
        }
    }

    public static bool chapterClock {
        get {
            if (_chapterClock == NBool.Null) {
                _chapterClock = (PlayerPrefs.GetInt("chapter_clock", 0) == 1) ? NBool.True : NBool.False;
            }
            return _chapterClock == NBool.True;
        }
        set {
            if (value != (_chapterClock == NBool.True) || _chapterClock == NBool.Null) {
                _chapterClock = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("chapter_clock", value ? 1 : 0);
            }
        }
    }

    public static bool gameClock {
        get {
            if (_gameClock == NBool.Null) {
                _gameClock = (PlayerPrefs.GetInt("game_clock", 0) == 1) ? NBool.True : NBool.False;
            }
            return _gameClock == NBool.True;
        }
        set {
            if (value != (_gameClock == NBool.True) || _gameClock == NBool.Null) {
                _gameClock = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("game_clock", value ? 1 : 0);
            }
        }
    }

    public static bool quickSkip {
        get {
            if (_quickSkip == NBool.Null) {
                _quickSkip = (PlayerPrefs.GetInt("quick_skip", 0) == 1) ? NBool.True : NBool.False;
            }
            return _quickSkip == NBool.True;
        }
        set {
            if (value != (_quickSkip == NBool.True) || _quickSkip == NBool.Null) {
                _quickSkip = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("quick_skip", value ? 1 : 0);
            }
        }
    }

    public static bool deathCounter {
        get {
            if (_deathCounter == NBool.Null) {
                _deathCounter = (PlayerPrefs.GetInt("death_counter", 1) == 1) ? NBool.True : NBool.False;
            }
            return _deathCounter == NBool.True;
        }
        set {
            if (value != (_deathCounter == NBool.True) || _deathCounter == NBool.Null) {
                _deathCounter = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("death_counter", value ? 1 : 0);
            }
        }
    }

    public static bool recordInput {
        get {
            // Reports false whenever debug mode is off, without loading or touching the stored
            // flag.
            if (!debugMode) {
                return false;
            }
            if (_recordInput == NBool.Null) {
                // Defaults to on in dev builds and off otherwise when nothing is stored.
                _recordInput = (PlayerPrefs.GetInt("record_input", BuildManager.instance.devBuild ? 1 : 0) == 1) ? NBool.True : NBool.False;
            }
            return _recordInput == NBool.True;
        }
        set {
            // There is no Null check here. If false is set before any read, the field stays Null
            // and PlayerPrefs is untouched, so a later read loads the stored or default value.
            if (value != (_recordInput == NBool.True)) {
                _recordInput = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("record_input", value ? 1 : 0);
            }
        }
    }

    public static bool debugMode {
        get {
            if (_debugMode == NBool.Null) {
                _debugMode = (PlayerPrefs.GetInt("debug_mode", 0) == 1) ? NBool.True : NBool.False;
            }
            return _debugMode == NBool.True;
        }
        set {
            if (value != (_debugMode == NBool.True) || _debugMode == NBool.Null) {
                _debugMode = value ? NBool.True : NBool.False;
                PlayerPrefs.SetInt("debug_mode", value ? 1 : 0);
            }
        }
    }

    public static bool fullscreen {
        get {
            int defVal = 1;
            if (_fullscreen == NBool.Null) {
                _fullscreen = (PlayerPrefs.GetInt("full_screen", defVal) == 1) ? NBool.True : NBool.False;
            }
            return _fullscreen == NBool.True;
        }
        set {
            // The fullscreen setters write unconditionally and re-run CheckVSync.
            _fullscreen = value ? NBool.True : NBool.False;
            PlayerPrefs.SetInt("full_screen", value ? 1 : 0);
            CheckVSync();
        }
    }

    public static bool fullscreenExclusive {
        get {
            if (_fullscreenExclusive == NBool.Null) {
                _fullscreenExclusive = (PlayerPrefs.GetInt("full_screen_exclusive", 1) == 1) ? NBool.True : NBool.False;
            }
            return _fullscreenExclusive == NBool.True;
        }
        set {
            _fullscreenExclusive = value ? NBool.True : NBool.False;
            PlayerPrefs.SetInt("full_screen_exclusive", value ? 1 : 0);
            CheckVSync();
        }
    }

    public static bool runInBackground {
        get {
            if (_runInBackground == NBool.Null) {
                _runInBackground = (PlayerPrefs.GetInt("run_in_background", 0) == 1) ? NBool.True : NBool.False;
            }
            return _runInBackground == NBool.True;
        }
        set {
            _runInBackground = value ? NBool.True : NBool.False;
            PlayerPrefs.SetInt("run_in_background", value ? 1 : 0);
            // The setter applies the value to Unity immediately, but reading the getter only loads
            // the stored flag and does not apply it.
            Application.runInBackground = value;
        }
    }

    public static ScaleMode scaleMode {
        get {
            if (!_scaleMode.HasValue) {
                // The mode is stored by its enum member name and parsed back. A stored string that
                // names no member makes Enum.Parse throw.
                _scaleMode = (ScaleMode)Enum.Parse(typeof(ScaleMode), PlayerPrefs.GetString("scale_mode", ScaleMode.Stretched.ToString()));
            }
            return _scaleMode.Value;
        }
        set {
            // A null cache never equals a value, so the first set always writes to PlayerPrefs.
            if (_scaleMode != value) {
                _scaleMode = value;
                PlayerPrefs.SetString("scale_mode", value.ToString());
            }
        }
    }

    public static float screenScale {
        get {
            if (!_screenScale.HasValue) {
                // A scale of 1 is used when nothing is stored.
                _screenScale = PlayerPrefs.GetFloat("screen_scale", 1f);
            }
            return _screenScale.Value;
        }
        set {
            _screenScale = value;
            PlayerPrefs.SetFloat("screen_scale", value);
        }
    }

    /// <summary>
    /// These handles are filled in by Init and used by the volume setters.
    /// </summary>
    private static FMOD.Studio.Bus busMusic;
    private static FMOD.Studio.Bus busSFX;
    private static FMOD.Studio.Bus busMaster;

    /// <summary>
    /// The last vSyncCount this class applied. It starts at -1, which no computed count equals, so
    /// the first CheckVSync always writes the setting.
    /// </summary>
    private static int vsyncCount = -1;
    /// <summary>
    /// When vSync is on, either of these flags forces vSyncCount to 0. vSyncFailed is cleared when
    /// vSync is off or whenever a new count is applied.
    /// </summary>
    public static bool vSyncFailed;
    public static bool tempDisableVSync;

    public static void CheckVSync() {
        int syncCount;
        if (vSync) {
            // These early exits set 0 directly and record it, but they do not clear vSyncFailed,
            // so the forced-off state persists until vSync is turned off or a new count is
            // applied.
            if (tempDisableVSync) {
                if (vsyncCount != 0) {
                    QualitySettings.vSyncCount = 0;
                    vsyncCount = 0;
                }
                return;
            }
            if (vSyncFailed) {
                if (vsyncCount != 0) {
                    QualitySettings.vSyncCount = 0;
                    vsyncCount = 0;
                }
                return;
            }
            // Matches the refresh rate to a multiple of 60 within ±2 Hz and syncs to every nth
            // vertical blank, which keeps roughly 60 frames per second. For example, 59 Hz gives
            // 1, 119 Hz gives 2 and 240 Hz gives 4, while 144 Hz matches nothing and gives 0,
            // leaving vSync off.
            int refreshRate = Screen.currentResolution.refreshRate;
            if (Mathf.Abs(refreshRate - 60) <= 2) {
                syncCount = 1;
            } else if (Mathf.Abs(refreshRate - 120) <= 2) {
                syncCount = 2;
            } else if (Mathf.Abs(refreshRate - 180) <= 2) {
                syncCount = 3;
            } else if (Mathf.Abs(refreshRate - 240) <= 2) {
                syncCount = 4;
            } else {
                syncCount = 0;
            }
        } else {
            vSyncFailed = false;
            syncCount = 0;
        }
        // Touches QualitySettings only when the count differs from the last applied one. Logging
        // is limited to the editor and dev builds.
        if (syncCount != vsyncCount) {
            vSyncFailed = false;
            if (Application.isEditor || BuildManager.instance.devBuild) {
                Debug.Log("setting vsync to " + syncCount);
            }
            QualitySettings.vSyncCount = syncCount;
            vsyncCount = syncCount;
        }
    }

    /// <summary>
    /// Null comes first so that an uninitialized field means "not loaded".
    /// </summary>
    public enum NBool {
        Null,
        True,
        False
    }

    /// <summary>
    /// Stored in PlayerPrefs by member name, so renaming a member makes previously saved values
    /// fail to parse.
    /// </summary>
    public enum ScaleMode {
        Stretched,
        Cropped
    }
}
