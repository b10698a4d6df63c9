// Stand-in for the Unity engine: coroutine and yield types (Coroutine, WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction, AsyncOperation). The scheduling itself is in Engine.cs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal object wait;
        internal int yieldFrame, eofFrame;
        internal double waitUntil;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    /// <summary>
    /// Only isDone is offered; Unity's AsyncOperation also reports progress, priority and
    /// allowSceneActivation.
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone { get; private set; }
        internal void Complete() => isDone = true;
        internal static AsyncOperation Done() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
