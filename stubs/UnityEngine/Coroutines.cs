// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Coroutine handles and the yield instructions the code uses (null, WaitForSeconds, yield break).
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int lastFrame;
        internal double resumeAt;   // scaled time at which a WaitForSeconds ends
        internal Coroutine waitFor; // a yielded Coroutine
    }
}
