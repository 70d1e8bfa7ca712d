// Stand-in for the Unity engine's coroutine types (Coroutine, YieldInstruction, WaitForSeconds, WaitForSecondsRealtime, AsyncOperation).
// Leaves out WaitUntil/WaitWhile, WaitForEndOfFrame timing (treated as one frame) and CustomYieldInstruction.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int resumeFrame;
        internal double resumeTime;
        internal Coroutine waitFor;
        internal AsyncOperation operation;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Resumed on the same clock as WaitForSeconds in this stub, unlike Unity, where it counts
    /// unscaled real time.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected set; }
    }
}
