// Stand-in for the FMOD Studio C# API (namespaces FMOD and FMOD.Studio), written for this .NET build.
// Plays nothing. An EventInstance is a handle to a shared record that keeps its path, playback state,
// volume and parameters; buses keep their volume and the studio system its global parameters.
// The PascalCase members (Path, PlaybackState, Volume, Parameters, Starts, Released) are for tests.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    /// <summary>
    /// Real FMOD also has SUSTAINING and STOPPING, in a different order; this stub has only three
    /// states.
    /// </summary>
    public enum PLAYBACK_STATE { PLAYING, STARTING, STOPPED }

    public struct EventInstance : IEquatable<EventInstance>
    {
        sealed class Record
        {
            public string path;
            public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
            public float volume = 1f;
            public int starts;
            public bool released;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        Record rec;

        internal static EventInstance Create(string path) => new EventInstance { rec = new Record { path = path } };

        Record Live => rec != null && !rec.released ? rec : null;

        public bool hasHandle() => rec != null;
        public RESULT clearHandle() { rec = null; return RESULT.OK; }

        /// <summary>
        /// Goes straight to PLAYING, whereas real FMOD reports STARTING until the instance actually
        /// begins.
        /// </summary>
        public RESULT start()
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.state = PLAYBACK_STATE.PLAYING;
            r.starts++;
            return RESULT.OK;
        }

        /// <summary>
        /// Sets STOPPED at once for either mode, whereas in real FMOD an ALLOWFADEOUT stop may pass
        /// through STOPPING.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.released = true;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            var r = Live;
            volume = r?.volume ?? 0f;
            return r == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// <summary>
        /// Any name is stored here, whereas real FMOD returns an error for a parameter the event
        /// does not define.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var r = Live;
            if (r == null) return RESULT.ERR_INVALID_HANDLE;
            r.parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var r = Live;
            state = r?.state ?? PLAYBACK_STATE.STOPPED;
            return r == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public string Path => rec?.path;
        public PLAYBACK_STATE PlaybackState => rec?.state ?? PLAYBACK_STATE.STOPPED;
        public float Volume => rec?.volume ?? 0f;
        public int Starts => rec?.starts ?? 0;
        public bool Released => rec?.released ?? false;
        public IReadOnlyDictionary<string, float> Parameters => rec?.parameters;

        public bool Equals(EventInstance other) => ReferenceEquals(rec, other.rec);
        public override bool Equals(object obj) => obj is EventInstance other && Equals(other);
        public override int GetHashCode() => rec == null ? 0 : rec.GetHashCode();
    }

    public struct Bus
    {
        static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();

        readonly string path;

        internal Bus(string path) { this.path = path; }

        public RESULT setVolume(float volume)
        {
            if (path == null) return RESULT.ERR_INVALID_HANDLE;
            volumes[path] = volume;
            return RESULT.OK;
        }

        public string Path => path;
        public float Volume => path != null && volumes.TryGetValue(path, out var v) ? v : 1f;
    }

    public struct System
    {
        static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            parameters[name] = value;
            return RESULT.OK;
        }

        public IReadOnlyDictionary<string, float> Parameters => parameters;
    }
}
