// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Animator: clips are art and missing, so the host hands each Animator its states in their plainest form with AddClip:
// a state name, a length, looping or not, and the clip's events (time in seconds, method name, optional argument).
// When a state plays, each event calls its method by name on the GameObject's MonoBehaviours at its time.
// SetTrigger(t) plays the state AddTransition named for (current state, t), else the state named t when one was added,
// otherwise it is only remembered.
// SetSprites(state, frames) gives a clip sprite keys spread evenly over its length: while the state plays, each
// evaluation (Tick, Update) sets the frame of its time on the GameObject's SpriteRenderer, as a sprite clip does.
// AddKeys(state, child, keys) keys a child's active flag (bool, stepped) or local position (Vector3, linear between
// keys; two keys at one time make a step), set on each evaluation as the clip plays.
// A state without a clip counts as a one-second clip with no events. Nothing else of animation is played.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int hash, float time) { shortNameHash = hash; normalizedTime = time; }
        public int shortNameHash { get; }
        public float normalizedTime { get; }
    }

    public class Animator : Behaviour
    {
        sealed class Clip { public float length; public bool loop; public (float time, string method, object arg)[] events; public Sprite[] sprites; public List<(string child, float time, object value)> keys = new List<(string, float, object)>(); }

        Dictionary<int, Clip> clips = new Dictionary<int, Clip>();
        Dictionary<(int, string), int> transitions = new Dictionary<(int, string), int>();
        List<string> triggers = new List<string>();
        Clip clip;
        int stateHash, version;
        double seconds; // time spent in the current state

        public float speed { get; set; } = 1f;
        public bool unscaledTime; // host: advance with unscaled time (Unity's AnimatorUpdateMode.UnscaledTime)

        public void AddClip(string state, float length, bool loop, params (float time, string method, object arg)[] events)
            => clips[StringToHash(state)] = new Clip { length = Math.Max(length, 1e-4f), loop = loop, events = events ?? Array.Empty<(float, string, object)>() };

        public void SetSprites(string state, params Sprite[] frames)
        {
            if (!clips.ContainsKey(StringToHash(state))) AddClip(state, 1f, false);
            clips[StringToHash(state)].sprites = frames;
        }

        public void AddKeys(string state, string child, params (float time, object value)[] keys)
            => clips[StringToHash(state)].keys.AddRange(keys.Select(k => (child, k.time, k.value)));

        public void AddTransition(string state, string trigger, string to) => transitions[(StringToHash(state), trigger)] = StringToHash(to);

        public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateNameHash == stateHash && version > 0) return; // already in this state: keep playing
                normalizedTime = 0;
            }
            stateHash = stateNameHash;
            clips.TryGetValue(stateNameHash, out clip);
            seconds = normalizedTime * Length;
            version++;
        }

        public void SetTrigger(string name)
        {
            if (!transitions.TryGetValue((stateHash, name), out int to)) to = StringToHash(name);
            if (clips.ContainsKey(to)) Play(to, -1, 0); else if (!triggers.Contains(name)) triggers.Add(name);
        }
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void StopPlayback() { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateHash, (float)(seconds / Length));

        public void Update(float deltaTime) => Advance(deltaTime * speed);
        internal void Tick() => Advance((unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed);

        float Length => clip?.length ?? 1f;

        void Advance(float dt)
        {
            if (version == 0) return;
            if (dt <= 0) { Evaluate(); return; }
            double prev = seconds, cur = seconds + dt;
            seconds = cur;
            if (clip == null) return;
            int ver = version;
            for (int k = clip.loop ? (int)Math.Floor(prev / clip.length) : 0; k * (double)clip.length < cur; k++)
            {
                foreach (var e in clip.events)
                {
                    double at = k * (double)clip.length + e.time;
                    if (at >= prev && at < cur) { Fire(e.method, e.arg); if (version != ver || dead) return; }
                }
                if (!clip.loop) break;
            }
            Evaluate();
        }

        void Evaluate()
        {
            if (clip == null || dead) return;
            double t = clip.loop ? seconds % clip.length : Math.Min(seconds, clip.length);
            foreach (var g in clip.keys.GroupBy(k => k.child))
            {
                var a = g.Where(k => k.time <= t).DefaultIfEmpty(g.First()).Last();
                var b = g.FirstOrDefault(k => k.time > t);
                var c = transform.children.Find(x => x.name == g.Key);
                if (a.value is bool on) c.gameObject.SetActive(on);
                else c.localPosition = b.child == null ? (Vector3)a.value : Vector3.Lerp((Vector3)a.value, (Vector3)b.value, (float)((t - a.time) / (b.time - a.time)));
            }
            if (clip.sprites == null || clip.sprites.Length == 0) return;
            int i = Math.Min((int)(t / clip.length * clip.sprites.Length), clip.sprites.Length - 1);
            var r = gameObject.GetComponent<SpriteRenderer>();
            if (r != null) r.sprite = clip.sprites[i];
        }

        void Fire(string method, object arg)
        {
            bool found = false;
            foreach (var m in gameObject.comps.OfType<MonoBehaviour>().ToArray())
                if (!m.dead && EngineLoop.FindMessage(m.GetType(), method, arg != null ? 1 : 0) != null)
                {
                    found = true;
                    EngineLoop.Send(m, method, arg, arg != null);
                }
            if (!found) Debug.LogError("AnimationEvent '" + method + "' on '" + name + "' has no receiver.");
        }

        // Unity's state name hash (CRC-32 of the name).
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }
    }
}
